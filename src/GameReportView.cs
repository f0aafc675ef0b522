/*
 * Shows the end-of-hand report for four seats: each seat's photo, name, hand score and running
 * total from gameScores, plus the current wind and match counters. ShowReport or ShowReport_online
 * must be called first to supply the data and the callback. Update sends mouse releases and Escape
 * to Released, and OnGUI draws the panels and recomputes the button rects. Exit code 1 continues
 * to the next hand and 0 leaves. With an online gameMode, a 30-second countdown sends 1 by itself.
 * Leaving online with fewer than three matches asks for confirmation and deducts 3 points.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameReportView : MonoBehaviour
{
	/// <summary>
	/// Seconds before the online report advances by itself, counted from when ShowReport_online set
	/// forceNextTimer.
	/// </summary>
	const int FORCENEXT_TIMEOUT = 30;
	
	public delegate void ProcessNextDelegate (int exitCode);
	
	int theme;

	Rect rectNext;
	Rect rectExit;
	Vector2 originTouchPos;
	ProcessNextDelegate processNextDelegate;
	List<PlayerEntity> players;
	int[] gameScores;
	/// <summary>
	/// Set once a result has been reported; OnGUI checks it so the countdown fires the callback
	/// only once.
	/// </summary>
	bool isQuited = false;
	DateTime forceNextTimer;
	GameMode gameMode;
	int deltaPoint;
	int wind;
	int matches;
	bool isOnlineMode;
	private DialogView dialog;
	
	public void ShowReport (int wind, int matches, List<PlayerEntity> players, int[] gameScores, ProcessNextDelegate _delegate)
	{
		isOnlineMode=false;
		this.wind = wind;
		this.matches = matches;
		this.players = players;
		this.gameScores = gameScores;
		processNextDelegate = _delegate;
		enabled = true;
		forceNextTimer = DateTime.Now;
	}

	public void ShowReport_online (int wind, int matches, GameMode gameMode, int deltaPoint, List<PlayerEntity> players, int[] gameScores, ProcessNextDelegate _delegate)
	{
		isOnlineMode=true;
		this.wind = wind;
		this.matches = matches;
		this.gameMode = gameMode;
		this.deltaPoint = deltaPoint;
		this.players = players;
		this.gameScores = gameScores;
		processNextDelegate = _delegate;
		enabled = true;
		forceNextTimer = DateTime.Now;
	}
	
	// Use this for initialization
	void Start ()
	{
		print ("GameReportView start!");
		theme = Root.ReadInt ("theme");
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
			// Escape acts as a tap on the menu button by passing the button's top-left corner,
			// which Rect.Contains counts as inside.
			Released (rectExit.position);
		}
	}
	
	void OnGUI ()
	{
		Texture2D bg = Root.LoadImage ("bg_w" + (theme + 1));
		GUI.DrawTexture (new Rect (0, 0, Screen.width, Screen.height), bg);
		
		Texture2D tBottom = Root.LoadImage ("bottom");
		Root.DrawImage (new Vector2 (1, 1), tBottom);
		Texture2D tBottomText = Root.LoadImage ("bottom_text");
		float width = tBottomText.width / 4;
		float height = tBottomText.height;
		
		// bottom_text is a strip of four equal frames, and the UV rect picks frame wind, 0.25
		// wide. Example: wind 2 selects u from 0.5 to 0.75.
		Rect rectUV = new Rect (wind * 1  / 4f, 0, 0.25f, 1);
		Rect rectScreen = new Rect (13, 13, width, height);
		Root.DrawImage (rectScreen, tBottomText, rectUV,true);
		
		rectUV = new Rect (1*matches/ 4f, 0, 0.25f, 1);
		rectScreen = new Rect (tBottom.width + 1, 13, width, height);
		Root.DrawImage (rectScreen, tBottomText, rectUV,true);
		
		Texture2D tBackground = Root.LoadImage ("bg_3_p");
		float left = (Root.REF_SCREEN_WIDTH - tBackground.width) / 2;
		float top = (Root.REF_SCREEN_HEIGHT - tBackground.height) / 2;
		
		// Seat origins in the order bottom, left, top, right. Each panel is placed against its
		// screen edge and centered on the other axis, and seat 0 is at the bottom.
		Vector2[] origArr = new Vector2[] {	
			new Vector2 (left, Root.REF_SCREEN_HEIGHT - tBackground.height),
			new Vector2 (0, top), 
			new Vector2 (left, 0), 
			new Vector2 (Root.REF_SCREEN_WIDTH - tBackground.width, top)};
		
		for (int i = 0; i < 4; i++) {
			Root.DrawImageRetainAspectRatio (origArr [i], tBackground);
			if (players [i].photo != null) {

				Root.DrawImage (new Rect (origArr [i].x + 12, origArr [i].y + 13, 180, 180), players [i].photo);
			} else if (players [i].imageFile != null && i != 0) {
				Texture2D r = Root.LoadImage (players [i].imageFile);
				if (r != null) {
					Root.DrawImage (new Rect (origArr [i].x + 12, origArr [i].y + 13, 180, 180), r);
					players [i].photo = r;
					PlayerEntity.photoCenter [players [i].imageFile] = r;
				}
			}
			
			float xValue;
			float yValue;
			Rect rect;
			
			// Name
			xValue = origArr [i].x + 213;
			yValue = origArr [i].y + 20;
			rect = new Rect (xValue, yValue, 200, 48);
			string name = players [i].username;
			// For English, the name comes from username_en, and only for AI opponents.
			if (i != 0 && Root.language == LANGUAGE_LIST.LANG_ENGLISH && players [i].GetType () == typeof(AIPlayer)) {
				name = ((AIPlayer)players [i]).username_en;
			}
			Root.DrawLabel (rect, name, new Color (1f, 1f, 0x05 / 255f), (Root.language == Root.LANGUAGE_ZH_CHT) ? 30 : 26, TextAnchor.UpperLeft);
			
			// Score
			xValue = origArr [i].x + 300;
			yValue = origArr [i].y + 78;
			rect = new Rect (xValue, yValue, 200, 48);
			Root.DrawLabel (rect, "" + players [i].currentRecord.score, Color.white, (Root.language == Root.LANGUAGE_ZH_CHT) ? 30 : 26, TextAnchor.UpperLeft);
			
			// Total
			xValue = origArr [i].x + 300;
			yValue = origArr [i].y + 131;
			rect = new Rect (xValue, yValue, 200, 48);
			Root.DrawLabel (rect, "" + gameScores [i], Color.white, (Root.language == Root.LANGUAGE_ZH_CHT) ? 30 : 26, TextAnchor.UpperLeft);
			
		}
		
		if( gameMode==GameMode.GAME_MODE_ONLINE){
			Root.DrawLabel(new Rect(20, origArr[0].y, 200,48), (Root.language == Root.LANGUAGE_ZH_CHT ? "本局獲得威幣：" : "ZalritraCoins earned:")+deltaPoint, 
				new Color (1f, 1f, 0x05 / 255f), (Root.language == Root.LANGUAGE_ZH_CHT) ? 30 : 26, TextAnchor.UpperLeft);
			Root.DrawLabel(new Rect(20, origArr[0].y+48, 200,48), (Root.language == Root.LANGUAGE_ZH_CHT ? "累積威幣：" : "Total:")+((Player)players[0]).point, 
				new Color (1f, 1f, 0x05 / 255f), (Root.language == Root.LANGUAGE_ZH_CHT) ? 30 : 26, TextAnchor.UpperLeft);
		}
		
		Texture2D tNext = Root.LoadImage ("i_next");
		left = Root.REF_SCREEN_WIDTH - tNext.width-6;
		top = Root.REF_SCREEN_HEIGHT - tNext.height-6;
		rectNext = Root.DrawImage (new Vector2 (left, top), tNext);
		if( gameMode==GameMode.GAME_MODE_ONLINE)
		{
			// Example: 12 seconds after ShowReport_online, 30 - 12 = 18 is shown. From 30 seconds
			// on, the display stays at 0 and the callback fires with 1 once.
			int seconds = FORCENEXT_TIMEOUT - (int)DateTime.Now.Subtract( forceNextTimer).TotalSeconds;
			if( seconds<=0)
			{
				seconds = 0;
				if( !isQuited)
				{
					isQuited = true;
					processNextDelegate(1);
				}
			}
			Texture2D texTimeout = Root.LoadImage("timeout");
			Root.DrawImage( new Vector2(left+10, top-texTimeout.height-5), texTimeout);
			Root.DrawLabelX(new Rect(left+10, top-texTimeout.height-5, texTimeout.width, texTimeout.height), ""+seconds,
				new Color(1,1,1), 30, TextAnchor.MiddleCenter);
		}
		
		Texture2D tMenu = Root.LoadImage ("i_menu");
		Vector2 vMenu = Root.ConvertSizeAspect (tMenu);
		float xMenu = Root.REF_SCREEN_WIDTH - vMenu.x;
		rectExit = Root.DrawImage (new Vector2 (xMenu, 0), tMenu);
		
		if (dialog != null) {
			dialog.Draw();
		}
	}
	
	void Pressed (Vector2 position)
	{
	}
	
	void Released (Vector2 position)
	{
		// An open dialog takes every tap until DialogCallback clears it.
		if (dialog != null) {
			dialog.Released (position);
			return;	
		}
		
		if (rectNext.Contains (position)) {
			Root.ClickSound ();
			isQuited=true;
			processNextDelegate.Invoke(1);
		} else if (rectExit.Contains (position)) {
			Root.ClickSound ();
			// Online with matches below 3, leaving asks for confirmation first; otherwise the
			// callback runs at once with 0.
			if( isOnlineMode && matches+1<4)
			{
				dialog = new DialogView ((Root.language == Root.LANGUAGE_ZH_CHT ? "中途離開懲罰3威幣，並且影響其他玩家，確定離開？" : "Quit now will be punished with 3 ZalritraCoins, do you really want to quit?"), DialogCallback, true, true);
			}else
			{
				isQuited = true;
				processNextDelegate.Invoke(0);
			}
			
		} 
	}
	
	void Moved (Vector2 position)
	{
	}
	
	void DialogCallback(DialogView dialog, int button)
	{
		if( button==(int)DialogView.DIALOG_RESULT.BUTTON_YES)
		{
			// On confirm, the -3 is sent through a newly added UpdatePointService component and
			// subtracted from the local point total straight away, without waiting for
			// UpdatePointResult.
			UpdatePointService updatePointService = gameObject.AddComponent<UpdatePointService>();
			updatePointService.StartUpdatePoint( players[0].userid, -3,UpdatePointResult);
			((Player)players[0]).point = ((Player)players[0]).point -3;
			isQuited = true;
			processNextDelegate(0);
		}
		// Clearing the dialog after any button returns taps to the report buttons.
		this.dialog = null;
	}
	
	void UpdatePointResult( int resultCode, int point)
	{
	}
	
}
