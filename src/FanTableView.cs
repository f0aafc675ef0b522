/*
 * Shows a paged table of scoring patterns with each pattern's point value and how often the given
 * record has counted it, twelve per page in two columns of six. SetInfo must be called before the
 * first OnGUI, because drawing reads record.fanCounter. Update converts mouse input to reference
 * coordinates and sends releases to the page and exit buttons. Escape or the exit button calls the
 * exit delegate.
 */
using UnityEngine;
using UnityEngine.UI;

public class FanTableView : MonoBehaviour
{
	public delegate void ProcessExitDelegate ();
	/// <summary>
	/// Replaced in Start by the number of twelve-entry pages needed to show every pattern.
	/// </summary>
	int numPages = 3;
	static Vector2 posExit = new Vector2 (45,659);
	static Vector2 posNextPage = new Vector2 (843,659);
	static Vector2 posPrevPage = new Vector2 (687,659);
	static Vector2 posPage = new Vector2 (498, 675);
	
	int theme;
	Vector2 originTouchPos;
	ProcessExitDelegate exitDelegate;
	PlayerEntity player;
	Record record;
	int page = 0;
	Rect rectNextPage;
	Rect rectPrevPage;
	Rect rectExit;
	// Use this for initialization
	void Start ()
	{
		theme = Root.ReadInt("theme");
		// Example: 40 patterns gives ceil(40 / 12) = 4 pages.
		numPages = Mathf.CeilToInt (ScoreView.HKMJScores.Count / 12f);
	}
	
	public void SetInfo( PlayerEntity player, Record record, ProcessExitDelegate _delegate)
	{
		this.player = player;
		this.record = record;
		exitDelegate = _delegate;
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
			exitDelegate.Invoke();
		}
	}
	
	void OnGUI ()
	{
		Texture2D bg = Root.LoadImage ("bg_w" + (theme + 1));
		GUI.DrawTexture (new Rect (0, 0, Screen.width, Screen.height), bg);
		Texture2D texTitle = Root.LoadImage("rank1");
		GUI.DrawTexture (new Rect (0, 0, Screen.width, Screen.height), texTitle);
		
		float posLeft = 18;
		int j = 0;
		// Page p starts at entry p*12. The outer loop fills the left column and then the right
		// one, 510 units further over. The inner loop draws up to six rows 85 apart and stops
		// early once fanCounter runs out.
		int i = page*12;
		while( j<2)
		{
			float posTop = 138;
			int c= 0;
			while( c<6 && i<record.fanCounter.Length){
				// English names go in a fixed-width box with a smaller font, and the point and
				// count columns use a fixed font size of 30.
				if( Root.language == Root.LANGUAGE_ZH_CHT)
				{
					DrawText( ScoreView.HKMJScores[(HKMahjongScoring)i], new Vector2(posLeft, posTop));
					DrawText( ""+HKMahjongGame.HKMJScores[(HKMahjongScoring)i].point, new Vector2(posLeft+240, posTop));
					DrawText( ""+record.fanCounter[i], new Vector2(posLeft+382, posTop));
				}else
				{
					Root.DrawBox (new Rect(posLeft,posTop-4,260,50), ScoreView.HKMJScores_en[(HKMahjongScoring)i], Color.white, 18);
					DrawText( ""+HKMahjongGame.HKMJScores[(HKMahjongScoring)i].point, new Vector2(posLeft+280, posTop),30);
					DrawText( ""+record.fanCounter[i], new Vector2(posLeft+382, posTop),30);
				}
				c++;
				i++;
				posTop = posTop + 85;
			}
			j++;
			posLeft = posLeft + 510;
		}
		
		// An arrow is drawn only when a move is possible. Its rect keeps the last drawn value,
		// however, so Released checks the page bounds again before changing page.
		if (page < numPages-1)
		{
			Texture2D rankNext = Root.LoadImage("rank_next");
			rectNextPage = Root.DrawImage (posNextPage, rankNext);
		}
		if (page > 0)
		{
			Texture2D rankPrev = Root.LoadImage("rank_prev");
			rectPrevPage = Root.DrawImage (posPrevPage, rankPrev);
		}
		
		DrawText( "" +(page+1) + "/" + numPages, posPage);
		
		Texture2D exitTex = Root.LoadImage("settingsCont_back");
		rectExit = Root.DrawImage (posExit, exitTex);
	}
	
	void Pressed (Vector2 position)
	{
	}
	
	void Released (Vector2 position)
	{
		// Exit is tested first, so a tap where the rects overlap leaves the screen rather than
		// turning the page.
		if ( rectExit.Contains(position) ){
			Root.ClickSound();
			exitDelegate.Invoke();
		}else if ( rectNextPage.Contains(position) ){
			if (page < numPages-1) {
				Root.ClickSound();
				page++;
			}
		}else if ( rectPrevPage.Contains(position) ){
			if (page > 0) {
				Root.ClickSound();
				page--;
			}
		}
	}
	
	void Moved (Vector2 position)
	{
	}
	
	void DrawText( string text , Vector2 position)
	{
		DrawText( text , position, ((Root.language == Root.LANGUAGE_ZH_CHT) ? 32 : 28));
	}
	
	void DrawText( string text , Vector2 position, int fontSize)
	{
		Rect labelRect = new Rect (position.x, position.y, 200, 45);
		Root.DrawLabel (labelRect, text, Color.white, fontSize, TextAnchor.UpperLeft);
	}
}
