/*
 * Exercises a dominoes game end to end: each test sets up a position or a seeded deal, acts
 * through taps, drags, touches, button presses and timed waits, then checks private fields read by
 * name through Private<T> as well as the visible texts and the screen dump. The helpers Tile,
 * Turn, Laid and Text wrap those lookups, so renaming a field such as playerTurn or layed_ids
 * breaks every test that uses them. As the expected messages and save keys show, mode 0 is Draw, 1
 * is Block and 2 is All Fives, and the fifth argument of Load is whose turn it is, with 0 meaning
 * you.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class BoardTests : World
{
    /// <summary>
    /// The manager array is indexed by domino id, so Tile(Id(5, 6)) is the object for that one
    /// tile.
    /// </summary>
    static DominoManager Tile(int id)
    {
        return Private<DominoManager[]>(Player.Game, "dominoManagers")[id];
    }

    static int Turn
    {
        get { return Private<int>(Player.Game, "playerTurn"); }
    }

    static List<int> Laid
    {
        get { return Private<List<int>>(Player.Game, "layed_ids"); }
    }

    static string Text(string name)
    {
        return Player.Find(name).GetComponent<UnityEngine.UI.Text>().text;
    }

    /// <summary>
    /// Each seed fixes the deal, so the rule that picks the opener and the resulting turn are the
    /// same on every run; the values hold only for System.Random's sequence.
    /// </summary>
    [Theory]
    [InlineData(5, 1, "The player with the highest double domino starts")]
    [InlineData(982, 0, "In the absence of doubles, the domino with the most dots starts")]
    public void DealDecidesWhoStarts(int seed, int starter, string message)
    {
        UnityEngine.Random.InitState(seed);
        Program.Start();
        Run("press DrawMode", "press StartNewGame", "wait 0.6");
        Assert.Equal(starter, Turn);
        Assert.Equal(message, HelpText());
    }

    [Fact]
    public void DraggedTileGoesToTheTargetItNears()
    {
        // Open ends: 5 on (1,5) and 6 on the double; (5,6) fits both.
        Load(0, "[[" + Id(1, 6) + ",0],[27," + Id(1, 6) + "],[" + Id(1, 5) + "," + Id(1, 6) + "]]", "[" + Id(5, 6) + "," + Id(0, 0) + "]", "[" + Id(2, 3) + "]");
        // Of the two tiles you hold, Hand(true) yields only (5,6), because (0,0) matches neither
        // open end.
        DominoManagerUI tile = Player.Hand(true).Single();
        Assert.Equal(Id(5, 6), tile.domino_id);

        // A drop at (540, 300) is near neither target, so the tile goes back: three tiles stay
        // laid and the hand still holds two.
        Player.Drag(tile, 540, 300);
        Assert.Equal(3, Laid.Count);
        Assert.Equal(2, Player.Hand().Count);

        // A drop on the screen point of (1,5) attaches the tile there rather than to the double,
        // and the turn passes to the opponent.
        Vector3 target = Camera.main.WorldToScreenPoint(Tile(Id(1, 5)).transform.position);
        Player.Drag(tile, target.x, target.y);
        Assert.Equal(4, Laid.Count);
        Assert.Equal(Id(1, 5), Tile(Id(5, 6)).first_connected_id);
        Assert.Single(Player.Hand());
        Assert.Equal(1, Turn);
    }

    [Fact]
    public void QuickTapPlaysATileWithASingleMove()
    {
        // In Block mode a tap on (1,2), which fits nothing, lays nothing; a tap on (5,6) lays it
        // straight onto tile 27.
        Load(1, "[[27,0]]", "[" + Id(5, 6) + "," + Id(1, 2) + "]", "[" + Id(2, 3) + "]");
        Player.Tap(Player.Hand().First(t => t.domino_id == Id(1, 2)));
        Assert.Single(Laid);
        Player.Tap(Player.Hand().First(t => t.domino_id == Id(5, 6)));
        Assert.Equal(2, Laid.Count);
        Assert.Equal(27, Tile(Id(5, 6)).first_connected_id);
    }

    [Fact]
    public void StuckPlayerDrawsFromTheBoneyardUntilATileFits()
    {
        // The 28 tiles less the one laid, your two and the opponent's one leave 24 in the
        // boneyard. Each tap draws one, and the loop stops once a drawn tile fits or the boneyard
        // runs out.
        Load(0, "[[27,0]]", "[" + Id(0, 0) + "," + Id(1, 1) + "]", "[" + Id(2, 2) + "]");
        Run("wait 1.5");
        Assert.Equal("No more moves.\nDraw a domino from the boneyard", HelpText());
        Assert.Empty(Player.Hand(true));
        int drawn = 0;
        while (Player.Boneyard().Count > 0 && Player.Hand(true).Count == 0)
        {
            Player.Tap(Player.Boneyard()[0]);
            drawn++;
        }
        Run("wait 1");
        // Each draw moves one tile from the boneyard to your hand; for example, three draws give 5
        // in hand and 21 left.
        Assert.Equal(2 + drawn, Player.Count("MainPlayerHand"));
        Assert.Equal(24 - drawn, Player.Count("Boneyard"));
        Assert.Single(Player.Hand(true));
        // Once a tile fits, no boneyard tile is offered for tapping, even though 24 - drawn still
        // lie there.
        Assert.Empty(Player.Boneyard());
    }

    [Fact]
    public void StuckPlayerPassesInBlockAndOnceTheBoneyardIsDry()
    {
        // You hold only (0,0) and must pass at once in Block mode; the opponent then lays a tile,
        // making two laid.
        Load(1, "[[27,0]]", "[" + Id(0, 0) + "]", "[" + Id(2, 6) + "," + Id(1, 1) + "]");
        Assert.Equal("No more moves.\nYou have to pass", HelpText());
        Run("wait 2.5");
        Assert.Equal(2, Laid.Count);

        // Draw: the opponent holds every other 6, so no boneyard tile fits the double.
        Restart();
        // The opponent holds the six tiles (0,6) to (5,6), so 28 - 1 - 2 - 6 leaves 19 in the
        // boneyard. Drawing them all gives you 2 + 19 = 21 before the pass.
        Load(0, "[[27,0]]", "[" + Id(0, 0) + "," + Id(1, 1) + "]", "[" + string.Join(",", Enumerable.Range(0, 6).Select(a => Id(a, 6))) + "]");
        Run("wait 1.5");
        while (Player.Boneyard().Count > 0)
        {
            Player.Tap(Player.Boneyard()[0]);
        }
        Assert.Equal(21, Player.Count("MainPlayerHand"));
        Assert.True(WaitFor("No more moves.\nYou have to pass"));
        Run("wait 2.5");
        Assert.Equal(2, Laid.Count);
    }

    [Theory]
    [InlineData(0, "[1]", "Your opponent is stuck and must draw from the boneyard", 2)]
    [InlineData(1, "[0]", "Your opponent has to pass", 1)]
    public void OpponentDrawsOrPassesWhenStuck(int mode, string theirs, string message, int laid)
    {
        // Turn 1 gives the first move to the opponent, and the long wait covers all its draws: in
        // Draw it ends up laying a second tile, while in Block it passes and only tile 27 stays.
        Load(mode, "[[27,0]]", "[" + Id(1, 6) + "]", theirs, 1);
        Assert.True(WaitFor(message));
        Run("wait 30");
        Assert.Equal(laid, Laid.Count);
    }

    [Fact]
    public void OpponentPlaysItsFirstPlayableTile()
    {
        // Both (4,6) and (3,6) fit, and the opponent lays (4,6), the first listed. It keeps two
        // tiles and hands the turn back to you.
        Load(0, "[[27,0]]", "[" + Id(0, 0) + "]", "[" + Id(1, 2) + "," + Id(4, 6) + "," + Id(3, 6) + "]", 1);
        Run("wait 1.5");
        Assert.Equal(new List<int> { 27, Id(4, 6) }, Laid);
        Assert.Equal(2, Player.Count("TopOpponentHand"));
        Assert.Equal(0, Turn);
    }

    [Theory]
    [InlineData(0, 0, "Domino!\nYou won this round!", 8, 0)]
    [InlineData(0, 1, "Domino!\nYou lost this round", 0, 3)]
    [InlineData(1, 0, "Blocked! The player with the lowest dots on dominoes win.", 10, 0)]
    [InlineData(2, 0, "Domino!\nYou won this round!", 10, 0)]
    public void EndOfHandScoresTheLosersPips(int mode, int turn, string message, int you, int opponent)
    {
        // Draw and All Fives: the mover goes out with (5,6); Block: (1,2) against (3,4) and (0,3).
        string mine = mode == 1 ? "[" + Id(1, 2) + "]" : turn == 0 ? "[" + Id(5, 6) + "]" : "[" + Id(1, 2) + "]";
        string theirs = mode == 1 ? "[" + Id(3, 4) + "," + Id(0, 3) + "]" : turn == 1 ? "[" + Id(5, 6) + "]" : "[" + Id(3, 4) + "," + Id(0, 1) + "]";
        Load(mode, "[[27,0]]", mine, theirs, turn);
        // In Draw or All Fives with you to move, you must lay (5,6) yourself; in Block nothing can
        // be laid, and when the opponent moves it goes out unaided.
        if (turn == 0 && mode != 1)
        {
            Player.Drag(Player.Hand(true).Single(), 540, 1100);
        }
        Assert.True(WaitFor(message));
        Run("wait 4");
        Assert.True(Player.Shown("EndOfHand"));
        // In Draw, when you go out, the opponent's (3,4) and (0,1) give 3+4+0+1 = 8, and when the
        // opponent goes out your (1,2) gives 3. In the blocked hand your 3 pips are lowest, so you
        // take 3+4+0+3 = 10. All Fives turns the same 8 into 10.
        Assert.Equal(you.ToString(), Text("YouTotalCount"));
        Assert.Equal(opponent.ToString(), Text("OpponentTotalCount"));
        Assert.Equal(you, StaticData.yourPoints);

        // Continue starts hand 2 with a fresh deal of seven and carries your total into YouCount.
        Run("press Continue", "wait 2");
        Assert.Equal("2", Text("HandCount"));
        Assert.Equal(7, Player.Count("MainPlayerHand"));
        Assert.Equal(you.ToString(), Text("YouCount"));
    }

    [Fact]
    public void AHandOfOnlyTheDoubleBlankHasNotGoneOut()
    {
        // Going out against a lone (0,0) wins the round.
        Load(0, "[[" + Id(3, 4) + ",-1]]", "[" + Id(4, 5) + "]", "[" + Id(0, 0) + "]");
        Player.Drag(Player.Hand(true).Single(), 540, 1100);
        Assert.True(WaitFor("Domino!\nYou won this round!"));
        // Holding only (0,0), which is zero pips, the opponent still has not gone out, so
        // winningPlayer is 0, which is you.
        Assert.Equal(0, Private<int>(Player.Game, "winningPlayer"));

        // A blocked hand whose lowest side holds only (0,0) is blocked, and that side scores.
        Restart();
        Load(1, "[[" + Id(3, 4) + ",-1]]", "[" + Id(1, 2) + "]", "[" + Id(0, 0) + "]");
        Assert.True(WaitFor("Blocked! The player with the lowest dots on dominoes win."));
        Run("wait 4");
        // The opponent's 0 pips are the lowest, so it scores your (1,2): 1 + 2 = 3.
        Assert.Equal("3", Text("OpponentTotalCount"));
    }

    [Fact]
    public void RatingIsAskedEveryTwentiethContinueUntilFiveStars()
    {
        // The eighth argument splices "ratecalls":19 into the prefs, so the next Continue brings
        // up the rating question.
        Load(0, "[[27,0]]", "[" + Id(5, 6) + "]", "[" + Id(0, 1) + "]", 0, 0, 0, "\"ratecalls\":19,");
        Player.Tap(Player.Hand(true).Single());
        Run("wait 4", "press Continue", "wait 2");
        Assert.Equal("How do you like the game?", Text("Question"));
        // No star is chosen yet, so RateButton is not shown.
        Assert.False(Player.Shown("RateButton"));
        Run("press Star 3");
        Assert.Contains("RatingBody/Star 3 image star full", Screen());
        Assert.Contains("RatingBody/Star 4 image star empty", Screen());
        // Three stars close the rating without opening the store page and reset ratecalls to 0.
        Run("press RateButton", "wait 1");
        Assert.DoesNotContain("OpenURL", output.ToString());
        Assert.Equal(0, PlayerPrefs.GetInt("ratecalls"));

        // Five stars open the store page, and after that ShowRating refuses even at ratecalls 19.
        PlayerPrefs.SetInt("ratecalls", 19);
        Assert.True(Player.Game.ratingManager.ShowRating());
        Run("wait 1", "press Star 5", "press RateButton", "wait 1");
        Assert.Contains("OpenURL https://play.google.com/store/apps/details?id=com.NordaVia.Domino&showAllReviews=true", output.ToString());
        PlayerPrefs.SetInt("ratecalls", 19);
        Assert.False(Player.Game.ratingManager.ShowRating());
    }

    [Fact]
    public void AllFivesScoresAMultipleOfFiveAndPreviewsIt()
    {
        Load(2, "[[" + Id(5, 5) + ",0]]", "[" + Id(0, 5) + "," + Id(1, 5) + "]", "[" + Id(2, 3) + "]");
        Assert.StartsWith("The Spinner has been posed.", HelpText());
        DominoManagerUI tile = Player.Hand(true).First(d => d.domino_id == Id(0, 5));
        // A Began touch on (0,5) shows its preview, and Moved and Ended at (540, 1100) lay it.
        // Emptying touches afterwards keeps later frames from reading the ended touch again.
        Input.touches = new[] { new UnityEngine.Touch { phase = TouchPhase.Began, position = tile.transform.position } };
        Engine.Frame();
        Assert.Contains("AllFivesPreviews/Preview 0/Points text \"10\"", Screen());
        Input.touches = new[] { new UnityEngine.Touch { phase = TouchPhase.Moved, position = new Vector2(540, 1100) } };
        Engine.Frame();
        Input.touches = new[] { new UnityEngine.Touch { phase = TouchPhase.Ended, position = new Vector2(540, 1100) } };
        Engine.Frame();
        Input.touches = new UnityEngine.Touch[0];
        Assert.DoesNotContain("AllFivesPreviews/Preview", Screen());
        // The other tile can't be laid while the points are shown.
        Player.Drag(Player.Hand().Single(), 540, 1100);
        Assert.Equal(2, Player.BoardTiles());
        Assert.True(WaitFor("10 is a multiple of 5.\nYou score!"));
        Run("wait 3");
        Assert.Equal("10", Text("YouCount"));
        Assert.Equal(10, StaticData.yourPoints);
    }

    [Fact]
    public void AllFivesPreviewOntoALoneTileCountsItsFreeHalf()
    {
        // Onto the lone (1,3), the tile (3,4) joins the 3 and leaves the 1 free, so the preview is
        // 1 + 4 = 5.
        Load(2, "[[" + Id(1, 3) + ",0]]", "[" + Id(3, 4) + "," + Id(6, 6) + "]", "[" + Id(2, 2) + "]");
        Input.touches = new[] { new UnityEngine.Touch { phase = TouchPhase.Began, position = Player.Hand(true).Single().transform.position } };
        Engine.Frame();
        Assert.Contains("AllFivesPreviews/Preview 0/Points text \"5\"", Screen());
    }

    [Fact]
    public void SpinnerTakesFourTiles()
    {
        Load(2, "[[" + Id(5, 5) + ",0],[" + Id(0, 5) + "," + Id(5, 5) + "],[" + Id(1, 5) + "," + Id(5, 5) + "],[" + Id(2, 5) + "," + Id(5, 5) + "]]",
            "[" + Id(3, 5) + "]", "[" + Id(4, 5) + "," + Id(6, 6) + "]");
        Assert.Equal(3, Tile(Id(5, 5)).connected_count);
        Player.Tap(Player.Hand(true).Single());
        Player.Drag(Player.Hand(true).Single(), 540, 1100);
        Assert.Equal(4, Tile(Id(5, 5)).connected_count);
        Assert.True(Tile(Id(5, 5)).isSpinner);
        Run("wait 1.5");
        // Four laid tiles plus yours make 5, so the opponent's (4,5) and (6,6) were not laid.
        Assert.Equal(5, Laid.Count);
        // (2,5) and (3,5) both sit at x 0 with y values of opposite sign, so the fourth neighbour
        // lies on the far side of the spinner from the third.
        Vector2Int up = Tile(Id(2, 5)).bottom_pos, down = Tile(Id(3, 5)).bottom_pos;
        Assert.Equal(0, up.x);
        Assert.Equal(0, down.x);
        Assert.True(up.y * down.y < 0);
    }

    [Theory]
    [InlineData(95, 0, "You won the game!", 1)]
    [InlineData(0, 97, "You lost the game", 0)]
    public void GameEndsAtTheTarget(int you, int opponent, string title, int stars)
    {
        // The side with the positive start goes out against (3,4), which is 7 pips: 95 + 7 and 97
        // + 7 both pass 100, yet the total text reads 100.
        int turn = you > 0 ? 0 : 1;
        Load(0, "[[27,0]]", turn == 0 ? "[" + Id(5, 6) + "]" : "[" + Id(3, 4) + "]", turn == 0 ? "[" + Id(3, 4) + "]" : "[" + Id(5, 6) + "]", turn, you, opponent);
        if (turn == 0)
        {
            Player.Tap(Player.Hand(true).Single());
        }
        Run("wait 3");
        Assert.Equal(title, Text("EndOfGameBody/Title"));
        Assert.Equal("100", Text(you > 0 ? "EndOfGameBody/YouTotalCount" : "EndOfGameBody/OpponentTotalCount"));
        // A win gives one star and clears savedgame_0; a loss gives none and leaves the save in
        // place.
        Assert.Equal(stars, PlayerPrefs.GetInt("stars"));
        Assert.Equal(stars == 0, PlayerPrefs.HasKey("savedgame_0"));
        Assert.Equal(stars == 1, Player.Shown("StarFull"));
    }

    [Fact]
    public void AllFivesGameWonMidHandStaysEnded()
    {
        // Starting at 145, laying (0,5) on the spinner scores 10 and ends the game mid-hand. After
        // that the other tile cannot be laid, and no mode 2 save is written, not even on leaving
        // to the menu.
        Load(2, "[[" + Id(5, 5) + ",0]]", "[" + Id(0, 5) + "," + Id(1, 5) + "]", "[" + Id(2, 3) + "]", 0, 145);
        Player.Drag(Player.Hand(true).First(d => d.domino_id == Id(0, 5)), 540, 1100);
        Run("wait 5");
        Assert.Equal("You won the game!", Text("EndOfGameBody/Title"));
        Player.Drag(Player.Hand().Single(), 540, 1100);
        Assert.Equal(2, Player.BoardTiles());
        Assert.False(PlayerPrefs.HasKey("savedgame_2"));
        Run("press MainMenu", "wait 1");
        Assert.False(PlayerPrefs.HasKey("savedgame_2"));
    }

    [Fact]
    public void FourPlayerGameKeepsTheBoardInView()
    {
        // The ninth and tenth arguments add two more hands, and after reloading, the camera size
        // must fall between 10 and 20.
        Load(0, "[[" + Id(3, 4) + ",0]]", "[" + Id(4, 5) + "]", "[" + Id(1, 1) + "]", 0, 0, 0, "", "[" + Id(2, 2) + "]", "[" + Id(6, 6) + "]");
        // Loaded again, the board scene starts with the four players.
        ToMenu();
        Run("press DrawMode", "press LoadSavedGame", "wait 2");
        Assert.InRange(Camera.main.orthographicSize, 10, 20);
    }

    /// <summary>
    /// Builds a snapshot of each laid tile as id&gt;connected@x,y, the hands of players 0 and 1,
    /// the boneyard sorted by id so its order is not compared, the points and the turn. Equal
    /// strings mean the game came back exactly.
    /// </summary>
    static string State()
    {
        GameManager gm = Player.Game;
        PlayerManager[] players = Private<PlayerManager[]>(gm, "players");
        return string.Join(" ", Laid.Select(id => id + ">" + Tile(id).first_connected_id + "@" + Tile(id).bottom_pos.x + "," + Tile(id).bottom_pos.y))
            + " | " + string.Join(",", players[0].idsInHand) + " | " + string.Join(",", players[1].idsInHand)
            + " | " + string.Join(",", Private<List<int>>(gm, "boneyardDominoes").OrderBy(id => id))
            + " | " + StaticData.yourPoints + "-" + StaticData.opponentPoints + " turn " + Turn;
    }

    [Fact]
    public void GameIsSavedOnPauseAndMenuAndResumedExactly()
    {
        // Seed 1 fixes the deal. Pausing writes savedgame_0, and after Restart the menu offers it,
        // and loading rebuilds the same State.
        UnityEngine.Random.InitState(1);
        Program.Start();
        Run("press DrawMode", "press StartNewGame", "wait 0.6");
        Player.Drag(Player.Hand(true)[0], 540, 1100);
        Run("wait 2");
        string before = State();
        Run("pause");
        Assert.True(PlayerPrefs.HasKey("savedgame_0"));

        Restart();
        Program.Start();
        Run("press DrawMode", "wait 1");
        Assert.Contains("LoadSavedGameText", Screen());
        Run("press LoadSavedGame", "wait 1");
        Assert.Equal(before, State());

        Run("wait 2");
        before = State();
        // Going to the menu also saves and hides the banner, so loading again restores the later
        // State.
        ToMenu();
        Assert.True(Player.Shown("MenuCanvas"));
        Assert.Contains("MoPub hides banner", output.ToString());
        Run("press DrawMode", "press LoadSavedGame", "wait 1");
        Assert.Equal(before, State());
    }

    [Fact]
    public void InGameSettingsDesignRestartAndMenu()
    {
        // The prefs mark domino design 1 as bought. With the settings open, a tile can still be
        // tapped and laid.
        Load(0, "[[27,0]]", "[" + Id(5, 6) + "," + Id(1, 2) + "]", "[" + Id(3, 4) + "]", 0, 0, 0, "\"purchases\":\"{\\\"dominoes\\\":[\\\"1\\\"]}\",");
        Run("press MenuButton", "wait 1");
        Assert.Equal("This game is saved automatically", Text("SavedAutomatically"));
        Player.Tap(Player.Hand(true).Single());
        Assert.Single(Laid);
        Run("press MusicToggle");
        Assert.Contains("MusicToggle image music off", Screen());
        // Switching to design 1 restyles your hand, the opponent's hand and the board, and no
        // design 0 sprite is left.
        Run("press Design", "wait 1", "press Dominoes 1");
        string screen = Screen();
        Assert.Contains("MainPlayerHand/DominoUI image tile design 1 ", screen);
        Assert.Contains("MainPlayerHand/DominoUI/FaceUI image 5 pips (design 1)", screen);
        Assert.Contains("TopOpponentHand/DominoUI image tile design 1 ", screen);
        Assert.Contains("Board/Domino/Body sprite tile design 1 ", screen);
        Assert.Contains("Board/Domino/Face A sprite 6 pips (design 1)", screen);
        Assert.DoesNotContain("design 0)", screen);
        Run("press CloseDesign", "wait 1", "press CloseSettings", "wait 1");
        Player.Tap(Player.Hand(true).Single());
        Assert.Equal(2, Laid.Count);

        // Restart from the menu deletes the save and deals seven new tiles.
        Run("press MenuButton", "wait 1", "press Restart", "wait 1");
        Assert.False(PlayerPrefs.HasKey("savedgame_0"));
        Assert.Equal(7, Player.Count("MainPlayerHand"));
        ToMenu();
        Assert.True(Player.Shown("MenuCanvas"));
    }
}
