/*
 * Pre-game options screen. It shows the current player's photo and name and lets the user pick a
 * minimum win score of 3 or 8, toggle flowers, and choose scoring or battle mode. Each choice is
 * saved at once with Root.WriteInt. Start reads the saved values and centers the panel; OnGUI
 * draws check marks from those values and recomputes the tap rectangles every frame; Update feeds
 * mouse releases to Released. Back, Escape and Launch each disable the component before invoking
 * their delegate, so both delegates must be set before that input arrives.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameOptionView : MonoBehaviour
{
	public delegate void ProcessExitOptionDelegate ();
	
	public delegate void ProcessLaunchDelegate ();
	
	ProcessExitOptionDelegate exitOptionDelegate;
	ProcessLaunchDelegate launchDelegate;
	
	/// <summary>
	/// Panel-relative offsets. Photo and name offsets are added to posPanel as they are, while
	/// check-mark and button offsets go through ConvertSizeAspect first.
	/// </summary>
	static Vector2 posPhoto = new Vector2 (50, 120); // relative .
	static Vector2 posName = new Vector2 (50, 320);
	
	static Vector2 pos3FanChecked = new Vector2 (523, 140);
	static Vector2 pos8FanChecked = new Vector2 (664, 140);
	static Vector2 posUseFlowerChecked = new Vector2 (503, 236);
	static Vector2 posScoringModeChecked = new Vector2 (421, 346);
	static Vector2 posBattleModeChecked = new Vector2 (626, 346);
	
	static Vector2 posBackButton = new Vector2 (40, 463); 
	static Vector2 posLaunch = new Vector2 (557, 458);
	
	Vector2 posPanel;
	
	Vector2 originTouchPos;
	
	int theme;
	int useFlower;
	/// <summary>
	/// This screen only ever sets 3 or 8. A stored 0 is replaced by 3 in Start.
	/// </summary>
	int minimumWinScore = 3;
	int gameMode;
	
	Rect rectBackButton;
	Rect rectLaunch;
	Rect rect3Fan;
	Rect rect8Fan;
	Rect rectUseFlower;
	Rect rectScoringMode;
	Rect rectBattleMode;
	/// <summary>
	/// Tap areas in panel coordinates, which OnGUI converts into the rects used by Released. Their
	/// positions differ from the check-mark offsets above.
	/// </summary>
	static Rect RECT3Fan = new Rect(475, 162, 141, 76);
	static Rect RECT8Fan = new Rect(620, 162, 141, 76);
	static Rect RECTUseFlower = new Rect(475, 255, 141, 76);
	static Rect RECTScoringMode = new Rect(312, 369, 200, 76);
	static Rect RECTBattleMode = new Rect(518, 369, 200, 76);
	
	public void setExitDelegate (ProcessExitOptionDelegate _delegate)
	{
		exitOptionDelegate = _delegate;
	}
	
	public void setLaunchDelegate (ProcessLaunchDelegate _delegate)
	{
		launchDelegate = _delegate;
	}
	
	
	// Use this for initialization
	void Start ()
	{
		print ("GameOptionView start!");
		theme = Root.ReadInt ("theme");
		minimumWinScore = Root.ReadInt("minimumWinScore");
		if (minimumWinScore == 0){
			Root.WriteInt("minimumWinScore", 3);
			minimumWinScore = 3;
		}
		useFlower = Root.ReadInt ("useFlower");
		gameMode = Root.ReadInt ("gameMode");
		Texture2D tex = Root.LoadImage ("start");
		Vector2 size = Root.ConvertSizeAspect (tex);
		// Centers the panel in reference space using its aspect-converted size, so OnGUI can
		// offset every element by posPanel.
		posPanel = new Vector2 ((Root.REF_SCREEN_WIDTH - size.x) / 2, (Root.REF_SCREEN_HEIGHT - size.y) / 2);
		
		enabled = true;
	}
	
	// Update is called once per frame
	void Update ()
	{
		originTouchPos = new Vector2 (Input.mousePosition.x, Screen.height - Input.mousePosition.y);
		// Convert from screenSize to (REF_SCREEN_WIDTH x REF_SCREEN_HEIGHT)
		Vector2 position = Root.AdjustedScreenPos (originTouchPos);
		if (Input.GetMouseButtonDown (0)) {
			Pressed (position);
		} else if (Input.GetMouseButtonUp (0)) {
			Released (position);
		} else if (Input.GetMouseButton (0)) {
			Moved (position);
		}
		if (Input.GetKeyUp (KeyCode.Escape)) {
			print ("KeyCode=Escape");
			enabled = false;		
			exitOptionDelegate.Invoke();
		}
	}
	
	void OnGUI ()
	{
		Texture2D bg = Root.LoadImage ("bg_w" + (theme + 1));
		GUI.DrawTexture (new Rect (0, 0, Screen.width, Screen.height), bg);
		
		Texture2D tex = Root.LoadImage ("start");
		Root.DrawImage( tex);
		
		// Photos
		if( Account.currentPlayer.photo != null)
		{
			Vector2 position = posPhoto + posPanel;
			Rect rect = new Rect (position.x, position.y, 200, 200);
			Root.DrawImage (rect, Account.currentPlayer.photo);
		}
		
		if (!string.IsNullOrEmpty (Account.currentPlayer.username)) {
			Vector2 position	 = posName + posPanel;
			Rect rect = new Rect (position.x, position.y, 200, 40);
			Root.DrawLabel (rect, Account.currentPlayer.username, Color.white,
				(Root.language == Root.LANGUAGE_ZH_CHT) ? 30 : 24, TextAnchor.UpperCenter);
		}

		Texture2D texChecked = Root.LoadImage ("start_check");
		// Any value other than 3 puts the check on the 8 box.
		Vector2 posSource = Root.ConvertSizeAspect ((minimumWinScore == 3) ? pos3FanChecked : pos8FanChecked);
		Root.DrawImage (posSource + posPanel, texChecked);
		
		// Released toggles this with 1 - useFlower, so 0 and 1 swap; any nonzero value shows as
		// checked.
		if (useFlower != 0) {
			posSource = Root.ConvertSizeAspect (posUseFlowerChecked);
			Root.DrawImage (posSource + posPanel, texChecked);
		}
		
		// gameMode 0 is scoring mode, and any other value marks battle mode.
		posSource = Root.ConvertSizeAspect (gameMode==0 ? posScoringModeChecked : posBattleModeChecked);
		Root.DrawImage (posSource + posPanel, texChecked);

		Vector2 origTopLeft = Root.ConvertSizeAspect (posLaunch) + posPanel;
		rectLaunch = Root.DrawImage (origTopLeft, Root.LoadImage ("start_go"));

		
		origTopLeft = Root.ConvertSizeAspect (posBackButton) + posPanel;
		rectBackButton = Root.DrawImage (origTopLeft, Root.LoadImage ("settingsCont_back"));
		
		
		// Each tap rect's corner gets the same position conversion and panel offset as the drawn
		// images, and then the whole rect is passed through ConvertRectAspect.
		Vector2 topLeft;
		topLeft = Root.ConvertSizeAspect (new Vector2 (RECT3Fan.x, RECT3Fan.y)) + posPanel;
		rect3Fan = Root.ConvertRectAspect (new Rect (topLeft.x, topLeft.y, RECT3Fan.width, RECT3Fan.height));
		topLeft = Root.ConvertSizeAspect (new Vector2 (RECT8Fan.x, RECT8Fan.y)) + posPanel;
		rect8Fan = Root.ConvertRectAspect (new Rect (topLeft.x, topLeft.y, RECT8Fan.width, RECT8Fan.height));
		
		topLeft = Root.ConvertSizeAspect (new Vector2 (RECTUseFlower.x, RECTUseFlower.y)) + posPanel;
		rectUseFlower = Root.ConvertRectAspect (new Rect (topLeft.x, topLeft.y, RECTUseFlower.width, RECTUseFlower.height));
		topLeft = Root.ConvertSizeAspect (new Vector2 (RECTScoringMode.x, RECTScoringMode.y)) + posPanel;
		rectScoringMode = Root.ConvertRectAspect (new Rect (topLeft.x, topLeft.y, RECTScoringMode.width, RECTScoringMode.height));
		topLeft = Root.ConvertSizeAspect (new Vector2 (RECTBattleMode.x, RECTBattleMode.y)) + posPanel;
		rectBattleMode = Root.ConvertRectAspect (new Rect (topLeft.x, topLeft.y, RECTBattleMode.width, RECTBattleMode.height));
	}
	
	void Pressed (Vector2 position)
	{
	}
	
	void Released (Vector2 position)
	{
		if (enabled) {
			
			if (rectBackButton.Contains (position)) {
				// Exit back
				Root.ClickSound ();
				// Disabling first stops Unity from calling Update and OnGUI on this component, so
				// no further input reaches it after the delegate runs.
				enabled = false; 
				exitOptionDelegate.Invoke(); 
			} else if (rectLaunch.Contains(position)) {
				Root.ClickSound ();
				enabled = false;
				launchDelegate.Invoke();
			} else if (rectUseFlower.Contains(position)) {
				Root.ClickSound ();
				// Flips 0 to 1 or 1 to 0 and saves the result at once.
				useFlower = 1-useFlower;
				Root.WriteInt("useFlower", useFlower);
			} else if (rect3Fan.Contains(position)) {
				Root.ClickSound ();
				minimumWinScore = 3;
				Root.WriteInt("minimumWinScore", minimumWinScore);
			} else if (rect8Fan.Contains(position)) {
				Root.ClickSound ();
				minimumWinScore = 8;
				Root.WriteInt("minimumWinScore", minimumWinScore);
			} else if (rectBattleMode.Contains(position)) {
				Root.ClickSound ();
				gameMode = 1;
				Root.WriteInt("gameMode", gameMode);
			}else if (rectScoringMode.Contains(position)) {
				Root.ClickSound ();
				gameMode = 0;
				Root.WriteInt("gameMode", gameMode);
			} 
		}
	}
	
	void Moved (Vector2 position)
	{
	}
}
