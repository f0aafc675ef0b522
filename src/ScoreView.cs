/*
 * Shows the end-of-hand score board for Hong Kong mahjong, listing each scoring item with its
 * points and a total, or a tie message when the caller passes no score list. The owning
 * MonoBehaviour creates the view, calls Draw every GUI frame and forwards taps to Released. On a
 * tie without ad-free status, a coroutine on that owner adds a medium rectangle banner after two
 * seconds. Every way out (the next button, the ad close area, the countdown reaching zero) goes
 * through DestroyBannerView and then the next delegate. DestroyBannerView also sets isQuited,
 * which stops the delayed ad and any further auto-advance.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using GoogleMobileAds;
using GoogleMobileAds.Api;

public class ScoreView
{
    public delegate void ProcessNextDelegate ();

    private const int FORCENEXT_TIMEOUT = 30;

    private BannerView bannerView;

    private bool isQuited;
    /// <summary>
    /// A stored value of 1 means no ads; Draw also turns this on when the current player is
    /// premium.
    /// </summary>
    private bool isAdFree = (Root.ReadInt("AdFree") == 1);
    /// <summary>
    /// Start time for the 30-second auto-advance countdown, set at construction.
    /// </summary>
    private DateTime forceNextTimer;
    private Rect rectNext;
    private Rect rectCloseAd;
    private List<ScoreElement> scores;
    ProcessNextDelegate processNextDelegate;

    /// <summary>
    /// Chinese labels per scoring item; Draw indexes this directly, so every id that can appear in
    /// a score list needs an entry here and in the English map, or the lookup throws
    /// KeyNotFoundException.
    /// </summary>
    public static Dictionary<HKMahjongScoring, string> HKMJScores = new Dictionary<HKMahjongScoring, string> {
        { HKMahjongScoring.GUNG_STEALER, "搶槓" },
        { HKMahjongScoring.HEAVEN, "天胡" },
        { HKMahjongScoring.EARTH, "地胡" },
        { HKMahjongScoring.CLEAN, "門前清" },
        { HKMahjongScoring.SELF, "自摸" },
        { HKMahjongScoring.ON_GUNG, "槓上開花" },
        { HKMahjongScoring.BOTTOM, "海底撈月" },
        { HKMahjongScoring.MIXED_ONE_COLOR, "混一色" },
        { HKMahjongScoring.ONE_COLOR, "清一色" },
        { HKMahjongScoring.MINOR_4_HONOR, "小四喜" },
        { HKMahjongScoring.MAJOR_4_HONOR, "大四喜" },
        { HKMahjongScoring.MINOR_3_DRAGON, "小三元" },
        { HKMahjongScoring.MAJOR_3_DRAGON, "大三元" },
        { HKMahjongScoring.RED_DRAGON, "紅中" },
        { HKMahjongScoring.GREEN_DRAGON, "青發" },
        { HKMahjongScoring.WHITE_DRAGON, "白板" },
        { HKMahjongScoring.HONOR_EAST, "東風" },
        { HKMahjongScoring.HONOR_SOUTH, "南風" },
        { HKMahjongScoring.HONOR_WEST, "西風" },
        { HKMahjongScoring.HONOR_NORTH, "北風" },
        { HKMahjongScoring.HONOR_DOUBLE_EAST, "雙東風" },
        { HKMahjongScoring.HONOR_DOUBLE_SOUTH, "雙南風" },
        { HKMahjongScoring.HONOR_DOUBLE_WEST, "雙西風" },
        { HKMahjongScoring.HONOR_DOUBLE_NORTH, "雙北風" },
        { HKMahjongScoring.NO_FLOWER, "無花" },
        { HKMahjongScoring.ALL_FLOWERS, "一台花" },
        { HKMahjongScoring.ONE_FLOWER, "花" },
        { HKMahjongScoring.COMMAND_HAND, "平胡" },
        { HKMahjongScoring.ALL_PONGS, "碰碰胡" },
        { HKMahjongScoring.THIRTEEN_1, "十三么" },
        { HKMahjongScoring.MIXED_9, "花么" },
        { HKMahjongScoring.ALL_9, "清么九" },
    };

    public static Dictionary<HKMahjongScoring, string> HKMJScores_en = new Dictionary<HKMahjongScoring, string> {
        { HKMahjongScoring.GUNG_STEALER, "Robbing the kong" },
        { HKMahjongScoring.HEAVEN, "Heavenly Hand" },
        { HKMahjongScoring.EARTH, "Earthly Hand" },
        { HKMahjongScoring.CLEAN, "Concealed Hand" },
        { HKMahjongScoring.SELF, "Self-Drawn" },
        { HKMahjongScoring.ON_GUNG, "Add Glory to Gong" },
        { HKMahjongScoring.BOTTOM, "Final Draw" },
        { HKMahjongScoring.MIXED_ONE_COLOR, "Mixed One Suit" },
        { HKMahjongScoring.ONE_COLOR, "Pure One Suit" },
        { HKMahjongScoring.MINOR_4_HONOR, "Small Four Winds" },
        { HKMahjongScoring.MAJOR_4_HONOR, "Big Four Winds" },
        { HKMahjongScoring.MINOR_3_DRAGON, "Small Three Dragons" },
        { HKMahjongScoring.MAJOR_3_DRAGON, "Big Three Dragons" },
        { HKMahjongScoring.RED_DRAGON, "Red Dragon" },
        { HKMahjongScoring.GREEN_DRAGON, "Green Dragon" },
        { HKMahjongScoring.WHITE_DRAGON, "White Dragon" },
        { HKMahjongScoring.HONOR_EAST, "East Wind" },
        { HKMahjongScoring.HONOR_SOUTH, "South Wind" },
        { HKMahjongScoring.HONOR_WEST, "West Wind" },
        { HKMahjongScoring.HONOR_NORTH, "North Wind" },
        { HKMahjongScoring.HONOR_DOUBLE_EAST, "Double East Wind" },
        { HKMahjongScoring.HONOR_DOUBLE_SOUTH, "Double South Wind" },
        { HKMahjongScoring.HONOR_DOUBLE_WEST, "Double West Wind" },
        { HKMahjongScoring.HONOR_DOUBLE_NORTH, "Double North Wind" },
        { HKMahjongScoring.NO_FLOWER, "No Flower" },
        { HKMahjongScoring.ALL_FLOWERS, "Flower One Suit" },
        { HKMahjongScoring.ONE_FLOWER, "Flower" },
        { HKMahjongScoring.COMMAND_HAND, "Command Hand" },
        { HKMahjongScoring.ALL_PONGS, "All Triplets" },
        { HKMahjongScoring.THIRTEEN_1, "Thirteen Wonders" },
        { HKMahjongScoring.MIXED_9, "9 and 1 with Honors" },
        { HKMahjongScoring.ALL_9, "9 and 1 no Honors" },
    };

    public ScoreView (MonoBehaviour parentObject, List<ScoreElement> scores, ProcessNextDelegate _delegate)
    {
        this.processNextDelegate = _delegate;
        this.scores = scores;
        // A null score list means a tie; only that case gets the large ad.
        if(!isAdFree && scores == null ) {
            parentObject.StartCoroutine( DelayedMiddleSizedAd() );
        }
        forceNextTimer = System.DateTime.Now;
    }

    /// <summary>
    /// Waits two seconds before creating the banner, and checks isQuited afterwards so no ad
    /// appears if the view was dismissed during the wait.
    /// </summary>
    private IEnumerator DelayedMiddleSizedAd ()
    {
        yield return new WaitForSeconds(2.0f);
        if(!isQuited) {
            bannerView = new BannerView("YOUR_ADMOB_MEDIUM_RECTANGLE_AD_UNIT_ID", AdSize.MediumRectangle, AdPosition.TopLeft);
        AdRequest request = new AdRequest.Builder().Build();
            bannerView.LoadAd(request);
            bannerView.Show();
        }
    }

	/// <summary>
	/// Escape dismisses the view the same way the next button does, removing the banner before the
	/// delegate runs.
	/// </summary>
	void Update() {
		if(Input.GetKeyUp(KeyCode.Escape)) {
            MonoBehaviour.print("KeyCode=Escape");
            DestroyBannerView();
            processNextDelegate();
            return;
		}
	}
    
	public void Draw () {
        if(!isAdFree) {
            // Premium status is checked each frame, so an upgrade mid-view stops a new close frame
            // from being drawn.
            isAdFree = Account.currentPlayer.isPremium;
        }
        Texture2D t = Root.LoadImage("board_5_p");
        float x = (Root.REF_SCREEN_WIDTH - t.width)/2f;
        float y = (Root.REF_SCREEN_HEIGHT - t.height)/2f;
        Root.DrawImageRetainAspectRatio(new Vector2(x,y),t);

        Texture2D ti = Root.LoadImage("i_next");
        // The next icon sits just right of the board and is bottom-aligned with it.
        float xi = x + t.width;
        float yi = y + (t.height-ti.height);
        rectNext = Root.DrawImage( new Vector2(xi,yi),ti );

        if(HKMahjong.Instance.game==null) {
            // After 30 seconds the label shows 0.
            int seconds = FORCENEXT_TIMEOUT - (int)DateTime.Now.Subtract(forceNextTimer).TotalSeconds;
            if(seconds <= 0 ) {
                seconds = 0;
                // DestroyBannerView sets isQuited, so later frames still at zero show 0 without
                // calling the delegate again.
                if(!isQuited) {
                    DestroyBannerView();
                    processNextDelegate();
                }
            }
            Texture2D tt = Root.LoadImage("timeout");
            Root.DrawImage( new Vector2(xi+ti.width+5,yi+4), tt );
            Root.DrawLabelX( new Rect(xi+ti.width+5,yi+4,tt.width,tt.height),
                                "" + seconds,new Color(1,1,1),FORCENEXT_TIMEOUT,TextAnchor.MiddleCenter);
        }

        if( scores == null ) {
            //do draw rectCloseAd
            if(!isAdFree && bannerView!=null) {
                // The returned rectangle becomes the tap area that Released accepts for closing
                // the ad.
                rectCloseAd = Root.DrawAdMobMidiumFrame();
            } else {
                var r = new Rect(x,y,t.width,t.height);
                Root.DrawLabel( r,Root.language==Root.LANGUAGE_ZH_CHT?"荒莊":"TIE",Color.white,28,TextAnchor.MiddleCenter);
            }
            return;
        }

        yi = y + 24;
		// Row height leaves one slot for the total and never divides by fewer than 7 slots, using
		// integer division. E.g. a board 424 high with 3 items gives 400/7 = 57; with 10 items,
		// 400/11 = 36.
		int height = (t.height-24) / Mathf.Max(scores.Count+1,7);
        int points = 0;
        foreach(var score in scores) {
            var r = new Rect(x+24,yi,t.width-80,height-4);
            Root.DrawLabel( r,Root.language==Root.LANGUAGE_ZH_CHT? HKMJScores[score.id] : HKMJScores_en[score.id],
                           Color.white,Root.language==Root.LANGUAGE_ZH_CHT?26:22,TextAnchor.MiddleLeft);

            r = new Rect(x+t.width-90,yi,80,height-4);
            Root.DrawLabel( r,string.Empty + score.point +(Root.language==Root.LANGUAGE_ZH_CHT ?"番":"Pt"),
                           Color.white,Root.language==Root.LANGUAGE_ZH_CHT?26:22,TextAnchor.MiddleLeft);
            
            // Sums raw points while drawing, so the total always matches the rows shown.
            points += score.point;
            yi += height;
        }

        // The total row is pinned to the board's bottom edge, 10 above it, rather than following
        // the last item.
        var rr = new Rect(x+24,y+t.height-height-10,t.width-80,height-4);//space for total
        Root.DrawLabel( rr,(Root.language==Root.LANGUAGE_ZH_CHT?"合計:":"Total:") + points + (Root.language==Root.LANGUAGE_ZH_CHT ?"番":"Pt"),
                       Color.white,Root.language==Root.LANGUAGE_ZH_CHT?26:22,TextAnchor.MiddleLeft);
	}

    /// <summary>
    /// Safe to call repeatedly: the banner is only torn down once, and isQuited is set even when no
    /// banner exists.
    /// </summary>
    public void DestroyBannerView ()
    {
        if(bannerView!=null) {
            bannerView.Hide();
            bannerView.Destroy();
            bannerView = null;
        }
        isQuited = true;
    }

    public void Released (Vector2 position){
        if( rectNext.Contains( position )) {
            Root.ClickSound();
            DestroyBannerView();
            processNextDelegate();
            return;
        }

        // rectCloseAd only counts while a banner is alive, so its old or default rectangle has no
        // effect after the ad is gone.
        if( rectCloseAd.Contains( position ) && bannerView != null ) {
            Root.ClickSound();
            DestroyBannerView();
            processNextDelegate();
            return;
        }
    }
}
