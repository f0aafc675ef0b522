/*
 * Posts the mute setting to the server in a coroutine and reports the result through a callback
 * stored by StartUpdateMute. The request carries the user id, the encrypted password and the flag.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

public class UpdateMuteService : MonoBehaviour
{

	public delegate void UpdateDelegate(int resultCode,bool mute);

	private UpdateDelegate updateDelegate;

	private static readonly string url= "https://game.example:8080/MJ13/rest/updateMute";

	public void StartUpdateMute(string userid,bool mute,UpdateDelegate aDelegate)
	{
		updateDelegate = aDelegate;
		StartCoroutine(updateMute(userid,mute));
	}

	IEnumerator updateMute(string userid,bool mute) 
	{
		
		print("updateMute,mute="+mute);

		WWWForm form = new WWWForm();
		form.AddField("userid", userid);
		form.AddField("password", Account.GetEncryptedPassword());
		// The flag travels as 1 or 0, not as the text true or false.
		form.AddField("mute", mute ? 1 : 0);
		
		WWW www = new WWW(url, form);
		yield return www;
		
		if (!string.IsNullOrEmpty(www.error))
		{
			print("updateMute error:"+www.error);
			// The requested mute value is passed back for every outcome, so only the code tells
			// success apart. -1 is a failed request, 0 is success and any other value comes from
			// the server.
			updateDelegate(-1,mute);
		}
		else
		{
			print("updateMute result:"+www.text);
			var updateResult = JSON.Parse(www.text);
			print("result:"+updateResult["resultCode"]);
			int resultCode = int.Parse(updateResult["resultCode"]);
			if(resultCode == 0)
			{
				updateDelegate(0,mute);

			}else
			{
				updateDelegate(resultCode,mute);
			}
		
		}

	}

}
