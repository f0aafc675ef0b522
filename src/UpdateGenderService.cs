/*
 * Posts the player's chosen gender to the server in a coroutine and reports the outcome through a
 * callback. StartUpdateGender stores the callback and starts the coroutine. The coroutine sends
 * the user id, the encrypted password and the gender as an integer.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

public class UpdateGenderService : MonoBehaviour
{

	public delegate void UpdateDelegate(int resultCode,Gender_ gender);

	private UpdateDelegate updateDelegate;

	private static readonly string url= "https://game.example:8080/MJ13/rest/updateGender";

	public void StartUpdateGender(string userid,Gender_ gender,UpdateDelegate aDelegate)
	{
		// One field holds the callback, so a second call made before the first reply arrives sends
		// both replies to the newer callback.
		updateDelegate = aDelegate;
		StartCoroutine(updateGender(userid,gender));
	}

	IEnumerator updateGender(string userid,Gender_ gender) 
	{
		
		print("updateGender,gender="+gender);

		WWWForm form = new WWWForm();
		form.AddField("userid", userid);
		form.AddField("password", Account.GetEncryptedPassword());
		form.AddField("gender", (int)gender);
		
		WWW www = new WWW(url, form);
		yield return www;
		
		if (!string.IsNullOrEmpty(www.error))
		{
			print("updateGender error:"+www.error);
			// -1 marks a failed request. In that case the callback gets FEMALE, not the gender
			// that was sent.
			updateDelegate(-1,Gender_.FEMALE);
		}
		else
		{
			print("updateGender result:"+www.text);
			var updateResult = JSON.Parse(www.text);
			print("result:"+updateResult["resultCode"]);
			int resultCode = int.Parse(updateResult["resultCode"]);
			if(resultCode == 0)
			{
				updateDelegate(0,gender);
			}else
			{
				// A nonzero server code also yields FEMALE. Only code 0 passes the requested
				// gender back.
				updateDelegate(resultCode,Gender_.FEMALE);
			}
		
		}

	}

}
