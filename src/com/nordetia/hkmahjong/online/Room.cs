/*
 * Runs one online Hong Kong mahjong session of up to MATCH_GAMES games in a Photon room, from
 * seating through dealing, play, scoring and the session report. Start builds the seat list with
 * the local player at index 0, and on the master client fills empty seats with AI agents. Clients
 * then exchange numbered custom events: ProcessCommand sends local moves and OnMJCommandReceived
 * applies moves from other clients. The master client acts as referee: it gathers answers in
 * actions, startActions and nextActions, settles them in Update and LookForUserAction, draws tiles
 * in Pick, scores in SelfDraw or LookForUserAction, and broadcasts confirmation events that the
 * other clients apply. Views are added as components (dicing, dealing, table, reports) and hand
 * control back through DicingComplete, DealingComplete, GameFlow and NextGame.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.nordetia.hkmahjong.model;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Lite;
using SimpleJSON;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using RaiseEventOptions = ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions;
using ParameterCode = ExitGames.Client.Photon.LoadBalancing.ParameterCode;
using EventCode = ExitGames.Client.Photon.LoadBalancing.EventCode;

namespace com.nordetia.hkmahjong.online
{
    /// <summary>
    /// Start reads CurrentRoom and mj13Game.cardsForPlayer at once, so the game client must already
    /// be in a room with the deal loaded before this component starts.
    /// </summary>
    public class Room : MonoBehaviour
    {
		/// <summary>
		/// Games per session. numGames counts from 0, so the last game is the one where numGames
		/// equals MATCH_GAMES-1 (3), and the master ends the session once the incremented count
		/// reaches 4.
		/// </summary>
		public const int MATCH_GAMES = 4;
		
		/// <summary>
		/// Set in Start and cleared in LeaveRoom, so it is null before the room starts and after
		/// the player goes back to the lobby.
		/// </summary>
		public static Room instance;		
   		/// <summary>
   		/// Master-only: true while AI seats exist and the master is still waiting for every other
   		/// human to raise event 23 before it announces the AIs with event 24.
   		/// </summary>
   		bool waitForLaunch = false;
		/// <summary>
		/// True from Start until Update sees every photo loaded or ten seconds pass; dicing is not
		/// started while it is set.
		/// </summary>
		bool waitForGameData = true;
		DialogView gameDataDialog;
		/// <summary>
		/// Start time of the photo wait; Update measures against it to stop waiting after 10
		/// seconds.
		/// </summary>
		System.DateTime waitTime;

   		// Use this for initialization
    	void Start () 
    	{
			print("Room Start");
    		instance = this;
			
			gameClient = MJ13GameClient.Instance;
			// OnMJCommandReceived is registered as the handler for room events from here on.
			gameClient.SetCommandDelegate(OnMJCommandReceived);
    		
			// GameResultJSON posts results through this service, and ReportResult only logs the
			// reply.
			gameReporter = gameObject.AddComponent<GameReportService>();
			gameReporter.SetDelegate(ReportResult);
			
    		// The shared sound player is created only when no object of that name exists;
    		// otherwise the existing one is kept and Root.soundPlayer is left as it was.
    		GameObject soundObject = GameObject.Find("SoundPlayer");
        	if (soundObject == null) {
            	soundObject = new GameObject("SoundPlayer");
            	soundObject.AddComponent<AudioSource>();
            	soundObject.GetComponent<AudioSource>().minDistance = 10000.0f;
            	soundObject.transform.parent = Camera.main.transform;
	        
	        	Root.soundPlayer = soundObject;
        	}

			
    		// Used only inside Start to find the dealer's entity and to build the local-first
    		// order below.
    		Dictionary<ExitGames.Client.Photon.LoadBalancing.Player, Player> playerMap = new Dictionary<ExitGames.Client.Photon.LoadBalancing.Player, Player>();
			   		
			// Seats are enumerated from the master client around the room with GetNext, so index i
			// is both the deal slot cardsForPlayer[i] and the master-relative seat;
			// localPlayerSeat records where the local player falls in this order.
			ExitGames.Client.Photon.LoadBalancing.Player gamePlayer = gameClient.CurrentRoom.Players[gameClient.CurrentRoom.MasterClientId];
			ExitGames.Client.Photon.LoadBalancing.Player p1 = gamePlayer;
			matchPlayers = gameClient.CurrentRoom.Players.Count;
			for(int i=0;i<matchPlayers;i++){
				// The local player is recognised by matching the userid custom property with the
				// signed-in account. Every other human gets a fresh Player filled from custom
				// properties, whose numeric entries are unboxed as int and must be present.
				string userid = gamePlayer.CustomProperties["userid"] as string;
				Debug.Log("userid=" + userid);
				Debug.Log("Account.currentPlayer.userid="+Account.currentPlayer.userid);
				bool currentPlayerIsLocalPlayer = userid.Equals(Account.currentPlayer.userid);
				Player p = currentPlayerIsLocalPlayer? Account.currentPlayer : new Player(false);
				if(!currentPlayerIsLocalPlayer){
					p.userid = userid;
					p.username = gamePlayer.Name;
					Debug.Log("p.username="+p.username);
					p.imageFile = gamePlayer.CustomProperties["photo"] as string;
					p.gender = (Gender_)(int)gamePlayer.CustomProperties["gender"];
					p.onlineRecord.score = (int)gamePlayer.CustomProperties["score"];
					p.onlineRecord.matches = (int)gamePlayer.CustomProperties["matches"];
					p.onlineRecord.wins = (int)gamePlayer.CustomProperties["wins"];
					p.onlineRecord.selfDraws = (int)gamePlayer.CustomProperties["selfdraws"];
					p.onlineRecord.losses = (int)gamePlayer.CustomProperties["losses"];
					// currentRecord is given the same Record as onlineRecord, so results written
					// to currentRecord show up in onlineRecord too.
					p.currentRecord = p.onlineRecord;
					
					// A photo is resolved in one of three ways: reused from the shared photoCenter
					// cache, downloaded by coroutine when the name starts with http, or loaded
					// locally and cached. A download leaves photo null for now, which holds back
					// the loading wait in Update.
					if(!string.IsNullOrEmpty(p.imageFile)){
						Debug.Log("p.imageFile="+p.imageFile);
						if(PlayerEntity.photoCenter.ContainsKey(p.imageFile)){
							p.photo = PlayerEntity.photoCenter[p.imageFile];
						}else{
							if(p.imageFile.StartsWith("http")){
								Debug.Log("p.imageFile.StartsWith(http)");
		    					StartCoroutine(GetPhoto(p));
							}else{
						    	Texture2D picture = Root.LoadImage(p.imageFile);
						    	p.photo = picture;
						    	PlayerEntity.photoCenter[p.imageFile] = picture;
							}
						}
	    			}
				}

				print("Player:" + p.username + ",userid=" + p.userid + ",image=" + p.imageFile + ",score=" + p.onlineRecord.score);
				// Each human's hand is bound to deal slot i of the current game.
				p.currentHand = new MJHand();
			    p.currentHand.myCards = gameClient.mj13Game.cardsForPlayer[i];
			    p.currentHand.myFlowers = gameClient.mj13Game.flowersForPlayer[i];
	    		playerMap.Add(gamePlayer, p);
				
				// Keyed by Photon actor number and never trimmed, so its Count stays the number of
				// humans who started the session; NextGame, the leave handler and Update's
				// next-game vote rely on that count.
				photonPlayerToMJPlayer.Add(gamePlayer.ID,p);
					
		    	// localPlayerSeat is 1-based in master-first order; event 24 uses it to rotate the
		    	// roster so the local player ends up at index 0.
		    	if(gamePlayer == gameClient.LocalPlayer){
		    		localPlayerSeat = i + 1;
					p.point = Account.currentPlayer.point;
		    	}
	    		gamePlayer = gamePlayer.GetNext();
			}
    		
    		// The master client deals first in the opening game.
    		dealer = playerMap[p1];
    		
			// Only the master creates the fill-in AIs here; other clients build their copies later
			// from event 24.
			if(matchPlayers < 4 && IsMaster()){
				// Each AI seat takes a random profile from a copy of the list and removes it, so
				// no profile appears twice in one room; the list needs at least as many profiles
				// as there are empty seats.
				List<AIPlayer> aiPool = new List<AIPlayer>(HKMahjong.Instance.scoringAIProfiles);
				for(int i=matchPlayers; i<4; i++){
					Player p = new Player(false);
					p.currentHand = new MJHand();
			    	p.currentHand.myCards = gameClient.mj13Game.cardsForPlayer[i];
			    	p.currentHand.myFlowers = gameClient.mj13Game.flowersForPlayer[i];
					
					Debug.Log("aiPool.Count=" + aiPool.Count);
					int aiIndex = UnityEngine.Random.Range(0, aiPool.Count);
					Debug.Log("aiIndex=" + aiIndex);
					// The clone plays the seat while Player p represents it in players; aiMap
					// links the clone to p, and both share the same hand and agent.
					AIPlayer aiPlayer = aiPool[aiIndex].Clone();
					Debug.Log("aiPlayer=" + aiPlayer.username);
					aiPool.RemoveAt(aiIndex);
					Debug.Log("aiPool.Count=" + aiPool.Count);
					aiPlayer.currentHand = p.currentHand;
					p.imageFile = aiPlayer.imageFile;
		    		p.photo = Root.LoadImage(p.imageFile);
					p.username = aiPlayer.username;
					// AI seat ids begin with "ai_"; the leave handler skips ids starting with "ai"
					// when naming departed players.
					p.userid = "ai_" + aiPlayer.aiId;
					p.gender = aiPlayer.gender;
					aiPlayer.userid = p.userid;
					aiMap[aiPlayer] = p;
								
		    		AIAgent aiAgent = gameObject.AddComponent<AIAgent>();
					aiPlayer.aiAgent = aiAgent;
					p.aiAgent = aiAgent;
					
					agentToAIPlayer[aiAgent] = aiPlayer;
		    		aiPlayers.Add(p);
				}
			}
			
    		// players runs from the local player around the room with GetNext, then the AI seats,
    		// so players[0] is the local player, which scoring, reports and claim handling rely
    		// on.
    		gamePlayer = gameClient.LocalPlayer;
    		int dealerNextSeat = 1;
    		for(int i=0;i<matchPlayers;i++){
    			players.Add(playerMap[gamePlayer]);
    			if(gamePlayer==p1)
    				dealerNextSeat = i+1;
    			gamePlayer = gamePlayer.GetNext();
    		}

			// AIs come after every human, matching the seat numbers from matchPlayers+1 handed to
			// their agents below and sent in event 24.
			players.AddRange(aiPlayers);

			int aiSeat = matchPlayers+1;
    		// While numGames is below MATCH_GAMES, numGames/4 is 0, so agents get rule 1 while the
    		// table and scoring use numGames/4%4 without the +1, which is 0.
    		int rule = numGames/4%4 + 1;
			foreach(PlayerEntity player in aiPlayers){
				AIAgent aiAgent = player.aiAgent;
				// Agents send their moves through ProcessCommand, the same outlet the table view
				// uses for the local human.
				aiAgent.StartAgent(agentToAIPlayer[aiAgent], aiSeat++, rule, GetLocalSeat(dealer), gameClient.mj13Game.gameDeck,PrevPlayer(player),ProcessCommand);
				aiAgent.enabled = true;
			}

    		
			// A master with AI seats waits in Update for launch events; a non-master in a room
			// short of four humans announces itself with event 23 instead. A room of four humans
			// needs neither.
			if(aiPlayers.Count>0){
				waitForLaunch = true;
			}else if(matchPlayers<4)
				gameClient.loadBalancingPeer.OpRaiseEvent(23, null, true, new RaiseEventOptions() { CachingOption = EventCaching.AddToRoomCache });
    		

		    // The dealer moves first.
		    playerToMakeThisTurn = dealer;
		    
		    // The local account's session figures start from its online record; any seat still
		    // without a record, such as an AI, starts at INITIAL_ONLINE_SCORE, and every seat gets
		    // a fresh per-session record.
		    Account.currentPlayer.currentRecord = Account.currentPlayer.onlineRecord;
		    foreach(PlayerEntity p in players){
		    	if(p.currentRecord == null){
		    		p.currentRecord = new Record();
		    		p.currentRecord.score = HKMahjong.INITIAL_ONLINE_SCORE;
		    	}
		    	Debug.Log("p:" + p.username + " currentRecord.score=" + p.currentRecord.score);
		    	
		    	p.sessionRecord = new Record();
		    }

			// Charges the local player 10 points for entering, on the server through
			// UpdatePointService and in the local copy straight away.
			UpdatePointService ups = gameObject.AddComponent<UpdatePointService>();
			ups.StartUpdatePoint(players[0].userid, -10, UpdatePointResult);
			((Player)players[0]).point -= 10;
			
			// Opens the loading wait with its dialog; Update ends it once all photos are in or ten
			// seconds pass, and only then starts dicing if four seats are known.
			waitForGameData = true;
			waitTime = System.DateTime.Now;
			string text = Root.language==Root.LANGUAGE_ZH_CHT? "載入牌局資料中，請稍候..." : "Loading game data...";
		    gameDataDialog = new DialogView(text, DialogCallback, false, false);
    	}

		void UpdatePointResult(int resultCode, int point){
		}
		
	    /// <summary>
	    /// DicingView callback. exitCode -1 abandons the room; otherwise the starting wall position
	    /// (door) is worked out and dealing begins.
	    /// </summary>
	    void DicingComplete(int exitCode, int[] diceValue){
	    	Root.Log("DicingComplete:" + diceValue);
			if(exitCode==-1){
				LeaveRoom();
				return;
			}
			
	    	door = GetLocalSeat(dealer);
	    	// door starts at the dealer's seat and moves back sum+2 seats with PrevSeat. Example:
	    	// dice 3, 4 and 5 give 12 % 4 = 0, so two steps; with the dealer at seat 1, door goes
	    	// from 1 to 4 to 3.
	    	int sum = (diceValue[0] + diceValue[1] + diceValue[2]) % 4;
    		
	    	for(int i=0;i<sum+2;i++){
	    		door = PrevSeat(door);
	    	}
    		
	    	dealingView = gameObject.AddComponent<DealingView>();
	    	dealingView.StartDeal(players, GetLocalSeat(dealer), door, diceValue, DealingComplete);
	    	
	    	Destroy(dicingView);
	    	dicingView = null;    			
	    }
	    
	    /// <summary>
	    /// Seats are 1-based and wrap from 1 back to 4.
	    /// </summary>
	    int PrevSeat(int seat){
	    	return seat==1? 4 : seat-1;
	    }
	    
	    /// <summary>
	    /// DealingView callback. Hands are sorted and the table view takes over, then the start
	    /// handshake begins: the master marks itself and every AI as ready, and other clients raise
	    /// event 19, which the master collects until Update sees four entries.
	    /// </summary>
	    public void DealingComplete(){
    		foreach(PlayerEntity p in players){
				p.currentHand.myCards.Sort(new CardOrder());
	    	} 			
				
    		tableView = gameObject.AddComponent<TableView>();
    		
    		// rule is 0 for every game of a session; see Start.
    		int rule = numGames/4%4;
    		
    		Debug.Log("mylocalseat=" + localPlayerSeat);
    		Debug.Log("dealer=" + GetSeat(dealer));
			Debug.Log("dealer local seat=" + GetLocalSeat(dealer));
    		
    		// The table view sends local moves back through ProcessCommand and reports the end of
    		// a game through GameFlow.
    		tableView.StartPlay(GameMode.GAME_MODE_ONLINE, players, rule, numGames, GetLocalSeat(dealer), 1, gameClient.mj13Game.gameDeck, GameFlow, ProcessCommand);
    		
	    	dealingView.enabled = false;
	    	dealingView = null;
	    	
	    	print("Lobby.instance.gameClient.PlayerIdToMakeThisTurn=" + gameClient.PlayerIdToMakeThisTurn);
	    	
			if(gameClient.LocalPlayer.IsMasterClient){
		    	startActions[players[0]] = new MJCommand(MJAction.GAME_START, null);
				foreach(PlayerEntity p in aiMap.Values){
					Debug.Log("set ai to GAME_START for player : " + p.username);
		    		startActions[p] = new MJCommand(MJAction.GAME_START, null);
				}
			} else {
		    	gameClient.loadBalancingPeer.OpRaiseEvent(19, null, true, new RaiseEventOptions() { CachingOption = EventCaching.AddToRoomCache });
		    }
		}
		
		/// <summary>
		/// Tears the room down: leaves and disconnects from Photon, destroys whichever views exist,
		/// drops AI agent links, clears instance and loads the Lobby scene. The quit dialog, the
		/// menu icon, the reports and a cancelled dice roll all end here.
		/// </summary>
		void LeaveRoom(){
			gameClient.OpLeaveRoom();
			gameClient.Disconnect();
			
			if(tableView != null){
        		Destroy(tableView);
        		tableView = null;
        	}
        	if(dicingView != null){
        		Destroy(dicingView);
        		dicingView = null;
        	}
        	if(dealingView != null){
        		Destroy(dealingView);
        		dealingView = null;
        	}
        	if(reportView != null){
        		Destroy(reportView);
        		reportView = null;
        	}
			foreach(PlayerEntity p in players){
				if(p.aiAgent){
					p.aiAgent = null;
				}
			}
			instance = null;
			Application.LoadLevel("Lobby");
			Destroy(this);
		}

		
    	/// <summary>
    	/// Table view callback at the end of a game. flowCode 0 ends the session, with the session
    	/// report only when this was the last game; flowCode 1 shows the game report with each
    	/// seat's score, missing scores counting as 0, and continues in NextGame.
    	/// </summary>
    	void GameFlow(int flowCode){
    		Debug.Log("GameFlow,flowCode=" + flowCode);
    		if(flowCode==0){
    			if(numGames==MATCH_GAMES-1){
    				isSessionOver = true;
    				sessionReport = gameObject.AddComponent<SessionReportView>();
    				sessionReport.StartOnlineReport(players, ExitFromSessionReport);
    				
		        	Destroy(tableView);
		        	tableView = null;
		        }else{
    				LeaveRoom();
    			}
    		}else if(flowCode==1){
		        // scores follow players order, so index 0 is the local player.
		        int[] scores = new int[4];
		        for(int i=0;i<4;i++){
		        	if(gameClient.mj13Game.gameScores.ContainsKey(players[i]))
			        	scores[i] = gameClient.mj13Game.gameScores[players[i]];
			        else
			        	scores[i] = 0;
		        }
				reportView = gameObject.AddComponent<GameReportView>();
			    int rule = numGames/4%4;

			    reportView.ShowReport_online(rule, numGames, GameMode.GAME_MODE_ONLINE, deltaPoint, players, scores, NextGame);
				
		        Destroy(tableView);
        		tableView = null;            
        		isReportOn = true;
			    
			}
    	}
  
  		/// <summary>
  		/// Game report callback. exitCode 0 leaves the room, or shows the session report on the
  		/// last game, and returns; any other value carries on toward the next game.
  		/// </summary>
  		void NextGame(int exitCode){//0:next, 1:exit
    		Debug.Log("NextGame,exitCode=" + exitCode);

			if(exitCode==0){

				if(numGames == MATCH_GAMES-1){
	    				isSessionOver = true;
	    				sessionReport = gameObject.AddComponent<SessionReportView>();
	    				sessionReport.StartOnlineReport(players, ExitFromSessionReport);
		    			Destroy(reportView);
		    			reportView = null;
		    			isReportOn = false;					
				}else
					LeaveRoom();
				return;
				}

			// Fewer room members than humans who started means someone left; with games still to
			// play the session cannot go on, so the departed names are listed in a quit dialog.
			if(gameClient.CurrentRoom.Players.Count < photonPlayerToMJPlayer.Count && numGames+1 < MATCH_GAMES){
				String message = "玩家";
				// Starts from every human seat and removes those still in the room; whoever
				// remains has left.
				List<PlayerEntity> gone = new List<PlayerEntity>(photonPlayerToMJPlayer.Values);
				foreach(ExitGames.Client.Photon.LoadBalancing.Player p in gameClient.CurrentRoom.Players.Values){
					gone.Remove(photonPlayerToMJPlayer[p.ID]);
				}
				for(int i=0;i<gone.Count;i++){
					if(i!=0)
						message += ",";
					message += gone[i].username;
				}
				message += "已離開，遊戲結束。";
				quitDialog = new DialogView(message, DialogCallback, false, true);
			}else if(numGames == MATCH_GAMES-1){
				isSessionOver = true;
				sessionReport = gameObject.AddComponent<SessionReportView>();
				sessionReport.StartOnlineReport(players, ExitFromSessionReport);
			}else{
	    		// Otherwise the next game is prepared: the point gain is reset, dicing starts, and
	    		// the start handshake reopens with an empty startActions.
	    		deltaPoint = 0;
				dicingView = gameObject.AddComponent<DicingView>();
				dicingView.StartDiceNextGame(numGames, players, DicingComplete);
		    	
				waitForStart = true;
		    	startActions.Clear();
	    		
	    		// exitCode is never 0 at this point, so the vote is always cast: the master
	    		// records NEXT_GAME for itself in nextActions and other clients raise event 15,
	    		// which the master collects in OnMJCommandReceived.
	    		if(exitCode!=0)
        		if(gameClient.LocalPlayer.IsMasterClient){
		        	nextActions.Add(players[0], new MJCommand(MJAction.NEXT_GAME, null));
		        }else{
		        	gameClient.loadBalancingPeer.OpRaiseEvent(15, null, true, new RaiseEventOptions() { CachingOption = EventCaching.AddToRoomCache });
		        }
			}
    		
   			// Every path except exitCode 0 ends by removing the game report.
   			Destroy(reportView);
        	reportView = null;
        	isReportOn = false;
    	}

    	/// <summary>
    	/// Closing the session report always leaves the room.
    	/// </summary>
    	void ExitFromSessionReport(){
    		Destroy(sessionReport);
    		sessionReport = null;
    		LeaveRoom();
    	}
    
    	/// <summary>
    	/// Only the quit dialog has an effect, and any of its buttons leaves the room; the loading
    	/// dialog is cleared by Update instead.
    	/// </summary>
    	void DialogCallback(DialogView dialog, int button){
			if(dialog == quitDialog){
				LeaveRoom();
				quitDialog = null;
			}
    	}			

		/// <summary>
		/// Single outlet for moves made on this client, by the local human through the table view
		/// or by an AI agent. The move is broadcast first, with the action code as event code and
		/// card indexes as bytes, then applied here, since by default Photon does not deliver a
		/// raised event back to its sender.
		/// </summary>
		void ProcessCommand(PlayerEntity sender, MJCommand command)
		{
			Debug.Log("ProcessCommand:" + command.actionCode + ",sender=" + sender.username);
			
			// Receivers map Sender back with GetPlayerById; an AI's userid equals its seat
			// entity's userid, so AI moves resolve to the right seat.
			Hashtable content = new Hashtable();
			content[MJ13ParameterCode.Sender] = sender.userid;
			if(command.actionCards != null){
				byte[] cards = new byte[command.actionCards.Count];
				for(int i=0;i<command.actionCards.Count;i++){
					cards[i] = (byte)command.actionCards[i].index;
				}
				content[MJ13ParameterCode.ActionCards] = cards;
			}
			  Debug.Log("calling OpRaiseEvent... on gameClient="+gameClient);
			  
	         // AddToRoomCache keeps the event in the room cache, so clients joining later are sent
	         // it as well.
	         gameClient.loadBalancingPeer.OpRaiseEvent((byte)command.actionCode, content, true, new RaiseEventOptions() { CachingOption = EventCaching.AddToRoomCache });
			
			switch(command.actionCode)
			{
			// An AI discard is recorded against its seat entity through aiMap. The discard opens a
			// new claim round: actions is emptied and waitForAction set, and on the master every
			// other AI agent is shown the tile and asked to answer after a random delay.
			case MJAction.MJ_PLAY:
				PlayerEntity gamePlayer;
				if(sender is AIPlayer){
					gamePlayer = aiMap[sender];
				}else
					gamePlayer = sender;
				TransferedCard discarded = new TransferedCard(gamePlayer, command.actionCards[0]);
				gameClient.mj13Game.discarded = discarded;
				gameClient.mj13Game.discardCounter++;
				waitForAction = true;
				actions.Clear();
				
				if(gameClient.LocalPlayer.IsMasterClient){
					foreach(PlayerEntity p in players){
						if(p.aiAgent != null && p.aiAgent.aiPlayer != sender){
							Debug.Log("p.aiAgent for : " + p.username);
							p.aiAgent.MJPlay(discarded);
							p.aiAgent.PromptActionRandomDelay(discarded);
						}
					}
				}
				
				tableView.MJPlay(discarded);			
				break;
				
			// Claims on the current discard are stored per seat entity and settled by Update once
			// three are in. The sender is either the local human at players[0] or an AI, whose
			// seat entity comes from aiMap.
			case MJAction.MJ_CHOW:
			case MJAction.MJ_PONG:
			case MJAction.MJ_WIN:
			case MJAction.MJ_PASS:
			case MJAction.MJ_PENDING_CHOW:
				if(sender.Equals(players[0])){
					actions[players[0]] = command;
				} else {
					actions[aiMap[sender]] = command;
				}
				break;
				
			// A kong is told apart by card count: three cards claim the discard and wait in
			// actions like other claims, one card joins the player's matching exposed triple, and
			// four form a concealed kong. The last two are settled at once by the master, which
			// confirms with event 12 and draws a replacement with Pick.
			case MJAction.MJ_KONG:
				if(gameClient.LocalPlayer.IsMasterClient){
					if(command.actionCards.Count==3){
						if(sender.Equals(players[0]))
							actions.Add(players[0], command);
						else{
							Debug.Log("aiMap[ sender]=" + aiMap[sender].username);
							actions.Add(aiMap[sender], command);
						}
					}else{
						// seat is the 0-based list index of the konging seat, stored on the card
						// that completes the set.
						int seat = GetLocalSeat(sender==players[0]? players[0] : aiMap[sender])-1;
						tableView.CallAction(sender==players[0]? players[0] : aiMap[sender], command);
						
						// Kong cards leave the hand before they are laid down, and onKonging is
						// set ahead of the replacement draw.
						sender.currentHand.onKonging = true;
						foreach(Card c in command.actionCards)
							sender.currentHand.myCards.Remove(c);
						
						if(command.actionCards.Count==1){
							command.actionCards[0].player = seat;
							// Only the first triple of the same card type receives the fourth
							// card.
							foreach(List<Card> lc in sender.currentHand.tricks){
								if(Card.IsTriple(lc) && lc[0].GetCardType()==command.actionCards[0].GetCardType()){
									lc.Add(command.actionCards[0]);
									break;
								}
							}
						}else{
							command.actionCards.Last().player = seat;
							sender.currentHand.tricks.Add(command.actionCards);
							
							// A four-card kong is marked hidden and is also listed in hideKongs.
							foreach(Card c in command.actionCards)
								c.hidden = true;
							sender.currentHand.hideKongs.Add(command.actionCards);
						}

	    				Hashtable content2 = new Hashtable();
						content2[MJ13ParameterCode.Sender] = sender.userid;
						byte[] cards = new byte[command.actionCards.Count];
						for(int i=0;i<command.actionCards.Count;i++)
							cards[i] = (byte)command.actionCards[i].index;
						content2[MJ13ParameterCode.ActionCards] = cards;
						  Debug.Log("Sending MJ_CONF_KONG");
				         gameClient.loadBalancingPeer.OpRaiseEvent(12, content2, true, new RaiseEventOptions() { CachingOption = EventCaching.AddToRoomCache });
				         
				        // Pick draws for playerToMakeThisTurn, so the turn must already be with
				        // the konging seat.
				        Pick();
					}
				}else{
					// A non-master keeps only a three-card kong claim; the broadcast above lets
					// the master decide it.
					if(command.actionCards.Count==3){
						actions[players[0]] = command;
					}
				}
				break;
				
			// Self-draw wins are scored only by the master; other clients apply the result from
			// event 14.
			case MJAction.MJ_SELFDRAW:
				if(gameClient.LocalPlayer.IsMasterClient){
					if(sender == players[0])
						SelfDraw(players[0], command);
					else{
						SelfDraw(aiMap[sender], command);
					}
				}
				break;
			}
		}
		
		/// <summary>
		/// Master-side scoring of a self-drawn win: marks the winning tile, scores the hand, sets
		/// every seat's game score, updates records, broadcasts event 14 with the breakdown and
		/// totals, posts the result and opens the next-game vote.
		/// </summary>
		void SelfDraw(PlayerEntity winner, MJCommand command){
			// When no tile is recorded as just picked, the last card of the hand is taken as the
			// winning tile.
			if(winner.currentHand.picked==null){
				winner.currentHand.picked  = winner.currentHand.myCards.Last(); 
			}
			
			winner.currentHand.picked.win = true;
			
			int iwinner = GetLocalSeat(winner) - 1;
			winner.currentHand.picked.player = iwinner;
			
	        // me_round counts seats from the dealer to the winner with NextPlayer: 0 when the
	        // dealer wins, at most 3.
	        int me_round = 0;
			PlayerEntity p1 = dealer;
			for(int i=0;i<4;i++){
				if(p1==winner){
					break;
				}
				me_round++;
				p1 = NextPlayer(p1);
			}

			int rule = numGames/4%4;
	
			tableView.CallAction(winner, command);
	        List<ScoreElement> scoreElements = gameClient.mj13Game.Scoring(winner, me_round, rule);
	        int scores = gameClient.mj13Game.CountPoints(scoreElements);
	        print("scores=" + scores);
			// deltaPoint, the local player's point gain, is set only when the local player wins.
			// Example: 5 counted points give 5, doubled to 10; 15 points are capped to 13 and give
			// 20, doubled to 40.
			if(winner==players[0]){
				deltaPoint = scores;
			}
	        if(scores>=13){
	        	scores = 13;
	        	if(winner==players[0]){
	        		deltaPoint = 20;
	        	}
	        }			
	        if(winner==players[0]){
				deltaPoint *= 2;
	        	((Player)winner).point += deltaPoint;
	        }
			
			// Each of the three other seats pays score and the winner collects three times it,
			// looked up from the capped count.
			int score = MJ13Game.SCORE_UNIT * HKMahjongGame.HK_POINTS_TABLE[scores, 1];
			for(int i=0;i<4;i++){
				gameClient.mj13Game.gameScores[players[i]] = players[i]==winner? score * 3 : -score;
			}
			
			// Record scores may not go below zero. A seat whose record would turn negative pays
			// only what it had, and the shortfall comes out of the winner's gain. Example: score
			// 100 and a seat holding 40 ends at 0 with game score -40, total is -60, and the
			// winner's +300 becomes +240.
			int total = 0;
			for(int i=0;i<4;i++){
				Record currentRecord = players[i].currentRecord;
				currentRecord.matches++;
				currentRecord.score += gameClient.mj13Game.gameScores[players[i]];
				if(currentRecord.score<0){
					total += currentRecord.score;
					gameClient.mj13Game.gameScores[players[i]] -= currentRecord.score;
					currentRecord.score = 0;
				}
			}
			
			gameClient.mj13Game.gameScores[winner] += total;
			players[iwinner].currentRecord.score += total;
			
			for(int i=0;i<4;i++){
				Record sessionRecord = players[i].sessionRecord;
				sessionRecord.score += gameClient.mj13Game.gameScores[players[i]];
				sessionRecord.matches++;
			}
			
			// iwinner is the winner's list index, so players[iwinner] is the winner.
			players[iwinner].currentRecord.selfDraws++;
			players[iwinner].sessionRecord.selfDraws++;
			
			players[iwinner].currentRecord.wins++;
			players[iwinner].sessionRecord.wins++;
			
			foreach(ScoreElement s in scoreElements){
				players[iwinner].currentRecord.fanCounter[(int)s.id]++;
			}
			
			// scores was capped at 13 above; counting again gives the uncapped total for the
			// WinHand and event 14, and receivers cap it themselves.
			scores = gameClient.mj13Game.CountPoints(scoreElements);
			
			WinHand wh = new WinHand();
			wh.score = scores;
			wh.scoreElements = scoreElements;
			wh.tricks = players[iwinner].currentHand.tricks;
			wh.cards = players[iwinner].currentHand.myCards;
			wh.flowers = players[iwinner].currentHand.myFlowers;
			
			// Removing then re-adding moves the winning tile to the end of the hand.
			players[iwinner].currentHand.myCards.Remove(winner.currentHand.picked);
			players[iwinner].currentHand.myCards.Add(winner.currentHand.picked);
			
			Hashtable content2 = new Hashtable();
			
			content2[MJ13ParameterCode.Sender] = players[0].userid;
			content2[MJ13ParameterCode.Winner] = winner.userid;
			content2[MJ13ParameterCode.Point] = scores;
			
			// Score elements travel as three bytes each, id then point then param, and receivers
			// unpack them in that order, so every value must fit in a byte.
			byte[] bScoreElements = new byte[scoreElements.Count*3];
			int ibse = 0;
			foreach(ScoreElement s in scoreElements){
				bScoreElements[ibse++] = (byte)s.id;
				bScoreElements[ibse++] = (byte)s.point;
				bScoreElements[ibse++] = (byte)s.param;
			}
			content2[MJ13ParameterCode.ScoreElements] = bScoreElements;
			
			// Both arrays follow the master's own players order, starting with the master at index
			// 0; receivers walk from the master's seat with PrevPlayer to line them up.
			int[] gameScores = new int[4];
			int[] serverScores = new int[4];
			int iss = 0;
	        foreach(PlayerEntity p in players){
	        	gameScores[iss] = gameClient.mj13Game.gameScores[p];
	        	serverScores[iss] = p.currentRecord.score;
	        	iss++;
	        }
			content2[MJ13ParameterCode.GameScores] = gameScores;
			content2[MJ13ParameterCode.TotalScores] = serverScores;
			
			Debug.Log("Sending MJ_CONF_SELFDRAW");
			gameClient.loadBalancingPeer.OpRaiseEvent(14, content2, true, new RaiseEventOptions() { CachingOption = EventCaching.AddToRoomCache });

			// GameResultJSON also posts the result to the report service, so this log line is what
			// reports the game; result 2 marks a self-draw among its callers.
			Debug.Log            ("GameResult=" + GameResultJSON(2, winner, null, wh.MakeJSONNode()).ToString());
			
			tableView.ShowScore(scoreElements);
			// The winner holds the turn after the game; on the master the next-game vote starts
			// from an empty nextActions.
			MoveUserTurnTo(winner);
			gameClient.mj13Game.isGameover = true;
			if(numGames==MATCH_GAMES-1){
				isSessionOver = true;
			}
			
			if(gameClient.LocalPlayer.IsMasterClient){
				nextActions.Clear();
				waitForNext = true;
			}			
		}
		
		/// <summary>
		/// 1-based position in this client's players list; a player not in the list gives 0.
		/// </summary>
		int GetLocalSeat(PlayerEntity player)
		{
			return players.IndexOf(player)+1;
		}

		/// <summary>
		/// Converts a list position to the master-relative seat by counting up from localPlayerSeat
		/// and wrapping 4 to 1. Example: localPlayerSeat 3 and a player at index 2 give 3, 4, then
		/// 1. A player not in the list comes back as localPlayerSeat.
		/// </summary>
		int GetSeat(PlayerEntity player)
		{
			int seat = localPlayerSeat;
			for(int i=0;i<4;i++)
			{
				if(player == players[i])
					return seat;
				seat++;
				if(seat==5)
					seat = 1;
			}
			
			return seat;
		}
		
		/// <summary>
		/// Handles every Photon event from other clients. Events with content are attributed by
		/// their Sender userid, others such as Leave by actor number. Leave is handled first; every
		/// other code applies a move or a control message, with the master acting as referee for
		/// claims, kongs, self-draws and the start and next-game votes.
		/// </summary>
		void OnMJCommandReceived(EventData photonEvent)
		{
			Hashtable content = null;
			byte code = photonEvent.Code;
			PlayerEntity encoderPlayer;
			if(photonEvent.Parameters.ContainsKey(ParameterCode.CustomEventContent))
			{
				content = photonEvent.Parameters[ParameterCode.CustomEventContent] as Hashtable;
				encoderPlayer = GetPlayerById((String)content[(byte)MJ13ParameterCode.Sender]);
				print("player 1 id = " + encoderPlayer.userid);
				print ("player 1 username = " + encoderPlayer.username);
			}
			else
			{
				encoderPlayer = photonPlayerToMJPlayer[(int)photonEvent.Parameters[ParameterCode.ActorNr]];
				print("player 2 id = " + encoderPlayer.userid);
				print ("player 2 username = " + encoderPlayer.username);
			}
			
			// A player left. Nothing happens once the session is over; otherwise the message names
			// each departed human, skipping AI ids, and the reaction depends on the phase of play.
			if(code == EventCode.Leave)
			{
				int[] pList = (int[])photonEvent.Parameters[ParameterCode.ActorList];
				if(pList!=null){
					for(int i=0;i<pList.Length;i++){
						print ("pList[" + i + "]=" + pList[i]);
					}
				}
				if(isSessionOver)
					return;
				
				debugString += "LeaveEvent:" + encoderPlayer.username;
				string message = Root.language==Root.LANGUAGE_ZH_CHT? "玩家" : "Player: ";
				// The departed are the seats matched by no current room member; AI seats stay in
				// the list and are skipped by their "ai" prefix.
				List<PlayerEntity> gone = new List<PlayerEntity>(players);
				foreach(ExitGames.Client.Photon.LoadBalancing.Player p in gameClient.CurrentRoom.Players.Values){
					gone.Remove(photonPlayerToMJPlayer[p.ID]);
				}
				bool flag = true;
				for(int i=0;i<gone.Count;i++){
					if(gone[i].userid.StartsWith("ai"))
						continue;
					if(!flag)
						message += ",";
					message += gone[i].username;
					flag = false;
				}
				message += Root.language==Root.LANGUAGE_ZH_CHT? "已離開，遊戲結束。" : " left, game is over.";
				print ("EventCode.Leave:" + message);
				
				// During dicing, the dicing view reports the departure itself, on every client.
				if(dicingView != null){
					dicingView.PlayerLeave(message);
					return;
				}
				// From here on only the master acts.
				if(!gameClient.LocalPlayer.IsMasterClient)
					return;
				// Between games with the report open, or while waiting to start with only the
				// master left, the session ends through a quit dialog.
				if(!isSessionOver && gameClient.mj13Game.isGameover && isReportOn){
		    		quitDialog = new DialogView(message, DialogCallback, false, true);
					return;
				}
				if(!isSessionOver && gameClient.CurrentRoom.Players.Count == 1 && waitForStart){
					quitDialog = new DialogView(message, DialogCallback, false, true);
					return;
				}
				if(isSessionOver)
					return;
				
				// Otherwise the master hands the seat to a new AI agent: a clone of the first
				// scoring profile takes the departed player's userid and hand, so lookups by
				// userid still find the same seat.
				AIPlayer aiPlayer = HKMahjong.Instance.scoringAIProfiles[0].Clone();
				aiPlayer.userid = encoderPlayer.userid;
				aiPlayer.username = aiPlayer.username + "-agentFor_" + encoderPlayer.username;
				aiPlayer.currentHand = encoderPlayer.currentHand;
				aiMap[aiPlayer] = encoderPlayer;
				
	    		AIAgent aiAgent = gameObject.AddComponent<AIAgent>();
				aiPlayer.aiAgent = aiAgent;
				encoderPlayer.aiAgent = aiAgent;
				
				int rule = numGames/4%4 + 1;
				
				// The agent keeps the departed player's list position as its seat.
				int seat = players.IndexOf(encoderPlayer)+1;
				aiAgent.StartAgent(aiPlayer, seat, rule, GetLocalSeat(dealer), gameClient.mj13Game.gameDeck,PrevPlayer(encoderPlayer),ProcessCommand);
				aiAgent.enabled = true;
		    	if(waitForStart){
		    		startActions[encoderPlayer] = new MJCommand(MJAction.GAME_START, null);
		    		return;
		    	}
		    	
	    		Debug.Log("this.waitForAction="+this.waitForAction);
				if(waitForAction){
					Debug.Log("actions.length="+this.actions.Count);
					foreach(PlayerEntity player in actions.Keys){
						Debug.Log("action for " + player.username + " = " + actions[player].actionCode);
					}
					if(!actions.ContainsKey(encoderPlayer))
						actions[encoderPlayer] = new MJCommand(MJAction.MJ_PASS, null);
					else if(actions[encoderPlayer].actionCode == MJAction.MJ_PENDING_CHOW){
						actions[encoderPlayer] = new MJCommand(MJAction.MJ_PASS, null);
					}
					return;
				}
				
    			Debug.Log("playerToMakeThisTurn=" + playerToMakeThisTurn.username);
    			if(playerToMakeThisTurn == encoderPlayer){
					encoderPlayer.aiAgent.PromptPlayRandomDelay();
				}
				return;
			}
			
			Debug.Log("OnMJCommandReceived,player=" + encoderPlayer);
			Debug.Log("OnMJCommandReceived,player.username=" + encoderPlayer.username);
			// Fallback attribution by the ActorNr entry inside the content.
			if(encoderPlayer == null)
				encoderPlayer = photonPlayerToMJPlayer[(int)content[ParameterCode.ActorNr]];
			
			// Card indexes arrive as bytes, and the game model turns them back into the sender's
			// Card objects.
			List<Card> passedCards = null;
			if(content != null && content.ContainsKey((byte)MJ13ParameterCode.ActionCards)){
				passedCards = new List<Card>();
				byte[] c = (byte[]) content[(byte)MJ13ParameterCode.ActionCards];
				passedCards = gameClient.mj13Game.GetCards(encoderPlayer, c);
			}//cards passed are indexies
			
			switch (photonEvent.Code)
			{
			// Event 24 announces one AI seat with its 1-based seat number and profile name. The AI
			// is rebuilt here from the matching profile and bound to deal slot seat-1; the name
			// must exist in scoringAIProfiles.
			case 24:
			{
				int seat = (int)content[(byte)MJ13ParameterCode.Seat];
				Player p = new Player(false);
				p.currentHand = new MJHand();
			    p.currentHand.myCards = gameClient.mj13Game.cardsForPlayer[seat-1];
			    p.currentHand.myFlowers = gameClient.mj13Game.flowersForPlayer[seat-1];
				string aiUsername = (string)content[(byte)MJ13ParameterCode.Username];
				AIPlayer aiPlayer = null;
				foreach(AIPlayer scoringAI in HKMahjong.Instance.scoringAIProfiles){
					if(scoringAI.username.Equals(aiUsername)){
						aiPlayer = scoringAI;
						break;
					}	
				}
				aiPlayer.currentHand = p.currentHand;
				p.imageFile = aiPlayer.imageFile;
		    	p.photo = Root.LoadImage(p.imageFile);
				p.username = aiPlayer.username;
				p.userid = "ai_" + aiPlayer.aiId;
				p.gender = aiPlayer.gender;
				aiPlayer.userid = p.userid;
				aiMap[aiPlayer] = p;
							
		    	AIAgent aiAgent = gameObject.AddComponent<AIAgent>();
				aiPlayer.aiAgent = aiAgent;
				p.aiAgent = aiAgent;
				
				agentToAIPlayer[aiAgent] = aiPlayer;
				// Once humans plus AIs make four, the roster is rebuilt in master order (humans
				// from the master with GetNext, then AIs) and rotated so the local player comes
				// first. Example: localPlayerSeat 2 and master order [M, L, A1, A2] give players
				// [L, A1, A2, M].
				if(gameClient.CurrentRoom.Players.Count + agentToAIPlayer.Count == 4){
					PlayerEntity[] ts = new PlayerEntity[4];
	    			ExitGames.Client.Photon.LoadBalancing.Player gamePlayer = gameClient.CurrentRoom.Players[gameClient.CurrentRoom.MasterClientId];
	    
	    			int index = 0;
	    			for(int i=0;i<gameClient.CurrentRoom.Players.Count;i++){
	    				ts[index] = photonPlayerToMJPlayer[gamePlayer.ID];
	    				gamePlayer = gamePlayer.GetNext();
	    				index++;
	    			}
	    
	    			foreach(KeyValuePair<AIAgent, AIPlayer> kv in agentToAIPlayer){
	    				ts[index++] = aiMap[kv.Value];
	    			}
	    			
	    			index = localPlayerSeat - 1;
	    			players.Clear();
	    			for(int i=0;i<4;i++){
	    				players.Add(ts[index++]);
	    				index %= 4;
	    				print("players[" + i + "]=" + players[i].username + ",userid=" + players[i].userid);
	    			}
	    
	    			// AI seat numbers start after the humans, as on the master.
	    			int aiSeat = gameClient.CurrentRoom.Players.Count+1;
	    			int rule = numGames/4%4 + 1;
	    			foreach(KeyValuePair<AIAgent, AIPlayer> kv in agentToAIPlayer){
	    				AIAgent agent = kv.Key;
	    				agent.StartAgent(kv.Value, aiSeat++, rule, GetLocalSeat(dealer), gameClient.mj13Game.gameDeck, PrevPlayer(aiMap[kv.Value]), ProcessCommand);
						agent.enabled = true;
	    			}
	    			
					foreach(PlayerEntity player in players){
				    	if(player.currentRecord == null){
				    		player.currentRecord = new Record();
				    		player.currentRecord.score = HKMahjong.INITIAL_ONLINE_SCORE;
				    	}
				    	Debug.Log("p1:" + player.username + " currentRecord.score=" + player.currentRecord.score);
				    	
				    	player.sessionRecord = new Record();
				    }
				
					// Dicing starts here only if the loading wait has already ended; otherwise
					// Update starts it when the wait ends, now that four seats are known.
					if(!waitForGameData){
						dicingView = gameObject.AddComponent<DicingView>();
						dicingView.StartDice_online(players, DicingComplete);
					}
				}				
				break;
			}
				
			// Event 1 is a discard from another client. It is ignored after the game ends;
			// otherwise it opens a claim round as MJ_PLAY does in ProcessCommand, and on the
			// master every AI agent is asked to answer.
			case 1:
			{
				Debug.Log("(string) content[(byte)MJ13ParameterCode.Sender]=" + (string) content[(byte)MJ13ParameterCode.Sender]);
				if(gameClient.mj13Game.isGameover){
					print("Error:play card after game is over");
					return;
				}
				
				actions.Clear();
				
				byte[] cards = (byte[])content[(byte)MJ13ParameterCode.ActionCards];
				if(cards.Length>0){
					Debug.Log("cards[0]=" + cards[0]);
					
					waitForAction = true;
					if(!gameClient.LocalPlayer.IsMasterClient)
						MoveUserTurnTo(encoderPlayer);
					
					// The game model resolves the index to a card of the sender's hand; a null
					// result stops here after printing that hand.
					Card c = gameClient.mj13Game.MJPlay(encoderPlayer, cards[0]);
					if(c==null){
						Card.Print(encoderPlayer.currentHand.myCards);
						return;
					}
					c.Print();
					// card.player holds the discarder's 0-based list index on this client.
					c.player = GetLocalSeat(encoderPlayer)-1;
					
					TransferedCard tc = new TransferedCard(encoderPlayer, c);
					gameClient.mj13Game.discarded = tc;
					gameClient.mj13Game.discardCounter++;
					
					tableView.MJPlay(tc);
					
					if(gameClient.LocalPlayer.IsMasterClient){
						foreach(PlayerEntity p in players){
							if(p.aiAgent != null){
								p.aiAgent.MJPlay(tc);
								p.aiAgent.PromptActionRandomDelay(tc);
							}
						}
					}
				}				
				break;
			}
				
			// Event 8 is a draw sent by the master's Pick. It ends any claim round, records the
			// tile as just picked, and prompts the local player when the draw is theirs; the turn
			// is moved only on non-master clients, since on the master Pick already holds it.
			case 8:
			{
				waitForAction = false;
				
				byte[] index = (byte[])content[(byte)MJ13ParameterCode.ActionCards];
				Card cardPicked = gameClient.mj13Game.MJPick(encoderPlayer, index[0]);
				encoderPlayer.currentHand.picked = cardPicked;
				
				if(!gameClient.LocalPlayer.IsMasterClient)
					MoveUserTurnTo(encoderPlayer);
				
	        	tableView.MJPick(encoderPlayer);
				if(encoderPlayer == players[0]){
					Debug.Log("My Turn!");
					tableView.PromptPlay();
				}
				break;
			}
	
			// These five codes are answers to the current discard; each is stored for the master's
			// resolution and replaces any earlier answer from the same seat.
			case 2:
			case 3:
			case 5:
			case 7:
			case 9:
			{
				MJCommand command = new MJCommand((MJAction)photonEvent.Code, passedCards);
				actions[encoderPlayer] = command;
				break;
			}
			
			// Event 4 is a kong from another client, settled on the master as in the MJ_KONG
			// branch of ProcessCommand: three cards wait as a claim, one or four are laid down and
			// confirmed with event 12 followed by Pick.
			case 4:
			{
				if(gameClient.LocalPlayer.IsMasterClient){
					MJCommand command = new MJCommand((MJAction)photonEvent.Code, passedCards);
					
					if(passedCards.Count==3){
						// actions.Add throws if this seat has already answered in the round.
						actions.Add(encoderPlayer, command);
					}else{
                        tableView.CallAction(encoderPlayer, command);
                        
						encoderPlayer.currentHand.onKonging = true;
						foreach(Card c in passedCards)
							encoderPlayer.currentHand.myCards.Remove(c);
						
						if(passedCards.Count==1){
							passedCards[0].player = GetLocalSeat(encoderPlayer) - 1;
							foreach(List<Card> lc in encoderPlayer.currentHand.tricks){
								if(Card.IsTriple(lc) && lc[0].GetCardType()==passedCards[0].GetCardType()){
									lc.Add(passedCards[0]);
									break;
								}
							}
						}else{
							passedCards.Last().player = GetLocalSeat(encoderPlayer) - 1;
							encoderPlayer.currentHand.tricks.Add(passedCards);
							
							foreach(Card c in passedCards)
								c.hidden = true;
							encoderPlayer.currentHand.hideKongs.Add(passedCards);
						}

	    				Hashtable content2 = new Hashtable();
						content2[MJ13ParameterCode.Sender] = encoderPlayer.userid;
						byte[] cards = new byte[passedCards.Count];
						for(int i=0;i<passedCards.Count;i++)
							cards[i] = (byte)passedCards[i].index;
						content2[MJ13ParameterCode.ActionCards] = cards;
						
						Debug.Log("Sending MJ_CONF_KONG");
				         gameClient.loadBalancingPeer.OpRaiseEvent(12, content2, true, new RaiseEventOptions() { CachingOption = EventCaching.AddToRoomCache });
				         
				        Pick();

					}
				}else{
					if(passedCards.Count==3){
						MJCommand command = new MJCommand((MJAction)photonEvent.Code, passedCards);
						actions[encoderPlayer] = command;
					}
				}
				
				break;
			}
				
			// Event 6 is a self-draw claim, which the master scores in SelfDraw.
			case 6:
			{
				if(gameClient.LocalPlayer.IsMasterClient){
					MJCommand command = new MJCommand((MJAction)photonEvent.Code, passedCards);
					SelfDraw(encoderPlayer, command);
				}
				break;
			}
			
			// Event 11 confirms a pong: the sender's cards plus the current discard become an
			// exposed set, the discard is cleared, and the turn moves to the claimer with no draw.
			case 11:
			{
				waitForAction = false;
				tableView.CallAction(encoderPlayer, new MJCommand(MJAction.MJ_PONG, passedCards));
				
				foreach(Card c in passedCards)
					encoderPlayer.currentHand.myCards.Remove(c);

				passedCards.Add(gameClient.mj13Game.discarded.card);
				encoderPlayer.currentHand.tricks.Add(passedCards);
				encoderPlayer.currentHand.pongs.Add(passedCards);

				gameClient.mj13Game.discarded = null;
					
				MoveUserTurnTo(encoderPlayer);
				if(encoderPlayer == players[0]){
					Debug.Log("My Turn!");
					tableView.PromptPlay();
				}
				break;
			}
			
			// Event 12 confirms a kong, told apart by card count as on the master: three cards
			// take the discard, one joins the matching triple, four are laid down hidden. No draw
			// happens here; the master's own event 8 follows.
			case 12:
			{
				waitForAction = false;
				List<Card> cards2 = passedCards;
				
				tableView.CallAction(encoderPlayer, new MJCommand(MJAction.MJ_KONG, cards2));
				foreach(Card c in cards2)
					encoderPlayer.currentHand.myCards.Remove(c);

				encoderPlayer.currentHand.onKonging = true;
				if(cards2.Count==3){
					cards2.Add(gameClient.mj13Game.discarded.card);
					encoderPlayer.currentHand.tricks.Add(cards2);
					encoderPlayer.currentHand.kongs.Add(cards2);
				}else if(cards2.Count==1){
					cards2[0].player = GetLocalSeat(encoderPlayer) - 1;
					foreach(List<Card> lc in encoderPlayer.currentHand.tricks){
						if(Card.IsTriple(lc) && lc[0].GetCardType()==cards2[0].GetCardType()){
							lc.Add(cards2[0]);
							break;
						}
					}
				}else if(cards2.Count==4){
					cards2.Last().player = GetLocalSeat(encoderPlayer) - 1;
					encoderPlayer.currentHand.tricks.Add(cards2);
					
					foreach(Card c in cards2)
						c.hidden = true;
					encoderPlayer.currentHand.hideKongs.Add(cards2);
				}
				
				gameClient.mj13Game.discarded = null;
				MoveUserTurnTo(encoderPlayer);
				break;
			}
				
			// Event 10 confirms a chow. The discard is inserted as the second card of the set, and
			// the last card takes the discard's player value.
			case 10:
			{
				waitForAction = false;
				tableView.CallAction(encoderPlayer, new MJCommand(MJAction.MJ_CHOW, passedCards));
				
				foreach(Card c in passedCards)
					encoderPlayer.currentHand.myCards.Remove(c);

				List<Card> chowCards = passedCards;
				chowCards.Last().player = gameClient.mj13Game.discarded.card.player;
				chowCards.Insert(1, gameClient.mj13Game.discarded.card);
				encoderPlayer.currentHand.tricks.Add(chowCards);
				encoderPlayer.currentHand.chows.Add(chowCards);

				gameClient.mj13Game.discarded = null;
				
				MoveUserTurnTo(encoderPlayer);
				if(encoderPlayer == players[0]){
					Debug.Log("My Turn!");
					tableView.PromptPlay();
				}
				break;
			}
	
			// Event 13 ends a game. With Winner present it is a win on a discard carrying the
			// breakdown and both score arrays; without it the wall ran out and the game is drawn,
			// which still gives the local player one point.
			case 13:
			{
				waitForAction = false;
				actions.Clear();

				foreach(PlayerEntity p in players){
	        		p.currentRecord.matches++;
	        		p.sessionRecord.matches++;
	        	}
				
				// Hands of seats 1 to 3 are sorted before they are shown.
				for(int i=1;i<4;i++){
					players[i].currentHand.myCards.Sort(new CardOrder());
				}
	        		
				if(content.ContainsKey((byte)MJ13ParameterCode.Winner)){
					PlayerEntity winner = GetPlayerById((String) content[(byte)MJ13ParameterCode.Winner]);					
					print("winner=" + winner.username);
					winner.currentRecord.wins++;
					winner.sessionRecord.wins++;
					
					PlayerEntity loser = GetPlayerById((String) content[(byte)MJ13ParameterCode.Loser]);					
					print("loser=" + loser.username);
					loser.currentRecord.losses++;
					loser.sessionRecord.losses++;
					
					// The winning discard is marked and moved to the end of the winner's hand, as
					// the master did in LookForUserAction.
					winner.currentHand.myCards.Remove(gameClient.mj13Game.discarded.card);
					gameClient.mj13Game.discarded.card.win = true;
					winner.currentHand.myCards.Add(gameClient.mj13Game.discarded.card);
					
			        tableView.CallAction(winner, new MJCommand(MJAction.MJ_WIN, null));
	        
	        // The local point gain follows the master's cap but is not doubled for a win on a
	        // discard. Example: 8 points give 8; 14 points give 20.
	        int scores = (int) content[(byte)MJ13ParameterCode.Point];
	        print("scores=" + scores);
			if(winner==players[0]){
				deltaPoint = scores;
			}
	        if(scores >= 13){
	        	scores = 13;
	        	if(winner==players[0]){
	        		deltaPoint = 20;
	        	}

	        }
	        if(winner==players[0]){
	        	((Player)winner).point += deltaPoint;
	        }

	        List<ScoreElement> scoreElements = new List<ScoreElement>();
	        byte[] elements = (byte[]) content[(byte)MJ13ParameterCode.ScoreElements];
	        int index = 0;
	        // Unpacks three bytes per element in the order the master packed them.
	        for(int i=0;i<elements.Count()/3;i++){
	        	ScoreElement e = new ScoreElement();
	        	e.id = (HKMahjongScoring)elements[index++];
	        	e.point = elements[index++];
	        	e.param = elements[index++];
				scoreElements.Add(e);
			}
	        
	        int[] gameScores = ((int[]) content[(byte)MJ13ParameterCode.GameScores]);
	        int[] totalScores = ((int[]) content[(byte)MJ13ParameterCode.TotalScores]);
	        
	        // The arrays are in the master's list order, starting with the master; walking from
	        // the master's seat with PrevPlayer (one index up, wrapping) visits the same seats on
	        // this client's rotated list.
	        ExitGames.Client.Photon.LoadBalancing.Player cpp = gameClient.CurrentRoom.Players[gameClient.CurrentRoom.MasterClientId];
	        PlayerEntity pp = photonPlayerToMJPlayer[cpp.ID];
	        for(int i=0;i<4;i++){
	        	gameClient.mj13Game.gameScores[pp] = gameScores[i];
	        	pp.currentRecord.score = totalScores[i];
	        	pp.sessionRecord.score += gameScores[i];
	        	pp = PrevPlayer(pp);
	        }

			tableView.ShowScore(scoreElements);
				}else{
					deltaPoint = 1;
					((Player)players[0]).point += 1;
					tableView.ShowScore(null);
				}
			gameClient.mj13Game.isGameover = true;
			if(numGames==MATCH_GAMES-1){
				isSessionOver = true;
			}
			break;
			}
			
			// Event 14 confirms a self-draw. It mirrors event 13 but doubles the local point gain,
			// and credits wins and self-draws to whichever seat has a positive game score.
			case 14:
			{
				waitForAction = false;
				foreach(PlayerEntity p in players){
	        		p.currentRecord.matches++;
	        		p.sessionRecord.matches++;
	        	}
					PlayerEntity winner = GetPlayerById((String) content[(byte)MJ13ParameterCode.Winner]);					
					// The winner's picked tile must already be set by an earlier event 8.
					winner.currentHand.picked.win = true;
			  tableView.CallAction(winner, new MJCommand(MJAction.MJ_SELFDRAW, null));
	        
	        int scores = (int) content[(byte)MJ13ParameterCode.Point];
			if(winner==players[0]){
				deltaPoint = scores;
			}
	        if(scores >= 13){
	        	scores = 13;
	        	if(winner==players[0]){
	        		deltaPoint = 20;
	        	}
	        }
	        if(winner==players[0]){
				deltaPoint *= 2;
	        	((Player)winner).point += deltaPoint;
	        }
		
	        List<ScoreElement> scoreElements = new List<ScoreElement>();
	        byte[] elements = (byte[]) content[(byte)MJ13ParameterCode.ScoreElements];
	        int index = 0;
	        for(int i=0;i<elements.Count()/3;i++){
	        	ScoreElement e = new ScoreElement();
	        	e.id = (HKMahjongScoring)elements[index++];
	        	e.point = elements[index++];
	        	e.param = elements[index++];
				scoreElements.Add(e);
			}
	        
	        int[] gameScores = ((int[]) content[(byte)MJ13ParameterCode.GameScores]);
	        int[] totalScores = ((int[]) content[(byte)MJ13ParameterCode.TotalScores]);
	        
	        ExitGames.Client.Photon.LoadBalancing.Player cpp = gameClient.CurrentRoom.Players[gameClient.CurrentRoom.MasterClientId];
	        PlayerEntity pp = photonPlayerToMJPlayer[cpp.ID];
	        for(int i=0;i<4;i++){
	        	gameClient.mj13Game.gameScores[pp] = gameScores[i];
	        	pp.currentRecord.score = totalScores[i];
	        	pp.sessionRecord.score += gameScores[i];
				if(gameScores[i] > 0){
			        pp.currentRecord.wins++;
			        pp.currentRecord.selfDraws++;
			        pp.sessionRecord.wins++;
			        pp.sessionRecord.selfDraws++;
				}
	        	pp = PrevPlayer(pp);
	        }				
			tableView.ShowScore(scoreElements);
			gameClient.mj13Game.isGameover = true;
			if(numGames==MATCH_GAMES-1){
				isSessionOver = true;
			}
			
			break;
			}
				
			// Next-game votes; the master stores them only while waiting for them, and Add throws
			// on a second vote from the same seat.
			case 15:
        	case 16:
			{
				Debug.Log("waitForNext=" + waitForNext);
				if(gameClient.LocalPlayer.IsMasterClient && waitForNext){
					MJCommand endCommand = new MJCommand((MJAction)photonEvent.Code, null);
					nextActions.Add(encoderPlayer, endCommand);
					Debug.Log("nextActions.Count=" + nextActions.Count);
				}
				break;
			}
				
			// Event 19 is another client's ready signal after dealing, collected by the master for
			// the start handshake.
			case 19:
			{
				Debug.Log("waitForStart=" + waitForStart);
				if(gameClient.LocalPlayer.IsMasterClient && waitForStart){
					MJCommand startCommand = new MJCommand((MJAction)photonEvent.Code, null);
					startActions.Add(encoderPlayer, startCommand);
			        Debug.Log("startActions.Count=" + startActions.Count);
				}
				break;
			}
				
			// Event 20 from the master releases play: the start wait ends, and the local player is
			// prompted if the first turn is theirs.
			case 20:
			{
				waitForStart = false;
				startActions.Clear();
				if(gameClient.IsMyTurn){
					tableView.PromptPlay();
				}
				break;
			}
				
			// Event 17 starts the next game from state the master saved in the room properties.
			// The dealer moves with NextPlayer and hands are bound from the dealer onward, the
			// order the master used, so deal slot i lands on the same seat everywhere. Each AI
			// gets a fresh agent component that keeps its seat and previous player.
			case 17:
			{
				numGames++;
				Destroy (tableView);
				dicingView.stage = 2;
				
				gameClient.mj13Game = new MJ13Game();
				gameClient.LoadGameFromProperties(false);
		        
		        dealer = NextPlayer(dealer);
				playerToMakeThisTurn = dealer;
				// The dealer's Photon actor number, or 0 from the default pair when the dealer is
				// an AI seat with no actor.
				gameClient.PlayerIdToMakeThisTurn = photonPlayerToMJPlayer.FirstOrDefault(x => x.Value == dealer).Key;
				
				PlayerEntity player = dealer;
				int rule = numGames / 4 % 4 + 1;
				int dealerSeat = GetLocalSeat(dealer);
				
    			for (int i=0;i<4;i++){
    				player.currentHand = new MJHand();
			    	player.currentHand.myCards = gameClient.mj13Game.cardsForPlayer[i];
			    	player.currentHand.myFlowers = gameClient.mj13Game.flowersForPlayer[i];
    				
					if(player.aiAgent != null){
						AIAgent aiAt = player.aiAgent;
						aiAt.aiPlayer.currentHand = player.currentHand;
			    		AIAgent aiAgent = gameObject.AddComponent<AIAgent>();
						player.aiAgent.aiPlayer.aiAgent = aiAgent;
						player.aiAgent = aiAgent;
						agentToAIPlayer.Remove(aiAt);
						agentToAIPlayer[aiAgent] = aiAt.aiPlayer;
						aiAgent.StartAgent(aiAt.aiPlayer, aiAt.mySeat, rule, dealerSeat, gameClient.mj13Game.gameDeck,aiAt.prevPlayer,ProcessCommand);
						aiAgent.enabled = true;
					}
					player = NextPlayer(player);
				}
			break;
			}
			
			// Event 21 from the master ends the session: the game views are removed and the
			// session report is shown.
			case 21:
			{
				isSessionOver = true;
				sessionReport = gameObject.AddComponent<SessionReportView>();
				sessionReport.StartOnlineReport(players, ExitFromSessionReport);
				if(reportView){
	    			Destroy(reportView);
	    			reportView = null;
		    		isReportOn = false;
				}
				
				if(dicingView){
					Destroy(dicingView);
					dicingView = null;
				}
				
				if(tableView){
					Destroy(tableView);
					tableView = null;
				}
				break;
			}
				
			// Event 23: a client announces it is ready for the AI seats; Update on the master
			// waits for one from every other human.
			case 23:
			{
				launches.Add(encoderPlayer);
				break;
			}
			}
		}
		
		/// <summary>
		/// Linear search by userid over the seat list; null when none matches.
		/// </summary>
		PlayerEntity GetPlayerById(String id)
		{
			foreach(PlayerEntity p in players)
			{
				if(p.userid.Equals(id))
				{
					return p;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Per-frame driver. It services the Photon client and passes mouse releases to Released,
		/// and advances each waiting phase once enough answers are in: game data, claims, the start
		/// handshake, the next-game vote and the AI launch.
		/// </summary>
		void Update () {
			gameClient.Service();
		    
		    // GUI coordinates run top-down, so the mouse y is flipped before scaling to the
		    // reference resolution.
		    originTouchPos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
		    Vector2 adjustedOrigin = Root.AdjustedScreenPos(originTouchPos);
		    #region touch events
		    if(Input.GetMouseButtonDown(0))
		    {
		    }
		    else if(Input.GetMouseButtonUp(0))
		    {
		    	Released(adjustedOrigin);
		    }
		    else if(Input.GetMouseButton(0))
		    {
		    }
		    #endregion
		    
		    if(gameClient!=null){
			    // A lost connection replaces play with a quit dialog that leads back to the lobby.
			    if(gameClient.State == ExitGames.Client.Photon.LoadBalancing.ClientState.Disconnected){
					String message = Root.language==Root.LANGUAGE_ZH_CHT? "網路中斷，重新連接伺服器..." : "Network failed. Back to lobby...";
					quitDialog = new DialogView(message, DialogCallback, false, true);
					return;
		   		}
		    }
		   		
		   	// The loading wait ends when every seat with an image name has its photo, or after 10
		   	// seconds regardless. Dicing starts here only when all four seats are known; a
		   	// non-master still missing AI seats starts it in event 24 instead.
		   	if(waitForGameData){
		   		bool ready = true;
		   		foreach(PlayerEntity p in players){
		   			if(p.imageFile != null && p.photo==null){
		   				ready = false;
		   				break;
		   			}
		   		}
		   		if(!ready){
		   			System.DateTime now = System.DateTime.Now;
		   			System.TimeSpan ts = now.Subtract(waitTime);
		   			if(ts.TotalSeconds < 10)
		   				return;
		   		}
		   		waitForGameData = false;
			    gameDataDialog = null;
				if(players.Count==4){
					dicingView = gameObject.AddComponent<DicingView>();
					dicingView.StartDice_online(players, DicingComplete);
				}
		   	}
		   	
			// Claims are settled once the three other seats have answered. waitForAction is
			// cleared first and LookForUserAction sets it again for a pending chow; actions is
			// cleared only when it returns true.
			if(waitForAction && IsMaster() && actions.Count >= 3){
		   	    foreach(PlayerEntity player in actions.Keys){
		   		    print("action for " + player.username + "=" + actions[player].actionCode);
		   	    }

		   	    waitForAction = false;

		   	    if(LookForUserAction()){
					actions.Clear();
				}
			}
			
			// All four seats must be ready: the master's own entry and AI entries come from
			// DealingComplete or the leave handler, the others from event 19. Event 20 then
			// releases play and the first mover is prompted, human or AI.
			if(waitForStart && startActions.Count >= 4){
    	        Debug.Log("startActions.Count >= 4");
		   	    foreach(PlayerEntity p in startActions.Keys){
			        Debug.Log("startActions player:" + p.username);
			    }
			    waitForStart = false;
			    gameClient.loadBalancingPeer.OpRaiseEvent(20, null, true, new RaiseEventOptions() { CachingOption = EventCaching.AddToRoomCache });
			    startActions.Clear();
				
    	        if(gameClient.IsMyTurn){
					tableView.PromptPlay();
    	        }else if(playerToMakeThisTurn.aiAgent != null){
    	        	Debug.Log("ai play for: " + playerToMakeThisTurn.username);
					Card.Print(playerToMakeThisTurn.aiAgent.aiPlayer.currentHand.myCards);
    	            playerToMakeThisTurn.aiAgent.PromptPlayRandomDelay();
				}
			}
			
			// The vote needs one entry per human who started the session, as counted by
			// photonPlayerToMJPlayer. Any END_GAME vote stops here with event 18 naming that voter
			// and no new deal; otherwise the dealer rotates and the game count rises.
			if(waitForNext && nextActions.Count >= photonPlayerToMJPlayer.Count){
				waitForNext = false;
				bool isEndGaming = false;
				foreach(KeyValuePair<PlayerEntity, MJCommand> kvp in nextActions){
					MJCommand command = kvp.Value;
					if(command.actionCode == MJAction.END_GAME){
			        	Hashtable content = new Hashtable();
						PlayerEntity sender = kvp.Key;
						content[MJ13ParameterCode.Sender] = sender.userid;
			        	
			        print("Sending CONF_END_GAME");
					    	gameClient.loadBalancingPeer.OpRaiseEvent(18, content, true, new RaiseEventOptions() { CachingOption = EventCaching.AddToRoomCache });
					    	
						isEndGaming = true;
						break;
					}
				}
				if(!isEndGaming){
		        	dealer = NextPlayer(dealer);
			        gameClient.PlayerIdToMakeThisTurn = photonPlayerToMJPlayer.FirstOrDefault(x => x.Value == dealer).Key;
		        	playerToMakeThisTurn = dealer;
		        	Destroy (tableView);
        			Debug.Log("nextGame:numGames=" + numGames);
		        	
		        	// numGames is incremented inside the condition; reaching MATCH_GAMES shows the
		        	// session report and tells the others with event 21.
		        	if((numGames += 1) >= Room.MATCH_GAMES){
		    			isSessionOver = true;
		    			sessionReport = gameObject.AddComponent<SessionReportView>();
		    			sessionReport.StartOnlineReport(players, ExitFromSessionReport);
			    		if(reportView){
		    				Destroy(reportView);
			    			reportView = null;
				    		isReportOn = false;
						}
						
						if(dicingView){
							Destroy(dicingView);
							dicingView = null;
						}
						
						if(tableView){
							Destroy(tableView);
							tableView = null;
						}
						
						gameClient.loadBalancingPeer.OpRaiseEvent(21, null, true, new RaiseEventOptions() { CachingOption = EventCaching.AddToRoomCache });
		        	}else{
				        // Deals a fresh game, binds hands from the new dealer onward, restarts AI
				        // agents on new components, saves the game to the room properties and
				        // raises event 17 so the other clients load the same deal.
				        print("setting dicingView.stage = 2");
						dicingView.stage = 2;

       					gameClient.mj13Game = new MJ13Game();
				        gameClient.mj13Game.InitializeGame();
				        
		           		PlayerEntity gamePlayer = dealer;
	    	        	int rule = numGames / 4 % 4 + 1;
				        int dealerSeat = GetLocalSeat(dealer);
				        for(int i=0;i<4;i++){
					        gamePlayer.currentHand = new MJHand();
			    			gamePlayer.currentHand.myCards = gameClient.mj13Game.cardsForPlayer[i];
			    			gamePlayer.currentHand.myFlowers = gameClient.mj13Game.flowersForPlayer[i];
				        	
    				        if(gamePlayer.aiAgent != null){
    					        Debug.Log("gamePlayer.aiAgent != null,=" + gamePlayer.aiAgent.aiPlayer.username);
    					        AIAgent aiAt = gamePlayer.aiAgent;
    					        aiAt.aiPlayer.currentHand = gamePlayer.currentHand;
			    	    		AIAgent aiAgent = gameObject.AddComponent<AIAgent>();
    					        gamePlayer.aiAgent.aiPlayer.aiAgent = aiAgent;
    					        gamePlayer.aiAgent = aiAgent;
    					        agentToAIPlayer.Remove(aiAt);
    					        agentToAIPlayer[aiAgent] = aiAt.aiPlayer;
						        aiAgent.StartAgent(aiAt.aiPlayer, aiAt.mySeat, rule, dealerSeat, gameClient.mj13Game.gameDeck, aiAt.prevPlayer, ProcessCommand);
						        aiAgent.enabled = true;
					        }
					        gamePlayer = NextPlayer(gamePlayer);
				        }
				        gameClient.SaveGameToProperties();
				        gameClient.loadBalancingPeer.OpRaiseEvent(17, null, true, new RaiseEventOptions() { CachingOption = EventCaching.AddToRoomCache });
				    }
				}
				nextActions.Clear();
			}

			// Once every non-master human has sent event 23, the master announces each AI seat
			// with event 24, numbering them after the humans.
			if(waitForLaunch){
				bool gameReady = true;
				foreach(ExitGames.Client.Photon.LoadBalancing.Player p in gameClient.CurrentRoom.Players.Values){
					if(p.IsMasterClient)
						continue;
					
					PlayerEntity pp = photonPlayerToMJPlayer[p.ID];
					if(!launches.Contains(pp)){
						gameReady = false;
						break;
					}
				}
				if(gameReady){
					waitForLaunch = false;
					int seat = gameClient.CurrentRoom.Players.Count + 1;
					foreach(PlayerEntity player in aiPlayers){
						Hashtable content = new Hashtable();
						content[MJ13ParameterCode.Sender] = players[0].userid;
						content[MJ13ParameterCode.Seat] = seat++;
						content[MJ13ParameterCode.Username] = player.username;
		    			print("Sending ADD_PLAYER,username=" + player.username);
				    	gameClient.loadBalancingPeer.OpRaiseEvent(24, content, true, new RaiseEventOptions() { CachingOption = EventCaching.AddToRoomCache });
					}
				}
			}
			
			// Escape sends a release at the menu icon's own corner, which Rect.Contains counts as
			// inside, so it acts like tapping the icon where OnGUI last drew it; an open quit
			// dialog takes it first.
			if(Input.GetKeyUp(KeyCode.Escape)){
				Released(rectMenu.position);
				return;
			}
		}

		/// <summary>
		/// Settles the answers to the current discard in priority order: win, then kong, then pong,
		/// each searched from the seat after the discarder, then a chow or pending chow from the
		/// very next seat only; otherwise play passes on with NextTurn. Returns false when an
		/// answer is missing or a pending chow must wait, true once the round is settled.
		/// </summary>
		bool LookForUserAction(){
		  	PlayerEntity player = playerToMakeThisTurn;
		  	print ("LookForUserAction, on player=" + player.username);
		  	PlayerEntity lookingFor = NextPlayer(player);
		    for(int i=0;i<3;i++){

		    	// Every other seat must have answered; a missing answer returns false without
		    	// settling anything.
		    	if(!actions.ContainsKey(lookingFor)){
			        Debug.Log("actions[lookingFor] == null, lookingfor=" + lookingFor.username);
			        return false;
			    }
		        // The first winner in turn order takes the discard, so a nearer seat beats a
		        // farther one.
		        if(actions[lookingFor].actionCode==MJAction.MJ_WIN){
		        	foreach(PlayerEntity p in players){
						p.currentRecord.matches++;
						p.sessionRecord.matches++;
					}
		        	PlayerEntity winner = lookingFor;
		        	PlayerEntity loser = gameClient.mj13Game.discarded.player;
		        	
		        	gameClient.mj13Game.discarded.card.win = true;
		          tableView.CallAction(lookingFor, actions[winner]);
		        	winner.currentHand.myCards.Add(gameClient.mj13Game.discarded.card);
		        	for(int j=0;j<4;j++){
		        		players[j].currentHand.myCards.Sort(new CardOrder());
		        	}
			        int me_round = 0;
			        PlayerEntity p1 = dealer;
			        for(int j=0;j<4;j++){
			          if(p1==winner){
				        break;
			          }
			          me_round++;
			          p1 = NextPlayer(p1);
			        }

					int rule = numGames/4%4;
			        List<ScoreElement> scoreElements = gameClient.mj13Game.Scoring(winner, me_round, rule);
			        int scores = gameClient.mj13Game.CountPoints(scoreElements);
			        print("scores=" + scores);
					if(winner==players[0]){
						deltaPoint = scores;
					}
			        if(scores>=13){
			        	scores = 13;
			        	if(winner==players[0]){
			        		deltaPoint = 20;
			        	}
			        }			
			        if(winner==players[0]){
			        	((Player)winner).point += deltaPoint;
			        }			
					
					winner.currentRecord.wins++;
					winner.sessionRecord.wins++;
					
					// A win on a discard costs only the discarder: the winner gains score and the
					// loser pays it. If that would take the loser's record below zero, the loser
					// pays only its balance and the winner's gain shrinks by the same amount.
					// Example: score 64 and a loser holding 20 give game scores +20 and -20, and
					// the loser's record ends at 0.
					int score = MJ13Game.SCORE_UNIT * HKMahjongGame.HK_POINTS_TABLE[scores, 1];
					gameClient.mj13Game.gameScores[winner] = score;
					winner.currentRecord.score += gameClient.mj13Game.gameScores[lookingFor];

					loser.currentRecord.losses++;
					loser.sessionRecord.losses++;
					
					gameClient.mj13Game.gameScores[loser] = -score;
					loser.currentRecord.score -= score;
					if(loser.currentRecord.score<0){
						int delta = loser.currentRecord.score;
						gameClient.mj13Game.gameScores[loser] -= delta;
						loser.currentRecord.score = 0;
						gameClient.mj13Game.gameScores[winner] += delta;
						winner.currentRecord.score += delta;
					}					
					
					winner.sessionRecord.score += gameClient.mj13Game.gameScores[winner];
					loser.sessionRecord.score += gameClient.mj13Game.gameScores[loser];
					
					foreach(ScoreElement e in scoreElements){
						winner.currentRecord.fanCounter[(int)e.id]++;
					}
					
					WinHand wh = new WinHand();
					wh.score = scores;
					wh.scoreElements = scoreElements;
					wh.tricks = winner.currentHand.tricks;
					wh.cards = winner.currentHand.myCards;
					wh.flowers = winner.currentHand.myFlowers;
					
					foreach(PlayerEntity p in players){
						if(gameClient.mj13Game.gameScores.ContainsKey(p))
							Debug.Log("Score for player:" + p.username + "=" + gameClient.mj13Game.gameScores[p]);
						else
							Debug.Log("Score for player:" + p.username + "=0");
					}
					// GameResultJSON posts the result as a side effect; result 1 marks a win on a
					// discard.
					Debug.Log        ("gameReport:" + GameResultJSON(1, winner, loser, wh.MakeJSONNode()).ToString());
					
					winner.currentHand.myCards.Remove(gameClient.mj13Game.discarded.card);
					winner.currentHand.myCards.Add(gameClient.mj13Game.discarded.card);

					tableView.ShowScore(scoreElements);
					MoveUserTurnTo(winner);
			        // Event 13 carries the capped count here, unlike event 14 from SelfDraw;
			        // receivers cap it again either way.
			        Hashtable content = new Hashtable();
			        
					content[MJ13ParameterCode.Sender] = players[0].userid;
					content[MJ13ParameterCode.Winner] = winner.userid;
					content[MJ13ParameterCode.Loser] = loser.userid;
					content[MJ13ParameterCode.Point] = scores;
					
					byte[] bScoreElements = new byte[scoreElements.Count*3];
					int ibse = 0;
					foreach(ScoreElement s in scoreElements){
						bScoreElements[ibse++] = (byte)s.id;
						bScoreElements[ibse++] = (byte)s.point;
						bScoreElements[ibse++] = (byte)s.param;
					}
					content[MJ13ParameterCode.ScoreElements] = bScoreElements;
					
					int[] gameScores = new int[4];
					int[] serverScores = new int[4];
					int iss = 0;
			        foreach(PlayerEntity p in players){
			        	if(gameClient.mj13Game.gameScores.ContainsKey(p))
			        		gameScores[iss] = gameClient.mj13Game.gameScores[p];
			        	else
			        		gameScores[iss] = 0;
			        	serverScores[iss] = p.currentRecord.score;
			        	iss++;
			        }
					content[MJ13ParameterCode.GameScores] = gameScores;
					content[MJ13ParameterCode.TotalScores] = serverScores;
					
					print("Sending MJ_CONF_WIN");
					gameClient.loadBalancingPeer.OpRaiseEvent(13, content, true, new RaiseEventOptions() { CachingOption = EventCaching.AddToRoomCache });
					
					nextActions.Clear();

					gameClient.mj13Game.isGameover = true;
					if(numGames==MATCH_GAMES-1){
						isSessionOver = true;
					}
					
					// The master now waits for next-game votes.
					waitForNext = true;
		            return true;
		        }
		        lookingFor = NextPlayer(lookingFor);
		    }
		    // Kongs on the discard come next, again searched from the seat after the discarder.
		    // The discard joins the claimed cards, event 12 confirms the kong, and after
		    // MoveUserTurnTo gives the claimer the turn, Pick draws its replacement.
		    lookingFor = NextPlayer(player);
		    
		    for(int i=0;i<3;i++){
		        // Each of the three seats has an entry in actions here, since the win search
		        // returned early otherwise.
		        if(actions[lookingFor].actionCode==MJAction.MJ_KONG){
                    tableView.CallAction(lookingFor, actions[lookingFor]);

			        lookingFor.currentHand.onKonging = true;
					foreach(Card c in actions[lookingFor].actionCards)
						lookingFor.currentHand.myCards.Remove(c);

					actions[lookingFor].actionCards.Add(gameClient.mj13Game.discarded.card);
					gameClient.mj13Game.discarded = null;
					lookingFor.currentHand.tricks.Add(actions[lookingFor].actionCards);
					lookingFor.currentHand.kongs.Add(actions[lookingFor].actionCards);

					MoveUserTurnTo(lookingFor);
					
			        Hashtable content = new Hashtable();
			        content[MJ13ParameterCode.Sender] = lookingFor.userid;
					byte[] cards = new byte[actions[lookingFor].actionCards.Count];
					for(int j=0;j<actions[lookingFor].actionCards.Count;j++)
						cards[j] = (byte)actions[lookingFor].actionCards[j].index;
					content[MJ13ParameterCode.ActionCards] = cards;
					
					print("Sending MJ_CONF_KONG");
			        gameClient.loadBalancingPeer.OpRaiseEvent(12, content, true, new RaiseEventOptions() { CachingOption = EventCaching.AddToRoomCache });
			        
					Pick();
		            
		            return true;
		        }
		        lookingFor = NextPlayer(lookingFor);
		    }
		    		    
		    // Pongs: the claimer takes the discard, event 11 confirms it, and the claimer discards
		    // next without drawing, so it is prompted directly.
		    print("find first pong");
		    lookingFor = NextPlayer(player);
		    for(int i=0;i<3;i++){
			  print("lookingFor=" + lookingFor.username);
		      if(actions[lookingFor].actionCode==MJAction.MJ_PONG){
					tableView.CallAction(lookingFor, actions[lookingFor]);
					foreach(Card c in actions[lookingFor].actionCards){
						lookingFor.currentHand.myCards.Remove(c);
					}
					actions[lookingFor].actionCards.Add(gameClient.mj13Game.discarded.card);
					lookingFor.currentHand.tricks.Add(actions[lookingFor].actionCards);
					lookingFor.currentHand.pongs.Add(actions[lookingFor].actionCards);
					MoveUserTurnTo(lookingFor);
                    
                    Hashtable content = new Hashtable();
			        content[MJ13ParameterCode.Sender] = lookingFor.userid;
					byte[] cards = new byte[actions[lookingFor].actionCards.Count];
					for(int j=0;j<actions[lookingFor].actionCards.Count;j++)
						cards[j] = (byte)actions[lookingFor].actionCards[j].index;
					content[MJ13ParameterCode.ActionCards] = cards;

					print("Sending MJ_CONF_PONG");
			        gameClient.loadBalancingPeer.OpRaiseEvent(11, content, true, new RaiseEventOptions() { CachingOption = EventCaching.AddToRoomCache });
			        
			        actions.Clear();
			        gameClient.mj13Game.discarded = null;
					if(lookingFor == players[0]){
						tableView.PromptPlay();
					}else if(lookingFor.aiAgent != null){
						lookingFor.aiAgent.PromptPlayRandomDelay();
					}

		        	return true;
		        }
		        lookingFor = NextPlayer(lookingFor);
		    }

			// A chow is allowed only for the seat right after the discarder.
			print("next chow ?");
		    lookingFor = NextPlayer(player);
			    
			if(actions[lookingFor].actionCode==MJAction.MJ_CHOW){
				tableView.CallAction(lookingFor, actions[lookingFor]);
				foreach(Card c in actions[lookingFor].actionCards){
					lookingFor.currentHand.myCards.Remove(c);
				}
				// The last chow card records the discarder's 0-based list index.
				actions[lookingFor].actionCards.Last().player = GetLocalSeat(gameClient.mj13Game.discarded.player) - 1;
				actions[lookingFor].actionCards.Insert(1, gameClient.mj13Game.discarded.card);
				lookingFor.currentHand.tricks.Add(actions[lookingFor].actionCards);
				lookingFor.currentHand.chows.Add(actions[lookingFor].actionCards);
				MoveUserTurnTo(lookingFor);
                    
                    Hashtable content = new Hashtable();
			        content[MJ13ParameterCode.Sender] = lookingFor.userid;
					byte[] cards = new byte[actions[lookingFor].actionCards.Count];
					for(int i=0;i<actions[lookingFor].actionCards.Count;i++)
						cards[i] = (byte)actions[lookingFor].actionCards[i].index;
					content[MJ13ParameterCode.ActionCards] = cards;
					print("Sending MJ_CONF_CHOW");
			        gameClient.loadBalancingPeer.OpRaiseEvent(10, content, true, new RaiseEventOptions() { CachingOption = EventCaching.AddToRoomCache });
			        
			        actions.Clear();
			        gameClient.mj13Game.discarded = null;
					if(lookingFor == players[0]){
						tableView.PromptPlay();
					}else if(lookingFor.aiAgent != null){
						lookingFor.aiAgent.PromptPlayRandomDelay();
					}
			        
			        return true;
				}

			// A pending chow from the next seat is withdrawn and the round stays open, so it
			// settles again when that seat answers anew while the other answers stay in actions.
			print("next pending_chow ?");
			lookingFor = NextPlayer(player);
			if(actions[lookingFor].actionCode==MJAction.MJ_PENDING_CHOW){
				actions.Remove(lookingFor);
				waitForAction = true;
				return false;
			}
			
			// Nobody claimed: the turn passes on and the next seat draws.
			print("calling NextTurn");
		    NextTurn();
  			return true;
		}
		
		/// <summary>
		/// Moves the turn to a seat and, if the seat belongs to a current room member, also sets
		/// the client's turn actor; for an AI seat only playerToMakeThisTurn changes.
		/// </summary>
		void MoveUserTurnTo(PlayerEntity nextPlayer)
		{
			playerToMakeThisTurn = nextPlayer;
			foreach(int i in gameClient.CurrentRoom.Players.Keys){
				if(photonPlayerToMJPlayer[i]== nextPlayer){
					gameClient.PlayerIdToMakeThisTurn = i;
					return;
				}
			}
		}
		
		/// <summary>
		/// Advances to the next seat with NextPlayer and draws for it.
		/// </summary>
		void NextTurn()
		{
		    MoveUserTurnTo(NextPlayer(playerToMakeThisTurn));
    		Debug.Log("next turn=" + gameClient.PlayerIdToMakeThisTurn);
		    Pick();
		}
		
		/// <summary>
		/// Master-only draw loop for playerToMakeThisTurn. Flowers are recorded and followed by
		/// another draw; the first ordinary tile becomes the picked tile and prompts the local
		/// player or the AI. Each tile drawn is broadcast with event 8.
		/// </summary>
		void Pick()
		{
			Debug.Log("Pick,gameDeck.Count=" + gameClient.mj13Game.gameDeck.Count);
		    bool needToWait = false;
		    PlayerEntity p = playerToMakeThisTurn;
		    while(!needToWait)
		    {
		      Card card = gameClient.mj13Game.PickCard();
		      
		      // An empty wall ends the game drawn: event 13 goes out with only Sender, which
		      // receivers read as no winner, and the local player gains one point.
		      if(card==null){
		      	Hashtable content3 = new Hashtable();
				content3[MJ13ParameterCode.Sender] = players[0].userid;
				print("Sending MJ_CONF_WIN");
		      	gameClient.loadBalancingPeer.OpRaiseEvent(13, content3, true, new RaiseEventOptions() { CachingOption = EventCaching.AddToRoomCache });
		      	foreach(PlayerEntity player in players){
		      		player.currentRecord.matches++;
					player.sessionRecord.matches++;
		      	}
		        tableView.ShowScore(null);
        		deltaPoint = 1;
        		((Player)players[0]).point += 1;
			    Debug.Log("GameResult=" + GameResultJSON(0, null, null, null).ToString());
				gameClient.mj13Game.isGameover = true;
				
		        if(numGames==MATCH_GAMES-1){
			    	isSessionOver = true;
			    }
				actions.Clear();
				nextActions.Clear();
				waitForNext = true;
				// break leaves the loop before the event 8 send below, since there is no tile to
				// send.
				break;
		      }else if(card.IsFlower()){
		        gameClient.mj13Game.MJPick(p, card);
		      }else{
		        p.currentHand.picked = card;
		        gameClient.mj13Game.MJPick(p, card);
		
		        tableView.MJPick(p);
				if(playerToMakeThisTurn == players[0]){
		          tableView.PromptPlay();
				}else if(p.aiAgent != null){
					Debug.Log("ai play for: " + p.username);
					Card.Print(p.aiAgent.aiPlayer.currentHand.myCards);
		            p.aiAgent.PromptPlayRandomDelay();
				}
		        needToWait = true;
		      }
		      Hashtable content = new Hashtable();
			  content[MJ13ParameterCode.Sender] = p.userid;
			  content[MJ13ParameterCode.ActionCards] = new byte[1]{(byte)card.index};
			  print("Sending MJ_PICK");
			  gameClient.loadBalancingPeer.OpRaiseEvent(8, content, true, new RaiseEventOptions() { CachingOption = EventCaching.AddToRoomCache });
		    }		
		}
		
		/// <summary>
		/// Turn order: the next seat is one index lower in players, wrapping 0 to 3. Example: after
		/// index 0 comes index 3. The list must hold four seats.
		/// </summary>
		PlayerEntity NextPlayer(PlayerEntity player)
		{
		    int seat = players.IndexOf(player);
		    seat--;
		    if(seat<0)
		      seat = 3;
		    return players[seat];
		}

		/// <summary>
		/// The reverse of NextPlayer: one index higher, wrapping 3 to 0.
		/// </summary>
		PlayerEntity PrevPlayer(PlayerEntity player)
		{
		    int seat = players.IndexOf(player);
		    seat++;
		    if(seat==4)
		      seat = 0;
		    return players[seat];
		}
		
    	/// <summary>
    	/// Downloads a player's photo. On failure it waits 30 seconds and starts over, with no
    	/// retry limit; on success it caches the texture in photoCenter under the address.
    	/// </summary>
    	IEnumerator GetPhoto(Player player)
    	{
    		print("Room:GetPhoto:" + player.imageFile);
        	WWW www = new WWW(player.imageFile);
        
        	yield return www;

        	if(!string.IsNullOrEmpty(www.error))
        	{
            	print("GetPhoto error:" + www.error);
        		yield return new WaitForSeconds(30.0f);
    			StartCoroutine(GetPhoto(player));
        	}else
        	{
				player.photo = www.texture;
				PlayerEntity.photoCenter[player.imageFile] = player.photo;
        	}
    	}
    	
    	/// <summary>
    	/// Asks the game model whether the local player's hand wins now.
    	/// </summary>
    	public bool Winnable(){
    		return Winnable(players[0]);
    	}
    	
    	/// <summary>
    	/// AI callers pass their AIPlayer, which aiMap turns into the seat entity. seat1 is that
    	/// seat's distance from the dealer in turn order, computed like me_round in scoring.
    	/// </summary>
    	public bool Winnable(PlayerEntity player){
    		if(player is AIPlayer){
    			player = aiMap[player];
    		}
    		int seat1 = 0;
	        PlayerEntity p1 = dealer;
	        for(int i=0;i<4;i++)
	        {
		      if(p1==player){
		        break;
		      }
		      seat1++;
		      p1 = NextPlayer(p1);
	        }
	        int rule = numGames/4%4;
	        return gameClient.mj13Game.Winnable(player, seat1, rule);
    	}
    		
		#region GAMEGUI
		/// <summary>
		/// Draws only while a loading or quit dialog is up; the loading dialog hides everything
		/// else.
		/// </summary>
		void OnGUI () 
		{
    		if(quitDialog==null && gameDataDialog==null)
    			return;

		    Texture2D tBG = Root.LoadImage("room_bg");
		    GUI.DrawTexture(new Rect(0,0, Screen.width, Screen.height), tBG);
		    
			if(gameDataDialog != null){
    			gameDataDialog.Draw();
    			return;
			}
			
		    Texture2D t = Root.LoadImage("player_bg");
		    float x = (Root.REF_SCREEN_WIDTH - t.width) / 2;
		    float y = (Root.REF_SCREEN_HEIGHT - t.height) / 2;
		    // Up to four name plates, at top, right, bottom and left, in room enumeration order.
		    Vector2[] positions = { new Vector2(x, 50), new Vector2(Root.REF_SCREEN_WIDTH - t.width - 50, y), new Vector2(x, Root.REF_SCREEN_HEIGHT - t.height - 50), new Vector2(50, y) };

		    int i=0;
		    if(gameClient!=null && gameClient.CurrentRoom != null){
		    foreach(ExitGames.Client.Photon.LoadBalancing.Player p in gameClient.CurrentRoom.Players.Values){
			    Vector2 ppos = positions[i++];
			    Root.DrawImage(ppos, t);
			    Root.DrawLabel(new Rect(ppos.x + 110, ppos.y + 25, 200, 60), p.Name, new Color(1, 1, 1), 24, TextAnchor.UpperLeft);
			    Root.DrawLabel(new Rect(ppos.x + 110, ppos.y + 80, 200, 60), "積分:" + p.CustomProperties["score"], new Color(1, 1, 1), 22, TextAnchor.UpperLeft);
			    if(gameClient.photos.ContainsKey(p)){
	    			Root.DrawImage(new Rect(ppos.x + 15, ppos.y + 15, 97, 97), gameClient.photos[p]);
			    }
		    }
		    }
		    
		    Texture2D tMenu = Root.LoadImage("i_menu");
		    // rectMenu is updated only when OnGUI reaches this point, which is while a quit dialog
		    // is up.
		    rectMenu = Root.DrawImageRetainHotizonalRatio(new Vector2(Root.REF_SCREEN_WIDTH - tMenu.width,  0), tMenu);
		    
		    if(quitDialog != null){
		    	quitDialog.Draw();
		    }
		}
		
	    /// <summary>
	    /// Touch release: an open quit dialog takes it; otherwise a release on the menu icon leaves
	    /// the room.
	    /// </summary>
	    void Released(Vector2 position){
	    	if(quitDialog!=null){
		    	quitDialog.Released(position);
		    	return;
		    }
		    
	    	if(rectMenu.Contains(position)){
	    		LeaveRoom();
	    		return;
	    	}
	    }
		#endregion
		
		/// <summary>
		/// Builds the game result record and sends it to the report service before returning it, so
		/// every call posts a result. Each seat lists its userid (with an "ai_" prefix for AI
		/// seats) and its game score, missing ones as 0. code is an MD5 of a fixed prefix and the
		/// local userid for a draw, or of the prefix, the winner's record plus game score, and the
		/// winner's userid otherwise.
		/// </summary>
		JSONNode GameResultJSON(int result, PlayerEntity winner, PlayerEntity loser, JSONNode winHand){
			JSONClass node = new JSONClass();
			JSONArray players = new JSONArray();
			foreach(PlayerEntity p in this.players){
				JSONClass player = new JSONClass();
				if(p.aiAgent != null){
					player["player"] = "ai_" + p.userid;
				}else
					player["player"] = p.userid;
				if(gameClient.mj13Game.gameScores.ContainsKey(p))
					player["score"].AsInt = gameClient.mj13Game.gameScores[p];
				else
					player["score"].AsInt = 0;
				players.Add(player);
			}
			node["players"] = players;
			node["result"].AsInt = result;
			if(winner != null)
				node["winner"] = winner.userid;
			if(loser != null)
				node["loser"] = loser.userid;
			if(winHand != null)
				node["winHand"] = winHand;
			if(result==0)
				node["code"] = Root.StringToMD5("HK13MJ" + this.players[0].userid);
			else{
				node["code"] = Root.StringToMD5("HK13MJ" + (winner.currentRecord.score + gameClient.mj13Game.gameScores[winner]) +  winner.userid);
			}
			Debug.Log("node=" + node.ToString());
			gameReporter.GameReport(this.players[0].userid, node.ToString());
			return node;
		}
		
		/// <summary>
		/// Reply from the report service; it is only logged.
		/// </summary>
		void ReportResult(int resultCode, JSONNode record){
			Debug.Log("ReportResult,resultCode=" + resultCode + ",record=" + (record != null ? record.ToString() : "null"));
		}
		
	    /// <summary>
	    /// False while the client or its local player is missing, so calls made before connecting
	    /// treat this client as non-master.
	    /// </summary>
	    bool IsMaster(){
	    	if(gameClient == null){
	    		return false;
	    	}
	    	if(gameClient.LocalPlayer ==null){
	    		return false;
	    	}
	    	return gameClient.LocalPlayer.IsMasterClient;
	    }
	    
		#region PRIVATE_DATA
		TableView tableView;
		DicingView dicingView;
		DealingView dealingView;
		Vector2 originTouchPos;
		/// <summary>
		/// Appended to by the leave handler.
		/// </summary>
		public static string debugString;
		MJ13GameClient gameClient;
		GameReportService gameReporter;
		/// <summary>
		/// Set while answers to a discard are being collected; cleared by draws, confirmations and
		/// resolution.
		/// </summary>
		bool waitForAction = false;
		/// <summary>
		/// Master-only: set after a game ends, while next-game votes are gathered in nextActions.
		/// </summary>
		bool waitForNext = false;
		GameReportView reportView;
		/// <summary>
		/// Set while the game report is on screen; the leave handler uses it to end the session
		/// between games.
		/// </summary>
		bool isReportOn = false;
		SessionReportView sessionReport;
    	/// <summary>
    	/// Cleared on the master by Update and on other clients by event 20, once all four seats
    	/// are ready.
    	/// </summary>
    	private bool waitForStart = true;
    	
    	/// <summary>
    	/// Seat entities of the AIs the master created in Start.
    	/// </summary>
    	List<PlayerEntity> aiPlayers = new List<PlayerEntity>();
		/// <summary>
		/// Humans in the room when Start ran.
		/// </summary>
		int matchPlayers;
		/// <summary>
		/// AI agent component to the profile it plays; entries move to the new component whenever a
		/// new game restarts the agents.
		/// </summary>
		Dictionary<AIAgent, AIPlayer> agentToAIPlayer = new Dictionary<AIAgent, AIPlayer>();
		
		PlayerEntity dealer;
    	PlayerEntity playerToMakeThisTurn;
    	/// <summary>
    	/// Wall position from DicingComplete, as a 1-based seat.
    	/// </summary>
    	int door = 0;
		int localPlayerSeat;
		/// <summary>
		/// Seats on this client, local player first; turn order runs toward lower indexes.
		/// </summary>
		List<PlayerEntity> players = new List<PlayerEntity>();
		Dictionary<int, PlayerEntity> photonPlayerToMJPlayer = new Dictionary<int, PlayerEntity>();
		Dictionary<PlayerEntity, PlayerEntity> aiMap = new Dictionary<PlayerEntity, PlayerEntity>();
		/// <summary>
		/// Seats whose clients have sent event 23.
		/// </summary>
		List<PlayerEntity> launches = new List<PlayerEntity>();
		/// <summary>
		/// Answers to the current discard, one per seat entity.
		/// </summary>
		Dictionary<PlayerEntity, MJCommand> actions = new Dictionary<PlayerEntity, MJCommand>();
		/// <summary>
		/// Master's next-game votes, one per seat.
		/// </summary>
		Dictionary<PlayerEntity, MJCommand> nextActions = new Dictionary<PlayerEntity, MJCommand>();
		/// <summary>
		/// Master's start handshake, one ready entry per seat.
		/// </summary>
		Dictionary<PlayerEntity, MJCommand> startActions = new Dictionary<PlayerEntity, MJCommand>();
		/// <summary>
		/// Games played so far in the session, from 0.
		/// </summary>
		int numGames = 0;
		DialogView quitDialog;
    	bool isSessionOver = false;
    	private Rect rectMenu;
    	/// <summary>
    	/// The local player's point gain for the last game, shown in the game report: 1 for a draw,
    	/// otherwise the counted points, or 20 at the 13-point cap, doubled for a self-draw.
    	/// </summary>
    	private int deltaPoint = 0;
		#endregion

    	/// <summary>
    	/// Keys of the custom event content. Senders use these enum values and readers cast them to
    	/// byte, so member order fixes the key numbers, from Sender at 0 to Seat at 9.
    	/// </summary>
    	public enum MJ13ParameterCode : byte 
        {
            Sender,
            ActionCards,
            Winner,
            Loser,
            Point,
            ScoreElements,
            GameScores,
            TotalScores,
			Username,
			Seat
        };
	}
}
