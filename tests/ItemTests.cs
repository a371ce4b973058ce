/*
 * Checks the four items through the use-item button, a ball touch and the resulting ball type,
 * counts, score and saved prefs. StartWithItems loads the game, adds the same count of each item,
 * and then starts the stage by direct calls. Plain picks the first coloured, unjellied ball, and
 * Touch taps and releases on its position.
 */
using System;
using System.Linq;
using DataMaster;
using UnityEngine;
using Xunit;

public class ItemTests
{
    /// <summary>
    /// BallType below 5 marks the coloured kinds and Hp 0 means no jelly. First throws if no such
    /// ball is left.
    /// </summary>
    static Ball Plain() => Game.Balls.First(b => (int)b.BallType < 5 && b.Hp == 0);

    /// <summary>
    /// Invariant formatting keeps a '.' decimal point in the coordinates under any culture.
    /// </summary>
    static void Touch(Ball b) => Game.Do(FormattableString.Invariant($"touch {b.transform.position.x} {b.transform.position.y}\nrelease\nwait 0.5"));

    static void StartWithItems(int stage, int step, int count)
    {
        Game.Load();
        for (int i = 0; i < 4; i++)
        {
            // Item types 0 to 3 get the same count.
            PlayerInfoManager.getInstance.AddItemCount((ItemType)i, count);
        }
        Game.Do($"call PlayerInfoManager.InitStageInfo {stage} {step}\ncall GameMaster.StartGame\nwait 3");
    }

    [Fact]
    public void EachItemWorksOnTheTouchedBallAndUsesOneOfItsCount()
    {
        StartWithItems(30, 8, 2);
        Assert.All(Enumerable.Range(0, 4), i => Assert.Equal("2", Game.Text($"textItemCounts[{i}]")));
        string turns = Game.Text("textLeftTurn");

        // Pressing the hammer twice puts it back: the touch is a plain touch.
        var ball = Plain();
        Game.Do("call GameMaster.OnClickedUseItemButton 0\ncall GameMaster.OnClickedUseItemButton 0");
        Touch(ball);
        Assert.False(ball.IsDead);
        Assert.Equal("2", Game.Text("textItemCounts[0]"));

        // The hammer pops the touched ball for 10 points and uses one hammer.
        Game.Do("call GameMaster.OnClickedUseItemButton 0");
        Touch(ball);
        Assert.True(ball.IsDead);
        Assert.Equal(10, PlayerInfoManager.getInstance.Score);
        Assert.Equal("1", Game.Text("textItemCounts[0]"));
        // After one use the item is no longer armed, so the next touch does nothing.
        var next = Plain();
        Touch(next);
        Assert.False(next.IsDead);

        ball = Plain();
        Game.Do("call GameMaster.OnClickedUseItemButton 1");
        Touch(ball);
        // The second item turns the touched ball into a Link ball.
        Assert.Equal(BallType.Link, ball.BallType);
        Assert.Equal("1", Game.Text("textItemCounts[1]"));

        ball = Plain();
        // The colour list is taken before the touch, because the touched balls are gone
        // afterwards.
        var colour = Game.Balls.Where(b => b.BallType == ball.BallType).ToList();
        Game.Do("call GameMaster.OnClickedUseItemButton 2");
        Touch(ball);
        // Every ball of that colour is either dead or already inactive.
        Assert.All(colour, b => Assert.True(b.IsDead || !b.gameObject.activeSelf));
        Assert.Equal("1", Game.Text("textItemCounts[2]"));

        ball = Plain();
        Game.Do("call GameMaster.OnClickedUseItemButton 3");
        Touch(ball);
        Assert.Equal(BallType.Bomb, ball.BallType);
        Assert.Equal("1", Game.Text("textItemCounts[3]"));

        // Using items costs no turns.
        Assert.Equal(turns, Game.Text("textLeftTurn"));
        // Pref keys run from Item1Count to Item4Count, while text indices run from 0 to 3. Each
        // count is 1 after one use from 2.
        Assert.All(Enumerable.Range(1, 4), i => Assert.Equal(1, PlayerPrefs.GetInt($"Item{i}Count")));
    }

    [Fact]
    public void AnItemWithNoneLeftOpensTheAddPopupAndOnlyUnlockedItemsShow()
    {
        // With none of any item, stage 4-3 shows counters for items 0 and 1 only.
        StartWithItems(4, 3, 0);
        Assert.Equal("0", Game.Text("textItemCounts[0]"));
        Assert.Equal("0", Game.Text("textItemCounts[1]"));
        Assert.Null(Game.Text("textItemCounts[2]"));
        Assert.Null(Game.Text("textItemCounts[3]"));
        Assert.Null(Game.Text("textItemAddName"));

        var ball = Plain();
        // An empty item opens the add popup named Hammer instead of arming the item.
        Game.Do("call GameMaster.OnClickedUseItemButton 0");
        Assert.Equal("Hammer", Game.Text("textItemAddName"));
        // The touch after that is a plain touch: nothing pops, and no count or pref changes.
        Touch(ball);
        Assert.False(ball.IsDead);
        Assert.Equal(0, PlayerInfoManager.getInstance.Score);
        Assert.Equal("0", Game.Text("textItemCounts[0]"));
        Assert.Equal(0, PlayerPrefs.GetInt("Item1Count"));

        Game.Do("call GameMaster.OnClickedUseItemButton 1");
        Assert.Equal("Rainbow", Game.Text("textItemAddName"));
    }
}
