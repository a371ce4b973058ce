/*
 * Drives the game through the Game helper and checks goals, special balls and the end-of-stage
 * flow by reading UI texts, ball state, the score and saved prefs. Each test starts a stage and
 * links chains that Game.FindLink finds or that are picked by position and distance. It then
 * compares texts such as goal counters and turns left with values read before the link. D gives
 * board distances. PlayUntil keeps linking until a named text appears, for at most 30 tries.
 * GoalChecked reads whether a goal's check mark is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataMaster;
using UnityEngine;
using Xunit;

public class GoalTests
{
    /// <summary>
    /// Read afresh on each use, so a value stored before a link can be compared with the one after
    /// it.
    /// </summary>
    static int Score => PlayerInfoManager.getInstance.Score;

    /// <summary>
    /// Tests use this distance against their own thresholds, such as 1.2 for touching, 1.6 for
    /// inside a blast and 1.8 or 1.4 for far.
    /// </summary>
    static float D(Ball a, Ball b) => Vector2.Distance(a.transform.position, b.transform.position);

    // Links the longest chains (from a start that passes the check while there is one) until that text shows.
    static void PlayUntil(string text, int n = 10, Func<Ball, bool> start = null)
    {
        // Stops after 30 links even if the text never appears, so the caller's next assertion is
        // what reports the failure.
        for (int i = 0; i < 30 && Game.Text(text) == null; i++)
        {
            var chain = Game.FindLink(n, start);
            // If the filtered search gives fewer than 3 balls, the unfiltered FindLink(n) is
            // linked instead, so every pass still makes a move.
            Game.Link(chain.Count < 3 ? Game.FindLink(n) : chain, 1f);
        }
    }

    /// <summary>
    /// Indexes the UIManager field objGoalChecks by the enum's integer value, so that array must be
    /// in GoalType order.
    /// </summary>
    static bool GoalChecked(GoalType goal) => Game.Field<GameObject[]>(UIManager.getInstance, "objGoalChecks")[(int)goal].activeSelf;

    [Fact]
    public void ABombBlastsTheBallsInItsAreaBreaksRocksAndPeelsJelly()
    {
        Game.Start(3, 8);
        // This 6-ball link is what the next line relies on; Single throws unless exactly one bomb
        // is on the board afterwards.
        Game.Link(Game.FindLink(6));
        var bomb = Game.Balls.Single(b => b.BallType == BallType.Bomb);
        var rocks = Game.Balls.Where(b => b.BallType == BallType.Rock).ToList();
        var rock = rocks[0];
        var jelly = Game.Balls.First(b => b.Hp == 2);
        // Nothing falls here: put a rock and a twice-jellied ball beside the bomb.
        rock.transform.position = bomb.transform.position + Vector3.right * 0.8f;
        jelly.transform.position = bomb.transform.position + Vector3.left * 0.8f;
        // Only coloured, unjellied balls within 1.6 must die; balls between 1.6 and 1.8 are in
        // neither list and are not checked.
        var near = Game.Balls.Where(b => (int)b.BallType < 5 && b.Hp == 0 && D(b, bomb) < 1.6f).ToList();
        var far = Game.Balls.Where(b => D(b, bomb) > 1.8f).ToList();
        // Score, rock counter and turns are read before the bomb goes off so the deltas can be
        // checked.
        int score = Score, rocksLeft = int.Parse(Game.Text("textRockGoalCount"));
        string turns = Game.Text("textLeftTurn");
        Game.Link(new[] { bomb }, 0.5f);
        Assert.All(near, b => Assert.True(b.IsDead));
        Assert.All(far, b => Assert.False(b.IsDead));
        // Lower bound only, since other balls may add points: with 5 near balls the score must
        // rise by at least 10·5 + 30 + 50 = 130.
        Assert.True(Score >= score + 10 * near.Count + 30 + 50);
        Assert.True(bomb.IsDead && rock.IsDead);
        // The counter drops by every rock that died, which may be more than the one moved beside
        // the bomb.
        Assert.Equal((rocksLeft - rocks.Count(r => r.IsDead)).ToString(), Game.Text("textRockGoalCount"));
        Assert.False(jelly.IsDead);
        Assert.Equal(1, jelly.Hp);
        // Setting off the bomb does not use a turn.
        Assert.Equal(turns, Game.Text("textLeftTurn"));
    }

    [Fact]
    public void ABombOfTheBossKindBreaksItsShieldThenBombsHitItsHp()
    {
        Game.Start(4, 1, 5);
        // The shield is on screen at sprite index 2 before any bomb goes off.
        Assert.Contains("bossShieldSprites[2]", Game.Screen);
        Game.Link(Game.FindLink(6));
        // Links every bomb on the board at once.
        Game.Link(Game.Balls.Where(b => b.BallType == BallType.Bomb));
        Assert.DoesNotContain("bossShieldSprites[2]", Game.Screen);
        Assert.Equal("10", Game.Text("textBossHp"));
        Game.Link(Game.FindLink(6));
        int hp = int.Parse(Game.Text("textBossHp"));
        Game.Link(Game.Balls.Where(b => b.BallType == BallType.Bomb));
        // The next bomb lowers the boss Hp by 3 from the value read just before, for example 10 to
        // 7.
        Assert.Equal((hp - 3).ToString(), Game.Text("textBossHp"));
    }

    [Fact]
    public void ALinkTakesOnlyTouchingBallsOfOneColour()
    {
        Game.Start(1, 2);
        var balls = Game.Balls;
        // The middle one of another colour (and no ball of the first's colour under it): two in the link.
        Game.Link((from x in balls from y in balls from z in balls
                   where y.BallType != x.BallType && D(x, y) < 1.2f && z != x && z.BallType == x.BallType && D(x, z) < 1.2f
                       && !balls.Any(w => w != x && w.BallType == x.BallType && D(w, y) < 0.46f)
                   select new[] { x, y, z }).First());
        // All of one colour, the second too far from the first (and the third): one in the link.
        Game.Link((from x in balls from y in balls from z in balls
                   where y.BallType == x.BallType && z.BallType == x.BallType && z != y && D(x, y) > 1.4f && D(y, z) < 1.2f && D(x, z) > 1.4f
                   select new[] { x, y, z }).First());
        // Neither attempt popped anything: the score is 0, turns still read the stage's 20 and no
        // ball died.
        Assert.Equal(0, Score);
        Assert.Equal("20", Game.Text("textLeftTurn"));
        Assert.DoesNotContain(balls, x => x.IsDead);
    }

    [Fact]
    public void LinksNextToRocksAndThroughJellyDamageThem()
    {
        Game.Start(3, 8);
        // Single requires exactly one rock with Hp 1.
        var rock = Game.Balls.Single(b => b.BallType == BallType.Rock && b.Hp == 1);
        // Unjellied balls within 1.25 of the rock are used as chain starts, so the link lies
        // beside it.
        Func<Ball, bool> byRock = b => b.Hp == 0 && D(b, rock) < 1.25f;
        Game.Link(Game.FindLink(3, byRock));
        // After the first hit the rock stays on the board as a rock with Hp 0.
        Assert.True(Game.Balls.Contains(rock) && rock.BallType == BallType.Rock && rock.Hp == 0);
        // The rock counter always equals the rocks still on the board.
        Assert.Equal(Game.Balls.Count(b => b.BallType == BallType.Rock).ToString(), Game.Text("textRockGoalCount"));
        Game.Link(Game.FindLink(3, byRock));
        // The second hit removes the rock or changes its type.
        Assert.False(Game.Balls.Contains(rock) && rock.BallType == BallType.Rock);
        Assert.Equal(Game.Balls.Count(b => b.BallType == BallType.Rock).ToString(), Game.Text("textRockGoalCount"));

        // A jellied ball in a link loses one cover and stays; the goal counts it when its last cover goes.
        Game.Start(2, 4, 5);
        // The chain must start on a jellied ball.
        var link = Game.FindLink(3, b => b.Hp > 0);
        int hp = link[0].Hp;
        Game.Link(link);
        Assert.True(Game.Balls.Contains(link[0]) && link[0].Hp == hp - 1);
        // The counter starts at 4. It drops to 3 only when Hp goes from 1 to 0; from 2 to 1 it
        // stays at 4.
        Assert.Equal(hp == 1 ? "3" : "4", Game.Text("textJellyGoalCount"));
    }

    [Fact]
    public void ClearingStage1_4GivesPokkiTimeThreeStarsAndCoinsThenTheNextStagesPopup()
    {
        Game.Start(1, 4, 5);
        // Plays until Pokki time begins.
        PlayUntil("textFeverTime");
        Assert.Equal("POKKI TIME!", Game.Text("textFeverTime"));
        Game.Do("wait 1");
        // Each ball touched in Pokki time counts; the coins rise with the count, from each tier's floor.
        int fever = 0;
        // The loop ends when the fever counter disappears, capped at 20 links. fever keeps the
        // last count read before the final link.
        for (int i = 0; i < 20 && Game.Text("textFeverCount") != null; i++)
        {
            fever = int.Parse(Game.Text("textFeverCount"));
            // A single ball is enough for a link in Pokki time.
            Game.Link(Game.FindLink(1), 0.2f);
        }
        Assert.True(fever > 20);
        Game.Do("wait 8");
        Assert.Equal("STAGE CLEAR", Game.Text("textGameClear"));
        Assert.Equal("3", Game.Text("textClearStars"));
        int coin = int.Parse(Game.Text("textClearCoin"));
        // Coin floor by tier: above 80 needs 10, above 50 needs 7, otherwise 4. A fever of 60
        // needs at least 7.
        Assert.True(coin >= (fever > 80 ? 10 : fever > 50 ? 7 : 4), $"{coin} coins for {fever}");
        // Gold is 2 + 3 + 5 plus the shown coins, so 7 coins gives 17.
        Assert.Equal(2 + 3 + 5 + coin, PlayerInfoManager.getInstance.Gold);
        // The key packs stage 1, step 4 as 104.
        Assert.Equal(3, PlayerPrefs.GetInt("Stage_104_Star"));
        Game.Do("call GameMaster.OnClickedNextStageButton\nwait 1");
        Assert.Null(Game.Text("textGameClear"));
        Assert.Equal("Stage 2-1", Game.Text("textStagePopup"));
    }

    [Fact]
    public void ClearingAgainHasNoPokkiTimeAndNeverLowersTheSavedStars()
    {
        Game.Load();
        // Saved stars start at 2, so this 1-star clear must leave them as they are.
        PlayerPrefs.SetInt("Stage_104_Star", 2);
        Game.Do("call PlayerInfoManager.InitStageInfo 1 4\ncall GameMaster.StartGame\nwait 5");
        // Links of at most 5 balls keep the score low.
        PlayUntil("textClearChar", 5);
        Game.Do("wait 6");
        Assert.Equal("STAGE CLEAR", Game.Text("textGameClear"));
        // A score from 600 to 799 gives one star here.
        Assert.InRange(int.Parse(Game.Text("textClearScore")), 600, 799);
        Assert.Equal("1", Game.Text("textClearStars"));
        // A repeat clear gives no coins, and gold stays 0.
        Assert.Equal("+0", Game.Text("textClearCoin"));
        Assert.Equal(0, PlayerInfoManager.getInstance.Gold);
        Assert.Equal(2, PlayerPrefs.GetInt("Stage_104_Star"));
    }

    [Fact]
    public void TheTwoStepMissionMovesOnToItsSecondGoalsThenClears()
    {
        Game.Start(4, 3);
        // The two-step mission starts at 0/2.
        Assert.Equal("0/2", Game.Text("textMissionStep"));
        // Prefers yellow or red starts until the second mission's info appears.
        PlayUntil("textMissionInfo", 10, b => b.BallType == BallType.Yellow || b.BallType == BallType.Red);
        Assert.Equal("STAGE 4-3 MISSION 2", Game.Text("textMissionInfo"));
        Assert.Equal("1/2", Game.Text("textMissionStep"));
        // In step two, ball counter 0 is hidden and counters 1 and 4 each ask for 8.
        Assert.Null(Game.Text("textBallCounts[0]"));
        Assert.Equal("8", Game.Text("textBallCounts[1]"));
        Assert.Equal("8", Game.Text("textBallCounts[4]"));
        // Turns are not reset to 30 when the second step begins.
        Assert.NotEqual("30", Game.Text("textLeftTurn"));
        PlayUntil("textClearChar", 10, b => b.BallType == BallType.Green || b.BallType == BallType.Blue);
        Assert.Equal("MISSION CLEAR!", Game.Text("textClearChar"));
    }

    [Fact]
    public void GoalsCountDownAndTheLastOneClearsTheStage()
    {
        Game.Start(3, 1, 5);
        Assert.Equal("3", Game.Text("textDropGoalCount"));
        foreach (var drop in Game.Balls.Where(b => b.BallType == BallType.Drop).ToList())
        {
            // Each drop is moved to y = -4.2, one at a time, with a short wait between moves.
            drop.transform.position = new Vector2(0f, -4.2f);
            Game.Do("wait 0.1");
        }
        Game.Do("wait 1");
        Assert.Equal("0", Game.Text("textDropGoalCount"));
        Assert.True(GoalChecked(GoalType.Drop));
        Assert.Equal("MISSION CLEAR!", Game.Text("textClearChar"));

        Game.Start(3, 2, 5);
        // A single 7-ball link is enough to clear the Over goal.
        Game.Link(Game.FindLink(7), 1f);
        Assert.Equal("0", Game.Text("textOverGoalCount"));
        Assert.True(GoalChecked(GoalType.Over));
        Assert.Equal("MISSION CLEAR!", Game.Text("textClearChar"));

        Game.Start(2, 5, 5);
        Game.Link(Game.FindLink(6));
        // One 6-ball link leaves 1 bomb still to make, and the Special goal is not yet checked.
        Assert.Equal("1", Game.Text("textBombCounts[0]"));
        Assert.False(GoalChecked(GoalType.Special));
        Game.Link(Game.FindLink(6), 1f);
        Assert.Equal("0", Game.Text("textBombCounts[0]"));
        Assert.True(GoalChecked(GoalType.Special));
        Assert.Equal("MISSION CLEAR!", Game.Text("textClearChar"));

        Game.Start(10, 8, 6);
        // Three 3-ball links in a row meet the Combo goal.
        for (int i = 0; i < 3; i++)
        {
            Game.Link(Game.FindLink(3), 1f);
        }
        Assert.True(GoalChecked(GoalType.Combo));
        Assert.Equal("MISSION CLEAR!", Game.Text("textClearChar"));
    }

    [Fact]
    public void RunningOutOfTimeOffersAContinueForGoldThenGiveUpEndsTheGameAndRetryStartsOver()
    {
        Game.Start(10, 8, 6);
        // Waits past the 1:30 limit so the continue offer shows.
        Game.Do("wait 91");
        Assert.Equal("CONTINUE? +20 SECONDS", Game.Text("textContinue"));
        Assert.Equal("500", Game.Text("textContinueCost"));
        // Without enough gold, the continue button opens the charge popup.
        Game.Do("call GameMaster.OnClickedContinueButton");
        Assert.Contains("Image objChargePopup", Game.Screen);
        // With 600 added, the continue spends 500 and leaves 100, and the clock restarts from the
        // added seconds.
        Game.Do("call PlayerInfoManager.AddGold 600\ncall GameMaster.OnClickedContinueButton\nwait 2");
        Assert.Equal(100, PlayerInfoManager.getInstance.Gold);
        Assert.Null(Game.Text("textContinue"));
        Assert.Equal("0:19", Game.Text("textLeftTime"));
        // Waits past the added time, so the offer comes back.
        Game.Do("wait 21");
        Assert.NotNull(Game.Text("textContinue"));
        Game.Do("call GameMaster.OnClickedGiveUpButton\nwait 1");
        Assert.Null(Game.Text("textContinue"));
        Assert.Equal("GAME OVER", Game.Text("textGameOver"));
        // Retry starts over with the full 1:30, and the clock keeps running, as the check 2
        // seconds later shows.
        Game.Do("call GameMaster.OnClickedRetryButton\nwait 6");
        Assert.Null(Game.Text("textGameOver"));
        Assert.Equal("1:30", Game.Text("textLeftTime"));
        Game.Do("wait 2");
        Assert.Equal("1:28", Game.Text("textLeftTime"));
    }
}
