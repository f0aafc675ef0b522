/*
 * Renders a four-seat mahjong table and turns the local player's mouse or touch input into game
 * commands. A controller first calls StartPlay to bind the players, deck and callbacks, then
 * drives the table through MJPick, MJPlay, CallAction, PromptPlay and ShowScore. Those calls
 * update shared state (discarded, whosTurn, myTurn, myActions, justCalling, gameover), and OnGUI
 * reads that state every frame to draw seats, claim buttons, countdowns and overlays. Choices
 * leave through tableCommandDelegate as MJCommand values, and leaving or finishing the round
 * leaves through exitTableDelegate with 0 or 1. In online mode, OnGUI also fires the turn timeouts
 * itself.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GoogleMobileAds.Api;
using System;

using com.nordetia.hkmahjong.online;


public class TableView: UnityEngine.MonoBehaviour {
	private const int SCORE_TICK = 80;
	/// <summary>
	/// Seconds the local player has to claim or discard in online mode, counted from turnTimer;
	/// OnGUI passes or discards automatically once it runs out.
	/// </summary>
	private const int TURN_TIMEOUT = 8;
	/// <summary>
	/// scoreNotifyTick is only tested for being above zero, so this value just switches the
	/// not-enough-fans notice on until DelayDismissFanWarning resets it to 0.
	/// </summary>
	private const int NOTIFY_SCORE_NOT_ENOUGH = 300;

	private UnityEngine.Vector2 originTouchPos;
	/// <summary>
	/// OnGUI loads the background "bg_w" + (theme + 1), so theme 0 selects bg_w1.
	/// </summary>
	public int theme;
	
	/// <summary>
	/// Index 0 is the local Player (south), 1 west, 2 north, 3 east; seat views, discard positions,
	/// whosTurn and the chow filter all depend on this order.
	/// </summary>
	private List<PlayerEntity> players;
	private Player pMe;
	private MJHand pHand;
	/// <summary>
	/// Used as a frame index 0..3 into the four-frame bottom_text strip when the wind label is
	/// drawn.
	/// </summary>
	private int wind;
	private int matches;
	private int door;
	private List<Card> deck;
	/// <summary>
	/// The gameFlow argument is 0 when the player leaves the table and 1 after the score screen is
	/// dismissed.
	/// </summary>
	public delegate void TableDelegate(int gameFlow);
	private TableDelegate exitTableDelegate;

	public delegate void GameCommandDelegate(PlayerEntity player, MJCommand command);
	private GameCommandDelegate tableCommandDelegate;

	private SouthSiteView southView;
	private WestSiteView westView;
	private NorthSiteView northView;
	private EastSiteView eastView;
	private ScoreView scoreView;
	private ChowView chowView;
	private KongView kongView;
	private TransferedCard discarded;

	/// <summary>
	/// Where the last discard and the turn arrow are drawn for each seat index; the south entry is
	/// moved up by SouthSiteView.adSize.y whenever it is used.
	/// </summary>
	private static UnityEngine.Vector2[] DISCARDED_POS = new UnityEngine.Vector2[] {
		new UnityEngine.Vector2(475, 568),
		new UnityEngine.Vector2(60, 290),
		new UnityEngine.Vector2(475, 60),
		new UnityEngine.Vector2(865, 290)
	};
	private static UnityEngine.Vector2 ACTION_POS = new UnityEngine.Vector2(112, 410);

	/// <summary>
	/// Set by PromptPlay and cleared by discard; it gates tile pressing, dragging, tap-to-discard
	/// and the automatic discard.
	/// </summary>
	private bool myTurn;
	/// <summary>
	/// Hit rectangles for win/self-draw, kong, pong, chow and cancel, in that order; OnGUI
	/// refreshes them while claim options exist and Released tests them.
	/// </summary>
	private UnityEngine.Rect[] rectActions = new UnityEngine.Rect[5];
	/// <summary>
	/// Claim options for the current discard or turn; null or empty hides the action bar, and it is
	/// set to null as soon as one option is sent.
	/// </summary>
	public List<MJCommand> myActions;

	/// <summary>
	/// Start also treats a premium account as ad-free, and the banner is created only when both
	/// checks fail.
	/// </summary>
	private bool isAdFree = (Root.ReadInt("AdFree") == 1);

	private int delayScoreTick;
	private int scoreNotifyTick;
	
	private List<ScoreElement> scores;

	/// <summary>
	/// True after the local player claims a tile, so the next PromptPlay skips the self-draw check;
	/// MJPick and the end of PromptPlay clear it.
	/// </summary>
	public bool justCalling;

	/// <summary>
	/// Set by each OnGUI pass to the menu icon's rectangle; pressing Escape replays a release at
	/// its position.
	/// </summary>
	private UnityEngine.Rect rectLeave;
	
	static long counter = 0;

	private PlayerInfoView infoView;
	private AIInfoView aiInfoView;

	private BannerView bannerView;
	/// <summary>
	/// Seat index 0..3 of the player who acts next; in online mode it chooses which seat gets the
	/// turn arrow.
	/// </summary>
	private int whosTurn;
	/// <summary>
	/// Reset when claim options are offered in MJPlay and when PromptPlay starts the local turn;
	/// both countdowns measure from it.
	/// </summary>
	private DateTime turnTimer;
	/// <summary>
	/// Hides the countdowns once the round is won and decides whether leaving needs a penalty
	/// confirmation.
	/// </summary>
	private bool gameover = false;
	
	private GameMode gameMode;
	
	private DialogView dialog;

	/// <summary>
	/// dealer is a 1-based seat number, so dealer 3 gives whosTurn 2 (north). This must run before
	/// the first Update or OnGUI, because both dereference the four site views. players[0] must be
	/// a Player, because it is cast. Setting enabled raises OnEnable, which shows the banner if one
	/// exists.
	/// </summary>
	public void StartPlay(GameMode _gameMode, List<PlayerEntity> players, int wind, int matches, int dealer, int door, List<Card> deck, TableDelegate _delegate, GameCommandDelegate _tableDelegate) {
		UnityEngine.Debug.Log("TabeView:StartPlay,_gameMode=" + _gameMode);
		gameMode = _gameMode;
		this.players = players;
		pMe = (Player)players[0];
		pHand = pMe.currentHand;
		this.wind = wind;
		this.matches = matches;
		this.door = door;
		this.deck = deck;
		exitTableDelegate = _delegate;
		
		tableCommandDelegate = _tableDelegate;
	
		enabled = true;
		
		whosTurn = dealer - 1;

		southView = new SouthSiteView(this, (Player)players[0], 1 == dealer);
		westView = new WestSiteView(this, players[1], 2 == dealer);
		northView = new NorthSiteView(this, players[2], 3 == dealer);
		eastView = new EastSiteView(this, players[3], 4 == dealer);
	}
	
	/// <summary>
	/// Binds only the seat data; gameMode, whosTurn and both callbacks keep whatever values they
	/// already had.
	/// </summary>
	public void StartPlay(List<PlayerEntity> players, int wind, int match, int dealer, int door, List<Card> deck) {
		this.players = players;
		pMe = (Player)players[0];
		pHand = pMe.currentHand;
		this.wind = wind;
		this.matches = match;
		this.door = door;
		this.deck = deck;
		
		enabled = true;

		southView = new SouthSiteView(this, (Player)players[0], 1 == dealer);
		westView = new WestSiteView(this, players[1], 2 == dealer);
		northView = new NorthSiteView(this, players[2], 3 == dealer);
		eastView = new EastSiteView(this, players[3], 4 == dealer);
	}
	
	// Use this for initialization
	void Start () {
		print("TableView start!");
		// The theme is read here rather than in StartPlay, so it takes effect from the component's
		// first frame.
		theme = Root.ReadInt("theme");
		if (!isAdFree) {
			isAdFree = Account.currentPlayer.isPremium;
		}
		if (!isAdFree) {
			bannerView = new BannerView("ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX", AdSize.Banner, AdPosition.Bottom);
			// Create an empty ad request.
			AdRequest request = new AdRequest.Builder().Build();
			// Load the banner with the request.
			bannerView.LoadAd(request);
			bannerView.Show();
		}
	}
	
	// Update is called once per frame
	void Update () {
		// touch events
    	originTouchPos = new UnityEngine.Vector2(UnityEngine.Input.mousePosition.x, UnityEngine.Screen.height - UnityEngine.Input.mousePosition.y);
        UnityEngine.Vector2 touchPos = Root.AdjustedScreenPos(originTouchPos);
        
        // Down, up and held are handled as exclusive branches, so the frame in which the button
        // goes down never calls Moved.
        if (UnityEngine.Input.GetMouseButtonDown(0)) {
            Pressed(touchPos);
        }
        else if (UnityEngine.Input.GetMouseButtonUp(0)) {
            Released(touchPos);
        }
        else if (UnityEngine.Input.GetMouseButton(0)) {
            Moved(touchPos);
        }
        
        southView.Update();
		northView.Update();
		eastView.Update();
		westView.Update();
		
		// Escape acts like tapping the menu icon, so it goes through the same leave rules and
		// confirmation dialog as a click.
		if(UnityEngine.Input.GetKeyUp(UnityEngine.KeyCode.Escape)) {
			if (scoreView != null) {
				scoreView.DestroyBannerView();
			}
			Released(rectLeave.position);
		}
	}
	
	/// <summary>
	/// Draws back to front (background, seats, action bar, pickers, last discard, tile count,
	/// score, callings, wind and round, turn arrow, menu, AI info, warning, dialog), so later items
	/// cover earlier ones. Online timeouts also fire from here.
	/// </summary>
	void OnGUI() {
		UnityEngine.Texture2D background = Root.LoadImage("bg_w"+(theme+1));
		UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(0, 0, UnityEngine.Screen.width, UnityEngine.Screen.height), background);
		northView.DrawSite();
		westView.DrawSite();
		eastView.DrawSite();
		southView.DrawSite();

			if (myActions != null && myActions.Count > 0) {
	        	UnityEngine.Texture2D actIcon = Root.LoadImage("action_1");
	        	UnityEngine.Texture2D actIconOff = Root.LoadImage("action_2");
	        	// action_1 is a strip of five equal frames; button i uses the horizontal offset
	        	// i/5, so chow (i = 3) starts at 0.6 and cancel at 0.8.
	        	float actW = actIcon.width/5;
				float actH = actIcon.height;
				
				// Each button slot accepts either list's action at the same index, so slot 0
				// covers both winning on a discard and self-draw.
				MJAction[] toMatch1 = new MJAction[] {MJAction.MJ_WIN, MJAction.MJ_KONG, MJAction.MJ_PONG, MJAction.MJ_CHOW};
				MJAction[] toMatch2 = new MJAction[] {MJAction.MJ_SELFDRAW, MJAction.MJ_KONG, MJAction.MJ_PONG, MJAction.MJ_CHOW};
				float actX = ACTION_POS.x;
				for (int i = 0; i < 4; i++) {
					MJCommand matchAction = myActions.Find(delegate(MJCommand action) {
						return action.actionCode == toMatch1[i] || action.actionCode == toMatch2[i];
					});
					UnityEngine.Rect actFrame = new UnityEngine.Rect(i/5f, 0, 1f/5, 1);
					UnityEngine.Rect actRect = new UnityEngine.Rect(actX, ACTION_POS.y, actW, actH);
					if (matchAction != null) {
						rectActions[i] = Root.DrawImage(actRect, actIcon, actFrame, true);
					}
					else {
						Root.DrawImage(actRect, actIconOff, actFrame, true);
						rectActions[i] = new UnityEngine.Rect(-1, -1, 0, 0);
					}
					// rectActions[i] ends up holding the rectangle returned here; available
					// buttons are drawn at 0.5 alpha and unavailable ones at 0.1.
					rectActions[i] = Root.DrawTransparentImage(actRect, (matchAction != null)? actIcon : actIconOff, actFrame, (matchAction != null)? 0.5f : 0.1f);
					actX += actW;
				}
				
				UnityEngine.Rect cancelFrame = new UnityEngine.Rect(0.8f, 0, 1f/5, 1);
				UnityEngine.Rect cancelRect = new UnityEngine.Rect(actX, ACTION_POS.y, actW, actH);
				// Cancel is always drawn as available, so a pass can be sent whenever the bar is
				// shown.
				rectActions[4] = Root.DrawImage(cancelRect, actIcon, cancelFrame, true);
				
				// Online claim countdown. For example, if turnTimer was 3.4 seconds ago, (int)3.4
				// = 3 and the label shows 5.
				if (gameMode == GameMode.GAME_MODE_ONLINE && !gameover) {
					UnityEngine.Vector2 pos = DISCARDED_POS[0] - new UnityEngine.Vector2(0, SouthSiteView.adSize.y);
        			UnityEngine.Texture2D arrow = Root.LoadImage("arrow_1");
        			UnityEngine.Texture2D time = Root.LoadImage("timeout");
        			Root.DrawImage(new UnityEngine.Vector2(pos.x + arrow.width + 10, pos.y + 4), time);
        			int countdown = TURN_TIMEOUT - (int)(DateTime.Now.Subtract(turnTimer)).TotalSeconds;
        			// The pass is sent once, because clearing myActions stops this block from
        			// running on the next frame.
        			if (countdown <= 0) {
        				countdown = 0;
        				MJCommand skip = new MJCommand(MJAction.MJ_PASS, null);
        				tableCommandDelegate.Invoke(pMe, skip);
        				myActions = null;
        			}
        			Root.DrawLabelX(new UnityEngine.Rect(pos.x + arrow.width + 10, pos.y + 4, time.width, time.height), ""+countdown, new UnityEngine.Color(1,1,1), 30, UnityEngine.TextAnchor.MiddleCenter);
				}
			}
		
		if (chowView != null) {
			chowView.Draw();
		}
		if (kongView != null) {
			kongView.Draw();
		}
		
		if(discarded != null) {
			// The seat index of the discarder chooses the drawing orientation; a player not in the
			// list gives -1 and nothing is drawn.
			int index = players.IndexOf(discarded.player);
			switch(index) {
			case 0:
				UnityEngine.Vector2 pos = DISCARDED_POS[0] - new UnityEngine.Vector2(0, SouthSiteView.adSize.y);
				CardView.DrawAsSouthDiscarded(discarded.card, pos);
				break;
			case 1:
				CardView.DrawAsWestDiscarded(this, discarded.card, DISCARDED_POS[1]);
				break;
			case 2:
				CardView.DrawAsNorthDiscarded(this, discarded.card, DISCARDED_POS[2]);
				break;
			case 3:
				CardView.DrawAsEastDiscarded(this, discarded.card, DISCARDED_POS[3]);
				break;
			}
		}

		UnityEngine.Texture2D btn = Root.LoadImage("s4");
    	UnityEngine.Vector2 iconSize = Root.ConvertSizeAspect(btn);
		float x = Root.REF_SCREEN_WIDTH - iconSize.x - 4;
		float y = Root.REF_SCREEN_HEIGHT - iconSize.y - 4;
		Root.DrawImage(new UnityEngine.Vector2(x, y), btn);
		int rest = deck.Count;
		// Counts of two or more digits start 5 units in instead of 12, keeping the number centred
		// on the icon.
		UnityEngine.Rect rectRest = new UnityEngine.Rect(x + (rest >= 10? 5 : 12), y+12, 80, 32);
        Root.DrawLabel(rectRest, ""+rest, UnityEngine.Color.white, 21, UnityEngine.TextAnchor.UpperLeft);
		
		if (scoreView != null) {
			scoreView.Draw();
		}
		
		northView.DrawCalling();
		westView.DrawCalling();
		eastView.DrawCalling();
		southView.DrawCalling();

		UnityEngine.Texture2D bottom = Root.LoadImage("bottom");
		Root.DrawImage(new UnityEngine.Vector2(1, 1), bottom);
		UnityEngine.Texture2D bottomText = Root.LoadImage("bottom_text");
		float bottomTextW = bottomText.width/4;
		float bottomTextH = bottomText.height;
		// wind 0..3 selects one quarter of bottom_text. The round label uses matches % 4, so
		// matches 5 shows frame 1.
		UnityEngine.Rect bottomFrame = new UnityEngine.Rect(1.0f*wind/4, 0, 1.0f/4, 1);
		UnityEngine.Rect rectWind = new UnityEngine.Rect(13, 13, bottomTextW, bottomTextH);
		Root.DrawImage(rectWind, bottomText, bottomFrame, true);
		
		bottomFrame = new UnityEngine.Rect(1.0f*(matches%4)/4, 0, 1.0f/4, 1);
		rectWind = new UnityEngine.Rect(bottom.width+1, 13, bottomTextW, bottomTextH);
		Root.DrawImage(rectWind, bottomText, bottomFrame, true);
		
		// The turn arrow appears only online and only while no discard is waiting, because the
		// discard marker occupies the same spot.
		if (gameMode == GameMode.GAME_MODE_ONLINE && discarded == null) {
			UnityEngine.Texture2D arrow = Root.LoadImage("arrow_1");
			switch(whosTurn) {
			case 0:
				UnityEngine.Vector2 pos2 = (DISCARDED_POS[0] - new UnityEngine.Vector2(0, SouthSiteView.adSize.y));
				if (myTurn && !gameover) {
					Root.DrawImage(pos2, arrow);
        			UnityEngine.Texture2D time = Root.LoadImage("timeout");
        			Root.DrawImage(new UnityEngine.Vector2(pos2.x + arrow.width + 4, pos2.y), time);
					// Same countdown as the claim timer; when it runs out the selected tile is
					// played if it is still in the hand, else the last tile of the hand.
					int countdown = TURN_TIMEOUT - (int)(DateTime.Now.Subtract(turnTimer)).TotalSeconds;
        			if (countdown <= 0) {
        				countdown = 0;
        				if (myTurn) {
							if (southView.selected != null && pHand.myCards.Contains(southView.selected)) {
    							discard(southView.selected);
								southView.selected = null;
							}
							else {
								// If the selected tile is gone, the last tile in myCards is played
								// instead.
								discard(players[0].currentHand.myCards.Last());
							}
							
        					southView.selected = null;
        				}
        			}
        			Root.DrawLabelX(new UnityEngine.Rect(pos2.x + arrow.width + 4, pos2.y, time.width, time.height), ""+countdown, new UnityEngine.Color(1,1,1), 30, UnityEngine.TextAnchor.MiddleCenter);
				}
				else if (!gameover) {
					string text = Root.language == Root.LANGUAGE_ZH_CHT? "理牌中，請稍候..." : "preparing...";
					Root.DrawLabel(new UnityEngine.Rect(0, pos2.y, Root.REF_SCREEN_WIDTH, 60), text, new UnityEngine.Color(1,1,1), 30, UnityEngine.TextAnchor.MiddleCenter);
				}
				break;
			case 1:
				// The other seats reuse the same arrow image, rotated 90, 180 or 270 degrees to
				// face each side.
				Root.DrawImageRotate90(this, new UnityEngine.Rect(DISCARDED_POS[1].x, DISCARDED_POS[1].y, arrow.width, arrow.height), arrow, new UnityEngine.Rect(0,0,1,1));
				break;
			case 2:
				Root.DrawImageRotate180(this, new UnityEngine.Rect(DISCARDED_POS[2].x, DISCARDED_POS[2].y, arrow.width, arrow.height), arrow, new UnityEngine.Rect(0,0,1,1));
				break;
			case 3:
				Root.DrawImageRotate270(this, new UnityEngine.Rect(DISCARDED_POS[3].x, DISCARDED_POS[3].y, arrow.width, arrow.height), arrow, new UnityEngine.Rect(0,0,1,1));
				break;
			}
		}
     	
     	UnityEngine.Texture2D exitIcon = Root.LoadImage("i_menu");
		iconSize = Root.ConvertSizeAspect(exitIcon);
		x = Root.REF_SCREEN_WIDTH - iconSize.x;
		// Refreshed every frame, because Released and the Escape handling both hit-test against
		// it.
		rectLeave = Root.DrawImage(new UnityEngine.Vector2(x, 0), exitIcon);
     	
     	
		if (aiInfoView != null) {
			aiInfoView.Draw();
		}
		
		// Stays visible for as long as the tick is positive, which DelayDismissFanWarning limits
		// to about three seconds.
		if (scoreNotifyTick > 0) {
			string notifyText = Root.language == Root.LANGUAGE_ZH_CHT? "番數不足,無法胡牌" : "Not enough fans!";
			int fontSize = 20;
			Root.DrawLabel(new UnityEngine.Rect(340, 596 - SouthSiteView.adSize.y, 350, 40), notifyText, UnityEngine.Color.gray, fontSize, UnityEngine.TextAnchor.UpperLeft);
		}
		
		counter++;
		
		// Drawn last so the dialog covers everything else; Released also gives it every click
		// first.
		if (dialog != null) {
			dialog.Draw();
		}
	}
	
	/// <summary>
	/// The table is disabled while a PlayerInfoView is open, so the banner hides then and returns
	/// when the table is re-enabled.
	/// </summary>
	void OnEnable() {
        // 当enabled由false转为true时的逻辑
        ShowAd();
    }
 
 
    void OnDisable() {
        // 当enabled由true转为false时的逻辑
        HideAd();
       
    }

    /// <summary>
    /// Destroys the banner with the component so it does not stay on screen after the table is
    /// gone.
    /// </summary>
    void OnDestroy() {
    	if (bannerView != null) {
    		bannerView.Destroy();
    	}
    }
    
    /// <summary>
    /// Called for every discard. It stores the tile for drawing and, for another player's discard,
    /// works out which claims the local player may make.
    /// </summary>
    public void MJPlay(TransferedCard discarded) {
    	UnityEngine.Debug.Log("MJPlay:" + discarded.ToString());
    	this.discarded = discarded;
    	Root.PlaySound("dealcard");
    	
    	// The local Player voices as id 0; any other type is cast to AIPlayer to get its voice id.
    	int aiId = (discarded.player.GetType() == typeof(Player))? 0 : ((AIPlayer)discarded.player).aiId;
		Root.PlayTileVoice(discarded.player.gender, aiId, discarded.card.GetCardType());

		if (discarded.player != players[0]) {
    		myActions = players[0].FindAllActions(discarded.card);
			MJCommand winAction = myActions.Find(delegate(MJCommand matchAction) {
				return matchAction.actionCode == MJAction.MJ_WIN;
			});
			if (winAction != null) {
				// A win is kept only if the rules allow it (the local game offline, the Room
				// online); otherwise it is dropped and the fan warning is shown.
				if (gameMode != GameMode.GAME_MODE_ONLINE) {
					if (!HKMahjong.Instance.game.Winnable(players[0])) {
						myActions.Remove(winAction);
						scoreNotifyTick = NOTIFY_SCORE_NOT_ENOUGH;
						StartCoroutine(DelayDismissFanWarning());
					}
				}
				else if (!Room.instance.Winnable()) {
					myActions.Remove(winAction);
					scoreNotifyTick = NOTIFY_SCORE_NOT_ENOUGH;
					StartCoroutine(DelayDismissFanWarning());
				}
			}
			
			// Chow is kept only when the discarder is the player at index 1.
			if (discarded.player != players[1]) {
				myActions.RemoveAll(delegate(MJCommand matchAction) {
					return matchAction.actionCode == MJAction.MJ_CHOW;
				});
			}
			
    		// With nothing to claim, a pass is sent at once so play can continue.
    		if (myActions.Count == 0) {
    			MJCommand passCommand = new MJCommand(MJAction.MJ_PASS, null);
    			tableCommandDelegate(pMe, passCommand);
    		}
    		else {
    			Root.PlaySound("notify");
    			turnTimer = DateTime.Now;
    			bool hasOnlyChow = true;
    			foreach(MJCommand action in myActions) {
    				if (action.actionCode != MJAction.MJ_CHOW) {
    					hasOnlyChow = false;
    					break;
    				}
    			}
    			// When chow is the only option, MJ_PENDING_CHOW is sent at once, while the action
    			// bar stays open for the real choice.
    			if (hasOnlyChow) {
    				MJCommand pendingCommand = new MJCommand(MJAction.MJ_PENDING_CHOW, null);
    				tableCommandDelegate(pMe, pendingCommand);
    			}
    		}
    	}
    }
    
    /// <summary>
    /// Each call starts its own timer, so an earlier coroutine can clear a warning that a later
    /// call set.
    /// </summary>
    IEnumerator DelayDismissFanWarning() {
    	yield return new UnityEngine.WaitForSeconds(3);
  		scoreNotifyTick = 0;
    }
    
    /// <summary>
    /// A tile was drawn: any claimable discard is gone, and the drawer becomes whosTurn. For the
    /// local player, justCalling is cleared so the next PromptPlay checks for self-draw.
    /// </summary>
    public void MJPick(PlayerEntity player) {
    	UnityEngine.Debug.Log("TableView:MJPick");
    	discarded = null;
    	
    	whosTurn = players.IndexOf(player);
    	UnityEngine.Debug.Log("TableView:MJPick,whosTurn=" + whosTurn);
 		
		if (player == players[0]) {
 			UnityEngine.MonoBehaviour.print("MJPick:" + player.currentHand.picked.ToTypeString());
    		Card.Print(player.currentHand.myCards);
    		justCalling = false;
    	}
    }

	private void SendKongCommand(PlayerEntity player, MJCommand command) {
		// The kong picker is closed before the command is forwarded, so it stops taking clicks.
		kongView = null;
		tableCommandDelegate(player, command);
	}
    
    public void CallAction(PlayerEntity actor, MJCommand action) {
    	// Any action other than a win clears gameover again.
    	gameover = (action.actionCode == MJAction.MJ_WIN || action.actionCode == MJAction.MJ_SELFDRAW);
    	int aiId = (actor.GetType() == typeof(Player))? 0 : ((AIPlayer)actor).aiId;
		Root.PlayVoice(actor.gender, aiId, action.actionCode);
		
    	whosTurn = players.IndexOf(actor);
    	UnityEngine.Debug.Log("CallAction,whosTurn=" + whosTurn);
    	
		switch(players.IndexOf(actor)) {
		case 0:
			southView.ShowCalling(action);
			break;
		case 1:
			westView.ShowCalling(action);
			break;
		case 2:
			northView.ShowCalling(action);
			break;
		case 3:
			eastView.ShowCalling(action);
			break;
		}

		// The claimed discard leaves the centre. A claim by someone else also withdraws the local
		// player's pending options, since only one claim can take the tile.
		discarded = null;
		if (players[0] == actor) {
			justCalling = true;
		} 
		else {
			myActions = null;
		}
	}

    /// <summary>
    /// Starts the local player's turn: it resets the timer, offers self-draw if the hand wins and
    /// scores enough, and offers every kong the hand allows.
    /// </summary>
    public void PromptPlay() {
    	Root.PlaySound("notify");
    	myTurn = true;
    	turnTimer = DateTime.Now;
    	
    	whosTurn = 0;
		UnityEngine.Debug.Log("PromptPlay,justCalling=" + justCalling);
    	if (!justCalling) {
    		// Checks a sorted copy so IsWinHand sees ordered tiles without reordering the hand on
    		// screen.
    		List<Card> testCards = new List<Card>(pHand.myCards);
    		testCards.Sort(new CardOrder());
    		if (Card.IsWinHand(testCards)) {
    			bool isWinnable = false;
    			if (gameMode != GameMode.GAME_MODE_ONLINE) {
    				isWinnable = HKMahjong.Instance.game.Winnable(pMe);
    			}
    			else {
    				isWinnable = Room.instance.Winnable();
    			}
    			if (isWinnable) {
					myActions = new List<MJCommand>();
					myActions.Add(new MJCommand(MJAction.MJ_SELFDRAW, null));
				}
				else {
					scoreNotifyTick = NOTIFY_SCORE_NOT_ENOUGH;
					StartCoroutine(DelayDismissFanWarning());
				}
			}
    	}
		// Kong added to an exposed triple: offered with the one matching tile from the hand, and
		// only while a picked tile is present.
		List<MJCommand> kongActions = new List<MJCommand>();
		foreach(List<Card> cards in pHand.tricks) {
			if (pHand.picked != null && Card.IsTriple(cards)) {
				Card card = Card.FindCardFromList(pHand.myCards, cards[0].GetCardType());
				if (card != null) {
					kongActions.Add(new MJCommand(MJAction.MJ_KONG, new List<Card>{card}));
				}
			}
		}
		// Concealed kong: GetCardTypes counts tiles per type index, and a count of 4 offers a kong
		// with all four tiles of that type.
		int[] cardTypes = Card.GetCardTypes(pHand.myCards);
		for (int i = 0; i < cardTypes.Length; i++) {
			if (cardTypes[i] == 4) {
				Card card = Card.FindCardFromList(pHand.myCards, i);
				if (card != null) {
					kongActions.Add(new MJCommand(MJAction.MJ_KONG, Card.FindAllCardsWithTypeFromList(pHand.myCards, i)));
				}
			}
		}
		if (kongActions.Count > 0) {
			kongView = new KongView(kongActions, pMe, SendKongCommand);
		}
		else {
			kongView = null;
		}
		justCalling = false;
    }
	
	/// <summary>
	/// Only starts a possible drag: the first tile whose bounds contain the point becomes pressed,
	/// and its press position is stored for Moved.
	/// </summary>
	private void Pressed(UnityEngine.Vector2 position) {
		if (myTurn) {
        	foreach (Card card in pHand.myCards) {
            	if (card.bounds.Contains(position)) {
            		southView.pressed = card;
            		southView.posPressed = position;
            		break;
            	}
        	}
    	}
        
	}
	
	/// <summary>
	/// Clears every pending overlay and option, removes the tile, and sends an MJ_PLAY holding just
	/// that tile. It then re-sorts the hand and ends the turn, so later input is ignored until the
	/// next PromptPlay.
	/// </summary>
	public void discard(Card card) {
		myActions = null;
		kongView = null;
		chowView = null;
		pHand.myCards.Remove(card);
        List<Card> cards = new List<Card>();
		cards.Add(card);
		MJCommand command = new MJCommand(MJAction.MJ_PLAY, cards);
		tableCommandDelegate(pMe, command);
		
		pHand.myCards.Sort(new CardOrder());
		pHand.picked = null;
		pHand.onKonging = false;
		myTurn = false;
	}
	
	private void Moved(UnityEngine.Vector2 position) {
		if (myTurn && southView.pressed != default(Card)) {
            // GUI y grows downward, so an upward drag is positive; for example, pressed at y 600
            // and moved to 575 gives 25, which is over 20 and discards.
            southView.moveAmount = southView.posPressed.y - position.y;

			if (southView.moveAmount < 0) {
			    southView.moveAmount = 0;
			}

			if (southView.moveAmount > 20) {
				southView.selected = southView.pressed;
				discard(southView.pressed);
				southView.pressed = null;
			}
        }
	}
	
	private void Released(UnityEngine.Vector2 position) {
		
		// Escape calls this directly, so a disabled table (an info view open) must still ignore
		// it.
		if(!enabled) return;
		
		// An open dialog takes every release, and nothing beneath it reacts.
		if (dialog != null) {
			dialog.Released(position);
			return;
		}
		
		southView.pressed = null;
		
		// The AI info overlay also takes every release: exit closes it, and record opens the full
		// PlayerInfoView and disables the table until ExitFromInfoView runs.
		if (aiInfoView != null) {
			if (aiInfoView.rectExit.Contains(position)) {
				Root.ClickSound();
				aiInfoView = null;
			}
			else if (aiInfoView.rectRecord.Contains(position)) {
				Root.ClickSound();
				infoView = gameObject.AddComponent<PlayerInfoView>();
				infoView.SetInfo(aiInfoView.player, (int)PlayerInfoView.Mode.FULL, ExitFromInfoView);
				infoView.enabled = true;
				enabled = false;
			}
			return;
		}
		
		if (rectLeave.Contains(position)) {
			// Online, leaving asks for confirmation unless the game is over and matches + 1 >= 4.
			// For example, gameover with matches 3 leaves freely, while matches 2 still asks.
			if(gameMode == GameMode.GAME_MODE_ONLINE && (!gameover || (matches + 1) < 4)) {
				dialog = new DialogView(Root.language == Root.LANGUAGE_ZH_CHT? "中途離開懲罰3威幣，並且影響其他玩家，確定離開？" : "Quit now will be punished with 3 WebiCoins, do you really want to quit?", DialogCallback, true, true);
			}
			else {
				Root.ClickSound();
				if (scoreView != null) {
					scoreView.DestroyBannerView();
				}
				exitTableDelegate(0);
			}
			return;
		}
		if (chowView != null) {
			chowView.Released(position);
		}
		if (kongView != null) {
			kongView.Released(position);
		}
		// While the score view is shown, it alone handles the release, and hand taps and the
		// action bar are ignored.
		if(scoreView != null) {
			scoreView.Released(position);
		} 
		else {
				if (myTurn) {
					foreach (Card card in pHand.myCards) {
						if (card.bounds.Contains(position)) {
							// The first tap selects a tile and a second tap on the same tile
							// discards it.
							if (southView.selected == card) {
								discard(card);
							}
							else {
								southView.selected = card;
							}
							break;
						}
					}
				}
				if (myActions != null) {
					if(rectActions[0].Contains(position)) {
						MJCommand matchAction = myActions.Find(delegate(MJCommand action) {
							return action.actionCode == MJAction.MJ_WIN || action.actionCode == MJAction.MJ_SELFDRAW;
						});
						if (matchAction != null) {
							Root.ClickSound();
       						tableCommandDelegate(pMe, matchAction);
							myActions = null;
						}
					}
					else if(rectActions[1].Contains(position)) {
						MJCommand matchAction = myActions.Find(delegate(MJCommand action) {
							return action.actionCode == MJAction.MJ_KONG;
						});
						if (matchAction != null) {
							Root.ClickSound();
       						tableCommandDelegate(pMe, matchAction);
							myActions = null;
						}
					}
					else if(rectActions[2].Contains(position)) {
						MJCommand matchAction = myActions.Find(delegate(MJCommand action) {
							return action.actionCode == MJAction.MJ_PONG;
						});
						if (matchAction != null) {
							Root.ClickSound();
       						tableCommandDelegate(pMe, matchAction);
							myActions = null;
						}
					}
					else if(rectActions[3].Contains(position)) {
						List<MJCommand> matchChowActions = myActions.FindAll(delegate(MJCommand matchAction) {
							return matchAction.actionCode == MJAction.MJ_CHOW;
						});
						// Several chow options open a picker that sends the chosen one through
						// SendChowCommand; a single option is sent straight away.
						if (matchChowActions.Count > 1) {
							Root.ClickSound();
							chowView = new ChowView(matchChowActions, pMe, SendChowCommand);
							myActions = null;
						}
						else if (matchChowActions.Count == 1) {
							Root.ClickSound();
       						tableCommandDelegate(pMe, matchChowActions[0]);
							myActions = null;
						}
					}
					else if(rectActions[4].Contains(position)) {
						Root.ClickSound();
						MJCommand matchAction = new MJCommand(MJAction.MJ_PASS, null);
       					tableCommandDelegate(pMe, matchAction);
						myActions = null;
					}
				}
			// Offline, the opponents are cast to AIPlayer and shown in an overlay; online, a short
			// PlayerInfoView opens and the table stays disabled until ExitFromInfoView.
			if (southView.rectInfo.Contains(position)) {
				Root.ClickSound();
				infoView = gameObject.AddComponent<PlayerInfoView>();
				Dictionary<GameMode, int> modeMapping = new Dictionary<GameMode, int>(){
					{GameMode.GAME_MODE_SCORING,(int)PlayerInfoView.Mode.RECORD},
					{GameMode.GAME_MODE_BATTLE,(int)PlayerInfoView.Mode.RECORD_BATTLE},
					{GameMode.GAME_MODE_ONLINE,(int)PlayerInfoView.Mode.SHORT},
				};
				infoView.SetInfo(players[0], modeMapping[gameMode], ExitFromInfoView);
				infoView.enabled = true;
				enabled = false;
			}
			else if (westView.rectInfo.Contains(position)) {
				Root.ClickSound();
				if (gameMode != GameMode.GAME_MODE_ONLINE) {
					aiInfoView = new AIInfoView((AIPlayer)players[1]);
				}
				else {
					infoView = gameObject.AddComponent<PlayerInfoView>();
					infoView.SetInfo(players[1], (int)PlayerInfoView.Mode.SHORT, ExitFromInfoView);
					infoView.enabled = true;
					enabled = false;
				}
				
			}
			else if (northView.rectInfo.Contains(position)) {
				Root.ClickSound();
				if (gameMode != GameMode.GAME_MODE_ONLINE) {
					aiInfoView = new AIInfoView((AIPlayer)players[2]);
				}
				else {
					infoView = gameObject.AddComponent<PlayerInfoView>();
					infoView.SetInfo(players[2], (int)PlayerInfoView.Mode.SHORT, ExitFromInfoView);
					infoView.enabled = true;
					enabled = false;
				}
			}
			else if (eastView.rectInfo.Contains(position)) {
				Root.ClickSound();
				if (gameMode != GameMode.GAME_MODE_ONLINE) {
					aiInfoView = new AIInfoView((AIPlayer)players[3]);	
				}
				else {
					infoView = gameObject.AddComponent<PlayerInfoView>();
					infoView.SetInfo(players[3], (int)PlayerInfoView.Mode.SHORT, ExitFromInfoView);
					infoView.enabled = true;
					enabled = false;
				}
			}
		}
	}
	
	/// <summary>
	/// Re-enabling the table raises OnEnable, which shows the banner again before the info
	/// component is destroyed.
	/// </summary>
	private void ExitFromInfoView() {
		enabled = true;
		Destroy(infoView);
		infoView = null;
	}
	
	private void SendChowCommand(PlayerEntity player, MJCommand command) {
		tableCommandDelegate(player, command);
		chowView = null;
	}
	
	/// <summary>
	/// A null list plays the skip sound. The score screen appears after DelayScoreDisplay waits one
	/// second.
	/// </summary>
	public void ShowScore(List<ScoreElement> scores) {
		gameover = true;
		UnityEngine.MonoBehaviour.print("ShowScore,scores.Count=" + (scores != null? ""+scores.Count: "null"));
		scoreNotifyTick = 0;
		if (scores == null) {
			Root.PlaySound("skip");
		}
		this.scores = scores;
		StartCoroutine(DelayScoreDisplay());
	}
	
	private IEnumerator DelayScoreDisplay() {
		yield return new UnityEngine.WaitForSeconds(1);

		// GameReport is passed as the score view's callback, so dismissing the scores exits with
		// flow 1.
		scoreView = new ScoreView(this, scores, GameReport);
		
		northView.DrawGameover();
		eastView.DrawGameover();
		westView.DrawGameover();
		southView.DrawGameover();
	}
	
	private void GameReport() {
		if (scoreView != null) {
			scoreView.DestroyBannerView();
		}
		scoreView = null;
		exitTableDelegate(1);
	}
    
    private void HideAd() {
    	if (bannerView != null) {
    		bannerView.Hide();
    	}
	}
	
	private void ShowAd() {
    	if (bannerView != null) {
    		bannerView.Show();
    	}
	}
	
	private void DialogCallback(DialogView dialog, int button) {
		// Only a yes answer charges the 3-point penalty, both on the server and on the local
		// Player; the table exits once UpdatePointResult is called back. Any other button just
		// closes the dialog.
		if (button == (int)DialogView.DIALOG_RESULT.BUTTON_YES) {
			if (scoreView != null) {
				scoreView.DestroyBannerView();
			}
			UpdatePointService service = gameObject.AddComponent<UpdatePointService>();
			service.StartUpdatePoint(players[0].userid, -3, UpdatePointResult);
			((Player)players[0]).point -= 3;
		}
		this.dialog = null;
	}
	
	/// <summary>
	/// Exits with flow 0 whatever resultCode or point the service returns.
	/// </summary>
	private void UpdatePointResult(int resultCode, int point) {
		exitTableDelegate(0);
	}
}
