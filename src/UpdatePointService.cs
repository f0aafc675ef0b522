/*
 * Posts a point value to the server in a coroutine and hands the result code to the callback
 * stored by StartUpdatePoint. The form carries the user id, the encrypted password and the points.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

public class UpdatePointService : MonoBehaviour
{

	public delegate void UpdateDelegate(int resultCode,int point);

	private UpdateDelegate updateDelegate;

	private static readonly string url= "https://game.example:8080/MJ13/rest/updatePoint";

	public void StartUpdatePoint(string userid,int point,UpdateDelegate aDelegate)
	{
		updateDelegate = aDelegate;
		StartCoroutine(updatePoint(userid,point));
	}

	IEnumerator updatePoint(string userid,int point) 
	{
		
		print("updatePoint,point="+point);

		WWWForm form = new WWWForm();
		form.AddField("userid", userid);
		form.AddField("password", Account.GetEncryptedPassword());
		form.AddField("point", point);
		
		WWW www = new WWW(url, form);
		yield return www;
		
		if (!string.IsNullOrEmpty(www.error))
		{
			print("updatePoint error:"+www.error);
			// A failed request reports code -1 with 0 points.
			updateDelegate(-1,0);
		}
		else
		{
			print("updatePoint result:"+www.text);
			var updateResult = JSON.Parse(www.text);
			print("result:"+updateResult["resultCode"]);
			// resultCode must parse as an integer. Otherwise int.Parse throws, the coroutine stops
			// and the callback is never called.
			int resultCode = int.Parse(updateResult["resultCode"]);
			if(resultCode == 0)
			{
				updateDelegate(0,point);
			}else
			{
				// A nonzero server code also reports 0 points, so the sent value comes back only
				// with code 0.
				updateDelegate(resultCode,0);
			}
		
		}


	}

}
