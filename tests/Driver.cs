using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the game as the player does, without the player's real-time pacing, on a prefs file of its own.
static class Driver
{
    // The game reaches the server stand-in through the web client's proxy, fixed at its first request.
    static Driver()
    {
        Assert.NotNull(Server.App);
    }

    public static string NewPrefs()
    {
        return Path.Combine(Path.GetTempPath(), "hk13-" + Guid.NewGuid().ToString("N") + ".prefs");
    }

    public static void Start(string prefsFile)
    {
        UnityPlayer.RealTime = false;
        UnityPlayer.Start(prefsFile);
    }

    public static void Run(params string[] commands)
    {
        foreach (string command in commands)
            UnityPlayer.Command(command);
    }

    public static bool Drawn(string name)
    {
        return GUI.LastFrame.Any(d => d.Text == name);
    }

    // Runs frames until the condition holds, letting real time pass for web requests.
    public static void Until(Func<bool> condition, int maxFrames = 6000)
    {
        for (int i = 0; i < maxFrames && !condition(); i++)
        {
            Host.Frame();
            System.Threading.Thread.Sleep(1);
        }
        Assert.True(condition(), "condition not reached; exceptions: " + string.Join("\n", Host.Exceptions));
    }

    public static void Click(Vector2 point)
    {
        Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "click {0} {1}", point.x, point.y));
    }

    // The claim buttons the table shows: win, kong, pong, chow, pass; null when none is shown.
    public static GuiDraw[] ClaimButtons()
    {
        GuiDraw[] drawn = GUI.LastFrame.Where(d => d.Text == "action_1" || d.Text == "action_2").ToArray();
        if (drawn.Length != 9)
            return null;
        return new[] { drawn[0], drawn[2], drawn[4], drawn[6], drawn[8] };
    }

    public const int WIN = 0, KONG = 1, PONG = 2, CHOW = 3, PASS = 4;

    // Plays the human seat until the hand's report is left with "next": claims are answered by
    // the choice given (PASS to let them go), the first chow offered is taken, a kong offered on
    // the player's turn is made when asked for, and otherwise the player discards its newest tile.
    // Returns the names of all that was drawn meanwhile.
    public static HashSet<string> PlayHand(Func<GuiDraw[], int> claim, bool kongs = false, int maxFrames = 100000)
    {
        HKMahjongGame game = HKMahjong.Instance.game;
        HashSet<string> seen = new HashSet<string>();
        for (int i = 0; i < maxFrames && HKMahjong.Instance.game == game; i++)
        {
            Host.Frame();
            seen.UnionWith(GUI.LastFrame.Select(d => d.Text));
            GuiDraw[] buttons = ClaimButtons();
            MJHand hand = Account.currentPlayer.currentHand;
            if (Drawn("i_next"))
                Run("click i_next");
            else if (Drawn("chow") || kongs && Drawn("kong"))
                Run("click cards_bg");
            else if (buttons != null)
                Click(buttons[claim(buttons)].Rect.center);
            else if (hand.myCards.Count % 3 == 2 && hand.myCards.Last().bounds.width > 0 && game.tableView != null)
            {
                Click(hand.myCards.Last().bounds.center);
                Click(hand.myCards.Last().bounds.center);
            }
        }
        Assert.NotSame(game, HKMahjong.Instance.game);
        NoExceptions();
        return seen;
    }

    public static void NoExceptions()
    {
        Assert.Empty(Host.Exceptions);
    }
}
