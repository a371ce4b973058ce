/*
 * Checks how GameProgress turns stars, gold, items and the daily reward into "GPv3" text and back,
 * how it merges cloud data, and that gold and item counts survive a restart. Records in the text
 * are separated by '?', and each record is written key!value.
 */
using System.Text;
using UnityEngine;
using Xunit;

public class ProgressTests
{
    [Fact]
    public void ProgressEncodesStagesGoldItemsAndRewardAndAFreshStartRestoresThemFromTheText()
    {
        Game.Load();
        var gp = GameProgress.getInstance;
        var info = PlayerInfoManager.getInstance;
        gp.InputData(gp.GetStageKey(3, 7), 2);
        gp.InputData(gp.GetStageKey(12, 10), 3);
        info.ChangeGold(1500);
        info.SetItemCount(DataMaster.ItemType.Hammer, 1);
        info.SetItemCount(DataMaster.ItemType.Rainbow, 2);
        info.SetItemCount(DataMaster.ItemType.Pallette, 3);
        info.SetItemCount(DataMaster.ItemType.Bomb, 4);
        PlayerPrefs.SetInt("DailyRewardNum", 5);
        var text = Encoding.Default.GetString(gp.ToBytes());
        // Stage 3-7 is written as key 307 and stage 12-10 as 1210. Gold, the four items and the
        // reward use keys 9981 to 9985 and 9989.
        Assert.Equal("GPv3?307!2?1210!3?9981!1500?9982!1?9983!2?9984!3?9985!4?9989!5", text);

        // Reloading clears the data, so everything checked next comes from the text.
        Game.Load();
        var back = GameProgress.FromString(text);
        Assert.Equal(2, back.GetData(3, 7));
        Assert.Equal(3, back.GetData(12, 10));
        // A stage that is not in the text reads 0.
        Assert.Equal(0, back.GetData(1, 1));
        PlayerPrefs.FilePath = PlayerPrefs.FilePath;
        info = PlayerInfoManager.getInstance;
        // FromString also restored gold, the item counts and the reward pref.
        Assert.Equal(new[] { 1500, 1, 2, 3, 4, 5 },
            new[] { info.Gold, info.Item1Count, info.Item2Count, info.Item3Count, info.Item4Count, PlayerPrefs.GetInt("DailyRewardNum") });
    }

    [Fact]
    public void FromStringRejectsAWrongHeaderAndSkipsARecordWithoutAValue()
    {
        Game.Load();
        PlayerInfoManager.getInstance.ChangeGold(100);
        // A wrong header loads nothing, not even the gold record, so gold stays 100.
        Assert.Equal(0, GameProgress.FromString("GPv2?307!2?9981!999").GetData(3, 7));
        Assert.Equal(100, PlayerInfoManager.getInstance.Gold);
        Assert.Equal(0, GameProgress.FromString(null).GetData(3, 7));

        // "307" has no '!' and is skipped, while the records after it still load.
        var part = GameProgress.FromString("GPv3?307?101!1?9981!250");
        Assert.Equal(0, part.GetData(3, 7));
        Assert.Equal(1, part.GetData(1, 1));
        Assert.Equal(250, PlayerInfoManager.getInstance.Gold);
    }

    // A merge takes the cloud's records in place of the local ones, as GameProgress.MergeWith is written.
    [Fact]
    public void MergingTakesTheCloudsStarsInPlaceOfTheLocalOnes()
    {
        Game.Load();
        var gp = GameProgress.getInstance;
        gp.InputData(gp.GetStageKey(1, 2), 3);
        gp.InputData(gp.GetStageKey(1, 3), 3);
        gp.MergeWith(Encoding.Default.GetBytes("GPv3?103!1?104!2?9981!40"));
        // Stage 1-2, which is not in the cloud text, reads 0. Stage 1-3 takes the cloud's 1
        // instead of the local 3.
        Assert.Equal(new[] { 0, 1, 2 }, new[] { gp.GetData(1, 2), gp.GetData(1, 3), gp.GetData(1, 4) });
        Assert.Equal(40, PlayerInfoManager.getInstance.Gold);
    }

    [Fact]
    public void GoldAndItemCountsAreKeptAcrossARestart()
    {
        void Restart()
        {
            Engine.Reset();
            PlayerPrefs.FilePath = PlayerPrefs.FilePath;
            Engine.LoadScene("MainScene");
            Engine.Step();
        }
        Game.Load();
        // 700 added and 200 spent gives 500.
        Game.Do("call PlayerInfoManager.AddGold 700\ncall PlayerInfoManager.UseGold 200");
        Restart();
        Assert.Equal(500, PlayerInfoManager.getInstance.Gold);

        // Rainbow goes from 2 to 1 after one use. Hammer, used at 0, stays at 0.
        PlayerInfoManager.getInstance.AddItemCount(DataMaster.ItemType.Rainbow, 2);
        PlayerInfoManager.getInstance.UseItem(DataMaster.ItemType.Rainbow);
        PlayerInfoManager.getInstance.UseItem(DataMaster.ItemType.Hammer);
        Restart();
        Assert.Equal(1, PlayerInfoManager.getInstance.Item2Count);
        Assert.Equal(0, PlayerInfoManager.getInstance.Item1Count);
        Assert.Equal(500, PlayerInfoManager.getInstance.Gold);
    }
}
