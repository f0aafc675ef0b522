/*
 * Main settings screen: draws a background, title, back button and four item buttons cut from a
 * six-frame strip, and routes taps. Update turns mouse input into press, release and move calls in
 * adjusted screen coordinates, but only once a flag is set 0.1 s after Start. Released sends taps
 * first to an open dialog, register, NordeTia login or login view, in that order; otherwise it
 * opens the profile or theme item view and disables itself until ExitFromSettingsItem, opens the
 * account switcher, or flips the language. LoginCallback, fed by the Account component, steps the
 * account-switch flow between those views by result code. A banner ad shows unless the player is
 * ad-free or premium.
 */
using UnityEngine;
using System.Collections;
using System;

public class SettingsView : MonoBehaviour {
	/// <summary>
	/// Called when the screen closes through the back button or Escape.
	/// </summary>
	public delegate void ProcessExitDelegate();

	private const int NUM_ITEMS = 4;
	
	private ProcessExitDelegate exitDelegate;
	private GoogleMobileAds.Api.BannerView bannerView = null;
	/// <summary>
	/// Stored ad-free flag; Start also counts premium players as ad-free.
	/// </summary>
	private bool isAdFree = Root.ReadInt("AdFree")==1;
	private Account account = null;
	
	/// <summary>
	/// Index of the item under the current press, or -1; OnGUI draws that item with the pressed
	/// background.
	/// </summary>
	private int itemPressed = -1;
	/// <summary>
	/// While any of these overlays is non-null, Pressed ignores input and Released forwards the tap
	/// to it.
	/// </summary>
	private DialogView dialog = null;
	private LoginView loginView = null;
	private NordeTiaLoginView nordetiaLoginView = null;
	private RegisterView registerView = null;
	
	private Rect [] rectItems = new Rect[NUM_ITEMS];
	private Rect rectExit;
	private Vector2 originTouchPos;
	
	private SettingItemView settingsItemView;
	/// <summary>
	/// Set 0.1 s after Start; until then Update handles no input at all.
	/// </summary>
	private bool sceneReady = false;

	public SettingsView() {
	}
	
	public void SetDelegate(ProcessExitDelegate _delegate) {
		exitDelegate = _delegate;
	}
	
	// Use this for initialization
	void Start () {
		// The premium check runs only when the stored flag is not set.
		if(!isAdFree) {
			isAdFree = Account.currentPlayer.isPremium;
		}
		if(!isAdFree) {
			bannerView = new GoogleMobileAds.Api.BannerView("ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX", GoogleMobileAds.Api.AdSize.Banner, GoogleMobileAds.Api.AdPosition.Bottom);
			GoogleMobileAds.Api.AdRequest request  = new GoogleMobileAds.Api.AdRequest.Builder().Build();
	        bannerView.LoadAd(request);			
			bannerView.Show();
		}
		// The Account component reports every login or register result to LoginCallback.
		account = gameObject.AddComponent<Account>();
		account.SetDelegate(new Account.ProcessLoginDelegate(LoginCallback));
		StartCoroutine(DelaySeceneReady());
	}
	
	IEnumerator DelaySeceneReady() {
		yield return new WaitForSeconds(0.1f);
		sceneReady = true;
	}
	
	// Update is called once per frame
	void Update () {
		if(sceneReady) {
			// Mouse y counts up from the bottom, so it is flipped against Screen.height to get
			// top-down GUI coordinates before adjustment.
			originTouchPos = new Vector2(Input.mousePosition.x,Screen.height-Input.mousePosition.y);
			Vector2 position = Root.AdjustedScreenPos(originTouchPos);
			// Only one of down, up or held is handled per frame, checked in that order.
			if(Input.GetMouseButtonDown(0)) {
				Pressed(position);
			} else if(Input.GetMouseButtonUp(0)) {
				Debug.Log("Input.GetMouseButtonUp(0)");
				Released(position);
			} else if(Input.GetMouseButton(0)) {
				Moved(position);
			}
			
			// Escape removes the banner and calls the exit delegate like the back button, but
			// leaves this component enabled.
			if(Input.GetKeyUp(KeyCode.Escape)) {
				if(bannerView != null) {
					bannerView.Destroy();	//google ads
					bannerView = null;
				}
				exitDelegate();
			}
		}
	}
	
	void OnGUI() {
		//背景
		Texture2D background = Root.LoadImage("bg");
		// The background stretches over the real screen size, not the reference size.
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), background);		
				
		//上層
		Texture2D logo = Root.LoadImage("b_settings");
		float x = (Root.REF_SCREEN_WIDTH - Root.ConvertSizeAspect(logo).x)/2;
		Root.DrawImage(new Vector2(x,5), logo);
		
		//设置
		Texture2D logo2 = Root.LoadImage("settings_0");
		x = (Root.REF_SCREEN_WIDTH - Root.ConvertSizeAspect(logo2).x)/2;
		Root.DrawImage (new Vector2(x,234), logo2);
		
		//返回按钮
	
		Texture2D close = Root.LoadImage("settingsCont_back");
		Vector2 sizeClose = Root.ConvertSizeAspect(close);
		rectExit = Root.DrawImage(new Vector2(Root.REF_SCREEN_WIDTH-sizeClose.x-3,3),close);
		
		//設定項目
		Texture2D backImg = Root.LoadImage("settings_3");			//未點按時的背景
		Texture2D backClicked = Root.LoadImage("settings_4");		//點按時的背景
		
		// The item image holds six frames side by side, so each item uses a sixth of its width;
		// integer division means a 605-pixel strip gives 100.
		float widthPerItem = backImg.width/6;
		float heightPerItem = backImg.height;
		Vector2 posPerItem = Root.ToScreenSize(new Vector2(widthPerItem,heightPerItem));
		Vector2 sizePerItem = Root.ConvertSizeAspect(new Vector2(widthPerItem,heightPerItem));	//項目的大小
		// Screen width minus three items, split into four equal gaps; with a 1280 screen and
		// 300-wide items the gap is (1280-900)/4 = 95, then converted back to reference units.
		float grapWidth = (Screen.width-posPerItem.x*3)/4;
		float originX = Root.RecoverPointAspect(new Vector2(grapWidth,0)).x;
		
		// The three row items use frames 0, 1 and 5 at heights 470, 400 and 470; the fourth uses
		// frame 4 at the top-left corner.
		int [] itemIndex = new int[]{0,1,5};
		float [] itemY = new float[]{470,400,470};
		float perFrameWidth = 1.0f/6;
		float nextX = originX;
		for(int i=0; i<3; i++) {
			rectItems[i] = Root.DrawImage(new Rect(nextX, itemY[i], widthPerItem, heightPerItem), i == itemPressed? backClicked : backImg, new Rect(itemIndex[i] * perFrameWidth, 0f, perFrameWidth, 1f), true);
			// Each step moves one item width plus one gap to the right.
			nextX += sizePerItem.x+originX;
		}
		rectItems[3] = Root.DrawImage(new Rect(0, 0, widthPerItem, heightPerItem), (3 == itemPressed)?backClicked : backImg, new Rect(4 * perFrameWidth, 0f, perFrameWidth, 1f),true);
		
		
		// Overlays draw after the items, with the dialog last and so on top.
		if(loginView != null) {
			loginView.Draw();
		}
		
		if(nordetiaLoginView != null) {
			nordetiaLoginView.Draw();
		}
		
		if(registerView != null) {
			registerView.Draw();
		}
		
		if(dialog != null) {
			dialog.Draw ();
		}
	}
	
	void Pressed(Vector2 position) {
		if(dialog != null) return;
		if(registerView != null) return;
		if(nordetiaLoginView != null) return;
		if(loginView != null) return;
		
		for(int i=0; i<NUM_ITEMS; i++) {
			if(rectItems[i].Contains(position)) {
				itemPressed = i;
				return;
			}
		}
		
		itemPressed = -1;
	}
	
	void Released(Vector2 position) {
		Debug.Log("Released");
		if(dialog != null) {
			dialog.Released(position);
			return;
		}
		
		if(registerView != null) {
			registerView.Released(position);
			return;
		}
		
		if(nordetiaLoginView != null) {
			nordetiaLoginView.Released(position);
			return;
		}
		
		if(loginView != null) {
			loginView.Released(position);
			return;
		}
		Debug.Log("Released 1");
		// The highlight clears on any release that reaches the items.
		itemPressed = -1;
		for(int i=0; i<NUM_ITEMS; i++) {
			if(rectItems[i].Contains(position)) {
				Root.ClickSound();
				Debug.Log("Click on:"+i);
				switch(i) {
					case 0:
						// The item view is a component on the same object; disabling this one
						// stops its Update and OnGUI until ExitFromSettingsItem enables it again.
						settingsItemView = gameObject.AddComponent<SettingUserProfileView>();					
						settingsItemView.SetDelegate(new SettingItemView.ProcessExitDelegate(ExitFromSettingsItem));						
						settingsItemView.enabled = true;
						enabled = false;
					break;
					case 1:
						settingsItemView = gameObject.AddComponent<SettingThemeView>();					
						settingsItemView.SetDelegate(new SettingItemView.ProcessExitDelegate(ExitFromSettingsItem));						
						settingsItemView.enabled = true;
						enabled = false;
					break;
					case 2:
						loginView = gameObject.AddComponent<LoginView>();						
						loginView.StartSwitch(new LoginView.LoginViewDelegate(LoginViewCallback));
					break;
					case 3:
						Debug.Log("文字切換,Root.language="+Root.language);
						// Language becomes 2 if it was Traditional Chinese and 1 otherwise, and is
						// stored for later runs.
						Root.language = (Root.language==Root.LANGUAGE_ZH_CHT?2:1);
						Debug.Log("文字切換,Root.language="+Root.language);
						Root.WriteInt("language",Root.language);
						Debug.Log("文字切換Done");
					break;
				}
				return;
			}
		}
		
		// The back button is tested only when no item matched.
		if(rectExit.Contains(position)) {
			Root.ClickSound();
			if(bannerView != null) {
				bannerView.Destroy();
				bannerView = null;
			}
			enabled = false;
			exitDelegate();
		}
	}
	
	void Moved(Vector2 position) {
		
	}
	
	/// <summary>
	/// Handed to item views: re-enables this screen and disables the item view, which stays
	/// attached.
	/// </summary>
	private void ExitFromSettingsItem() {
		enabled = true;
		settingsItemView.enabled = false;
		settingsItemView = null;
	}
	
	private void LoginViewCallback(int exitCode) {
		// -1 closes the switcher; 0 and 1 start a device or Facebook login behind a waiting dialog
		// tagged "gameServer"; 2 opens the NordeTia login over the still-open switcher.
		switch(exitCode) {
		case -1:
			Destroy(loginView);
			loginView = null;
			break;
		case 0:		//switch device account
			account.LoginWithAndroidID();
	        dialog = new DialogView(1,new DialogView.ProcessExitDelegate(ExitFromDialog),false,false);			
			dialog.tag = "gameServer";
			break;
		case 1:		//switch FB account
			account.FBLogin();
	        dialog = new DialogView(1,new DialogView.ProcessExitDelegate(ExitFromDialog),false,false);
			dialog.tag = "gameServer";
			break;
		case 2:		//switch NordeTiaMJ account
			nordetiaLoginView = gameObject.AddComponent<NordeTiaLoginView>();
			nordetiaLoginView.StartLogin(new NordeTiaLoginView.LoginViewDelegate(NordeTiaLoginViewCallback));
			break;
		}
	}
	
	private void NordeTiaLoginViewCallback(int code) {
		// -1 closes; 0 replaces it with a fresh switcher; 1 sends the email alone with a null
		// password and 2 sends email and password, each only when that field is non-empty.
		switch(code) {
		case -1:
			//逕消退出
			Destroy(nordetiaLoginView);
			nordetiaLoginView = null;
			break;
		case 0:
			//登入頁面
			Destroy(loginView);
			loginView = gameObject.AddComponent<LoginView>();						
			loginView.StartSwitch(new LoginView.LoginViewDelegate(LoginViewCallback));
			Destroy(nordetiaLoginView);
			nordetiaLoginView = null;
			break;
		case 1:
			//登入
			if(nordetiaLoginView.editEmail.Length > 0) {
				account.LoginWithNordeTiaMJ(nordetiaLoginView.editEmail,null);
			}
			break;
		case 2:
			//登入
			if(nordetiaLoginView.editPassword.Length > 0) {
				account.LoginWithNordeTiaMJ(nordetiaLoginView.editEmail,nordetiaLoginView.editPassword);
			}
			break;
		}
	}
		
	/// <summary>
	/// Clears the dialog reference whichever button closed it.
	/// </summary>
	private void ExitFromDialog(DialogView dialog,int button) {
		this.dialog = null;
	}
	
	/// <summary>
	/// Result codes: 0 switched, 1 fallback to the current account, 2 password enquiry, 3 new
	/// registration, -2 revert; anything else is a failure.
	/// </summary>
	private void LoginCallback(int resultCode, string errString) {
		print("LoginCallback,resultCode="+resultCode+",errString="+errString);
		if(nordetiaLoginView !=null) {
			nordetiaLoginView.debugMsg = "LoginCallback,resultCode="+resultCode+",errString="+errString;
		}
		// Codes 0 and 1 refresh the player list in the login view, if it is still open.
		if((resultCode == 0 || resultCode == 1) && loginView != null) {	//success login ,0:device,1:fb
			loginView.devicePlayer = Account.devicePlayer;
			loginView.fbPlayer = Account.fbPlayer;
			loginView.nordeTiaPlayer = Account.nordetiaPlayer;
		}
		// Success is reported in whichever view is open, register before NordeTia, else in a
		// dialog naming the new account.
		if(resultCode == 0) {
			//切換帳號成功!
			if(registerView != null) {
				registerView.RegisterComplete();
			} else if(nordetiaLoginView != null) {
				nordetiaLoginView.SwitchComplete();
			} else {
				dialog = new DialogView((Root.language==Root.LANGUAGE_ZH_CHT?"切換帳號成功！目前使用帳號：":"Switch account to : ")+Account.currentPlayer.username,
				                        new DialogView.ProcessExitDelegate(ExitFromDialog),false,true);
			}
			
		} else if(resultCode == 1) {
			//登入失敗，使用目前帳號名稱，重登或自動登錄
			dialog = new DialogView(2,Account.currentPlayer.username,new DialogView.ProcessExitDelegate(ExitFromDialog),false,true);
		} else if(resultCode == 3) {
			//註冊新帳號
			if(nordetiaLoginView != null) {
				// The email is stored so RegisterViewCallback can read it back; the register view
				// replaces the NordeTia login view.
				registerView = gameObject.AddComponent<RegisterView>();
				Root.WriteString("email",nordetiaLoginView.editEmail);
				string nickname = Root.ReadString("nickname");
				registerView.StartRegister(nordetiaLoginView.editEmail,nickname,new RegisterView.RegisterViewDelegate(RegisterViewCallback));
				Destroy(nordetiaLoginView);
				nordetiaLoginView = null;
			}
		} else if(resultCode == 2) {
			//nordeTiaMJ:帳號如何找回密碼
			if(nordetiaLoginView != null) {
				string uuid = Root.ReadString("userid");
				nordetiaLoginView.EnquirePassword(uuid);
			}
		} else if(resultCode == -2) {
			if(loginView != null) {
				loginView.RevertCurrentAccount();
			}
			// -2 also closes any open dialog after the switcher reverts.
			dialog = null;
		} else {
			//登入失敗，無原來正確的帳號可以使用
			if(nordetiaLoginView != null) {
				nordetiaLoginView.LoginFailed(resultCode,errString);
			} else if(registerView != null) {
				registerView.RegisterFailed();
			} else {
				dialog = new DialogView(3, new DialogView.ProcessExitDelegate(ExitFromDialog),false,true);
			}
		}
		// After any result the switcher returns to selecting an account.
		if(loginView != null) {
			loginView.state = LoginView.LoginState.STATE_SELECTING;
		}
	}
	
	private void RegisterViewCallback(int code) {
		// -1 cancels; 0 goes back to email entry; 1 registers only with a non-empty password,
		// using the stored nickname when none was typed and storing a newly typed one.
		switch(code) {
		case -1:
			//取消，退出註冊畫面
			Destroy(registerView);
			registerView = null;
			break;
		case 0:
			//回上頁，重新填寫 email
			Destroy(registerView);
			registerView = null;				
			nordetiaLoginView = gameObject.AddComponent<NordeTiaLoginView>();
			nordetiaLoginView.StartLogin(new NordeTiaLoginView.LoginViewDelegate(NordeTiaLoginViewCallback));
			break;
		case 1:
			//開始新註冊
			if(registerView.editPassword1.Length > 0) {
				string email = Root.ReadString("email");
				string nickname = registerView.editNickname;
				if(nickname.Length == 0) {
					nickname = Root.ReadString("nickname");
				} else {
					Root.WriteString("nickname",nickname);				//更新新暱稱
				}
				account.RegisterNordeTiaMJ(email,registerView.editPassword1,nickname);
			}
			break;
		}
	}
}
