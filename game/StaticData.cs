/*
 * Process-wide game state in static fields: game mode, scores, shop selections and prices, audio
 * toggles and turn data, read and written directly by other scripts.
 */
using System.Collections.Generic;
using UnityEngine;

public static class StaticData
{

    public static int gameType = 0;
    public static int handCount = 1;

    public static int yourPoints = 0;
    public static int opponentPoints = 0;
    public static int bgIdx = 0;
    public static int dominoIdx = 0;

    public static List<int> bgAvailables = new List<int>();
    public static List<int> dominoesAvailables = new List<int>();
    /// <summary>
    /// Each price array holds five entries.
    /// </summary>
    public static int[] bgPrices = new int[] { 1, 2, 3, 4, 6 };
    public static int[] dominoesPrices = new int[] { 1, 2, 3, 5, 7 };
    public static bool hasSound = true;
    public static bool hasMusic = true;
    public static int stars = 0;
    public static bool gameHasStarted = false;
    public static bool pleaseLoadMe = false;

    public static int playerCount = 2;
    public static int playerTurn = 0;
    public static bool gameEnded = false;
    public static string savedGame;
    public static bool bannerLoaded = false;
    /// <summary>
    /// Resets only the hand count, both scores and the ended flag; selections, purchases, settings
    /// and turn data carry over to the new game.
    /// </summary>
    public static void RefreshDataForNewGame()
    {
        handCount = 1;
        yourPoints = 0;
        opponentPoints = 0;
        gameEnded = false;
    }
}
