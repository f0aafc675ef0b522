/*
 * Shows a completion screen with a champion image and two buttons, and reports the choice through
 * the callback stored by ShowComplete: 1 to restart, 0 for the menu or Escape. OnGUI redraws
 * everything on each GUI pass and stores the button rectangles. Update converts the mouse position
 * to reference-layout coordinates, and Released tests those rectangles on button-up. ShowComplete
 * has to supply the callback before any choice is made.
 */
using UnityEngine;
using System;

public class BattleCompleteView : MonoBehaviour {
	public delegate void ProcessNextDelegate( int code );
	private BattleCompleteView.ProcessNextDelegate processNextDelegate;
	public void ShowComplete( BattleCompleteView.ProcessNextDelegate _delegate ) {
		this.processNextDelegate = _delegate;
	}
	
	Vector2 originTouchPos;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		// Input.mousePosition has its origin at the bottom left and GUI at the top left, so y is
		// flipped before AdjustedScreenPos maps the point to the reference layout.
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
		
		Texture2D texChampion = Root.LoadImage( "champion" );
		float x = (Root.REF_SCREEN_WIDTH-texChampion.width)/2;
		float y = (Root.REF_SCREEN_HEIGHT-texChampion.height)/2;
		Vector2 championPos = new Vector2( x, y );
		Root.DrawImageRetainAspectRatio( championPos, texChampion );
		
		// restart
		Texture2D texBtn = Root.LoadImage( "cont_start" );
		Vector2 btnSize = Root.ConvertSizeAspect( texBtn );
		// Restart is 296 pixels and menu 561 pixels right of the panel's left edge, both 30 above
		// its bottom edge using the aspect-adjusted button height.
		Vector2 btnPos = new Vector2( startX+296, startY+bgSetting.height-btnSize.y-30 );
		rectRestart = Root.DrawImage( btnPos, texBtn );

		// menu
		texBtn = Root.LoadImage( "cont_menu" );
		btnSize = Root.ConvertSizeAspect( texBtn );
		btnPos = new Vector2( startX+561, startY+bgSetting.height-btnSize.y-30 );
		rectMenu = Root.DrawImage( btnPos, texBtn );
	}
	
	void Pressed(Vector2 position) {
	}
	
	/// <summary>
	/// Acts on button-up against the rectangles from the latest OnGUI. A release outside both
	/// buttons does nothing, and restart is checked first.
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
