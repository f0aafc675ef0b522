/*
 * Fetches leaderboard pages and a single user's rank from the rank server, and keeps the parsed
 * results in public arrays indexed by rank type. Callers start a request with GetRanks or
 * GetMyRank and then poll those arrays. A slot is null while its request is pending and stays null
 * if the request fails. Each parsed Rank may also start a photo download that fills its photo
 * field later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using P31RestKit;

/// <summary>
/// One leaderboard row; ParseRank fills most fields but not rankid or ties.
/// </summary>
public class Rank{
    public int rankid;
	public int rank;
	public long score;
	public string userid;   
	public string nickname;
	public string userimage;
	public int matches;
	public int wins;
 	public int selfDraws;
	public int losses;
	public int ties ;
	public double scoringForce;
	public double winForce;
	public double selfdrawForce;
	public Texture2D photo;			
}

public class RankService : MonoBehaviour {
	
	private static readonly string ranksURL 
		= "https://game-server.example:8080/MJ13/rest/ranks";
	private static readonly string ranksURLOnline 
		= "https://game-server.example:8080/MJ13/rest/ranksOnline";
	private static readonly string scoringForceURL 
		= "https://game-server.example:8080/MJ13/rest/scoringForces";
	
	private static readonly string winForceURL 
		= "https://game-server.example:8080/MJ13/rest/winForces";
	
	private static readonly string selfDrawForceURL 
		= "https://game-server.example:8080/MJ13/rest/selfdrawForces";
	
	/// <summary>
	/// Indexed by rank type, so only types 0 and 1 have an address, although the per-type arrays
	/// below have four slots.
	/// </summary>
	private static readonly string[] urls = {
		ranksURL,
		ranksURLOnline
	};
	
	/// <summary>
	/// Rows per page; sent as the window parameter and used to turn the total count into a page
	/// count.
	/// </summary>
	private static readonly int windowSize=10;
	
	public List<Rank>[] ranks  = new List<Rank>[4];
	public Rank[] myRanks = new Rank[4];
	public DateTime[] timestamps = new DateTime[4];
	public int[] totalPages = new int[4]; 
						
	// Use this for initialization
	void Start () {
      
	}
	
	public void GetMyRank(int rankType, string userid){
		StartCoroutine(SendMyRankRequest(rankType, userid));
	}
	
	public void GetRanks(int rankType, int page){
		
		// Cleared before the coroutine starts so a poller never sees the previous page as current.
		ranks[rankType] = null;
		StartCoroutine(SendRankRequest(rankType, page));
	}
	
	IEnumerator SendRankRequest(int type, int page){
		ranks[type] = null;
		WWW www = new WWW(urls[type]+ "?page=" + page + "&window=" + windowSize);				
		yield return www;		
				
		
		if (!string.IsNullOrEmpty(www.error)){
		   print("SendRankRequest error:"+ www.error);
		} else {
		   print("Rank page content:"+ www.text);		   
		   // The list is replaced only when the body parses as an array; otherwise the slot stays
		   // null.
		   var nodes = SimpleJSON.JSON.Parse(www.text).AsArray;
		   if (nodes!=null){			   		   
			   ranks[type] = new List<Rank>();
			   foreach (SimpleJSON.JSONNode node in nodes){
			       Rank rank = ParseRank(node);		  
			       ranks[type].Add(rank);
			   }
		   }
		}
	}
	
	Rank ParseRank(SimpleJSON.JSONNode node){
	    Rank rank = new Rank();
	    rank.userimage = node["userimage"];		    
	    // The download runs on its own, so photo stays null until it completes.
	    if (rank.userimage !=null)
	       StartCoroutine(RequestPhoto(rank));
	    rank.userid = node["userid"];
	    rank.nickname = node["nickname"];
	    rank.rank = node["rank"].AsInt;
	    rank.matches = node["matches"].AsInt;
	    rank.score = node["score"].AsInt;
	    rank.scoringForce = node["scoringForce"].AsDouble;
	    rank.wins = node["wins"].AsInt;
	    rank.winForce = node["winForce"].AsDouble;
	    rank.selfDraws = node["selfDraws"].AsInt;
	    rank.selfdrawForce = node["selfdrawForce"].AsDouble;
	    rank.losses = node["losses"].AsInt;	
		return rank;
	}
	
	IEnumerator RequestPhoto(Rank rank){
		WWW www = new WWW(rank.userimage);
		yield return www;
		rank.photo = www.texture;			
	}
	
	IEnumerator SendMyRankRequest(int type, string userid){
		myRanks[type] = null;
		WWW www = new WWW(urls[type]+"/"+userid);
		yield return www;

		print("MyRank content:"+ www.text);
		
		var node = SimpleJSON.JSON.Parse(www.text);
		
		if (node!=null){
		   myRanks[type] = ParseRank(node);		                
		   // The timestamp must be a numeric string of Java epoch milliseconds, or long.Parse
		   // throws.
		   long t = long.Parse((string)node["timestamp"]);			
		   print("t=" + t);
		   timestamps[type] = ConvertJavaMiliSecondToDateTime(t);	
		   print("timestamp=" + timestamps[type]);
		   
		   int count = node["count"].AsInt;
	       // Example: count 25 with window 10 gives ceil(2.5) = 3 pages; count 0 gives 0.
	       totalPages[type] =(int) Math.Ceiling ( (double)count / (double) windowSize);
		}
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// Java timestamps count milliseconds from the Unix epoch in UTC; 86,400,000 ms is one day
	/// after the epoch, which is then shifted to the device's local time.
	/// </summary>
	public DateTime ConvertJavaMiliSecondToDateTime(long javaMS)
	{
	    DateTime refTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	    return refTime.Add(new TimeSpan(javaMS * TimeSpan.TicksPerMillisecond)).ToLocalTime();
	}
	

}
