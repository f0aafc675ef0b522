/*
 * Shows the players knocked out on a centred panel and waits for the user to continue or go back
 * to the menu. ShowDefeated must be called first, since OnGUI walks the opponent list and input
 * handling invokes the stored delegate. OnGUI records the button rectangles it draws, and Released
 * hit-tests the pointer against them, passing 1 for continue and 0 for menu; Escape also passes 0.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class OpponentDefeatedView : MonoBehaviour {
	
	/// <summary>
	/// Index 0 is the heading and index 1 the prompt; the _en array holds the same entries in
	/// English, chosen by Root.language.
	/// </summary>
	private static string[] arrayDefeatedMsg = new string[]{"以下選手已經出局了:", "請繼續下一回合挑戰！"};
	private static string[] arrayDefeatedMsg_en = new string[]
	{"These players have been defeated:", "Please continue to challenge!"};
	
	public delegate void ProcessNextDelegate(int code);
	
	private ProcessNextDelegate processNextDelegate;
	private Vector2 originTouchPos;
	private Rect rectContinue, rectMenu;
	
	private List<AIPlayer> opponents;
	
	public void ShowDefeated(List<AIPlayer> opponents, ProcessNextDelegate _delegate)
	{
		this.opponents = opponents;
		this.processNextDelegate = _delegate;
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Input.mousePosition has its origin at the bottom left, so y is flipped to the top-left
		// GUI space before Root.AdjustedScreenPos maps it.
		originTouchPos = new Vector2(Input.mousePosition.x,Screen.height-Input.mousePosition.y);
		Vector2 position = Root.AdjustedScreenPos(originTouchPos);
		
		if (Input.GetMouseButtonDown (0)) {
			Pressed(position);
		}
		else if (Input.GetMouseButtonUp (0)) {
			Released(position);
		}
		else if (Input.GetMouseButton (0)) {
			Moved(position);
		}
		
		if(Input.GetKeyUp(KeyCode.Escape))
		{
			print("KeyCode=Escape");
			processNextDelegate(0);
		}
	}
	
	void OnGUI(){
		
		Texture2D bgTexture = Root.LoadImage("bg");
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), bgTexture);
		
		Texture2D bgSetting = Root.LoadImage("bg_setting");
		
		float x = (Root.REF_SCREEN_WIDTH - bgSetting.width)/2;
		float y = (Root.REF_SCREEN_HEIGHT - bgSetting.height)/2;
		Root.DrawImageRetainAspectRatio(new Vector2(x, y), bgSetting);
		
		//1. title
		float currentY = 229;
		// Heading, names and prompt are stacked in 60 px rows from y 229.
		Rect rect = new Rect(0, currentY, Root.REF_SCREEN_WIDTH,60);
		Root.DrawLabel(rect, Root.language == Root.LANGUAGE_ZH_CHT ? arrayDefeatedMsg[0] : arrayDefeatedMsg_en[0], Color.yellow, 28, TextAnchor.UpperCenter);
		
		//2. user names
		currentY += 60;
		string usernames = string.Empty;
		foreach(AIPlayer aiPlayer in opponents)
		{
			// Each name is followed by a space, so the joined line ends with one.
			usernames += (Root.language == Root.LANGUAGE_ZH_CHT ? aiPlayer.username : aiPlayer.username_en) + " ";
		}
		rect = new Rect(0, currentY, Root.REF_SCREEN_WIDTH,60);
		Root.DrawLabel(rect, usernames, Color.white, Root.language == Root.LANGUAGE_ZH_CHT ? 34 : 30, TextAnchor.UpperCenter);
		
		//3. to continue
		currentY += 60;
		rect = new Rect(0, currentY, Root.REF_SCREEN_WIDTH,60);
		Root.DrawLabel(rect, Root.language == Root.LANGUAGE_ZH_CHT ? arrayDefeatedMsg[1] : arrayDefeatedMsg_en[1], 
			Color.yellow, Root.language == Root.LANGUAGE_ZH_CHT ? 34 : 30, TextAnchor.UpperCenter);
		
		// continue
		Texture2D texCont = Root.LoadImage("fail_next");
		Vector2 updatedSize = Root.ConvertSizeAspect(texCont);
		// Continue sits 30 px in from the panel's lower-left corner and menu from its lower-right;
		// the returned rectangles are kept for Released.
		rectContinue = Root.DrawImage(new Vector2(x + 30, y+bgSetting.height-updatedSize.y-30), 
			texCont);
		
		// menu
		Texture2D texMenu = Root.LoadImage("cont_menu");
		updatedSize = Root.ConvertSizeAspect(texMenu);
		rectMenu = Root.DrawImage(
			new Vector2(x+bgSetting.width-updatedSize.x-30, y+bgSetting.height-updatedSize.y-30), 
			texMenu);
	}
	
	private void Pressed (Vector2 position)
	{
	}
	
	private void Released (Vector2 position)
	{
		// Only a release counts as a click; both rectangles are zero-sized until OnGUI has drawn
		// once.
		if(rectContinue.Contains(position))
		{
			Root.ClickSound();
			processNextDelegate(1);
		}else if(rectMenu.Contains(position))
		{
			Root.ClickSound();
			processNextDelegate(0);
		}
	}
	
	private void Moved (Vector2 position)
	{
	}
}
