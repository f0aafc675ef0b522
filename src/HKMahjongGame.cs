/*
 * Runs one hand of four-seat Hong Kong mahjong as a Unity component, from the shuffle through
 * dicing, dealing and turn play to scoring and record keeping. GameStart, or Load followed by
 * GameStartFromSavedGame, sets up players and seats: the human sits at seat 1 (list index 0), and
 * seats 2 to 4 are AI agents. Every seat sends its moves through ProcessCommand. A discard opens a
 * claim window that Update polls each frame, resolving win, then kong, then pong, then chow, and
 * otherwise letting the next seat draw through PickAndPromptPlay. Scoring searches the winning
 * hand for its best meld split, and the fan total is converted through HK_POINTS_TABLE into
 * per-seat gameScores. Discards, resolved claims, kongs, self-draws and draws go into commandsLog,
 * which Save writes together with the pre-deal deck so that RebuildGame can replay the hand.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Xml.Serialization;

using SimpleJSON;

/// <summary>
/// Unity calls Start once and Update every frame; the rest of the flow is driven by the view and
/// agent callbacks wired up in GameStart, DicingComplete and DealingComplete.
/// </summary>
public class HKMahjongGame : MonoBehaviour {

	/// <summary>
	/// Receives this hand's per-seat score changes when play should go on to the next game. It
	/// receives null when the player leaves: at the dice, through GameFlow code 0, or through
	/// NextGame exit code 0.
	/// </summary>
	public delegate void ProcessNextGameDelegate (int[] gameScores);

	//all table position index : 0 RIGHT 1 TOP 2 LEFT 3 Bottom

	private ProcessNextGameDelegate nextGameDelegate;

	//record resources
	List<Card> deckBackup = new List<Card>();
	/// <summary>
	/// Discards that nobody claimed; a pending discard is moved here only when the next non-flower
	/// card is drawn.
	/// </summary>
	List<TransferedCard> discardedPool = new List<TransferedCard>();
	/// <summary>
	/// Per-seat result of this hand, indexed 0..3 like players. It is written only when someone
	/// wins, then shown in the report and handed to nextGameDelegate.
	/// </summary>
	int[] gameScores = new int[4];

	//game resources
	private int dealer;
	/// <summary>
	/// Index 0 is always cast to Player and indices 1..3 to AIPlayer, so the list must be built in
	/// that shape; seat number = index + 1.
	/// </summary>
	private List<PlayerEntity> players;
	private const int SCORE_UNIT = 10;
	/// <summary>
	/// The remaining wall; every draw takes the card at index 0.
	/// </summary>
	private List<Card> gameDeck;
	private bool useFlower; //if flowers are used
	private int minScore; //minimum score for a winner

	/// <summary>
	/// Both opening views are added as components for the dice and the deal, and the references are
	/// dropped once each stage completes.
	/// </summary>
	private DicingView dicingView;
	private DealingView dealingView;

	//the game match information
	private int wind; //match position index
	private int match; //game sequence in a match
	/// <summary>
	/// Seat number 1..4, computed from the dealer and the dice sum in DicingComplete.
	/// </summary>
	public int door; //The entry index, result of the rolled Dice
	/// <summary>
	/// 1-based, so the acting player is players[whosTurn - 1]. While a claim window is open, it
	/// still holds the discarder's seat.
	/// </summary>
	private int whosTurn; //the current user seat index, 1,2,3,4

	//game flow control
	private MJCommand[] actions = new MJCommand[4];

	/// <summary>
	/// Set on each non-flower draw; a self-draw win marks this card as the winning one.
	/// </summary>
	private TransferedCard picked; //the card that just picked
	/// <summary>
	/// Null when no discard is pending. It is cleared when a kong, pong or chow takes the card, or
	/// when the next draw moves it into the pools.
	/// </summary>
	private TransferedCard discarded; //the card that a user just discarded

	public TableView tableView;

	/// <summary>
	/// While true, Update keeps resolving claims. waitingTick counts down once per frame, so
	/// WAIT_TIME is measured in frames, not seconds.
	/// </summary>
	private bool waitForAction;
	private int waitingTick;

	int pickCounter;
	/// <summary>
	/// Counts discards in this hand; Scoring awards HEAVEN when it is 0 and EARTH when it is 1.
	/// </summary>
	int discardCounter;

	//HK MJ SCORES
	public static Dictionary<HKMahjongScoring, ScoreElement> HKMJScores = new Dictionary<HKMahjongScoring, ScoreElement> () {
		{HKMahjongScoring.GUNG_STEALER,new ScoreElement(){name = "搶槓",name_en="Robbing the Kong",point = 1}},
		{HKMahjongScoring.HEAVEN,new ScoreElement(){id = HKMahjongScoring.HEAVEN,name = "天胡",name_en="",point = 13}},
		{HKMahjongScoring.EARTH,new ScoreElement(){id = HKMahjongScoring.EARTH,name = "地胡",name_en="",point = 13}},
		{HKMahjongScoring.CLEAN,new ScoreElement(){id = HKMahjongScoring.CLEAN,name = "門前清",name_en="Concealed Hand",point = 1}},
		{HKMahjongScoring.SELF,new ScoreElement(){id = HKMahjongScoring.SELF,name = "自摸",name_en="Self-Drawn",point = 1}},
		{HKMahjongScoring.ON_GUNG,new ScoreElement(){id = HKMahjongScoring.ON_GUNG,name = "槓上開花",name_en="Add Glory to Gong",point = 1}},
		{HKMahjongScoring.BOTTOM,new ScoreElement(){id = HKMahjongScoring.BOTTOM,name = "海底撈月",name_en="Final Draw",point = 1}},
		{HKMahjongScoring.MIXED_ONE_COLOR,new ScoreElement(){id = HKMahjongScoring.MIXED_ONE_COLOR,name = "混一色",name_en="Mixed One Suit",point = 4}},
		{HKMahjongScoring.ONE_COLOR,new ScoreElement(){id = HKMahjongScoring.ONE_COLOR,name = "清一色",name_en="Pure One Suit",point = 8}},
		{HKMahjongScoring.MINOR_4_HONOR,new ScoreElement(){id = HKMahjongScoring.MINOR_4_HONOR,name = "小四喜",name_en="Small Four Winds",point = 13}},
		{HKMahjongScoring.MAJOR_4_HONOR,new ScoreElement(){id = HKMahjongScoring.MAJOR_4_HONOR,name = "大四喜",name_en="Big Four Winds",point = 13}},
		{HKMahjongScoring.MINOR_3_DRAGON,new ScoreElement(){id = HKMahjongScoring.MINOR_3_DRAGON,name = "小三元",name_en="Small Three Dragons",point = 5}},
		{HKMahjongScoring.MAJOR_3_DRAGON,new ScoreElement(){id = HKMahjongScoring.MAJOR_3_DRAGON,name = "大三元",name_en="Big Three Dragons",point = 8}},
		{HKMahjongScoring.RED_DRAGON,new ScoreElement(){id = HKMahjongScoring.RED_DRAGON,name = "紅中",name_en="Red Dragon",point = 1}},
		{HKMahjongScoring.GREEN_DRAGON,new ScoreElement(){id = HKMahjongScoring.GREEN_DRAGON,name = "青發",name_en="Green Dragon",point = 1}},
		{HKMahjongScoring.WHITE_DRAGON,new ScoreElement(){id = HKMahjongScoring.WHITE_DRAGON,name = "白板",name_en="White Dragon",point = 1}},
		{HKMahjongScoring.HONOR_EAST,new ScoreElement(){id = HKMahjongScoring.HONOR_EAST,name = "東風",name_en="East Wind",point = 1}},
		{HKMahjongScoring.HONOR_SOUTH,new ScoreElement(){id = HKMahjongScoring.HONOR_SOUTH,name = "南風",name_en="South Wind",point = 1}},
		{HKMahjongScoring.HONOR_WEST,new ScoreElement(){id = HKMahjongScoring.HONOR_WEST,name = "西風",name_en="West Wind",point = 1}},
		{HKMahjongScoring.HONOR_NORTH,new ScoreElement(){id = HKMahjongScoring.HONOR_NORTH,name = "北風",name_en="North Wind",point = 1}},
		{HKMahjongScoring.HONOR_DOUBLE_EAST,new ScoreElement(){id = HKMahjongScoring.HONOR_DOUBLE_EAST,name = "雙東風",name_en="Double East Wind",point = 2}},
		{HKMahjongScoring.HONOR_DOUBLE_SOUTH,new ScoreElement(){id = HKMahjongScoring.HONOR_DOUBLE_SOUTH,name = "雙南風",name_en="Double South Wind",point = 2}},
		{HKMahjongScoring.HONOR_DOUBLE_WEST,new ScoreElement(){id = HKMahjongScoring.HONOR_DOUBLE_WEST,name = "雙西風",name_en="Double West Wind",point = 2}},
		{HKMahjongScoring.HONOR_DOUBLE_NORTH,new ScoreElement(){id = HKMahjongScoring.HONOR_DOUBLE_NORTH,name = "雙北風",name_en="Double North Wind",point = 2}},
		{HKMahjongScoring.NO_FLOWER,new ScoreElement(){id = HKMahjongScoring.NO_FLOWER,name = "無花",name_en="No Flower",point = 1}},
		{HKMahjongScoring.ALL_FLOWERS,new ScoreElement(){id = HKMahjongScoring.ALL_FLOWERS,name = "一台花",name_en="Flower One Suit",point = 2}},
		{HKMahjongScoring.ONE_FLOWER,new ScoreElement(){id = HKMahjongScoring.ONE_FLOWER,name = "花",name_en="Flower",point = 1}},
		{HKMahjongScoring.COMMAND_HAND,new ScoreElement(){id = HKMahjongScoring.COMMAND_HAND,name = "平胡",name_en="Command Hand",point = 1}},
		{HKMahjongScoring.ALL_PONGS,new ScoreElement(){id = HKMahjongScoring.ALL_PONGS,name = "碰碰胡",name_en="All Triplets",point = 3}},
		{HKMahjongScoring.THIRTEEN_1,new ScoreElement(){id = HKMahjongScoring.THIRTEEN_1,name = "十三么",name_en="Thirteen Wonders",point = 13}},
		{HKMahjongScoring.MIXED_9,new ScoreElement(){id = HKMahjongScoring.MIXED_9,name = "花么",name_en="9 and 1 with Honors",point = 1}},
		{HKMahjongScoring.ALL_9,new ScoreElement(){id = HKMahjongScoring.ALL_9,name = "清么九",name_en="9 and 1 no Honors",point = 13}},
	};

	//score in points (fan)
	public static int[,] HK_POINTS_TABLE = new int[,] { 
		{1,0},{2,1},{4,2},{8,4},{16,8},
		{24,12},{32,16},{48,24},{64,32},{96,48},
		{128,64},{192,96},{256,128},{384,192}};

	/// <summary>
	/// A full deck with flowers, as built by Card.NewDeck when flowers are enabled.
	/// </summary>
	public const int cardsPerDeck = 144;
	/// <summary>
	/// Also used as the fan cap: HK_POINTS_TABLE has 14 rows (0..13), so a fan count above 13 is
	/// cut to 13 before indexing. Example: 13 fan gives row {384,192}, and column 1 gives 192 *
	/// SCORE_UNIT = 1920.
	/// </summary>
	public const int cardsPerHand = 13;

	/// <summary>
	/// Frames the claim window waits before AI seats that have not answered are treated as passing.
	/// </summary>
	const int WAIT_TIME = 60;

	public GameReportView reportView;
	/// <summary>
	/// Once true, Save also writes gameScores; it is set by either kind of win.
	/// </summary>
	bool isGameover;
	/// <summary>
	/// When set, RebuildGame goes straight back to the report screen instead of replaying the hand.
	/// </summary>
	bool isReportOn;

	/// <summary>
	/// Filled by Load and replayed in order by RebuildGame.
	/// </summary>
	private List<CommandEntity> commandsLoaded;
	/// <summary>
	/// The log entries keep references to the command objects themselves, so later changes to a
	/// command's card list (for example, a claimed card added to a pong) are part of what Save
	/// encodes.
	/// </summary>
	private List<CommandEntity> commandsLog = new List<CommandEntity>();

	RecordService recordUploader;

	GameMode gameMode;

	/// <summary>
	/// Adds the uploader used by SaveGamingRecords and registers ProcessRecordResult as its result
	/// callback.
	/// </summary>
	void Start() {
		recordUploader = gameObject.AddComponent<RecordService>();
		recordUploader.SetDelegate(ProcessRecordResult);
	}

	/// <summary>
	/// Needs players, dealer and wind to be set already, because Deal and CreateAIAgent index into
	/// them. It reads the win threshold and flower option, builds and shuffles the deck, keeps a
	/// copy, then deals and starts the AI agents.
	/// </summary>
	void InitializeGame(){
		print ("HKMahjongGame InitializeGame()");
		minScore = Root.ReadInt ("minimumWinScore");
		useFlower = (Root.ReadInt ("useFlower")==1);
		gameDeck = new List<Card> (Card.NewDeck (useFlower));

		// Shuffle: 100 passes, and each pass swaps every position with a randomly chosen one.
		System.Random l_random = new System.Random ();
		for (int l_count = 0; l_count < 100; l_count ++) {
			for (int l_index = 0; l_index < gameDeck.Count; l_index++) {
				// Random.Next() is never negative, so the modulo always yields a valid index from
				// 0 to Count-1.
				int l_index2 = l_random.Next () % gameDeck.Count;
				Card temp = gameDeck[l_index];
				gameDeck[l_index] = gameDeck[l_index2];
				gameDeck[l_index2] = temp;
			}
		}
		// Copied before Deal removes cards, so Save can store the full shuffled order and a later
		// Deal on it reproduces the same hands.
		deckBackup = new List<Card> (gameDeck);

		print ("deck after shuffled:");
		Card.Print (gameDeck);
		// Logs the shuffled order as a comma-separated list of card indices.
		string l_debug1 = string.Empty;
		foreach (Card l_card in gameDeck)
			l_debug1 += l_card.index + ",";
		print (l_debug1);

		Deal ();
		CreateAIAgent ();
	}

	/// <summary>
	/// Deals from the front of gameDeck in list order. Each player receives 13 non-flower cards;
	/// flowers go to myFlowers and do not count, so a player can take more than 13 cards off the
	/// wall. The dealer then draws up to 14. Replay depends on this being fully determined by the
	/// deck order.
	/// </summary>
	void Deal(){
		//init hands
		for (int i = 0; i < 4; i++){
			List<Card> l_cardsForPlayer = new List<Card>();
			List<Card> l_flowersForPlayer = new List<Card>();
			while (l_cardsForPlayer.Count < HKMahjongGame.cardsPerHand){
				Card l_card = gameDeck[0];
				if (l_card.IsFlower())
					l_flowersForPlayer.Add(l_card);
				else
					l_cardsForPlayer.Add(l_card);
				gameDeck.RemoveAt(0);
			}
			players[i].currentHand.myCards = l_cardsForPlayer;
			players[i].currentHand.myFlowers = l_flowersForPlayer;
		}
		// dealer is a 1-based seat, so players[dealer - 1] is the dealer's entry.
		while(players[dealer - 1].currentHand.myCards.Count < (HKMahjongGame.cardsPerHand + 1)){
			Card l_card = gameDeck[0];
			if (l_card.IsFlower())
				players[dealer - 1].currentHand.myFlowers.Add(l_card);
			else
				players[dealer - 1].currentHand.myCards.Add(l_card);
			gameDeck.RemoveAt(0);
		}
		print ("After deal, cards for players:");
		foreach (PlayerEntity p in players)
			p.currentHand.Print();
	}

	/// <summary>
	/// Starts one AI agent for each list index 1..3, which is seat i+1. Each agent gets the player
	/// at the next list index (wrapping from 3 to 0), the shared gameDeck list, and ProcessCommand
	/// as the callback for its moves.
	/// </summary>
	void CreateAIAgent(){
		for (int i = 1; i < 4; i++){
			AIPlayer aiPlayer = (AIPlayer)players[i];
			AIAgent l_agent = gameObject.AddComponent<AIAgent>();
			aiPlayer.aiAgent = l_agent;
			l_agent.StartAgent(aiPlayer, i+1,wind,dealer,gameDeck,players[ i == 3 ? 0 : i + 1],this.ProcessCommand);
			l_agent.enabled = true;
		}

	}

	/// <summary>
	/// Returns null when the wall is empty; PickAndPromptPlay treats that as a drawn game.
	/// </summary>
	Card PickCard(){
		if (gameDeck.Count == 0)
			return null;
		Card pickedCard = gameDeck[0];
		gameDeck.Remove(pickedCard);
		if (pickedCard.IsFlower())
			pickCounter++;
		return pickedCard;
	}

	/// <summary>
	/// Entry point for moves from the human's table view and the AI agents; index is the sender's
	/// 0-based list position. A discard opens the claim window. Claim answers are only stored in
	/// actions for Update to resolve. Kongs made on one's own turn and self-draw wins are carried
	/// out at once.
	/// </summary>
	void ProcessCommand(PlayerEntity sender, MJCommand command){

		print ("ProcessCommand from:" + sender.username + ", command=" + command.actionCode);

		int index = players.IndexOf (sender);

		switch (command.actionCode) {
		case MJAction.MJ_PLAY:

			// Logged before the claim window, so a replay sees the discard ahead of any claim on
			// it.
			commandsLog.Add(new CommandEntity(){command = command, issuerSeat = index});

			command.actionCards [0].player = index;
			discarded = new TransferedCard (sender, command.actionCards [0]);
			discardCounter++;

			//inq commands from other players:peng,chow,win,gung,+pickandpromptplay
			for (int i = 0; i < 4; i++)
				actions [i] = null;
			tableView.MJPlay (discarded);
			for (int i = 0; i < 4; i++){

				// Every AI agent, including a discarding one, is told about the discard; only the
				// others are asked to react.
				if (i !=0)
					((AIPlayer)players[i]).aiAgent.MJPlay(discarded);

				if (i != index){
					// The human's slot (index 0) is left null unless the human is the discarder.
					// Only a command arriving through ProcessCommand can fill it, because the
					// timeout in Update fills slots 1..3 only.
					if (i == 0){

					}else
						((AIPlayer)players[i]).aiAgent.PromptAction(discarded);

				}else{
					// The discarder cannot claim its own card, so its slot is pre-filled with a
					// pass.
					actions [i] = new MJCommand(MJAction.MJ_PASS, null);
				}
			}
			waitingTick = WAIT_TIME;
			waitForAction = true;
			break;
		// These answers to a discard are recorded here, not logged; claims are logged in Update
		// only if they are the ones that win the priority.
		case MJAction.MJ_CHOW:
		case MJAction.MJ_PONG:
		case MJAction.MJ_WIN:
		case MJAction.MJ_PASS:
		case MJAction.MJ_PENDING_CHOW:
			actions [index] = command;
			break;
		case MJAction.MJ_KONG:
			// The card count decides the kind of kong. Three cards is a claim on the discard
			// (three held plus the discard) and waits in the claim window. One card upgrades an
			// exposed triple. Any other count is a concealed kong made from the hand.
			int l_kongSize = command.actionCards.Count;
			if (l_kongSize == 3){
				actions[index] = command;
				break;
			}else{
				commandsLog.Add(new CommandEntity(){command = command, issuerSeat = index});
				tableView.CallAction (sender, command);
				// The flag makes Scoring add ON_GUNG if this player wins on the replacement draw.
				sender.currentHand.onKonging = true;
				foreach (Card l_card in command.actionCards)
					sender.currentHand.myCards.Remove (l_card);
				if (l_kongSize == 1){
					command.actionCards[0].player = index;
					foreach (List<Card> l_listT in sender.currentHand.tricks)
						if (Card.IsTriple(l_listT) && l_listT[0].GetCardType() == command.actionCards[0].GetCardType()){
						l_listT.Add(command.actionCards[0]);
						break;
					}
				}else{
					command.actionCards.Last().player = index;
					sender.currentHand.tricks.Add(command.actionCards);
					foreach (Card l_card in command.actionCards)
						l_card.hidden = true;
					// A concealed kong goes into tricks and hideKongs but not into kongs, so
					// Scoring still counts the hand as CLEAN.
					sender.currentHand.hideKongs.Add(command.actionCards);
				}
				// whosTurn is unchanged, so the same player draws a replacement card and is then
				// asked to discard again.
				PickAndPromptPlay();
			}
			break;
		case MJAction.MJ_SELFDRAW:

			commandsLog.Add(new CommandEntity(){command = command, issuerSeat = index});

			if (picked == null)
				picked = new TransferedCard(sender,sender.currentHand.myCards.Last());
			picked.card.win = true;
			picked.card.player = index;
			tableView.CallAction (sender, command);
			//SCORING
			List<ScoreElement> l_scoreElements = Scoring (sender);
			int l_scores = CountPoints (l_scoreElements);
			print ("scores=" + l_scores);
			if (l_scores > cardsPerHand)
				l_scores = cardsPerHand;

			//check scores and inform the winner
			int l_scoreResult = SCORE_UNIT * HK_POINTS_TABLE [l_scores, 1];
			//SELF DRAW: the winner scores 3 times, each other player loses once
			for (int i = 0; i < 4; i++)
				gameScores[i] = (index == i) ? l_scoreResult * 3 : -l_scoreResult;
			//check for insufficient funds for settlement
			int l_floatingPot = 0;
			// Each record absorbs its change. A record that would drop below zero is clamped at 0,
			// its seat's loss is reduced by the shortfall, and the shortfall (a negative sum)
			// comes off the winner's gain. Example: a loser holding 25 loses 40, ends at -15, is
			// clamped to 0 with a change of -25, and the winner gets 120 - 15 = 105.
			for (int i = 0; i < 4; i++){
				Record l_record = players[i].currentRecord;
				l_record.matches++;
				l_record.score += gameScores[i];
				if (l_record.score < 0){
					l_floatingPot += l_record.score;
					gameScores[i] -= l_record.score;
					l_record.score = 0;
				}
			}
			gameScores[index] += l_floatingPot;
			players[index].currentRecord.score += l_floatingPot;

			//update all session records with same logic
			for (int i = 0; i < 4; i++){
				// Session records receive the already-adjusted changes, and they are not clamped
				// at zero.
				Record l_sessionRecord = players[i].sessionRecord;
				l_sessionRecord.score += gameScores[i];
				l_sessionRecord.matches++;
			}



			//update conclusion information
			players[index].currentRecord.selfDraws++;
			players[index].sessionRecord.selfDraws++;
			players[index].currentRecord.wins++;
			players[index].sessionRecord.wins++;
			foreach (ScoreElement l_se in l_scoreElements)
				players[index].currentRecord.fanCounter[(int)l_se.id]++;
			// Recomputed without the cap, so topScore and the stored WinHand use the full fan
			// count, not the capped table row.
			l_scores = CountPoints (l_scoreElements);
			bool l_isTop = false;
			if (l_scores > players[index].currentRecord.topScore) {
				players[index].currentRecord.topScore = l_scores;
				WinHand l_winHand = new WinHand ();
				l_winHand.score = l_scores;
				l_winHand.scoreElements = l_scoreElements;
				l_winHand.tricks = players[index].currentHand.tricks;
				l_winHand.cards = players[index].currentHand.myCards;
				l_winHand.flowers = players[index].currentHand.myFlowers;
				players[index].currentRecord.topScoreWinHand = l_winHand;
				// Only a new best by the human (index 0) flags the upload as a top score.
				if (index == 0)
					l_isTop = true;
			}
			StartCoroutine (SaveGamingRecords (l_isTop));

			// Removing and re-adding moves the winning card to the end of myCards.
			players[index].currentHand.myCards.Remove (picked.card);
			players[index].currentHand.myCards.Add (picked.card);
			tableView.ShowScore (l_scoreElements);
			whosTurn = index + 1;
			isGameover = true;
			break;
		}
	}

	void ProcessRecordResult(int resultCode,JSONNode record){
	}

	/// <summary>
	/// Empties all four claim slots and closes the claim window.
	/// </summary>
	void ClearActions(){
		for (int i = 0; i < 4; i++)
			actions [i] = null;
		waitForAction = false;
	}


	//the game logistic, run in main thread
	void Update () {

		// Claim resolution, once per frame while a discard is pending. It waits until all four
		// slots are filled, then takes the first match in priority order: win, kong, pong, then
		// chow from the next seat only. Otherwise the turn moves on.
		if (waitForAction) {

			// Checked before the timeout below fills empty AI slots, so passes filled in on a
			// timeout are seen on the following frame.
			bool l_actionArrived = true;
			foreach (MJCommand l_action in this.actions)
				if (l_action == null) {
					l_actionArrived = false;
					break;
				}
			if (--waitingTick <= 0) {
				for (int i = 1; i < 4; i++)
					if (actions[i] == null){
						print ("HK13MJ:waitForAction timeout!");
						print ("HK13MJ:no action=" + i);
						MJCommand l_passCommand = new MJCommand();
						l_passCommand.actionCode = MJAction.MJ_PASS;
						actions[i] = l_passCommand;
					}
			}
			if (l_actionArrived) {
				waitForAction = false;
				// Searching starts at the seat after the discarder in turn order (PrevSeat) and
				// keeps stepping with PrevSeat, so ties go to the nearest seat in turn order.
				// Example: whosTurn 2 checks seats 1, 4, then 3.
				int l_targetSeat = PrevSeat (whosTurn);

				//priority 1: WIN 
				for (int l_counter = 0; l_counter < 3; l_counter++) {

					// Only this loop tests for null; the later loops rely on l_actionArrived
					// having shown every slot filled.
					if (actions [l_targetSeat-1] != null && actions [l_targetSeat-1].actionCode == MJAction.MJ_WIN) {

						Stopwatch timer = Stopwatch.StartNew ();

						commandsLog.Add(new CommandEntity(){command = actions[l_targetSeat-1], issuerSeat = l_targetSeat-1});

						// Each seat's match count goes up by one for this hand, losers included.
						foreach (PlayerEntity l_player in players){
							l_player.currentRecord.matches++;
							l_player.sessionRecord.matches++;
						}
						print ("actionCode == MJAction.MJ_WIN,seat=" + l_targetSeat + ",this.discarded=" + discarded);
						discarded.card.win = true;
						tableView.CallAction (players[l_targetSeat-1], actions[l_targetSeat-1]);
						players[l_targetSeat-1].currentHand.myCards.Add (discarded.card);
						players[l_targetSeat-1].currentHand.myCards.Sort(new CardOrder());
						//SCORING

						List<ScoreElement> l_scoreElements = Scoring (players[l_targetSeat-1]);
						int l_scores = CountPoints (l_scoreElements);
						print ("scores=" + l_scores);
						if (l_scores > cardsPerHand)
							l_scores = cardsPerHand;
						print ("MJAction.MJ_WIN 1");
						players[l_targetSeat-1].currentRecord.wins++;
						players[l_targetSeat-1].sessionRecord.wins++;
						// Only the discarder pays, a single unit: 3 fan gives the winner +40 and
						// the discarder -40.
						gameScores[l_targetSeat-1] = SCORE_UNIT * HK_POINTS_TABLE [l_scores, 1];
						players[l_targetSeat-1].currentRecord.score += gameScores[l_targetSeat-1];
						players[whosTurn-1].currentRecord.losses++;
						players[whosTurn-1].sessionRecord.losses++;
						gameScores[whosTurn-1] = -SCORE_UNIT * HK_POINTS_TABLE [l_scores, 1];
						players[whosTurn-1].currentRecord.score += gameScores[whosTurn-1];
						print ("MJAction.MJ_WIN 2");
						// Only the discarder's record is clamped; any shortfall comes off the
						// winner's gain, as in the self-draw case.
						if (players[whosTurn-1].currentRecord.score < 0){
							int l_floatingScore = players[whosTurn-1].currentRecord.score;
							gameScores[whosTurn-1] -= l_floatingScore;
							players[whosTurn-1].currentRecord.score = 0;
							gameScores[l_targetSeat-1] += l_floatingScore;
							players[l_targetSeat-1].currentRecord.score += l_floatingScore;
						}
						print ("MJAction.MJ_WIN 3");
						//update all session records with same logic
						for (int k = 0; k < 4; k++)
							players[k].sessionRecord.score += gameScores[k];
						foreach (ScoreElement l_se in l_scoreElements)
							players[l_targetSeat-1].currentRecord.fanCounter[(int)l_se.id]++;

						//mark top winhand
						bool l_isTop = false;
						// Unlike the self-draw path, the value compared and stored here is the
						// capped fan count.
						if (l_scores > players[l_targetSeat-1].currentRecord.topScore) {
							players[l_targetSeat-1].currentRecord.topScore = l_scores;
							WinHand l_winHand = new WinHand ();
							l_winHand.score = l_scores;
							l_winHand.scoreElements = l_scoreElements;
							l_winHand.tricks = players[l_targetSeat-1].currentHand.tricks;
							l_winHand.cards = players[l_targetSeat-1].currentHand.myCards;
							l_winHand.flowers = players[l_targetSeat-1].currentHand.myFlowers;
							players[l_targetSeat-1].currentRecord.topScoreWinHand = l_winHand;
							if (l_targetSeat == 1)
								l_isTop = true;
						}
						print ("MJAction.MJ_WIN 4");
						timer.Stop ();
						print ("MJ13Timer:WinTime 0=" + timer.ElapsedMilliseconds);
						timer.Start ();

						StartCoroutine(SaveGamingRecords(l_isTop));


						// Removing and re-adding moves the won discard to the end of the winner's
						// cards.
						players[l_targetSeat-1].currentHand.myCards.Remove (discarded.card);
						players[l_targetSeat-1].currentHand.myCards.Add (discarded.card);
						tableView.ShowScore (l_scoreElements);
						// Turn passes to the winner here, after Scoring has run: Scoring tells a
						// self-draw from a discard win by comparing the winner with the whosTurn
						// player.
						whosTurn = l_targetSeat;

						ClearActions();
						isGameover = true;
						timer.Stop ();
						print ("MJ13Timer:WinTime 1=" + timer.ElapsedMilliseconds);
						return;

					}
					l_targetSeat = PrevSeat (l_targetSeat);
				}



				//PRIORITY 2: GUNG
				l_targetSeat = PrevSeat (whosTurn);
				// Kong claim: the discard completes the claimer's three cards. The turn moves to
				// the claimer, who draws a replacement card.
				for (int l_counter = 0; l_counter < 3; l_counter++) {
					if (actions[l_targetSeat-1].actionCode == MJAction.MJ_KONG) {
						commandsLog.Add(new CommandEntity(){command = actions[l_targetSeat-1], issuerSeat = l_targetSeat-1});

						PlayerEntity l_gungPlayer = players[l_targetSeat-1];
						tableView.CallAction (l_gungPlayer,actions[l_targetSeat-1]);
						l_gungPlayer.currentHand.onKonging = true;
						foreach (Card l_card in actions[l_targetSeat-1].actionCards)
							l_gungPlayer.currentHand.myCards.Remove(l_card);
						// The log entry added above refers to this same list, so the saved command
						// already contains the claimed card and the replay does not add it again.
						actions[l_targetSeat-1].actionCards.Add(discarded.card); //the card kongd will be the last
						// Cleared before the replacement draw, so the claimed card is not moved
						// into the discard pools.
						discarded = null;
						l_gungPlayer.currentHand.tricks.Add(actions[l_targetSeat-1].actionCards);
						l_gungPlayer.currentHand.kongs.Add(actions[l_targetSeat-1].actionCards);
						whosTurn = l_targetSeat;
						ClearActions();
						PickAndPromptPlay();
						return;
					}
					l_targetSeat = PrevSeat (l_targetSeat);
				}

				//PRIORITY 3: PENG
				l_targetSeat = PrevSeat (whosTurn);
				for (int l_counter = 0; l_counter < 3; l_counter++) {
					// Pong claim: the turn moves to the claimer, who discards next without
					// drawing.
					if (actions[l_targetSeat-1].actionCode == MJAction.MJ_PONG) {
						commandsLog.Add(new CommandEntity(){command = actions[l_targetSeat-1], issuerSeat = l_targetSeat-1});

						PlayerEntity l_pengPlayer = players[l_targetSeat-1];
						tableView.CallAction (l_pengPlayer,actions[l_targetSeat-1]);
						foreach (Card l_card in actions[l_targetSeat-1].actionCards)
							l_pengPlayer.currentHand.myCards.Remove(l_card);
						// The log entry refers to this same list, so the saved pong already
						// includes the claimed card.
						actions[l_targetSeat-1].actionCards.Add(discarded.card); //the card that pong-ed will be the last
						l_pengPlayer.currentHand.tricks.Add(actions[l_targetSeat-1].actionCards);
						l_pengPlayer.currentHand.pongs.Add(actions[l_targetSeat-1].actionCards);
						whosTurn = l_targetSeat;
						PromptPlay(l_targetSeat);
						ClearActions();
						discarded = null;
						return;
					}
					l_targetSeat = PrevSeat (l_targetSeat);
				}

				//PRIORITY 4: CHOW
				l_targetSeat = PrevSeat (whosTurn);
				// Only the seat right after the discarder in turn order may chow, so only one slot
				// is checked.
				if (actions[l_targetSeat-1].actionCode == MJAction.MJ_CHOW) {
					commandsLog.Add(new CommandEntity(){command = actions[l_targetSeat-1], issuerSeat = l_targetSeat-1});

					PlayerEntity l_chowPlayer = players[l_targetSeat-1];
					tableView.CallAction (l_chowPlayer,actions[l_targetSeat-1]);
					foreach (Card l_card in actions[l_targetSeat-1].actionCards)
						l_chowPlayer.currentHand.myCards.Remove(l_card);
					//the ownership of the card chow-ed is that of the other, and move it to the middle of the chows
					actions[l_targetSeat-1].actionCards.Last().player = discarded.card.player;
					// Insert changes the same list held by the log entry, so the saved chow
					// already holds three cards with the claimed one in the middle.
					actions[l_targetSeat-1].actionCards.Insert(1,discarded.card);
					l_chowPlayer.currentHand.tricks.Add(actions[l_targetSeat-1].actionCards);
					l_chowPlayer.currentHand.chows.Add(actions[l_targetSeat-1].actionCards);
					whosTurn = l_targetSeat;
					PromptPlay(l_targetSeat);
					ClearActions();
					discarded = null;
					return;
				}
				//PRIORITY 4.5: CHOW PENDING
				if (actions[0].actionCode == MJAction.MJ_PENDING_CHOW) {
					waitingTick = WAIT_TIME;
					waitForAction = true;
					return;
				}

				//LAST: PICK
				ClearActions();
				// Nobody claimed: the turn passes to the next seat in turn order. Its draw moves
				// the pending discard into the pools.
				whosTurn = PrevSeat (whosTurn);
				print ("calling PickAndPromptPlay");
				PickAndPromptPlay ();
			}
		}
	}

	/// <summary>
	/// Waits 0.1 s, then archives each seat's current and session records. An upload happens only
	/// when the human's currentRecord is the same object as its scoringRecord and the uploader
	/// exists.
	/// </summary>
	IEnumerator SaveGamingRecords(bool isTop){
		yield return new WaitForSeconds(0.1f);
		((Player)players[0]).ArchiveCurrentRecord ();
		for (int i = 1; i < 4; i++) {
			((AIPlayer)players [i]).ArchiveRecord ();
		}
		foreach (PlayerEntity p in players)
			p.ArchiveSessionRecord();
		if (players[0].currentRecord == ((Player)players[0]).scoringRecord && recordUploader != null)
			recordUploader.UploadRecord(players[0].userid,players[0].currentRecord.ToJSONNode(isTop).ToString());
	}

	/// <summary>
	/// Draws for the whosTurn seat until it gets a non-flower card. Every draw, flowers included,
	/// is logged so that the replay removes the same cards from the wall. An empty wall ends the
	/// hand as a draw, with ShowScore(null) and no score changes.
	/// </summary>
	void PickAndPromptPlay(){
		bool pickDone = false;
		while (!pickDone) {
			Card pickedCard = PickCard();
			if (pickedCard == null) {
				// The game is over
				foreach (PlayerEntity p in players){
					p.currentRecord.matches++;
					p.sessionRecord.matches++;
				}
				tableView.ShowScore (null);
				ClearActions();
				break;
			} else {
				MJCommand l_pickCommand = new MJCommand (MJAction.MJ_PICK, new List<Card>(new Card[]{pickedCard}));
				commandsLog.Add(new CommandEntity(){command = l_pickCommand, issuerSeat = whosTurn-1});

				if (pickedCard.IsFlower()) {
					players[whosTurn-1].currentHand.myFlowers.Add (pickedCard);
				}else {
					// Sorted before the new card is added, so the drawn card stays last in the
					// hand.
					players[whosTurn-1].currentHand.myCards.Sort(new CardOrder());
					players[whosTurn-1].currentHand.picked = pickedCard;
					players[whosTurn-1].currentHand.myCards.Add (pickedCard);
					pickDone = true;
					picked = new TransferedCard(players[whosTurn-1], pickedCard);
					tableView.MJPick (players [whosTurn - 1]);
					// The previous discard went unclaimed, so it now goes into both the shared
					// pool and the discarder's own pool.
					if (discarded != null){
						discardedPool.Add(discarded);
						discarded.player.currentHand.discardedPool.Add(discarded.card);
						discarded = null;
					}
					print ("PickAndPromptPlay calling promptplay");
					PromptPlay (whosTurn);
				}
			}
		}
	}

	/// <summary>
	/// Call order matters: players, seats and the delegate are stored and hands reset before
	/// InitializeGame deals. The dicing view then calls DicingComplete, which continues to the deal
	/// and the table.
	/// </summary>
	public void GameStart(GameMode _gameMode, List<PlayerEntity> players, int wind, int match, int dealer, ProcessNextGameDelegate _delegate){
		print ("HKMahjongGame GameStart()");
		Root.PlaySound ("start");
		gameMode = _gameMode;
		this.players = players;
		this.wind = wind;
		this.match = match;
		this.dealer = dealer;
		this.nextGameDelegate = _delegate;
		foreach (PlayerEntity p in players)
			p.currentHand = new MJHand();
		InitializeGame ();


		dicingView = gameObject.AddComponent<DicingView> ();
		dicingView.StartDice(players, DicingComplete);
		dicingView.enabled = true;
	}

	/// <summary>
	/// Relies on Load having already filled gameMode, gameDeck, commandsLoaded, gameScores and
	/// isReportOn. It sets up players and seats, then replays instead of shuffling and dicing.
	/// </summary>
	public void GameStartFromSavedGame(List<PlayerEntity> players, int wind, int match, int dealer, ProcessNextGameDelegate _delegate){
		print ("HKMahjongGame GameStart()");
		Root.PlaySound ("start");
		this.players = players;
		this.wind = wind;
		this.match = match;
		this.dealer = dealer;
		this.nextGameDelegate = _delegate;
		foreach (PlayerEntity p in players)
			p.currentHand = new MJHand();
		RebuildGame();
	}

	void DicingComplete(int exitCode,int[] diceValue){

		Root.Log ("DealingComplete:" + diceValue);
		// Exit code -1: the player left at the dice, with no dice.
		if (exitCode == -1) {
			nextGameDelegate (null);
			return;
		}

		//calculate the door
		door = dealer;
		// The door is found by stepping back from the dealer (sum % 4) + 2 times with PrevSeat.
		// Example: dealer 1 and dice 3+4+5 = 12 gives 12 % 4 = 0, so two steps: 1 to 4 to 3, and
		// door is 3.
		int l_doorStartSeat = (diceValue[0] + diceValue[1] + diceValue[2]) % 4;
		for (int i = 0; i < l_doorStartSeat+2; i++)
			door = PrevSeat (door);

		dealingView = gameObject.AddComponent<DealingView> ();
		dealingView.StartDeal(players,dealer,door,diceValue,DealingComplete);
		dicingView.enabled = false;
		dicingView = null;
	}

	/// <summary>
	/// Sorts every hand, starts the table view with GameFlow and ProcessCommand as its callbacks,
	/// and asks the dealer, who already holds 14 cards, to discard without a draw.
	/// </summary>
	void DealingComplete() {
		Root.Log ("DealingComplete");
		foreach (PlayerEntity p in players)
			p.currentHand.myCards.Sort (new CardOrder ());

		tableView = gameObject.AddComponent<TableView> ();
		tableView.StartPlay (gameMode,players,wind,match,dealer,door,gameDeck,this.GameFlow,this.ProcessCommand);
		dealingView.enabled = false;
		dealingView = null;

		whosTurn = dealer;
		print ("DealingComplete calling PromptPlay()");
		PromptPlay (whosTurn);
	}

	/// <summary>
	/// Seat 1 is the human and is prompted through the table view; any other seat is prompted
	/// through its AI agent.
	/// </summary>
	void PromptPlay(int seat){
		print ("HKMahjongGame:PromptPlay,seat=" + seat);
		if (seat == 1)
			tableView.PromptPlay();
		else
			((AIPlayer)players[seat-1]).aiAgent.PromptPlay();
	}

	/// <summary>
	/// Code 0 leaves with a null result. Code 1 opens the report on gameScores, which continues in
	/// NextGame.
	/// </summary>
	void GameFlow(int flowCode){
		Root.Log ("GameFlow,flowCode=" + flowCode);
		if (flowCode == 0){
			tableView.enabled = false;
			nextGameDelegate (null);
		} else if (flowCode == 1) {
			reportView = gameObject.AddComponent<GameReportView>();
			reportView.ShowReport(wind,match,players,gameScores,NextGame);
			tableView.enabled = false;
			tableView = null;
			isReportOn = true;
		}
	}

	/// <summary>
	/// Exit code 0 leaves with null. Any other code passes gameScores on so the next game can
	/// start.
	/// </summary>
	void NextGame(int exitCode){
		if (exitCode == 0) {
			nextGameDelegate (null);
			reportView.enabled = false;
		} else {
			nextGameDelegate (gameScores);
			reportView.enabled = false;
			reportView = null;
		}
	}

	/*
	 * static help functions
	 */
	//find previous seat
	public static int PrevSeat (int seat)
	{
		// Seats are 1..4 and wrap from 1 to 4. Turn order runs in this direction: after an
		// unclaimed discard, whosTurn moves to PrevSeat.
		return (seat == 1) ? 4 : seat - 1;
	}

	//find next seat
	public static int NextSeat (int seat)
	{
		// The inverse of PrevSeat, wrapping from 4 to 1.
		return (seat == 4) ? 1 : seat + 1;
	}

	//----------------------------------------
	//SCORING
	//----------------------------------------

	public bool Winnable(PlayerEntity player){
		// Sums the points of Scoring's elements, leaving out ONE_FLOWER, and compares the sum with
		// the configured minimum. Example: with a minimum of 3, SELF + CLEAN + ONE_FLOWER gives 2,
		// so the hand cannot win.
		List<ScoreElement> l_score = Scoring (player);
		int l_point = 0;
		foreach (ScoreElement l_se in l_score){
			l_se.print ();
			if (l_se.id != HKMahjongScoring.ONE_FLOWER)
				l_point += l_se.point;
		}
		print ("Winnable,score=" + l_point);
		return l_point >= minScore;
	}

	List<ScoreElement> Scoring(PlayerEntity winner){
		print ("Scoring:");
		// Returns the fan elements for the winner's hand. Fixed bonuses (heaven, concealed,
		// self-draw, suits, honors, winds, flowers) are found first. Then the cards are split into
		// suit groups and searched for the meld arrangement that scores best.
		MJHand l_hand = winner.currentHand;
		//init global variables
		l_hand.mTrios.Clear ();
		l_hand.mStraights.Clear ();
		l_hand.mTrios2.Clear ();
		l_hand.mScores.Clear();

		// A win is a self-draw when the winner is the player whose turn it is. In a discard win,
		// whosTurn still holds the discarder's seat at this point.
		bool l_isSelfDraw = (winner == players [whosTurn - 1]);
		List<ScoreElement> l_scores = new List<ScoreElement>();
		List<Card> l_allCards = new List<Card> (l_hand.myCards);
		//add the discarded card to hand
		if (!l_isSelfDraw && l_allCards.Count % 3 == 1)
			l_allCards.Add (discarded.card);
		l_allCards.Sort (new CardOrder ());
		//score 1: HEAVEN, EARTH
		if (discardCounter == 0)
			l_scores.Add(HKMJScores [HKMahjongScoring.HEAVEN]);
		if (discardCounter == 1)
			l_scores.Add(HKMJScores [HKMahjongScoring.EARTH]);

		//special win : 13 ONES
		if (Card.Is13Ones(l_allCards)){
			l_scores.Add(HKMJScores [HKMahjongScoring.THIRTEEN_1]);
			return l_scores;
		}
		//score 2: CLEAN is true when there are no chows,pongs,kongs
		if (l_hand.pongs.Count + l_hand.chows.Count + l_hand.kongs.Count == 0)
			l_scores.Add(HKMJScores [HKMahjongScoring.CLEAN]);
		//score 3: when is SELF DRAW

		if (l_isSelfDraw){
			l_scores.Add(HKMJScores [HKMahjongScoring.SELF]);
		}


		//score 4: suites : word,bamboo,circle,characters
		for (int i = 0; i < l_hand.hasSuite.Length; i++)
			l_hand.hasSuite[i] = false;
		foreach (Card c in l_hand.myCards) {
			if (c.IsWord())
				l_hand.hasSuite[3] = true;
			else
				l_hand.hasSuite[c.GetGroup()] = true;
		}
		// Each meld is classified by its first card.
		foreach (List<Card> c in l_hand.tricks) {
			if (c[0].IsWord())
				l_hand.hasSuite[3] = true;
			else
				l_hand.hasSuite[c[0].GetGroup()] = true;
		}
		//score 5 : ON GUNG
		if (l_hand.onKonging)
			l_scores.Add(HKMJScores [HKMahjongScoring.ON_GUNG]);
		//score 6 : THE BOTTOM OFF
		if (gameDeck.Count == 0)
			l_scores.Add(HKMJScores [HKMahjongScoring.BOTTOM]);
		//score 8 MIXED ONE COLOR, 9 ONE COLOR
		int l_suitCount = 0;
		for (int i = 0; i < 3; i++) {
			if (l_hand.hasSuite[i])
				l_suitCount++;
		}
		if (l_suitCount == 1) {
			if (l_hand.hasSuite[3])
				l_scores.Add(HKMJScores [HKMahjongScoring.MIXED_ONE_COLOR]);
			else
				l_scores.Add (HKMJScores [HKMahjongScoring.ONE_COLOR]);
		}
		//score 10: 4 OR 3 HONORS,3 DRAGON,RED DRAGON,GREEN DRAGON,WHITE DRAGON,EAST... and WIND。
		int[] l_honors = new int[4]{ 0, 0, 0, 0 };
		int[] l_dragons = new int[3]{ 0, 0, 0 };
		foreach (List<Card> l_trick in l_hand.tricks) {
			if (l_trick[0].IsHonor ())
				l_honors [l_trick [0].GetGroup () - 3] += 3;
			else if (l_trick[0].IsDragon ())
				l_dragons [l_trick [0].GetGroup () - 7] += 3;
		}
		foreach (Card l_card in l_allCards) {
			if (l_card.IsHonor ())
				l_honors [l_card.GetGroup () - 3]++;
			else if (l_card.IsDragon ())
				l_dragons [l_card.GetGroup () - 7]++;
		}
		int l_4Honors = l_honors [0] + l_honors [1] + l_honors [2] + l_honors [3];
		int l_3Dragons = l_dragons [0] + l_dragons [1] + l_dragons [2];
		//if 4 honors
		if (l_4Honors == 12)
			l_scores.Add (HKMJScores [HKMahjongScoring.MAJOR_4_HONOR]);
		else if (l_4Honors == 11)
			l_scores.Add (HKMJScores [HKMahjongScoring.MINOR_4_HONOR]);
		//if 3 dragons
		else if (l_3Dragons == 9)
			l_scores.Add (HKMJScores [HKMahjongScoring.MAJOR_3_DRAGON]);
		else if (l_3Dragons == 8)
			l_scores.Add (HKMJScores [HKMahjongScoring.MINOR_3_DRAGON]);
		else {
			if (l_dragons [0] == 3)
				l_scores.Add (HKMJScores [HKMahjongScoring.RED_DRAGON]);
			if (l_dragons [1] == 3)
				l_scores.Add (HKMJScores [HKMahjongScoring.GREEN_DRAGON]);
			if (l_dragons [2] == 3)
				l_scores.Add (HKMJScores [HKMahjongScoring.WHITE_DRAGON]);
		}
		//get position
		int l_positionWind = 0;
		int l_winnerSeat = players.IndexOf (winner) + 1;
		int l_step = 0;
		int l_seat = dealer;
		while (l_step < 4) {
			if (l_seat == l_winnerSeat)
				break;
			l_step++;
			l_seat = PrevSeat (l_seat);
			l_positionWind++;
		}
		// When the seat wind equals the round wind, a set of it scores the double entry. Otherwise
		// the seat wind and the round wind each score singly. The index is added to the enum
		// value, so the four entries of each kind must follow East, South, West, North order in
		// HKMahjongScoring.
		if (l_positionWind == this.wind) {
			if (l_honors [l_positionWind] == 3)
				l_scores.Add (HKMJScores [(HKMahjongScoring)((int)HKMahjongScoring.HONOR_DOUBLE_EAST + l_positionWind)]);
		} else {
			if (l_honors [l_positionWind] == 3)
				l_scores.Add (HKMJScores [(HKMahjongScoring)((int)HKMahjongScoring.HONOR_EAST + l_positionWind)]);
			if (l_honors [this.wind] == 3)
				l_scores.Add (HKMJScores [(HKMahjongScoring)((int)HKMahjongScoring.HONOR_EAST + this.wind)]);
		}
		//score 13 : FLOWER
		//if have FLOWER
		if (useFlower) {
			if (l_hand.myFlowers.Count == 0) {
				l_scores.Add (HKMJScores [HKMahjongScoring.NO_FLOWER]);
			} else {
				List<Card> l_flowers = new List<Card> (l_hand.myFlowers);
				bool l_allSeasons = Card.IsAllSeasons (l_flowers);
				bool l_allFlowers = Card.IsAllFlowers (l_flowers);
				if (l_allSeasons) {
					l_scores.Add (HKMJScores [HKMahjongScoring.ALL_FLOWERS]);
					for (int i = 0; i < 4; i++) {
						Card l_flower = Card.FindFlowerFromList (l_flowers, i * 2);
						l_flowers.Remove (l_flower);
					}
				}
				if (l_allFlowers) {
					l_scores.Add (HKMJScores [HKMahjongScoring.ALL_FLOWERS]);
					for (int i = 0; i < 4; i++) {
						Card l_flower = Card.FindFlowerFromList (l_flowers, i * 2 + 1);
						l_flowers.Remove (l_flower);
					}
				}
				List<Card> l_positionFlowers = new List<Card> ();
				l_positionFlowers = l_flowers.FindAll (flower => {
					return flower.GetFlowerIndex () % 4 == l_positionWind;
				});
				for (int i = 0; i < l_positionFlowers.Count; i++){
					l_scores.Add (HKMJScores [HKMahjongScoring.ONE_FLOWER]);
				}
			}
		}

		//calculate cards in groups
		List<Card>[] l_cardsInGroup = new List<Card>[HKMahjongGame.SCORE_UNIT];
		for (int i = 0; i < SCORE_UNIT; i++) {
			l_cardsInGroup [i] = new List<Card> ();
		}
		// Counts per card type; for a numbered suit i, the type of number j+1 is at index i*9 + j.
		int[] l_countOfCardType = Card.GetCardTypes (l_allCards);
		foreach (Card c in l_allCards) {
			l_cardsInGroup [c.GetGroup ()].Add (c);
		}
		//calculate pair,Trios,Straights
		bool l_found = false;
		// Word groups cannot form straights. A group of exactly two becomes the pair (the last one
		// found wins), and any other non-empty word group is taken as one trio.
		for (int i = 3; i < SCORE_UNIT; i++) {
			if (l_cardsInGroup [i].Count == 2) {
				l_found = true;
				l_hand.mPair = l_cardsInGroup [i].First ();
			} else if (l_cardsInGroup [i].Count > 0) {
				l_hand.mTrios.Add (l_cardsInGroup [i].First ());
			}
		}
		// With the pair among the word cards, every numbered suit must split exactly into trios
		// and straights.
		if (l_found) {
			print ("pairFound");
			SearchAllTricks (0, l_hand, l_cardsInGroup [0], l_cardsInGroup [1], l_cardsInGroup [2]);
		} else {
			// Otherwise the pair must come from the first numbered suit whose size is 2 mod 3.
			// Each type in it with two or more copies is tried as the pair: the two cards are
			// removed, the rest is searched, and the group is restored from the backup before the
			// next try.
			for (int i = 0; i < 3; i++) {
				if (l_cardsInGroup [i].Count % 3 == 2) {
					List<Card> l_curGroupBK = new List<Card> (l_cardsInGroup [i]);
					for (int j = 0; j < 9; j++) {
						int l_index = i * 9 + j;
						if (l_countOfCardType [l_index] >= 2) {
							Card l_c1 = Card.FindCardFromList (l_cardsInGroup [i], l_index);
							l_cardsInGroup [i].Remove (l_c1);
							Card l_c2 = Card.FindCardFromList (l_cardsInGroup [i], l_index);
							l_cardsInGroup [i].Remove (l_c2);
							l_hand.mPair = l_c1;
							print ("pairFound 2 : " + l_hand.mPair.GetCardType());
							SearchAllTricks (0, l_hand, l_cardsInGroup [0], l_cardsInGroup [1], l_cardsInGroup [2]);
							print ("SearchAllTricks exit");
						}
						l_hand.mStraights.Clear ();
						l_hand.mTrios2.Clear ();
						l_cardsInGroup [i] = new List<Card> (l_curGroupBK);
					}
					break;
				}
			}
		}
		// Adds the best arrangement's elements found by Scoring1 during the search; this stays
		// empty if no arrangement fits.
		l_scores.AddRange(l_hand.mScores);
		print ("scoring, scores.Count=" + l_scores.Count);
		return l_scores;
	}//end score begin

	//depth-first-search algorithm to search suite combinations
	private bool SearchAllTricks(int depth, MJHand hand,List<Card> g1,List<Card> g2,List<Card> g3) {
		// Depth-first search over the three suit groups. When all are empty, the current stacks
		// mTrios2 and mStraights describe a full split and go to Scoring1. A group whose size is
		// not a multiple of 3 fails at once. Otherwise the first non-empty group's lowest card is
		// tried as the start of a trio and then of a straight. Each choice is pushed before
		// recursing and popped after.
		print ("SearchAllTricks,depth=" + depth);
		print ("SearchAllTricks,g1=" + g1.Count + ",g2=" + g2.Count + ",g3=" + g3.Count);
		if (g1.Count + g2.Count + g3.Count == 0) {
			Scoring1(hand);
			print ("SearchAllTricks done,depth=" + depth);
			return true;
		}
		if (g1.Count % 3 != 0 || g2.Count % 3 != 0 || g3.Count % 3 != 0) {
			print ("SearchAllTricks failed,depth=" + depth);
			return false;
		}
		bool l_triosFound = false, l_straightFound = false;
		if (g1.Count > 0) {
			List<Card> l_tmpV = TryRemoveFirstTrio (g1);
			// The helpers may take fewer than three cards, so a remainder that is not a multiple
			// of 3 means the set was incomplete. Example: [1,1,1,2,3,4] minus a trio leaves
			// [2,3,4]. Minus a straight it leaves [1,1,4], which then fails both ways.
			if (l_tmpV.Count % 3 == 0){
				hand.mTrios2.Add (g1.First ());
				l_triosFound = SearchAllTricks (depth + 1, hand,l_tmpV, g2, g3);
				hand.mTrios2.Remove (hand.mTrios2.Last ());
			}
			l_tmpV = TryRemoveFirstStraight (g1);
			if (l_tmpV.Count % 3 == 0) {
				hand.mStraights.Add (g1.First ());
				l_straightFound = SearchAllTricks (depth + 1, hand,l_tmpV, g2, g3);
				hand.mStraights.Remove (hand.mStraights.Last ());
			}
		} else if (g2.Count > 0) {
			List<Card> l_tmpV = TryRemoveFirstTrio (g2);
			if (l_tmpV.Count % 3 == 0) {
				hand.mTrios2.Add (g2.First ());
				UnityEngine.Debug.Log("after TryRemoveFirstTrio tmpV.Count=" + l_tmpV.Count);
				UnityEngine.Debug.Log("hand.mTrios2.Add:"+g2.First().GetCardType());
				l_triosFound = SearchAllTricks (depth + 1, hand,g1, l_tmpV, g3);
				UnityEngine.Debug.Log("doing hand.mTrios2.Remove:"+hand.mTrios2.Last().GetCardType());
				hand.mTrios2.Remove (hand.mTrios2.Last ());
			}
			l_tmpV = TryRemoveFirstStraight (g2);
			if (l_tmpV.Count % 3 == 0) {
				hand.mStraights.Add (g2.First ());
				UnityEngine.Debug.Log("after TryRemoveFirstStraight,tmpV.Count=" + l_tmpV.Count);
				UnityEngine.Debug.Log("hand.mStraights.Add:"+g2.First().GetCardType());
				l_straightFound = SearchAllTricks (depth + 1, hand,g1, l_tmpV, g3);
				UnityEngine.Debug.Log("doing hand.mStraights.Remove:"+hand.mStraights.Last().GetCardType());
				hand.mStraights.Remove (hand.mStraights.Last ());
			}
		} else if (g3.Count > 0) {
			List<Card> l_tmpV = TryRemoveFirstTrio (g3);
			if (l_tmpV.Count % 3 == 0) {
				hand.mTrios2.Add (g3.First ());
				l_triosFound = SearchAllTricks (depth + 1, hand,g1, g2, l_tmpV);
				hand.mTrios2.Remove (hand.mTrios2.Last ());
			}
			l_tmpV = TryRemoveFirstStraight (g3);
			if (l_tmpV.Count % 3 == 0) {
				hand.mStraights.Add (g3.First ());
				l_straightFound = SearchAllTricks (depth + 1, hand,g1, g2, l_tmpV);
				hand.mStraights.Remove (hand.mStraights.Last ());
			}
		}
		print ("SearchAllTricks exited,depth=" + depth);
		return l_straightFound || l_triosFound;
	} //end SearchAllTricks

	//scoring all cards groups
	void Scoring1(MJHand hand) {
		// Scores one complete split. Trio representatives come from pongs, concealed and exposed
		// kongs, word trios and suit trios; straights come from chows and found straights. The
		// result replaces mScores only if it totals more points, so ties keep the earlier split.
		print ("Scoring1 called");
		List<ScoreElement> l_scores1 = new List<ScoreElement>();
		List<Card> l_byTrios = new List<Card>();
		foreach (List<Card> l_pong in hand.pongs) {
			l_byTrios.Add (l_pong.First ());
		}
		foreach (List<Card> l_hkGung in hand.hideKongs) {
			l_byTrios.Add (l_hkGung.First());
		}
		foreach (List<Card> l_kong in hand.kongs) {
			l_byTrios.Add (l_kong.First());
		}
		l_byTrios.AddRange (hand.mTrios);
		l_byTrios.AddRange (hand.mTrios2);

		List<Card> l_byStraights = new List<Card>();
		foreach (List<Card> l_chow in hand.chows) {
			l_byStraights.Add (l_chow.First ());
		}
		l_byStraights.AddRange (hand.mStraights);
		int[] l_byTriosCot = new int[27];
		int[] l_byStraightsCot = new int[27];
		int[] l_byStraightsCot2 = new int[27];
		foreach (Card l_trio in l_byTrios)
			if (!l_trio.IsWord ())
				l_byTriosCot [l_trio.GetCardType()]++;
		foreach (Card l_straight in l_byStraights)
			if (!l_straight.IsWord ())
				l_byStraightsCot [l_straight.GetCardType()]++;
		foreach (Card l_straight in hand.mStraights)
			if (!l_straight.IsWord ())
				l_byStraightsCot2 [l_straight.GetCardType()]++;
		//score 11: COMMAND HAND 
		if (l_byTrios.Count == 0 && !hand.mPair.IsWord ()) {
			l_scores1.Add(HKMJScores [HKMahjongScoring.COMMAND_HAND]);
		}
		//score 7: CLASSIFIED
		if (hand.mPair.IsWord () || hand.mPair.Is19()) {
			if (IsAll19orWord (l_byStraights, l_byTrios)) {
				if (hand.hasSuite [0] || hand.hasSuite [1] || hand.hasSuite [2]){
					if (l_byStraights.Count == 0){
						if (hand.hasSuite[3])
							l_scores1.Add(HKMJScores [HKMahjongScoring.MIXED_9]);
						else
							l_scores1.Add(HKMJScores [HKMahjongScoring.ALL_9]);
					}
				}
			}
		}
		//score 12: BIG BOAT
		print ("scoring1: check allpongs");
		// Every hand that has no straight and reaches this check gets ALL_PONGS, alongside any of
		// the above.
		if (l_byStraights.Count == 0){
			print ("scoring1: check allpongs ok!!");
			l_scores1.Add(HKMJScores [HKMahjongScoring.ALL_PONGS]);
		}
		//compare scores to find the biggest one
		if (CountPoints(l_scores1)> CountPoints(hand.mScores)){
			hand.mScores = l_scores1;
		}
		print ("scoring1: scores1.Count=" + l_scores1.Count);
	}//end Scoring1

	//depth-first-search algorithm for finding trios
	private List<Card> TryRemoveFirstTrio(List<Card> cards) {
		// Works on a copy, so the caller's list is unchanged. It removes the first card and then
		// up to two following cards of the same type. Example: [3,3,5] gives [5], which the caller
		// rejects as incomplete.
		List<Card> l_list2 = new List<Card> (cards);
		if (l_list2.Count == 0)
			return l_list2;
		Card l_card1 = l_list2.First();
		l_list2.Remove(l_card1);
		if (l_list2.Count == 0)
			return l_list2;
		Card l_card2 = l_list2.First();

		if (l_card2.GetCardType() == l_card1.GetCardType()) {
			l_list2.Remove(l_card2);
			if (l_list2.Count == 0)
				return l_list2;
			l_card2 = l_list2.First();
			if (l_card2.GetCardType() == l_card1.GetCardType())
				l_list2.Remove(l_card2);
		}
		return l_list2;
	}

	//depth-first-search algorithm for finding straights
	private List<Card> TryRemoveFirstStraight(List<Card> cards) {
		// Removes the first card, then one card of the next type and one of the type after, found
		// anywhere in the list. Each list holds one suit only, so a nine never links to the next
		// suit's one.
		List<Card> l_list2 = new List<Card> (cards);
		if (l_list2.Count == 0)
			return l_list2;
		Card l_card1 = l_list2.First();
		l_list2.Remove(l_card1);
		if (l_list2.Count == 0)
			return l_list2;
		//get next card
		Card l_card2 = Card.FindCardFromList(l_list2,l_card1.GetCardType() + 1);
		if (l_card2 != null) {
			l_list2.Remove(l_card2);
			if (l_list2.Count == 0)
				return l_list2;
			//get next card
			l_card2 = Card.FindCardFromList(l_list2, l_card1.GetCardType() + 2);
			if (l_card2 != null)
				l_list2.Remove(l_card2);
		}
		return l_list2;
	}

	//count the score in points
	private int CountPoints(List<ScoreElement> scores) {
		// Plain sum of points; an empty list gives 0. Unlike Winnable, ONE_FLOWER counts here.
		int l_point = 0;
		foreach (ScoreElement l_sc in scores) {
			l_point += l_sc.point;
		}
		return l_point;
	}

	//if all cards are 19's or words
	private bool IsAll19orWord(List<Card> straight, List<Card> trio) {
		// A straight passes when its first card has sequence number 1 or 7, and a trio passes when
		// it is a word or a 1/9.
		foreach (Card l_card in straight) {
			if (l_card.GetSequenceNumber() != 1 && l_card.GetSequenceNumber() != 7)
				return false;
		}
		foreach (Card l_card in trio) {
			if (!l_card.IsWord () && !l_card.Is19 ())
				return false;
		}
		return true;
	}

	/*
	 * Save When Quit
	 */
	public void Save(string header){
		// Keys are prefixed with header + "game_". It writes the door, the shuffled deck from
		// before the deal, the command log and the report flag. Scores are written, encrypted,
		// only once the hand is over.
		string l_tag = header + "game_";
		Root.WriteInt (l_tag + "door", this.door);
		//the main deck will be restored in original order to carry the deal
		Card.SaveList (this.deckBackup, l_tag + "deck");
		Root.WriteInt (l_tag + "numCommands", this.commandsLog.Count);
		for (int i = 0; i < commandsLog.Count; i++){
			commandsLog[i].Encode(l_tag + i + "_");
		}

		if (isGameover)
			for (int i = 0; i < 4; i++)
				Root.WriteIntEncrypted (l_tag + "gameScore_" + i, gameScores [i]);
		Root.WriteInt (l_tag + "reportOn",isReportOn ? 1 : 0);
	}

	/// <summary>
	/// Returns false if no door key exists under the prefix. The win threshold, flower option and
	/// mode come from the unprefixed settings keys. The deck and commands are only read here;
	/// GameStartFromSavedGame later uses them.
	/// </summary>
	public bool Load(string file){
		string l_tag = file + "game_";
		//check if it is a valid file
		if (!Root.HasKey (l_tag + "door"))
			return false;
		// The options of the saved hand are the ones stored: a resumed hand keeps its rules.
		gameMode = (GameMode)Root.ReadInt ("gameMode");
		minScore = Root.ReadInt ("minimumWinScore");
		useFlower = (Root.ReadInt ("useFlower") == 1);
		Card.NewDeck (useFlower);
		this.door = Root.ReadInt (l_tag + "door");
		//the main deck will be restored in original order to carry the deal
		gameDeck = Card.LoadList (l_tag + "deck");
		deckBackup = new List<Card> (gameDeck);
		commandsLoaded = new List<CommandEntity>();
		int l_limit = Root.ReadInt (l_tag + "numCommands");
		for (int i = 0; i < l_limit; i++) {
			commandsLoaded.Add (CommandEntity.Decode(l_tag+i+"_"));
		}
		// Score keys exist only for a hand that was saved after it ended.
		if (Root.HasKey (l_tag + "gameScore_0"))
			for (int i = 0; i < 4; i++)
				gameScores [i] = Root.ReadEncryptedInt (l_tag + "gameScore_" + i);
		isReportOn = (Root.ReadInt (l_tag + "reportOn") == 1);
		return true;
	}

	/// <summary>
	/// Puts a saved hand back together. If the report was showing, it returns straight to it.
	/// Otherwise it deals the restored deck, which gives the same hands, then applies each logged
	/// command to the hands, wall and turn without prompting anyone, and finally resumes from the
	/// last command.
	/// </summary>
	void RebuildGame(){
		if (isReportOn) {
			reportView = gameObject.AddComponent<GameReportView> ();
			reportView.ShowReport (wind, match, players, gameScores, NextGame);
			isReportOn = true;
			return;
		}

		Deal ();
		foreach (PlayerEntity p in players)
			p.currentHand.myCards.Sort (new CardOrder ());
		CreateAIAgent();

		foreach (CommandEntity l_saved in commandsLoaded) {
			print ("RebuildCommand from:" + l_saved.issuerSeat + ", command=" + l_saved.command.actionCode);
			int index = l_saved.issuerSeat;
			PlayerEntity sender = players[index];
			MJCommand command = l_saved.command;
			// Each replayed entry goes back into commandsLog, so a later Save writes the full
			// history again.
			commandsLog.Add(l_saved);
			switch (command.actionCode) {
			case MJAction.MJ_PICK:
				whosTurn = index + 1;
				Card l_pickCard = command.actionCards [0];
				// Drawn cards are taken out of the wall by identity, since replayed draws come
				// from the log rather than the front of the deck.
				gameDeck.Remove (l_pickCard);
				if (l_pickCard.IsFlower ())
					sender.currentHand.myFlowers.Add (l_pickCard);
				else {
					sender.currentHand.myCards.Sort (new CardOrder ());
					sender.currentHand.picked = l_pickCard;
					sender.currentHand.myCards.Add (l_pickCard);
					picked = new TransferedCard (sender, l_pickCard);
					if (discarded != null) {
						discardedPool.Add (discarded);
						discarded.player.currentHand.discardedPool.Add (discarded.card);
						discarded = null;
					}
				}
				break;
			case MJAction.MJ_PLAY:
				whosTurn = index + 1;
				command.actionCards [0].player = index;
				sender.currentHand.myCards.Remove(command.actionCards[0]);
				discarded = new TransferedCard (players[index], command.actionCards [0]);
				discardCounter++;
				//inq commands from other players:peng,chow,win,gung,+pickandpromptplay
				for (int i = 0; i < 4; i++){
					if (i !=0)
						((AIPlayer)players[i]).aiAgent.MJPlay(discarded);
					// The AI agents that could claim get the discard stored directly instead of
					// being asked to react.
					if (i != index && i != 0){
						((AIPlayer)players[i]).aiAgent.discarded = discarded;
					}

				}
				foreach (PlayerEntity p in players)
					p.currentHand.myCards.Sort (new CardOrder ());
				break; 
			case MJAction.MJ_CHOW:
				foreach (Card l_chow in command.actionCards) {
					sender.currentHand.myCards.Remove(l_chow);
				}
				// The saved chow already holds the claimed card, as Update inserted it before
				// saving, so nothing is inserted here.
				command.actionCards.Last().player = discarded.card.player;
				sender.currentHand.tricks.Add (command.actionCards);
				sender.currentHand.chows.Add (command.actionCards);
				whosTurn = index + 1;
				break;
			case MJAction.MJ_PONG:
				foreach (Card l_pong in command.actionCards) {
					sender.currentHand.myCards.Remove(l_pong);
				}
				sender.currentHand.tricks.Add (command.actionCards);
				sender.currentHand.pongs.Add (command.actionCards);
				discarded = null;
				whosTurn = index + 1;
				break;
			case MJAction.MJ_KONG:
				sender.currentHand.onKonging = true;
				foreach (Card l_gung in command.actionCards) {
					sender.currentHand.myCards.Remove(l_gung);
				}
				command.actionCards.Last().player = index;
				int l_kongSize = command.actionCards.Count;
				// One card upgrades an existing triple. If the issuer already holds the turn, the
				// kong was concealed. Otherwise it was a claim on the pending discard, which is
				// then cleared.
				if (l_kongSize == 1){
					foreach (List<Card> l_trick in sender.currentHand.tricks) {
						if (Card.IsTriple(l_trick) && l_trick[0].GetCardType() == command.actionCards[0].GetCardType()){
							l_trick.Add(command.actionCards[0]);
							break;
						}
					}
				}else if (whosTurn == index + 1){
					sender.currentHand.tricks.Add (command.actionCards);
					foreach (Card l_card in command.actionCards)
						l_card.hidden = true;
					sender.currentHand.hideKongs.Add(command.actionCards);
				}else{
					discarded = null;
					sender.currentHand.tricks.Add (command.actionCards);
					sender.currentHand.kongs.Add (command.actionCards);
				}
				whosTurn = index + 1;
				break;

			}
		}
		tableView = gameObject.AddComponent<TableView> ();
		tableView.StartPlay (gameMode,players,wind,match,dealer,door,gameDeck,this.GameFlow,this.ProcessCommand);

		// How play resumes depends on the last logged command: a discard reopens the claim window,
		// a draw or claim prompts that seat to discard, a kong draws a replacement, and a win
		// shows its score again.
		if (commandsLoaded.Count > 0) {
			CommandEntity l_saved = commandsLoaded.Last ();
			int index = l_saved.issuerSeat;
			PlayerEntity sender = players [index];
			MJCommand command = l_saved.command;
			UnityEngine.Debug.Log ("lastCommand=" + command.actionCode);
			switch (command.actionCode) {
			case MJAction.MJ_PLAY:
				tableView.MJPlay (discarded);
				// The AI seats and the discarder are pre-filled with passes, so only the human's
				// answer is awaited. The AI agents are not asked again.
				for (int i = 0; i < 4; i++) {
					if (i != index) {
						if (i == 0) {
						} else
							actions [i] = new MJCommand (MJAction.MJ_PASS, null);
					} else {
						actions [i] = new MJCommand (MJAction.MJ_PASS, null);
					}
				}
				waitingTick = WAIT_TIME;
				waitForAction = true;
				break;
			case MJAction.MJ_CHOW:
			case MJAction.MJ_PONG:
			case MJAction.MJ_PICK:
				whosTurn = index + 1;
				PromptPlay (whosTurn);
				break;
			case MJAction.MJ_KONG:
				PickAndPromptPlay ();
				break;
			case MJAction.MJ_SELFDRAW:
				picked.card.win = true;
				picked.card.player = index;
				tableView.CallAction (sender, command);
				// Scores are computed only for display; records and gameScores are not touched
				// again.
				List<ScoreElement> l_scoreElements = Scoring (sender);
				sender.currentHand.myCards.Remove (picked.card);
				sender.currentHand.myCards.Add (picked.card);
				tableView.ShowScore (l_scoreElements);
				whosTurn = index + 1;
				isGameover = true;
				break;
			case MJAction.MJ_WIN:
				discarded.card.win = true;
				tableView.CallAction (sender, command);
				sender.currentHand.myCards.Add (discarded.card);
				sender.currentHand.myCards.Sort (new CardOrder ());
				l_scoreElements = Scoring (sender);
				sender.currentHand.myCards.Remove (discarded.card);
				sender.currentHand.myCards.Add (discarded.card);
				tableView.ShowScore (l_scoreElements);
				whosTurn = index + 1;
				isGameover = true;
				break;
			}
		} else {
			// Nothing was logged, so the dealer starts by discarding, as in DealingComplete.
			whosTurn = dealer;
			PromptPlay (whosTurn);
		}
	}
}
