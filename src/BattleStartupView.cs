/*
 * Runs the opponent-selection screen before a battle. BattleStart splits the profiles into NPCs
 * and choosable players, marks which players can appear and may pre-seat NPCs. Each OnGUI pass
 * then lays out a paged row of up to eight portraits, the three seats and an info panel, and
 * rebuilds the rectangles that Pressed, Moved and Released test on the next input. Players are
 * seated by dragging them onto a seat or by tapping the same portrait twice, and unseated by
 * dragging them upward or by another double tap. Start sends exactly three opponents to the launch
 * callback; Exit or Escape call the exit callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BattleStartupView : MonoBehaviour {
	
	public delegate void ProcessExitDelegate();
	public delegate void ProcessLaunchDelegate( List<AIPlayer> aiOpponents );
	private BattleStartupView.ProcessExitDelegate exitDelegate;
	private BattleStartupView.ProcessLaunchDelegate launchDelegate;
	
	Vector2 originTouchPos;
	int theme;
	int page;
	
	/// <summary>
	/// Seats 0 to 2; a null entry is an empty seat, which Start fills automatically.
	/// </summary>
	AIPlayer[] selected = new AIPlayer[3];
	/// <summary>
	/// ready_select is the player tapped once, and a second release on the same player toggles
	/// their seat. selecting is the pressed portrait shown in the info panel, and selectingNPC is a
	/// seated NPC whose info is shown.
	/// </summary>
	AIPlayer ready_select;
	AIPlayer selecting;
	AIPlayer selectingNPC;
	
	/// <summary>
	/// Both dictionaries are rebuilt on every OnGUI from the rectangles actually drawn and map each
	/// rectangle back to its player. Keys must be distinct, because Dictionary.Add throws on a
	/// repeat.
	/// </summary>
	Dictionary<Rect, AIPlayer> candidates = new Dictionary<Rect, AIPlayer>();
	Dictionary<Rect, AIPlayer> rectNPCs = new Dictionary<Rect, AIPlayer>();
	/// <summary>
	/// Slot rectangles for the current page, indexed by profile index mod 8; a dragged portrait
	/// starts from its player's slot.
	/// </summary>
	Rect[] rectOpponents = new Rect[8];
	Rect[] rectOpponentSelected = new Rect[3];
	/// <summary>
	/// Top of the portrait row; Released unseats a dragged seated player who is released above
	/// rowTop + 30.
	/// </summary>
	float rowTop;
	
	#region screen position
	static Vector2 Pos_Exit = new Vector2( 67f, 538f );
	static Vector2 Pos_Start = new Vector2( 251f, 538f );
	
	static Vector2 [] Pos_OpponentSelected = { new Vector2( 650f, 250f ), new Vector2( 550f, 430f ), new Vector2( 750f, 430f ) };
	
	static Vector2 Pos_Name = new Vector2( 14f, 280f );
	static Vector2 Pos_Money = new Vector2( 198f, 268f );
	static Vector2 Pos_Left = new Vector2( 198f, 300f );
	static Vector2 Pos_Record = new Vector2( 470f, 270f );
	static Vector2 Size_Record = new Vector2( 120f, 60f );
	static Vector2 Pos_Intro = new Vector2( 14f, 350f );
	static Vector2 Size_Intro = new Vector2( 520f, 188 );
	#endregion

	// Use this for initialization
	void Start () {
		// Restores the theme and the last shown page from stored settings.
		theme = Root.ReadInt( "theme" );
		page = Root.ReadInt( "opponentPage" );
		
	}

	List<AIPlayer> aiProfiles;
	/// <summary>
	/// Must run before OnGUI draws anything beyond the background.
	/// </summary>
	public void BattleStart( List<AIPlayer> profiles, BattleStartupView.ProcessExitDelegate _exitDelegate, BattleStartupView.ProcessLaunchDelegate _launchDelegate ) {
		aiProfiles = new List<AIPlayer>( profiles );
		npc = new List<AIPlayer>();
		exitDelegate = _exitDelegate;
		launchDelegate = _launchDelegate;
		
		// Iterates the caller's list, so removing NPCs from the copy does not disturb the loop.
		foreach( AIPlayer profile in profiles ) {
			if( profile.provisioningStatus == ProvisioningStatus.PROVISION_NPC ) {
				npc.Add( profile );
				aiProfiles.Remove( profile );
			}
		}
		// Pages hold eight players each, so 17 players give 3 pages.
		numPages = Mathf.CeilToInt( aiProfiles.Count / 8f );

		// when select still remains, show up to 6 choosable opponents
		int remain = 0;
		// Players with a score of zero or less are marked out. Only the first six remaining
		// players are set to shown; players after the sixth keep their previous status.
		foreach( AIPlayer ai in aiProfiles ) {
			if( ai.provisioningStatus != ProvisioningStatus.PROVISION_NPC && ai.record.score <= 0) {
				ai.provisioningStatus = ProvisioningStatus.PROVISION_OVER;
			}
			if( ai.provisioningStatus != ProvisioningStatus.PROVISION_OVER ) {
				ai.provisioningStatus = ProvisioningStatus.PROVISION_SHOWUP;				
				if( ++remain == 6 ) {
					break;
				}
			}
		}
		
		// With few shown players, NPCs take the last seats. Two shown players put the first NPC in
		// seat 2; one or none put the first two NPCs in seats 2 and 1. The npc list must hold that
		// many entries.
		if( remain <= 2 ) {
			selected[2] = npc[0];
		}
		if( remain <= 1) {
			selected[1] = npc[1];
		}
	}
	
	// Update is called once per frame
	void Update () {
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
			this.enabled = false;
			exitDelegate.Invoke();
		}
	}

	bool IsSelected( AIPlayer ai ) {
		return ai == selected[0] || ai == selected[1] || ai == selected[2];
	}
	/// <summary>
	/// Returns seat 0 to 2, or -1 when the player is not seated.
	/// </summary>
	int GetSelectedSeat( AIPlayer ai ) {
		for( int i= 0; i < 3; ++i ) {
			if( ai == selected[i] )
				return i;
		}
		return -1;
	}
	
	
	void OnGUI() {
		// Wallpaper names are numbered from 1, so theme 0 loads bg_w1.
		Texture2D wallpaper = Root.LoadImage( "bg_w" + (theme+1) );
		GUI.DrawTexture( new Rect(0,0,Screen.width,Screen.height), wallpaper );
		
		// bg
		Texture2D bgTexture = Root.LoadImage( "start_select" );
		float x = (Root.REF_SCREEN_WIDTH - bgTexture.width)/2;
		float y = (Root.REF_SCREEN_HEIGHT - bgTexture.height)/2;
		Vector2 bgPosition = new Vector2( x, y );
		Rect bgRect = Root.DrawImageRetainAspectRatio( bgPosition, bgTexture );
		// Later positions are computed from the corner actually drawn, mapped back with
		// RecoverPointAspect.
		bgPosition = Root.RecoverPointAspect( new Vector2( bgRect.x, bgRect.y ) );
		x = bgPosition.x;
		y = bgPosition.y;

		// Before BattleStart, only the background is drawn.
		if( aiProfiles == null )
			return;

		// candidates
		int count = 8;
		// count is the number of slots spaced across the row: 8 minus the seated players on this
		// page, so two seated players leave 6. It is not reduced for a last page with fewer than
		// eight players.
		for( int i= 0; i < 3; ++i) {
			if( selected[i] != null ) {
				int index = aiProfiles.IndexOf( selected[i] );
				if( index >= page*8 && index < (page+1)*8 )
					--count;
			}
		}
		Texture2D texAccount = Root.LoadImage( "ai_1" );
		float candidateWidth = texAccount.width;
		float scaledWidth = candidateWidth*0.6f;
		float candidateHeight = texAccount.height;
		float scaledHeight = candidateHeight*0.6f;
		float totalW = scaledWidth*count;
		// The pressed, unseated portrait is drawn at full size, so its extra width is added.
		if( selecting != null && !IsSelected( selecting ) ) {
			totalW += candidateWidth-scaledWidth;
		}
		// count portraits leave count + 1 equal gaps; for example, 6 portraits give 7 gaps.
		float dx = (bgTexture.width - totalW)/(count+1);
		float posx = x+dx;
		rowTop = y+104;
		candidates.Clear();
		rectNPCs.Clear();
		for( int i=page*8; i < (page+1)*8 && i < aiProfiles.Count; ++i ) {
			if( IsSelected( aiProfiles[i] ) )
			{
				// Seated players get an empty off-screen rectangle and take no space in the row.
				rectOpponents[i%8] = new Rect( -1, -1, 0, 0 );
				continue;
			}
			else if( aiProfiles[i] != selecting ) {
				rectOpponents[i%8] = new Rect( posx, y+104, scaledWidth, scaledHeight );
				Rect account = rectOpponents[i%8];
				// Hidden players show a (+) placeholder and are not added to candidates, so they
				// cannot be pressed.
				if( aiProfiles[i].provisioningStatus == ProvisioningStatus.PROVISION_HIDE ) {
					// draw (+)
					Texture2D texNPC = Root.LoadImage( "start_big" );
					Root.DrawImage( account, texNPC );
				}
				else {
					Texture2D image = Root.LoadImage( aiProfiles[i].imageFile );
					Rect rectCandidate = Root.DrawImage( account, image );
					candidates.Add( rectCandidate, aiProfiles[i] );
	
					// Out players can still be pressed to see their info but carry a fail overlay,
					// and Pressed does not start a drag for them.
					if( aiProfiles[i].provisioningStatus == ProvisioningStatus.PROVISION_OVER ) {
						Vector2 offset = new Vector2( account.x+2, account.y+4 );
						Root.DrawImage( offset, Root.LoadImage( "fail" ) );
					}
				}
				posx += dx + scaledWidth;
			}
			else {
				// The full-size portrait is raised by half the size difference so it stays centred
				// on the row.
				rectOpponents[i%8] = new Rect( posx, y+104+(scaledHeight-candidateHeight)/2, candidateWidth, candidateHeight );
				// During a drag the slot keeps its space, but the portrait is drawn later at the
				// drag position.
				if( !opponentDragging ) {
					Rect account = rectOpponents[i%8];
					Texture2D image = Root.LoadImage( aiProfiles[i].imageFile );
					Rect rectCandidate = Root.DrawImage( account, image );
					candidates.Add( rectCandidate, aiProfiles[i] );
					
					if( aiProfiles[i].provisioningStatus == ProvisioningStatus.PROVISION_OVER ) {
						Vector2 offset = new Vector2( account.x+2+(candidateWidth-scaledWidth), account.y+4+(candidateHeight-scaledHeight) );
						Root.DrawImage( offset, Root.LoadImage( "fail" ) );
					}
				}
				posx += dx + candidateWidth;
			}
		}
		
		// buttons
		rectExit = Root.DrawImage( bgPosition + Pos_Exit, Root.LoadImage( "settingsCont_back" ) );
		rectStart = Root.DrawImage( bgPosition + Pos_Start, Root.LoadImage( "start_go" ) );
		
		// rectNextPage and rectPrevPage keep their last drawn values after a button disappears,
		// which is why Released checks the page bounds again.
		if( page < numPages-1 ) {
			Texture2D texNextPage = Root.LoadImage( "rank_next" );
			Rect posNextPage = new Rect( x+bgTexture.width-texNextPage.width-30, y+30, texNextPage.width, texNextPage.height*0.6f );
			rectNextPage = Root.DrawImage( posNextPage, texNextPage );
		}
		if( page > 0 ) {
			Texture2D texPrevPage = Root.LoadImage( "rank_prev" );
			Rect posPrevPage = new Rect( x+30, y+30, texPrevPage.width, texPrevPage.height*0.6f );
			rectPrevPage = Root.DrawImage( posPrevPage, texPrevPage );
		}

		// static 選角
		Texture2D texSelected = Root.LoadImage( "start_selectarm" );
		Rect[] rectSelected = new Rect[3];
		for( int i=0; i < 3; ++i ) {
			rectSelected[i] = new Rect( x+Pos_OpponentSelected[i].x, y+Pos_OpponentSelected[i].y, texSelected.width, texSelected.height );
		}
		
		// Each seat frame is drawn with its occupant 4 pixels inside. Seated NPCs go to rectNPCs,
		// where a tap only shows info; other seated players go to candidates so they can be
		// dragged out.
		for( int i=0; i < 3; ++i ) {
			rectOpponentSelected[i] = Root.DrawImage( rectSelected[i], texSelected );
			if( selected[i] != null ) {
				if( opponentDragging && selecting == selected[i] )
					continue;
				
				texAccount = Root.LoadImage( selected[i].imageFile );
				Rect account = new Rect( rectSelected[i].x+4, rectSelected[i].y+4, texAccount.width, texAccount.height );
				Rect rectSelecting = Root.DrawImage( account, texAccount );
				if( selected[i].provisioningStatus == ProvisioningStatus.PROVISION_NPC ) {
					rectNPCs.Add( rectSelecting, selected[i] );
				}
				else {
					candidates.Add( rectSelecting, selected[i] );
				}
			}
		}

		// selecting
		if( opponentDragging && selecting != null ) {
			texAccount = Root.LoadImage( selecting.imageFile );

			// default position
			Rect account = rectOpponents[aiProfiles.IndexOf( selecting )%8];
			
			// The drag image starts from the player's row slot or, for a seated player, from their
			// seat.
			Vector2 accountPos = new Vector2( account.x, account.y );
			if( IsSelected( selecting ) ) {
				// at select grid
				for( int i=0; i < 3; ++i) {
					if( selecting == selected[i] ) {
						accountPos = new Vector2( rectSelected[i].x+4, rectSelected[i].y+4 );
						break;
					}
				}
			}

			// drag position
			Vector2 posOffset = posSelecting - posSelectBegin;
			accountPos += posOffset;
			
			Rect rectSelecting = Root.DrawImage( accountPos, texAccount );
			candidates.Add( rectSelecting, selecting );
		}
		
		// info
		AIPlayer aiInfo = selecting;
		// A pressed portrait takes precedence over a seated NPC in the info panel.
		if( selecting == null)
			aiInfo = selectingNPC;
		if( aiInfo != null ) {
			if( Root.language == Root.LANGUAGE_ZH_CHT ) {
				// The name is drawn twice, dark and then white 2 pixels up and left, which gives a
				// shadow.
				DrawText( aiInfo.username, bgPosition + Pos_Name, new Color( 0.2f, 0.2f, 0.2f), 36 );
				DrawText( aiInfo.username, bgPosition + Pos_Name-new Vector2(2f,2f), Color.white, 36 );
				DrawText( "本金:" + aiInfo.initialScore + " 等級:" + aiInfo.skillLevel, bgPosition + Pos_Money, Color.black, 24 );
				DrawText( "餘額:" + aiInfo.record.score, bgPosition + Pos_Left, Color.black, 24 );
			}
			else {
				DrawText( aiInfo.username_en, bgPosition + Pos_Name, new Color( 0.2f, 0.2f, 0.2f), 32 );
				DrawText( aiInfo.username_en, bgPosition + Pos_Name-new Vector2(2f,2f), Color.white, 32 );
				DrawText( "Funds:" + aiInfo.initialScore + " level:" + aiInfo.skillLevel, bgPosition + Pos_Money, Color.black, 20 );
				DrawText( "left:" + aiInfo.record.score, bgPosition + Pos_Left, Color.black, 20 );
			}
			Vector2 pos = bgPosition + Pos_Intro;
			Rect rectIntro = new Rect( pos.x, pos.y, Size_Intro.x, Size_Intro.y );
			Root.DrawBox( rectIntro, Root.language ==Root.LANGUAGE_ZH_CHT ? aiInfo.introduction : aiInfo.introduction_en, new Color( 0.8f, 0.8f, 0.8f), Root.language ==Root.LANGUAGE_ZH_CHT ? 24 : 20 );
			Texture2D rankBt = Root.LoadImage( "rank_bt" );
			pos = bgPosition + Pos_Record;
			Rect recordPos = new Rect( pos.x, pos.y, Size_Record.x, Size_Record.y );
			// The record button exists only while an info panel is drawn; Released checks aiInfo
			// for the same reason.
			rectRecord = Root.DrawImage( recordPos, rankBt );
		}
	}
	
	/// <summary>
	/// Takes the first drawn portrait under the point as selecting and records where the drag
	/// began. A press elsewhere cancels a pending second tap but keeps selecting.
	/// </summary>
	void Pressed(Vector2 position) {
		print( "Pressed" );
		foreach( Rect rect in candidates.Keys ) {
			if( rect.Contains( position ) ) {
				AIPlayer ai = candidates[rect];
				if( ai.provisioningStatus != ProvisioningStatus.PROVISION_OVER ) {
					opponentDragging = true;
				}
				posSelecting = Root.RecoverPointAspect( position );
				posSelectBegin = posSelecting;				
				selecting = ai;
				return;
			}
		}
		ready_select = null;
	}
	
	/// <summary>
	/// Steps run in order: NPC taps, drop on a seat, double-tap toggle, then the buttons. The first
	/// two steps return early.
	/// </summary>
	void Released(Vector2 position) {
		print( "Released" );
		if( !this.enabled )
			return;
		// The player whose info (and record button) is shown.
		AIPlayer aiInfo = selecting ?? selectingNPC;
		
		// A release on a seated NPC only shows that NPC's info.
		selectingNPC = null;
		foreach( Rect rect in rectNPCs.Keys ) {
			if( rect.Contains( position ) ) {
				selectingNPC = rectNPCs[rect];
				return;
			}
		}
		// Dropping onto a different seat moves the player; releasing above the row line (the row's
		// top + 30) while seated unseats them.
		if( opponentDragging ) {
			for( int i=0; i < 3; ++i ) {
				if( rectOpponentSelected[i].Contains( position ) ) {
					// i want to be there
					int j = GetSelectedSeat( selecting );
					// Dropping onto another player's seat replaces that player, who goes back to
					// the row. Dropping onto the seat the player already holds changes nothing.
					if( j != i ) {
						Root.ClickSound();
						selected[i] = selecting;
						if( j != -1 ) {
							selected[j] = null;
						}
						selecting = null;
						opponentDragging = false;
						return;
					}
					break;
				} else if( selecting == selected[i] && position.y < rowTop+30 ) {
					// leave selection
					selected[i] = null;
				}
			}
			opponentDragging = false;
		}

		
		// A release that did not seat by dropping counts as a tap. The first tap on a player who
		// is not out arms ready_select, and the second tap toggles the seat.
		if( selecting != null ) {
			print( "selecting != null" );
			if( ready_select == selecting ) {
				// he's never failed
				if( selecting.provisioningStatus != ProvisioningStatus.PROVISION_OVER ) {
					print ("sready_select == selecting");
					// where i want to be
					for( int i=0; i < 3; ++i ) {
						if( !IsSelected( selecting ) && selected[i] == null ) {
							Root.ClickSound();
							selected[i] = selecting;
							opponentDragging = false;
							break;
						}
						if( selected[i] == selecting ) {
							selected[i] = null;
							break;
						}
					}
					selecting = null;
					ready_select = null;
				}
				else {
					ready_select = null;
				}
			}
			else if( selecting.provisioningStatus != ProvisioningStatus.PROVISION_OVER ) {
				ready_select = selecting;
			}
		}
		
		if( rectExit.Contains( position ) ) {
			Root.ClickSound();
			this.enabled = false;
			exitDelegate.Invoke();
		}
		else if( rectNextPage.Contains( position ) ) {
			if( page < numPages-1 ) {
				Root.ClickSound();
				++page;
			}
		}
		else if( rectPrevPage.Contains( position ) ) {
			if( page > 0 ) {
				Root.ClickSound();
				--page;
			}
		}
		else if( rectStart.Contains( position ) ) {
			Root.ClickSound();
			// Seated players come first, in seat order, and the remaining places are filled below.
			List<AIPlayer> result = new List<AIPlayer>();
			
			// get available opponents
			List<AIPlayer> available = new List<AIPlayer>();
			foreach( AIPlayer ai in aiProfiles ) {
				if( ai.provisioningStatus == ProvisioningStatus.PROVISION_SHOWUP ) {
					available.Add( ai );
				}
			}
			
			// used selected
			for( int i=0; i < 3; ++i ) {
				if( selected[i] != null ) {
					result.Add( selected[i] );
					available.Remove( selected[i] );
				}
			}
			
			// Shown players fill the empty seats, then the NPCs not seated (a seated NPC may have
			// been replaced). A new Random per pick is time-seeded, so picks in one frame can repeat
			// indexes, but each pick is removed so none is seated twice.
			while( result.Count < 3 ) {
				System.Random random = new System.Random();
				AIPlayer ai = available.Count > 0 ? available[random.Next()%available.Count] : npc.Find( n => !result.Contains( n ) );
				result.Add( ai );
				available.Remove( ai );
			}
			launchDelegate.Invoke( result );
		}
		else if( aiInfo != null && rectRecord.Contains( position ) ) {
			Root.ClickSound();
			// Disabling this component stops its Update and OnGUI while the info view runs;
			// ExitFromInfoView enables it again.
			infoView = this.gameObject.AddComponent<PlayerInfoView>();
			infoView.SetInfo( aiInfo, 3, new PlayerInfoView.ProcessExitDelegate( ExitFromInfoView ) );
			infoView.enabled = true;
			this.enabled = false;
		}
	}
	
	void ExitFromInfoView() {
		// The info component is destroyed, so each record tap adds a fresh one.
		Destroy( infoView );
		infoView = null;
		this.enabled = true;
	}
	
	/// <summary>
	/// The drag image moves only for players who are neither NPCs nor out.
	/// </summary>
	void Moved(Vector2 position) {
		if( selecting != null  && selecting.provisioningStatus != ProvisioningStatus.PROVISION_NPC
				&& selecting.provisioningStatus != ProvisioningStatus.PROVISION_OVER ) {
			posSelecting = Root.RecoverPointAspect( position );
		}
	}

	Rect rectExit;
	Rect rectStart;
	Rect rectNextPage;
	Rect rectPrevPage;
	Rect rectRecord;
	/// <summary>
	/// Stays 1 until BattleStart runs, so no page buttons appear before then.
	/// </summary>
	int numPages = 1;
	
	PlayerInfoView infoView;
	bool opponentDragging;
	List<AIPlayer> npc;
	
	Vector2 posSelecting;
	Vector2 posSelectBegin;

	#region private methods
	private void DrawText( string text, Vector2 position, Color color, int fontSize ){
		Rect rectLabel = new Rect( position.x, position.y, 600f, fontSize*2 );
		Root.DrawLabel( rectLabel, text, color, fontSize, TextAnchor.UpperLeft );
	}
	#endregion private methods
}
