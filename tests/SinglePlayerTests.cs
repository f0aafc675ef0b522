using System.Linq;
using UnityEngine;
using Xunit;

public class SinglePlayerTests
{
    static void NewGame(string prefs, params string[] options)
    {
        Driver.Start(prefs);
        Driver.Run("click button_en_1", "frames 2", "click menu_start_en", "frames 2");
        Driver.Run(options);
        Driver.Run("click start_go", "frames 2");
    }

    // Where the table marks the dealer, once the tiles are dealt.
    static Rect DealerMark()
    {
        Driver.Until(() => HKMahjong.Instance.game.tableView != null);
        Driver.Run("frames 2");
        return GUI.LastFrame.Last(d => d.Text == "dealer").Rect;
    }

    [Fact]
    public void AScoringHandIsPlayedToItsReportAndTheNextHandMovesTheDealer()
    {
        NewGame(Driver.NewPrefs());
        Rect firstDealer = DealerMark();
        int passes = 0, claims = 0;
        for (int hand = 0; hand < 6 && (passes == 0 || claims == 0); hand++)
        {
            var seen = Driver.PlayHand(buttons =>
            {
                bool canClaim = buttons[Driver.PONG].Text == "action_1" || buttons[Driver.CHOW].Text == "action_1";
                if (passes == 0 || !canClaim)
                {
                    passes++;
                    return Driver.PASS;
                }
                claims++;
                return buttons[Driver.PONG].Text == "action_1" ? Driver.PONG : Driver.CHOW;
            });
            Assert.Contains("board_5_p", seen);
            Assert.Contains("bg_3_p", seen);
            Assert.Equal(hand + 1, Account.currentPlayer.scoringRecord.matches);
            if (hand == 0)
                Assert.NotEqual(firstDealer, DealerMark());
        }
        Assert.True(passes > 0 && claims > 0);
    }

    [Fact]
    public void AHandLeftAtTheTableIsResumedWithTheSameTilesAfterARestart()
    {
        string prefs = Driver.NewPrefs();
        NewGame(prefs);
        DealerMark();
        MJHand hand = Account.currentPlayer.currentHand;
        Driver.Click(hand.myCards.Last().bounds.center);
        Driver.Click(hand.myCards.Last().bounds.center);
        int[] tiles = hand.myCards.Select(c => c.index).ToArray();
        Driver.Run("click i_menu", "frames 2");
        Assert.True(Driver.Drawn("menu_start_en"));

        Driver.Start(prefs);
        Driver.Run("frames 200", "click menu_start_en");
        Driver.Until(() => Driver.Drawn("i_menu"));
        Assert.Equal(tiles, Account.currentPlayer.currentHand.myCards.Select(c => c.index).ToArray());
        Driver.Run("frames 120");
        Driver.NoExceptions();
    }

    static Rect Last(string name)
    {
        return GUI.LastFrame.Last(d => d.Text == name).Rect;
    }

    static void Drag(Vector2 from, Vector2 to)
    {
        Driver.Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "drag {0} {1} {2} {3}", from.x, from.y, to.x, to.y));
    }

    // The roster of a battle with one opponent out: an NPC (ai_4) takes the third seat. Its info opens
    // its record; a player dropped on its seat replaces it, and one dragged from a seat back up to the
    // row leaves the seat, also while the row's first player is seated; start fills the empty seats,
    // with the NPC when no other player is left.
    [Fact]
    public void TheBattleRosterSeatsAndUnseatsAndStartFillsTheEmptySeats()
    {
        Driver.Start(Driver.NewPrefs());
        Driver.Run("click button_en_1", "frames 2");
        HKMahjong.Instance.scoringAIProfiles[2].record.score = 0;
        Driver.Run("click menu_start_en", "frames 2", "click 1000 725", "frames 2", "click start_go", "frames 2");
        Rect[] seats = GUI.LastFrame.Where(d => d.Text == "start_selectarm").Select(d => d.Rect).ToArray();
        Assert.Equal(seats[2].y + 4, Last("ai_4").y);
        Driver.Run("click ai_4", "frames 2", "click rank_bt", "frames 2");
        Assert.True(Driver.Drawn("rank") && !Driver.Drawn("start_select"));
        Driver.Run("click settingsCont_back", "frames 2", "click ai_1", "frames 2", "click ai_1", "frames 2");
        Assert.Equal(seats[0].y + 4, Last("ai_1").y);

        Drag(Last("ai_2").center, new Vector2(seats[2].x + 2, seats[2].y + 2));
        Assert.Equal(seats[2].y + 4, Last("ai_2").y);
        Assert.False(Driver.Drawn("ai_4"));
        Drag(Last("ai_2").center, new Vector2(seats[2].center.x, Last("start_select").y));
        Assert.True(Last("ai_2").y < seats[0].y);

        Driver.Run("click start_go");
        DealerMark();
        Driver.NoExceptions();
    }

    // The battle option is a tap area of the options panel, at its top left corner (480, 352) + (518, 369).
    // A battle lost (the player at 0, passing every claim) ends at its result; the next battle, even
    // from the menu, begins with every purse full and every opponent back in the roster.
    [Fact]
    public void ABattleThatEndedLeavesTheNextBattleToStartAfresh()
    {
        NewGame(Driver.NewPrefs(), "click 1000 725", "frames 2");
        Assert.True(Driver.Drawn("start_select"));
        Driver.Run("click start_go");
        DealerMark();
        AIPlayer[] roster = HKMahjong.Instance.scoringAIProfiles.ToArray();
        Account.currentPlayer.battleRecord.score = 0;
        roster[0].record.score = 0;
        Driver.PlayHand(buttons => Driver.PASS);
        Driver.Run("frames 2");
        Assert.True(Driver.Drawn("cont_start") && !Driver.Drawn("champion"));
        Driver.Run("click cont_menu", "frames 2", "click menu_start_en", "frames 2", "click start_go", "frames 2");
        Assert.True(Driver.Drawn("start_select"));
        Assert.Equal(HKMahjong.INITIAL_BATTLE_SCORE, Account.currentPlayer.battleRecord.score);
        Assert.All(roster, ai => Assert.Equal(ProvisioningStatus.PROVISION_SHOWUP, ai.provisioningStatus));
        Driver.Run("click start_go");
        DealerMark();
        Driver.NoExceptions();
    }
}
