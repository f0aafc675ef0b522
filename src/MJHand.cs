/*
 * Holds one player's mahjong hand: the cards held, the flowers, the drawn card, and the melds,
 * both together in tricks and grouped by kind. Only myCards and myFlowers are saved and printed.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;


public class MJHand
{
	/// <summary>
	/// Unlike the meld lists below, myCards and myFlowers start null.
	/// </summary>
	public List<Card> myCards;
	public List<Card> myFlowers;
	public Card picked;
	public bool onKonging = false;
	public Card mPair;

	public List<Card> discardedPool = new List<Card>();
	public List<List<Card>> tricks = new List<List<Card>>(); //碰或上(second of a trick is the third card, pong or chow) or 暗槓 或 明槓
	public List<List<Card>> pongs = new List<List<Card>>(); 
	public List<List<Card>> kongs = new List<List<Card>>(); 
	public List<List<Card>> hideKongs = new List<List<Card>>();
	public List<List<Card>> chows = new List<List<Card>>();
	public List<Card> mTrios = new List<Card>();
	public List<Card> mStraights = new List<Card>();
	public List<Card> mTrios2 = new List<Card>();
	public List<ScoreElement> mScores = new List<ScoreElement>();
	/// <summary>
	/// Four flags, all false at first.
	/// </summary>
	public bool[] hasSuite = {false, false, false, false};



	public MJHand()
	{



	}

	public void Encode(string header)
	{
		// The keys are the header plus "_myCards" and "_myFlowers"; for example, the header "p1"
		// gives "p1_myCards".
		Card.SaveList(myCards, header + "_myCards");
		Card.SaveList(myFlowers, header + "_myFlowers");
	}

	public void Print()
	{
		MonoBehaviour.print("---myCards:");
		Card.Print(myCards);
		MonoBehaviour.print("---myFlowers:");
		Card.Print(myFlowers);
	}

	
}
