/*
 * Shows a fixed three-line message, picked by language, on a centred panel with restart and menu
 * buttons. The choice goes to the callback set by ShowBattleLose: 1 for restart, 0 for the menu or
 * Escape. OnGUI redraws the screen on every GUI pass and stores the two button rectangles. Update
 * converts the mouse position to reference coordinates and Released tests those rectangles on
 * button-up, so no button can match before the first OnGUI.
 */
using UnityEngine;
using System;

public class BattleLoseView : MonoBehaviour {
	public delegate void ProcessNextDelegate( int code );
	private BattleLoseView.ProcessNextDelegate processNextDelegate;
	public void ShowBattleLose( BattleLoseView.ProcessNextDelegate _delegate ) {
		this.processNextDelegate = _delegate;
	}
	
	Vector2 originTouchPos;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		// The y axis is flipped because mouse input counts from the bottom and GUI from the top.
		originTouchPos = new Vector2(Input.mousePosition.x, Screen.height-Input.mousePosition.y);
		Vector2 touchPos = Root.AdjustedScreenPos( originTouchPos );

		if (Input.GetMouseButtonDown(0)) {
			Pressed(touchPos);
		} else if (Input.GetMouseButtonUp(0)) {
			Released(touchPos);
		} else if (Input.GetMouseButton(0)) {
			Moved(touchPos);				
		}
		
		if( Input.GetKeyUp( KeyCode.Escape ) ) {
			print("KeyCode=Escape");
			processNextDelegate.Invoke( 0 );
		}
	}

	void OnGUI() {
		Texture2D wallpaper = Root.LoadImage( "bg" );
		GUI.DrawTexture( new Rect(0,0,Screen.width,Screen.height), wallpaper );
		
		Texture2D bgSetting = Root.LoadImage( "bg_setting" );
		float startX = (Root.REF_SCREEN_WIDTH - bgSetting.width)/2;
		float startY = (Root.REF_SCREEN_HEIGHT - bgSetting.height)/2;
		Vector2 originPos = new Vector2( startX, startY );
		
		Root.DrawImageRetainAspectRatio( originPos, bgSetting );
		
		// Each message line is 60 tall, spans the full reference width and is centred. The three
		// lines start at y 229, 289 and 349.
		float offsetY = 229;
		string[] chosenMsgs = Root.language == Root.LANGUAGE_ZH_CHT ? arrayDefeatedMsg : arrayDefeatedMsg_en;
		foreach( string msg in chosenMsgs ) {
			Rect label = new Rect( 0, offsetY, Root.REF_SCREEN_WIDTH, 60f );
			Root.DrawLabel( label, msg, Color.white, Root.language==Root.LANGUAGE_ZH_CHT ? 32 : 28, TextAnchor.UpperCenter );
			offsetY += 60;
		}
		
		// restart
		Texture2D texBtn = Root.LoadImage( "cont_start" );
		Vector2 btnSize = Root.ConvertSizeAspect( texBtn );
		// Restart goes in the panel's bottom-left corner and menu in its bottom-right, each with a
		// 30-pixel margin.
		Vector2 btnPos = new Vector2( startX+30, startY+bgSetting.height-btnSize.y-30 );
		rectRestart = Root.DrawImage( btnPos, texBtn );

		// menu
		texBtn = Root.LoadImage( "cont_menu" );
		btnSize = Root.ConvertSizeAspect( texBtn );
		btnPos = new Vector2( startX+bgSetting.width-btnSize.x-30, startY+bgSetting.height-btnSize.y-30 );
		rectMenu = Root.DrawImage( btnPos, texBtn );
	}
	static string[] arrayDefeatedMsg = {"很遺憾，你的分數已經低於0分，", "被淘汰出局了！", "要開始另一場比賽嗎？"};
	static string[] arrayDefeatedMsg_en = {"Your score is under 0,", "and have been defeated!", "Start a new challenge?"};
	
	void Pressed(Vector2 position) {
	}
	
	/// <summary>
	/// Only a release inside a button rectangle from the last OnGUI triggers the callback.
	/// </summary>
	void Released(Vector2 position) {
		if( rectRestart.Contains( position ) ) {
			Root.ClickSound();
			processNextDelegate.Invoke( 1 );
		}
		else if( rectMenu.Contains( position ) ) {
			Root.ClickSound();
			processNextDelegate.Invoke( 0 );
		}
	}
	
	void Moved(Vector2 position) {
	}
	
	Rect rectRestart;
	Rect rectMenu;
}
