/*
 * Posts a game result to a remote REST endpoint and hands the parsed reply to an optional callback
 * set with SetDelegate. GameReport starts a coroutine that sends the user id, the JSON report and
 * the token read through Root, then waits for the response.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

public class GameReportService : MonoBehaviour {

	public delegate void ReportDelegate(int resultCode, JSONNode record);

	private static readonly string REPORT_URL = "https://mj.example:8080/MJ13/rest/gameReport";
	
	private ReportDelegate reportDelegate;

	private string tokenId;
	private string token;

	public void SetDelegate(ReportDelegate _delegate)
	{
		reportDelegate = _delegate;
	}

	public void GameReport(string userid, string report)
	{
		StartCoroutine(PostGameReport(userid, report));
	}

	private IEnumerator PostGameReport(string userid, string json_report)
	{
		print("MJ13Timer:PostRecord,json_record=" + json_report);
		WWWForm form = new WWWForm();
		form.AddField("userid", userid);
		form.AddField("gameResult", json_report);
		token = Root.ReadString("token");
		form.AddField("token", token);
		WWW www = new WWW(REPORT_URL, form);
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{ // Connection Error
			if (reportDelegate != null)
			{
				// A connection error gives -1 with null; any reply that does arrive gives 0 with
				// the parsed JSON, whatever that JSON contains.
				reportDelegate(-1, null);
			}
		}
		else
		{				
			print("PostGameReport result:" + www.text);
			JSONNode record = JSON.Parse(www.text);
			if (reportDelegate != null)
			{
				reportDelegate(0, record);
			}
		}// END www.error else
	}
}
