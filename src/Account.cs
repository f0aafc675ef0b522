using UnityEngine;
using SimpleJSON;

/// <summary>
/// The player's accounts (device, Facebook, e-mail) and the one in use. Logging in and registering
/// go through LoginService and RegisterService; their result codes reach the delegate unchanged
/// (0 switched, 1 switched but the account has no nickname yet, 2 the e-mail needs its password,
/// 3 the e-mail is new, -1 no answer, other codes refused), and the scoring record is synced with
/// the server when the login asks for it.
/// </summary>
public class Account : MonoBehaviour
{
	public static Player currentPlayer;
	public static Player devicePlayer;
	public static Player fbPlayer;
	public static Player nordetiaPlayer;

	public delegate void ProcessLoginDelegate(int resultCode, string err);

	private ProcessLoginDelegate loginDelegate;
	private LoginService loginService;
	private RegisterService registerService;

	public void SetDelegate(ProcessLoginDelegate _delegate)
	{
		loginDelegate = _delegate;
	}

	// The "password" of the update services: the e-mail account's password, else the account id.
	public static string GetEncryptedPassword()
	{
		if (Root.ReadInt(Root.REGISTRY_CURRENT_ACCOUNTTYPE) == 1)
			return Root.Encrypt_1(Root.ReadEncryptedString("password"));
		return Root.Encrypt_1(currentPlayer.userid);
	}

	public void LoginWithAndroidID()
	{
		Login().LoginAndroidRequest(LoginResult);
	}

	// Signs in with Facebook, keeps the profile it hands back, and logs in with it; a cancelled
	// sign-in sends no profile, which the server refuses.
	public void FBLogin()
	{
		string fbProfile = FacebookSignIn.SignIn();
		if (fbProfile != null)
			Root.WriteString("fbProfile", fbProfile);
		Login().LoginFBRequest(fbProfile ?? string.Empty, LoginResult);
	}

	public void LoginWithNordeTiaMJ(string email, string password)
	{
		Login().LoginNordeTiaMJRequest(email, password, LoginResult);
	}

	public void RegisterNordeTiaMJ(string email, string password, string nickname)
	{
		if (registerService == null)
			registerService = gameObject.AddComponent<RegisterService>();
		registerService.RegisterNordeTiaMJRequest(email, password, nickname, RegisterResult);
	}

	private LoginService Login()
	{
		if (loginService == null)
			loginService = gameObject.AddComponent<LoginService>();
		return loginService;
	}

	// A service of its own for each request: RecordService hands every answer to its one delegate, so
	// each answer reaches only the player it was asked for.
	private RecordService Records()
	{
		return gameObject.AddComponent<RecordService>();
	}

	private void LoginResult(int resultCode, Player player, bool syncRecordNeeded, bool uploadRecordNeeded)
	{
		if (syncRecordNeeded)
			Records().GetRecord(player.userid, (code, record) => SyncRecord(player, code, record));
		else if (uploadRecordNeeded)
			Records().UploadRecord(player.userid, player.scoringRecord.ToJSONNode(false).ToString());
		loginDelegate(resultCode, Error(resultCode));
	}

	private void RegisterResult(int resultCode, Player player)
	{
		loginDelegate(resultCode, Error(resultCode));
	}

	private static string Error(int resultCode)
	{
		if (resultCode == -1)
			return "no answer from the server";
		return resultCode > 3 ? "refused (" + resultCode + ")" : string.Empty;
	}

	// The server's record, when it has played hands, replaces the stored one.
	private void SyncRecord(Player player, int resultCode, JSONNode node)
	{
		if (resultCode != 0 || node["matches"].AsInt == 0)
			return;
		Record record = player.scoringRecord;
		record.score = node["score"].AsInt;
		record.matches = node["matches"].AsInt;
		record.wins = node["wins"].AsInt;
		record.selfDraws = node["selfDraws"].AsInt;
		record.losses = node["losses"].AsInt;
		for (int i = 0; i < record.fanCounter.Length && i < node["fan"].Count; i++)
			record.fanCounter[i] = node["fan"][i].AsInt;
		record.ArchiveRecordEncrypted("user_" + player.userid + "_s");
	}
}
