/*
 * Describes a finished winning hand: its score, scoring items, melds, held cards, flowers and
 * winning card. It moves the hand between three forms: keys stored through Root by Save and Load,
 * a JSON string read by ParseWinHand, and a JSON node built by MakeJSONNode. Save and Load share
 * the key prefix header plus "_winHand_", and the score key marks whether a stored hand exists.
 * Both JSON methods use the same field names and store each card by its index.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class WinHand
{
	public int score;
	public List<ScoreElement> scoreElements = null;
	public List<List<Card>> tricks = null; //碰或上(second of a trick is the third card, pong or chow) or 暗槓 或 明槓
	public List<Card> cards = null; // 對(first pair) + 手上
	public List<Card> flowers = null;
	public Card winCard;

	public WinHand()
    {
		
    }

	public void Save(string header)
	{
		header += "_winHand_";
		Root.WriteInt( header + "score", score);
		// Counts are written only for lists that are not null; Load reads them back to know how
		// many numbered entries to fetch.
		if (scoreElements != null)
		{
			Root.WriteInt(header + "cntScoreElements", scoreElements.Count);
			for (int i = 0; i < scoreElements.Count; i++)
			{
				scoreElements[i].Save(header, i);
			}
		}
		if (tricks != null)
		{
			Root.WriteInt(header + "cntTricks", tricks.Count);
			for (int i = 0; i < tricks.Count; i++)
			{
				Card.SaveList(tricks[i], header + "trick_" + i);
			}
		}
		if (cards != null)
		{
			Card.SaveList(cards, header + "cards");
		}
		if (flowers != null)
		{
			Card.SaveList(flowers, header + "flowers");
		}
		if (winCard != null)
		{
			Root.WriteInt(header + "winCard", winCard.index);

		}
		else
			PlayerPrefs.DeleteKey(header + "winCard");
	}

	public static WinHand Load(string header)
	{
		header += "_winHand_";
		// A missing score key means no hand is stored under this header, so null is returned
		// rather than an empty hand.
		if (!Root.HasKey(header + "score"))
		{
			return null;
		}

		WinHand hand = new WinHand();
		hand.score = Root.ReadInt(header + "score");
		hand.scoreElements = new List<ScoreElement>();
		int cntScoreElements = Root.ReadInt(header + "cntScoreElements");
		for (int i = 0; i < cntScoreElements; i++)
		{
			hand.scoreElements.Add(ScoreElement.Load(header, i));
		}
		hand.tricks = new List<List<Card>>();
		int cntTricks = Root.ReadInt(header + "cntTricks");
		for (int i = 0; i < cntTricks; i++)
		{
			hand.tricks.Add(Card.LoadList( header + "trick_"+i));
		}
		hand.cards = Card.LoadList(header + "cards");
		hand.flowers = Card.LoadList(header + "flowers");
		// winCard stays null when Save recorded none.
		hand.winCard = Root.HasKey(header + "winCard") ? new Card(Root.ReadInt(header + "winCard")) : null;

		return hand;
	}


	public static WinHand ParseWinHand(string json)
	{
		Debug.Log ("ParseWinHand,json="+json);
		WinHand hand = new WinHand ();
		JSONNode node = JSON.Parse (json);
		// The score is read as a string and parsed; score elements carry only id and point, so
		// their name stays null.
		hand.score = int.Parse ((string)node ["score"]);
		hand.scoreElements = new List<ScoreElement>();
		JSONArray scoreElements = node ["scoreElements"].AsArray;
		foreach(JSONNode e in scoreElements){
			ScoreElement element = new ScoreElement ();
			element.id = (HKMahjongScoring)e["id"].AsInt;
			element.point = e ["point"].AsInt;
			hand.scoreElements.Add (element);
		}
		hand.tricks = new List<List<Card>>();
		JSONArray tricks = node ["tricks"].AsArray;
		// Each trick is itself a JSON array of card indices.
		foreach(JSONArray t in tricks){
			List<Card> trickCards = new List<Card> ();
			foreach (JSONNode c in t) {
				trickCards.Add (new Card (c.AsInt));
			}
			hand.tricks.Add (trickCards);
		}
		hand.cards = new List<Card>();
		JSONArray cards = node ["cards"].AsArray;
		foreach(JSONNode c in cards){
			hand.cards.Add (new Card (c.AsInt));
		}
		hand.flowers = new List<Card> ();
		JSONArray flowers = node ["flowers"].AsArray;
		foreach(JSONNode f in flowers){
			hand.flowers.Add (new Card (f.AsInt));
		}
		// Unlike in Load, winCard is always created here.
		hand.winCard = new Card (node["winCard"].AsInt);
		return hand;
	}

	/// <summary>
	/// scoreElements, tricks, cards and flowers must all be non-null; winCard is optional and is
	/// left out when null.
	/// </summary>
	public JSONNode MakeJSONNode(){
		JSONClass c = new JSONClass ();
		c ["score"].AsInt = score;
		JSONArray scoreElements = new JSONArray();
		foreach (ScoreElement e in this.scoreElements) {
			JSONClass node = new JSONClass ();
			node ["id"].AsInt = (int)e.id;
			node["point"].AsInt = e.point;
			scoreElements.Add(node);
		}
		c ["scoreElements"] = scoreElements;
		JSONArray tricks = new JSONArray ();
		foreach (List<Card> trick in this.tricks) {
			JSONArray trickNode = new JSONArray ();
			// Filling indices 0 to Count-1 in order keeps each array in the same order as its
			// list.
			for (int i = 0; i < trick.Count; i++) {
				trickNode [i].AsInt = trick [i].index;
			}
			tricks.Add (trickNode);
		}
		c ["tricks"] = tricks;
		JSONArray cards = new JSONArray ();
		for (int i = 0; i < this.cards.Count; i++) {
			cards [i].AsInt = this.cards [i].index;
		}
		c ["cards"] = cards;
		JSONArray flowers = new JSONArray ();
		for (int i = 0; i < this.flowers.Count; i++) {
			flowers [i].AsInt = this.flowers [i].index;
		}
		c ["flowers"] = flowers;
		if (winCard != null) {
			c ["winCard"].AsInt = winCard.index;
		}
		return c;
	}

	/// <summary>
	/// Expects every list and winCard to be set.
	/// </summary>
	public void Print()
	{
		MonoBehaviour.print("WinHand:");
		MonoBehaviour.print("\tscore:" + score);
		MonoBehaviour.print("\tscoreElements.Count=" + scoreElements.Count);
		foreach (ScoreElement e in scoreElements)
		{
			MonoBehaviour.print("\t\telement id=" + e.id + ",p=" + e.point);
		}
		MonoBehaviour.print("\ttricks.Cout=:" + tricks.Count);
		foreach(List<Card> trick in tricks) {
			MonoBehaviour.print ("\t\ttrick:");
			Card.Print (trick);
		}
		MonoBehaviour.print("\tcards:");
		Card.Print(cards);
		MonoBehaviour.print("\tflowers:");
		Card.Print(flowers);
		MonoBehaviour.print("\twinCard:");
		winCard.Print();
	}
}
