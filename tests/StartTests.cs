/*
 * Checks that a fresh start offers both language buttons and reaches the menu after English is
 * picked, and that a second start on the same prefs skips the language choice.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void FirstStartAsksTheLanguageAndTheNextStartGoesToTheMenuByItself()
    {
        string prefs = Driver.NewPrefs();
        Driver.Start(prefs);
        Assert.True(Driver.Drawn("button_zh_1") && Driver.Drawn("button_en_1"));
        Driver.Run("click button_en_1", "frames 2");
        Assert.Equal(LANGUAGE_LIST.LANG_ENGLISH, Root.language);
        Assert.True(Driver.Drawn("menu_start_en"));

        // Reusing the same prefs string is what lets the second start see the language chosen
        // above.
        Driver.Start(prefs);
        Assert.False(Driver.Drawn("button_en_1"));
        Driver.Until(() => Driver.Drawn("menu_start_en"), 300);
        Driver.NoExceptions();
    }
}
