/*
 * Sends a purchase record, or its removal, to the game server as a form post and reports the
 * outcome through a callback the caller supplies. Both public entry points store the callback and
 * start the same coroutine; they differ only in the unregister flag. On success the callback gets
 * 0, the product and the account's point total. It gets the server's own code when the server
 * refuses, and -1 on a network error.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;


public class IABService : MonoBehaviour {
	public delegate void IABDelegate(int resultCode, string product, int point);
	/// <summary>
	/// Only one callback is held, so a later call replaces it and any request still in flight
	/// reports to the newest one.
	/// </summary>
	IABService.IABDelegate iabDelegate;
	private static readonly string url = "https://mj-server.example:8080/MJ13/rest/iab";

	public void StartIABService(string userid, string product, string orderId, IABDelegate aDelegate){
		this.iabDelegate = aDelegate;
		StartCoroutine(IABRequest(false, userid, product, orderId));
	}
	public void UnregisterIABService(string userid, string product, string orderId, IABDelegate aDelegate){
		this.iabDelegate = aDelegate;
		StartCoroutine(IABRequest(true, userid, product, orderId));
	}


	IEnumerator IABRequest(bool unregister, string userid, string product, string orderId) 
	{
		print("IABRequest,product="+product);
		WWWForm form = new WWWForm ();
		form.AddField ("userid", userid);
		form.AddField ("password", Account.GetEncryptedPassword());
		form.AddField ("unregister", unregister?"1":"0");
		form.AddField ("product", product);
		form.AddField ("orderId", orderId);
		WWW www = new WWW (url, form);
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			print("IABRequest error:" + www.error);
			iabDelegate(-1, string.Empty, 0);
		}
		else
		{
			print (  "IABRequest result:" + www.text);
			JSONNode loginResult = JSON.Parse(www.text);
			print("result:"+loginResult["resultCode"]);
			int resultCode = int.Parse((string)loginResult["resultCode"]);
			if(resultCode == 0){
				JSONNode account = loginResult["account"];
				int point = account["point"].AsInt;
				iabDelegate(0, product, point);
			}else{
				iabDelegate(resultCode, string.Empty, 0);
			}

		}
	}



}
