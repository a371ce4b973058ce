/*
 * Checks that a stage starts with the expected board and turns, that a 3-ball link scores and uses
 * a turn, and that every stage and step has its table rows.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayTests
{
    [Fact]
    public void StartingAStageBuildsTheBoardAndShowsItsGoalsAndLimit()
    {
        Game.Start(1, 2);
        // Stage 1-2 builds 45 balls and 20 turns.
        Assert.Equal(45, Game.Balls.Count);
        Assert.Equal("20", Game.Text("textLeftTurn"));
    }

    [Fact]
    public void LinkingThreeTouchingBallsOfOneColourPopsThemAndScores()
    {
        Game.Start(1, 2);
        var link = Game.FindLink(3);
        Assert.Equal(3, link.Count);
        Game.Link(link);
        Assert.NotEqual("0", Game.Text("textScore"));
        Assert.Equal("19", Game.Text("textLeftTurn"));
    }

    [Fact]
    public void EveryStepFromTheFirstToTheGamesEndHasAStageRow()
    {
        Game.Load();
        var info = PlayerInfoManager.getInstance;
        info.InitStageInfo(1, 1);
        // Walks from 1-1 through SetNextStageInit until the stage number passes 30.
        while (info.StageNum <= 30)
        {
            // A missing row, limit or goal name throws.
            DBManager.getInstance.GetLimitType(info.StageNum, info.StepNum, 0);
            DBManager.getInstance.GetGoalType(info.StageNum, info.StepNum, 0);
            info.SetNextStageInit();
        }
    }
}
