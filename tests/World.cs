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

    protected static string Screen()
    {
        return Program.Screenshot();
    }
}
