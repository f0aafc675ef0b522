// The player (stubs/UnityPlayer) without its real-time pacing, as Driver runs it in-process. The online
// test starts two of these, one per client, since the engine stand-in's state is process-wide; the
// wall-clock waits of the game (the lobby's start button, turn timeouts) still take real time.
public static class OnlinePlayer
{
    public static int Main(string[] args)
    {
        UnityPlayer.RealTime = false;
        return UnityPlayer.Main(args);
    }
}
