/// <summary>
/// Shows the online leaderboard with a header row, the player's own rank row, a page of other
/// players' rows, and buttons for exit, the player's record, category tabs and paging. SetInfo must
/// run before the first OnGUI, since it creates the RankService whose myRanks, ranks, totalPages
/// and timestamps arrays OnGUI reads, each indexed by rankType. Update turns mouse input into
/// reference-space positions, and Released hit-tests them against the rects that the last OnGUI
/// pass stored. Switching category or page only resets rankPage and asks RankService to fetch
/// again; OnGUI draws whatever data the service holds on the next frame. Opening the record view
/// disables this component until ExitFromInfoView re-enables it.
/// </summary>
public class RankView : UnityEngine.MonoBehaviour
{
	private RankView.ProcessExitDelegate exitDelegate;
	private Player player;
	private int rankType;
	private int rankPage;
	private RankService rankService;
	private UnityEngine.Rect rectExit;
	private UnityEngine.Rect rectRecord;
	private UnityEngine.Rect[] rectRankType = new UnityEngine.Rect[4];
	private UnityEngine.Rect rectNext;
	private UnityEngine.Rect rectPrev;
	private UnityEngine.Vector2 originTouchPos;
	private PlayerInfoView recordView;

	public delegate void ProcessExitDelegate();
	
	public RankView()
	{
	}

	private void Start()
	{
		int i = 0;
		// Tab hit areas are laid out in reference coordinates and converted once: the first is
		// 168x60 at (167,4) and the second at (335,4). Only indices 0 and 1 are filled, which
		// matches the two tabs that Released checks.
		int x = 167;
		int y = 4;
		while (i < 2)
		{
			UnityEngine.Rect rectButton = new UnityEngine.Rect(x, y, 168f, 60f);
			this.rectRankType[i] = Root.ConvertRectAspect(rectButton);
			i++;
			x += 168;
		}
	}

	private void Update()
	{
		// Input.mousePosition has its origin at the bottom left, while GUI rects have it at the
		// top left, so y is flipped before mapping into reference space.
		this.originTouchPos = new UnityEngine.Vector2(UnityEngine.Input.mousePosition.x, UnityEngine.Screen.height - UnityEngine.Input.mousePosition.y);
		UnityEngine.Vector2 pos = Root.AdjustedScreenPos(this.originTouchPos);
		if (UnityEngine.Input.GetMouseButtonDown(0))
		{
			this.Pressed(pos);
		}
		else if (UnityEngine.Input.GetMouseButtonUp(0))
		{
			this.Released(pos);
		}
		else if (UnityEngine.Input.GetMouseButton(0))
		{
			this.Moved(pos);
		}
		// Escape exits the same way as the back button, but it is checked on every frame
		// regardless of the mouse state.
		if (UnityEngine.Input.GetKeyUp(UnityEngine.KeyCode.Escape))
		{
			UnityEngine.MonoBehaviour.print("KeyCode=Escape");
			this.exitDelegate();
		}
	}

	public void SetInfo(Player player, RankView.ProcessExitDelegate _delegate)
	{
		this.player = player;
		this.exitDelegate = _delegate;
		// Each new session starts on the first page of category 0. GetMyRank is skipped when there
		// is no logged-in user id, so myRanks[0] may stay empty and the own-rank row and timestamp
		// footer are not drawn.
		this.rankPage = 0;
		this.rankService = base.gameObject.AddComponent<RankService>();
		if (player != null && player.userid != null)
		{
			this.rankService.GetMyRank(0, player.userid);
		}
		this.rankService.GetRanks(0, this.rankPage);
	}

	private void OnGUI()
	{
		UnityEngine.Texture2D background = Root.LoadImage("setting_bg");
		UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(0f, 0f, UnityEngine.Screen.width, UnityEngine.Screen.height), background);
		// The title image is picked by category, so rankType 0 loads "rank2_title5" and rankType 1
		// loads "rank2_title6".
		UnityEngine.Texture2D titleTexture = Root.LoadImage("rank2_title" + (this.rankType + 5));
		Root.DrawImageRetainAspectRatio(new UnityEngine.Vector2(167f, 3f), titleTexture);
		UnityEngine.Texture2D panelTexture = Root.LoadImage("rank2_bg");
		// The panel is centred horizontally, and its left edge is the origin for every column
		// offset below.
		float left = (Root.REF_SCREEN_WIDTH - panelTexture.width) / 2f;
		float top = 60f;
		UnityEngine.Rect panelRect = new UnityEngine.Rect(left - 15f, top, panelTexture.width + 25, panelTexture.height + 10);
		Root.DrawImageRetainAspectRatio(panelRect, panelTexture);
		UnityEngine.Texture2D backTexture = Root.LoadImage("settingsCont_back");
		UnityEngine.Vector2 backSize = Root.ConvertSizeAspect(backTexture);
		float rightX = Root.REF_SCREEN_WIDTH - backSize.x - 8f;
		// rectExit and rectRecord are refreshed on each GUI pass, so Released always tests against
		// the latest layout.
		this.rectExit = Root.DrawImage(new UnityEngine.Vector2(rightX, 8f), backTexture);
		UnityEngine.Texture2D recordTexture = Root.LoadImage("rank_bt5");
		this.rectRecord = Root.DrawImage(new UnityEngine.Rect(Root.REF_SCREEN_WIDTH - backSize.x - 8f, backTexture.height + 28, backTexture.width, backTexture.height), recordTexture);
		int fontSize = (Root.language == Root.LANGUAGE_ZH_CHT) ? 20 : 16;
		UnityEngine.Color headerColor = new UnityEngine.Color(0.99f, 0.96f, 0.89f, 1f);
		UnityEngine.Color textColor = new UnityEngine.Color(0.99f, 0.96f, 0.89f, 1f);
		string[] nameHeadersZh = new string[] { "名次", "暱稱" };
		string[] nameHeadersEn = new string[] { "Rank", "Nickname" };
		string[] statHeadersZh = new string[] { "積分", "場次", "胡牌", "自摸", "放槍" };
		string[] statHeadersEn = new string[] { "Score", "Matches", "Wins", "Self Drawns", "Chucks" };
		// The columns entries are the x offsets from left of Rank, Nickname, Score, Matches, Wins,
		// Self Drawns and Chucks. Each label is as wide as the gap to the next offset. Only
		// forceColumns[2] is read, as the right edge of the extra force column.
		int[] columns = new int[] { 26, 92, 272, 402, 522, 596, 670 };
		int[] forceColumns = new int[] { 26, 92, 340, 445, 526, 598, 670 };
		float headerY = top + 70f;
		Root.DrawLabel(new UnityEngine.Rect(left + columns[0] - 6f, headerY, columns[1] - columns[0], 30f), (Root.language == Root.LANGUAGE_ZH_CHT) ? nameHeadersZh[0] : nameHeadersEn[0], headerColor, fontSize, UnityEngine.TextAnchor.UpperLeft);
		Root.DrawLabel(new UnityEngine.Rect(left + columns[1], headerY, columns[2] - columns[1], 30f), (Root.language == Root.LANGUAGE_ZH_CHT) ? nameHeadersZh[1] : nameHeadersEn[1], headerColor, fontSize, UnityEngine.TextAnchor.UpperLeft);
		Root.DrawLabel(new UnityEngine.Rect(left + columns[2], headerY, columns[3] - columns[2], 30f), (Root.language == Root.LANGUAGE_ZH_CHT) ? statHeadersZh[0] : statHeadersEn[0], headerColor, fontSize, UnityEngine.TextAnchor.UpperLeft);
		Root.DrawLabel(new UnityEngine.Rect(left + columns[3], headerY, columns[4] - columns[3], 30f), (Root.language == Root.LANGUAGE_ZH_CHT) ? statHeadersZh[1] : statHeadersEn[1], headerColor, fontSize, UnityEngine.TextAnchor.UpperLeft);
		Root.DrawLabel(new UnityEngine.Rect(left + columns[4], headerY, columns[5] - columns[4], 30f), (Root.language == Root.LANGUAGE_ZH_CHT) ? statHeadersZh[2] : statHeadersEn[2], headerColor, fontSize, UnityEngine.TextAnchor.UpperLeft);
		Root.DrawLabel(new UnityEngine.Rect(left + columns[5], headerY, columns[6] - columns[5], 30f), (Root.language == Root.LANGUAGE_ZH_CHT) ? statHeadersZh[3] : statHeadersEn[3], headerColor, fontSize, UnityEngine.TextAnchor.UpperLeft);
		Root.DrawLabel(new UnityEngine.Rect(left + columns[6], headerY, left + backSize.x - columns[6], 30f), (Root.language == Root.LANGUAGE_ZH_CHT) ? statHeadersZh[4] : statHeadersEn[4], headerColor, fontSize, UnityEngine.TextAnchor.UpperLeft);
		// A rank of -1 from the service means the player is not ranked. The rank then shows as
		// "*", and the stats come from the local player.scoringRecord instead of the server row.
		if (this.rankService.myRanks[this.rankType] != null)
		{
			Rank myRank = this.rankService.myRanks[this.rankType];
			float myY = top + 30f;
			Root.DrawLabel(new UnityEngine.Rect(left + columns[0], myY, columns[1] - columns[0], 30f), (myRank.rank == -1) ? "*" : (string.Empty + myRank.rank), textColor, fontSize, UnityEngine.TextAnchor.UpperLeft);
			// For rankType 0 the nickname fills the space up to the Score column. For other
			// categories it stops at offset 240, leaving room for the force value.
			float nameWidth = (this.rankType == 0) ? (columns[2] - columns[1]) : (240 - columns[1]);
			Root.DrawLabel(new UnityEngine.Rect(left + columns[1], myY, nameWidth, 30f), this.player.username, textColor, fontSize, UnityEngine.TextAnchor.UpperLeft);
			if (this.rankType != 0)
			{
				// The force value is chosen by rankType - 1, so rankType 1 shows scoringForce.
				double[] forces = new double[] { myRank.scoringForce, myRank.winForce, myRank.selfdrawForce };
				Root.DrawLabel(new UnityEngine.Rect(left + 240f, myY, forceColumns[2] - 240, 30f), (myRank.rank == -1) ? "*" : (string.Empty + forces[this.rankType - 1]), textColor, fontSize, UnityEngine.TextAnchor.UpperLeft);
			}
			Root.DrawLabel(new UnityEngine.Rect(left + columns[2], myY, columns[3] - columns[2], 30f), string.Empty + ((myRank.rank == -1) ? this.player.scoringRecord.score : myRank.score), textColor, fontSize, UnityEngine.TextAnchor.UpperLeft);
			Root.DrawLabel(new UnityEngine.Rect(left + columns[3], myY, columns[4] - columns[3], 30f), string.Empty + ((myRank.rank == -1) ? this.player.scoringRecord.matches : myRank.matches), textColor, fontSize, UnityEngine.TextAnchor.UpperLeft);
			Root.DrawLabel(new UnityEngine.Rect(left + columns[4], myY, columns[5] - columns[4], 30f), string.Empty + ((myRank.rank == -1) ? this.player.scoringRecord.wins : myRank.wins), textColor, fontSize, UnityEngine.TextAnchor.UpperLeft);
			Root.DrawLabel(new UnityEngine.Rect(left + columns[5], myY, columns[6] - columns[5], 30f), string.Empty + ((myRank.rank == -1) ? this.player.scoringRecord.selfDraws : myRank.selfDraws), textColor, fontSize, UnityEngine.TextAnchor.UpperLeft);
			Root.DrawLabel(new UnityEngine.Rect(left + columns[6], myY, left + backSize.x - columns[5], 30f), string.Empty + ((myRank.rank == -1) ? this.player.scoringRecord.losses : myRank.losses), textColor, fontSize, UnityEngine.TextAnchor.UpperLeft);
		}
		if (this.rankService.ranks[this.rankType] != null)
		{
			// Rows start at top + 102 (162) and step by 60, so the second row sits at 222. The
			// service's list for the current page decides how many rows are drawn.
			float rowY = top + 102f;
			foreach (Rank rank in this.rankService.ranks[this.rankType])
			{
				// This 200-wide, right-aligned label starts 197 px left of column 0, so its right
				// edge is at left + 29 and the number ends just before the photo at left + 31.
				Root.DrawLabel(new UnityEngine.Rect(left + columns[0] - 202f + 5f, rowY, 200f, 58f), string.Empty + rank.rank, textColor, fontSize, UnityEngine.TextAnchor.UpperRight);
				if (rank.photo != null)
				{
					Root.DrawImage(new UnityEngine.Rect(left + columns[0] + 5f, rowY, 58f, 58f), rank.photo);
				}
				float nameWidth = (this.rankType == 0) ? (columns[2] - columns[1]) : (240 - columns[1]);
				Root.DrawBox(new UnityEngine.Rect(left + columns[1], rowY, nameWidth, 58f), rank.nickname, textColor, fontSize);
				if (this.rankType != 0)
				{
					double[] forces = new double[] { rank.scoringForce, rank.winForce, rank.selfdrawForce };
					Root.DrawLabel(new UnityEngine.Rect(left + 240f, rowY, forceColumns[2] - 240, 58f), string.Empty + forces[this.rankType - 1], textColor, fontSize, UnityEngine.TextAnchor.UpperLeft);
				}
				Root.DrawLabel(new UnityEngine.Rect(left + columns[2], rowY, columns[3] - columns[2], 58f), string.Empty + rank.score, textColor, fontSize, UnityEngine.TextAnchor.UpperLeft);
				Root.DrawLabel(new UnityEngine.Rect(left + columns[3], rowY, columns[4] - columns[3], 58f), string.Empty + rank.matches, textColor, fontSize, UnityEngine.TextAnchor.UpperLeft);
				Root.DrawLabel(new UnityEngine.Rect(left + columns[4], rowY, columns[5] - columns[4], 58f), string.Empty + rank.wins, textColor, fontSize, UnityEngine.TextAnchor.UpperLeft);
				Root.DrawLabel(new UnityEngine.Rect(left + columns[5], rowY, columns[6] - columns[5], 58f), string.Empty + rank.selfDraws, textColor, fontSize, UnityEngine.TextAnchor.UpperLeft);
				Root.DrawLabel(new UnityEngine.Rect(left + columns[6], rowY, left + backSize.x - columns[5], 58f), string.Empty + rank.losses, textColor, fontSize, UnityEngine.TextAnchor.UpperLeft);
				rowY += 60f;
			}
		}
		else if (UnityEngine.Application.internetReachability == UnityEngine.NetworkReachability.NotReachable)
		{
			string message = (Root.language == Root.LANGUAGE_ZH_CHT) ? "此為全球線上排行榜，請在連線狀態下觀看。" : "Online ranking must have internet connection!";
			Root.DrawLabel(new UnityEngine.Rect(0f, Root.REF_SCREEN_HEIGHT / 2f, Root.REF_SCREEN_WIDTH, 58f), message, textColor, fontSize, UnityEngine.TextAnchor.MiddleCenter);
		}
		if (this.rankService.myRanks[this.rankType] != null)
		{
			Root.DrawLabel(new UnityEngine.Rect(0f, Root.REF_SCREEN_HEIGHT - 20f, Root.REF_SCREEN_WIDTH, 20f), ((Root.language == Root.LANGUAGE_ZH_CHT) ? "上次更新時間：" : "Update: ") + this.rankService.timestamps[this.rankType], UnityEngine.Color.yellow, 14, UnityEngine.TextAnchor.UpperCenter);
		}
		// Next is drawn only when a later page exists. With totalPages 3, it shows on pages 0 and
		// 1.
		if (this.rankPage < this.rankService.totalPages[this.rankType] - 1)
		{
			UnityEngine.Texture2D nextTexture = Root.LoadImage("rank_bt_next");
			// rectNext and rectPrev keep their last drawn position even when the buttons are
			// hidden, which is why Released repeats these page conditions before testing them.
			this.rectNext = Root.DrawImage(new UnityEngine.Vector2(rightX, 694f), nextTexture);
		}
		if (this.rankPage > 0)
		{
			UnityEngine.Texture2D prevTexture = Root.LoadImage("rank_bt_back");
			this.rectPrev = Root.DrawImage(new UnityEngine.Vector2(5f, 694f), prevTexture);
		}
	}

	private void Pressed(UnityEngine.Vector2 position)
	{
	}

	private void Released(UnityEngine.Vector2 position)
	{
		if (this.rectExit.Contains(position))
		{
			Root.ClickSound();
			this.exitDelegate();
		}
		else if (this.rectRecord.Contains(position))
		{
			Root.ClickSound();
			// The record view is added to the same GameObject. Disabling this component stops its
			// Update and OnGUI, so the two views never draw or take input together.
			this.recordView = base.gameObject.AddComponent<PlayerInfoView>();
			this.recordView.SetInfo(this.player, 0, new PlayerInfoView.ProcessExitDelegate(this.ExitFromInfoView));
			this.recordView.enabled = true;
			base.enabled = false;
		}
		else
		{
			// Tapping the tab that is already selected is ignored. Switching tabs resets to page 0
			// and refetches both the own rank and the list for the new category.
			for (int i = 0; i < 2; i++)
			{
				if (i != this.rankType && this.rectRankType[i].Contains(position))
				{
					Root.ClickSound();
					this.rankPage = 0;
					this.rankType = i;
					if (this.player != null && this.player.userid != null)
					{
						this.rankService.GetMyRank(this.rankType, this.player.userid);
					}
					this.rankService.GetRanks(this.rankType, 0);
					// Returning here keeps a tab tap from also being tested against the paging
					// buttons.
					return;
				}
			}
			// The page is changed before the fetch, so the new page number is drawn at once while
			// the old rows stay visible until the service replaces them.
			if (this.rankPage < this.rankService.totalPages[this.rankType] - 1 && this.rectNext.Contains(position))
			{
				Root.ClickSound();
				this.rankPage++;
				this.rankService.GetRanks(this.rankType, this.rankPage);
			}
			else if (this.rankPage > 0 && this.rectPrev.Contains(position))
			{
				Root.ClickSound();
				this.rankPage--;
				this.rankService.GetRanks(this.rankType, this.rankPage);
			}
		}
	}

	private void Moved(UnityEngine.Vector2 position)
	{
	}

	private void ExitFromInfoView()
	{
		// This is the callback handed to PlayerInfoView. It restores input and drawing here and
		// destroys the record component so a later tap can create a fresh one.
		base.enabled = true;
		UnityEngine.Object.Destroy(this.recordView);
		this.recordView = null;
	}
}
