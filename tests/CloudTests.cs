using System;
using System.Globalization;
using System.IO;
using System.Linq;
using GooglePlayGames;
using UnityEngine;
using Xunit;

// The stand-in keeps the sign-in and the saved games for the whole process: each test signs out when done.
public class CloudTests
{
    /// <summary>
    /// Swaps Console.Out for a StringWriter while calls run and restores it in finally, even if
    /// calls throws. It answers everything written meanwhile.
    /// </summary>
    static string Log(Action calls)
    {
        var old = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            calls();
        }
        finally
        {
            Console.SetOut(old);
        }
        return log.ToString();
    }

    /// <summary>
    /// The saved day and time must parse as "yyyy-MM-dd HH:mm" and lie within two minutes of now.
    /// The text itself is the failure message.
    /// </summary>
    static void AssertNow(string dayAndTime)
    {
        var t = DateTime.ParseExact(dayAndTime, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        Assert.True(Math.Abs((DateTime.Now - t).TotalMinutes) < 2, dayAndTime);
    }

    [Fact]
    public void SavingTheProgressToTheCloudAndLoadingItBackOnAFreshStartRestoresStarsGoldAndItems()
    {
        try
        {
            Game.Load();
            var gpg = GPGManager.getInstance;
            bool? signedIn = null;
            gpg.LoginEventConnect(ok => signedIn = ok);
            // Logging out first makes the login start from signed out.
            Game.Do("call GPGManager.LogoutGooglePlayGames\ncall GPGManager.LoginGooglePlayGames");
            Assert.True(signedIn);
            Assert.True(gpg.Authenticated);

            // Stage 3, step 7 is given 2 stars, gold 777 and 4 bombs; the test expects the bombs
            // back as Item4Count.
            GameProgress.getInstance.InputData(GameProgress.getInstance.GetStageKey(3, 7), 2);
            PlayerInfoManager.getInstance.ChangeGold(777);
            PlayerInfoManager.getInstance.SetItemCount(DataMaster.ItemType.Bomb, 4);
            string saved = null, read = null;
            bool waited = false;
            // Both callbacks must have run by the time BackgroundSaveState returns, since waited
            // is checked right after. The saved text is joined as "day time" to match AssertNow's
            // format.
            gpg.BackgroundSaveState(GameProgress.getInstance.ToBytes(), (day, time, ok) => saved = ok ? day + " " + time : "failed", () => waited = true);
            Assert.True(waited);
            AssertNow(saved);
            gpg.LoadLastSavedTime((day, time, ok) => read = ok ? day + " " + time : "failed");
            Assert.Equal(saved, read);

            Game.Load();
            Assert.Equal(0, GameProgress.getInstance.GetData(3, 7));
            bool loaded = false;
            GPGManager.getInstance.BackgroundLoadState((data, ok) => { loaded = ok; GameProgress.getInstance.MergeWith(data); }, null);
            Assert.True(loaded);
            Assert.Equal(2, GameProgress.getInstance.GetData(3, 7));
            Assert.Equal(777, PlayerInfoManager.getInstance.Gold);
            Assert.Equal(4, PlayerInfoManager.getInstance.Item4Count);

            Game.Do("call GPGManager.LogoutGooglePlayGames");
            Assert.False(GPGManager.getInstance.Authenticated);
        }
        finally
        {
            PlayGamesPlatform.Instance.SignOut();
        }
    }

    [Fact]
    public void SignedOutReportsAreDroppedAndTheBoardsAndTheSaveSignInInsteadOfActing()
    {
        try
        {
            Game.Load();
            var gpg = GPGManager.getInstance;
            // A combo score of 31337 is reported while signed out.
            Game.Do("call GPGManager.LogoutGooglePlayGames\ncall GPGManager.AddLevelToLeaderBoardRankCombo 31337");
            string read = null;
            // Signed out, the last saved time is not reported, so read stays null.
            gpg.LoadLastSavedTime((day, time, ok) => read = day);
            Assert.Null(read);
            Assert.False(gpg.Authenticated);

            // The first Show while signed out prints no board but signs in. The second opens it,
            // without 31337, because the signed-out report was dropped.
            Assert.DoesNotContain("GPGS", Log(() => Game.Do("call GPGManager.ShowLeaderBoardRankCombo")));
            Assert.True(gpg.Authenticated);
            var shown = Log(() => Game.Do("call GPGManager.ShowLeaderBoardRankCombo"));
            Assert.Contains("GPGS leaderboard LEADERBOARD_ID_COMBO_MODE", shown);
            Assert.DoesNotContain("31337", shown);

            Game.Do("call GPGManager.LogoutGooglePlayGames");
            bool saved = false;
            // Saving while signed out never calls back, yet it leaves the player signed in.
            gpg.BackgroundSaveState(GameProgress.getInstance.ToBytes(), (day, time, ok) => saved = true, null);
            Assert.False(saved);
            Assert.True(gpg.Authenticated);
        }
        finally
        {
            PlayGamesPlatform.Instance.SignOut();
        }
    }

    [Fact]
    public void ClearingAStageSignedInKeepsItsStarsReportsTheChapterAndLogsAnalytics()
    {
        try
        {
            Game.Load();
            Game.Do("call GPGManager.LoginGooglePlayGames");
            var log = Log(() =>
            {
                // Stage 1, step 4 is played with links of up to 10 balls, at most 15 times, until
                // the score reaches 600, and then waits for the clear.
                Game.Start(1, 4, 5);
                for (int i = 0; i < 15 && PlayerInfoManager.getInstance.Score < 600; i++)
                {
                    Game.Link(Game.FindLink(10));
                }
                Game.Do("wait 10");
            });
            Assert.Equal("STAGE CLEAR", Game.Text("textGameClear"));
            int stars = int.Parse(Game.Text("textClearStars"));
            Assert.InRange(stars, 1, 3);
            // The local key joins stage and step: stage 1, step 4 becomes "Stage_104_Star".
            Assert.Equal(stars, PlayerPrefs.GetInt("Stage_104_Star"));
            Assert.Equal(stars, GameProgress.getInstance.GetData(1, 4));
            Assert.Contains("GA event: 1_4missionstart/1_4missionstart/1_4missionstart/1", log);
            Assert.Contains("GA screen: 1_4missionclear", log);
            Assert.Contains("GA event: 1CH4CR/1CH4CR/1CH4CR/1", log);
            Assert.Contains("GA screen: 1CH4CR", log);

            var shown = Log(() => Game.Do("call GPGManager.ShowAchievements\ncall GPGManager.ShowLeaderBoard"));
            Assert.Contains("GPGS achievement ACHIEVEMENT_ID_1_CHAPTER_CLEAR: 100%", shown);
            Assert.Contains("GPGS leaderboard LEADERBOARD_ID_RUSH_MODE: 1", shown);
        }
        finally
        {
            PlayGamesPlatform.Instance.SignOut();
        }
    }

    [Fact]
    public void AStagePlaysTheMusicOfItsLimitAndALinkPlaysItsEffects()
    {
        Game.Start(1, 4, 5);
        var bgm = Game.Field<AudioSource>(AudioManager.getInstance, "bgmSource");
        var se = Game.Field<AudioSource>(AudioManager.getInstance, "seSource");
        Assert.True(bgm.isPlaying);
        Assert.Equal("mainBgmTurn", bgm.clip.name);
        Game.Link(Game.FindLink(3));
        // For a three-ball link the expected effects are two lineSE, then ballSEs[0] to
        // ballSEs[2], in that order.
        Assert.Equal(new[] { "lineSE", "lineSE", "ballSEs[0]", "ballSEs[1]", "ballSEs[2]" }, se.playedOneShots);

        // Start calls Load again, which builds a new AudioManager, so bgmSource must be read again
        // from the new instance.
        Game.Start(7, 9, 5);
        bgm = Game.Field<AudioSource>(AudioManager.getInstance, "bgmSource");
        Assert.True(bgm.isPlaying);
        Assert.Equal("mainBgmTime", bgm.clip.name);
    }
}
