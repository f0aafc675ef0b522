/*
 * Holds the state of one four-seat, 13-card mahjong round. It shuffles and deals a deck, sends the
 * shuffled order through a Photon Hashtable so another client can rebuild the same deal, tracks
 * draws and the pending discard, and scores a hand. Dealing depends only on the order of gameDeck,
 * so InitializeGame and SetGameByCustomProperties produce identical hands from the same order.
 * Scoring collects hand-level elements, then SearchAllTricks splits the suited cards into trios
 * and straights. Each complete split goes to Scoring1, which keeps the best-scoring set in the
 * hand's mScores. Winnable compares the non-flower total with minScore.
 */
using ExitGames.Client.Photon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;

namespace com.nordetia.hkmahjong.online
{
	public class MJ13Game
	{
		public bool isGameover { get; set; }
    
		public const int SCORE_UNIT = 10;
    
		/// <summary>
		/// Live draw pile; Deal and PickCard always take from index 0, so the front card is the
		/// next one drawn.
		/// </summary>
		public List<Card> gameDeck;
    
		/// <summary>
		/// The most recent discard still on the table; null means nothing is pending, which Scoring
		/// reads as a self-drawn win.
		/// </summary>
		public TransferedCard discarded;
		public int discardCounter = 0;

		private int cardsPerHand = 13;

		/// <summary>
		/// Full shuffled order before any card is dealt; it is what gets serialized, and
		/// FindCardFromDeck looks cards up here even after they have left gameDeck.
		/// </summary>
		public List<Card> deckBackup = new List<Card>();

		/// <summary>
		/// Indexed by seat 0–3; the 1-based dealer field selects its entry with dealer - 1.
		/// </summary>
		public List<Card>[] cardsForPlayer = new List<Card>[4];
		public List<Card>[] flowersForPlayer = new List<Card>[4];

		//dealer's index, start from 1.
		public int dealer = 1;
		public Dictionary<PlayerEntity, int> gameScores = new Dictionary<PlayerEntity, int>();
		private List<TransferedCard> discardedPool = new List<TransferedCard>();

		public bool useFlower = true;
		public int minScore = 3;

		public void InitializeGame()
		{
			Debug.Log ("HKMahjongGame InitializeGame()");//deck
			gameDeck = new List<Card> (Card.NewDeck (true));
			// Shuffle : to make it more effecient, we shuffe it in simple way.
			RandomNumberGenerator rand = RandomNumberGenerator.Create ();
			// Each of the 100 passes swaps every position j with a position drawn from the whole
			// deck by NextIndex.
			for (int k = 0; k < 100; k++) {
				for (int j = 0; j < gameDeck.Count; j++) {
					int random = NextIndex (rand, gameDeck.Count);
					Card temp = gameDeck [j];
					gameDeck [j] = gameDeck [random];
					gameDeck [random] = temp;
				}
			}
			// Copied before dealing so the complete order can still be sent to other clients once
			// Deal has removed cards from gameDeck.
			deckBackup = new List<Card>(gameDeck);

			Debug.Log ("deck after shuffled:");
			Card.Print (gameDeck);
			string str = string.Empty;
			foreach (Card c in gameDeck) {
				str = str + c.index + "," ;
			}
			Debug.Log (str);

			//deal
			Deal();
		}
		/// <summary>
		/// Rejection sampling: limit is the largest multiple of max that fits in a uint, and draws
		/// at or above it are repeated so value % max is even across 0..max-1. For max = 10, limit
		/// = 4294967290, so the six values 4294967290–4294967295 are redrawn. A max of zero throws
		/// DivideByZeroException.
		/// </summary>
		private static int NextIndex(RandomNumberGenerator rng, int max) {
			byte[] buf = new byte[4];
			uint limit = uint.MaxValue - (uint.MaxValue % (uint)max);
			uint value;
			do {
				rng.GetBytes (buf);
				value = BitConverter.ToUInt32 (buf, 0);
			} while (value >= limit);
			return (int)(value % (uint)max);
		}
		/// <summary>
		/// Deals in blocks rather than rounds: seat 0 takes all its cards first, then seat 1, and
		/// so on. The dealer then draws one more, so the result depends only on gameDeck's order.
		/// </summary>
		private void Deal() {
			for (int i = 0; i < 4; i++) {
				List<Card> cards = new List<Card> ();//hand
				List<Card> flowers = new List<Card> ();

				// Flowers don't count toward the 13, so a seat can take more than 13 cards off the
				// deck.
				while (cards.Count < cardsPerHand) { // initial cards not include the flowers
					Card card = gameDeck [0];
					if (card.IsFlower()) {
						flowers.Add (card);
					} else {
						cards.Add (card);//deal
					}
					gameDeck.RemoveAt (0);
				}
				cardsForPlayer [i] = cards;//cardsForPlayer
				flowersForPlayer [i] = flowers;
			}
			// Runs after all four hands are dealt, so the dealer's 14th card comes from the
			// remaining deck; flowers drawn here keep the loop going.
			while (cardsForPlayer[dealer - 1].Count < cardsPerHand + 1) {//14 cards
				Card card = gameDeck [0];
				if (card.IsFlower()) {
					flowersForPlayer [dealer - 1].Add (card);
				} else {
					cardsForPlayer [dealer - 1].Add (card);
				}
				gameDeck.RemoveAt (0);
			}

			//print cards.
			for (int i = 0; i < 4; i++) {
				cardsForPlayer[i].Sort(new CardOrder());
				Debug.Log("After deal, cards for player "+i+" :");
				string str = string.Empty;
				foreach (Card c in cardsForPlayer[i]) {
					str = str + c.index + "," ;
				}
				Debug.Log(str);

				Debug.Log("After deal, flowers for player "+i+" :");
				str = string.Empty;
				foreach (Card c in flowersForPlayer[i]) {
					str = str + c.index + "," ;
				}
				Debug.Log(str);
			}
		}
		
        /// <summary>
        /// Each card is stored as its index in one byte, in deckBackup order, so indexes must fit
        /// in 0–255.
        /// </summary>
        protected internal Hashtable GetGameAsCustomProperties()
        {
			Debug.Log ("GetGameAsCustomProperties");
            Hashtable customProps = new Hashtable();
			byte[] deckBack = new byte[deckBackup.Count];
			for(int i=0;i<deckBackup.Count;i++) {
				deckBack[i] = (byte)deckBackup[i].index;
			}
            customProps["deck"] = deckBack;
            return customProps;
        }

		/// <summary>
		/// With calledByEvent true nothing changes and it still returns true. Otherwise deckBackup
		/// is rebuilt from the "deck" bytes and dealt. Without that key the deck stays empty, and
		/// Deal's gameDeck[0] throws.
		/// </summary>
		protected internal bool SetGameByCustomProperties(Hashtable customProps, bool calledByEvent)
		{
			Debug.Log ("SetGameByCustomProperties");
			if (!calledByEvent) { //only initilizer the deck from hashtable when initalizing game ( NOT when generating events during a game)
				deckBackup = new List<Card> ();
				if (customProps.ContainsKey ("deck")) {
					byte[] cards = (byte[])customProps ["deck"];
					for(int i=0;i<cards.Length; i++) {
						deckBackup.Add( new Card(cards[i]) );
					}
				}
				// A separate copy, so Deal's removals leave deckBackup holding the full order.
				gameDeck = new List<Card>( deckBackup );
				Deal ();
			}
			return true;
        }

		/// <summary>
		/// For each requested index, returns the first card in the hand with that index. Indexes
		/// not found are skipped, so the result can be shorter than cIndex. A repeated index yields
		/// the same card object twice, because nothing is removed.
		/// </summary>
		public List<Card> GetCards(PlayerEntity player, byte[] cIndex) {
			List<Card> found = new List<Card>();
			foreach (int index in cIndex) {
				foreach (Card created in player.currentHand.myCards) {
					if (created.index == index) {
						found.Add (created);
						break;
					}
				}
			}
			return found;
		}

		/// <summary>
		/// Returns null if no card matches. The break right after Remove ends the foreach before
		/// the modified list's enumerator is advanced again, which would throw.
		/// </summary>
		public Card MJPlay(PlayerEntity player, int cIndex) {
			Card play = null;
			foreach (Card created in player.currentHand.myCards) {
				if (created.index == cIndex) {
					play = created;
					player.currentHand.myCards.Remove (created);
					break;
				}
			}
			return play;
		}

		/// <summary>
		/// Resolves the index through deckBackup, so any card of the full deck is found, then
		/// removes it from gameDeck if it is there. An unknown index gives null, and the overload
		/// then throws when it logs card.index.
		/// </summary>
		public Card MJPick(PlayerEntity player, int cIndex) {
			Card card = FindCardFromDeck (cIndex);
			gameDeck.Remove (card);
			MJPick (player, card);
			return card;
		}

		/// <summary>
		/// Drawing closes out any pending discard: it goes into the game's pool and the discarder's
		/// own pool. It is then cleared, so a later Scoring treats the win as self-drawn.
		/// </summary>
		public void MJPick(PlayerEntity player, Card card) {
			Debug.Log ("MJ13Game:MJPick,player="+player.username+",card="+card.index);
			if (card.IsFlower ()) {
				player.currentHand.myFlowers.Add (card);
			} else {
				player.currentHand.myCards.Add (card);
			}
			if (discarded != null) {
				Debug.Log ("discarded="+discarded.ToString());
				discardedPool.Add (discarded);
				discarded.player.currentHand.discardedPool.Add (discarded.card);
				discarded = null;
			}
		}

		/// <summary>
		/// Returns null when the deck is empty. It doesn't place the card in any hand, so the
		/// caller must, but it still settles the pending discard like MJPick.
		/// </summary>
		public Card PickCard() {
			if (gameDeck.Count == 0) return null;
			Card card = gameDeck [0];
			gameDeck.Remove (card);
			if (discarded != null) {
				discardedPool.Add (discarded);
				discarded.player.currentHand.discardedPool.Add (discarded.card);
				discarded = null;
			}
			return card;
		}

		/// <summary>
		/// Linear search over the full deck; null when no card has that index.
		/// </summary>
		public Card FindCardFromDeck(int cIndex) {
			foreach (Card card in deckBackup) {
				if (cIndex == card.index) return card;
			}
			return null;
		}

		//计分, pos is player's seat position, while wind is shared.
		public List<ScoreElement> Scoring(PlayerEntity winner, int pos, int wind) {
			Debug.Log ("Scoring:");
			MJHand mjHand = winner.currentHand;

			//reset
			mjHand.mTrios.Clear ();
			mjHand.mStraights.Clear ();
			mjHand.mTrios2.Clear ();
			mjHand.mScores.Clear ();
			mjHand.hasSuite = new bool[4];

			bool isSelfDrawn = discarded == null;
			List<ScoreElement> scores = new List<ScoreElement> (); // the Scoring result

			// make a copy, so the outside world won't change.
			List<Card> cards = new List<Card> (mjHand.myCards); 
			// for selfdrawn, the discard would be the last card picked from the deck.
			if (!isSelfDrawn && cards.Count % 3 == 1) cards.Add (discarded.card);
			// sorting so it would be easier...
			cards.Sort (new CardOrder ());

			// check 天和,地和
			if (discardCounter == 0) { //天和
				// discardCounter 0 gives heaven; 1 gives earth.
				scores.Add (HKMahjongGame.HKMJScores [HKMahjongScoring.HEAVEN]);
			} 
			if (discardCounter == 1) { //地和
				scores.Add (HKMahjongGame.HKMJScores [HKMahjongScoring.EARTH]);
			} 
			// check 13 幺
			if (Card.Is13Ones (cards)) {
				scores.Add (HKMahjongGame.HKMJScores [HKMahjongScoring.THIRTEEN_1]);
				return scores;
			}
			// check 门前清
			if (mjHand.pongs.Count + mjHand.chows.Count + mjHand.kongs.Count == 0) {
				scores.Add (HKMahjongGame.HKMJScores [HKMahjongScoring.CLEAN]);
			}
			if (isSelfDrawn) {
				// check 自摸
				scores.Add (HKMahjongGame.HKMJScores [HKMahjongScoring.SELF]);
			}
			// Marks which suits appear among concealed cards and melds: slots 0–2 for the three
			// suits and slot 3 for any word card.
			foreach (Card card in mjHand.myCards) {
				if (card.IsWord ()) mjHand.hasSuite [3] = true;
				else mjHand.hasSuite [card.GetGroup()] = true;
			}
			foreach (List<Card> trick in mjHand.tricks) {
				if (trick [0].IsWord ()) mjHand.hasSuite [3] = true;
				else mjHand.hasSuite [trick [0].GetGroup()] = true;
			}
			if (mjHand.onKonging == true) {
				scores.Add (HKMahjongGame.HKMJScores [HKMahjongScoring.ON_GUNG]);
			}
			if (gameDeck.Count == 0) {
				scores.Add (HKMahjongGame.HKMJScores [HKMahjongScoring.BOTTOM]);
			}
			// check 混一色 and 清一色
			int found = 0;
			for (int i = 0; i < 3; i++) {
				if (mjHand.hasSuite [i]) found++;
			}
			if (found == 1) {
				if (mjHand.hasSuite [3]) { // 混一色.
					scores.Add (HKMahjongGame.HKMJScores [HKMahjongScoring.MIXED_ONE_COLOR]);
				} else { //清一色
					scores.Add (HKMahjongGame.HKMJScores [HKMahjongScoring.ONE_COLOR]);
				}
			}

			// check 东西南北, 中发白
			int[] honorGroups = new int[4];
			int[] dragonGroups = new int[3];
			foreach (List<Card> trick in mjHand.tricks) {
				if (trick [0].IsHonor ()) {
					honorGroups[trick [0].GetGroup () - 3] += 3; // class 3
				} else if (trick [0].IsDragon ()) {
					dragonGroups[trick [0].GetGroup () - 7] += 3; // class 7
				}
			}
			foreach (Card card in cards) {
				if (card.IsHonor ()) {
					honorGroups [card.GetGroup () - 3]++;
				} else if (card.IsDragon ()) {
					dragonGroups [card.GetGroup () - 7]++;
				}
			}
			int honorGroupCount = honorGroups[0] + honorGroups[1] + honorGroups[2] + honorGroups[3];
			int dragonGroupCount = dragonGroups[0] + dragonGroups[1] + dragonGroups[2];
			if (honorGroupCount == 12) {
				scores.Add (HKMahjongGame.HKMJScores [HKMahjongScoring.MAJOR_4_HONOR]);
			} else if (honorGroupCount == 11) {
				scores.Add (HKMahjongGame.HKMJScores [HKMahjongScoring.MINOR_4_HONOR]);
			} else if (dragonGroupCount == 9) {
				scores.Add (HKMahjongGame.HKMJScores [HKMahjongScoring.MAJOR_3_DRAGON]);
			} else if (dragonGroupCount == 8) {
				scores.Add (HKMahjongGame.HKMJScores[HKMahjongScoring.MINOR_3_DRAGON]);
			} else {
				// Single dragon trios are scored only when none of the four-wind or three-dragon
				// elements above applied.
				if (dragonGroups [0] == 3) {
					scores.Add (HKMahjongGame.HKMJScores[HKMahjongScoring.RED_DRAGON]);
				}
				if (dragonGroups [1] == 3) {
					scores.Add (HKMahjongGame.HKMJScores[HKMahjongScoring.GREEN_DRAGON]);
				}
				if (dragonGroups [2] == 3) {
					scores.Add (HKMahjongGame.HKMJScores[HKMahjongScoring.WHITE_DRAGON]);
				}
			}
			// pos and wind index honorGroups directly, so both are 0–3. The element id is an
			// offset from HONOR_EAST or HONOR_DOUBLE_EAST, so the four ids in each series must be
			// consecutive.
			if (pos == wind) {
				if (honorGroups [pos] == 3) {
					scores.Add (HKMahjongGame.HKMJScores[HKMahjongScoring.HONOR_DOUBLE_EAST + pos]);
				}
			} else {
				if (honorGroups [pos] == 3) {
					scores.Add (HKMahjongGame.HKMJScores[HKMahjongScoring.HONOR_EAST + pos]);
				}
				if (honorGroups [wind] == 3) { // 入场风
					scores.Add (HKMahjongGame.HKMJScores[HKMahjongScoring.HONOR_EAST + wind]);
				}
			}
			if (useFlower) { // 计花牌
				if (mjHand.myFlowers.Count == 0) {
					scores.Add (HKMahjongGame.HKMJScores [HKMahjongScoring.NO_FLOWER]);
				} else {
					List<Card> flowers = new List<Card> (mjHand.myFlowers);
					bool allSeasons = Card.IsAllSeasons (flowers);
					bool allFlowers = Card.IsAllFlowers(flowers);
					// A complete set is scored and its four cards are removed, so they aren't also
					// counted below as seat flowers. Seasons are looked up at even indexes and
					// flowers at odd ones.
					if (allSeasons) {
						scores.Add (HKMahjongGame.HKMJScores [HKMahjongScoring.ALL_FLOWERS]);
						for (int k = 0; k < 4; k++) {
							Card card = Card.FindFlowerFromList (flowers, k * 2);
							flowers.Remove (card);
						}
					}
					if (allFlowers) {
						scores.Add (HKMahjongGame.HKMJScores [HKMahjongScoring.ALL_FLOWERS]);
						for (int k = 0; k < 4; k++) {
							Card card = Card.FindFlowerFromList (flowers, k * 2 + 1);
							flowers.Remove (card);
						}
					} 
					// Each remaining flower whose flower index % 4 equals the seat adds one
					// ONE_FLOWER element.
					List<Card> temp = flowers.FindAll (delegate(Card flower) {
						return flower.GetFlowerIndex() % 4 == pos;
					});
					for (int k = 0; k < temp.Count; k++) {
						scores.Add (HKMahjongGame.HKMJScores [HKMahjongScoring.ONE_FLOWER]);
					}
				}
			}
			//check 平和，は和, 碰碰胡
			List<Card>[] suites = new List<Card>[SCORE_UNIT];
			for (int i = 0; i < SCORE_UNIT; i++) {
				suites[i] = new List<Card> ();
			}
			int[] counts = Card.GetCardTypes (cards);
			foreach (Card card in cards) {
				suites[card.GetGroup()].Add (card);
			}
			bool pairFound = false;
			// Word groups can't form straights, so a word group of exactly two is the pair and any
			// other nonempty word group is recorded as a trio by its first card. Two East and
			// three Red give mPair = East and one mTrios entry.
			for (int i = 3; i < SCORE_UNIT; i++) {
				if (suites [i].Count == 2) { // a pair, always group 3 to 9.
					pairFound = true;
					mjHand.mPair = suites [i].First();
				} else if (suites [i].Count > 0) {
					mjHand.mTrios.Add (suites [i].First ());
				}
			}
			// With the pair among the words, every suited group must split exactly into trios and
			// straights.
			if (pairFound) {
				// find all trios and straights in the cards and get scores
				Debug.Log("pairFound");
				SearchAllTricks (0, mjHand, suites [0], suites [1], suites [2]);
			} else { //可能出现2个坎都可以做将,3个幺都可以做将..
				// choose pair from the cases.
				for (int i = 0; i < 3; i++) {
					// Otherwise the pair lies in a suited group whose size is 2 mod 3. Only the
					// first such group is tried, and the break stops the loop after it. counts
					// holds 27 suited slots, so i * 9 + j is rank j of suit i.
					if (suites[i].Count % 3 == 2) {
						List<Card> temp = new List<Card> (suites [i]);
						for (int j = 0; j < 9; j ++) {
							int index = i * 9 + j;
							// Example: suit 0 holding 1,1,1,2,3 tries the pair of 1s and leaves
							// 1,2,3, which the search takes as a straight.
							if (counts [index] >= 2) {
								Card card1 = Card.FindCardFromList (suites [i], index);
								suites [i].Remove (card1);
								Card card2 = Card.FindCardFromList (suites [i], index);
								suites [i].Remove (card2);
								mjHand.mPair = card1;
								print ("pairFound 2");
								SearchAllTricks (0, mjHand, suites [0], suites [1], suites [2]);
								print ("SearchAllTricks exit");
							} 
							// to prevent affecting previous recursions, we always remove the straights and trios.
							mjHand.mStraights.Clear();
							mjHand.mTrios2.Clear ();
							// restore suite i or the left cards.
							suites [i] = new List<Card> (temp);
						}
						break;
					}
				}
			}

			// 混碰胡, 清碰胡. from Scoring1
			scores.AddRange (mjHand.mScores);
			print ("scoring, scores.Count="+scores.Count);
			return scores;
		}

		/// <summary>
		/// Depth-first search over one group at a time, starting with the first nonempty group. It
		/// tries its first, lowest card as a trio and then as a straight, so both splits reach
		/// Scoring1. A branch recurses only if the leftover is a multiple of 3. A partial removal
		/// can't pass that check: from 6 cards, taking 2 leaves 4. TryRemove returns copies, and
		/// each recorded card is popped after the call, so sibling branches see the caller's lists.
		/// </summary>
		private bool SearchAllTricks(int depth, MJHand hand, List<Card> g1, List<Card> g2, List<Card> g3) {
			print ("SearchAllTricks,depth="+depth);
			print ("SearchAllTricks,g1="+g1.Count+",g2="+g2.Count+",g3="+g3.Count);
			if (g1.Count + g2.Count + g3.Count == 0) {
				Scoring1 (hand);
				print ("SearchAllTricks done,depth="+depth);
				return true;
			} else if (g1.Count % 3 != 0 || g2.Count % 3 != 0 || g3.Count % 3 != 0) {
				print ("SearchAllTricks failed,depth="+depth);
				return false;
			}
			bool result1 = false;
			bool result2 = false;
			if (g1.Count > 0) {
				List<Card> left = TryRemoveFirstTrio (g1);
				if (left.Count % 3 == 0) {
					hand.mTrios2.Add (g1.First ());
					result1 = SearchAllTricks (depth + 1, hand, left, g2, g3);
					hand.mTrios2.Remove (hand.mTrios2.Last ()); // full deep search.
				}
				left = TryRemoveFirstStraight (g1);
				if (left.Count % 3 == 0) {
					hand.mStraights.Add (g1.First ());
					result2 = SearchAllTricks (depth + 1, hand, left, g2, g3);
					hand.mStraights.Remove (hand.mStraights.Last ()); // full deep search. 
				}
			} else if (g2.Count > 0) {
				List<Card> left = TryRemoveFirstTrio (g2);			
				if (left.Count % 3 == 0) {
					hand.mTrios2.Add (g2.First ());
					result1 = SearchAllTricks (depth + 1, hand, g1, left, g3);
					hand.mTrios2.Remove (hand.mTrios2.Last ());
				}
				left = TryRemoveFirstStraight (g2);
				if (left.Count % 3 == 0) {
					hand.mStraights.Add (g2.First ());
					result2 = SearchAllTricks (depth + 1, hand, g1, left, g3);
					hand.mStraights.Remove (hand.mStraights.Last ());
				}
			} else if (g3.Count > 0) {
				List<Card> left = TryRemoveFirstTrio (g3);
				if (left.Count % 3 == 0) {
					hand.mTrios2.Add (g3.First ());
					result1 = SearchAllTricks (depth + 1, hand, g1, g2, left);
					hand.mTrios2.Remove (hand.mTrios2.Last ());
				}
				left = TryRemoveFirstStraight (g3);
				if (left.Count % 3 == 0) {
					hand.mStraights.Add (g3.First ());
					result2 = SearchAllTricks (depth + 1, hand, g1, g2, left);
					hand.mStraights.Remove (hand.mStraights.Last ());
				}
			}
			print ("SearchAllTricks exited,depth="+depth);
			return result1 || result2;
		}

		/// <summary>
		/// Builds every pong from exposed pongs, concealed kongs, word trios from Scoring and
		/// suited trios from the search. Straights come from exposed chows plus the search.
		/// </summary>
		private void Scoring1(MJHand hand) {
			print ("Scoring1 called");
			List<ScoreElement> scores1 = new List<ScoreElement> ();
			List<Card> pongs = new List<Card> (); // get first from all pongs and concealed pongs
			foreach (List<Card> list in hand.pongs) {
				pongs.Add (list.First ());
			}
			foreach (List<Card> list in hand.hideKongs) {
				pongs.Add (list.First ());
			}
			pongs.AddRange (hand.mTrios); 
			pongs.AddRange (hand.mTrios2);
			List<Card> straights = new List<Card> (); // get first from all chows
			foreach (List<Card> list in hand.chows) {
				straights.Add (list.First ());
			}
			straights.AddRange (hand.mStraights);

			int[] countPongs = new int[27];
			int[] countChows = new int[27];
			int[] countStraights = new int[27];
			foreach (Card card in pongs) {
				if (!card.IsWord ()) {
					countPongs [card.GetCardType ()]++;
				}
			}
			foreach (Card card in straights) {
				if (!card.IsWord ()) {
					countChows [card.GetCardType ()]++;
				}
			}
			foreach (Card card in hand.mStraights) {
				if (!card.IsWord ()) {
					countStraights [card.GetCardType ()]++;
				}
			}
				
			// No pongs and a suited pair give the command-hand element.
			if (pongs.Count == 0 && !hand.mPair.IsWord()) { // 将
				scores1.Add (HKMahjongGame.HKMJScores[HKMahjongScoring.COMMAND_HAND]);
			}

			// A word or terminal pair with every set made of terminals or words, at least one suit
			// and no straights scores MIXED_9 if words are present, else ALL_9.
			if (hand.mPair.IsWord () || hand.mPair.Is19 ()) { //将牌是字或1、9
				if (IsAll19orWord (straights, pongs)) {
					if (hand.hasSuite [0] || hand.hasSuite [1] || hand.hasSuite [2]) {
						if (straights.Count == 0) {
							if (hand.hasSuite [3]) {
								scores1.Add (HKMahjongGame.HKMJScores[HKMahjongScoring.MIXED_9]);
							} else {
								scores1.Add (HKMahjongGame.HKMJScores[HKMahjongScoring.ALL_9]);
							}
						}
					}
				}
			}
			print ("scoring1: check allpongs");
			if (straights.Count == 0) { // all pongs
				print ("scoring1: check allpongs ok!!");
				scores1.Add (HKMahjongGame.HKMJScores [HKMahjongScoring.ALL_PONGS]);
			}
			// Replaces the best only when strictly higher, so on a tie the earlier split is kept.
			if (CountPoints (scores1) > CountPoints (hand.mScores)) {
				hand.mScores = scores1;
			}
			print ("scoring1: scores1.Count="+scores1.Count);
		}

		/// <summary>
		/// Works on a copy. It removes the first card and then up to two more immediately after it
		/// with the same type, which relies on sorted input. For [2,2,2,5,6,7] it returns [5,6,7];
		/// for [2,2,5] it returns [5], whose count shows the trio failed.
		/// </summary>
		private List<Card> TryRemoveFirstTrio(List<Card> cards) {
			List<Card> temp = new List<Card> (cards);
			if (temp.Count == 0) return temp;
			Card first = temp.First ();
			temp.Remove (first);
			if (temp.Count == 0) return temp;
			Card next = temp.First ();
			if (next.GetCardType () == first.GetCardType ()) {
				temp.Remove (next);
				if (temp.Count == 0) return temp;
				next = temp.First ();
				if (next.GetCardType () == first.GetCardType ()) {
					temp.Remove (next);
				}
			}
			return temp;
		}

		/// <summary>
		/// Removes the first card and then any card of type +1 and type +2 found anywhere in the
		/// copy; [3,4,4,5] leaves [4]. Each list holds one suit, so type +1 past a suit's end finds
		/// nothing rather than another suit's card.
		/// </summary>
		private List<Card> TryRemoveFirstStraight(List<Card> cards) {
			List<Card> temp = new List<Card> (cards);
			if (temp.Count == 0) return temp;
			Card first = temp.First ();
			temp.Remove (first);
			if (temp.Count == 0) return temp;
			Card found = Card.FindCardFromList (temp, first.GetCardType() + 1);
			if (found != null) {
				temp.Remove (found);
				if (temp.Count == 0) return temp;
				found = Card.FindCardFromList (temp, first.GetCardType () + 2);
				if (found != null) {
					temp.Remove (found);
				}
			} 
			return temp;
		}
		/// <summary>
		/// Lets this class, which has no base class, log through print like a MonoBehaviour.
		/// </summary>
		private void print(string msg) {
			Debug.Log (msg);
		}

		/// <summary>
		/// Straights pass only if they start at sequence number 1 or 7; trios must be words or pass
		/// Is19.
		/// </summary>
		private bool IsAll19orWord(List<Card> straight, List<Card> trio) {
			foreach (Card card in straight) {
				if (card.GetSequenceNumber () != 1 && card.GetSequenceNumber () != 7) {
					return false;
				}
			}
			foreach (Card card in trio) {
				if (!card.IsWord () && !card.Is19 ()) {
					return false;
				}
			}
			return true;
		}

		//计算总分
		public int CountPoints(List<ScoreElement> scores) {
			int result = 0;
			foreach (ScoreElement score in scores) {
				result = result + score.point;
			}
			return result;
		}

		//至少要有3分才胡牌
		public bool Winnable(PlayerEntity player, int pos, int wind) {
			List<ScoreElement> scores = Scoring(player, pos, wind);
			int count = 0;
			foreach (ScoreElement e in scores) {
				e.print ();
				if (e.id != HKMahjongScoring.ONE_FLOWER) {
					count = count + e.point;
				}
			}
			print ("Winnable,score="+count);
			return count >= minScore;
		}
	}
}
