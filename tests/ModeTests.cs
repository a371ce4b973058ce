/*
 * Covers the shake button and its move cost, the idle hint glows, pause and tip popups that stop
 * the clock, move-mode records and the tutorials. Glows counts hint glow sprites in the screen
 * dump. MoveBoard captures what the move-mode leaderboard call prints. PlayMoveMode runs one
 * move-mode game to its result. Touch can hold a touch and run other commands before the release.
 */
using System;
using System.IO;
using System.Linq;
using DataMaster;
using UnityEngine;
using Xunit;

public class ModeTests
{
    static int Glows => Game.Screen.Split('\n').Count(l => l.StartsWith("Sprite spriteGlow "));

    static void Touch(Ball b, string then = "release\nwait 0.5") =>
        Game.Do(FormattableString.Invariant($"touch {b.transform.position.x} {b.transform.position.y}\n{then}"));

    /// <summary>
    /// Reads the UIManager array objTutoFocuses and returns its entry i.
    /// </summary>
    static GameObject Focus(int i) => Game.Field<GameObject[]>(UIManager.getInstance, "objTutoFocuses")[i];

    // What the Play Games board for the move mode shows (its Show*UI writes to standard output).
    static string MoveBoard()
    {
        // Console.Out is swapped for a StringWriter only around the board call and then put back.
        var old = Console.Out;
        var text = new StringWriter();
        Console.SetOut(text);
        Game.Do("call GPGManager.ShowLeaderBoardRankTurn");
        Console.SetOut(old);
        return text.ToString().Trim();
    }

    // Plays a rank move-mode game: one link, then shakes (a move each) until no move is left, and waits for the result.
    static void PlayMoveMode(int stage)
    {
        Game.Do($"call PlayerInfoManager.InitStageInfo {stage} 1\ncall GameMaster.StartGame\nwait 3");
        Game.Link(Game.FindLink(3));
        // Shakes until turns read 0, at most 30 times.
        for (int i = 0; i < 30 && Game.Text("textLeftTurn") != "0"; i++)
        {
            Game.Do("call GameMaster.OnClickedAddForceButton true");
        }
        // Waits so the result popup is showing before the caller reads it.
        Game.Do("wait 7");
    }

    [Fact]
    public void ShakingCostsAMoveFromStage11OnlyWhileAChainIsLeft()
    {
        Game.Start(3, 10);
        // Stage 3-10 shows no jump cost, and a shake there leaves 25 turns.
        Assert.Null(Game.Text("textJumpCost"));
        Game.Do("call GameMaster.OnClickedAddForceButton true");
        Assert.Equal("25", Game.Text("textLeftTurn"));

        Game.Start(30, 8);
        // On 30-8 the cost label reads -1, and a shake leaves 27 turns.
        Assert.Equal("-1", Game.Text("textJumpCost"));
        Game.Do("call GameMaster.OnClickedAddForceButton true");
        Assert.Equal("27", Game.Text("textLeftTurn"));
        Assert.Equal("-1", Game.Text("textMoveMinus"));

        // While a chain is being dragged the button does nothing.
        Touch(Game.Balls.First(b => (int)b.BallType < 5), "wait 0.1\ncall GameMaster.OnClickedAddForceButton true\nrelease\nwait 0.5");
        Assert.Equal("27", Game.Text("textLeftTurn"));

        // When the hint finds no chain, the button lights up and the shake is free.
        Game.Do("call UIManager.SetActiveForceButtonEffect true\ncall GameMaster.OnClickedAddForceButton true");
        Assert.Equal("27", Game.Text("textLeftTurn"));
    }

    [Fact]
    public void IdlingLightsAHintThatAShakeOrAMovePutsOutAndTheShuffleGaugeShowsOnTurnStages()
    {
        Game.Start(3, 10);
        Assert.Equal(0, Glows);
        Assert.Contains("Image imgShuffleGauge - fill=1.00", Game.Screen);
        // After 6 idle seconds at least 3 glows show.
        Game.Do("wait 6");
        Assert.True(Glows >= 3);

        // A shake clears the glows, and 5 more idle seconds bring them back.
        Game.Do("call GameMaster.OnClickedAddForceButton false");
        Assert.Equal(0, Glows);
        Game.Do("wait 5");
        Assert.True(Glows >= 3);

        // A link also clears them, leaves 24 turns and keeps the gauge full.
        Game.Link(Game.FindLink(3), 0.5f);
        Assert.Equal(0, Glows);
        Assert.Equal("24", Game.Text("textLeftTurn"));
        Assert.Contains("Image imgShuffleGauge - fill=1.00", Game.Screen);

        // No shuffle gauge appears on this timed stage.
        Game.Start(98, 2, 4);
        Assert.DoesNotContain("imgShuffleGauge", Game.Screen);
    }

    [Fact]
    public void PauseButtonAndGoingToTheBackgroundStopTheClockUntilResumed()
    {
        Game.Start(98, 2, 4);
        Assert.Equal("1:00", Game.Text("textLeftTime"));
        // The clock stays at 1:00 while paused.
        Game.Do("call GameMaster.OnClickedPauseButton\nwait 3");
        Assert.Equal("PAUSE", Game.Text("textPause"));
        Assert.Equal("1:00", Game.Text("textLeftTime"));
        Game.Do("call GameMaster.OnClickedResumeButton\nwait 3");
        Assert.Null(Game.Text("textPause"));
        // Three seconds after resuming, the clock reads 0:57.
        Assert.Equal("0:57", Game.Text("textLeftTime"));

        // Coming back from the background leaves the pause popup up until the player resumes.
        Game.Do("pause\nwait 3\nresume\nwait 3");
        Assert.Equal("PAUSE", Game.Text("textPause"));
        Assert.Equal("0:57", Game.Text("textLeftTime"));
        Game.Do("call GameMaster.OnClickedResumeButton\nwait 2");
        Assert.Null(Game.Text("textPause"));
        Assert.Equal("0:55", Game.Text("textLeftTime"));
    }

    [Fact]
    public void TheTipPopupStopsTheClockAndTurnsThroughTheTips()
    {
        Game.Start(98, 2, 4);
        Game.Do("call GameMaster.OnClickedShowTip\nwait 3");
        Assert.StartsWith("TIP 1/5: ", Game.Text("textTip"));
        Assert.Equal("1:00", Game.Text("textLeftTime"));
        Game.Do("call GameMaster.OnClickedChangeTip");
        Assert.StartsWith("TIP 2/5: ", Game.Text("textTip"));
        // Four more changes from tip 2 go to 3, 4 and 5 and then wrap to 1, so the cycle is 5 tips
        // long.
        Game.Do(string.Concat(Enumerable.Repeat("call GameMaster.OnClickedChangeTip\n", 4)) + "wait 0");
        Assert.StartsWith("TIP 1/5: ", Game.Text("textTip"));
        Game.Do("call GameMaster.OnClickedCloseTip\nwait 2");
        Assert.Null(Game.Text("textTip"));
        // The clock only runs after the tip closes: 2 seconds takes it to 0:58.
        Assert.Equal("0:58", Game.Text("textLeftTime"));
    }

    [Fact]
    public void ARankRecordShowsTheNewRecordAndIsKeptAndReportedToTheBoard()
    {
        Game.Load();
        // Logs in first so the board can be read before and after the game.
        Game.Do("call GPGManager.LoginGooglePlayGames");
        var before = MoveBoard();
        PlayMoveMode(98);
        int score = PlayerInfoManager.getInstance.Score;
        Assert.True(score > 0);
        Assert.Equal("MOVE MODE", Game.Text("textRankGameClear"));
        Assert.Equal(score.ToString(), Game.Text("textRankClearScore"));
        Assert.Equal("NEW RECORD!", Game.Text("textNewRecord"));
        Assert.Equal("BEST " + score, Game.Text("textRankClearBest"));
        Assert.Equal(score, PlayerPrefs.GetInt("RankTurnMaxScore"));
        // The move-mode record is kept under stage 99, step 1.
        Assert.Equal(score, GameProgress.getInstance.GetData(99, 1));
        // The old board value is the last word of its line, or 0 when the line ends with "no
        // score". The board must then show the larger of that value and this game's score.
        long best = before.EndsWith("no score") ? 0 : long.Parse(before.Split(' ').Last());
        Assert.Equal("GPGS leaderboard LEADERBOARD_ID_MOVE_MODE: " + Math.Max(best, score), MoveBoard());
    }

    [Fact]
    public void ALowerRankScoreLeavesTheBestAsItWas()
    {
        Game.Load();
        // A saved best of 99999 makes this game's score the lower one.
        PlayerPrefs.SetInt("RankTurnMaxScore", 99999);
        PlayMoveMode(99);
        Assert.True(PlayerInfoManager.getInstance.Score > 0);
        Assert.Null(Game.Text("textNewRecord"));
        Assert.Equal("COMPLETE!", Game.Text("textComplete"));
        Assert.Equal("BEST 99999", Game.Text("textRankClearBest"));
        Assert.Equal(99999, PlayerPrefs.GetInt("RankTurnMaxScore"));
    }

    [Fact]
    public void TheFirstTutorialTeachesLinksBombsAndGoalBoxesThenThePlayBegins()
    {
        Game.Start(1, 1);
        Assert.NotNull(Game.Text("textTutos[0]"));
        // Links every ball on the board, ordered left to right.
        Game.Link(Game.Balls.OrderBy(b => b.transform.position.x));
        Assert.Null(Game.Text("textTutos[0]"));
        Assert.NotNull(Game.Text("textTutos[1]"));
        Game.Link(Game.Balls.OrderBy(b => b.transform.position.x));
        Assert.NotNull(Game.Text("textTutos[2]"));
        Touch(Game.Balls.Single(b => b.BallType == BallType.Bomb), "release\nwait 5");
        Assert.Null(Game.Text("textTutos[2]"));
        Assert.True(Focus(0).activeSelf);
        Assert.Contains("Image objTutoboxButton", Game.Screen);

        // The first press brings up focus 1, and the second hides it and starts play.
        Game.Do("call GameMaster.OnClickedFocusBoxButton\nwait 1.5");
        Assert.True(Focus(1).activeSelf);
        Game.Do("call GameMaster.OnClickedFocusBoxButton\nwait 0.6");
        Assert.False(Focus(1).activeSelf);
        Assert.Equal("START!", Game.Text("textStart"));
        Game.Link(Game.FindLink(3));
        // After the tutorial, one link takes turns from 20 to 19.
        Assert.Equal("19", Game.Text("textLeftTurn"));
    }

    [Fact]
    public void TheItemTutorialTakesOnlyItsItemAndItsHandPointsAtTheBallToTouch()
    {
        Game.Start(2, 6);
        Assert.NotNull(Game.Text("textTutos[90]"));
        Assert.Equal("1", Game.Text("textItemCounts[1]"));
        // Pressing the hammer during this tutorial does nothing: no add popup appears and the tip
        // stays.
        Game.Do("call GameMaster.OnClickedUseItemButton 0\nwait 0.5");
        Assert.Null(Game.Text("textItemAddName"));
        Assert.NotNull(Game.Text("textTutos[90]"));

        Game.Do("call GameMaster.OnClickedUseItemButton 1\nwait 1");
        Assert.NotNull(Game.Text("textTutos[91]"));
        var blue = Game.Balls.Single(b => b.BallType == BallType.Blue);
        var hand = Game.Field<GameObject>(UIManager.getInstance, "objTutorialHand");
        Assert.True(hand.activeSelf);
        // The hand sits at the ball's position times 100, raised 50 on y; a ball at (1.2, -0.5)
        // puts it at (120, 0).
        Assert.Equal(blue.transform.position.x * 100f, hand.transform.localPosition.x, 0.01f);
        Assert.Equal(blue.transform.position.y * 100f + 50f, hand.transform.localPosition.y, 0.01f);

        Touch(blue);
        Assert.Equal(BallType.Link, blue.BallType);
        Assert.False(hand.activeSelf);
        Assert.NotNull(Game.Text("textTutos[92]"));
        Game.Link(Game.Balls.OrderBy(b => b.transform.position.x), 3.5f);
        Assert.Null(Game.Text("textTutos[92]"));
        Assert.Equal("STAGE 2-6 MISSION 1", Game.Text("textMissionInfo"));
        // The saved Rainbow count still reads 1 after the tutorial's use.
        Assert.Equal(1, PlayerPrefs.GetInt("Item2Count"));
    }

    [Fact]
    public void TheShakeTutorialGivesItsMoveBackAndTheCloseButtonEndsATutorialTip()
    {
        Game.Start(11, 1);
        Assert.NotNull(Game.Text("textTutos[5]"));
        // The tutorial starts with 26 turns, and its shake leaves 25.
        Assert.Equal("26", Game.Text("textLeftTurn"));
        Game.Do("call GameMaster.OnClickedAddForceButton true\nwait 1");
        Assert.Null(Game.Text("textTutos[5]"));
        Assert.Equal("25", Game.Text("textLeftTurn"));
        Game.Do("wait 1");
        Assert.Equal("START!", Game.Text("textStart"));

        Game.Start(2, 2);
        Assert.NotNull(Game.Text("textTutos[10]"));
        // The close button ends the tip without any other input.
        Game.Do("call GameMaster.OnClickCloseTutorialButton");
        Assert.Null(Game.Text("textTutos[10]"));
    }
}
