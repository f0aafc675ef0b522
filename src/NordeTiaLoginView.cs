/*
 * Steps through three states: typing the e-mail, typing the password, and logging in, during which
 * no field is editable and confirm does nothing. After codes 1 and 2 the caller answers with
 * EnquirePassword, SwitchComplete or LoginFailed, which either set the next state or put a message
 * dialog on top. While such a dialog is open it receives all input, and ConfirmDialog removes it.
 */
using UnityEngine;

/// <summary>
/// Login dialog for the e-mail account, drawn by its caller through Draw and fed input through
/// Released: first the e-mail, then, when the server asks for it, the password. The delegate gets
/// -1 to close, 0 to go back to the account list, 1 when the e-mail is entered and 2 when the
/// password is.
/// </summary>
public class NordeTiaLoginView : MonoBehaviour
{
	public delegate void LoginViewDelegate(int code);

	private const int MAX_EMAIL_LENGTH = 50;
	private const int MAX_PASSWORD_LENGTH = 25;

	public string editEmail = string.Empty;
	public string editPassword = string.Empty;
	public string debugMsg = string.Empty;

	private enum LoginState
	{
		STATE_EMAIL,
		STATE_PASSWORD,
		STATE_LOGGING
	}

	private LoginState state;
	private LoginViewDelegate viewDelegate;
	private DialogView dialog;
	/// <summary>
	/// Set only by EnquirePassword. Non-null means the server knew the e-mail, which decides
	/// whether the password row shows while logging and where a failure returns.
	/// </summary>
	private string userid;

	private Rect rectBack;
	private Rect rectConfirm;
	private Rect rectClose;
	private Rect rectForget;

	public void StartLogin(LoginViewDelegate _delegate)
	{
		viewDelegate = _delegate;
		// Pre-filled with the stored e-mail.
		editEmail = Root.ReadString("email");
		state = LoginState.STATE_EMAIL;
		enabled = true;
	}

	// The server knows the e-mail and wants its password.
	public void EnquirePassword(string userid)
	{
		this.userid = userid;
		// Each enquiry starts with an empty password.
		editPassword = string.Empty;
		state = LoginState.STATE_PASSWORD;
	}

	public void SwitchComplete()
	{
		dialog = new DialogView((Root.language != Root.LANGUAGE_ZH_CHT) ? "Switch account to : " + Account.currentPlayer.username : "切換帳號成功！目前使用帳號：" + Account.currentPlayer.username,
			new DialogView.ProcessExitDelegate(ConfirmDialog), false, true);
		// The tag lets ConfirmDialog tell this message apart from the failure and reset messages.
		dialog.tag = "SwitchComplete";
	}

	// A refused password can be typed again; any other failure goes back to the e-mail.
	public void LoginFailed(int resultCode, string errString)
	{
		dialog = new DialogView((Root.language != Root.LANGUAGE_ZH_CHT) ? "Login failed, try again." : "登入失敗，請重新嘗試", new DialogView.ProcessExitDelegate(ConfirmDialog), false, true);
		dialog.tag = "LoginFail";
		// Example: after EnquirePassword, a code of 4 returns to the password, while -1 (no
		// answer) returns to the e-mail even then.
		state = (userid != null && resultCode > 0) ? LoginState.STATE_PASSWORD : LoginState.STATE_EMAIL;
	}

	public void Draw()
	{
		Root.DrawQuad(new Rect(0f, 0f, Root.REF_SCREEN_WIDTH, Root.REF_SCREEN_HEIGHT), new Color(0f, 0f, 0f, 0.6f));
		Texture2D background = Root.LoadImage("bg_setting");
		float x = (Root.REF_SCREEN_WIDTH - background.width) / 2f;
		float y = (Root.REF_SCREEN_HEIGHT - background.height) / 2f;
		Root.DrawImageRetainAspectRatio(new Vector2(x, y), background);
		Root.DrawImageRetainAspectRatio(new Vector2(x, y + 84f), Root.LoadImage("bg_setting2"));
		Texture2D title = Root.LoadImage("login_title_nordetia");
		Root.DrawImageRetainAspectRatio(new Vector2((Root.REF_SCREEN_WIDTH - title.width) / 2f, y), title);
		Texture2D close = Root.LoadImage("talk_btn4");
		rectClose = Root.DrawImage(new Vector2(x + background.width - close.width, y), close);

		GUIStyle style = GUI.skin.GetStyle("TextField");
		int fontSize = (Root.language != Root.LANGUAGE_ZH_CHT) ? 28 : 32;
		style.fontSize = fontSize;
		x = x + 115f;
		y = y + 100f;
		Root.DrawImageRetainAspectRatio(new Vector2(x, y), Root.LoadImage("login_email"));
		Rect position = new Rect(x + 84f, y + 4f, 490f, 60f);
		if (state == LoginState.STATE_EMAIL)
		{
			editEmail = Root.DrawTextFieldRetainAspectRatio(position, editEmail, MAX_EMAIL_LENGTH, style);
			if (editEmail.Length <= 0)
			{
				Root.DrawLabel(position, (Root.language != Root.LANGUAGE_ZH_CHT) ? " e-mail" : " 請輸入電郵", new Color(0.625f, 0.527343762f, 0.371093750f), fontSize, TextAnchor.MiddleLeft);
			}
		}
		else
		{
			Root.DrawLabel(position, editEmail, Color.black, fontSize, TextAnchor.MiddleLeft);
		}

		// The password row shows while it is being typed, and while logging only if the server
		// asked for it; in that case it is masked.
		if (state == LoginState.STATE_PASSWORD || state == LoginState.STATE_LOGGING && userid != null)
		{
			y = y + 90f;
			Root.DrawImageRetainAspectRatio(new Vector2(x, y), Root.LoadImage("login_pwd2"));
			position = new Rect(x + 84f, y + 4f, 490f, 60f);
			if (state == LoginState.STATE_PASSWORD)
			{
				editPassword = Root.DrawPasswordFieldRetainAspectRatio(position, editPassword, MAX_PASSWORD_LENGTH, style);
				if (editPassword.Length <= 0)
				{
					Root.DrawLabel(position, (Root.language != Root.LANGUAGE_ZH_CHT) ? " password" : " 請輸入密碼", new Color(0.625f, 0.527343762f, 0.371093750f), fontSize, TextAnchor.MiddleLeft);
				}
				rectForget = Root.DrawImageRetainAspectRatio(new Vector2(x + 84f, y + 70f), Root.LoadImage("login_forget"));
			}
			else
			{
				// One asterisk per typed character.
				Root.DrawLabel(position, new string('*', editPassword.Length), Color.black, fontSize, TextAnchor.MiddleLeft);
			}
		}

		// The buttons sit 90 units lower when the password row was drawn, since y advanced past
		// it.
		y = y + 195f;
		rectBack = Root.DrawImageRetainAspectRatio(new Vector2(x - 13f, y), Root.LoadImage("login_btn_back"));
		rectConfirm = Root.DrawImageRetainAspectRatio(new Vector2(x + 407f, y), Root.LoadImage("login_btn_ok"));

		if (dialog != null)
		{
			dialog.Draw();
		}
	}

	public void Released(Vector2 position)
	{
		if (dialog != null)
		{
			dialog.Released(position);
			return;
		}
		if (rectClose.Contains(position))
		{
			Root.ClickSound();
			viewDelegate(-1);
		}
		else if (rectBack.Contains(position))
		{
			Root.ClickSound();
			viewDelegate(0);
		}
		else if (rectConfirm.Contains(position))
		{
			Root.ClickSound();
			// Confirm needs a non-empty field. Switching to logging first means a second press
			// finds no matching state and sends nothing.
			if (state == LoginState.STATE_EMAIL && editEmail.Length > 0)
			{
				state = LoginState.STATE_LOGGING;
				viewDelegate(1);
			}
			else if (state == LoginState.STATE_PASSWORD && editPassword.Length > 0)
			{
				state = LoginState.STATE_LOGGING;
				viewDelegate(2);
			}
		}
		else if (state == LoginState.STATE_PASSWORD && rectForget.Contains(position))
		{
			Root.ClickSound();
			// Each press adds a new LoginService component for the reset request.
			LoginService service = gameObject.AddComponent<LoginService>();
			service.ResetPassword(userid, editEmail, new LoginService.ResetPasswordDelegate(ResetPasswordResult));
		}
	}

	private void ResetPasswordResult(int resultCode)
	{
		// A code of 0 means the password was sent; any other code is shown as the e-mail not being
		// found.
		dialog = new DialogView(resultCode == 0
			? ((Root.language != Root.LANGUAGE_ZH_CHT) ? "The password is sent to " + editEmail : "密碼已寄到 " + editEmail)
			: ((Root.language != Root.LANGUAGE_ZH_CHT) ? "This e-mail can't be found." : "找不到此電郵"),
			new DialogView.ProcessExitDelegate(ConfirmDialog), false, true);
	}

	private void ConfirmDialog(DialogView dialog, int button)
	{
		// Only a switched account closes the view.
		if ("SwitchComplete".Equals(dialog.tag))
		{
			// The closed dialog arrives as the parameter. The field is cleared after the delegate
			// runs.
			viewDelegate(-1);
		}
		this.dialog = null;
	}
}
