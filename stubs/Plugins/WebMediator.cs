// Stand-in for the web view plug-in (a host component, not rebuilt): it keeps the URL loaded, its
// margins, whether it is shown, and the queue of messages the page sends; a page's "/close" message is
// posted by the host (PostMessage). Nothing is rendered.
using System.Collections.Generic;

public static class WebMediator
{
    public class WebMediatorMessage
    {
        public string path;
    }

    static readonly Queue<WebMediatorMessage> messages = new Queue<WebMediatorMessage>();
    static bool visible;

    public static string Url { get; private set; }

    public static int[] Margins { get; private set; } = new int[4];

    public static void Install()
    {
        messages.Clear();
    }

    public static bool Support()
    {
        return true;
    }

    public static bool IsVisible()
    {
        return visible;
    }

    public static void LoadUrl(string url)
    {
        Url = url;
    }

    public static void SetMargin(int left, int top, int right, int bottom)
    {
        Margins = new[] { left, top, right, bottom };
    }

    public static void Show()
    {
        visible = true;
    }

    public static void Hide()
    {
        visible = false;
    }

    public static WebMediatorMessage PollMessage()
    {
        return messages.Count > 0 ? messages.Dequeue() : null;
    }

    // The page's side: the page sends a message (such as "/close") to the game.
    public static void PostMessage(string path)
    {
        messages.Enqueue(new WebMediatorMessage { path = path });
    }
}
