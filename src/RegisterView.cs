/*
 * Collects a password, its confirmation and an optional nickname for an email that is already
 * known, then reports the user's choice to the owner through RegisterViewDelegate. The owner
 * drives the view by calling Draw from its GUI pass and Released for taps, since Start and Update
 * do nothing. The owner also calls RegisterComplete or RegisterFailed once the request finishes.
 * registerState switches the fields between editable and read-only, and errCode picks which inline
 * error bubble is shown. While a dialog exists, it draws on top and takes every tap.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Delegate codes are 0 for back, 1 when the input passes validation and should be submitted, and
/// -1 after the success dialog is confirmed.
/// </summary>
public class RegisterView : MonoBehaviour
{
	public delegate void RegisterViewDelegate(int exitCode);

	private const int MAX_PASSWORD_LENGTH = 25;

	private const int MAX_NICKNAME_LENGTH = 25;

	private Rect rectPassword1;

	private Rect rectPassword2;

	private Rect rectNickname;

	private Rect rectBack;

	private Rect rectConfirm;

	private Rect rectCloseErrMsg;

	private RegisterView.RegisterViewDelegate registerViewDelegate;

	private DialogView dialog;

	private string email;

	private string nickname;

	/// <summary>
	/// errorPassword1 and errorPassword2 are snapshots of the two fields taken when a mismatch was
	/// found. The mismatch bubble clears as soon as either field differs from its snapshot.
	/// </summary>
	public string editPassword1 = string.Empty;

	public string editPassword2 = string.Empty;

	public string errorPassword2 = string.Empty;

	public string errorPassword1 = string.Empty;

	public string editNickname = string.Empty;

	private RegisterView.RegisterState registerState;

	private int errCode;

	private enum RegisterState
	{
		STATE_EDITING,
		STATE_LOGGING
	}
	
	public RegisterView() {}

	private void Start()
	{
	}

	private void Update()
	{
	}

	/// <summary>
	/// This sets the email shown read-only and the nickname offered as the default in the
	/// placeholder, and enables the component.
	/// </summary>
	public void StartRegister(string email, string nickname, RegisterView.RegisterViewDelegate _delegate)
	{
		this.email = email;
		this.nickname = nickname;
		this.registerViewDelegate = _delegate;
		base.enabled = true;
	}

	public void RegisterComplete()
	{
		// The "RegisterComplete" tag is what ConfirmDialog checks to send -1. A failure dialog
		// uses another tag, so closing it only dismisses it.
		this.dialog = new DialogView((Root.language != Root.LANGUAGE_ZH_CHT) ? "Register succeed!" : "註冊成功!", new DialogView.ProcessExitDelegate(this.ConfirmDialog), false, true);
		this.dialog.tag = "RegisterComplete";
	}

	public void RegisterFailed()
	{
		this.dialog = new DialogView((Root.language != Root.LANGUAGE_ZH_CHT) ? "Register failed, try again." : "註冊失敗，請重新嘗試", new DialogView.ProcessExitDelegate(this.ConfirmDialog), false, true);
		this.dialog.tag = "RegisterFail";
		// Returning to editing makes the fields editable again so the user can retry with the
		// values they already entered.
		this.registerState = RegisterView.RegisterState.STATE_EDITING;
	}

	public void Draw()
	{
		Root.DrawQuad(new Rect(0f, 0f, Root.REF_SCREEN_WIDTH, Root.REF_SCREEN_HEIGHT), new Color(0f, 0f, 0f, 0.6f));
		Texture2D bgTexture = Root.LoadImage("bg_setting");
		// The layout is built by moving x and y from the centred background. Rows step down by
		// 100, 90, 90 and then 105 for the buttons, and the confirm field sits 315 to the right of
		// the password field.
		float x = (Root.REF_SCREEN_WIDTH - bgTexture.width) / 2f;
		float y = (Root.REF_SCREEN_HEIGHT - bgTexture.height) / 2f;
		Root.DrawImageRetainAspectRatio(new Vector2(x, y), bgTexture);
		Texture2D bg2Texture = Root.LoadImage("bg_setting2");
		Root.DrawImageRetainAspectRatio(new Vector2(x, y + 84f), bg2Texture);
		Texture2D titleTexture = Root.LoadImage("login_title_nordetia");
		float titleX = (Root.REF_SCREEN_WIDTH - titleTexture.width) / 2f;
		Root.DrawImageRetainAspectRatio(new Vector2(titleX, y), titleTexture);
		Texture2D emailTexture = Root.LoadImage("login_email");
		x = x + 115f;
		y = y + 100f;
		Root.DrawImageRetainAspectRatio(new Vector2(x, y), emailTexture);
		GUIStyle style = GUI.skin.GetStyle("TextField");
		int fontSize = (Root.language != Root.LANGUAGE_ZH_CHT) ? 28 : 32;
		style.fontSize = fontSize;
		Rect position = new Rect(x + 84f, y + 4f, 490f, 60f);
		Root.DrawLabel(position, this.email, Color.black, fontSize, TextAnchor.MiddleLeft);
		Texture2D checkedTexture = Root.LoadImage("login_checked");
		Root.DrawImage(new Vector2(position.x + position.width + 10f, position.y), checkedTexture);
		Texture2D password1Texture = Root.LoadImage("login_pwd2");
		y = y + 90f;
		this.rectPassword1 = Root.DrawImageRetainAspectRatio(new Vector2(x, y), password1Texture);
		position = new Rect(x + 84f, y + 4f, 206f, 60f);
		if (this.registerState == RegisterView.RegisterState.STATE_EDITING)
		{
			this.editPassword1 = Root.DrawPasswordFieldRetainAspectRatio(position, this.editPassword1, MAX_PASSWORD_LENGTH, style);
			if (this.editPassword1.Length <= 0)
			{
				Root.DrawLabel(position, (Root.language != Root.LANGUAGE_ZH_CHT) ? " password" : " 請輸入密碼", new Color(0.625f, 0.527343762f, 0.371093750f), fontSize, TextAnchor.MiddleLeft);
			}
			// errCode 4 is set by Released when the password is empty. The bubble hides itself
			// once any password is typed.
			if (this.errCode == 4)
			{
				Texture2D errorTexture = Root.LoadImage("login_error2");
				Root.DrawImageRetainAspectRatio(new Vector2(x + 22f, y - 45f), errorTexture);
				Rect errorRect = new Rect(x + 23f, y - 45f, errorTexture.width, errorTexture.height);
				Root.DrawLabel(errorRect, (Root.language != Root.LANGUAGE_ZH_CHT) ? "empty password!" : "密碼不可空白", Color.white, fontSize - 4, TextAnchor.MiddleCenter);
				Rect rectButton = new Rect(errorRect.x + 322f, errorRect.y, 60f, 60f);
				// The close-button rect is rebuilt on each pass while the bubble is visible.
				// Resetting it to a zero-width rect at x = -1 means Contains can never match after
				// the bubble is gone.
				this.rectCloseErrMsg = Root.ConvertRectAspect(rectButton);
				if (!string.IsNullOrEmpty(this.editPassword1))
				{
					this.errCode = 0;
					this.rectCloseErrMsg = new Rect(-1f, 0f, 0f, 0f);
				}
			}
		}
		else
		{
			// While registering, the password is shown as one asterisk per character, so "abc" is
			// drawn as "***".
			string text = string.Empty;
			for (int i = 0; i < this.editPassword1.Length; i++)
			{
				text += "*";
			}
			Root.DrawLabel(position, text, Color.black, fontSize, TextAnchor.MiddleLeft);
		}
		x = x + 315f;
		Texture2D password2Texture = Root.LoadImage("login_pwd3");
		this.rectPassword2 = Root.DrawImageRetainAspectRatio(new Vector2(x, y), password2Texture);
		position = new Rect(x + 4f, y + 4f, 254f, 60f);
		if (this.registerState == RegisterView.RegisterState.STATE_EDITING)
		{
			this.editPassword2 = Root.DrawPasswordFieldRetainAspectRatio(position, this.editPassword2, MAX_PASSWORD_LENGTH, style);
			if (this.editPassword2.Length <= 0)
			{
				Root.DrawLabel(position, (Root.language != Root.LANGUAGE_ZH_CHT) ? " re-type password" : " 確認密碼", new Color(0.625f, 0.527343762f, 0.371093750f), fontSize, TextAnchor.MiddleLeft);
			}
			// errCode 1 marks a mismatch between the two passwords.
			if (this.errCode == 1)
			{
				Texture2D errorTexture = Root.LoadImage("login_error2");
				Root.DrawImageRetainAspectRatio(new Vector2(x + 22f, y - 45f), errorTexture);
				Rect errorRect = new Rect(x + 23f, y - 45f, errorTexture.width, errorTexture.height);
				Root.DrawLabel(errorRect, (Root.language != Root.LANGUAGE_ZH_CHT) ? "password mismatch" : "密碼不一致", Color.white, fontSize - 4, TextAnchor.MiddleCenter);
				Rect rectButton = new Rect(errorRect.x + 322f, errorRect.y, 60f, 60f);
				this.rectCloseErrMsg = Root.ConvertRectAspect(rectButton);
				if (!this.editPassword1.Equals(this.errorPassword1) || !this.editPassword2.Equals(this.errorPassword2))
				{
					this.errCode = 0;
					this.rectCloseErrMsg = new Rect(-1f, 0f, 0f, 0f);
				}
			}
		}
		else
		{
			string text = string.Empty;
			for (int j = 0; j < this.editPassword2.Length; j++)
			{
				text += "*";
			}
			Root.DrawLabel(position, text, Color.black, fontSize, TextAnchor.MiddleLeft);
		}
		Texture2D nicknameTexture = Root.LoadImage("login_nickname");
		x = x - 315f;
		y = y + 90f;
		this.rectNickname = Root.DrawImageRetainAspectRatio(new Vector2(x, y), nicknameTexture);
		position = new Rect(x + 84f, y + 4f, 490f, 60f);
		if (this.registerState == RegisterView.RegisterState.STATE_EDITING)
		{
			this.editNickname = Root.DrawTextFieldRetainAspectRatio(position, this.editNickname, MAX_NICKNAME_LENGTH, style);
			if (this.editNickname.Length <= 0)
			{
				Root.DrawLabel(position, (Root.language != Root.LANGUAGE_ZH_CHT) ? " type nickname here (default:" + this.nickname + ")" : " 請設定暱稱 (預設為：" + this.nickname + ")", new Color(0.625f, 0.527343762f, 0.371093750f), fontSize, TextAnchor.MiddleLeft);
			}
		}
		else
		{
			Root.DrawLabel(position, this.editNickname, Color.black, fontSize, TextAnchor.MiddleLeft);
		}
		Texture2D backTexture = Root.LoadImage("login_btn_back");
		x = x - 13f;
		y = y + 105f;
		this.rectBack = Root.DrawImageRetainAspectRatio(new Vector2(x, y), backTexture);
		Texture2D registerTexture = Root.LoadImage("login_btn_register");
		x = x + 420f;
		this.rectConfirm = Root.DrawImageRetainAspectRatio(new Vector2(x, y), registerTexture);
		if (this.dialog != null)
		{
			this.dialog.Draw();
		}
	}

	public void Released(Vector2 position)
	{
		if (this.dialog != null)
		{
			this.dialog.Released(position);
			return;
		}
		if (this.rectBack.Contains(position))
		{
			Root.ClickSound();
			this.registerViewDelegate(0);
		}
		else if (this.rectConfirm.Contains(position))
		{
			Root.ClickSound();
			if (this.registerState == RegisterView.RegisterState.STATE_EDITING)
			{
				// Checks run in order and stop at the first failure: an empty password sets code
				// 4, and otherwise unequal fields set code 1. Only when both pass does the state
				// change and the owner receive 1.
				this.errCode = 0;
				if (string.IsNullOrEmpty(this.editPassword1))
				{
					this.errCode = 4;
					return;
				}
				if (!this.editPassword1.Equals(this.editPassword2))
				{
					this.errCode = 1;
					this.errorPassword1 = this.editPassword1;
					this.errorPassword2 = this.editPassword2;
					return;
				}
				this.registerState = RegisterView.RegisterState.STATE_LOGGING;
				this.registerViewDelegate(1);
				// The progress dialog has no callback, so it stays until RegisterComplete or
				// RegisterFailed replaces it.
				this.dialog = new DialogView((Root.language != Root.LANGUAGE_ZH_CHT) ? "Registering.." : "註冊帳號中..", null, false, false);
				return;
			}
		}
		// Reached whenever no branch above returned, including after the back button. A tap on the
		// bubble's close button clears the error.
		if (this.errCode != 0 && this.rectCloseErrMsg.Contains(position))
		{
			this.errCode = 0;
			this.rectCloseErrMsg = new Rect(-1f, 0f, 0f, 0f);
		}
	}

	private void ConfirmDialog(DialogView dialog, int button)
	{
		MonoBehaviour.print("ConfirmDialog");
		// Only the success dialog ends registration with -1. Any dialog is cleared so taps go back
		// to the form.
		if (dialog.tag.Equals("RegisterComplete"))
		{
			this.registerViewDelegate(-1);
		}
		this.dialog = null;
	}
}
