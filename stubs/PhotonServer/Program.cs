// Stand-in for the Photon cloud: runs the room server until the process is stopped.
// dotnet run --project stubs/PhotonServer -- --port 5055
using System;
using System.Threading;

namespace PhotonServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port")
                    int.TryParse(args[i + 1], out port);
            }
            if (port <= 0)
            {
                Console.Error.WriteLine("usage: PhotonServer --port PORT");
                return 2;
            }
            using (RoomServerHost.Start(port))
            {
                Console.WriteLine("Room server listening on 127.0.0.1:" + port);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
