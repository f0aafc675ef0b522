/*
 * Holds one mode's game statistics (counts, score, best hand and a counter per scoring type) and
 * saves or restores them through Root under keys of the form "re_<header>_<field>". There are two
 * layouts. The plain one stores one int per fan counter. The encrypted one encrypts the five
 * counts, keeps the top-score fields plain and packs the fan counters into one comma-separated
 * string. When that string is absent or too short, UnarchiveEncryptedRecord falls back to the
 * per-counter keys, so either layout loads. ToJSONNode turns a record into JSON with a check code.
 */
using UnityEngine;

using System;

public class Record {
	
	public int score;
	public int matches;
		
	public int wins;
 	public int selfDraws;
	public int losses; 	
	public int topScore;
	
	public int topFanType;
	public int topFanScore;
	public WinHand topScoreWinHand;
		
	/// <summary>
	/// One slot per scoring type; the encrypted save reads slot 0 without a check, so this length
	/// must be at least one.
	/// </summary>
	public int[] fanCounter = new int[(int)HKMahjongScoring.NUM_SCORE_TYPE];
	
	public Record()
	{
		
	}
		
	public void ArchiveRecord(string username){		
 	    WriteInt (username, "score", score);
		WriteInt (username, "matches", matches);
		WriteInt (username, "wins", wins);
		// selfDraws is stored under the "selfWins" key in both layouts, and the readers use the
		// same name.
		WriteInt (username, "selfWins", selfDraws);
		WriteInt (username, "losses", losses);
        WriteInt (username, "topScore", topScore);
		WriteInt(username, "topFanType", topFanType);
		WriteInt(username, "topFanScore", topFanScore);
		if (topScoreWinHand !=null)
		    topScoreWinHand.Save("re_"+username);
		for (int i=0;i<fanCounter.Length;i++)
		    WriteInt(username, "fan_"+i, fanCounter[i]);
		
	}
	
	public void ArchiveRecordEncrypted(string recordHeader){
		MonoBehaviour.print ("ArchiveRecordEncrypted:" + recordHeader);
		WriteIntEncrypted (recordHeader, "score", score);
		WriteIntEncrypted (recordHeader, "matches", matches);
		WriteIntEncrypted (recordHeader, "wins", wins);
		WriteIntEncrypted (recordHeader, "selfWins", selfDraws);
		WriteIntEncrypted (recordHeader, "losses", losses);
		WriteInt (recordHeader, "topScore", topScore);
		WriteInt(recordHeader, "topFanType", topFanType);
		WriteInt(recordHeader, "topFanScore", topFanScore);
		if (topScoreWinHand !=null)
		    topScoreWinHand.Save("re_"+recordHeader);
		// Example: counters {0, 2, 1} are written as "0,2,1".
		string unserialize_fan = string.Empty + fanCounter[0];
		for (int i=1;i<fanCounter.Length;i++)
			unserialize_fan = unserialize_fan+ "," + fanCounter[i];
		WriteString(recordHeader, "fan", unserialize_fan);
		
	}
	
	/// <summary>
	/// Clears only the five counts; the top-score fields and fan counters are kept.
	/// </summary>
	public void Reset() {				
		score = 0;
		matches = 0;
		wins = 0;
		losses = 0;
		selfDraws = 0;		
	}
	
    private void WriteInt(string username, string key, int value)
	{
	    Root.WriteInt("re_"+username+"_"+key, value);		
	}
		
	private void WriteIntEncrypted(string username, string key, int value)
	{	
		Root.WriteIntEncrypted("re_"+username+"_"+key, value);			
	}
	
	private void WriteStringEncrypted(string username, string key, string value)
	{
	    Root.WriteStringEncrypted("re_"+username+"_"+key, value);
		 
	}
	
	private void WriteString(string username, string key, string value)
	{
	    Root.WriteString("re_"+username+"_"+key, value);
	}
	
    public static Record UnarchiveRecord(string username){
		var record = new Record();
		var recordHeader = "re_"+username+"_";	
	    // A key seen by either Root or PlayerPrefs counts as saved; null tells the caller nothing
	    // was stored.
	    if (!Root.HasKey(recordHeader+"score") && 
			!PlayerPrefs.HasKey(recordHeader+"score"))
			return null;	
			
        record.score = ReadInt(username, "score");
		record.matches = ReadInt(username, "matches");
		record.wins = ReadInt(username, "wins");
		record.selfDraws = ReadInt(username, "selfWins");
		record.losses = ReadInt(username, "losses");
		record.topScore = ReadInt(username, "topScore");
		record.topFanType = ReadInt(username, "topFanType");
		record.topFanScore = ReadInt(username, "topFanScore");			
		record.topScoreWinHand = WinHand.Load("re_" + username);
		for (int i=0;i<record.fanCounter.Length;i++)
		    record.fanCounter[i] = ReadInt(username, "fan_"+i);
			
		return record;
	} 
	
	public static Record UnarchiveEncryptedRecord(string recordHeader){
		
		MonoBehaviour.print("UnarchiveEncryptedRecord:" + recordHeader);
		
		var record = new Record();
		var newRecordHeader = "re_"+recordHeader+"_";		
		// The score key alone decides whether a record exists; without it, null is returned and no
		// other key is read.
		if (!Root.HasKey(newRecordHeader+"score"))
			return null;
			
		record.score = ReadEncryptedInt(recordHeader, "score");
		record.matches = ReadEncryptedInt(recordHeader, "matches");
		record.wins = ReadEncryptedInt(recordHeader, "wins");
		record.selfDraws = ReadEncryptedInt(recordHeader, "selfWins");
		record.losses = ReadEncryptedInt(recordHeader, "losses");		
		record.topScore = ReadInt(recordHeader, "topScore");
		record.topFanType = ReadInt(recordHeader, "topFanType");
		record.topFanScore = ReadInt(recordHeader, "topFanScore");			
		record.topScoreWinHand = WinHand.Load("re_" + recordHeader);
		
		string unserialize_fan = ReadString(recordHeader, "fan");
		
		if (unserialize_fan != null){			 
			 var fans = unserialize_fan.Split(',');
			 // The packed string is used only when it has at least one entry per counter; extra
			 // entries are ignored, and each used entry must parse as an int or int.Parse throws.
			 // Otherwise counters come from the plain "fan_<i>" keys.
			 if (fans!=null && fans.Length >= record.fanCounter.Length){
				 for (int i=0;i<record.fanCounter.Length;i++)
				     record.fanCounter[i] = int.Parse(fans[i]);
			  } else {
				for (int i=0;i<record.fanCounter.Length;i++)
		           record.fanCounter[i] = ReadInt(recordHeader, "fan_"+i);
			  }
		}else{
			for (int i=0;i<record.fanCounter.Length;i++)
		       record.fanCounter[i] = ReadInt(recordHeader, "fan_"+i);
		}
			 		
		return record;
	}
	
	private static int ReadInt(string username, string key)
	{		
		return Root.ReadInt("re_"+username+"_"+key);
	}
		
	private static int ReadEncryptedInt(string username, string key)
	{	
		return Root.ReadEncryptedInt("re_"+username+"_"+key);			
	}
	
	private static string ReadEncryptedString(string username, string key)
	{
	    return Root.ReadEncryptedString("re_"+username+"_"+key);		 
	}
	
	private static string ReadString(string username, string key)
	{
	    return Root.ReadString("re_"+username+"_"+key);
	}
	
	
	public SimpleJSON.JSONNode ToJSONNode(bool isTopScore){
		var record = new SimpleJSON.JSONClass();
		record["score"].AsInt = score;
		record["matches"].AsInt = matches;
		record["wins"].AsInt = wins;
		record["selfDraws"].AsInt = selfDraws;
		record["losses"].AsInt = losses;	
		// The code passes a fixed prefix, the sum score + matches + wins and the current player's
		// id to Root.StringToMD5; for example 100, 5 and 2 contribute "107". Account.currentPlayer
		// must be set.
		record["code"] =
			Root.StringToMD5 ("HK13MJ" + (score +matches + wins)+Account.currentPlayer.userid);

		// The best hand is included only when it is requested and one exists.
		if (isTopScore && topScoreWinHand != null)
		   record["topScore"] = topScoreWinHand.MakeJSONNode();
		var fan = new SimpleJSON.JSONArray();
		for (int i = 0; i < fanCounter.Length; i++) {
			fan [i].AsInt = fanCounter [i];
		}

		record ["fan"] = fan;		
		MonoBehaviour.print("ToJSONNode="+record.ToString());
		return record;
	}		
}
