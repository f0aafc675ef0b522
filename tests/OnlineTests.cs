using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using com.nordetia.hkmahjong.online;
using PhotonServer;
using UnityEngine;
using Xunit;
using ClientState = ExitGames.Client.Photon.LoadBalancing.ClientState;
using EventData = ExitGames.Client.Photon.EventData;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using RaiseEventOptions = ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions;
using RoomOptions = ExitGames.Client.Photon.LoadBalancing.RoomOptions;
using TypedLobby = ExitGames.Client.Photon.LoadBalancing.TypedLobby;

// The online job: two players meet in a room and play a hand at two tables kept in step by the room
// server; then the rules it rests on: the scoring of MJ13Game, the master's choice among claims, the
// deal every table takes from the room's properties.
public class OnlineTests
{
    static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    static string Text(string line)
    {
        return line.Substring(line.IndexOf('"') + 1, line.LastIndexOf("\" at ") - line.IndexOf('"') - 1);
    }

    // From the first start to the menu, logged in with the device account (a guest can't go online).
    static void LogIn(PlayerProcess p)
    {
        p.Show(2);
        p.Run("click button_en_1");
        p.Until("menu_settings_en");
        p.Run("click menu_settings_en", "frames 10", "click 770 502");
        p.Until("login_btn_local");
        p.Run("click login_btn_local");
        p.Until("ask_exit_ok");
        p.Run("click ask_exit_ok", "frames 2", "click talk_btn4", "frames 2", "click settingsCont_back");
        p.Until("menu_online_en");
    }

    // One look at the human seat of a hand: a win offered is taken, other claims are passed, and on
    // its turn the seat discards its newest tile (tapped twice). A kong offered on its turn is made.
    static void PlayTurn(PlayerProcess p)
    {
        List<string> claims = p.Frame.Where(l => l.StartsWith("texture action_1 ") || l.StartsWith("texture action_2 ")).ToList();
        if (claims.Count == 9)
            p.Run("click " + (claims[0].StartsWith("texture action_1 ") ? p.Centres("action_1")[0] : p.Centres("action_1").Last()));
        else if (p.Drawn("kong"))
            p.Run("click cards_bg");
        else if (p.Drawn("timeout") && p.Drawn("card2_m"))
            p.Run("click cards_m", "click cards_m");
    }

    [Fact]
    public void TwoPlayersMeetInARoomPlayAHandWithTwoAISeatsToTheSameResultAndGoOnToTheNext()
    {
        int port = FreePort();
        using IDisposable roomServer = RoomServerHost.Start(port);
        using PlayerProcess a = new PlayerProcess("127.0.0.1:" + port, Server.App.Urls.First());
        using PlayerProcess b = new PlayerProcess("127.0.0.1:" + port, Server.App.Urls.First());
        LogIn(a);
        LogIn(b);

        a.Run("click menu_online_en");
        a.Until("lobby_btn_new");
        a.Run("click lobby_btn_new");
        a.Until("timeout");
        b.Run("click menu_online_en");
        b.Until("lobby_table");
        b.Run("click lobby_table");
        b.Until("room_bg");
        a.Until(() => a.Drawn("start_go"), 90, 60);
        Assert.Equal(2, a.Centres("player_bg").Count);
        a.Run("click start_go");

        // Each table plays the hand to its score (the fans, or a tie) and its report (each seat's
        // name, score and the hand's score), then goes on to the next hand's table.
        Dictionary<PlayerProcess, List<string>> results = new Dictionary<PlayerProcess, List<string>> { { a, new List<string>() }, { b, new List<string>() } };
        HashSet<PlayerProcess> atNextHand = new HashSet<PlayerProcess>();
        Stopwatch clock = Stopwatch.StartNew();
        while (atNextHand.Count < 2)
        {
            Assert.True(clock.Elapsed.TotalMinutes < 3, "the hand did not end; logs:\n" + a.Log + "\n----\n" + b.Log);
            foreach (PlayerProcess p in new[] { a, b }.Where(p => !atNextHand.Contains(p)))
            {
                p.Show();
                List<string> result = results[p];
                if (p.Drawn("board_5_p") && p.Drawn("i_next") && result.Count == 0)
                {
                    IEnumerable<string> board = p.Frame.SkipWhile(l => !l.StartsWith("texture board_5_p "));
                    result.Add(string.Join("/", board.Where(l => l.StartsWith("label ") && !Regex.IsMatch(Text(l), @"^\d+$")).Select(Text)));
                    p.Run("click i_next");
                }
                else if (p.Drawn("bg_3_p") && p.Drawn("i_next") && result.Count == 1)
                {
                    for (int i = 0; i < p.Frame.Count; i++)
                    {
                        if (p.Frame[i].StartsWith("texture bg_3_p "))
                            result.Add(string.Join("/", p.Frame.Skip(i + 2).Take(3).Select(Text)));
                    }
                    p.Run("click i_next");
                }
                else if (result.Count == 5 && p.Drawn("i_menu") && p.Drawn("card2_m") && !p.Drawn("bg_3_p"))
                    atNextHand.Add(p);
                else if (result.Count == 0)
                    PlayTurn(p);
            }
        }
        Assert.Equal(results[a][0], results[b][0]);
        Assert.Equal(results[a].Skip(1).OrderBy(s => s, StringComparer.Ordinal), results[b].Skip(1).OrderBy(s => s, StringComparer.Ordinal));
        Assert.Contains("ReportResult,resultCode=0,record={\"resultCode\":0,", a.Log);
        // The login answer's token is kept, not written to the log.
        Assert.DoesNotContain("\"token\"", a.Log + b.Log);
        System.Text.Json.Nodes.JsonNode rank = Server.Get("ranksOnline/" + Regex.Match(a.Log, @"(?m)^userid:(\d+)").Groups[1].Value);
        Assert.True((int)rank["rank"] >= 1);
        Assert.Equal(1, (int)rank["matches"]);

        foreach (PlayerProcess p in new[] { a, b })
        {
            p.Run("click i_menu");
            p.Until("ask_exit_ok");
            p.Run("click ask_exit_ok");
            p.Until("lobby_btn_new");
        }
        Assert.DoesNotMatch(@"(?m)^System\.\S*Exception", a.Log + b.Log);
    }

    // A room server that can't be reached: the lobby says so and offers another try.
    [Fact]
    public void ALobbyThatCannotReachTheRoomServerOffersToTryAgain()
    {
        Environment.SetEnvironmentVariable("PHOTON_SERVER", "127.0.0.1:" + FreePort());
        AccountTests.LoginWithANewDevice(Driver.NewPrefs());
        Driver.Run("key Escape", "frames 2", "click menu_online_en");
        Driver.Until(() => Driver.Drawn("Disconnected! Try again?"), 600);
        Assert.False(Driver.Drawn("Connecting..."));
        Driver.NoExceptions();
    }

    // Tiles named by suit and number (a1..c9), wind (E S W N) or dragon (Rd Gd Wd); each name takes the
    // next tile of its type.
    static List<Card> Tiles(string names, int[] taken = null)
    {
        taken = taken ?? new int[34];
        return names.Split(' ').Select(name =>
        {
            int wind = Array.IndexOf(new[] { "E", "S", "W", "N", "Rd", "Gd", "Wd" }, name);
            int type = wind >= 0 ? 27 + wind : (name[0] - 'a') * 9 + (name[1] - '1');
            return new Card(type * 4 + 1 + taken[type]++);
        }).ToList();
    }

    static PlayerEntity Holding(string names)
    {
        return new PlayerEntity { currentHand = new MJHand { myCards = Tiles(names), myFlowers = new List<Card>() } };
    }

    // A self-drawn hand well into the wall, scored for the seat (0 the dealer, then in turn order) in
    // the round's wind.
    static HKMahjongScoring[] Fans(PlayerEntity winner, int seat, int round)
    {
        MJ13Game game = new MJ13Game { gameDeck = Tiles("a9"), discardCounter = 8 };
        return game.Scoring(winner, seat, round).Select(e => e.id).ToArray();
    }

    [Fact]
    public void AWindTripletScoresForTheSeatAndForTheRoundAndDoubleWhenTheyAreOne()
    {
        string hand = "E E E S S S a1 a2 a3 b5 b5 b5 c9 c9";
        HKMahjongScoring[] south = Fans(Holding(hand), 1, 0);
        Assert.Contains(HKMahjongScoring.HONOR_SOUTH, south);
        Assert.Contains(HKMahjongScoring.HONOR_EAST, south);
        HKMahjongScoring[] east = Fans(Holding(hand), 0, 0);
        Assert.Contains(HKMahjongScoring.HONOR_DOUBLE_EAST, east);
        Assert.DoesNotContain(HKMahjongScoring.HONOR_EAST, east);
        Assert.DoesNotContain(HKMahjongScoring.HONOR_SOUTH, east);
    }

    // The table asks whether a hand may win each time one is offered, so a hand is scored again as it
    // changes.
    [Fact]
    public void AHandScoredAgainCountsOnlyTheSuitsItHoldsNow()
    {
        PlayerEntity player = Holding("a1 a2 a3 a4 a5 a6 a7 a8 a9 b2 b2 E E E");
        Fans(player, 2, 0);
        player.currentHand.myCards = Tiles("a1 a2 a3 a4 a5 a6 a7 a8 a9 a5 a5 E E E");
        Assert.Contains(HKMahjongScoring.MIXED_ONE_COLOR, Fans(player, 2, 0));
    }

    // Thirteen orphans won on a discard: the thirteen in hand and the discard, the fourteenth.
    [Fact]
    public void ThirteenOrphansWonOnADiscardScoresThirteenWonders()
    {
        MJ13Game game = new MJ13Game { gameDeck = Tiles("a9"), discardCounter = 8 };
        game.discarded = new TransferedCard(Holding("a2"), Tiles("Wd")[0]);
        HKMahjongScoring[] fans = game.Scoring(Holding("a1 a9 b1 b9 c1 c9 E S W N Rd Gd Wd"), 2, 0).Select(e => e.id).ToArray();
        Assert.Equal(new[] { HKMahjongScoring.THIRTEEN_1 }, fans);
    }

    // A client of the room server, brought online as the lobby brings the player's.
    static MJ13GameClient Online(Player player)
    {
        MJ13GameClient.CreateMJ13GameClientWithDeviceId("hk13mj", player, player.userid);
        return MJ13GameClient.Instance;
    }

    static MJ13GameClient Online(string userid)
    {
        return Online(new Player(false) { userid = userid, username = userid, imageFile = "ai_0" });
    }

    static void Pump(IEnumerable<MJ13GameClient> clients)
    {
        foreach (MJ13GameClient client in clients)
            client.Service();
    }

    static void Service(IEnumerable<MJ13GameClient> clients, Func<bool> condition)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(clock.Elapsed.TotalSeconds < 10, "no answer from the room server");
            Pump(clients);
            System.Threading.Thread.Sleep(1);
        }
    }

    // Creates the room, or joins it when it exists, as the lobby's buttons do.
    static void Enter(MJ13GameClient client, string room, bool create)
    {
        Service(new[] { client }, () => client.State == ClientState.JoinedLobby);
        if (create)
            client.OpCreateRoom(room, new RoomOptions { MaxPlayers = 4 }, TypedLobby.Default);
        else
            client.OpJoinRoom(room);
        Service(new[] { client }, () => client.State == ClientState.Joined);
    }

    static int[] Indexes(List<Card> cards)
    {
        return cards.Select(c => c.index).ToArray();
    }

    [Fact]
    public void WhoJoinsARoomTakesTheDealOfItsCreatorFromTheRoomsProperties()
    {
        int port = FreePort();
        using IDisposable roomServer = RoomServerHost.Start(port);
        Environment.SetEnvironmentVariable("PHOTON_SERVER", "127.0.0.1:" + port);
        MJ13GameClient creator = Online("creator");
        MJ13GameClient joiner = Online("joiner");
        Enter(creator, "deal", true);
        Enter(joiner, "deal", false);
        for (int i = 0; i < 4; i++)
        {
            Assert.Equal(Indexes(creator.mj13Game.cardsForPlayer[i]), Indexes(joiner.mj13Game.cardsForPlayer[i]));
            Assert.Equal(Indexes(creator.mj13Game.flowersForPlayer[i]), Indexes(joiner.mj13Game.flowersForPlayer[i]));
        }
        Assert.Equal(Indexes(creator.mj13Game.gameDeck), Indexes(joiner.mj13Game.gameDeck));
        creator.Disconnect();
        joiner.Disconnect();
    }

    // The master's table with three players of the room, each a client of its own here: the master
    // discards, and the three claim that tile at once.
    [Fact]
    public void TheMasterGivesADiscardToAWinBeforeAPongAndAChowOfNearerPlayers()
    {
        int port = FreePort();
        using IDisposable roomServer = RoomServerHost.Start(port);
        Environment.SetEnvironmentVariable("PHOTON_SERVER", "127.0.0.1:" + port);
        Driver.Start(Driver.NewPrefs());
        // The hands in dealing order: the master (who deals, 14 tiles), then the players after it in the
        // room: the second waits on a5 to win, the third holds two a5, the fourth, next after the master
        // in turn, a6 a7.
        int[] taken = new int[34];
        List<Card> dealt = Tiles("a5 b1 b4 b7 c1 c4 c7 E S W N Rd Gd "
            + "b2 b3 b4 c2 c3 c4 b6 b7 b8 c6 c7 c8 a5 "
            + "a5 a5 a1 a1 a9 a9 b9 b9 c9 c9 S S Gd "
            + "a6 a7 a2 a3 a8 b5 b5 c5 c5 E W N Rd Wd", taken);
        List<Card> deck = new List<Card>(dealt);
        for (int type = 0; type < taken.Length; type++)
            deck.AddRange(Enumerable.Range(taken[type], 4 - taken[type]).Select(copy => new Card(type * 4 + 1 + copy)));
        deck.AddRange(Enumerable.Range(Card.DECK_SIZE - Card.NUM_FLOWERS + 1, Card.NUM_FLOWERS).Select(index => new Card(index)));

        MJ13GameClient[] others = { Online("second"), Online("third"), Online("fourth") };
        Account.currentPlayer.userid = "master";
        Account.currentPlayer.photo = Root.LoadImage(Account.currentPlayer.imageFile);
        MJ13GameClient master = Online(Account.currentPlayer);
        Enter(master, "claims", true);
        master.CurrentRoom.SetCustomProperties(new Hashtable { { "deck", deck.Select(c => (byte)c.index).ToArray() } });
        master.LoadGameFromProperties(false);
        List<EventData> received = new List<EventData>();
        foreach (MJ13GameClient other in others)
        {
            Enter(other, "claims", false);
            other.SetCommandDelegate(received.Add);
        }
        Service(others.Append(master), () => master.CurrentRoom.Players.Count == 4);

        Application.LoadLevel("Room");
        Host.Frame();
        foreach (MJ13GameClient other in others)
            other.loadBalancingPeer.OpRaiseEvent((byte)MJAction.GAME_START, null, true, new RaiseEventOptions());
        Card discard = Account.currentPlayer.currentHand.myCards.First(c => c.index == dealt[0].index);
        Driver.Until(() => { Pump(others); return Driver.Drawn("timeout") && discard.bounds.width > 0; });
        Driver.Click(discard.bounds.center);
        Driver.Click(discard.bounds.center);
        Driver.Until(() => { Pump(others); return received.Any(e => e.Code == (byte)MJAction.MJ_PLAY); });

        Claim(others[2], MJAction.MJ_CHOW, dealt[39], dealt[40]);
        Claim(others[1], MJAction.MJ_PONG, dealt[26], dealt[27]);
        Claim(others[0], MJAction.MJ_WIN);
        Driver.Until(() => { Pump(others); return received.Any(e => e.Code >= (byte)MJAction.MJ_CONF_CHOW && e.Code <= (byte)MJAction.MJ_CONF_WIN); });
        EventData settled = received.First(e => e.Code >= (byte)MJAction.MJ_CONF_CHOW && e.Code <= (byte)MJAction.MJ_CONF_WIN);
        Assert.Equal((byte)MJAction.MJ_CONF_WIN, settled.Code);
        Assert.Equal("second", ((Hashtable)settled[ExitGames.Client.Photon.LoadBalancing.ParameterCode.CustomEventContent])[(byte)Room.MJ13ParameterCode.Winner]);
        foreach (MJ13GameClient client in others.Append(master))
            client.Disconnect();
        Driver.NoExceptions();
    }

    static void Claim(MJ13GameClient client, MJAction claim, params Card[] cards)
    {
        Hashtable content = new Hashtable { { Room.MJ13ParameterCode.Sender, client.LocalPlayer.CustomProperties["userid"] } };
        if (cards.Length > 0)
            content[Room.MJ13ParameterCode.ActionCards] = cards.Select(c => (byte)c.index).ToArray();
        client.loadBalancingPeer.OpRaiseEvent((byte)claim, content, true, new RaiseEventOptions());
    }
}
