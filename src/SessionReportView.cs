/*
 * Shows the end-of-session table of players, sorted by session score from highest to lowest, and
 * returns through a delegate when the back button is tapped or Escape is released. StartReport, or
 * StartOnlineReport for the one-round variant, must run before the first OnGUI, because drawing
 * walks the player list it stores. Update turns mouse input into reference-screen coordinates and
 * sends it to the press, release and move handlers. Release checks the back button rectangle that
 * OnGUI records each frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SessionReportView : MonoBehaviour
{
	/// <summary>
	/// Default heading for a four-round session; StartOnlineReport replaces it before delegating to
	/// StartReport.
	/// </summary>
	string title = Root.language==Root.LANGUAGE_ZH_CHT ? "本場比賽已完成四圈16局！" : "4-Rounds game completed!";
	private List<PlayerEntity> players;
	private int theme;
	public delegate void ProcessExitDelegate();
	ProcessExitDelegate exitDelegate;
	Rect rectExit;
	Vector2 originTouchPos;
    PlayerEntity pMe;

	public SessionReportView() {
	}

	private static Vector2 posExit = new Vector2(875f,9f);

    public void StartOnlineReport(List<PlayerEntity> players,ProcessExitDelegate _delegate) {
        title = Root.language==Root.LANGUAGE_ZH_CHT ? "本場比賽已完成1圈4局！" : "1-Rounds game completed!";
       StartReport(players,_delegate);
    }

	public void StartReport(List<PlayerEntity> players, ProcessExitDelegate _delegate){
		exitDelegate = _delegate;
		// Copies the list so sorting does not reorder the caller's list; pMe is taken from the
		// caller's first entry before the sort.
		this.players = new List<PlayerEntity>(players);
		pMe=players[0];
        this.players.Sort(new ScoreOrder());
	}
	
	// Use this for initialization
	void Start () 
	{
		print ("SessionReportView start!");
		theme = Root.ReadInt("theme");
	}

	private class ScoreOrder : IComparer<PlayerEntity>
	{
		public ScoreOrder()
		{
		}
		
		/// <summary>
		/// Descending by session score: 120 against 80 returns 80 - 120 = -40, so the 120 player
		/// sorts first.
		/// </summary>
		public int Compare(PlayerEntity player1, PlayerEntity player2)
		{
			return player2.sessionRecord.score - player1.sessionRecord.score;
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		// Input.mousePosition has its origin at the bottom left, while GUI rectangles use the top
		// left, so y is flipped before scaling to reference coordinates.
		originTouchPos = new Vector2(Input.mousePosition.x,Screen.height-Input.mousePosition.y);
		Vector2 stPos = Root.AdjustedScreenPos(originTouchPos);
		
		// Only one handler runs per frame, with press taking priority over release and release
		// over hold.
		if(Input.GetMouseButtonDown(0)) {
			Pressed(stPos);
		}else if(Input.GetMouseButtonUp(0)) {
			Released(stPos);
		}else if(Input.GetMouseButton(0)) {
			Moved(stPos);
		}
		
		if(Input.GetKeyUp(KeyCode.Escape)) {
			print("KeyCode=Escape");
			exitDelegate();
			return;
		}		
	}
	
	void OnGUI() {
		int fontSize = 30;

        // Background names are 1-based, so stored theme 0 loads "bg_w1".
        Texture2D bg = Root.LoadImage("bg_w" + (theme+1));
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), bg);
		Texture2D bReportCont = Root.LoadImage("report");
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), bReportCont);

		Rect r = new Rect(0,111,  Root.REF_SCREEN_WIDTH, 40);
        Root.DrawLabel(r,title,
		               new Color(0.98823529f, 1f, 0.08235294f),fontSize, TextAnchor.UpperCenter);

        float yp = 258;
        foreach(PlayerEntity player in players) {
            r = new Rect(60, yp, 100, 100);
            // A loaded photo comes first; otherwise a local image name is loaded, while names
            // starting with "http" are not loaded here and leave the slot empty.
            Texture2D tp = player.photo!=null ? player.photo : (player.imageFile!=null && !player.imageFile.StartsWith("http")?Root.LoadImage(player.imageFile):null);
            if(tp!=null) {
                Root.DrawImage(r,tp);
            }

            r = new Rect(60,yp+90, 200, 40);
            Root.DrawLabel(r,string.Empty + player.username,
                           Color.white,22, TextAnchor.MiddleLeft);

            r = new Rect(264,yp + 15, 200, 40);
            // Columns in order: current hand score, session score, self-draws, wins, losses.
            Root.DrawLabel(r,string.Empty + player.currentRecord.score,
                           Color.white,fontSize, TextAnchor.MiddleLeft);

            r = new Rect(464,yp + 15, 200, 40);
            Root.DrawLabel(r,string.Empty + player.sessionRecord.score,
                           Color.white,fontSize, TextAnchor.MiddleLeft);

            r = new Rect(662,yp + 15, 200, 40);
            Root.DrawLabel(r,string.Empty + player.sessionRecord.selfDraws,
                           Color.white,fontSize, TextAnchor.MiddleLeft);

            r = new Rect(782,yp + 15, 200, 40);
            Root.DrawLabel(r,string.Empty + player.sessionRecord.wins,
                           Color.white,fontSize, TextAnchor.MiddleLeft);

            r = new Rect(912,yp + 15, 200, 40);
            Root.DrawLabel(r,string.Empty + player.sessionRecord.losses,
                           Color.white,fontSize, TextAnchor.MiddleLeft);

            // Each player row is 117 reference pixels below the previous, starting at 258.
            yp += 117;
        }

		Texture2D rexit = Root.LoadImage ("settingsCont_back");
		rectExit = Root.DrawImage (posExit, rexit);
	}
	
	void Pressed(Vector2 position) {
	}

	void Released(Vector2 position) {
		if(rectExit.Contains(position)) {
			Root.ClickSound();
			exitDelegate();
			return;
		}
	}


	void Moved(Vector2 position) {
	}
}
