// Stand-in for the game's HTTP server (not rebuilt): the endpoints under /MJ13/rest/ that the services in src/
// call, served on 127.0.0.1 only, and over TLS only (its own test certificate, server.crt). The game reaches it
// as an HTTPS proxy (HTTPS_PROXY=http://127.0.0.1:PORT): each CONNECT to one of the game's hosts is tunnelled to
// the TLS port; routing is by path only, the host is ignored.
//   dotnet run --project stubs/GameServer -- --port 8090     (or the port as the sole argument)
// Tests start it in-process with GameServerHost.Start(port) and stop it with StopAsync. Each started app has its
// own state (a GameStore), so parallel tests don't share accounts; app.MarkOrderPaid(orderId) marks an in-app
// purchase paid in that app's state (no HTTP endpoint can).
using System.Buffers;
using System.IO.Pipelines;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Connections;

namespace GameServer;

public static class GameServerHost
{
    const string Rest = "/MJ13/rest/";
    static readonly JsonSerializerOptions JsonOptions = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    static int Main(string[] args)
    {
        string text = args.Length == 2 && args[0] == "--port" ? args[1] : args.Length == 1 ? args[0] : null;
        if (!int.TryParse(text, out int port))
        {
            Console.Error.WriteLine("usage: GameServer --port PORT");
            return 2;
        }
        WebApplication app = Start(port);
        Console.WriteLine("GameServer listening on " + app.Urls.First());
        app.WaitForShutdown();
        return 0;
    }

    // Starts the server on 127.0.0.1:port (0 = any free port, see app.Urls) with a fresh, empty state.
    public static WebApplication Start(int port)
    {
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        int tlsPort = 0;
        builder.WebHost.ConfigureKestrel(k =>
        {
            k.Listen(IPAddress.Loopback, port, o => o.Use(next => connection => Tunnel(connection, tlsPort)));
            k.Listen(IPAddress.Loopback, 0, o => o.UseHttps(X509Certificate2.CreateFromPem(Resource("server.crt"), Resource("server.key"))));
        });
        builder.Services.AddSingleton<GameStore>();
        WebApplication app = builder.Build();
        GameStore store = app.Services.GetRequiredService<GameStore>();

        app.MapPost(Rest + "login", ctx => Form(ctx, f =>
            store.Login(f("site"), f("email"), f("password"), f("fbProfile"), f("androidid"))));
        app.MapPost(Rest + "resetPassword", ctx => Form(ctx, f => store.ResetPassword(f("userid"), f("email"))));
        app.MapPost(Rest + "register", ctx => Form(ctx, f =>
            store.Register(f("site"), f("email"), f("password"), f("nickname"))));
        app.MapGet(Rest + "records/{userid}", ctx => Query(ctx, q =>
            store.GetRecord(Route(ctx, "userid"), q("token"), q("gameMode"))));
        app.MapPost(Rest + "records/{userid}", ctx => Form(ctx, f =>
            store.PostRecord(Route(ctx, "userid"), f("token"), f("gameMode"), f("record"))));
        app.MapGet(Rest + "ranks", ctx => Query(ctx, q => store.RankPage(0, q("page"), q("window"))));
        app.MapGet(Rest + "ranksOnline", ctx => Query(ctx, q => store.RankPage(1, q("page"), q("window"))));
        app.MapGet(Rest + "ranks/{userid}", ctx => Query(ctx, q => store.MyRank(0, Route(ctx, "userid"))));
        app.MapGet(Rest + "ranksOnline/{userid}", ctx => Query(ctx, q => store.MyRank(1, Route(ctx, "userid"))));
        app.MapPost(Rest + "updatePoint", ctx => Form(ctx, f =>
            store.UpdatePoint(f("userid"), f("password"), f("point"))));
        app.MapPost(Rest + "updateMute", ctx => Form(ctx, f =>
            store.UpdateMute(f("userid"), f("password"), f("mute"))));
        app.MapPost(Rest + "updateGender", ctx => Form(ctx, f =>
            store.UpdateGender(f("userid"), f("password"), f("gender"))));
        app.MapPost(Rest + "updateTileVoice", ctx => Form(ctx, f =>
            store.UpdateTileVoice(f("userid"), f("password"), f("tileVoice"))));
        app.MapPost(Rest + "editNickname", ctx => Form(ctx, f =>
            store.EditNickname(f("userid"), f("password"), f("nickname"))));
        app.MapPost(Rest + "gameReport", ctx => Form(ctx, f =>
            store.GameReport(f("userid"), f("token"), f("gameResult"))));
        app.MapPost(Rest + "iab", ctx => Form(ctx, f =>
            store.Iab(f("userid"), f("password"), f("unregister"), f("product"), f("orderId"))));
        app.MapPost(Rest + "uploadUserImage", async ctx =>
        {
            IFormCollection form = await ReadForm(ctx);
            byte[] png = null;
            IFormFile file = form.Files["file"];
            if (file != null)
            {
                using var buffer = new MemoryStream();
                await file.CopyToAsync(buffer);
                png = buffer.ToArray();
            }
            await Write(ctx, store.UploadImage(form["userid"].FirstOrDefault(), form["password"].FirstOrDefault(), png));
        });
        app.MapGet(Rest + "images/{name}", async ctx =>
        {
            byte[] png = store.Image(Route(ctx, "name"));
            if (png == null)
            {
                ctx.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }
            ctx.Response.ContentType = "image/png";
            await ctx.Response.Body.WriteAsync(png);
        });

        app.StartAsync().GetAwaiter().GetResult();
        tlsPort = new Uri(app.Urls.First(url => url.StartsWith("https:"))).Port;
        return app;
    }

    // The proxy: a CONNECT is answered and its connection tunnelled to the TLS port; a request in plain HTTP is
    // refused, as the game's server speaks only TLS.
    static async Task Tunnel(ConnectionContext connection, int tlsPort)
    {
        PipeReader input = connection.Transport.Input;
        string head = null;
        while (head == null)
        {
            ReadResult read = await input.ReadAsync();
            SequencePosition? end = HeadEnd(read.Buffer);
            if (end != null)
            {
                head = Encoding.ASCII.GetString(read.Buffer.Slice(0, end.Value));
                input.AdvanceTo(end.Value);
            }
            else if (read.IsCompleted)
                return;
            else
                input.AdvanceTo(read.Buffer.Start, read.Buffer.End);
        }
        if (!head.StartsWith("CONNECT "))
        {
            await connection.Transport.Output.WriteAsync(Encoding.ASCII.GetBytes(
                "HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
            return;
        }
        await connection.Transport.Output.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
        using TcpClient server = new TcpClient();
        await server.ConnectAsync(IPAddress.Loopback, tlsPort);
        NetworkStream stream = server.GetStream();
        await Task.WhenAny(input.CopyToAsync(stream), stream.CopyToAsync(connection.Transport.Output));
    }

    // Where a request's head ends (after its blank line), if it has all come.
    static SequencePosition? HeadEnd(ReadOnlySequence<byte> buffer)
    {
        SequenceReader<byte> reader = new SequenceReader<byte>(buffer);
        return reader.TryReadTo(out ReadOnlySequence<byte> _, "\r\n\r\n"u8) ? reader.Position : null;
    }

    static string Resource(string name)
    {
        using StreamReader reader = new StreamReader(typeof(GameServerHost).Assembly.GetManifestResourceStream(name));
        return reader.ReadToEnd();
    }

    // Marks an in-app purchase order paid in this app's state; the next iab request for it is then accepted.
    public static void MarkOrderPaid(this WebApplication app, string orderId) =>
        app.Services.GetRequiredService<GameStore>().MarkOrderPaid(orderId);

    static async Task Form(HttpContext ctx, Func<Func<string, string>, JsonNode> handle)
    {
        IFormCollection form = await ReadForm(ctx);
        await Write(ctx, handle(name => form[name].FirstOrDefault()));
    }

    static Task Query(HttpContext ctx, Func<Func<string, string>, JsonNode> handle) =>
        Write(ctx, handle(name => ctx.Request.Query[name].FirstOrDefault()));

    static async Task<IFormCollection> ReadForm(HttpContext ctx) =>
        ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : FormCollection.Empty;

    static string Route(HttpContext ctx, string name) => ctx.Request.RouteValues[name] as string;

    static Task Write(HttpContext ctx, JsonNode answer)
    {
        ctx.Response.ContentType = "application/json; charset=utf-8";
        return ctx.Response.WriteAsync(answer.ToJsonString(JsonOptions));
    }
}
