/*
 * Shows a modal account picker over a dimmed screen, with three login rows (device, Facebook and a
 * third service) and a close button, and reports the user's pick through a callback. A caller
 * opens it with StartLogin or StartSwitch, which store the callback, load the three players and
 * read the saved account type. Draw then lays out the panel each frame and records the button
 * rectangles. Released tests a touch against those rectangles, switches to STATE_LOGGING and
 * invokes the callback. Draw must run before Released, because the rectangles are set only while
 * drawing.
 */
using UnityEngine;
using System;

public class LoginView : MonoBehaviour
{
	Rect rectDeviceAccount;
	Rect rectFBAccount;
	Rect rectNordeTiaAccount;
	Rect rectClose;
	public enum LoginState
	{
		STATE_SELECTING,
		STATE_LOGGING
	}
	public delegate void LoginViewDelegate(int exitCode);
	private LoginViewDelegate viewDelegate;
	public Player devicePlayer;
	public Player fbPlayer;
	public Player nordeTiaPlayer;
	private bool isSwitching = false;
	public LoginState state;
	/// <summary>
	/// Account-type code of the highlighted row: 3 is device, 2 Facebook, 1 the third service; -1
	/// draws no highlight.
	/// </summary>
	private int currentAccount = -1;
	void Start ()
	{

	}
  
	void Update ()
	{

	}

	public void StartLogin(LoginViewDelegate _delegate)
	{
		print("MJ13Upgrade:LoginView:StartLogin");
		viewDelegate = _delegate;
		enabled = true;
		state = LoginState.STATE_SELECTING;
		devicePlayer = Account.devicePlayer;
		fbPlayer = Account.fbPlayer;
		nordeTiaPlayer = Account.nordetiaPlayer;
		// The saved type is used only when both keys exist; otherwise the code falls back to 3 so
		// the device row is highlighted.
		if (Root.HasKey(Root.REGISTRY_CURRENT_USER) && Root.HasKey(Root.REGISTRY_CURRENT_ACCOUNTTYPE)) {
			currentAccount = Root.ReadInt(Root.REGISTRY_CURRENT_ACCOUNTTYPE);
		} else {
			currentAccount = 3;
		}
	}

	public void StartSwitch(LoginViewDelegate _delegate)
	{
		// The flag is set before StartLogin runs; Draw reads it to choose the title texture.
		isSwitching = true;
		StartLogin(_delegate);
	}
	
	/// <summary>
	/// Restores the highlight to the saved type and reopens selection, so taps are accepted again
	/// after an earlier pick set STATE_LOGGING.
	/// </summary>
	public void RevertCurrentAccount()
	{
		if (Root.HasKey(Root.REGISTRY_CURRENT_USER) && Root.HasKey(Root.REGISTRY_CURRENT_ACCOUNTTYPE)) {
			currentAccount = Root.ReadInt(Root.REGISTRY_CURRENT_ACCOUNTTYPE);
		} else {
			currentAccount = 3;
		}
		state = LoginState.STATE_SELECTING;
	}

	public void Draw()
	{

		Root.DrawQuad(new Rect(0, 0, Root.REF_SCREEN_WIDTH, Root.REF_SCREEN_HEIGHT), new Color (0f, 0f, 0f, 0.6f));
		
		Texture2D bgTexture = Root.LoadImage ("bg_setting");
		float x = (Root.REF_SCREEN_WIDTH - bgTexture.width)/2f;
		float y = (Root.REF_SCREEN_HEIGHT - bgTexture.height)/2f;
		Root.DrawImageRetainAspectRatio (new Vector2(x,y), bgTexture);
		Texture2D bg2Texture = Root.LoadImage ("bg_setting2");
		
		Root.DrawImageRetainAspectRatio (new Vector2(x,y+84), bg2Texture);
		
		
		
		Texture2D titleTexture = Root.LoadImage (isSwitching ? "settingsCont_5" : "login_title");
		float titleX = (Root.REF_SCREEN_WIDTH - titleTexture.width)/2f;
		Root.DrawImageRetainAspectRatio (new Vector2(titleX,y), titleTexture);

		


		Texture2D deviceTexture = Root.LoadImage ("login_btn_local");
		float bgX = x;
		float bgY = y;
		// Rows start 136 right of and 98 below the panel's corner and sit 115 apart; each row's
		// caption is drawn 77 below the row's top.
		x = x + 136;
		y = y + 98;
		Color textColor = new Color (0.7421875f, 0.546875f, 0.21484375f);
		int headerLabelSize = Root.language == Root.LANGUAGE_ZH_CHT ? 22 : 18;
		int infoLabelSize = Root.language == Root.LANGUAGE_ZH_CHT ? 20 : 16;
		string scoreLabel = Root.language == Root.LANGUAGE_ZH_CHT ? "積分:" : "Score:";
		// The returned rectangle is kept for hit-testing in Released; the Facebook and
		// third-service rows below do the same.
		rectDeviceAccount = Root.DrawImageRetainAspectRatio (new Vector2 (x, y), deviceTexture);
		string headerLabel1 = Root.language == Root.LANGUAGE_ZH_CHT ? "使用綁定裝置的本機帳號登入(毋需註冊)" : "Login with device account";

		Root.DrawLabel (new Rect (x,y+77,deviceTexture.width,60), headerLabel1, textColor, headerLabelSize, TextAnchor.MiddleCenter);
		if(devicePlayer!=null){
			Root.DrawLabel (new Rect (x,y+8,deviceTexture.width-20,60), devicePlayer.username, Color.white, infoLabelSize, TextAnchor.MiddleRight);
			Root.DrawLabel (new Rect (x,y+37,deviceTexture.width-20,60), scoreLabel + devicePlayer.scoringRecord.score, Color.white, infoLabelSize, TextAnchor.MiddleRight);
		}

		Texture2D fbTexture = Root.LoadImage ("login_btn_fb");
		y += 115;
		rectFBAccount = Root.DrawImageRetainAspectRatio (new Vector2(x,y), fbTexture);
		string headerLabel2 = Root.language == Root.LANGUAGE_ZH_CHT ? "使用FB帳號，可在不同裝置登入遊戲" : "Login with your Facebook account";
		Root.DrawLabel (new Rect (x,y+77,deviceTexture.width,60), headerLabel2, textColor, headerLabelSize, TextAnchor.MiddleCenter);
		if(fbPlayer!=null){
			Root.DrawLabel (new Rect (x,y+8,deviceTexture.width-20,60), fbPlayer.username, Color.white, infoLabelSize, TextAnchor.MiddleRight);
			Root.DrawLabel (new Rect (x,y+37,deviceTexture.width-20,60), scoreLabel + fbPlayer.scoringRecord.score, Color.white, infoLabelSize, TextAnchor.MiddleRight);
		}
			
		Texture2D nordeTiaTexture = Root.LoadImage ("login_btn_nordetia");
		y += 115;
		rectNordeTiaAccount = Root.DrawImageRetainAspectRatio (new Vector2(x,y), nordeTiaTexture);
		string headerLabel3 = Root.language == Root.LANGUAGE_ZH_CHT ? "註冊i.Game帳號，可在不同裝置登入遊戲。" : "Easily register and play anywhere";
		Root.DrawLabel (new Rect (x,y+77,deviceTexture.width,60), headerLabel3, textColor, headerLabelSize, TextAnchor.MiddleCenter);

		if(nordeTiaPlayer!=null){
			Root.DrawLabel (new Rect (x,y+8,deviceTexture.width-20,60), nordeTiaPlayer.username, Color.white, infoLabelSize, TextAnchor.MiddleRight);
			Root.DrawLabel (new Rect (x,y+37,deviceTexture.width-20,60), scoreLabel + nordeTiaPlayer.scoringRecord.score, Color.white, infoLabelSize, TextAnchor.MiddleRight);
		}
		
		if (currentAccount!=-1) {
			Texture2D selectTexture = Root.LoadImage ("login_btn_select");
			// Maps an account code to a row index, for example code 3 gives row 0 (y = bgY+98),
			// code 2 gives row 1 (bgY+213) and code 1 gives row 2 (bgY+328).
			int[] height = {0, 2, 1, 0};
			y = bgY + 98 + 115*height[currentAccount];
			Root.DrawImageRetainAspectRatio (new Vector2(x,y), selectTexture);
				
			
		}
		
		
		Texture2D closeTexture = Root.LoadImage ("talk_btn4");

		// The close button is aligned to the top-right corner of the background panel.
		rectClose  = Root.DrawImage (new Vector2(bgX + bgTexture.width - closeTexture.width, bgY),closeTexture); //Close button
		
				
	}

	public void Released (Vector2 position)
	{		
		// Close is tested before the state check, so it invokes the callback with -1 even while
		// the view is already logging.
		if(rectClose.Contains(position)){
			Root.ClickSound();
			state = LoginState.STATE_LOGGING;
			viewDelegate(-1);
		}
	
		// After any pick, further taps are ignored until RevertCurrentAccount or StartLogin sets
		// STATE_SELECTING again.
		if(state == LoginState.STATE_LOGGING)
			return;
		
		// Exit codes 0, 1 and 2 differ from the stored account codes 3, 2 and 1; with the else-if
		// chain, only the first matching rectangle counts.
		if (rectDeviceAccount.Contains (position)) {
			currentAccount = 3;
			Root.ClickSound ();
			state = LoginState.STATE_LOGGING;
			viewDelegate (0);
		} else if (rectFBAccount.Contains (position)) {
			currentAccount = 2;
			Root.ClickSound ();
			state = LoginState.STATE_LOGGING;
			viewDelegate (1);
		} else if (rectNordeTiaAccount.Contains (position)) {
			currentAccount = 1;
			Root.ClickSound ();
			state = LoginState.STATE_LOGGING;
			viewDelegate (2);
		}
	}
}
