using System;
using System.IO;
using GameServer;
using UnityEngine;
using Xunit;

public class HelpAndAdsTests
{
    [Fact]
    public void HelpOpensFromTheMenuAndCloses_ByEscapeOrFromThePage()
    {
        Driver.Start(Driver.NewPrefs());
        Driver.Run("click button_en_1", "frames 2", "click menu_help_en", "frames 2");
        Assert.True(WebMediator.IsVisible());
        Assert.False(Driver.Drawn("menu_help_en"));
        Driver.Run("key Escape", "frames 2");
        Assert.False(WebMediator.IsVisible());
        Assert.True(Driver.Drawn("menu_help_en"));

        Driver.Run("click menu_help_en", "frames 2");
        WebMediator.PostMessage("/close");
        Driver.Run("frames 3");
        Assert.True(Driver.Drawn("menu_help_en"));
        Driver.NoExceptions();
    }

    /// <summary>
    /// Standard error is captured for one run from the menu into the settings and back. The finally
    /// block restores it even when the run throws.
    /// </summary>
    static string SettingsLog(string prefs)
    {
        StringWriter log = new StringWriter();
        TextWriter error = Console.Error;
        Console.SetError(log);
        try
        {
            Driver.Start(prefs);
            Driver.Run("click button_en_1", "frames 2", "click menu_settings_en", "frames 2", "key Escape", "frames 2");
        }
        finally
        {
            Console.SetError(error);
        }
        return log.ToString();
    }

    [Fact]
    public void AnAdFreePlayerGetsNoBanner()
    {
        Assert.Contains("Ads: show banner 320x50", SettingsLog(Driver.NewPrefs()));

        string prefs = Driver.NewPrefs();
        // The prefs file is pointed at and the host reset before AdFree is written, so the value
        // lands in the file that SettingsLog then starts on.
        PlayerPrefs.FilePath = prefs;
        Host.Reset();
        Root.WriteInt("AdFree", 1);
        Assert.DoesNotContain("Ads:", SettingsLog(prefs));
    }

    [Fact]
    public void APurchaseCountsOnlyOnceTheOrderIsPaid()
    {
        Assert.NotNull(Server.App);
        AccountTests.LoginWithANewDevice(Driver.NewPrefs());
        IABService service = new GameObject("store").AddComponent<IABService>();
        string orderId = Guid.NewGuid().ToString();
        // -99 is a marker that no callback has arrived yet; Until waits for the callback to
        // replace it.
        int result = -99, points = -1;
        service.StartIABService(Account.currentPlayer.userid, "coins250", orderId, (code, product, point) => { result = code; points = point; });
        Driver.Until(() => result != -99, 3000);
        // The order is not yet paid, so the store answers with a nonzero code.
        Assert.NotEqual(0, result);

        Server.App.MarkOrderPaid(orderId);
        result = -99;
        // The same order id is retried once it is paid, and now succeeds with 250 points.
        service.StartIABService(Account.currentPlayer.userid, "coins250", orderId, (code, product, point) => { result = code; points = point; });
        Driver.Until(() => result != -99, 3000);
        Assert.Equal(0, result);
        Assert.Equal(250, points);
    }
}
