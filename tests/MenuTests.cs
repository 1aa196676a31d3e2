/*
 * Drives the main menu: each test sets a culture or stored prefs as JSON text, with saved games
 * nested as escaped strings, then starts the program and presses buttons. It checks texts, prices,
 * images and PlayerPrefs for the saved-game panel, new and loaded games, sound settings and
 * designs bought with stars. Tests that call Restart and start again check what persists.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class MenuTests : World
{
    /// <summary>
    /// Formats the UTC time a given age ago as yyyy-MM-dd HH:mm:ss, the form the started field of a
    /// saved game takes here.
    /// </summary>
    static string Ago(TimeSpan age)
    {
        return (DateTime.UtcNow - age).ToString("yyyy-MM-dd HH:mm:ss");
    }

    [Fact]
    public void MenuStartsLocalizedWithSavedStarsAndDesign()
    {
        // The owned background 2 and domino design 1 show no price while the unowned background 1
        // does, and the chosen domino design's border is white.
        Culture("de-DE");
        Prefs("{\"stars\":3,\"bgIdx\":2,\"dominoIdx\":1,\"purchases\":\"{\\\"backgrounds\\\":[\\\"2\\\"],\\\"dominoes\\\":[\\\"1\\\"]}\"}");
        Program.Start();
        Run("wait 1", "press DesignButton", "wait 1");
        string screen = Screen();
        Assert.Contains("MenuCanvas/Background image background 2 ", screen);
        Assert.Contains("DrawModeText text \"Draw Domino\"", screen);
        Assert.Contains("StarCount text \"3\"", screen);
        Assert.Contains("BackgroundPrices/Price 1 ", screen);
        Assert.DoesNotContain("BackgroundPrices/Price 2 ", screen);
        Assert.DoesNotContain("DominoPrices/Price 1 ", screen);
        Assert.Equal(Color.white.ToString(), Player.Find("Dominoes 1/Border").GetComponent<UnityEngine.UI.Image>().color.ToString());
    }

    [Fact]
    public void NewGamePanelShowsTheSavedGame()
    {
        // An age of 90 minutes reads as 2 hours, so the age rounds up in its unit.
        Prefs("{\"savedgame_0\":\"{\\\"started\\\":\\\"" + Ago(TimeSpan.FromMinutes(90)) + "\\\",\\\"handcount\\\":\\\"3\\\",\\\"you\\\":\\\"20\\\",\\\"opponent\\\":\\\"35\\\"}\"}");
        Program.Start();
        Run("press DrawMode", "wait 1");
        string screen = Screen();
        Assert.Contains("Title text \"Draw Dominoes\"", screen);
        Assert.Contains("BoneyardRule text \"Boneyard: if you are stuck", screen);
        Assert.Contains("SavedStats text \"Round 3 - You 20 / 35 Opponent\"", screen);
        Assert.Contains("Started text \"Started 2 hours ago\"", screen);
        Assert.Contains("LoadSavedGameText text \"Load saved game\"", screen);

        // Block mode has no save, so its panel offers no load button.
        Run("press CloseNewGame", "wait 1", "press BlockMode", "wait 1");
        screen = Screen();
        Assert.Contains("Title text \"Block Dominoes\"", screen);
        Assert.Contains("BoneyardRule text \"No boneyard", screen);
        Assert.DoesNotContain("LoadSavedGame", screen);
    }

    [Theory]
    [InlineData(5, "Started 5 minutes ago")]
    [InlineData(60 * 23 + 30, "Started 1 days ago")]
    public void SavedGameAgeRoundsUpInItsUnit(int minutes, string expected)
    {
        // Taking off thirty seconds keeps the age short of the whole amount, so 4 min 30 s still
        // reads 5 minutes and 23 h 29 min 30 s reads 1 days.
        Prefs("{\"savedgame_2\":\"{\\\"started\\\":\\\"" + Ago(TimeSpan.FromMinutes(minutes) - TimeSpan.FromSeconds(30)) + "\\\"}\"}");
        Program.Start();
        Run("press AllFivesMode", "wait 1");
        Assert.Contains("Started text \"" + expected + "\"", Screen());
    }

    [Fact]
    public void CorruptSaveHidesTheLoadButton()
    {
        // A started value that can't be parsed hides the load button.
        Prefs("{\"savedgame_0\":\"{\\\"started\\\":\\\"yesterday\\\"}\"}");
        Program.Start();
        Run("press DrawMode", "wait 1");
        Assert.DoesNotContain("LoadSavedGame", Screen());
    }

    [Fact]
    public void NewDrawGameDealsSevenTilesEach()
    {
        // A new game deals 7 to each player and leaves 14 of the 28 in the boneyard. Any opening
        // tile on the board comes out of the opponent's seven, and the old save is deleted.
        Prefs("{\"savedgame_0\":\"{\\\"handcount\\\":\\\"3\\\"}\"}");
        Program.Start();
        Run("press DrawMode", "wait 1", "press StartNewGame", "wait 1");
        Assert.NotNull(Player.Game);
        Assert.Equal(7, Player.Count("MainPlayerHand"));
        Assert.Equal(7 - Player.BoardTiles(), Player.Count("TopOpponentHand"));
        Assert.Equal(14, Player.Count("Boneyard"));
        Assert.False(PlayerPrefs.HasKey("savedgame_0"));
    }

    [Fact]
    public void SavedGameLoadsOnTheBoard()
    {
        // The saved numbers are strings: one laid tile, two in your hand and one in the opponent's
        // leave 28 - 4 = 24 in the boneyard.
        Prefs("{\"savedgame_0\":\"{\\\"started\\\":\\\"" + Ago(TimeSpan.FromMinutes(3)) + "\\\",\\\"laid\\\":[[\\\"27\\\",\\\"0\\\"]],\\\"players\\\":[{\\\"ids\\\":[\\\"6\\\",\\\"12\\\"]},{\\\"ids\\\":[\\\"26\\\"]}],\\\"handcount\\\":\\\"2\\\",\\\"you\\\":\\\"10\\\",\\\"opponent\\\":\\\"5\\\",\\\"playercount\\\":\\\"2\\\",\\\"turn\\\":\\\"0\\\"}\"}");
        Program.Start();
        Run("press DrawMode", "wait 1", "press LoadSavedGame", "wait 2");
        string screen = Screen();
        Assert.Equal(1, Player.BoardTiles());
        Assert.Contains("Board/Domino/Face A sprite 6 pips (design 0)", screen);
        Assert.Equal(2, Player.Hand(true).Count);
        Assert.Equal(1, Player.Count("TopOpponentHand"));
        Assert.Equal(24, Player.Count("Boneyard"));
        Assert.Contains("HandCount text \"2\"", screen);
        Assert.Contains("YouCount text \"10\"", screen);
        Assert.Contains("OpponentCount text \"5\"", screen);
    }

    [Fact]
    public void SoundAndMusicOffAreKeptForTheNextStart()
    {
        // Turning sound and then music off stops the music, and both choices are stored.
        Program.Start();
        Run("wait 1", "press SettingsButton", "wait 1", "press SoundToggle", "press MusicToggle");
        Assert.Contains("Audio MusicManager stops", output.ToString());

        Restart();
        // Clearing the output makes the next checks see only the second start, which plays nothing
        // and shows both toggles off.
        output.GetStringBuilder().Clear();
        Program.Start();
        Run("wait 1", "press SettingsButton", "wait 1");
        Assert.DoesNotContain("Audio", output.ToString());
        Assert.Contains("SoundToggle image sound off", Screen());
        Assert.Contains("MusicToggle image music off", Screen());

        // Music is turned on first, so the click from the sound toggle is heard.
        Run("press MusicToggle", "press SoundToggle");
        Assert.Contains("Audio MusicManager plays music", output.ToString());
        Assert.Contains("Audio SoundManager plays click", output.ToString());
    }

    [Fact]
    public void DesignPicksUnlocksAndRefuses()
    {
        // With 3 stars, background 5 costs too much, so the message shows, no unlock button
        // appears and the background stays locked.
        Prefs("{\"stars\":3}");
        Program.Start();
        Run("wait 1", "press DesignButton", "wait 1", "press Background 5");
        string screen = Screen();
        Assert.Contains("MessageGroup/Message text \"Not enough stars\"", screen);
        Assert.DoesNotContain("UnlockButton", screen);
        Run("press UnlockButton");
        Assert.Contains("nothing to press: UnlockButton", output.ToString());
        Assert.DoesNotContain(5, StaticData.bgAvailables);

        // Background 2 costs 2 stars; unlocking it applies it at once and leaves 1 star. The owned
        // background 0 is then applied directly, while domino design 2 is refused.
        Run("press CloseUnlock", "press Background 2");
        Assert.Contains("UnlockButton/Price text \"2\"", Screen());
        Run("press UnlockButton");
        screen = Screen();
        Assert.Contains("MenuCanvas/Background image background 2 ", screen);
        Assert.Contains("StarCount text \"1\"", screen);
        Assert.DoesNotContain("Unlock", screen);

        Run("press Background 0", "press Dominoes 2");
        Assert.Contains("MenuCanvas/Background image background 0 ", Screen());
        Assert.Contains("Message text \"Not enough stars\"", Screen());

        // After the restart, background 2 is still owned and applies without a price, and 1 star
        // remains.
        Restart();
        Program.Start();
        Run("wait 1", "press DesignButton", "wait 1", "press Background 2");
        Assert.Contains("MenuCanvas/Background image background 2 ", Screen());
        Assert.DoesNotContain("BackgroundPrices/Price 2 ", Screen());
        Assert.Equal(1, PlayerPrefs.GetInt("stars"));
    }
}
