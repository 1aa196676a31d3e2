/*
 * Tests the game's install tracking, consent dialog, analytics, ads and audio by driving the
 * program with Run commands and checking the captured console output and PlayerPrefs. Hosts sends
 * the tracking host to a TrackServer on a free loopback port, and the tests inspect that server's
 * recorded installs and tokens. World gives each test fresh statics and a prefs file of its own.
 * Calling Restart and then Program.Start mimics a second launch on the same device, since the
 * prefs file is kept.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using games.loop.androidinfos;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ServiceTests : World
{
    static int FreePort()
    {
        // Port 0 lets the operating system choose a free port, which is read back and released so
        // TrackServer can bind it.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    static int Hosts()
    {
        int port = FreePort();
        // Overrides World's default mapping, which points at port 9.
        Environment.SetEnvironmentVariable("UNITY_HOSTS", "track.studio.example=127.0.0.1:" + port);
        return port;
    }

    static int Count(string text, string part)
    {
        // Split yields one more piece than there are matches: "GA x GA y" split on "GA " gives
        // three pieces, so the count is 2.
        return text.Split(new[] { part }, StringSplitOptions.None).Length - 1;
    }

    static void NewGame(int mode = 0)
    {
        // mode indexes World.Modes: 0 draw, 1 block, 2 all fives; the wait lets the board come up.
        Run("press " + Modes[mode], "press StartNewGame", "wait 1");
    }

    [Fact]
    public void InstallIsRegisteredOnceWithItsDeferredLink()
    {
        TrackServer server = new TrackServer(Hosts());
        try
        {
            // The ms-MY culture is what yields "MY" as the stored country and "ms_MY" in the user
            // agent.
            Culture("ms-MY");
            Environment.SetEnvironmentVariable("FB_DEFERRED_LINK", "sampleapp://apitrack?id=summer sale");
            Program.Start();
            Run("wait 1");
            Assert.Equal("1", PlayerPrefs.GetString("audienceid"));
            Assert.Equal("MY", PlayerPrefs.GetString("audiencecc"));
            Assert.Equal("1", GetAndroidInfos.loopData[0]);
            Assert.Equal("domino", GetAndroidInfos.loopData[1]);
            Assert.Contains("Firebase user 1", output.ToString());
            // The space in the deferred link's id is form-encoded as '+', both in the event and in
            // the fblink query value.
            Assert.Contains("Firebase event FB_install summer+sale=0", output.ToString());
            Assert.Contains("/audience/newuser.php?g=domino&v=1.0&idfa=0000-00000-00000-00000&l=0&ua=com.studio.domino%2F1.0+(Android+", output.ToString());
            Assert.Contains("%3B+ms_MY%3B+", output.ToString());
            Assert.Contains("&fb=1&fblink=summer+sale", output.ToString());

            // Second launch with the same prefs: the server must still hold only one install, and
            // the stored user id is reused.
            Restart();
            Program.Start();
            Run("wait 1");
            Assert.Single(server.installs);
            Assert.Equal("1", GetAndroidInfos.loopData[0]);
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void UnreachableServerIsAskedAgainAfterTwentySeconds()
    {
        // No server listens yet, so the first request fails; the port is kept so the server can
        // open on it later.
        int port = Hosts();
        Program.Start();
        Run("wait 5");
        Assert.False(PlayerPrefs.HasKey("audienceid"));
        TrackServer server = new TrackServer(port);
        try
        {
            // At 19 seconds after start nothing has been retried, but by 21 seconds exactly one
            // retry has arrived.
            Run("wait 14");
            Assert.Empty(server.installs);
            Run("wait 2");
            Assert.Single(server.installs);
            Assert.Equal("1", PlayerPrefs.GetString("audienceid"));
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void PushTokenIsSentOnReachingTheBoardAfterTwentySeconds()
    {
        TrackServer server = new TrackServer(Hosts());
        try
        {
            Program.Start();
            Run("wait 1");
            NewGame();
            // Twenty seconds spent on the board does not send the token by itself; it goes out on
            // the next arrival at the board.
            Run("wait 20");
            Assert.Empty(server.tokens);
            ToMenu();
            NewGame();
            Assert.NotNull(server.tokens["1"]);
            Assert.Contains("/audience/fcm.php?t=" + server.tokens["1"] + "&tz=", output.ToString());
            Assert.Contains("&l=EN&u=1", output.ToString());
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void ConsentIsAskedInTheDeviceLanguageAndKept()
    {
        Culture("el-GR");
        Program.Start();
        Run("wait 1");
        Text[] texts = Player.Find("GDPR").GetComponentsInChildren<Text>(true);
        // Text index 1 is skipped; the four others carry the Greek strings.
        Assert.Equal(new[] { "Καλώς ορίσατε!", "Όροι χρήσης", "Πολιτική Απορρήτου", "Αποδοχή" }, new[] { texts[0].text, texts[2].text, texts[3].text, texts[4].text });
        Assert.All(texts, t => Assert.Equal("Arial.ttf", t.font.name));
        Run("press Terms", "press Privacy");
        // Carriage returns are stripped so the two consecutive lines match on either line-ending
        // style.
        Assert.Contains("OpenURL https://www.studio.example/eula.php\nOpenURL https://www.studio.example/privacy.php", output.ToString().Replace("\r", ""));
        Run("press Accept");
        Assert.False(Player.Shown("GDPR"));
        Assert.Equal(1, PlayerPrefs.GetInt("gdprconsent"));
        Assert.Equal(MoPubBase.Consent.Status.Consented, MoPubAndroid.CurrentConsentStatus);

        // Consent is kept across launches even when the device language changes: the dialog stays
        // hidden.
        Restart();
        Culture("fr-FR");
        Program.Start();
        Run("wait 1");
        Assert.False(Player.Shown("GDPR"));
        Assert.Equal(MoPubBase.Consent.Status.Consented, MoPubAndroid.CurrentConsentStatus);
    }

    [Fact]
    public void FrenchConsentKeepsTheSceneFont()
    {
        Culture("fr-CA");
        Program.Start();
        Run("wait 1");
        Text[] texts = Player.Find("GDPR").GetComponentsInChildren<Text>(true);
        Assert.Equal("Accepter", texts[4].text);
        // For French the scene's font is left in place, which shows as null here.
        Assert.Null(texts[4].font);
    }

    [Fact]
    public void RetentionDaysAreLoggedOnceFromTheInstallDate()
    {
        Program.Start();
        NewGame();
        Assert.DoesNotContain("Firebase event D", output.ToString());

        Restart();
        // Sets the install date to five days ago in UTC: days 3 to 5 are each logged once, even
        // across two board entries, and day 6 is not.
        Prefs("{\"install_date\":\"" + DateTime.UtcNow.AddDays(-5).ToString("yyyy-MM-dd") + "\"}");
        Program.Start();
        NewGame();
        ToMenu();
        NewGame();
        string log = output.ToString();
        Assert.Equal(1, Count(log, "Firebase event D3 reached=0"));
        Assert.Equal(1, Count(log, "Firebase event D4 reached=0"));
        Assert.Equal(1, Count(log, "Firebase event D5 reached=0"));
        Assert.DoesNotContain("Firebase event D6", log);

        Restart();
        // Clearing the output means only the third launch is checked; it must not log the days
        // again.
        output.GetStringBuilder().Clear();
        Program.Start();
        NewGame();
        Assert.DoesNotContain("Firebase event D", output.ToString());
    }

    [Fact]
    public void OneAnalyticsCallInTwentyReachesGoogleAnalytics()
    {
        Program.Start();
        Run("wait 1");
        Assert.Contains("GA screen menu (1.0)", output.ToString());
        // Call 1 was the menu screen view; calls 2 to 20 are dropped, 21 is sent and 22 is
        // dropped, which gives the two GA lines.
        for (int i = 2; i <= 20; i++)
        {
            Analytics.instance.GA("board", "play", "tile", i);
        }
        Analytics.instance.GA("board", "play", "tile", 21);
        Analytics.instance.GA("board", "play", "tile", 22);
        string log = output.ToString();
        Assert.Equal(2, Count(log, "GA "));
        Assert.Contains("GA event board play tile 21", log);
        Assert.Single(Engine.Roots, r => r.GetComponent<GoogleAnalyticsV4>() != null);
    }

    [Fact]
    public void SoomlaLoadsTheAppLovinAddOn()
    {
        Program.Start();
        Assert.Contains("Soomla Traceback loads applovin (AppLovin 4.1.0), dependencies: Plugins/iOS/SoomlaTraceback/libAppLovinTracebackIntegration.a, Plugins/Android/SoomlaTraceback/libs/AppLovinTracebackIntegration.jar", output.ToString());
    }

    [Fact]
    public void AdsFollowTheirRules()
    {
        Program.Start();
        // First launch: no interstitial at all, but a banner on the board that is hidden again at
        // the menu.
        Run("wait 2");
        NewGame();
        string log = output.ToString();
        Assert.Contains("MoPub initializes", log);
        Assert.DoesNotContain("interstitial", log);
        Assert.Contains("MoPub requests banner", log);
        ToMenu();
        Assert.Contains("MoPub hides banner", output.ToString());

        Restart();
        output.GetStringBuilder().Clear();
        Program.Start();
        Run("wait 2");
        // From the second launch the start interstitial is shown once. Ad sessions after that show
        // none, and the second ad SDK initializes only on the later game.
        Assert.Contains("MoPub requests interstitial YOUR_MOPUB_PHONE_START_INTERSTITIAL_AD_UNIT_ID", output.ToString());
        NewGame();
        Assert.Equal(1, Count(output.ToString(), "MoPub shows interstitial YOUR_MOPUB_PHONE_START_INTERSTITIAL_AD_UNIT_ID"));
        Assert.Contains("MoPub requests interstitial YOUR_MOPUB_PHONE_END_GAME_INTERSTITIAL_AD_UNIT_ID", output.ToString());
        Assert.DoesNotContain("AppLovin SDK", output.ToString());
        ToMenu();
        NewGame();
        Assert.Equal(1, Count(output.ToString(), "MoPub shows interstitial"));
        Assert.Contains("AppLovin SDK initialized", output.ToString());

        // Right after a restart the end-game interstitial is held back; after 120 seconds only one
        // of two calls shows it.
        Run("press MenuButton", "wait 1", "press Restart", "wait 1");
        AdManager.instance.ShowEndGameInterstitial();
        Assert.DoesNotContain("shows interstitial YOUR_MOPUB_PHONE_END_GAME", output.ToString());
        Run("wait 120");
        AdManager.instance.ShowEndGameInterstitial();
        AdManager.instance.ShowEndGameInterstitial();
        Assert.Equal(1, Count(output.ToString(), "shows interstitial YOUR_MOPUB_PHONE_END_GAME"));
    }

    [Fact]
    public void MusicPlaysInTurn()
    {
        Program.Start();
        Run("wait 1");
        string first = output.ToString().Split('\n').First(l => l.StartsWith("Audio MusicManager plays"));
        // Reads the single digit after "music " as the clip index, which indexes lengths in
        // seconds.
        int clip = first[first.IndexOf("music ") + 6] - '0';
        float[] lengths = { 90, 120, 100 };
        // One second short of the clip's length there is still one play; 1.1 seconds later the
        // next clip plays, for example clip 2 (100 s) is followed by clip 0.
        Run("wait " + (lengths[clip] - 1));
        Assert.Equal(1, Count(output.ToString(), "Audio MusicManager plays"));
        Run("wait 1.1");
        Assert.Contains("Audio MusicManager plays music " + (clip + 1) % 3, output.ToString());
    }

    [Fact]
    public void SoundsTakeThreeSourcesInTurnAndAreSilentWhenOff()
    {
        Program.Start();
        Run("wait 1", "press SettingsButton", "wait 1", "press CloseSettings", "wait 1", "press DesignButton", "wait 1", "press Background 1");
        SoundManager sm = Engine.Roots.Select(r => r.GetComponent<SoundManager>()).First(s => s != null);
        // Reads SoundManager's non-public AS field to see which clip each of its three sources
        // last held.
        AudioSource[] sources = Private<AudioSource[]>(sm, "AS");
        Assert.Equal(new[] { "cash", "click", "click" }, sources.Select(s => s.clip.name));

        Run("press CloseUnlock", "press CloseDesign", "wait 1", "press SettingsButton", "wait 1", "press SoundToggle");
        // Cleared after toggling sound off, so only the sounds of the following presses are
        // checked.
        output.GetStringBuilder().Clear();
        Run("press CloseSettings", "wait 1", "press BlockMode");
        Assert.DoesNotContain("Audio SoundManager", output.ToString());
    }

    [Fact]
    public void HelpMessagesShowInTurnAndANewerOneShortensTheFirst()
    {
        Program.Start();
        NewGame();
        Run("wait 12");
        TextHelp help = Engine.Roots.SelectMany(r => r.GetComponentsInChildren<TextHelp>(true)).Single();
        help.DisplayMsg("first");
        // A message is still up after 3 seconds but gone by 4.
        Run("wait 3");
        Assert.Equal("first", HelpText());
        Assert.True(Player.Shown("HelpText"));
        Run("wait 1");
        Assert.False(Player.Shown("HelpText"));

        // With "third" queued behind it, "second" is replaced by 1.6 seconds, sooner than "first"
        // was.
        help.DisplayMsg("second");
        help.DisplayMsg("third");
        Run("wait 1");
        Assert.Equal("second", HelpText());
        Run("wait 0.6");
        Assert.Equal("third", HelpText());
    }
}
