using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the game as the player does, without the player's real-time pacing, on a prefs file of its own.
static class Driver
{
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
            if (i % 10 == 0)
                System.Threading.Thread.Sleep(1);
        }
        Assert.True(condition(), "condition not reached; exceptions: " + string.Join("\n", Host.Exceptions));
    }

    public static void NoExceptions()
    {
        Assert.Empty(Host.Exceptions);
    }
}
