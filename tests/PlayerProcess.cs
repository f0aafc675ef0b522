using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// A player process (tests/OnlinePlayer: the player without real-time pacing) on a prefs file of its own,
// driven through its commands: the online test needs two clients, and the engine stand-in's state is
// process-wide. Settings reach it as the README's start does: PHOTON_SERVER, HTTPS_PROXY, DEVICE_ID.
class PlayerProcess : IDisposable
{
    readonly Process process;
    readonly string prefs = Driver.NewPrefs();
    readonly StringBuilder log = new StringBuilder();

    // What the last show printed: "texture NAME at X,Y size WxH" and "label "TEXT" at ...".
    public List<string> Frame = new List<string>();

    public PlayerProcess(string roomServer, string gameServer)
    {
        ProcessStartInfo start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "OnlinePlayer.dll"));
        start.ArgumentList.Add("--prefs");
        start.ArgumentList.Add(prefs);
        start.Environment["PHOTON_SERVER"] = roomServer;
        start.Environment["HTTPS_PROXY"] = gameServer;
        start.Environment["DEVICE_ID"] = Guid.NewGuid().ToString();
        process = Process.Start(start);
        process.ErrorDataReceived += (sender, e) => { lock (log) log.AppendLine(e.Data); };
        process.BeginErrorReadLine();
    }

    // What the game logged (its standard error).
    public string Log
    {
        get { lock (log) return log.ToString(); }
    }

    public string Scene { get; private set; }

    // Runs frames, then reads the frame's drawing; an unknown command answers at once, which marks
    // the end of what show printed.
    public void Show(int frames = 10)
    {
        process.StandardInput.Write("frames " + frames + "\nshow\nend\n");
        process.StandardInput.Flush();
        Frame = new List<string>();
        string line;
        while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("? end"))
        {
            if (line.StartsWith("-- frame"))
                Scene = line.Substring(line.IndexOf('(') + 1).TrimEnd(')');
            else
                Frame.Add(line);
        }
        Assert.True(line != null, "the player ended; its log:\n" + Log);
    }

    public void Run(params string[] commands)
    {
        foreach (string command in commands)
            process.StandardInput.WriteLine(command);
    }

    public bool Drawn(string name)
    {
        return Frame.Any(l => l.StartsWith("texture " + name + " ") || l.StartsWith("label \"" + name + "\""));
    }

    public IEnumerable<string> Labels()
    {
        return Frame.Where(l => l.StartsWith("label ")).Select(l => l.Substring(7, l.LastIndexOf("\" at ") - 7));
    }

    // The centre of each picture drawn with that name, in drawing order.
    public List<string> Centres(string name)
    {
        List<string> centres = new List<string>();
        foreach (string l in Frame.Where(l => l.StartsWith("texture " + name + " ")))
        {
            Match m = Regex.Match(l, @" at ([-\d.]+),([-\d.]+) size ([\d.]+)x([\d.]+)");
            float[] v = Enumerable.Range(1, 4).Select(i => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray();
            centres.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1}", v[0] + v[2] / 2, v[1] + v[3] / 2));
        }
        return centres;
    }

    public void Until(Func<bool> condition, int seconds = 60, int frames = 10)
    {
        Stopwatch clock = Stopwatch.StartNew();
        for (Show(frames); !condition(); Show(frames))
        {
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "not reached in " + Scene + ":\n" + string.Join("\n", Frame) + "\nlog:\n" + Log);
            Thread.Sleep(10);
        }
    }

    public void Until(string name, int seconds = 60)
    {
        Until(() => Drawn(name), seconds);
    }

    public void Dispose()
    {
        try
        {
            process.StandardInput.Close();
            if (!process.WaitForExit(10000))
                process.Kill();
        }
        finally
        {
            process.Dispose();
            File.Delete(prefs);
        }
    }
}
