/*
 * Sends a nickname change to a remote REST endpoint and reports the outcome through a callback.
 * StartUpdateNickname stores the callback and starts a coroutine that posts the user id, the
 * encrypted password from Account and the new nickname, then waits for the reply.
 */
using UnityEngine;
using SimpleJSON;
using System.Collections;

public class EditNicknameService : MonoBehaviour {

	public delegate void UpdateDelegate(int resultCode, string nickname);
	private UpdateDelegate updateDelegate;

	private static readonly string url = "https://mj.example:8080/MJ13/rest/editNickname";

	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}

	public void StartUpdateNickname(string userid, string nickname, UpdateDelegate aDelegate)
	{
		// The callback is held in one field, so a second call before the first reply arrives
		// replaces it for both requests.
		updateDelegate = aDelegate;
		StartCoroutine(updateNickname(userid, nickname));
	}

	private IEnumerator updateNickname(string userid, string nickname)
	{
		print("updateNickname,nickname=" + nickname);
		
		WWWForm form = new WWWForm();
		form.AddField("userid", userid);
		form.AddField("password", Account.GetEncryptedPassword());
		form.AddField("nickname", nickname);
		
		WWW www = new WWW(url, form);
		yield return www;
		
		if (!string.IsNullOrEmpty(www.error))
		{ // Connection Error
			print("updateNickname error:" + www.error);
			
			// A connection error gives -1 with null.
			updateDelegate(-1, null);
		}
		else
		{			
			print("updateNickname result:" + www.text);
			JSONNode updateResult = JSON.Parse(www.text);
			print("result:" + updateResult["resultCode"]);
			int resultCode = int.Parse(updateResult["resultCode"]);

			// Code 0 passes on the account's username, and any other server code passes an empty
			// string.
			if (resultCode == 0)
			{
				JSONNode account = updateResult["account"];
				updateDelegate(0, account["username"]);
			}
			else
			{
				updateDelegate(resultCode, string.Empty);
			}
		}// END www.error else
	}
}
