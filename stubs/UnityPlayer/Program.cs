// Stand-in for the engine's player (the host program, not rebuilt): it registers the scenes the game
// loads by name, loads the first, and runs frames as it reads commands from a file or standard input:
//   frames N | click X Y | click NAME | drag X1 Y1 X2 Y2 | key Escape | type TEXT | show
// (type replaces the text of the field last clicked).
// Coordinates are the reference layout's (1024x768, origin top left). Frames last 1/60 s of real time
// (RealTime; tests turn it off). Options: --prefs FILE (the PlayerPrefs file), then an optional script.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using com.nordetia.hkmahjong.online;
using UnityEngine;

public static class UnityPlayer
{
    public const string FIRST_SCENE = "nordeTiaHK13Mahjong";

    // The scenes are not files here: each is the objects it holds.
    public static void RegisterScenes()
    {
        Host.RegisterScene(FIRST_SCENE, () =>
        {
            MainCamera().AddComponent<HKMahjong>();
            new GameObject("WebConnect").AddComponent<WebConnect>();
        });
        Host.RegisterScene("Lobby", () =>
        {
            MainCamera().AddComponent<Lobby>().AppId = Environment.GetEnvironmentVariable("PHOTON_APPID") ?? "hk13mj";
        });
        Host.RegisterScene("Room", () => MainCamera().AddComponent<Room>());
    }

    static GameObject MainCamera()
    {
        GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        return camera;
    }

    public static bool RealTime = true;
    static readonly Stopwatch clock = Stopwatch.StartNew();

    static void Frame()
    {
        double due = clock.Elapsed.TotalMilliseconds + 1000 * Host.FRAME_TIME;
        Host.Frame();
        if (RealTime && clock.Elapsed.TotalMilliseconds < due)
            Thread.Sleep((int)Math.Ceiling(due - clock.Elapsed.TotalMilliseconds));
    }

    // A run of the game from its first scene, on the prefs file given.
    public static void Start(string prefsFile)
    {
        PlayerPrefs.FilePath = prefsFile;
        Host.Reset();
        RegisterScenes();
        Host.LoadLevel(FIRST_SCENE);
        Frame();
        Frame();
    }

    public static int Main(string[] args)
    {
        int at = args.Length > 1 && args[0] == "--prefs" ? 2 : 0;
        TextReader input = args.Length > at ? new StreamReader(args[at]) : Console.In;
        Start(at == 2 ? args[1] : PlayerPrefs.FilePath);
        string line;
        while (!Host.QuitRequested && (line = input.ReadLine()) != null)
        {
            try
            {
                Command(line);
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is InvalidOperationException)
            {
                Console.WriteLine("? " + line.Trim() + ": " + e.Message);
            }
        }
        return 0;
    }

    public static void Command(string line)
    {
        line = line.Trim();
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
            return;
        switch (words[0])
        {
            case "frames":
                for (int i = int.Parse(words[1]); i > 0 && !Host.QuitRequested; i--)
                    Frame();
                break;
            case "click":
                Vector2 point = words.Length == 3 ? new Vector2(Number(words[1]), Number(words[2])) : CentreOf(words[1]);
                Press(point);
                Release(point);
                break;
            case "drag":
                Vector2 from = new Vector2(Number(words[1]), Number(words[2]));
                Vector2 to = new Vector2(Number(words[3]), Number(words[4]));
                Press(from);
                for (int i = 1; i <= 10; i++)
                {
                    Input.Set(from + (to - from) * (i / 10f), false, true, false);
                    Frame();
                }
                Release(to);
                break;
            case "key":
                Input.ReleaseKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                Frame();
                break;
            case "type":
                GUI.Type(words.Length > 1 ? line.Substring(line.IndexOf(' ') + 1) : string.Empty);
                Frame();
                break;
            case "show":
                Show();
                break;
            default:
                throw new FormatException("unknown command");
        }
    }

    static void Press(Vector2 point)
    {
        GUI.ClickAt(point);
        Input.Set(point, true, true, false);
        Frame();
    }

    static void Release(Vector2 point)
    {
        Input.Set(point, false, false, true);
        Frame();
        Input.Set(point, false, false, false);
    }

    static float Number(string word)
    {
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    static Vector2 CentreOf(string textureName)
    {
        GuiDraw draw = GUI.LastFrame.LastOrDefault(d => d.Kind == "texture" && d.Text == textureName);
        if (draw == null)
            throw new InvalidOperationException("nothing drawn with " + textureName);
        return draw.Rect.center;
    }

    static void Show()
    {
        Console.WriteLine("-- frame " + Time.frameCount + " (" + Host.LoadedLevel + ")");
        if (WebMediator.IsVisible())
            Console.WriteLine("webview " + WebMediator.Url);
        foreach (GuiDraw draw in GUI.LastFrame)
        {
            Rect r = draw.Rect;
            string text = draw.Kind == "texture" ? draw.Text
                : "\"" + (draw.Kind == "password" ? new string('*', draw.Text.Length) : draw.Text) + "\"";
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} at {2:0.#},{3:0.#} size {4:0.#}x{5:0.#}{6}",
                draw.Kind, text, r.x, r.y, r.width, r.height, draw.Focused ? " (focused)" : ""));
        }
        Console.Out.Flush();
    }
}
