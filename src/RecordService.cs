/*
 * Reads and posts a player's record on the record server, with gameMode 0 for the regular game and
 * 1 for online play. Every request reports through the single stored resultDelegate. It passes -1
 * with null on a network error, or 0 with the parsed body. A later call therefore replaces the
 * callback of an earlier request still in flight.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;
using System.Security.Cryptography;
using P31RestKit;

public class RecordService : MonoBehaviour {
	private static readonly string RECORD_URL
		= "https://game-server.example:8080/MJ13/rest/records";
	
	private RecordResultDelegate resultDelegate;

	public delegate void RecordResultDelegate(int resultCode, SimpleJSON.JSONNode record);
	string tokenId;string token;
	public void GetRecord(string userid, RecordResultDelegate _delegate)
	{
		resultDelegate = _delegate;
		StartCoroutine(SendRecordRequest(0, userid));	
	}
		
	
	public void GetRecord_online(string userid, RecordResultDelegate _delegate)
	{
		resultDelegate = _delegate;
		StartCoroutine(SendRecordRequest(1, userid));	
	}
	
	public void SetDelegate(RecordResultDelegate _delegate)
	{
		resultDelegate =_delegate;
	}
	
	public void UploadRecord(string userid, string record){		 		
		StartCoroutine(PostRecord(0, userid, record));		
	}

	public void UploadRecord_online(string userid, string record){		 		
		StartCoroutine(PostRecord(1, userid, record));		
	}

	/// <summary>
	/// resultDelegate is called here without a null check, so it must be set first, as GetRecord
	/// does. The token is Root.Encrypt_1 of the user id, URL-escaped for the query string.
	/// </summary>
	IEnumerator SendRecordRequest(int gameMode, string userid){
		
		print ("SendRecordRequest,gameMode=" + gameMode + ",userid=" + userid);
		WWW www = new WWW (RECORD_URL + "/" + userid + "?token="+ WWW.EscapeURL (Root.Encrypt_1 (userid))+"&gameMode=" + gameMode);
			
		yield return www;
		
		if (!string.IsNullOrEmpty(www.error)){
		    print("SendRecordRequest error:"+ www.error);			
			resultDelegate (-1, null);	
		} else {		   	
		    print("SendRecordRequest result:"+ www.text);                 
			SimpleJSON.JSONNode record= SimpleJSON.JSON.Parse(www.text);				
            resultDelegate (0, record);			
		}
	}
	
	
	IEnumerator PostRecord(int gameMode, string userid, string json_record)
	{
	    MonoBehaviour.print("MJ13Timer:PostRecord,json_record="+json_record);              
		WWWForm form = new WWWForm();		
		form.AddField("gameMode", gameMode);
		form.AddField ("record", json_record);	
		// Sends the token stored under "token" at registration, not one derived from the user id
		// as the read request does.
		token= Root.ReadString("token");
		form.AddField ("token", token);
		WWW www = new WWW(RECORD_URL+"/"+userid, form);
		
		yield return www;
		
		if (!string.IsNullOrEmpty(www.error)){
			
		     // Posting without a delegate is allowed; the result is then dropped.
		     if (resultDelegate !=null )
		     resultDelegate(-1, null);
			
		} else {
			SimpleJSON.JSONNode record = SimpleJSON.JSON.Parse(www.text);	
					
			if (resultDelegate !=null )
		        resultDelegate(0, record);
						 			
		}			
	}
	 
	
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	
	
}
