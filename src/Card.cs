/*
 * Models a 144-tile mahjong deck where each tile is known only by its 1-based index, and its type,
 * group, sequence number and flower number are all computed from that index. Four consecutive
 * indices share one of 34 types, and indices 137 to 144 are the eight flowers. A static deck built
 * by NewDeck is the shared pool that LoadList maps saved indices back into. The hand tests count
 * tiles per type with GetCardTypes and pass those counts through IsWinHand, CheckForGroup and
 * CheckForMatch, while IsWaitingHand and IsReadyWait reuse IsWinHand by adding or removing one
 * tile.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Card
{
	public const int DECK_SIZE = 144;
	public const int NUM_FLOWERS = 8;

	/// <summary>
	/// Flowers take indices 137 to 144; the 136 non-flower indices come first, so a deck without
	/// flowers simply stops at 136.
	/// </summary>
	private const int FLOWER_INDEX_START = 137;

	/// <summary>
	/// 1-based position in the deck; every derived property is computed from this value alone.
	/// </summary>
	public int index;
	public Rect bounds;
	public bool hidden;
	public bool win;
	public int rank;
	public int player;

	public static List<Card> mjDeck;

	public Card(int index)
	{
		this.index = index;
	}

	/// <summary>
	/// Builds a deck with flowers on first access if NewDeck has not run yet.
	/// </summary>
	public static List<Card> MJDeck {
		get {
			if (mjDeck == null)
			{
				NewDeck(true);
			}

			return mjDeck;
		}
	}

	/// <summary>
	/// Replaces the shared deck with fresh cards numbered from 1 upward; without flowers it ends at
	/// index 136, so flower indices cannot be looked up in it afterwards.
	/// </summary>
	public static List<Card> NewDeck(bool hasFlowers)
	{
		mjDeck = new List<Card>();

		int nr_cards = DECK_SIZE;
		if (!hasFlowers)
			nr_cards -= NUM_FLOWERS;
		
		for (int i = 0; i < nr_cards; i++) {
			Card card = new Card(i+1);
			mjDeck.Add(card);
		}
		
		return mjDeck;
	}

	public bool IsFlower()
	{
		return index >= FLOWER_INDEX_START;
	}
	
	public bool IsHonor()
	{
		int group = GetGroup();
		return (group >= 3 && group <= 6);
	}
	
	public bool IsDragon()
	{
		return (GetGroup() >= 7);
	}
	
	public bool IsWord()
	{
		return (GetGroup() >= 3);
	}
	
	public bool Is19()
	{
		return (GetGroup() < 3 && (GetSequenceNumber() == 1 || GetSequenceNumber() == 9));
	}
	
	public bool IsSequenceCard()
	{
		return (GetCardType() < 27);
	}
	
	/// <summary>
	/// Four consecutive indices make one type: index 37 gives (37-1)/4 = 9. Flowers instead map to
	/// 34 through 41, one type each, so index 137 gives 34.
	/// </summary>
	public int GetCardType()
	{
		if (IsFlower())
			return (index - FLOWER_INDEX_START) + 34;
		
		return (index - 1) / 4;
	}
	
	public int GetSequenceNumber()
	{
		// Sequence groups give 1 to 9 (type 9 gives 9%9+1 = 1); other groups count up from 1
		// starting at group 3, so group 7 gives 5.
		return IsSequenceCard() ? (GetCardType() % 9 + 1) : (GetGroup() - 3 + 1);
	}

	public bool SameAs(Card card)
	{
		return (GetCardType() == card.GetCardType());
	}
	
	/// <summary>
	/// Types 0 to 26 split into groups 0, 1 and 2 of nine types each; every type from 27 on is a
	/// group of its own starting at 3, so type 33 gives group 9.
	/// </summary>
	public int GetGroup()
	{
		int type = GetCardType();
		if (type < 27)
			return type / 9;
		
		return (type - 27) + 3;
	}
	
	public int GetSuite()
	{
		int	group	=	GetGroup();
		
		// Collapses every group from 3 upward into the single value 3.
		return	( group < 3 ? group : 3 );
	}	
	
	public int GetFlowerIndex()
	{
		if (!IsFlower())
			return -1;
		
		// Flower types 34 to 41 become 0 to 7.
		return GetCardType() - 34;
	}

	public static void SaveList(List<Card> list, string header)
	{
		Root.WriteInt(header + "_count", list.Count);
		for (int i = 0; i < list.Count; ++ i)
		{
			// Only the index is stored, under the keys header_count, header_0, header_1 and so on,
			// which LoadList reads back.
			Root.WriteInt(header + "_" + i, list[i].index);
		}
	}

	public static List<Card> LoadList(string header)
	{
		List<Card> list = new List<Card>();
		int count = Root.ReadInt(header + "_count");
		for (int i = 0; i < count; ++ i)
		{
			int index = Root.ReadInt(header + "_" + i);
			// Returns the shared deck instance for each saved index rather than a new Card, so the
			// deck must contain that index.
			list.Add(MJDeck[index - 1]);
		}

		return list;
	}

	public static List<Card> FindSameTypeCards(List<Card> cards, Card refCard)
	{
		List<Card> ret = new List<Card>();
		foreach (Card card in cards)
		{
			if (card.GetCardType() == refCard.GetCardType())
			{
				ret.Add(card);
			}
		}

		return ret;
	}

	public static List<Card> GetSameGroupCards(List<Card> cards, Card refCard)
	{
		List<Card> ret = new List<Card>();
		foreach (Card card in cards)
		{
			if (card.GetGroup() == refCard.GetGroup())
			{
				ret.Add(card);
			}
		}
		
		return ret;
	}

	/// <summary>
	/// Takes a hand one tile over a complete size (14, 11 and so on) and returns true if discarding
	/// some tile leaves a hand that one more tile would complete.
	/// </summary>
	public static bool IsReadyWait(List<Card> cards)
	{
		if (cards.Count % 3 != 2)
			return false;

		for (int i = 0; i < cards.Count; ++ i)
		{
			List<Card> tmp = new List<Card>(cards);
			// Card does not override Equals, so Remove drops this exact instance and leaves other
			// copies of the same type.
			tmp.Remove(cards[i]);
			if (IsWaitingHand(tmp))
				return true;
		}

		return false;
	}

	public static bool IsWaitingHand(List<Card> cards)
	{
		if (cards.Count % 3 != 1)
			return false;

		List<Card> deck = new List<Card> (cards);
		// Tries each of the 34 non-flower types as the missing tile, using the first index of that
		// type (type 9 uses index 37); the later Remove deletes that same new instance, so the
		// next try starts from the original hand.
		for (int type = 0; type < 34; type ++)
		{
			Card card = new Card(type * 4 + 1);
			deck.Add(card);
			deck.Sort(new CardOrder());
			if (IsWinHand(deck))
			    return true;
			deck.Remove(card);
		}

		return false;
	}
	
	public static bool IsWinHand(List<Card> cards)
	{
		if (cards.Count % 3 != 2)
			return false;
		
		if (Is13Ones(cards))
			return true;
		
		List<Card> hand = new List<Card> (cards);
		hand.Sort(new CardOrder());
		
		bool ret = false;
		
		int[] cntHands = GetCardTypes (hand);
		
		// Slots 0 to 9 cover every group a non-flower tile can have.
		List<Card>[] groupHands = new List<Card>[10];
		for (int i = 0; i < 10; i++) {
			groupHands [i] = new List<Card> ();
		}
		
		foreach (Card card in hand) {
			groupHands [card.GetGroup ()].Add (card);
		}
		
		int pair_count = 0;
		// A group whose size leaves remainder 1 cannot split into sets plus at most a pair. Since
		// the total leaves remainder 2 and each remainder here is 0 or 2, exactly one group ends
		// up holding the pair.
		for (int group = 0; group < 10; group++) {
			int	remain = groupHands [group].Count % 3;
			if (remain == 1)
				return false;
			if (remain == 2)
				pair_count ++;
		}
		if (pair_count > 1)
			return false;

		// Only the three sequence groups need a deeper check; an honor group holds a single type,
		// so passing the remainder test already makes it a pair or a triplet.
		for (int i = 0; i < 3; i++) {
			int[] cntHandsTmp = new int[9];
			// Copies the nine counts of group i, which start at type i*9.
			int n, base1 = i * 9;
			
			for (n = 0; n < 9; n++) {
				cntHandsTmp [n] = cntHands [base1 + n];
			}
			ret = CheckForGroup (groupHands[i].Count, cntHandsTmp);
			if (!ret) {
				return false;
			}
		}
		
		return ret;
	}

	public static bool Is13Ones(List<Card> cards)
	{
		if (cards.Count != 14)
			return false;
		
		List<Card> hand = new List<Card>(cards);
		hand.Sort(new CardOrder());
		
		int[] cntHands = GetCardTypes(hand);

		// Types 0, 8, 9, 17, 18 and 26 are the 1 and 9 of each sequence group, and 27 to 33 are
		// the seven single-type groups.
		int[] specials = new int[] {
			0,
			8,
			9,
			17,
			18,
			26,
			27,
			28,
			29,
			30,
			31,
			32,
			33
		};
		
		// Each of the thirteen once or twice, and no other tile.
		bool ret = true;
		int count = 0;
		for (int i = 0; i < specials.Length; i ++)
		{
			if (cntHands[specials[i]] == 0 || cntHands[specials[i]] > 2)
			{
				ret = false;
				break;
			}
			count += cntHands[specials[i]];
		}
		
		return ret && count == 14;
	}
	
	public static bool Is7Pairs(List<Card> cards)
	{
		if (cards.Count != 14)
			return false;
		
		List<Card> hand = new List<Card>(cards);
		hand.Sort(new CardOrder());
		
		int[] cntHands = GetCardTypes(hand);
		int	pairs = 0;
		
		// Only counts of exactly 2 are counted, so four tiles of one type add no pair.
		for (int i = 0; i < cntHands.Length; i ++)
		{
			if (cntHands[i] == 2)
				pairs ++;
		}
		
		return pairs == 7;
	}
	
	private static bool CheckForGroup(int size, int[] cntHandsTmp)
	{
		// An empty group passes. A size with remainder 2 holds the pair, so each type with at
		// least two tiles is tried as the pair on a copy before the rest is matched.
		if (size == 0)
			return true;
		
		if (size % 3 == 2)
		{
			for (int i = 0; i < 9; i++) {
				if (cntHandsTmp[i] >= 2) {
					int[] tmp = new int[9];
					for (int j = 0; j < 9; j++) {
						tmp[j] = cntHandsTmp[j];
					}
					tmp[i] -= 2;
					if (CheckForMatch(tmp))
						return true;
				}
			}
			return false;
		}
		
		return CheckForMatch(cntHandsTmp);
	}
	
	/// <summary>
	/// Makes a greedy pass that changes the counts in place. At each position 0 to 6 whose count is
	/// neither 0 nor 3, it removes up to two runs i, i+1, i+2, and whatever remains must be
	/// triplets. Example: counts 4,1,1 at positions 0 to 2 lose one run and become 3,0,0, a
	/// triplet, so the group matches.
	/// </summary>
	private static bool CheckForMatch(int[] cntHandsTmp)
	{
		for (int i = 0; i < 7 ; i ++) {
			if (cntHandsTmp[i] > 0 && cntHandsTmp[i] != 3)
			{
				if (cntHandsTmp[i + 1] > 0 && cntHandsTmp[i + 2] > 0)
				{
					cntHandsTmp[i] -= 1;
					cntHandsTmp[i+1] -= 1;
					cntHandsTmp[i+2] -= 1;
				}
				if (cntHandsTmp[i] > 0 && cntHandsTmp[i] != 3 && cntHandsTmp[i+1] > 0 && cntHandsTmp[i+2] > 0)
				{                        
					cntHandsTmp[i] -= 1;
					cntHandsTmp[i+1] -= 1;
					cntHandsTmp[i+2] -= 1;
				}
			}
		}
		for (int i = 0; i < 9 ; i ++) {
			if (cntHandsTmp[i] % 3 != 0)
				return false;
		}
		
		return true;
	}

	public static void Print(List<Card> cards)
	{
		string ret = "List<Card>: Count="+cards.Count+" [";
		foreach (Card card in cards)
		{
			ret += card.ToTypeString()+",";
		}
		ret += "]";
		
		MonoBehaviour.print(ret);
	}

	/// <summary>
	/// index(type),(group,number)
	/// </summary>
	public string ToTypeString()
	{
		return string.Empty + index + "(" + GetCardType() + "),(" + GetGroup() + "," + GetSequenceNumber() +")";
	}
	
	public void Print()
	{
		MonoBehaviour.print("Card:" + ToTypeString());
	}
	
	/// <summary>
	/// Checks flower numbers 0, 2, 4 and 6, while IsAllFlowers checks 1, 3, 5 and 7.
	/// </summary>
	public static bool IsAllSeasons(List<Card> flowers)
	{
		for (int type = 0; type < 4; type ++)
		{
			if (FindFlowerFromList(flowers, type * 2) == null)
				return false;
		}
		return true;
	}
	
	public static bool IsAllFlowers(List<Card> flowers)
	{
		for (int type = 0; type < 4; type ++)
		{
			if (FindFlowerFromList(flowers, type * 2 + 1) == null)
				return false;
		}
		return true;
	}
	
	/// <summary>
	/// Returns the first card of that type, or null when none matches.
	/// </summary>
	public static Card FindCardFromList(List<Card> cards, int type)
	{
		return cards.Find(delegate(Card toFind)
		{
			return toFind.GetCardType() == type;
		});
	}
	
	public static List<Card> FindAllCardsWithTypeFromList(List<Card> cards, int type)
	{
		return cards.FindAll(delegate(Card toFind)
		{
			return toFind.GetCardType() == type;
		});
	}
	
	public static List<Card> FindGroupWithTypeFromList(List<Card> cards, int group)
	{
		return cards.FindAll(delegate(Card toFind)
		{
			return toFind.GetGroup() == group;
		});
	}
	
	public static Card FindFlowerFromList(List<Card> cards, int index)
	{
		return cards.Find(delegate(Card toFind)
		{
			return toFind.GetFlowerIndex() == index;
		});
	}
	
	public static bool IsTriple(List<Card> trick)
	{
		return (trick.Count == 3 && trick[0].GetCardType() == trick[1].GetCardType() && trick[0].GetCardType() == trick[2].GetCardType());
	}
	
	/// <summary>
	/// Tallies the cards per type 0 to 33, indexed by type; IsWinHand, Is13Ones and Is7Pairs read
	/// this tally.
	/// </summary>
	public static int[] GetCardTypes(List<Card> hand)
	{
		int[] ret = new int[34];
		
		foreach (Card card in hand)
		{
			ret[card.GetCardType()] ++;
		}
		
		return ret;
	}
	
	/// <summary>
	/// Uses the same mapping as GetGroup, applied to a raw type number.
	/// </summary>
	public static int TypeToGroup(int type)
	{
		if (type < 27)
			return type / 9;
		
		return (type - 27) + 3;
	}
}

/// <summary>
/// Sorts by ascending index, which also places cards of one type next to each other.
/// </summary>
public class CardOrder : IComparer<Card>
{
	public int Compare(Card card1, Card card2)
	{
		return card1.index - card2.index;
	}
}
