/*
 * Boots the main scene, builds the AI opponents, restores the stored accounts, then runs the main
 * menu and the single-player sessions. The `view` field and `handObject` gate everything. While
 * either is set, the menu neither draws nor takes input. Close clears `view`, and EndHand clears
 * `handObject`. A session seats the current player and the AI opponents, then creates one
 * HKMahjongGame per hand. Its NextGame callback moves dealer, match and wind forward until the
 * session's hand count is reached or a battle result takes over. Leaving a hand part-way writes it
 * under the "save_" keys, and StartGame resumes it before any options are offered.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.nordetia.hkmahjong.online;

/// <summary>
/// The start: lives on the MainCamera of the main scene. It shows the splash, then the main menu,
/// and runs the single-player sessions: hands, the next hand, the session's end, battle results,
/// and the saved unfinished hand.
/// </summary>
public class HKMahjong : MonoBehaviour {

	public const int INITIAL_SCORING_SCORE = 1000;
	public const int INITIAL_BATTLE_SCORE = 1000;
	public const int INITIAL_ONLINE_SCORE = 1000;

	/// <summary>
	/// A session ends once wind * 4 + match reaches this count, that is four winds of four hands
	/// each.
	/// </summary>
	const int HANDS_PER_SESSION = 16;
	/// <summary>
	/// Prefix of every key of the saved hand. The presence of SAVE + "mode" alone decides whether
	/// StartGame resumes.
	/// </summary>
	const string SAVE = "save_";

	public static HKMahjong Instance;

	public HKMahjongGame game;
	public List<AIPlayer> scoringAIProfiles;
	/// <summary>
	/// Holds the same three scoring objects plus two NPCs. ResumeGame looks every saved opponent id
	/// up here, so ids of both modes can be found.
	/// </summary>
	List<AIPlayer> battleAIProfiles;

	static string[] menuItems = {"menu_start", "menu_online", "menu_rank", "menu_settings", "menu_help"};
	/// <summary>
	/// Filled by OnGUI with the rects it last drew, so Released hit-tests the most recently drawn
	/// layout.
	/// </summary>
	Rect[] rectItems = new Rect[menuItems.Length];
	Vector2 originTouchPos;
	bool menuOn;
	/// <summary>
	/// The screen on top of the menu. While it is non-null the menu is hidden and deaf.
	/// </summary>
	MonoBehaviour view;
	DialogView dialog;
	/// <summary>
	/// Latches once the web help page has been visible, so a page that has not appeared yet is not
	/// taken as closed.
	/// </summary>
	bool helpShown;
	/// <summary>
	/// photoFile is the imageFile whose photo is in place. photoLoading is the URL being
	/// downloaded, which keeps Update from starting a new download every frame.
	/// </summary>
	string photoFile, photoLoading;

	GameObject handObject;
	GameMode gameMode;
	List<PlayerEntity> players;
	/// <summary>
	/// wind counts rounds of four hands, match is the hand within the round (0 to 3), and dealer is
	/// a seat index.
	/// </summary>
	int wind, match, dealer;

	void Start () {
		Instance = this;
		Root.language = Root.ReadInt("language");
		if (Root.soundPlayer == null) {
			Root.soundPlayer = new GameObject("SoundPlayer");
			Root.soundPlayer.AddComponent<AudioSource>();
			Root.soundPlayer.transform.parent = transform;
		}
		CreateAIProfiles();
		RestoreAccount();
		// The splash becomes the top view, so the menu stays hidden until its delegate, ShowMenu,
		// closes it.
		SplashView splash = gameObject.AddComponent<SplashView>();
		splash.setDelegate(ShowMenu);
		view = splash;
	}

	// The AI opponents: three for scoring games, and in battle the same three and two NPCs that
	// fill seats when too few opponents are left.
	void CreateAIProfiles() {
		scoringAIProfiles = new List<AIPlayer>{
			NewAI(1, "阿明", "Ming", "退休的茶樓老闆，打牌穩陣。", "A retired tea house owner who plays it safe.", Gender_.MALE, 2, 1000),
			NewAI(2, "美玲", "Mei Ling", "愛做大牌的銀行職員。", "A bank clerk who loves big hands.", Gender_.FEMALE, 3, 1200),
			NewAI(3, "大雄", "Hung", "街坊麻雀王，出手快。", "The neighbourhood champion, quick to claim.", Gender_.MALE, 4, 1500),
		};
		battleAIProfiles = new List<AIPlayer>(scoringAIProfiles){
			NewAI(4, "陪打員甲", "Sparring A", "陪你練習的對手。", "A sparring partner.", Gender_.MALE, 0, 500),
			NewAI(5, "陪打員乙", "Sparring B", "陪你練習的對手。", "A sparring partner.", Gender_.FEMALE, 0, 500),
		};
		// Indices 3 and 4 are the two entries appended after the three scoring profiles. As NPCs
		// they count as out in ShowBattleResult's all-out test, and EndBattle leaves their status
		// alone.
		battleAIProfiles[3].provisioningStatus = ProvisioningStatus.PROVISION_NPC;
		battleAIProfiles[4].provisioningStatus = ProvisioningStatus.PROVISION_NPC;
	}

	static AIPlayer NewAI(int aiId, string name, string name_en, string intro, string intro_en, Gender_ gender, int skillLevel, int initialScore) {
		AIPlayer ai = new AIPlayer();
		ai.aiId = aiId;
		ai.userid = "ai_" + aiId;
		ai.username = name;
		ai.username_en = name_en;
		ai.introduction = intro;
		ai.introduction_en = intro_en;
		ai.gender = gender;
		ai.imageFile = "ai_" + aiId;
		ai.initialScore = initialScore;
		ai.SetSkillLevel(skillLevel);
		ai.skill_makeBigDeals = skillLevel;
		ai.BuildAISkills();
		// Only when no stored record can be restored does the opponent start from a reset score.
		if (!ai.unarchiveRecord())
			ai.ResetScore();
		return ai;
	}

	// The accounts stored by earlier logins; without one the player is a guest on the device account.
	// The e-mail account in use is the current user (a registration stores only that one).
	void RestoreAccount() {
		int accountType = Root.ReadInt(Root.REGISTRY_CURRENT_ACCOUNTTYPE);
		Account.devicePlayer = Player.UnArchive(Root.ReadString(Root.REGISTRY_DEVICE_USER)) ?? new Player();
		Account.fbPlayer = Player.UnArchive(Root.ReadString(Root.REGISTRY_FB_USER));
		Account.nordetiaPlayer = Player.UnArchive(Root.ReadString(accountType == 1 ? Root.REGISTRY_CURRENT_USER : Root.REGISTRY_NORDETIA_USER));
		// For example, account type 2 with no stored Facebook user gives null and falls back to
		// the device player, and so does type 0.
		Account.currentPlayer = (accountType == 1 ? Account.nordetiaPlayer : accountType == 2 ? Account.fbPlayer : null)
			?? Account.devicePlayer;
	}

	void ShowMenu() {
		Close();
		menuOn = true;
	}

	// Removes the screen on top of the menu.
	void Close() {
		if (view != null)
			Destroy(view);
		// Cleared at once, so the menu gates open on the next check.
		view = null;
	}

	void Update () {
		// Checked every frame. Once the current imageFile's photo is in place, LoadPhoto returns
		// at its first test.
		LoadPhoto(Account.currentPlayer);
		if (view is HelpView) {
			helpShown |= WebMediator.IsVisible();
			if (Input.GetKeyUp(KeyCode.Escape) || helpShown && !WebMediator.IsVisible()) {
				WebMediator.Hide();
				helpShown = false;
				Close();
			}
			// While help is up, the menu takes no input.
			return;
		}
		if (!menuOn || view != null || handObject != null)
			return;
		// Unity's mouse y grows upward, so it is flipped to GUI coordinates (origin top left)
		// before conversion into the space of the rects OnGUI stores.
		originTouchPos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
		Vector2 position = Root.AdjustedScreenPos(originTouchPos);
		if (Input.GetMouseButtonUp(0))
			Released(position);
		// The quit dialog opens only if no dialog is open; QuitDialogCallback clears it.
		if (Input.GetKeyUp(KeyCode.Escape) && dialog == null)
			dialog = new DialogView(4, QuitDialogCallback);
	}

	void OnGUI() {
		// Same gate as Update, so drawing and input stop together.
		if (!menuOn || view != null || handObject != null)
			return;
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Root.LoadImage("bg"));
		Player player = Account.currentPlayer;
		if (player.photo != null)
			Root.DrawImage(new Rect(20, 20, 100, 100), player.photo);
		Root.DrawLabel(new Rect(130, 30, 400, 40), player.username, Color.white, 28, TextAnchor.UpperLeft);
		Root.DrawLabel(new Rect(130, 74, 400, 40), (Root.language == Root.LANGUAGE_ZH_CHT ? "積分:" : "Score:") + player.scoringRecord.score,
			Color.white, 24, TextAnchor.UpperLeft);

		Texture2D logo = Root.LoadImage("logo");
		Root.DrawImage(new Vector2((Root.REF_SCREEN_WIDTH - Root.ConvertSizeAspect(logo).x) / 2, 120), logo);
		float y = 260;
		for (int i = 0; i < menuItems.Length; i++) {
			Texture2D item = Root.LoadImage(menuItems[i] + (Root.language == Root.LANGUAGE_ZH_CHT ? "" : "_en"));
			Vector2 size = Root.ConvertSizeAspect(item);
			rectItems[i] = Root.DrawImage(new Vector2((Root.REF_SCREEN_WIDTH - size.x) / 2, y), item);
			// Items stack downward with a 30-unit gap: an item 80 high drawn at 260 puts the next
			// one at 370.
			y += size.y + 30;
		}
		// Drawn last so the dialog lies over the menu.
		if (dialog != null)
			dialog.Draw();
	}

	// The player's photo, for the menu, the profile and the table: a picture of the game's, or one on
	// the server, loaded as Room.GetPhoto loads the online players'.
	void LoadPhoto(Player player) {
		// A changed imageFile, for example after an account switch, differs from photoFile, so the
		// photo is loaded again even though one is set.
		if (string.IsNullOrEmpty(player.imageFile) || player.photo != null && player.imageFile == photoFile)
			return;
		if (PlayerEntity.photoCenter.ContainsKey(player.imageFile))
			player.photo = PlayerEntity.photoCenter[player.imageFile];
		else if (!player.imageFile.StartsWith("http"))
			player.photo = Root.LoadImage(player.imageFile);
		else {
			// For a URL, photoFile is not set here. After GetPhoto caches the texture, the next
			// frame takes the photoCenter branch and records photoFile.
			if (photoLoading != player.imageFile) {
				photoLoading = player.imageFile;
				StartCoroutine(GetPhoto(player));
			}
			return;
		}
		photoFile = player.imageFile;
	}

	IEnumerator GetPhoto(Player player) {
		WWW www = new WWW(player.imageFile);
		yield return www;
		if (!string.IsNullOrEmpty(www.error)) {
			print("GetPhoto error:" + www.error);
			// After an error, photoLoading stays set for 30 seconds, so Update retries the URL at
			// most that often.
			yield return new WaitForSeconds(30.0f);
			photoLoading = null;
		} else {
			player.photo = www.texture;
			PlayerEntity.photoCenter[player.imageFile] = player.photo;
		}
	}

	void Released(Vector2 position) {
		// An open dialog takes every touch.
		if (dialog != null) {
			dialog.Released(position);
			return;
		}
		for (int i = 0; i < rectItems.Length; i++) {
			if (!rectItems[i].Contains(position))
				continue;
			Root.ClickSound();
			// Cases follow the order of menuItems.
			switch (i) {
			case 0:
				StartGame();
				break;
			case 1:
				GoOnline();
				break;
			case 2:
				RankView rankView = gameObject.AddComponent<RankView>();
				rankView.SetInfo(Account.currentPlayer, Close);
				view = rankView;
				break;
			case 3:
				OpenSettings();
				break;
			case 4:
				view = gameObject.AddComponent<HelpView>();
				break;
			}
			return;
		}
	}

	void OpenSettings() {
		SettingsView settingsView = gameObject.AddComponent<SettingsView>();
		settingsView.SetDelegate(Close);
		view = settingsView;
	}

	void QuitDialogCallback(DialogView dialog, int button) {
		this.dialog = null;
		if (button == (int)DialogView.DIALOG_RESULT.BUTTON_YES)
			Application.Quit();
	}

	//----------------------------------------
	// online: a guest is asked to log in first
	//----------------------------------------
	void GoOnline() {
		int accountType = Root.ReadInt(Root.REGISTRY_CURRENT_ACCOUNTTYPE);
		// A guest (type 0), or a player with no stored current user, gets the login dialog; its
		// yes button opens the settings.
		if (!Root.HasKey(Root.REGISTRY_CURRENT_USER) || accountType == 0) {
			dialog = new DialogView(0, LoginDialogCallback);
			return;
		}
		// The login details are handed to the Lobby as static fields before its scene is loaded.
		Lobby.site = accountType;
		Lobby.player = Account.currentPlayer;
		Lobby.email = Root.ReadString("email");
		Lobby.password = Root.ReadEncryptedString("password");
		Lobby.fbProfile = Root.ReadString("fbProfile");
		Lobby.androidid = SystemInfo.deviceUniqueIdentifier;
		Application.LoadLevel("Lobby");
	}

	void LoginDialogCallback(DialogView dialog, int button) {
		this.dialog = null;
		if (button == (int)DialogView.DIALOG_RESULT.BUTTON_YES)
			OpenSettings();
	}

	//----------------------------------------
	// single-player sessions
	//----------------------------------------
	void StartGame() {
		// A saved hand takes precedence over choosing new options.
		if (Root.HasKey(SAVE + "mode")) {
			ResumeGame();
			return;
		}
		GameOptionView options = gameObject.AddComponent<GameOptionView>();
		options.setExitDelegate(Close);
		options.setLaunchDelegate(LaunchOption);
		view = options;
	}

	void LaunchOption() {
		Close();
		// A stored gameMode of 0 means scoring. Anything else goes through the battle startup
		// view, which chooses the opponents.
		if (Root.ReadInt("gameMode") == 0) {
			StartSession(GameMode.GAME_MODE_SCORING, scoringAIProfiles);
			return;
		}
		BattleStartupView battle = gameObject.AddComponent<BattleStartupView>();
		battle.BattleStart(battleAIProfiles, Close, opponents => {
			Close();
			StartSession(GameMode.GAME_MODE_BATTLE, opponents);
		});
		view = battle;
	}

	void StartSession(GameMode mode, List<AIPlayer> opponents) {
		Seat(mode, opponents);
		foreach (PlayerEntity p in players)
			p.sessionRecord = new Record();
		wind = 0;
		match = 0;
		// Every session starts with wind and match at 0 and seat 1 dealing.
		dealer = 1;
		StartHand(false);
	}

	// The player on the record of the mode, and the opponents on their own.
	void Seat(GameMode mode, IEnumerable<AIPlayer> opponents) {
		gameMode = mode;
		Player player = Account.currentPlayer;
		// The player's currentRecord points at the battle or the scoring record by mode. AI
		// opponents use their single record in both modes.
		player.currentRecord = mode == GameMode.GAME_MODE_BATTLE ? player.battleRecord : player.scoringRecord;
		players = new List<PlayerEntity>{player};
		foreach (AIPlayer ai in opponents) {
			ai.currentRecord = ai.record;
			players.Add(ai);
		}
	}

	void StartHand(bool fromSave) {
		handObject = new GameObject("HKMahjongGame");
		game = handObject.AddComponent<HKMahjongGame>();
		// Load is tried only on resume. If it fails, a new hand is dealt with the restored wind,
		// match and dealer.
		if (fromSave && game.Load(SAVE)) {
			game.GameStartFromSavedGame(players, wind, match, dealer, NextGame);
		} else {
			game.GameStart(gameMode, players, wind, match, dealer, NextGame);
		}
	}

	void EndHand() {
		Destroy(handObject);
		handObject = null;
		game = null;
	}

	// null: the player left the table (the hand is saved); scores: the hand is over.
	void NextGame(int[] gameScores) {
		if (gameScores == null) {
			// Saving must come before EndHand, because SaveGame uses `game`, which EndHand clears.
			SaveGame();
			EndHand();
			return;
		}
		EndHand();
		// In battle, a result screen stops the flow; the next hand follows only when
		// ShowBattleResult returns false.
		if (gameMode == GameMode.GAME_MODE_BATTLE && ShowBattleResult())
			return;
		// The dealer moves every hand, whoever won. Example: at wind 3 and match 3, match wraps to
		// 0 and wind becomes 4, so 4 * 4 + 0 = 16 ends the session.
		dealer = HKMahjongGame.PrevSeat(dealer);
		if (++match == 4) {
			match = 0;
			wind++;
		}
		if (wind * 4 + match >= HANDS_PER_SESSION) {
			SessionReportView report = gameObject.AddComponent<SessionReportView>();
			report.StartReport(players, Close);
			view = report;
			return;
		}
		StartHand(false);
	}

	// The battle goes on unless the player lost, every opponent is out, or some just went out.
	bool ShowBattleResult() {
		if (Account.currentPlayer.battleRecord.score <= 0) {
			EndBattle();
			BattleLoseView lose = gameObject.AddComponent<BattleLoseView>();
			lose.ShowBattleLose(RestartBattle);
			view = lose;
			return true;
		}
		// NPCs count as out, so the battle is complete once the three scoring opponents are at
		// zero or below.
		if (battleAIProfiles.All(ai => ai.provisioningStatus == ProvisioningStatus.PROVISION_NPC || ai.record.score <= 0)) {
			EndBattle();
			BattleCompleteView complete = gameObject.AddComponent<BattleCompleteView>();
			complete.ShowComplete(RestartBattle);
			view = complete;
			return true;
		}
		// Only opponents seated in this session are checked. Even while the battle goes on, the
		// session stops here and continues through the options again if the notice returns 1.
		List<AIPlayer> defeated = players.OfType<AIPlayer>().Where(ai => ai.record.score <= 0).ToList();
		if (defeated.Count == 0)
			return false;
		OpponentDefeatedView notice = gameObject.AddComponent<OpponentDefeatedView>();
		notice.ShowDefeated(defeated, code => {
			Close();
			if (code == 1)
				LaunchOption();
		});
		view = notice;
		return true;
	}

	// 1: a new battle; 0: back to the menu.
	void RestartBattle(int code) {
		Close();
		if (code == 1)
			LaunchOption();
	}

	// The battle has ended: the next one begins with every purse full again and every opponent back.
	void EndBattle() {
		Account.currentPlayer.battleRecord.score = INITIAL_BATTLE_SCORE;
		// currentRecord is pointed at the battle record first, since ArchiveCurrentRecord stores
		// whatever it points to.
		Account.currentPlayer.currentRecord = Account.currentPlayer.battleRecord;
		Account.currentPlayer.ArchiveCurrentRecord();
		foreach (AIPlayer ai in battleAIProfiles) {
			ai.ResetScore();
			// Scoring opponents are set to PROVISION_HIDE, while NPCs keep their status for the
			// next all-out test.
			if (ai.provisioningStatus != ProvisioningStatus.PROVISION_NPC)
				ai.provisioningStatus = ProvisioningStatus.PROVISION_HIDE;
		}
	}

	//----------------------------------------
	// the unfinished hand
	//----------------------------------------
	void SaveGame() {
		game.Save(SAVE);
		Root.WriteInt(SAVE + "mode", (int)gameMode);
		Root.WriteInt(SAVE + "wind", wind);
		Root.WriteInt(SAVE + "match", match);
		Root.WriteInt(SAVE + "dealer", dealer);
		// Opponent ids are joined as, for example, "1,2,3" for ResumeGame to split and look up.
		Root.WriteString(SAVE + "ai", string.Join(",", players.OfType<AIPlayer>().Select(ai => ai.aiId)));
		foreach (PlayerEntity p in players)
			p.ArchiveSessionRecord();
	}

	void ResumeGame() {
		wind = Root.ReadInt(SAVE + "wind");
		match = Root.ReadInt(SAVE + "match");
		dealer = Root.ReadInt(SAVE + "dealer");
		Seat((GameMode)Root.ReadInt(SAVE + "mode"),
			Root.ReadString(SAVE + "ai").Split(',').Select(aiId => battleAIProfiles.First(ai => ai.aiId == int.Parse(aiId))));
		foreach (PlayerEntity p in players) {
			p.UnarchiveSessionRecord();
			// A player with no archived session record gets an empty one.
			if (p.sessionRecord == null)
				p.sessionRecord = new Record();
		}
		// Only the mode key is removed, which is enough to stop the next StartGame from resuming.
		// The other keys are overwritten by the next save.
		PlayerPrefs.DeleteKey(SAVE + "mode");
		StartHand(true);
	}
}
