/*
 * Plays all game audio from Inspector-set clips through three AudioSources: bgmSource for looping
 * music, seSource for overlapping one-shot effects, and warningSource for a looping warning. Each
 * music method hands its clip to PlayBgm, which restarts the music source. Each effect method
 * hands its clip to PlaySE, and the ball, combo and bomb effects pick their clip from an array by
 * a clamped index. The instance is found in the scene on first access and cached, so callers get
 * null unless one exists in the loaded scene.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    private static AudioManager instance;
    /// <summary>
    /// Only a found instance is cached, so with no AudioManager in the scene this returns null and
    /// searches again on the next access.
    /// </summary>
    public static AudioManager getInstance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(AudioManager)) as AudioManager;
            }
            return instance;
        }
    }

    [SerializeField] private AudioSource bgmSource;
    [SerializeField] private AudioSource seSource;
    /// <summary>
    /// Its own source lets the warning loop over the music and be stopped by StopWarningSE without
    /// touching the music or the one-shot effects.
    /// </summary>
    [SerializeField] private AudioSource warningSource;

    [SerializeField] private AudioClip mainBgmTurn;
    [SerializeField] private AudioClip mainBgmTime;
    [SerializeField] private AudioClip pokkiBgm;
    [SerializeField] private AudioClip winBgm;
    [SerializeField] private AudioClip failBgm;
    [SerializeField] private AudioClip continueBgm;
    [SerializeField] private AudioClip rankWinBgm;
    [SerializeField] private AudioClip rankBestBgm;

    [SerializeField] private AudioClip warningSE;
    /// <summary>
    /// The size 10 is only a default for a new component; Unity fills serialized arrays from the
    /// scene data, so the length set there is the one PlaySE clamps against.
    /// </summary>
    [SerializeField] private AudioClip[] ballSEs = new AudioClip[10];
    [SerializeField] private AudioClip[] comboSEs = new AudioClip[10];
    /// <summary>
    /// One clip per BombType value: 0 BombS, 1 BombM, 2 BombL.
    /// </summary>
    [SerializeField] private AudioClip[] bombSEs = new AudioClip[(int)DataMaster.BombType.End];
    [SerializeField] private AudioClip amazingSE;
    [SerializeField] private AudioClip blackJellySE;
    [SerializeField] private AudioClip bombBornSE;
    [SerializeField] private AudioClip bossHitSE;
    [SerializeField] private AudioClip clearSE;
    [SerializeField] private AudioClip colorLightSE;
    [SerializeField] private AudioClip feverOverSE;
    [SerializeField] private AudioClip getCoinSE;
    [SerializeField] private AudioClip goodSE;
    [SerializeField] private AudioClip hammerSE;
    [SerializeField] private AudioClip iceShieldSE;
    [SerializeField] private AudioClip levelUpSE;
    [SerializeField] private AudioClip lineSE;
    [SerializeField] private AudioClip linkBallSE;
    [SerializeField] private AudioClip perfectSE;
    [SerializeField] private AudioClip pokkiTimeSE;
    [SerializeField] private AudioClip rockSE;
    [SerializeField] private AudioClip seedSE;
    [SerializeField] private AudioClip timeUpSE;
    [SerializeField] private AudioClip touchScreenSE;
    [SerializeField] private AudioClip ufoClearSE;
    [SerializeField] private AudioClip ufoGetScoreSE;

    #region bgm
    private void PlayBgm(AudioClip clip)
    {
        // Stopping first makes a repeat call with the clip already loaded start again from the
        // beginning rather than keep its place.
        bgmSource.Stop();
        bgmSource.clip = clip;
        // Every music track loops until StopBgm or the next PlayBgm call.
        bgmSource.loop = true;
        bgmSource.Play();
    }

    public void StopBgm()
    {
        bgmSource.Stop();
    }

    public void PlayMainBgmTurn() { PlayBgm(mainBgmTurn); }
    public void PlayMainBgmTime() { PlayBgm(mainBgmTime); }
    public void PlayPokkiBgm() { PlayBgm(pokkiBgm); }
    public void PlayWinBgm() { PlayBgm(winBgm); }
    public void PlayFailBgm() { PlayBgm(failBgm); }
    public void PlayContinueBgm() { PlayBgm(continueBgm); }
    public void PlayRankWinBgm() { PlayBgm(rankWinBgm); }
    public void PlayRankBestBgm() { PlayBgm(rankBestBgm); }
    #endregion

    #region se
    public void PlayWarningSE()
    {
        // Play restarts the clip from its start if the warning is already sounding, so repeated
        // calls don't stack copies.
        warningSource.clip = warningSE;
        warningSource.loop = true;
        warningSource.Play();
    }

    public void StopWarningSE()
    {
        warningSource.Stop();
    }

    private void PlaySE(AudioClip clip)
    {
        // PlayOneShot mixes the clip over any effects still sounding on this source and leaves
        // seSource.clip unchanged, so effects never cut each other off.
        seSource.PlayOneShot(clip);
    }

    private void PlaySE(AudioClip[] clips, int index)
    {
        // The index is clamped into the array, so with 10 ball clips a count of 15 plays clip 9
        // and a count of -1 plays clip 0; the array needs at least one clip.
        PlaySE(clips[Mathf.Clamp(index, 0, clips.Length - 1)]);
    }

    public void PlayBallSE(int count) { PlaySE(ballSEs, count); }
    public void PlayComboSE(int combo) { PlaySE(comboSEs, combo); }
    /// <summary>
    /// BombType.End, one past BombL, clamps to the BombL clip.
    /// </summary>
    public void PlayBombSE(DataMaster.BombType type) { PlaySE(bombSEs, (int)type); }
    public void PlayAmagingSE() { PlaySE(amazingSE); }
    public void PlayBlackJellySE() { PlaySE(blackJellySE); }
    public void PlayBombBornSE() { PlaySE(bombBornSE); }
    public void PlayBossHitSE() { PlaySE(bossHitSE); }
    public void PlayClearSE() { PlaySE(clearSE); }
    public void PlayColorLightSE() { PlaySE(colorLightSE); }
    public void PlayFeverOverSE() { PlaySE(feverOverSE); }
    public void PlayGetCoinSE() { PlaySE(getCoinSE); }
    public void PlayGoodSE() { PlaySE(goodSE); }
    public void PlayHammerSE() { PlaySE(hammerSE); }
    public void PlayIceShiledSE() { PlaySE(iceShieldSE); }
    public void PlayLevelUpSE() { PlaySE(levelUpSE); }
    public void PlayLineSE() { PlaySE(lineSE); }
    public void PlayLinkBallSE() { PlaySE(linkBallSE); }
    public void PlayPerfectSE() { PlaySE(perfectSE); }
    public void PlayPokkiTimeSE() { PlaySE(pokkiTimeSE); }
    public void PlayRockSE() { PlaySE(rockSE); }
    public void PlaySeedSE() { PlaySE(seedSE); }
    public void PlayTimeUpSE() { PlaySE(timeUpSE); }
    public void PlayTouchScreenSE() { PlaySE(touchScreenSE); }
    public void PlayUfoClearSE() { PlaySE(ufoClearSE); }
    public void PlayUfoGetScoreSE() { PlaySE(ufoGetScoreSE); }
    #endregion
}
