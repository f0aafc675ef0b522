/*
 * Draws a centred profile card for one AIPlayer: background, portrait, name, score, match
 * statistics, introduction text and two buttons. Draw must run while GUI drawing is allowed,
 * because every element goes through Root's image and label helpers. Each call recomputes the
 * whole layout from the current texture sizes and language. Draw also stores the exit and record
 * button rectangles in public fields, so the owner can test clicks against the most recent layout.
 */
using UnityEngine;

public class AIInfoView {
	public AIInfoView( AIPlayer player ) {
		this.player = player;
	}
	public AIPlayer player;
	private static Vector2 posPhoto = new Vector2( 20f, 20f );
	public void Draw() {
		// Traditional Chinese text uses a font four points larger than English in every row.
		int fontSize_title = Root.language == Root.LANGUAGE_ZH_CHT ? 34 : 30;
		int fontSize_row1 = Root.language == Root.LANGUAGE_ZH_CHT ? 30 : 26;
		int fontSize_row2 = Root.language == Root.LANGUAGE_ZH_CHT ? 26 : 22;
		int fontSize_hisInfo = Root.language == Root.LANGUAGE_ZH_CHT ? 28 : 24;
		
		Texture2D bg = Root.LoadImage("bg_intro");
		// The card is centred on the reference screen. For example, a 600-wide background on a
		// 1000-wide reference starts at x 200.
		float startX = (Root.REF_SCREEN_WIDTH - bg.width)/2;
		float startY = (Root.REF_SCREEN_HEIGHT - bg.height)/2;
		Vector2 originPos = new Vector2( startX, startY );
		Root.DrawImageRetainAspectRatio( originPos, bg );
		
		Texture2D photo = Root.LoadImage( player.imageFile );
		Root.DrawImage( posPhoto + originPos, photo );
		// Text starts 5 pixels right of the portrait, and the score column starts 320 pixels right
		// of it.
		Vector2 posText = new Vector2( photo.width + 5, 10f );
		DrawText( Root.language == Root.LANGUAGE_ZH_CHT ? player.username : player.username_en, posPhoto + posText + originPos, Color.black, fontSize_title );

		posText = new Vector2(  photo.width + 320, 15f );
		DrawText( (Root.language == Root.LANGUAGE_ZH_CHT ? "分數:" : "Score:") + player.record.score, posPhoto + posText + originPos, Color.yellow, fontSize_row1 );
		
		posText = new Vector2( photo.width + 5, 85f );
		if( Root.language == Root.LANGUAGE_ZH_CHT ) {
			DrawText( "局數:" + player.record.matches + " 胡牌:" + player.record.wins + " 自摸:" + player.record.selfDraws,
					posPhoto + posText + originPos, Color.white, fontSize_row1 );
		}
		else {
			// English uses the smaller row font and moves the self-drawn count to a second row 65
			// pixels lower.
			DrawText( "Games:" + player.record.matches + " Wins:" + player.record.wins, posPhoto + posText + originPos, Color.white, fontSize_row2 );
			posText.y += 65f;
			DrawText( "Self-Drawn:" + player.record.selfDraws,
					posPhoto + posText + originPos, Color.white, fontSize_row2 );
		}
		
		Rect hisBox = new Rect( startX + 30f, startY + 240f, bg.width - 60, bg.height - 180 );
		Root.DrawBox( hisBox, Root.language == Root.LANGUAGE_ZH_CHT ? player.introduction : player.introduction_en, Color.black, fontSize_hisInfo );
		
		Texture2D contBack = Root.LoadImage( "settingsCont_back" );
		// The exit button sits in the card's bottom-right corner with a 20-pixel margin.
		posText = originPos + new Vector2(bg.width, bg.height)-new Vector2( contBack.width + 20, contBack.height + 20 );
		rectExit = Root.DrawImage( posText, contBack );
		
		Texture2D rankBt = Root.LoadImage( "rank_bt" );
		// The record button reuses the exit button's x position and size, 120 pixels below the
		// card top, so the rank image is drawn at that size.
		Rect rankPos = new Rect( posText.x, startY+120, contBack.width, contBack.height );
		rectRecord = Root.DrawImage( rankPos, rankBt );
	}
	/// <summary>
	/// Both rectangles stay empty until the first Draw, so no click matches them before then.
	/// </summary>
	public Rect rectExit;
	public Rect rectRecord;
#region private methods
	private void DrawText( string text, Vector2 position, Color color, int fontSize ){
		// Labels are 600 wide and twice the font size tall, for example 52 for a 26-point row.
		Rect rectLabel = new Rect( position.x, position.y, 600f, fontSize*2 );
		Root.DrawLabel( rectLabel, text, color, fontSize, TextAnchor.UpperLeft );
	}
#endregion private methods
}
