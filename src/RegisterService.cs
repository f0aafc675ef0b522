/*
 * Registers a new account with the server and reports the outcome through a callback. The
 * coroutine passes the email, password and device id through Root.Encrypt_1, posts them with the
 * plain nickname, and parses resultCode from the reply. On a success or nickname-request code it
 * stores the token and current user in Root and builds the Player that becomes the current
 * account. Any other code is passed on with a null player.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;
using System;
using P31RestKit;

public class RegisterService : MonoBehaviour {
	
	public delegate void RegisterResultDelegate(int resultCode, Player player);
	
	public const int REGISTER_FAIL = -1;
	public const int REGISTER_OK = 0;
	
	public const int REGISTER_ASKFOR_NICKNAME = 1;
	
	private static readonly string url 
		= "https://game-server.example:8080/MJ13/rest/register";
	private RegisterResultDelegate resultDelegate;
			
	// Use this for initialization
	void Start () {	
		
	}
	
	public void RegisterNordeTiaMJRequest(string email, string password, string nickname,
		RegisterResultDelegate _delegate)
	{
		resultDelegate = _delegate;
		StartCoroutine(RegisterToServerNordeTiaMJ(email, password, nickname));		
	}
		
	
	// Update is called once per frame
	void Update () {
	
	}
		
	IEnumerator RegisterToServerNordeTiaMJ(string email, string password, string nickname){		
		yield return new WaitForSeconds(0.1f);
		print("RegisterToServerNordeTiaMJ");
		 
		WWWForm form = new WWWForm();		
		form.AddField("site", "1");		
		form.AddField ("email", Root.Encrypt_1 (email));
		form.AddField ("password", Root.Encrypt_1 (password));
		form.AddField ("nickname", nickname);
		form.AddField ("devicetype", 1);		
		var deviceid = SystemInfo.deviceUniqueIdentifier;		
		form.AddField("deviceid", Root.Encrypt_1(deviceid));
		
		WWW www = new WWW(url, form);
		
		yield return www;
		
		if (!string.IsNullOrEmpty(www.error)){
		     print("LoginToServerAndroid error:"+ www.error);
			 resultDelegate(REGISTER_FAIL, null);
		} else {	
		     print("RegisterToServerNordeTiaMJ result received");
			 var registerResult = SimpleJSON.JSON.Parse(www.text);
			 print("result:"+(string)registerResult["resultCode"]);
			 // resultCode arrives as a string; if it is not a number, int.Parse throws and the
			 // callback is never called.
			 var resultCode = int.Parse((string)registerResult["resultCode"]);
			 string userid = string.Empty;
			 Player player =null;
			 if (resultCode==REGISTER_OK || resultCode==REGISTER_ASKFOR_NICKNAME)	
			 {
				 var account = registerResult["account"];		 
				 userid = (String)account["accountid"];
				 print("userid:"+userid);
				 string token = (String)account["token"];
				 print("token received:" + !string.IsNullOrEmpty(token));
				 
				 // RecordService sends this stored token with posted records.
				 Root.WriteString("token", token);		
			     Root.WriteStringEncrypted("password", password); 
				 Root.WriteString(Root.REGISTRY_CURRENT_USER, userid);
	             Root.WriteInt(Root.REGISTRY_CURRENT_ACCOUNTTYPE, 1);
				 
				 // The Player constructor archives the profile, so UnArchive can later rebuild
				 // this user from storage.
				 player = new Player(account);	
				 Account.nordetiaPlayer = player;							 
				 Account.currentPlayer = player;			    
				
			 }
			 
			resultDelegate(resultCode, player);
		}
	}
}
