/*
 * Boots the game from Head under a chosen system UI culture, optionally with a saved Language, and
 * checks what Title does. The tests cover which language the loading text uses, the agreement
 * marks a Korean player must tick before MainScene loads, and the title's eye and shooting star.
 * Each boot goes through Game.Load, which wipes PlayerPrefs, so only a direct Engine.LoadScene
 * keeps earlier answers.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Xunit;

public class BootTests
{
    // Boots from Head with this system language (and a saved "Language" if given); answers Title's loading text.
    static string BootTitle(string culture, int language = -1)
    {
        // The culture is restored in finally so that a failing assertion cannot leave later tests
        // with a changed system language.
        var saved = CultureInfo.CurrentUICulture;
        CultureInfo.CurrentUICulture = new CultureInfo(culture);
        try
        {
            Game.Load("Head");
            if (language >= 0)
            {
                // The Language is saved after Load has wiped the prefs but before the wait in
                // which Title comes up.
                PlayerPrefs.SetInt("Language", language);
            }
            Game.Do("wait 0.4");
            return Game.Text("textNowLoading");
        }
        finally
        {
            CultureInfo.CurrentUICulture = saved;
        }
    }

    [Fact]
    public void HeadLoadsTitleWhichShowsTheLoadingTextThenLoadsMainScene()
    {
        Assert.Equal("Now loading", BootTitle("en-US"));
        Assert.DoesNotContain("objAgreementFrame", Game.Screen);
        Assert.Null(Object.FindObjectOfType<GameMaster>());
        Game.Do("wait 1.2");
        Assert.NotNull(Object.FindObjectOfType<GameMaster>());
        Assert.Null(Game.Text("textNowLoading"));
        // Without a type before the dot, Call cannot split the target, so the command answers
        // "cannot read".
        Assert.Equal("cannot read: call StartGame\n", Game.Do("call StartGame"));
    }

    [Fact]
    public void TitleSpeaksTheSavedLanguageElseKoreanOnKoreanSystemsElseEnglish()
    {
        // A saved Language wins over the system's. Without one, ko-KR gives Korean and any other
        // system gives English.
        Assert.Equal("ローディング中", BootTitle("ko-KR", (int)DataMaster.LanguageType.Japanese));
        Assert.Equal("Cargando", BootTitle("en-US", (int)DataMaster.LanguageType.Spanish));
        Assert.Equal("Now loading", BootTitle("ko-KR", (int)DataMaster.LanguageType.English));
        Assert.Equal("로딩 중", BootTitle("ko-KR"));
        Assert.Equal("Now loading", BootTitle("fr-FR"));
    }

    [Fact]
    public void KoreanPlayerTicksBothAgreementMarksOnceBeforeMainSceneLoads()
    {
        BootTitle("en-US", (int)DataMaster.LanguageType.Korean);
        Assert.Contains("Image objAgreementFrame", Game.Screen);
        // Game.Do splits on newlines, so each of these calls runs as its own command through
        // Program.Run. Here OK with 0 and then 2 leaves Mark0 shown and Mark1 hidden.
        Game.Do("call Title.OnClickedAgreementOKButton 0\ncall Title.OnClickedAgreementOKButton 2\nwait 2");
        Assert.Contains("Image Mark0", Game.Screen);
        Assert.DoesNotContain("Image Mark1", Game.Screen);
        Game.Do("call Title.OnClickedAgreementOKButton 0\ncall Title.OnClickedAgreementOKButton 1\nwait 2");
        Assert.DoesNotContain("Image Mark0", Game.Screen);
        Assert.Null(Object.FindObjectOfType<GameMaster>());
        // OK with 0 alone now closes the frame and saves Agreement as 1.
        Game.Do("call Title.OnClickedAgreementOKButton 0\nwait 0.1");
        Assert.DoesNotContain("objAgreementFrame", Game.Screen);
        Assert.Equal(1, PlayerPrefs.GetInt("Agreement"));
        Game.Do("wait 1.2");
        Assert.NotNull(Object.FindObjectOfType<GameMaster>());

        // The next boot (prefs kept) goes straight on.
        Engine.LoadScene("Head");
        Game.Do("wait 0.4");
        Assert.Equal("로딩 중", Game.Text("textNowLoading"));
        Assert.DoesNotContain("objAgreementFrame", Game.Screen);
        Game.Do("wait 1.2");
        Assert.NotNull(Object.FindObjectOfType<GameMaster>());
    }

    [Fact]
    public void TitleBlinksTheEyeAndShootsStarsAcrossIt()
    {
        BootTitle("en-US", (int)DataMaster.LanguageType.Korean);
        var title = Object.FindObjectOfType<TitleManager>();
        var eye = Game.Field<GameObject>(title, "objTitleEyeBlink");
        var star = Game.Field<GameObject>(Game.Field<ShootingStarRandomizer>(title, "titleShootingStar"), "objShootingStar");
        var seen = new HashSet<string>();
        // Samples 240 times every 0.25 seconds, which is 60 seconds of title screen.
        for (int i = 0; i < 240; i++)
        {
            Game.Do("wait 0.25");
            seen.Add("eye " + eye.activeSelf);
            // The star's x divided by 3 is rounded with Mathf.RoundToInt, so it records 1 only for
            // x strictly between 1.5 and 4.5. For example, 2.7 gives 0.9, which rounds to 1.
            seen.Add(star.activeSelf ? "star at " + Mathf.RoundToInt(star.transform.localPosition.x / 3f) : "no star");
        }
        // The seen states must be a subset of these five, so the star is never seen near the
        // middle. Not every state has to occur.
        Assert.Superset(new HashSet<string> { "eye True", "eye False", "no star", "star at 1", "star at -1" }, seen);
    }
}
