/*
 * Logs a player in by one of three routes: an fbProfile string, the Android device identifier, or
 * an email with an optional password. It also requests password resets, and every request is a
 * form post awaited inside a coroutine. Each public method stores the caller's callback in a
 * shared field and starts the matching coroutine, which waits a tenth of a second, posts, parses
 * the JSON reply and calls that callback. On success the reply is reconciled with the Player kept
 * in Account, the profile is saved if anything changed, and Root records the current user and
 * account type.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;


public class LoginService : MonoBehaviour {


	/// <summary>
	/// LOGIN_FAIL is what the coroutines report on a network error; the other codes are matched
	/// against the resultCode the server returns.
	/// </summary>
	public const int LOGIN_CANCEL = -2;
	public const int LOGIN_FAIL = -1;
	public const int LOGIN_OK=0;
	public const int LOGIN_ASKFOR_NICKNAME = 1;
	public const int LOGIN_ASKFOR_PASSWORD = 2;
	public const int LOGIN_ASKFOR_REGISTER = 3;


	/// <summary>
	/// syncRecordNeeded asks the caller to pull the server's scoring record and uploadRecordNeeded
	/// asks it to push the local one; at most one of them is set per login.
	/// </summary>
	public delegate void LoginResultDelegate(int resultCode,  Player player, bool syncRecordNeeded, bool uploadRecordNeeded);

	/// <summary>
	/// All three login routes share this field, so starting a second login before the first replies
	/// sends both results to the latest callback.
	/// </summary>
	LoginService.LoginResultDelegate resultDelegate;
	private static readonly string loginURL = "https://mj-server.example:8080/MJ13/rest/login";

	public delegate void ResetPasswordDelegate(int resultCode);
	LoginService.ResetPasswordDelegate resetPasswordDelegate;
	private static readonly string resetPasswordURL = "https://mj-server.example:8080/MJ13/rest/resetPassword";


	void Start()
	{
		
	}
	public void LoginFBRequest(string fbProfile, LoginService.LoginResultDelegate _delegate)
	{
		this.resultDelegate = _delegate;
		StartCoroutine(LoginToServerFB(fbProfile)); 
	}
	/// <summary>
	/// Same as the overload above, but it takes the fbProfile string that Root keeps under the key
	/// "fbProfile".
	/// </summary>
	public void LoginFBRequest(LoginService.LoginResultDelegate _delegate)
	{
		this.resultDelegate = _delegate;

		string fbProfile = Root.ReadString("fbProfile");
		StartCoroutine(LoginToServerFB(fbProfile)); 
	}


	public void LoginAndroidRequest(LoginService.LoginResultDelegate _delegate)
	{
		this.resultDelegate = _delegate;
		string deviceId = SystemInfo.deviceUniqueIdentifier;
		StartCoroutine(LoginToServerAndroid(deviceId));
	}

	public void LoginNordeTiaMJRequest(string email, string password, LoginService.LoginResultDelegate _delegate)
	{
		this.resultDelegate = _delegate;
		StartCoroutine(LoginToServerNordeTiaMJ(email, password)); 
	}

	public void ResetPassword(string userid, string email, LoginService.ResetPasswordDelegate _delegate){
		resetPasswordDelegate = _delegate;
		StartCoroutine(ResetPasswordRequest(userid, email));
	}
		
	IEnumerator LoginToServerFB(string fbProfile) 
	{
		// The short wait moves the request to a later frame than the call that started it.
		yield return new WaitForSeconds(0.1f);
		print("LoginToGameServerFB");
		WWWForm form = new WWWForm ();
		// The site value picks the login route on the server, and the same number, 2 here, is
		// stored below as the current account type.
		form.AddField ("site", "2");
		form.AddField ("fbProfile", Root.Encrypt_1(fbProfile));



		WWW www = new WWW (loginURL, form);
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			print("LoginToGameServer error:" + www.error);
			resultDelegate(LOGIN_FAIL, null, false, false);
		}
		else
		{
			print (  "LoginToGameServer result received");
			JSONNode loginResult = JSON.Parse(www.text);
			print("result:"+loginResult["resultCode"]);
			bool syncRecordNeeded = false;
			bool uploadRecordNeeded = false;
			int resultCode = int.Parse((string)loginResult["resultCode"]);
			string userid = string.Empty;
			// LOGIN_ASKFOR_NICKNAME is handled like success: the account is still reconciled and
			// made current, and the caller learns from resultCode that a nickname is wanted.
			if(resultCode == LOGIN_OK || resultCode == LOGIN_ASKFOR_NICKNAME){
				JSONNode account = loginResult["account"];
				userid = (string)account["accountid"];
				print("userid:" + userid);
				string fbid = (string)account["fbid"];
				print("fbid:" + fbid);
				string token = (string)account["token"];
				print("token received");
				// Every route keeps the session token under "token", so each successful login
				// replaces the previous one.
				Root.WriteString("token", token);

				// An existing fbPlayer is updated in place only when it belongs to the same
				// account; otherwise a new Player is built from the reply and replaces it.
				if(Account.fbPlayer != null && Account.fbPlayer.userid.Equals(userid)){
					print("Account.fbPlayer != null && Account.fbPlayer.userid.Equals(userid)");
					int matches = int.Parse((string)account["matches"]);
					bool modified = false;
					// The side with more matches counts as newer. Example: local 10 and server 12
					// takes the server point and sets syncRecordNeeded, while local 12 and server
					// 10 sets uploadRecordNeeded instead.
					if(Account.fbPlayer.scoringRecord.matches != matches){
						if(matches > Account.fbPlayer.scoringRecord.matches){
							Account.fbPlayer.point = account["point"].AsInt;
							modified = true;
							syncRecordNeeded = true;
						}else if(matches < Account.fbPlayer.scoringRecord.matches) {
							uploadRecordNeeded = true;
						}  
					}
					// The server's point always wins, even when the local record has more matches.
					int point = account["point"].AsInt;
					if(point != Account.fbPlayer.point){
						Account.fbPlayer.point = point;
						modified = true;
					}
					bool isPremium = account["premium"].AsBool;
					// The server can only switch premium on here, never off.
					if(isPremium && !Account.fbPlayer.isPremium){
						Account.fbPlayer.isPremium = true;
						modified = true;
					}
					Debug.Log("Account.fbPlayer.isPremium=" + Account.fbPlayer.isPremium );
					int gender = account["gender"].AsInt;
					if(gender != (int)Account.fbPlayer.gender){
						Account.fbPlayer.gender = (Gender_)gender;
						modified = true;
					}
					bool mute = account["mute"].AsBool;
					if(mute != Account.fbPlayer.mute){
						Account.fbPlayer.mute = mute;
						modified = true;
					}
					bool tileVoice = account["tileVoice"].AsBool;
					Debug.Log("tileVoice=" + tileVoice );
					if(tileVoice != Account.fbPlayer.tileVoice){
						Account.fbPlayer.tileVoice = tileVoice;
						modified = true;
					}
					// A missing username or userimage in the reply leaves the local value
					// unchanged.
					string username = (string)account["username"];
					if(username != null && !username.Equals(Account.fbPlayer.username)){
						Account.fbPlayer.username = username;
						modified = true;
					}
					string image = (string)account["userimage"];
					if(image != null){
						if(Account.fbPlayer.imageFile == null || !Account.fbPlayer.imageFile.Equals(image)){
							Account.fbPlayer.imageFile = image;
							modified = true;
						}
					}
					// The profile is archived only when at least one field changed, so a login
					// that changes nothing does no write.
					if(modified){
						Account.fbPlayer.ArchiveProfile();
					}
				}else{
					print("newly installation");
					Account.fbPlayer = new Player(account);

				}
				Account.currentPlayer = Account.fbPlayer;
				Root.WriteString(Root.REGISTRY_CURRENT_USER, userid);
				Root.WriteInt(Root.REGISTRY_CURRENT_ACCOUNTTYPE, 2);
				Root.WriteString(Root.REGISTRY_FB_USER, userid);
				Root.WriteString(Root.REGISTRY_FB_ID, fbid);

			}
			print("calling resultDelegate");
			// This call is made for every parsed reply, including codes other than 0 and 1; in
			// those cases Account.fbPlayer is whatever it was before, possibly null.
			resultDelegate(resultCode, Account.fbPlayer, syncRecordNeeded, uploadRecordNeeded);
		}
	}


	IEnumerator LoginToServerAndroid(string deviceid) 
	{
		yield return new WaitForSeconds(0.1f);
		print("MJ13Upgrade:LoginToGameServerAndroid:"+deviceid);
		WWWForm form = new WWWForm ();
		form.AddField ("site", "3");
		form.AddField ("androidid", Root.Encrypt_1(deviceid)); 
		// When an earlier login stored a device user id, that id goes through Root.Encrypt_1 into
		// the password field; on a first login the field is left out.
		if(Root.HasKey(Root.REGISTRY_DEVICE_USER)){
			form.AddField ("password", Root.Encrypt_1(Root.ReadString(Root.REGISTRY_DEVICE_USER))); 
		}


		WWW www = new WWW (loginURL, form);
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			print("HK13MJ:LoginToServerAndroid error:" + www.error);
			resultDelegate(LOGIN_FAIL, null, false, false);
		}
		else
		{   

			print (   "HK13MJ:LoginToServerAndroid result received");
			JSONNode loginResult = JSON.Parse(www.text);
			print("result:"+loginResult["resultCode"]);
			bool syncRecordNeeded = false;
			bool uploadRecordNeeded = false;
			int resultCode = int.Parse((string)loginResult["resultCode"]);
			string userid = string.Empty;
			Player player = null;
			if(resultCode == LOGIN_OK || resultCode == LOGIN_ASKFOR_NICKNAME){
				print("MJ13Upgrade:LoginToGameServerAndroid:LOGIN_OK or LOGIN_ASKFOR_NICKNAME");
				JSONNode account = loginResult["account"];
				userid = (string)account["accountid"];
				print("userid:" + userid);

				string token = (string)account["token"];
				print("token received");
				Root.WriteString("token", token);

				// Unlike the fbProfile route, no new Player is created here: Account.devicePlayer
				// must already exist, and its userid is overwritten with the server's.
				player = Account.devicePlayer;
				bool modified = false;
				if(!string.IsNullOrEmpty(userid) && !userid.Equals(player.userid)){
					player.userid = userid;
					modified = true;
				}
				int matches = int.Parse((string)account["matches"]);
				// Any difference in match count asks for an upload; this route never sets
				// syncRecordNeeded.
				if(player.scoringRecord.matches != matches){
					uploadRecordNeeded = true;
				}  
				int point = account["point"].AsInt;
				if(point != player.point){
					player.point = point;
					modified = true;
				}
				bool isPremium = account["premium"].AsBool;
				if(isPremium && !player.isPremium){
					player.isPremium = true;
					modified = true;
				}
				int gender = account["gender"].AsInt;
				if(gender != (int)player.gender){
					player.gender = (Gender_)gender;
					modified = true;
				}
				bool mute = account["mute"].AsBool;
				if(mute != player.mute){
					player.mute = mute;
					modified = true;
				}
				bool tileVoice = account["tileVoice"].AsBool;
				if(tileVoice != player.tileVoice){
					player.tileVoice = tileVoice;
					modified = true;
				}
				string username = (string)account["username"];
				if(username != null && !username.Equals(player.username)){
					player.username = username;
					modified = true;
				}
				string image = (string)account["userimage"];
				if(image != null){
					if(player.imageFile == null || !player.imageFile.Equals(image)){
						player.imageFile = image;
						modified = true;
					}
				}
				if(modified){
					player.ArchiveProfile();
				}
				Account.currentPlayer = Account.devicePlayer;
				Root.WriteString(Root.REGISTRY_CURRENT_USER, userid);
				Root.WriteInt(Root.REGISTRY_CURRENT_ACCOUNTTYPE, 3);
				Root.WriteString(Root.REGISTRY_DEVICE_USER, userid);
			}

			// player is null for every code other than 0 and 1.
			resultDelegate(resultCode, player, syncRecordNeeded, uploadRecordNeeded);
		}
	}

	IEnumerator LoginToServerNordeTiaMJ(string email, string password) 
	{
		yield return new WaitForSeconds(0.1f);
		print("LoginToServerNordeTiaMJ");

		WWWForm form = new WWWForm ();
		form.AddField ("site", "1");
		form.AddField ("email", Root.Encrypt_1(email));
		// A null password leaves the field out of the form.
		if(password != null){
		form.AddField ("password", Root.Encrypt_1(password)); 
		}


		WWW www = new WWW (loginURL, form);
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			print("LoginToServerNordeTiaMJ error:" + www.error);
			Root.debug1 = "LoginToServerNordeTiaMJ error:" + www.error;
			resultDelegate(LOGIN_FAIL, null, false, false);
		}
		else
		{
			print (   "LoginToServerNordeTiaMJ result received");
			JSONNode loginResult = JSON.Parse(www.text);
			print("result:"+loginResult["resultCode"]);
			bool syncRecordNeeded = false;
			bool uploadRecordNeeded = false;
			int resultCode = int.Parse((string)loginResult["resultCode"]);
			string userid = string.Empty;
			Player player = null;
			// The account node is read before the branch because the ASKFOR_PASSWORD and
			// ASKFOR_REGISTER branches also take fields from it.
			JSONNode account = loginResult["account"];
			// Only LOGIN_OK makes this account current; this route does not treat
			// LOGIN_ASKFOR_NICKNAME as success.
			if(resultCode == LOGIN_OK){

				userid = (string)account["accountid"];
				print("userid:" + userid);
				string token = (string)account["token"];
				print("token received");
				Root.WriteString("token", token);


				player = Account.nordetiaPlayer;
				if(player != null && player.userid.Equals(userid)){
					int matches = int.Parse((string)account["matches"]);
					bool modified = false;
					if(player.scoringRecord.matches != matches){
						// This branch runs only when the counts differ, so the >= acts as >: if
						// the server has more matches it wins and a sync is requested, otherwise
						// an upload is.
						if(matches >= player.scoringRecord.matches){
							player.point = account["point"].AsInt;
							modified = true;
							syncRecordNeeded = true;
						}else{
							uploadRecordNeeded = true;
						}  
					}
					int point = account["point"].AsInt;
					if(point != player.point){
						player.point = point;
						modified = true;
					}
					bool isPremium = account["premium"].AsBool;
					if(isPremium && !player.isPremium){
						player.isPremium = true;
						modified = true;
					}
					int gender = account["gender"].AsInt;
					if(gender != (int)player.gender){
						player.gender = (Gender_)gender;
						modified = true;
					}
					bool mute = account["mute"].AsBool;
					if(mute != player.mute){
						player.mute = mute;
						modified = true;
					}
					bool tileVoice = account["tileVoice"].AsBool;
					if(tileVoice != player.tileVoice){
						player.tileVoice = tileVoice;
						modified = true;
					}
					string username = (string)account["username"];
					if(username != null && !username.Equals(player.username)){
						player.username = username;
						modified = true;
					}
					string image = (string)account["userimage"];
					if(image != null){
						if(player.imageFile == null || !player.imageFile.Equals(image)){
							player.imageFile = image;
							modified = true;
						}
					}
					if(modified){
						player.ArchiveProfile();
					}
				}else{

					// An account not yet known locally, or a different one, gets a fresh Player,
					// and a sync of the server record is always requested for it.
					player = new Player(account);
					syncRecordNeeded = true;
					Account.nordetiaPlayer = player;

				}
				Account.currentPlayer = player;
				Root.WriteString(Root.REGISTRY_CURRENT_USER, userid);
				Root.WriteInt(Root.REGISTRY_CURRENT_ACCOUNTTYPE, 1);
				Root.WriteString(Root.REGISTRY_NORDETIA_USER, userid);
				// The email is stored as given and the password goes through
				// Root.WriteStringEncrypted; a null password is passed to that call as is.
				Root.WriteString("email", email);
				Root.WriteStringEncrypted("password", password);

			}else if(resultCode == LOGIN_ASKFOR_PASSWORD){
				// The returned account id is stored under "userid"; no player is made current, and
				// the callback gets a null player.
				userid = (string)account["accountid"];
				print("userid:" + userid);
				Root.WriteString("userid", userid);
			}else if(resultCode == LOGIN_ASKFOR_REGISTER){
				// The username in the reply is kept under "nickname", and player stays null.
				string nickname = (string)account["username"];
				Root.WriteString("nickname", nickname);
			}
			resultDelegate(resultCode, player, syncRecordNeeded, uploadRecordNeeded);
		}
	}	

	/// <summary>
	/// Posts the user id and the email, each run through Root.Encrypt_1, and passes the server's
	/// resultCode to the reset callback, or -1 on a network error.
	/// </summary>
	IEnumerator ResetPasswordRequest(string userid, string email){
		yield return new WaitForSeconds(0.1f);
		print("ResetPasswordRequest");
		WWWForm form = new WWWForm ();
		form.AddField ("userid", Root.Encrypt_1(userid));
		form.AddField ("email", Root.Encrypt_1(email));
		WWW www = new WWW (resetPasswordURL, form);
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			print("ResetPasswordRequest error:" + www.error);
			resetPasswordDelegate(-1);
		}
		else
		{
			print (  "ResetPasswordRequest result:" + www.text);
			JSONNode loginResult = JSON.Parse(www.text);
			print("result:"+loginResult["resultCode"]);
			int resultCode = int.Parse((string)loginResult["resultCode"]);
			resetPasswordDelegate(resultCode);
		}

	}

	
	void Update () 
	{

	}

}
