/*
 * Shows one player's statistics page: score, self-draws, losses, matches, wins and, outside the
 * ranking-board look, how many fan types were scored and the top-scoring hand with its elements
 * and tiles. SetInfo picks which record to show from a type code and stores the exit callback;
 * with type 0 the page also offers tabs switching between the scoring, battle and online records.
 * OnGUI draws and stores button rectangles that Released hit-tests on pointer release. The current
 * account's own page adds a button that opens a FanTableView and disables this component until it
 * returns.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PlayerInfoView : MonoBehaviour {
	
	private Vector2 originTouchPos;
	
	/// <summary>
	/// Title images indexed by rankPage: 0 scoring, 1 battle, 2 current, 3 online.
	/// </summary>
	private static string[] titles = new string[]{"rank_title1", "rank_title2", "rank_title3", "rank_title4"};
	private static Vector2 posName = new Vector2(725, 20);
	private static Vector2 posExit = new Vector2(875f, 9f);
	private static Vector2 posScore = new Vector2(196, 149);
	private static Vector2 posSelfDraw = new Vector2(556, 149);
	private static Vector2 posLosses = new Vector2(816, 149);
	private static Vector2 posMatches = new Vector2(196, 240);
	private static Vector2 posWins = new Vector2(556, 240);
	private static Vector2 posTopScore = new Vector2(417, 320);
	private static Vector2 posNumWinScoreTypes = new Vector2(900, 240);
	private static Rect rectScoring = new Rect(19, 15, 235, 95);
	private static Rect rectBattle = new Rect(260, 15, 235, 95);
	private static Rect rectOnline = new Rect(500, 15, 235, 95);
	
	public delegate void ProcessExitDelegate();

	// SetInfo's types: the scoring record, the battle record, the current record, the online record.
	public enum Mode { RECORD = 1, RECORD_BATTLE = 2, FULL = 3, SHORT = 4 }
	
	/// <summary>
	/// Invoked by the exit button and by Escape, so SetInfo must set it before either is used.
	/// </summary>
	private ProcessExitDelegate exitDelegate;
	
	/// <summary>
	/// Read from saved settings in Start; theme 0 selects background bg_w1, theme 1 bg_w2, and so
	/// on.
	/// </summary>
	private int theme;
	
	private PlayerEntity player;
	private Record record;
	/// <summary>
	/// The type passed to SetInfo; 0 enables the tabs and 4 shows the player's name.
	/// </summary>
	private int rankType;
	/// <summary>
	/// Index of the page on screen, used to pick the title image and the ranking-board look.
	/// </summary>
	private int rankPage;
	
	private Rect rectExit, rectFanTable;
	
	private FanTableView fanTable;
	
	// Use this for initialization
	void Start () 
	{
		theme = Root.ReadInt("theme");
	}
	
	// Update is called once per frame
	void Update () 
	{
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
			exitDelegate();
		}
	}
	
	public void SetInfo(PlayerEntity player, int type, ProcessExitDelegate _delegate)
	{
		this.player = player;
		this.rankType = type;
		this.exitDelegate = _delegate;
		
		// Types 0 and 1 both open the scoring record; a value outside 0 to 4 leaves record and
		// rankPage unchanged.
		if(type == 0 || type == 1)
		{
			rankPage = 0;
			this.record = player.scoringRecord;
		}else if(type == 2)
		{
			rankPage = 1;
			this.record = player.battleRecord;
		}else if(type == 3)
		{
			rankPage = 2;
			this.record = player.currentRecord;
		}else if(type == 4)
		{
			rankPage = 3;
			this.record = player.onlineRecord;
		}
	}
	
	void OnGUI()
	{
		Texture2D texBg = Root.LoadImage("bg_w" + (theme + 1));
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), texBg);
		
		// The online page of another player is a ranking board: it uses a different main image and
		// skips the fan-type count and the top-score hand.
		bool isRankingBoard = rankPage==3 && !player.userid.Equals(Account.currentPlayer.userid);
		var imageNamePrefix = isRankingBoard ? "rank2" : "rank";
		Texture2D texMain = Root.LoadImage(imageNamePrefix);
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), texMain);
		
		if(rankType == 0){
			//draw 2 title
			for(var i=0; i<2; i++){
				if(i != rankPage){
					Texture2D title = Root.LoadImage(titles[i]);
					Root.DrawImage(new Vector2(0,0), title);
				}
			}
			//draw 4 title
			if(rankPage != 3){
				Texture2D title = Root.LoadImage(titles[3]);
				Root.DrawImage(new Vector2(0,0), title);
			}
			//draw itself, overlapped by 2&4
			Texture2D titleItself = Root.LoadImage(titles[rankPage]);
			Root.DrawImage(new Vector2(0,0), titleItself);
		}else{
			Texture2D texTitle = Root.LoadImage(titles[rankPage]);
			Root.DrawImage(new Vector2(0,0), texTitle);
		}
		
		// The name is drawn only for type 4 and only when the current account has a username; type
		// 3 never shows it.
		if(rankType == 3 || string.IsNullOrEmpty(Account.currentPlayer.username))
		{
		}else if(rankType == 4)
		{
			DrawText(player.username, new Vector2(20, 25), Root.language == Root.LANGUAGE_ZH_CHT ? 32 : 20);
		}
		
		DrawText("" + record.score, posScore);
		DrawText("" + record.selfDraws, posSelfDraw);
		DrawText("" + record.losses, posLosses);
		DrawText("" + record.matches, posMatches);
		DrawText("" + record.wins, posWins);
		if(!isRankingBoard)
		{
			// Counts fan types scored at least once, e.g. counters {0, 2, 1, 0} give "2/4".
			var numOfTypes = 0;
			for(var i=0; i<record.fanCounter.Length; i++)
			{
				if(record.fanCounter[i] > 0)
				{
					numOfTypes++;
				}
			}
			DrawText("" + numOfTypes + "/" + record.fanCounter.Length, posNumWinScoreTypes);
			DrawText("" + record.topScore, posTopScore);
			//top score
			if(record.topScoreWinHand != null)
			{
				List<ScoreElement> scores = record.topScoreWinHand.scoreElements;
				var count = scores.Count;
				float startY = posTopScore.y + 80;
				// Up to eight score elements: the first four in a left column and the next four in
				// a right one, 56 px apart; any further ones are not shown.
				for(var i=0; i<count && i<4; i++)
				{
					DrawText(ScoreView.HKMJScores[scores[i].id], ScoreView.HKMJScores_en[scores[i].id], new Vector2(40, startY));
					DrawText(scores[i].point + "番", scores[i].point + "Fan", new Vector2(300, startY));
					startY += 56;
				}
				startY = posTopScore.y + 80;
				for(var i=4; i<count && i<8; i++)
				{
					DrawText(ScoreView.HKMJScores[scores[i].id], ScoreView.HKMJScores_en[scores[i].id], new Vector2(540, startY));
					DrawText(scores[i].point + "番", scores[i].point + "Fan", new Vector2(800, startY));
					startY += 56;
				}
				//draw cards
				float startX = 20;
				foreach(List<Card> trick in record.topScoreWinHand.tricks)
				{
					for(var i=0; i<3; i++)
					{
						CardView.DrawAsSouthLaid(trick[i], new Vector2(startX, 640));
						//any 'kongs' will stack up one card.
						if(i==1 && trick.Count==4)
						{
							CardView.DrawAsSouthLaid(trick[i], new Vector2(startX, 640-19));
						}
						startX += CardView.GetSouthViewSize().x - 2;
					}
				}
				// A 4 px gap separates laid tricks from the remaining hand cards.
				startX += 4;
				foreach(Card card in record.topScoreWinHand.cards)
				{
					CardView.DrawAsSouthLaid(card, new Vector2(startX, 644));
					startX += CardView.GetSouthViewSize().x - 2;
				}
			}
		}
		
		//exit
		Texture2D texExit = Root.LoadImage("settingsCont_back");
		rectExit = Root.DrawImage(posExit, 
			texExit);
		
		// Only the current account's own page offers the fan table button.
		if(player == Account.currentPlayer)
		{
			// fan table
			Texture2D texFanTable = Root.LoadImage("rank_bt2");
			Rect updatedSize = new Rect(870, 670, texFanTable.width*0.75f, texFanTable.height*0.75f);
			rectFanTable = Root.DrawImage(updatedSize, texFanTable);
		}
	}
	
	private void Pressed (Vector2 position)
	{
	}
	
	private void Released (Vector2 position)
	{
		// Exit is checked first; the tab rectangles are reference-space values passed through
		// Root.ConvertRectAspect on each test, and they respond only for type 0.
		if(rectExit.Contains(position))
		{
			Root.ClickSound();
			exitDelegate();
			return;
		}
		if(rankType == 0)
		{
			if(Root.ConvertRectAspect(rectScoring).Contains(position))
			{
				Root.ClickSound();
				rankPage = 0;
				this.record = player.scoringRecord;
				return;
			}else if(Root.ConvertRectAspect(rectBattle).Contains(position))
			{
				Root.ClickSound();
				rankPage = 1;
				this.record = player.battleRecord;
				return;
			}else if(Root.ConvertRectAspect(rectOnline).Contains(position))
			{
				Root.ClickSound();
				rankPage = 3;
				this.record = player.onlineRecord;
				return;
			}
		}
		if(rectFanTable.Contains(position))
		{
			Root.ClickSound();
			// Adds a new component each time it opens, removed when it calls back; this page is
			// disabled until then.
			fanTable = gameObject.AddComponent<FanTableView>();
			fanTable.SetInfo(player, record, ExitFromFanTable);
			fanTable.enabled = true;
			this.enabled = false;
		}
	}
	
	private void ExitFromFanTable()
	{
		this.enabled = true;
		Destroy(fanTable);
		fanTable = null;
	}
	
	private void Moved (Vector2 position)
	{
	}
	
	private void DrawText(string text_zh, string text_en, Vector2 position)
	{
		DrawText(Root.language == Root.LANGUAGE_ZH_CHT ? text_zh : text_en, position);
	}
	
	private void DrawText(string text, Vector2 position)
	{
		// Default font size is 32 for Chinese and 28 otherwise.
		DrawText(text, position, Root.language == Root.LANGUAGE_ZH_CHT ? 32 : 28);
	}
	
	private void DrawText(string text, Vector2 position, int fontSize)
	{
		// Every label gets a fixed 200 by 45 box anchored at its top-left corner.
		Rect drawRect = new Rect(position.x, position.y, 200, 45);
		Root.DrawLabel(drawRect, text, Color.white, fontSize, TextAnchor.UpperLeft);
	}
}
