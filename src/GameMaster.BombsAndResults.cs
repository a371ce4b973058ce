/*
 * Resolves a bomb's blast and drives the flow that ends, resumes or restarts a round. Bomb sends
 * each ball in the blast area to a damage handler by type, or kills and counts plain balls. It
 * then spends a pooled explosion effect, scores the kills with a combo multiplier, feeds per-type
 * goal counts and checks goals. Boss and big-boss hits go through HitBossBomb, HitBoss and a
 * delayed PlayHitBigBossBall, whose destroy coroutines set clear flags. When play stops,
 * PlayGameSetReady leads to ClearAllBombPlay or GameOver, while Retry, Continue and NextMission
 * restart play and GameClear and SaveLocalRankGameData store rewards and best results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class GameMaster : MonoBehaviour {
    /// <summary>
    /// Handles one detonation. bomb.GetSyncBall supplies the bomb's own ball and GetBombAreaBalls
    /// the balls inside its blast. A null or destroyed Bomb component makes the call return before
    /// anything changes.
    /// </summary>
    void Bomb(Bomb bomb)
    {
        if (!bomb)
            return;

        Ball thisBall = bomb.GetSyncBall();
        Ball destroyBall;
        // Counts killed balls per type so that ChangeGoalCount is later called once per type
        // rather than once per ball; balltBunddleCount holds the total, which drives both score
        // and rescueStarCount.
        Dictionary<DataMaster.BallType, int> balls = new Dictionary<DataMaster.BallType, int>();
        int balltBunddleCount = 0;
        Ball[] bombBalls = bomb.GetBombAreaBalls();

        // isEarnCoin turns true if any ball dies during fever, so the coin sound below plays once
        // per blast rather than once per ball.
        bool isEarnCoin = false;
        bool isEarnFeverTime = false;

        // Every blast outside stage clear refills the combo timer (80 for stages up to 15, 50
        // after) and restarts ComboCounter. The string form of StopCoroutine only stops coroutines
        // that were started by name, so both calls must keep using the name.
        if (!isStageClear && isComboMode)
        {
            comboTimeCounter = (PlayerInfoManager.getInstance.StageNum <= 15) ? 80 : 50;
            StopCoroutine("ComboCounter");
            StartCoroutine("ComboCounter");
        }

        for (int i = 0; i < bombBalls.Length; i++)
        {
            destroyBall = bombBalls[i];
            // Reset for each ball so a fever flag from the previous ball is not passed on to this
            // ball's RebornBall or DestroyBall call.
            isEarnFeverTime = false;

            switch (destroyBall.BallType)
            {
                // Bomb, Boss and Link balls caught in the blast are left as they are.
                case DataMaster.BallType.Bomb:
                    break;
                case DataMaster.BallType.Boss:
                case DataMaster.BallType.Link:
                    break;
                case DataMaster.BallType.UFO:
                    // UFOs take 3 damage from any of the three bomb sizes; a BombType outside S, M
                    // and L deals none.
                    switch (thisBall.BombType)
                    {
                        case DataMaster.BombType.BombS:
                            DamageToUFO(destroyBall, 3);
                            break;
                        case DataMaster.BombType.BombM:
                            DamageToUFO(destroyBall, 3);
                            break;
                        case DataMaster.BombType.BombL:
                            DamageToUFO(destroyBall, 3);
                            break;
                    }
                    break;
                case DataMaster.BallType.Rock:
                    AttackRock(destroyBall);
                    break;
                case DataMaster.BallType.Drop:
                    AttackSeed(destroyBall);
                    break;
                // Any other ball type is destroyed only when its Hp is already 0; balls with Hp
                // left go to AttackJelly and are not counted for score or goals.
                default:
                    if (destroyBall.Hp == 0)
                    {
                        KillBall(destroyBall);

                        if (balls.ContainsKey(destroyBall.BallType))
                        {
                            balls[destroyBall.BallType]++;
                        }
                        else
                        {
                            balls.Add(destroyBall.BallType, 1);
                        }

                        // Fever status at the moment of the kill decides the coin effect and is
                        // passed on to RebornBall or DestroyBall.
                        isEarnFeverTime = isFeverTime;

                        if (isEarnFeverTime)
                            isEarnCoin = true;

                        if (!isTuturialMission)
                        {
                            UIManager.getInstance.ShowScoreUpUI(destroyBall.transform.position, 10);

                            if (isEarnFeverTime)
                                UIManager.getInstance.ShowGetCoinEffect(destroyBall.transform.position);

                            // A killed ball whose type is below End and whose x lies within 1.5
                            // units of the big boss, inclusive, hits it. For example, a boss at x
                            // = 2 accepts balls from 0.5 to 3.5. Those balls also aim their
                            // release effect at the boss; all others release with no target.
                            if (!isClearBigBossGoal && (int)destroyBall.BallType < (int)DataMaster.BallType.End)
                            {
                                if (bigBossBall.transform.position.x - 1.5f <= destroyBall.transform.position.x
                                    && bigBossBall.transform.position.x + 1.5f >= destroyBall.transform.position.x)
                                {
                                    HitBigBoss(destroyBall);
                                    UIManager.getInstance.ShowReleaseEffect(destroyBall.BallType, destroyBall.transform.position, bigBossBall, DataMaster.BombType.End);
                                }
                                else
                                {
                                    UIManager.getInstance.ShowReleaseEffect(destroyBall.BallType, destroyBall.transform.position, null, DataMaster.BombType.End);
                                }
                            }
                            else
                            {
                                UIManager.getInstance.ShowReleaseEffect(destroyBall.BallType, destroyBall.transform.position, null, DataMaster.BombType.End);
                            }
                        }

                        ShowSparkEffect(destroyBall.transform.position, destroyBall.BallType);

                        // isEnableRebornBall decides whether the killed ball is recycled through
                        // RebornBall or removed through DestroyBall.
                        if (isEnableRebornBall)
                            RebornBall(destroyBall, isEarnFeverTime);
                        else
                            DestroyBall(destroyBall, isEarnFeverTime);

                        balltBunddleCount++;
                    }
                    else
                    {
                        AttackJelly(destroyBall, true);
                    }
                    break;
            }
        }

        if (isEarnCoin)
        {
            AudioManager.getInstance.PlayGetCoinSE();
        }

        // Runs only while a live boss with bossHp above 0 exists. While the boss ball's own Hp is
        // above 0, only a bomb of the boss's BombType shows a 100, 200 or 300 popup (S, M, L) and,
        // for non-item bombs, a release effect aimed at the boss. The popup is display only, with
        // no AddScore call here. Once that Hp is 0, every blast sends a release effect to the
        // boss, and item bombs pass End as the bomb type.
        if (bossBall && bossHp > 0 && !bossBall.IsDead)
        {
            if (bossBall.Hp > 0)
            {
                if (thisBall.BombType == bossBall.BombType)
                {
                    switch (bossBall.BombType)
                    {
                        case DataMaster.BombType.BombS:
                            UIManager.getInstance.ShowScoreUpUI(bossBall.transform.position, 100);
                            break;
                        case DataMaster.BombType.BombM:
                            UIManager.getInstance.ShowScoreUpUI(bossBall.transform.position, 200);
                            break;
                        case DataMaster.BombType.BombL:
                            UIManager.getInstance.ShowScoreUpUI(bossBall.transform.position, 300);
                            break;
                    }

                    if (!thisBall.IsItemBomb())
                        UIManager.getInstance.ShowReleaseEffect(thisBall.BallType, thisBall.transform.position, bossBall, thisBall.BombType);
                }
            }
            else
            {
                UIManager.getInstance.ShowReleaseEffect(thisBall.BallType, thisBall.transform.position, bossBall, (thisBall.IsItemBomb()) ? DataMaster.BombType.End : thisBall.BombType);
            }
        }

        // Takes an explosion object from the pool for this bomb size and also pushes it onto that
        // size's effect stack. PlayBombEffect returns it to the pool after one second. Any other
        // BombType leaves bombEffect null, so no explosion plays.
        GameObject bombEffect = null;

        switch (thisBall.BombType)
        {
            case DataMaster.BombType.BombS:
                bombEffect = bombSPool.Pop();
                bombSEffectList.Push(bombEffect);
                break;
            case DataMaster.BombType.BombM:
                bombEffect = bombMPool.Pop();
                bombMEffectList.Push(bombEffect);
                break;
            case DataMaster.BombType.BombL:
                bombEffect = bombLPool.Pop();
                bombLEffectList.Push(bombEffect);
                break;
        }

        if (bombEffect)
        {
            bombEffect.transform.position = thisBall.transform.position;
            StartCoroutine(PlayBombEffect(bombEffect, thisBall.BombType));
        }

        // The bomb ball itself is removed only after the area loop. Only item bombs can be reborn,
        // and only when rebirth is enabled; every other bomb ball is destroyed.
        KillBall(thisBall);

        if (isEnableRebornBall && thisBall.IsItemBomb())
            RebornBall(thisBall, false);
        else
            DestroyBall(thisBall, false);

        AudioManager.getInstance.PlayBombSE(thisBall.BombType);

        if (!isTuturialMission)
        {
            // Each killed ball is worth 10. In combo mode with a combo above 1, the score grows by
            // 20% per combo step beyond the first; for example, 6 balls at combo 3 give 60 × 1.4 =
            // 84. A combo below 1 zeroes the score. Convert.ToInt32 rounds to the nearest integer,
            // with halves going to the even one.
            int score = balltBunddleCount * 10;
            if (isComboMode && !isStageClear)
            {
                if (comboCount > 1)
                    score = Convert.ToInt32(score * (1f + (comboCount - 1) * 0.2f));

                if (comboCount < 1)
                    score = 0;
            }
            AddScore(score);
            UIManager.getInstance.DrawScoreUpExpect(score, thisBall.transform.position);


            // rescueStarCount builds up over the round; GameClear adds it to the stored
            // TotalRescueStar.
            rescueStarCount += balltBunddleCount;

            if (balls.Count > 0)
            {
                foreach (KeyValuePair<DataMaster.BallType, int> entry in balls)
                {
                    ChangeGoalCount(entry.Key, entry.Value);
                }
            }

            // Goal checks run only while play is live, the stage is not yet cleared and fever is
            // off. Tutorial missions skip scoring and goals altogether.
            if (isPlayable && !isStageClear && !isFeverTime)
            {
                CheckCompleteGoal();
                CheckCompleteScoreGoal();
                CheckCompleteRockGoal();
                CheckCompleteJellyGoal();
                CheckCompleteClearStarGoal();
            }
        }

        // Hides the model of the bomb that was selected and sets the selection to End, so the next
        // pick starts with no bomb model showing.
        GetBombModel(selectBomb).gameObject.SetActive(false);
        selectBomb = DataMaster.BombType.End;

        // In a tutorial, a blast advances the tutorial only during the listed steps; any other
        // step is left where it is.
        if (isTuturialMission)
        {
            switch (tutorialStep)
            {
                case 2:
                case 4:
                case 5:
                case 10:
                case 11:
                case 12:
                case 13:
                case 14:
                case 15:
                case 16:
                case 17:
                case 18:
                case 30:
                case 31:
                case 32:
                    AddTutorialStep();
                    break;
            }
        }
    }

    /// <summary>
    /// Hands the coin amount to PlayerInfoManager.AddGold; with no argument it adds 1.
    /// </summary>
    void GetCoin(int count = 1)
    {
        PlayerInfoManager.getInstance.AddGold(count);
    }

    /// <summary>
    /// Waits one second of scaled game time, then returns the explosion object to the pool for its
    /// size. A type without a pool only deactivates the object.
    /// </summary>
    IEnumerator PlayBombEffect(GameObject bombEffect, DataMaster.BombType type)
    {
        if (!bombEffect)
            yield break;

        yield return new WaitForSeconds(1);

        switch (type)
        {
            case DataMaster.BombType.BombS:
                bombSPool.Push(bombEffect);
                break;
            case DataMaster.BombType.BombM:
                bombMPool.Push(bombEffect);
                break;
            case DataMaster.BombType.BombL:
                bombLPool.Push(bombEffect);
                break;
            default:
                bombEffect.gameObject.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// While the boss ball's own Hp is above 0, each bomb takes exactly 1 from that Hp and leaves
    /// bossHp unchanged. Once it is 0, bomb size sets the damage to bossHp: S deals 3, M deals 5,
    /// and L or End deal 10; any other type does nothing.
    /// </summary>
    public void HitBossBomb(DataMaster.BombType bombType)
    {
        if (!bossBall || (bossBall && bossBall.IsDead))
            return;
        else if (bossBall.Hp > 0)
        {
            AudioManager.getInstance.PlayIceShiledSE();
            bossBall.Damage(1);
            ShowBossHitBombEffect(bossBall);
            SetBossHpTarget(bossBall);
        }
        else
        {
            switch (bombType)
            {
                case DataMaster.BombType.BombS:
                    HitBoss(3);
                    break;
                case DataMaster.BombType.BombM:
                    HitBoss(5);
                    break;
                case DataMaster.BombType.BombL:
                case DataMaster.BombType.End:
                    HitBoss(10);
                    break;
            }
        }
    }

    /// <summary>
    /// Subtracts damage from bossHp, which can drop below 0. Hits above 1 damage use the bomb-hit
    /// effect and others use the normal one; a killing 1-damage hit also gets the bomb effect.
    /// DestroyBossBall runs its coroutine up to the first yield right away, so ChangeBossHpUI below
    /// then shows the final bossHp, even if negative.
    /// </summary>
    public void HitBoss(int damage)
    {
        if (!bossBall || (bossBall && bossBall.IsDead))
            return;

        bossHp -= damage;

        if (damage > 1)
            ShowBossHitBombEffect(bossBall);
        else
            ShowBossHitEffect(bossBall);

        AudioManager.getInstance.PlayBossHitSE();
        UIManager.getInstance.ShowBossDamage(bossBall, damage);
        bossBall.ShowBossDamageEffect();

        if (bossHp <= 0)
        {
            if (damage <= 1)
                ShowBossHitBombEffect(bossBall);

            DestroyBossBall();
        }

        ChangeBossHpUI(bossHp);
        UIManager.getInstance.SetBosssGoalUI(leftBoss, bossHp);
    }

    /// <summary>
    /// Damage is applied later by PlayHitBigBossBall, not at the time of the call.
    /// </summary>
    public void HitBigBoss(Ball ball)
    {
        if (!ball || !bigBossBall || (bigBossBall && bigBossBall.IsDead))
            return;

        StartCoroutine(PlayHitBigBossBall(ball));
    }

    IEnumerator PlayHitBigBossBall(Ball ball)
    {
        if (!ball || !bigBossBall || (bigBossBall && bigBossBall.IsDead))
            yield break;

        // After 0.8 seconds the ball's x is checked again against the ±1.5 window, and a ball that
        // has moved out of it does no damage.
        yield return new WaitForSeconds(0.8f);

        if (bigBossBall.transform.position.x - 1.5f > ball.transform.position.x || bigBossBall.transform.position.x + 1.5f < ball.transform.position.x)
            yield break;

        // Each accepted hit removes exactly 1 big-boss Hp, whatever bomb caused it.
        bigBossHp--;
        AudioManager.getInstance.PlayBossHitSE();
        bigBossBall.ShowBigBossDamageEffect();

        ShowRockHitEffect(bigBossBall);

        if (bigBossHp <= 0)
        {
            DestroyBigBossBall();
        }

        // A zero maximum is raised to 1 so the ratio never divides by zero. Normally the bar shows
        // hp over max; for example, 3 of 10 gives 0.3.
        if (bigBossHpMax == 0) bigBossHpMax = 1;
        UIManager.getInstance.SetBigBossHpUI(Convert.ToSingle(bigBossHp) / Convert.ToSingle(bigBossHpMax));
    }

    void DestroyBigBossBall()
    {
        StartCoroutine(PlayDestroyBigBossBall());
    }

    /// <summary>
    /// Kills the big boss, waits one frame, then deactivates it rather than destroying it. Setting
    /// isClearBigBossGoal also stops Bomb from aiming kills at the big boss.
    /// </summary>
    IEnumerator PlayDestroyBigBossBall()
    {
        if (!bigBossBall)
            yield break;

        KillBall(bigBossBall);

        yield return new WaitForSeconds(0);
        bigBossBall.gameObject.SetActive(false);
        isClearBigBossGoal = true;

        UIManager.getInstance.SetActiveBigBossHpFrame(false);
        CheckCompleteAllGoal();
    }

    void DestroyBossBall()
    {
        StartCoroutine(PlayDestroyBossBall());
    }

    /// <summary>
    /// Grants 500 points, waits one frame, then destroys the boss and nulls bossBall, so HitBoss
    /// and HitBossBomb ignore hits until a new boss appears. If bosses remain, bossHp is loaded
    /// from DBManager for the current stage, step and missionStep, and a fresh boss ball is added
    /// to ballList. Otherwise the boss goal is marked clear.
    /// </summary>
    IEnumerator PlayDestroyBossBall()
    {
        if (!bossBall)
            yield break;

        KillBall(bossBall);
        AddScore(500);

        UIManager.getInstance.ShowScoreUpUI(bossBall.transform.position, 500);

        yield return new WaitForSeconds(0);
        DestroyBall(bossBall, false);
        bossBall = null;

        UIManager.getInstance.SetTargetBossCount(leftBoss);

        if (leftBoss > 0)
        {
            bossHp = DBManager.getInstance.GetBossHp(PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum, missionStep);
            ChangeBossHpUI(bossHp);
            ballList.Add(CreateBossBall());
        }
        else
        {
            isClearBossGoal = true;
            ResetBossHpUI();
            CheckCompleteAllGoal();
        }
    }

    /// <summary>
    /// Restores normal time scale and stops every coroutine on this behaviour, including the timers
    /// and ComboCounter, before rebuilding UI and stage info. Five stage and step pairs restart
    /// through their tutorial coroutine (stage 3 step 4 runs PlayTutorial4); all others go through
    /// StartProcess.
    /// </summary>
    void Retry()
    {
        Time.timeScale = 1f;
        StopAllCoroutines();
        ResetMissionStepUI();

        UIManager.getInstance.Init();

        PlayerInfoManager.getInstance.InitStageInfo(PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum);
        isTuturialMission = false;
        UIManager.getInstance.SetActiveForceButton(true);

         if (PlayerInfoManager.getInstance.StageNum == 1 && PlayerInfoManager.getInstance.StepNum == 1)
             StartCoroutine(PlayTutorial1());
         else if (PlayerInfoManager.getInstance.StageNum == 2 && PlayerInfoManager.getInstance.StepNum == 6)
             StartCoroutine(PlayTutorial12());
         else if (PlayerInfoManager.getInstance.StageNum == 3 && PlayerInfoManager.getInstance.StepNum == 4)
             StartCoroutine(PlayTutorial4());
         else if (PlayerInfoManager.getInstance.StageNum == 7 && PlayerInfoManager.getInstance.StepNum == 1)
             StartCoroutine(PlayTutorial16());
         else if (PlayerInfoManager.getInstance.StageNum == 11 && PlayerInfoManager.getInstance.StepNum == 1)
             StartCoroutine(PlayTutorial3());
        else
            StartCoroutine(StartProcess());
    }

    /// <summary>
    /// The event name is the stage, "CH", the step and "CO"; for example, stage 3 step 2 gives
    /// "3CH2CO". That name is used as category, action, label and screen name.
    /// </summary>
    public void Continue()
    {
        Time.timeScale = 1f;

		string analyticsLogLevel = string.Format("{0}CH{1}CO", PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum);
		AnalyticsManager.getInstance.googleAnalytics.LogEvent(analyticsLogLevel, analyticsLogLevel, analyticsLogLevel, 1);
		AnalyticsManager.getInstance.googleAnalytics.LogScreen(analyticsLogLevel);

        StartCoroutine(PlayContinue());
    }

    /// <summary>
    /// Grants 20 more time or 5 more turns depending on the limit type, waits one second, then
    /// turns play back on and restarts the time and score counters.
    /// </summary>
    IEnumerator PlayContinue()
    {
        UIManager.getInstance.HideGameContinueUI();
        UIManager.getInstance.SetActiveAllBlackFrame(false);

        if (limitType == DataMaster.LimitType.Time)
        {
            leftTime = 20;
            UIManager.getInstance.DrawTimeCount(leftTime);
            UIManager.getInstance.ShowStartUI(1);
        }
        else if (limitType == DataMaster.LimitType.Turn)
        {
            leftTurn = 5;
            UIManager.getInstance.DrawLeftTurn(leftTurn);
        }

        yield return new WaitForSeconds(1);

        if (limitType == DataMaster.LimitType.Turn)
        {
            UIManager.getInstance.ShowStartUI(0);
        }

        isPlayable = true;
        isGameMode = true;
        UIManager.getInstance.SetActiveForceButtonEffect(false);

        StartCoroutine(TimeCounter());
        StartCoroutine(ScoreCounter());

        ResetFindMatchWaitTime();
        // The combo resumes at one below the saved comboCountTemp, with the timer set to 80 for
        // stages up to 15 and 40 after.
        if (isComboMode && comboCountTemp > 0)
        {
            comboCount = comboCountTemp - 1;
            comboTimeCounter = (PlayerInfoManager.getInstance.StageNum <= 15) ? 80 : 40;
            StopCoroutine("ComboCounter");
            StartCoroutine("ComboCounter");
        }

        PlayGameMusic();

        // All goals are checked again as soon as play resumes.
        CheckCompleteAllGoal();

        // Half a second later the boss goal display is redrawn, but only if a boss ball exists.
        yield return new WaitForSeconds(0.5f);
        if (bossBall)
            UIManager.getInstance.SetBosssGoalUI(leftBoss, bossHp);
    }

    /// <summary>
    /// Raises missionStep, which selects the limit and boss Hp values that DBManager returns in
    /// ResetTurn, ResetTimer and PlayDestroyBossBall. It lifts any remaining time or turns to at
    /// least 1. The restart then follows Retry, but calls UnMarkAll instead of ResetMissionStepUI
    /// and skips InitStageInfo.
    /// </summary>
    void NextMission()
    {
        missionStep++;

        if (leftTime <= 0)
            leftTime = 1;

        if (leftTurn <= 0)
            leftTurn = 1;

        Time.timeScale = 1f;
        StopAllCoroutines();
        UnMarkAll();

        UIManager.getInstance.Init();

        isTuturialMission = false;
        UIManager.getInstance.SetActiveForceButton(true);

         if (PlayerInfoManager.getInstance.StageNum == 1 && PlayerInfoManager.getInstance.StepNum == 1)
             StartCoroutine(PlayTutorial1());
         else if (PlayerInfoManager.getInstance.StageNum == 2 && PlayerInfoManager.getInstance.StepNum == 6)
             StartCoroutine(PlayTutorial12());
         else if (PlayerInfoManager.getInstance.StageNum == 3 && PlayerInfoManager.getInstance.StepNum == 4)
             StartCoroutine(PlayTutorial4());
         else if (PlayerInfoManager.getInstance.StageNum == 7 && PlayerInfoManager.getInstance.StepNum == 1)
             StartCoroutine(PlayTutorial16());
         else if (PlayerInfoManager.getInstance.StageNum == 11 && PlayerInfoManager.getInstance.StepNum == 1)
             StartCoroutine(PlayTutorial3());
        else
            StartCoroutine(StartProcess());
    }

    /// <summary>
    /// Waits half a second and then ends without doing anything else.
    /// </summary>
    IEnumerator PlayNextMission()
    {
        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Time-limited stages play the time BGM unless Combo is one of the goals, in which case no
    /// music is started here; every other limit type plays the turn BGM.
    /// </summary>
    public void PlayGameMusic()
    {
        if (limitType == DataMaster.LimitType.Time)
        {
			if(!goalTypes.Contains(DataMaster.GoalType.Combo))
            	AudioManager.getInstance.PlayMainBgmTime();
        }
        else
        {
            AudioManager.getInstance.PlayMainBgmTurn();
        }
    }

    /// <summary>
    /// Limit types other than Time and Turn reset nothing.
    /// </summary>
    void ResetGameLimiter()
    {
        if (limitType == DataMaster.LimitType.Time)
            ResetTimer();
        else if (limitType == DataMaster.LimitType.Turn)
            ResetTurn();
    }

    /// <summary>
    /// The base turn count comes from DBManager for this stage, step and missionStep. Stages 1–20
    /// get 5 extra turns and all others 3; for example, a base of 15 at stage 10 gives 20 turns.
    /// </summary>
    void ResetTurn()
    {
        leftTurn = leftTurnMax = DBManager.getInstance.GetLimitValue(PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum, missionStep);
        if (PlayerInfoManager.getInstance.StageNum > 0 && PlayerInfoManager.getInstance.StageNum < 21)
            leftTurnMax += 5; // HINT: 폭탄 투입 5회 증가
        else
            leftTurnMax += 3;
        leftTurn = leftTurnMax;
        UIManager.getInstance.DrawLeftTurn(leftTurn);
    }

    /// <summary>
    /// The base time comes from DBManager. Stages 1–15 add 30 and stages 16–25 add 10, while any
    /// other stage keeps the base; for example, a base of 60 at stage 20 gives 70.
    /// </summary>
    void ResetTimer()
    {
        leftTime = leftTimeMax = DBManager.getInstance.GetLimitValue(PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum, missionStep);
        if (PlayerInfoManager.getInstance.StageNum > 0 && PlayerInfoManager.getInstance.StageNum < 16)
            leftTimeMax += 30;
        else if (PlayerInfoManager.getInstance.StageNum >= 16 && PlayerInfoManager.getInstance.StageNum < 26)
            leftTimeMax += 10;

        leftTime = leftTimeMax;
        UIManager.getInstance.DrawTimeCount(leftTime);
    }

    void GameSetReady()
    {
        StartCoroutine(PlayGameSetReady());
    }

    /// <summary>
    /// Stops input and clears marks and chain effects first. If fever is running, it is ended with
    /// the time-up sound and text, followed by a one-second pause before the fever counter is
    /// hidden. A cleared stage then goes to ClearAllBombPlay, and any other outcome goes to
    /// GameOver.
    /// </summary>
    IEnumerator PlayGameSetReady()
    {
        isPlayable = false;
        UnMarkAll();
        UIManager.getInstance.ClearChainEffect();

        UIManager.getInstance.SetActiveBlackFrame(true);
        UIManager.getInstance.SetActiveForceButtonEffect(false);

        if (isFeverTime)
        {
            isFeverTime = false;
            UIManager.getInstance.SetActiveFeverHand(false);

            AudioManager.getInstance.StopBgm();
            AudioManager.getInstance.PlayTimeUpSE();
            UIManager.getInstance.SetTimeUpTextAnim();
            aniPokkiTime.gameObject.SetActive(false);
            yield return new WaitForSeconds(1f);
            UIManager.getInstance.SetActiveFeverCountUI(false);
        }
        UIManager.getInstance.SetActiveTimeUpText(false);

        if (isStageClear)
        {
            aniPokkiTime.gameObject.SetActive(false);
            StartCoroutine(ClearAllBombPlay());
        }
        else
        {
            GameOver();
        }

        yield return null;
    }

    /// <summary>
    /// Logs "{stage}CH{step}FA" as in Continue. A failCount below 3 is raised by one and saved
    /// under "FailCount", and a value above 3 is saved as 3. After this call failCount is at most
    /// 3.
    /// </summary>
    void GameOver()
    {
		string analyticsLogLevel = string.Format("{0}CH{1}FA", PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum);
		AnalyticsManager.getInstance.googleAnalytics.LogEvent(analyticsLogLevel, analyticsLogLevel, analyticsLogLevel, 1);
		AnalyticsManager.getInstance.googleAnalytics.LogScreen(analyticsLogLevel);

        if (failCount < 3)
        {
            failCount++;
            PlayerPrefs.SetInt("FailCount", failCount);
            PlayerPrefs.Save();
        }
        else if(failCount > 3)
        {
            failCount = 3;
            PlayerPrefs.SetInt("FailCount", failCount);
            PlayerPrefs.Save();
        }
        StartCoroutine(PlayGameOver());
    }

    /// <summary>
    /// While retryCount is above -1 the continue offer is shown. Otherwise the fail path clears
    /// score, release, destroy and bomb effects, hides the physics frames, loads the end-game ad
    /// and shows the game-over screen. WaitForSecondsRealtime ignores time scale, so these waits
    /// end even when the game is paused.
    /// </summary>
    IEnumerator PlayGameOver()
    {
        isGameMode = false;

        AudioManager.getInstance.StopBgm();
        UIManager.getInstance.SetActiveAllBlackFrame(false);
        UIManager.getInstance.SetActiveBlackFrame(true);

        if (retryCount > -1)
        {
            AudioManager.getInstance.PlayContinueBgm();
            yield return new WaitForSecondsRealtime(0);
            UIManager.getInstance.ShowGameContinueUI(limitType);
        }
        else
        {
            AudioManager.getInstance.PlayFailBgm();

            UIManager.getInstance.ClearAllScoreUI();
            UIManager.getInstance.ClearAllReleaseEffect();
            ClearAllDestroyEffect();
            ClearAllBombEffect();
            objPhysicFrames.SetActive(false);
            yield return new WaitForSecondsRealtime(0);
            MenuManager.getInstance.LoadEndGameAd();
            UIManager.getInstance.ShowGameOverUI();
        }
    }

    /// <summary>
    /// Stages 98 and above only play the rank result effect and skip the rewards below. Both paths
    /// still log stage 1 clears and call SaveGameData.
    /// </summary>
    void GameClear()
    {
        isGameMode = false;

        UIManager.getInstance.ClearAllScoreUI();
        UIManager.getInstance.ClearAllReleaseEffect();
        ClearAllDestroyEffect();
        ClearAllBombEffect();

        if (PlayerInfoManager.getInstance.StageNum >= 98)
        {
            StartCoroutine(PlayRankGameResultEffect());
        }
        else
        {
            // Achievements 1–5 unlock on clearing five fixed stage and step pairs.
            if (PlayerInfoManager.getInstance.StageNum == 1 && PlayerInfoManager.getInstance.StepNum == 4)
            {
                GPGManager.getInstance.OnUnlockAchievement(1);
            }
            else if (PlayerInfoManager.getInstance.StageNum == 5 && PlayerInfoManager.getInstance.StepNum == 11)
            {
                GPGManager.getInstance.OnUnlockAchievement(2);
            }
            else if (PlayerInfoManager.getInstance.StageNum == 10 && PlayerInfoManager.getInstance.StepNum == 10)
            {
                GPGManager.getInstance.OnUnlockAchievement(3);
            }
            else if (PlayerInfoManager.getInstance.StageNum == 15 && PlayerInfoManager.getInstance.StepNum == 10)
            {
                GPGManager.getInstance.OnUnlockAchievement(4);
            }
            else if (PlayerInfoManager.getInstance.StageNum == 20 && PlayerInfoManager.getInstance.StepNum == 10)
            {
                GPGManager.getInstance.OnUnlockAchievement(5);
            }

            int totalRescueStar = PlayerPrefs.GetInt("TotalRescueStar", 0);
            // A negative stored total is left as is. Otherwise only the highest rescue threshold
            // reached is unlocked on each clear; for example, a total of 1200 unlocks 8.
            if (totalRescueStar >= 0)
            {
                totalRescueStar += rescueStarCount;
                PlayerPrefs.SetInt("TotalRescueStar", totalRescueStar);

                if (totalRescueStar >= 50000)
                    GPGManager.getInstance.OnUnlockAchievement(17);
                else if (totalRescueStar >= 10000)
                    GPGManager.getInstance.OnUnlockAchievement(10);
                else if (totalRescueStar >= 5000)
                    GPGManager.getInstance.OnUnlockAchievement(9);
                else if (totalRescueStar >= 1000)
                    GPGManager.getInstance.OnUnlockAchievement(8);
                else if (totalRescueStar >= 500)
                    GPGManager.getInstance.OnUnlockAchievement(7);
                else if (totalRescueStar >= 100)
                    GPGManager.getInstance.OnUnlockAchievement(6);
            }

            int stageNum = PlayerInfoManager.getInstance.StageNum;

            // The rank stage record and its leaderboard entry are updated only when this stage is
            // higher than the recorded maximum.
            if (stageNum > PlayerInfoManager.getInstance.RankMaxStage)
            {
                PlayerPrefs.SetInt("RankStageMax", stageNum);
                PlayerInfoManager.getInstance.SetRankMaxStage(stageNum);
                GPGManager.getInstance.AddScoreToLeaderBoardRankStage(stageNum);
            }

            UIManager.getInstance.SetActiveAllBlackFrame(true);

            // Coins are paid only on a new stage clear and grow with feverCount in bands. For
            // example, 95 gives 10 + round(15 × 0.33) = 15, 135 gives 45, anything above 140 is
            // capped at 50, and 0 or less gives 0.
            if (isNewStageClear)
            {
                if (feverCount > 140)
                    getCoin = 50;
                else if (feverCount > 130)
                    getCoin = 40 + (feverCount - 130);
                else if (feverCount > 120)
                    getCoin = 30 + (feverCount - 120);
                else if (feverCount > 110)
                    getCoin = 20 + (feverCount - 110);
                else if (feverCount > 80)
                    getCoin = 10 + Convert.ToInt32((feverCount - 80) * 0.33f);
                else if (feverCount > 50)
                    getCoin = 7 + Convert.ToInt32((feverCount - 50) * 0.1f);
                else if (feverCount > 20)
                    getCoin = 4 + Convert.ToInt32((feverCount - 20) * 0.06f);
                else if (feverCount > 0)
                    getCoin = 2 + Convert.ToInt32(feverCount * 0.04f);
                else
                    getCoin = 0;
            }
            else
            {
                getCoin = 0;
            }

            GetCoin(getCoin);

            // The star count already stored for this stage's key goes to the clear screen
            // alongside the count computed from scoreMax.
            int tempStarCount = PlayerPrefs.GetInt("Stage_" + PlayerInfoManager.getInstance.GetStageKey() + "_Star", 0);
            int currentStarCount = PlayerInfoManager.getInstance.GetStarNum(scoreMax);

            UIManager.getInstance.ShowStageClearUI(PlayerInfoManager.getInstance.Score, scoreMax, getCoin, currentStarCount, tempStarCount);
            PlayerInfoManager.getInstance.ShowHeartUI();

            objMissionClearEffect.SetActive(true);
            AudioManager.getInstance.PlayWinBgm();

            PlayerPrefs.Save();
        }

        if (PlayerInfoManager.getInstance.StageNum == 1)
        {
            // Only stage 1 logs an event named "{stage}_{step}missionclear".
            string analyticsLogLevel = string.Format("{0}_{1}missionclear", PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum);
            AnalyticsManager.getInstance.googleAnalytics.LogEvent(analyticsLogLevel, analyticsLogLevel, analyticsLogLevel, 1);
            AnalyticsManager.getInstance.googleAnalytics.LogScreen(analyticsLogLevel);
        }

        SaveGameData();
    }

    /// <summary>
    /// For each rank mode, a new best is stored in PlayerPrefs, PlayerInfoManager, GameProgress
    /// under key (99, n) with n from 1 to 5, and the leaderboard. Survive compares levels instead
    /// of scores, but its achievement still tests Score ≥ 5000. Turn, Time and Survive unlock 14,
    /// 15 and 16 at that score, while Over and Combo unlock none. PlayerPrefs is saved once at the
    /// end for every mode.
    /// </summary>
    void SaveLocalRankGameData()
    {
        switch (rankGameType)
        {
            case DataMaster.RankGameType.Turn:
                if (PlayerInfoManager.getInstance.Score > PlayerInfoManager.getInstance.RankGameTurnMaxScore)
                {
                    PlayerPrefs.SetInt("RankTurnMaxScore", PlayerInfoManager.getInstance.Score);
                    PlayerInfoManager.getInstance.SetRankTurnMaxScore(PlayerInfoManager.getInstance.Score);

                    GameProgress.getInstance.InputData(GameProgress.getInstance.GetStageKey(99, 1), PlayerInfoManager.getInstance.Score);
                    GPGManager.getInstance.AddScoreToLeaderBoardRankTurn(PlayerInfoManager.getInstance.Score);
                }

                if (PlayerInfoManager.getInstance.Score >= 5000)
                    GPGManager.getInstance.OnUnlockAchievement(14);
                break;
            case DataMaster.RankGameType.Time:
                if (PlayerInfoManager.getInstance.Score > PlayerInfoManager.getInstance.RankGameTimeMaxScore)
                {
                    PlayerPrefs.SetInt("RankTimeMaxScore", PlayerInfoManager.getInstance.Score);
                    PlayerInfoManager.getInstance.SetRankTimeMaxScore(PlayerInfoManager.getInstance.Score);

                    GameProgress.getInstance.InputData(GameProgress.getInstance.GetStageKey(99, 2), PlayerInfoManager.getInstance.Score);
                    GPGManager.getInstance.AddScoreToLeaderBoardRankTime(PlayerInfoManager.getInstance.Score);
                }

                if (PlayerInfoManager.getInstance.Score >= 5000)
                    GPGManager.getInstance.OnUnlockAchievement(15);
                break;
            case DataMaster.RankGameType.Survive:
                if (PlayerInfoManager.getInstance.RankGameSurviveLevel > PlayerInfoManager.getInstance.RankGameSurvivalMaxLevel)
                {
                    PlayerPrefs.SetInt("RankSurviveMaxLevel", PlayerInfoManager.getInstance.RankGameSurviveLevel);
                    PlayerInfoManager.getInstance.SetRankSurviveLevelMax(PlayerInfoManager.getInstance.RankGameSurviveLevel);

                    GameProgress.getInstance.InputData(GameProgress.getInstance.GetStageKey(99, 3), PlayerInfoManager.getInstance.RankGameSurviveLevel);
                    GPGManager.getInstance.AddLevelToLeaderBoardRankLevel(PlayerInfoManager.getInstance.RankGameSurviveLevel);
                }

                if (PlayerInfoManager.getInstance.Score >= 5000)
                    GPGManager.getInstance.OnUnlockAchievement(16);
                break;
            case DataMaster.RankGameType.Over:
                if (PlayerInfoManager.getInstance.Score > PlayerInfoManager.getInstance.RankGameOverMaxScore)
                {
                    PlayerPrefs.SetInt("RankOverMaxScore", PlayerInfoManager.getInstance.Score);
                    PlayerInfoManager.getInstance.SetRankOverMaxScore(PlayerInfoManager.getInstance.Score);

                    GameProgress.getInstance.InputData(GameProgress.getInstance.GetStageKey(99, 4), PlayerInfoManager.getInstance.Score);
                    GPGManager.getInstance.AddLevelToLeaderBoardRankLink(PlayerInfoManager.getInstance.Score);
                }
                break;
            case DataMaster.RankGameType.Combo:
                if (PlayerInfoManager.getInstance.Score > PlayerInfoManager.getInstance.RankGameComboMaxScore)
                {
                    PlayerPrefs.SetInt("RankComboMaxScore", PlayerInfoManager.getInstance.Score);
                    PlayerInfoManager.getInstance.SetRankComboMaxScore(PlayerInfoManager.getInstance.Score);

                    GameProgress.getInstance.InputData(GameProgress.getInstance.GetStageKey(99, 5), PlayerInfoManager.getInstance.Score);
                    GPGManager.getInstance.AddLevelToLeaderBoardRankCombo(PlayerInfoManager.getInstance.Score);
                }
                break;
        }
        PlayerPrefs.Save();
    }
}
