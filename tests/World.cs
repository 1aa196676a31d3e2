using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from a clean world: no objects, fresh statics and singletons, a prefs file of its
// own, a fixed random seed, and the device's culture; what the game prints is captured.
public abstract class World : IDisposable
{
    protected readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;
    protected readonly string prefsFile = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".json");

    protected World()
    {
        Console.SetOut(output);
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefsFile);
        Environment.SetEnvironmentVariable("UNITY_HOSTS", "track.studio.example=127.0.0.1:9");
        Environment.SetEnvironmentVariable("FB_DEFERRED_LINK", null);
        Culture("en-US");
        UnityEngine.Random.InitState(7);
        Restart();
    }

    public void Dispose()
    {
        Console.SetOut(console);
        File.Delete(prefsFile);
    }

    protected static void Culture(string name)
    {
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo(name);
    }

    // A new run of the program on the same device: the process' statics start again.
    protected static void Restart()
    {
        Engine.Reset();
        Analytics.instance = null;
        Language.instance = null;
        AdManager.instance = null;
        MusicManager.instance = null;
        games.loop.androidinfos.GetAndroidInfos.loopData = null;
        StaticData.gameType = 0;
        StaticData.handCount = 1;
        StaticData.yourPoints = 0;
        StaticData.opponentPoints = 0;
        StaticData.bgIdx = 0;
        StaticData.dominoIdx = 0;
        StaticData.bgAvailables.Clear();
        StaticData.dominoesAvailables.Clear();
        StaticData.hasSound = true;
        StaticData.hasMusic = true;
        StaticData.stars = 0;
        StaticData.gameHasStarted = false;
        StaticData.pleaseLoadMe = false;
        StaticData.playerCount = 2;
        StaticData.playerTurn = 0;
        StaticData.gameEnded = false;
        StaticData.savedGame = null;
        StaticData.bannerLoaded = false;
    }

    protected static void Run(params string[] commands)
    {
        foreach (string command in commands)
        {
            Program.Run(command);
        }
    }

    // Leaves the board for the menu, through the settings' Main Menu button.
    protected static void ToMenu()
    {
        Run("press MenuButton", "wait 1", "press MainMenu", "wait 1");
    }

    protected static string Screen()
    {
        return Program.Screenshot();
    }

    protected void Prefs(string json)
    {
        File.WriteAllText(prefsFile, json);
    }

    // The id of the tile (a, b), a <= b, in the board's order (0,0),(0,1)...(6,6).
    protected static int Id(int a, int b)
    {
        return 7 * a - a * (a - 1) / 2 + b - a;
    }

    // The menu's buttons for modes 0, 1 and 2.
    protected static readonly string[] Modes = { "DrawMode", "BlockMode", "AllFivesMode" };

    // Starts the program with a saved game of this mode (laid tiles as [[id, connected id], ...])
    // and loads it from the menu's new-game panel. Hands of further players make a team game.
    protected void Load(int mode, string laid, string mine, string theirs, int turn = 0, int you = 0, int opponent = 0, string extraPrefs = "", params string[] others)
    {
        string save = "{\"started\":\"" + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") + "\",\"laid\":" + laid + ",\"players\":[{\"ids\":" + mine + "},{\"ids\":" + theirs
            + "}" + string.Concat(Array.ConvertAll(others, o => ",{\"ids\":" + o + "}")) + "],\"handcount\":\"1\",\"you\":\"" + you + "\",\"opponent\":\"" + opponent
            + "\",\"playercount\":\"" + (2 + others.Length) + "\",\"turn\":\"" + turn + "\"}";
        Prefs("{" + extraPrefs + "\"savedgame_" + mode + "\":" + System.Text.Json.JsonSerializer.Serialize(save) + "}");
        Program.Start();
        Run("press " + Modes[mode], "press LoadSavedGame", "wait 0.6");
    }

    protected static T Private<T>(object target, string field)
    {
        return (T)target.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(target);
    }

    // Runs frames until the help message is on screen, for at most the given seconds.
    protected static bool WaitFor(string message, float seconds = 10)
    {
        for (float t = 0; t < seconds && HelpText() != message; t += Engine.FrameTime)
        {
            Engine.Frame();
        }
        return HelpText() == message;
    }

    // The help message last put on screen.
    protected static string HelpText()
    {
        foreach (GameObject root in Engine.Roots)
        {
            foreach (TextHelp help in root.GetComponentsInChildren<TextHelp>(true))
            {
                return help.textRect.GetComponent<UnityEngine.UI.Text>().text;
            }
        }
        return null;
    }
}
