/*
 * Posts the tile voice setting to the server in a coroutine and reports the result through the
 * callback stored by StartUpdateTileVoice. The form carries the user id, the encrypted password
 * and the flag as 1 or 0.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

public class UpdateTileVoiceService : MonoBehaviour
{
	
	public delegate void UpdateDelegate(int resultCode,bool tileVoice);	
	private UpdateDelegate updateDelegate;	
	private static readonly string url= "https://game.example:8080/MJ13/rest/updateTileVoice";	

	public void StartUpdateTileVoice(string userid,bool tileVoice,UpdateDelegate aDelegate)
	{
		updateDelegate = aDelegate;
		StartCoroutine(updateTileVoice(userid,tileVoice));
	}
	
	IEnumerator updateTileVoice(string userid,bool tileVoice) 
	{
		
		print("updateTileVoice,tileVoice="+tileVoice);
		
		WWWForm form = new WWWForm();
		form.AddField("userid", userid);
		form.AddField("password", Account.GetEncryptedPassword());
		form.AddField("tileVoice", tileVoice ? 1 : 0);
		
		WWW www = new WWW(url, form);
		yield return www;
		
		if (!string.IsNullOrEmpty(www.error))
		{
			print("updateTileVoice error:"+www.error);
			// The requested flag is passed back even when the request fails with -1, so callers
			// must check the code before using it.
			updateDelegate(-1,tileVoice);
		}
		else
		{
			print("updateTileVoice result:"+www.text);
			var updateResult = JSON.Parse(www.text);
			print("result:"+updateResult["resultCode"]);
			// A reply whose resultCode is not an integer makes int.Parse throw, and then no
			// callback runs.
			int resultCode = int.Parse(updateResult["resultCode"]);
			if(resultCode == 0)
			{
				updateDelegate(0,tileVoice);				
			}else
			{
				updateDelegate(resultCode,tileVoice);
			}			
		}
	}

}
