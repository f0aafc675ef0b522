using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using GameServer;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

// The game's server stand-in, started once on a free loopback port; the game reaches it as its proxy, and so
// do these requests, in the game's own web requests (TLS only).
static class Server
{
    /// <summary>
    /// Field initializers run before the static constructor body, so the server is already
    /// listening when its first URL is read below.
    /// </summary>
    public static readonly WebApplication App = GameServerHost.Start(0);

    static Server()
    {
        // Any test must touch Server.App before the game's first web request so this proxy
        // applies; App() and Driver's static constructor do that.
        HttpClient.DefaultProxy = new WebProxy(App.Urls.First());
    }

    /// <summary>
    /// fields alternate name and value: ("site", "1", "email", x) adds site=1 and email=x. An odd
    /// count reads past the end and throws IndexOutOfRangeException.
    /// </summary>
    public static JsonNode Post(string path, params string[] fields)
    {
        WWWForm form = new WWWForm();
        for (int i = 0; i < fields.Length; i += 2)
            form.AddField(fields[i], fields[i + 1]);
        return Answer(new WWW("https://game.example:8080/MJ13/rest/" + path, form));
    }

    public static JsonNode Get(string path)
    {
        return Answer(new WWW("https://game.example:8080/MJ13/rest/" + path));
    }

    /// <summary>
    /// Polls every millisecond for as long as the request takes, then parses the body as JSON. A
    /// body that is not JSON throws.
    /// </summary>
    static JsonNode Answer(WWW www)
    {
        while (!www.isDone)
            System.Threading.Thread.Sleep(1);
        return JsonNode.Parse(www.text);
    }

    /// <summary>
    /// Email and password are sent through Root.Encrypt_1 and the nickname as plain text, the same
    /// shape the game's e-mail registration uses. The answer carries account.accountid, which the
    /// tests use as the user id.
    /// </summary>
    public static JsonNode Register(string email, string password, string nickname)
    {
        return Post("register", "site", "1", "email", Root.Encrypt_1(email), "password", Root.Encrypt_1(password), "nickname", nickname);
    }
}

public class AccountTests
{
    /// <summary>
    /// Eight hex digits of a new GUID give each run an address the server has not seen.
    /// </summary>
    static string NewEmail()
    {
        return Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
    }

    // From the menu to the account list of the settings.
    static void OpenAccounts(string prefs)
    {
        App();
        Driver.Start(prefs);
        Driver.Run("click button_en_1", "frames 2", "click menu_settings_en", "frames 10", "click 770 502", "frames 2");
    }

    static void App()
    {
        Assert.NotNull(Server.App);
    }

    /// <summary>
    /// Allows up to 3000 frames. On failure, Driver.Until reports the host's recorded exceptions.
    /// </summary>
    static void Wait(string text)
    {
        Driver.Until(() => Driver.Drawn(text), 3000);
    }

    /// <summary>
    /// The type command replaces the text of the field last clicked, so the click at 700 480
    /// chooses the field that receives the address.
    /// </summary>
    static void EnterEmail(string email)
    {
        Driver.Run("click login_btn_nordetia", "frames 2", "click 700 480", "type " + email, "click login_btn_ok");
    }

    [Fact]
    public void ANewEmailIsRegisteredOnceBothPasswordsAgree()
    {
        string email = NewEmail();
        string prefs = Driver.NewPrefs();
        OpenAccounts(prefs);
        EnterEmail(email);
        Wait("login_btn_register");
        Driver.Run("click login_btn_register", "frames 2");
        Assert.True(Driver.Drawn("empty password!"));
        Driver.Run("click 700 570", "type secret", "click 930 570", "type secreT", "click login_btn_register", "frames 2");
        Assert.True(Driver.Drawn("password mismatch"));
        Driver.Run("click 930 570", "type secret", "click 700 660", "type Nova", "click login_btn_register");
        Wait("Register succeed!");
        Assert.Equal("Nova", Account.currentPlayer.username);
        Assert.Equal(1, Root.ReadInt(Root.REGISTRY_CURRENT_ACCOUNTTYPE));
        // A resultCode of 0 means the server accepted the e-mail and password the game registered.
        Assert.Equal(0, (int)Server.Post("login", "site", "1", "email", Root.Encrypt_1(email), "password", Root.Encrypt_1("secret"))["resultCode"]);
        Driver.NoExceptions();

        Driver.Start(prefs);
        // 200 frames let startup and its automatic login finish before the player is read.
        Driver.Run("frames 200");
        Assert.Equal("Nova", Account.currentPlayer.username);
        Assert.Same(Account.nordetiaPlayer, Account.currentPlayer);
    }

    [Fact]
    public void ARegistrationRefusedByTheServerCanBeTriedAgain()
    {
        string email = NewEmail();
        OpenAccounts(Driver.NewPrefs());
        EnterEmail(email);
        Wait("login_btn_register");
        // The address is taken on the server after the register form is up but before it is sent,
        // so the game's own attempt is refused.
        Server.Register(email, "other", "Someone");
        Driver.Run("click 700 570", "type secret", "click 930 570", "type secret", "click login_btn_register");
        Wait("Register failed, try again.");
        Driver.Run("click ask_exit_ok", "frames 2");
        // Dismissing the refusal closes the dialog and leaves the register form open for another
        // try.
        Assert.True(Driver.Drawn("login_btn_register") && !Driver.Drawn("ask_board"));
    }

    [Fact]
    public void AnEmailAccountIsSwitchedBackToOnlyWithItsPassword()
    {
        string email = NewEmail(), prefs = Driver.NewPrefs();
        string lin = (string)Server.Register(email, "secret", "Lin")["account"]["accountid"];
        // A new DEVICE_ID makes the local login below create a new device account instead of
        // reusing one from an earlier test.
        Environment.SetEnvironmentVariable("DEVICE_ID", Guid.NewGuid().ToString());
        OpenAccounts(prefs);
        Driver.Run("click login_btn_local");
        Wait("Connected with account: ");
        Assert.Equal(3, Root.ReadInt(Root.REGISTRY_CURRENT_ACCOUNTTYPE));
        Driver.Run("click ask_exit_ok", "frames 2");
        EnterEmail(email);
        Wait("login_forget");
        Driver.Run("click 700 570", "type wrong", "click login_btn_ok");
        Wait("Login failed, try again.");
        // After a wrong password the account type stays 3, the device login's, so a failed login
        // switches nothing.
        Assert.Equal(3, Root.ReadInt(Root.REGISTRY_CURRENT_ACCOUNTTYPE));
        Driver.Run("click ask_exit_ok", "frames 2", "click 700 570", "type secret", "click login_btn_ok");
        Wait("Switch account to : Lin");
        Assert.Equal(1, Root.ReadInt(Root.REGISTRY_CURRENT_ACCOUNTTYPE));
        Assert.Same(Account.nordetiaPlayer, Account.currentPlayer);

        // The device's record, uploaded at its next login, stays the device's.
        Account.devicePlayer.scoringRecord.matches = 2;
        // Switching back to the device login uploads the device record. The server is polled until
        // it shows the 2 matches set above. The 300 ms sleep and extra frames give any later
        // upload time to land before the e-mail player's record is checked to be still 0.
        Driver.Run("click ask_exit_ok", "frames 2", "click login_btn_local");
        string deviceUser = Account.devicePlayer.userid;
        Driver.Until(() => (int)Server.Get("records/" + deviceUser + "?gameMode=0&token=" + Uri.EscapeDataString(Root.Encrypt_1(deviceUser)))["matches"] == 2, 3000);
        System.Threading.Thread.Sleep(300);
        Driver.Run("frames 2");
        Assert.Equal(0, Account.nordetiaPlayer.scoringRecord.matches);

        // A second e-mail account on this device is a player of its own, also after a restart.
        string email2 = NewEmail();
        string ned = (string)Server.Register(email2, "secret", "Ned")["account"]["accountid"];
        Driver.Run("click ask_exit_ok", "frames 2");
        LogIn(email2, "Ned");
        Assert.Equal(ned, Account.currentPlayer.userid);
        // Switching to Ned leaves Lin's player archived under Lin's account id.
        Assert.Equal("Lin", Player.UnArchive(lin).username);
        Driver.Start(prefs);
        Driver.Run("frames 200");
        Assert.Equal("Ned", Account.currentPlayer.username);
        Driver.Run("click menu_settings_en", "frames 10", "click 770 502", "frames 2");
        LogIn(email, "Lin");
        Assert.Equal(lin, Account.currentPlayer.userid);

        // The e-mail page and the account list closed before the answer comes: the settings tell it.
        Driver.Run("click ask_exit_ok", "frames 2");
        EnterEmail(email);
        Wait("login_forget");
        // talk_btn4 is clicked twice, one frame apart, right after the login is sent, so both
        // pages are gone before the answer arrives. The switch message must still appear.
        Driver.Run("click 700 570", "type secret", "click login_btn_ok", "click talk_btn4", "frames 1", "click talk_btn4");
        Wait("Switch account to : Lin");
        Driver.NoExceptions();
    }

    /// <summary>
    /// Assumes the account's password is "secret", as every account made here has.
    /// </summary>
    static void LogIn(string email, string name)
    {
        EnterEmail(email);
        Wait("login_forget");
        Driver.Run("click 700 570", "type secret", "click login_btn_ok");
        Wait("Switch account to : " + name);
    }

    // Facebook signs in the user that FACEBOOK_USER names, the same account on every device; with no
    // such setting the sign-in is cancelled and the login fails.
    [Fact]
    public void AFacebookLoginSignsInTheUserTheSettingNamesOnEveryDevice()
    {
        // The unique suffix makes each run sign in a Facebook user the server has not seen yet.
        string name = "Fiona " + NewEmail();
        // Setting a variable to null removes it from the process environment.
        Environment.SetEnvironmentVariable("FACEBOOK_USER", null);
        OpenAccounts(Driver.NewPrefs());
        Driver.Run("click login_btn_fb");
        Wait("Cannot connect to server!");
        Environment.SetEnvironmentVariable("FACEBOOK_USER", name);
        Driver.Run("click ask_exit_ok", "frames 2", "click login_btn_fb");
        Wait("Switch account to : " + name);
        Assert.Equal(2, Root.ReadInt(Root.REGISTRY_CURRENT_ACCOUNTTYPE));
        string userid = Account.currentPlayer.userid;

        // A second fresh prefs file stands for another device; the same Facebook name must give
        // the same userid.
        OpenAccounts(Driver.NewPrefs());
        Driver.Run("click login_btn_fb");
        Wait("Switch account to : " + name);
        // Cleared at once so later tests start without a Facebook user.
        Environment.SetEnvironmentVariable("FACEBOOK_USER", null);
        Assert.Equal(userid, Account.currentPlayer.userid);
        Driver.NoExceptions();
    }

    /// <summary>
    /// Returns the device id so callers can log in to the server as that device: site 3, androidid
    /// set to the encrypted device id, password set to the encrypted userid.
    /// </summary>
    public static string LoginWithANewDevice(string prefs)
    {
        string deviceId = Guid.NewGuid().ToString();
        Environment.SetEnvironmentVariable("DEVICE_ID", deviceId);
        OpenAccounts(prefs);
        Driver.Run("click login_btn_local");
        Wait("Connected with account: ");
        Driver.Run("click ask_exit_ok", "frames 2", "click talk_btn4", "frames 2");
        return deviceId;
    }

    // The profile's photo button and its sound, tile voice and gender boxes, on its panel at (480, 352).
    [Fact]
    public void ProfileChangesReachTheServerAndAreKeptAfterARestart()
    {
        string prefs = Driver.NewPrefs();
        string deviceId = LoginWithANewDevice(prefs);
        Driver.Run("click 253 502", "frames 3", "click 900 710", "click 900 776", "click 640 776",
            "click 490 510", "frames 2", "click 700 500", "type Jade Lee", "click login_btn_ok", "click 480 650");
        Wait("Nickname: Jade Lee");
        string userid = Account.currentPlayer.userid;
        JsonNode account = null;
        // The assignment inside the lambda keeps the last answer for the asserts below. Polling
        // stops once the uploaded photo URL is present, after at most 1000 frames.
        Driver.Until(() => (account = Server.Post("login", "site", "3", "androidid", Root.Encrypt_1(deviceId),
            "password", Root.Encrypt_1(userid))["account"])["userimage"] != null, 1000);
        Assert.Equal("Jade Lee", (string)account["username"]);
        Assert.True((bool)account["mute"] && (bool)account["tileVoice"]);
        Assert.Equal((int)Gender_.FEMALE, (int)account["gender"]);
        Assert.StartsWith("http", (string)account["userimage"]);

        Driver.Start(prefs);
        Driver.Run("frames 200", "click menu_settings_en", "frames 10", "click 253 502", "frames 3");
        Assert.True(Driver.Drawn("Nickname: Jade Lee"));
        // After the restart, exactly two settingsCheck_1 boxes are drawn, both at y 772, so the
        // choices were read back from the prefs file.
        Assert.Equal(new[] { 772f, 772f }, GUI.LastFrame.Where(d => d.Text == "settingsCheck_1").Select(d => d.Rect.y));
    }

    [Fact]
    public void AScoringRecordReachesTheRanksWithItsFanTable()
    {
        LoginWithANewDevice(Driver.NewPrefs());
        Driver.Run("key Escape", "frames 2", "click menu_start_en", "frames 2", "click start_go");
        string userid = Account.currentPlayer.userid;
        Func<int> serverMatches = () => (int)Server.Get("records/" + userid + "?gameMode=0&token=" + Uri.EscapeDataString(Root.Encrypt_1(userid)))["matches"];
        // A hand without a winner is not uploaded.
        for (int hand = 0; hand < 5 && serverMatches() == 0; hand++)
        {
            Driver.PlayHand(buttons => Driver.PASS);
            Driver.Until(() => Driver.Drawn("i_menu"));
            Driver.Run("frames 30");
        }
        Driver.Run("click i_menu", "frames 2", "click menu_rank_en");
        // The rank list is loaded once the player's own score appears. No "*" may be drawn
        // anywhere.
        Driver.Until(() => Driver.Drawn("" + Account.currentPlayer.scoringRecord.score), 3000);
        Assert.False(Driver.Drawn("*"));
        Driver.Run("click rank_bt5", "frames 2", "click rank_bt2", "frames 2");
        Assert.True(Driver.Drawn("Robbing the kong"));
        Driver.NoExceptions();
    }

    [Fact]
    public void RanksComeTenAPageInScoreOrder()
    {
        // Eleven accounts get scores 900000 to 900010 by direct upload, each with its own token.
        // Pager10 down to Pager1 then fill a page of ten, and Pager0 falls to the next page.
        for (int i = 0; i < 11; i++)
        {
            JsonNode account = Server.Register(NewEmail(), "secret", "Pager" + i)["account"];
            string record = "{\"score\":" + (900000 + i) + ",\"matches\":1,\"wins\":1,\"selfDraws\":0,\"losses\":0,\"fan\":[]}";
            Server.Post("records/" + (string)account["accountid"], "gameMode", "0", "record", record, "token", (string)account["token"]);
        }
        // A guest has no rank of its own, on either tab.
        Driver.Start(Driver.NewPrefs());
        Driver.Run("click button_en_1", "frames 2", "click menu_rank_en");
        Driver.Until(() => Driver.Drawn("Pager10"), 3000);
        Driver.Run("click 419 34", "frames 2");
        // Real time for the tab's web request to answer, and frames to draw the result.
        System.Threading.Thread.Sleep(500);
        Driver.Run("frames 2");
        Assert.DoesNotContain(GUI.LastFrame, d => d.Text != null && d.Text.StartsWith("Update:"));
        Driver.NoExceptions();

        LoginWithANewDevice(Driver.NewPrefs());
        Driver.Run("key Escape", "frames 2", "click menu_rank_en");
        Driver.Until(() => Driver.Drawn("Pager10"), 3000);
        Assert.True(Driver.Drawn("Pager1") && !Driver.Drawn("Pager0"));
        Driver.Run("click rank_bt_next");
        Driver.Until(() => Driver.Drawn("Pager0"), 3000);
        Assert.False(Driver.Drawn("Pager1"));
    }
}
