/*
 * Shows a full-screen splash image, then starts the app through the delegate given to setDelegate,
 * which must be set first. If a language is already stored, Start arms a frame countdown in
 * Update, and its end or a tap calls SplashDone. Otherwise OnGUI also draws Chinese and English
 * buttons, and Released stores the chosen language and starts the app. Hit tests use the button
 * rects from the last OnGUI pass.
 */
using UnityEngine;

public class SplashView : MonoBehaviour 
{
	SplashView.ProcessAppStartDelegate appStartDelegate;
	
	public delegate void ProcessAppStartDelegate();
	
	Rect rectChinese;
	Rect rectEnglish;
	
	bool chineseTouched = false;
	bool englishTouched = false;
	
	Vector2 originTouchPos = new Vector2(0, 0);
	
	/// <summary>
	/// Frames left before auto-start. Zero means no countdown is running, which is the case while
	/// the language is unset.
	/// </summary>
	int splashTick = 0;
	
	public void setDelegate(ProcessAppStartDelegate _delegate)
	{
		appStartDelegate = _delegate;	
	}
	
	// Use this for initialization
	void Start () 
	{
		if(Root.language != LANGUAGE_LIST.LANG_NOT_SET)
		{
			splashTick = 200;	
		}
	}

	void SplashDone()
	{
		appStartDelegate();
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Input.mousePosition has its origin at the bottom left, but GUI rects use the top left,
		// so y is flipped here.
		originTouchPos= new Vector2(Input.mousePosition.x,Screen.height-Input.mousePosition.y);
		
		Vector2 touchPos = Root.AdjustedScreenPos(originTouchPos);
		
		if (Input.GetMouseButtonDown(0))
		{
			Pressed(touchPos);
		}
		else if (Input.GetMouseButtonUp(0))
		{
			Released(touchPos);
		}
		else if (Input.GetMouseButton(0))
		{
			Moved(touchPos);
		}
		
		if(splashTick > 0)
		{
			splashTick--;
			
			// This fires only once, because on later frames splashTick is 0 and the outer check
			// skips it.
			if(splashTick <= 0)
			{
				SplashDone();	
			}
		}
	}
	
	void OnGUI()
	{
		Texture2D texture_splash = Root.LoadImage("splash");
		GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height),texture_splash);
		
		if(Root.language != LANGUAGE_LIST.LANG_NOT_SET)
		{
			return;
		}
		
		Texture2D texture_zh = Root.LoadImage("button_zh_1");
		Texture2D texture_zh_touched = Root.LoadImage("button_zh_2");
		Texture2D texture_en = Root.LoadImage("button_en_1");
		Texture2D texture_en_touched = Root.LoadImage("button_en_2");
		
		// Both buttons use the Chinese texture's size, so each sits 10 units from its side edge
		// and 15 from the bottom.
		Vector2 buttonVec = Root.ConvertSizeAspect(texture_zh);
		float _buttonWidth = buttonVec.x;
		float _buttonHeight = buttonVec.y;
		rectChinese = Root.DrawImage(new Vector2(10, Root.REF_SCREEN_HEIGHT - _buttonHeight - 15), (chineseTouched)?(texture_zh_touched):(texture_zh));
		rectEnglish = Root.DrawImage(new Vector2(Root.REF_SCREEN_WIDTH - _buttonWidth - 10, Root.REF_SCREEN_HEIGHT - _buttonHeight - 15), (englishTouched)?(texture_en_touched):(texture_en));
		
	}
	
	void Pressed(Vector2 position)
	{
		if(rectChinese.Contains(position))
		{
			chineseTouched = true;
			
			Root.ClickSound();
		}
		if(rectEnglish.Contains(position))
		{
			englishTouched = true;
			
			Root.ClickSound();
		}
		
		// A tap skips the remaining delay, and ends the countdown; splashTick stays above 0 while
		// counting, so it triggers SplashDone only while the auto-start is still pending.
		if(splashTick > 0)
		{
			splashTick = 0;
			SplashDone();	
		}	
	}
	
	void Released(Vector2 position)
	{
		print("SplashView Released");
		
		// Highlights clear on any release, even outside the buttons. If the rects overlap, Chinese
		// wins.
		chineseTouched = false;
		englishTouched = false;
		if(rectChinese.Contains(position))
		{
			Root.language = LANGUAGE_LIST.LANG_CHINESE;
			Root.WriteInt("language", LANGUAGE_LIST.LANG_CHINESE);
			appStartDelegate();
		}
		else if(rectEnglish.Contains(position))
		{
			Root.language = LANGUAGE_LIST.LANG_ENGLISH;
			Root.WriteInt("language", LANGUAGE_LIST.LANG_ENGLISH);
			appStartDelegate();
		}
	}
	
	void Moved(Vector2 position)
	{
		
	}
}
