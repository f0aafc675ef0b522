/*
 * Builds a mahjong player from stored data, from a server account node or from defaults, and saves
 * it back through Root under keys that start with "user_" plus the user id. Each player holds
 * scoring, battle and online Records. Any record that is not loaded gets its HKMahjong initial
 * score, and currentRecord starts on the scoring one. The four profile flags go through Root's
 * encrypted int calls as 1 or 0. UnArchive builds a player only once the bare "user_<id>" key
 * exists.
 */
using System;
using UnityEngine;

public class Player : PlayerEntity
{						
	public bool isPremium = false;
	public int point;
	public bool mute = false;//是否靜音
	public bool tileVoice = false;//麻雀音效
	
		
	/// <summary>
	/// Player(true) runs first, so records are loaded or defaulted before the name, image and
	/// gender defaults below are set.
	/// </summary>
	public Player() : this(true)
	{
		 MonoBehaviour.print("Player()");
		 this.username = string.Empty;
		 this.imageFile = "ai_0";
		 this.gender = Gender_.MALE;
	}
	
	/// <summary>
	/// With false, nothing is read or written and every record starts at its initial score. With
	/// true, the scoring and battle records are written straight back after loading or defaulting,
	/// while the online record is only created in memory.
	/// </summary>
	public Player(bool loadFromStorage)
	{
		 						
		 if (loadFromStorage){
		 	 this.scoringRecord = Record.UnarchiveEncryptedRecord("user_"+userid+"_s");			 			
		     this.battleRecord = Record.UnarchiveEncryptedRecord("user_"+userid+"_b");			 		     						 
		 }
		
		if (this.scoringRecord == null){
		    this.scoringRecord = new Record();
		    this.scoringRecord.score = HKMahjong.INITIAL_SCORING_SCORE;			
		}
	
		if (this.battleRecord == null){
		    this.battleRecord = new Record();
			this.battleRecord.score = HKMahjong.INITIAL_BATTLE_SCORE;
		}
		
		if (this.onlineRecord == null){
		    this.onlineRecord = new Record();
			this.onlineRecord.score = HKMahjong.INITIAL_ONLINE_SCORE;
		}
		
		this.currentRecord = this.scoringRecord;
						
		if (loadFromStorage){			
		    this.scoringRecord.ArchiveRecordEncrypted("user_"+userid+"_s");  
            this.battleRecord.ArchiveRecordEncrypted("user_"+userid+"_b");		
		}
	}
	
	/// <summary>
	/// Each flag is true only when its stored int is exactly 1.
	/// </summary>
	public Player(String userid)
 	{
		this.userid = userid;
		
		string headerName = "user_" + userid;
		
		UnarchiveUserProfile();
		
		isPremium = Root.ReadEncryptedInt(headerName+"_isPremium")==1;
		point = Root.ReadEncryptedInt(headerName +"_point");
		mute = Root.ReadEncryptedInt(headerName + "_mute")==1;
	    tileVoice = Root.ReadEncryptedInt(headerName + "_tileVoice")==1;
	
		scoringRecord = Record.UnarchiveEncryptedRecord(headerName+"_s");		
		battleRecord  = Record.UnarchiveEncryptedRecord(headerName+"_b");		 
		onlineRecord = Record.UnarchiveEncryptedRecord(headerName+"_o");
		
		// Defaulted scoring and battle records are saved at once so the next load finds them; a
		// defaulted online record is not saved.
		if (scoringRecord == null){
		    scoringRecord = new Record();
			scoringRecord.score = HKMahjong.INITIAL_SCORING_SCORE;
			scoringRecord.ArchiveRecordEncrypted(headerName+"_s");
		}
		currentRecord = scoringRecord;
		
		if (battleRecord == null){
		    battleRecord = new Record();
			battleRecord.score = HKMahjong.INITIAL_BATTLE_SCORE;
			battleRecord.ArchiveRecordEncrypted(headerName+"_b");		 	
		}
		
		if (onlineRecord == null){
		    onlineRecord = new Record();
			onlineRecord.score = HKMahjong.INITIAL_ONLINE_SCORE;
		}
				
	} 
	
	/// <summary>
	/// Gives the player fresh default records instead of stored ones, then saves the profile so
	/// UnArchive can rebuild this user later.
	/// </summary>
	public Player(SimpleJSON.JSONNode account)  {
		this.userid = account["accountid"];		
		this.username = account["username"];
		this.point = account["point"].AsInt;
		this.gender = (Gender_) account["gender"].AsInt;
		this.imageFile = account["userimage"];		
		this.isPremium = account["premium"].AsBool;
		Debug.Log("this.isPremium="+this.isPremium);
		this.mute = account["mute"].AsBool;
		this.tileVoice = account["tileVoice"].AsBool;
		Debug.Log("this.tileVoice=" + this.tileVoice);

		if (imageFile == null){			
			imageFile = (gender == Gender_.MALE)?"ai_0":"ai_0b";
		}
		                       		
		this.isPremium = account["isPremium"].AsInt==1;
        scoringRecord = new Record();
		scoringRecord.score = HKMahjong.INITIAL_SCORING_SCORE;			
		 				
		this.currentRecord = scoringRecord;
		 										 				
		battleRecord = new Record();
		battleRecord.score = HKMahjong.INITIAL_BATTLE_SCORE;
		
		onlineRecord = new Record();
		onlineRecord.score = HKMahjong.INITIAL_ONLINE_SCORE;

		ArchiveProfile();
	}
	
	/// <summary>
	/// Matches currentRecord against the three records by reference; if it points at none of them,
	/// for example sessionRecord, nothing is written.
	/// </summary>
	public void ArchiveCurrentRecord(){
		if (this.currentRecord == this.scoringRecord){
			this.scoringRecord.ArchiveRecordEncrypted("user_"+this.userid+"_s");
		} else if (this.currentRecord == this.battleRecord){
			this.battleRecord.ArchiveRecordEncrypted("user_"+this.userid+"_b");
		} else if (this.currentRecord == this.onlineRecord){
			this.onlineRecord.ArchiveRecordEncrypted("user_"+this.userid+"_o");
		}
	}
	
	/// <summary>
	/// Declared without override, so this hides the base method; the base write of name, image and
	/// gender runs after the four flags.
	/// </summary>
	public void ArchiveProfile(){
		string headerName = "user_"+userid;
		Root.WriteIntEncrypted(headerName+"_isPremium", isPremium?1:0);
		Root.WriteIntEncrypted(headerName+"_point", point);
		Root.WriteIntEncrypted(headerName+"_mute", mute?1:0);	
		Root.WriteIntEncrypted(headerName+"_tileVoice", tileVoice?1:0);		
		
		base.ArchiveProfile();
	}
	
		
	
	public static Player UnArchive(string userid)
	{						
		string headerName = "user_"+userid;
		
		// This bare key is the one PlayerEntity.ArchiveProfile writes with the username.
		if (!Root.HasKey(headerName))
			return null;
		
		Player player = new Player(userid);
	    		
		return player;
	}
	
	   	
}
