using UnityEngine;
using GoogleMobileAds.Api;

/// <summary>
/// Base for settings sub-screens: it draws the shared background, the centred panel and a back
/// button, and shows a bottom banner for players without ad-free or premium status. Subclasses call
/// base.OnGUI, then draw relative to posPanel and handle their own taps in ReleasedExt. Leaving by
/// Escape or by the back button destroys the banner before the exit delegate, which SetDelegate
/// must have supplied.
/// </summary>
public abstract class SettingItemView : MonoBehaviour
{
    public delegate void ProcessExitDelegate ();
    ProcessExitDelegate exitDelegate;
	Rect rectExit;
	Vector2 originTouchPos;
    /// <summary>
    /// Top-left of the centred panel in reference coordinates, recomputed every OnGUI so subclasses
    /// must read it after base.OnGUI.
    /// </summary>
    public Vector2 posPanel;

	BannerView bannerView;
	private bool isAdFree = (Root.ReadInt("AdFree") == 1);

    public void SetDelegate(ProcessExitDelegate _delelgate) {
        exitDelegate = _delelgate;
    }

    public void Start() {
        if(!isAdFree) {
            isAdFree = Account.currentPlayer.isPremium;
        }
        var adMob = !isAdFree;
        if(adMob) {
            // Kept in a field so both exit paths can destroy it.
            bannerView = new BannerView("YOUR_ADMOB_BANNER_AD_UNIT_ID", AdSize.Banner, AdPosition.Bottom);//add to member for later destroy
            AdRequest request = new AdRequest.Builder().Build();
            bannerView.LoadAd(request);
            bannerView.Show();
        }
    }

	// Update is called once per frame
	void Update()
	{
		originTouchPos = new Vector2(Input.mousePosition.x,Screen.height-Input.mousePosition.y);
		Vector2 stPos = Root.AdjustedScreenPos(originTouchPos);
		
		if(Input.GetMouseButtonDown(0)) {
			Pressed(stPos);
		}else if(Input.GetMouseButtonUp(0)) {
			Released(stPos);
		}else if(Input.GetMouseButton(0)) {
			Moved(stPos);
		}

		if(Input.GetKeyUp(KeyCode.Escape)) {
			print("KeyCode=Escape");
            if(bannerView!=null) {
                bannerView.Destroy();
                bannerView = null;
            }
			exitDelegate();
			return;
		}		
	}
	
	public void OnGUI() {
        Texture2D bg = Root.LoadImage("bg");
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), bg);

		Texture2D bSettings = Root.LoadImage("b_settings");
		Vector2 s = Root.ConvertSizeAspect (bSettings);
		float x = (Root.REF_SCREEN_WIDTH -  s.x)/2.0f;
		Root.DrawImage (new Vector2(x,5), bSettings);

		Texture2D bSetting = Root.LoadImage ("bg_setting");
		Vector2 setting = Root.ConvertSizeAspect (bSetting);
		x = (Root.REF_SCREEN_WIDTH - setting.x) / 2.0f;
		float y = (Root.REF_SCREEN_HEIGHT - setting.y) / 2.0f;
        posPanel = new Vector2(x,y);
		Root.DrawImage (posPanel, bSetting);

		Texture2D rexit = Root.LoadImage ("settingsCont_back");
		s = Root.ConvertSizeAspect (rexit);
		// Back button is inset 20 from the panel's top-right corner.
		rectExit = Root.DrawImage (new Vector2(x+setting.x-s.x-20,y+20), rexit);
	}
	
	public abstract void ReleasedExt (Vector2 position);

	void Pressed(Vector2 position) {
	}
	
	public void Released(Vector2 position) {
        Debug.Log("SettingItemView::Released");
		// The back button is checked first, so a tap on it never reaches ReleasedExt.
		if(rectExit.Contains(position)) {
			Root.ClickSound();
            if(bannerView!=null) {
                bannerView.Destroy();
                bannerView = null;
            }
			exitDelegate();
			return;
		}
        ReleasedExt(position);
	}


	void Moved(Vector2 position) {
	}
}
