/*
 * Tracks the per-stage goal counters, mirrors them on the UI, and ends the stage once every goal
 * flag is set. StartGame resets the mission step and picks the rank mode from StageNum and StepNum
 * (StageNum 98 or 99 with StepNum 1 to 5). It then launches a tutorial coroutine or StartProcess.
 * Init and its Reset helpers reload every counter from DBManager, keyed by StageNum, StepNum and
 * missionStep, and redraw the matching UI. The Change methods lower counters as play goes on. Each
 * CheckComplete method sets its flag once and calls CheckCompleteAllGoal, which calls StageClear
 * or FinishRankGame. InitVariable pre-sets the flag of every absent goal type, so only goals the
 * stage actually has can hold the stage open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class GameMaster : MonoBehaviour
{
    #region status
    /// <summary>
    /// Subtracts value only while leftOver is positive, then clamps at zero. For example, leftOver
    /// 1 with value 3 gives -2 and then 0. Unlike the other Change methods, it pushes nothing to
    /// the UI.
    /// </summary>
    private void ChangeOverGoalCount(int value = 1)
    {
        if (leftOver > 0)
        {
            leftOver -= value;
        }

        if (leftOver < 0)
        {
            leftOver = 0;
        }   
    }

    /// <summary>
    /// Shows the points still needed: scoreGoal minus the current Score. Nothing clamps the
    /// difference, so a score of 5200 against a goal of 5000 passes -200 to SetTargetScore.
    /// </summary>
    private void ChangeScoreGoalCount()
    {
        UIManager.getInstance.SetTargetScore(this.scoreGoal - PlayerInfoManager.getInstance.Score);
    }

    /// <summary>
    /// Same decrement-and-clamp pattern as the over counter, but it also sends the clamped rock
    /// count to the UI. CheckCompleteRockGoal treats zero as done.
    /// </summary>
    private void ChangeRockGoalCount(int value = 1)
    {
        if (rockGoalCount > 0)
        {
            rockGoalCount -= value;
        }

        if (rockGoalCount < 0)
        {
            rockGoalCount = 0;
        }

        UIManager.getInstance.ChangeRockGoalCount(rockGoalCount);
    }

    /// <summary>
    /// Jelly version of the decrement-and-clamp pattern. The UI always receives a value of zero or
    /// more.
    /// </summary>
    private void ChangeJellyGoalCount(int value = 1)
    {
        if (jellyGoalCount > 0)
        {
            jellyGoalCount -= value;
        }

        if (jellyGoalCount < 0)
        {
            jellyGoalCount = 0;
        }
        
        UIManager.getInstance.ChangeJellyGoalCount(jellyGoalCount);        
    }

    /// <summary>
    /// Drop version of the decrement-and-clamp pattern. Only dropGoalCount changes;
    /// dropGoalCountMax and dropGoalCountAll keep their reset values.
    /// </summary>
    private void ChangeDropGoalCount(int value = 1)
    {
        if (dropGoalCount > 0)
        {
            dropGoalCount -= value;
        }

        if (dropGoalCount < 0)
        {
            dropGoalCount = 0;
        }
        
        UIManager.getInstance.ChangeDropGoalCount(dropGoalCount);        
    }

    /// <summary>
    /// UFO version of the pattern, working on leftUFO. That counter starts as the sum of the
    /// per-type UFO goals set in ResetUFOCount.
    /// </summary>
    private void ChangeUFOGoalCount(int value = 1)
    {
        if (leftUFO > 0)
        {
            leftUFO -= value;
        }

        if (leftUFO < 0)
        {
            leftUFO = 0;
        }

        UIManager.getInstance.ChangeUFOGoalCount(leftUFO);
    }

    /// <summary>
    /// Splits hp into a tens digit and a ones digit, each used as an index into countSprites, so
    /// both are held to 0..9. For hp 37 the digits are 3 and 7. For hp 125 the tens digit is 12,
    /// clamped to 9, with ones 5, so 95 is shown. For hp -7 the tens digit truncates to 0 and -7 %
    /// 10 is -7, clamped to 0.
    /// </summary>
    private void ChangeBossHpUI(int hp)
    {
        int ten = Convert.ToInt32(Math.Truncate(Convert.ToDouble(hp * 0.1f))), one = hp % 10;
        if (ten > 9)
        {
            ten = 9;
        }
        else if (ten < 0)
            ten = 0;

        if (one > 9)
        {
            one = 9;
            
        }
        else if (one < 0)
        {
            one = 0;
        }
        spriteBossHPTen.sprite = ResourceManager.getInstance.countSprites[ten];
        spriteBossHPOne.sprite = ResourceManager.getInstance.countSprites[one];
    }

    /// <summary>
    /// Draws a UFO's hit points on the sprite pair chosen by its BallNum. It returns early for a
    /// null or destroyed ball, or when BallNum is past the tens array. The ones array is indexed
    /// with the same BallNum, so it must be at least as long as the tens array. The digits are
    /// derived and clamped exactly as in ChangeBossHpUI.
    /// </summary>
    private void ChangeUFOHpUI(Ball ufoBall)
    {
        if (!ufoBall)
        {
            return;
        }

        if (ufoBall.BallNum >= spriteUFOHPTens.Length)
        {
            return;
        }

        int ten = Convert.ToInt32(Math.Truncate(Convert.ToDouble(ufoBall.Hp * 0.1f))), one = ufoBall.Hp % 10;
        if (ten > 9)
        {
            ten = 9;
        }
        else if (ten < 0)
            ten = 0;

        if (one > 9)
        {
            one = 9;
            
        }
        else if (one < 0)
        {
            one = 0;
        }

        // The tens sprite is hidden when that digit is 0, so Hp 8 shows a single 8 and not 08.
        spriteUFOHPTens[ufoBall.BallNum].gameObject.SetActive(ten != 0);
        if (ten != 0)
        {
            spriteUFOHPTens[ufoBall.BallNum].sprite = ResourceManager.getInstance.countSprites[ten];
        }
        spriteUFOHPOnes[ufoBall.BallNum].sprite = ResourceManager.getInstance.countSprites[one];
        // With one digit, the ones sprite sits centred at (0, -0.2). With two digits, it moves
        // right to (0.08, -0.2) to sit beside the tens sprite.
        spriteUFOHPOnes[ufoBall.BallNum].transform.localPosition = ten == 0 ? Vector2.down * 0.2f : new Vector2(0.08f, -0.2f);
    }
    #endregion



    #region score
    /// <summary>
    /// Sets scoreMax, the top of the score bar, and shows the star markers only in the default
    /// branch. The default branch covers every non-rank stage, because StartGame leaves
    /// rankGameType at End for them.
    /// </summary>
    private void RefreshMaxScoreUI()
    {
        switch (rankGameType)
        {
            case DataMaster.RankGameType.Turn:
                scoreMax = PlayerInfoManager.getInstance.RankGameTurnMaxScore;
                UIManager.getInstance.ShowScoreBarStar(false);
                break;
            case DataMaster.RankGameType.Time:
                scoreMax = PlayerInfoManager.getInstance.RankGameTimeMaxScore;
                UIManager.getInstance.ShowScoreBarStar(false);
                break;
            case DataMaster.RankGameType.Survive:
                // This branch writes to PlayerInfoManager, so each call restarts survive progress
                // at level 1 and score 250, not just the display. ResetBestScoreCount later shows
                // these stored values.
                PlayerInfoManager.getInstance.SetRankSurviveLevel(1);
                
                PlayerInfoManager.getInstance.SetRankSurviveScore(250);

                scoreMax = 250;
                UIManager.getInstance.ShowScoreBarStar(false);
                break;
            case DataMaster.RankGameType.Over:                
                scoreMax = PlayerInfoManager.getInstance.RankGameOverMaxScore;
                UIManager.getInstance.ShowScoreBarStar(false);
                break;
            case DataMaster.RankGameType.Combo:                
                scoreMax = PlayerInfoManager.getInstance.RankGameComboMaxScore;
                UIManager.getInstance.ShowScoreBarStar(false);
                break;
            default:
                // Normal stages read their bar maximum from the database for the current stage,
                // step and mission step.
                scoreMax = DBManager.getInstance.GetMaxScore(PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum, missionStep);
                UIManager.getInstance.ShowScoreBarStar(true);
                break;
        }        
        
        UIManager.getInstance.SetMaxScore(this.scoreMax);
    }

    /// <summary>
    /// The scoreGoal read here is the value that CheckCompleteScoreGoal compares Score against and
    /// that ChangeScoreGoalCount subtracts from.
    /// </summary>
    private void RefreshTargetScoreUI()
    {
        scoreGoal = DBManager.getInstance.GetGoalScore(PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum, missionStep);                 
        UIManager.getInstance.SetTargetScore(this.scoreGoal);
    }

    /// <summary>
    /// CheckCompleteComboGoal compares comboCount against this maximum. If a stage with a combo
    /// goal has a maximum of 0, the first check passes at once, since comboCount starts at 0.
    /// </summary>
    private void ResetTargetCombo()
    {
        comboGoalCountMax = DBManager.getInstance.GetComboGoalCount(PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum, missionStep); ;
        UIManager.getInstance.SetTargetComboCount(comboGoalCountMax);                
    }
    #endregion

    #region goals
    /// <summary>
    /// starGoalCounts holds the remaining count per ball type. The goal is met when no type with a
    /// positive maximum still has a positive remainder. isGoaled is overwritten on each pass, but
    /// the loop stops at the first unmet type, so a true result means every entry passed. An empty
    /// array counts as met.
    /// </summary>
    private void CheckCompleteGoal()
    {
        if (isClearStarGoal)
        {
            return;
        }
        
        bool isGoaled = true;

        for (int i = 0; i < starGoalCounts.Length; ++i)
        {
            isGoaled = !((starGoalCountsMax[i] > 0) && (starGoalCounts[i] > 0));

            if (!isGoaled)
            {
                break;
            }
        }

        if (isGoaled)
        {
            isClearStarGoal = true;            
            CheckCompleteAllGoal();
        }

    }

    /// <summary>
    /// Same rule as the star goal, applied to the per-bomb-type counters filled by
    /// ResetBombTargetCount. Types whose maximum is 0 never block it.
    /// </summary>
    private void CheckCompleteBombGoal()
    {
        if (isClearSpecialGoal)
        {
            return;
        }

        bool isGoaled = true;

        for (int i = 0; i < bombGoalCounts.Length; ++i)
        {
            isGoaled = !((bombGoalCountsMax[i] > 0) && (bombGoalCounts[i] > 0));

            if (!isGoaled)
            {
                break;
            }
        }

        if (isGoaled)
        {
            isClearSpecialGoal = true;            
            CheckCompleteAllGoal();
        }
    }

    /// <summary>
    /// Uses &gt;=, so reaching the goal exactly counts. For example, Score 5000 against scoreGoal
    /// 5000 clears it. The flag then stays set until InitVariable runs again.
    /// </summary>
    private void CheckCompleteScoreGoal()
    {
        if (isClearScoreGoal)
        {
            return;
        }

        if (PlayerInfoManager.getInstance.Score >= scoreGoal)
        {
            isClearScoreGoal = true;
            UIManager.getInstance.SetClearScoreGoalUI();
            CheckCompleteAllGoal();
        }
    }

    /// <summary>
    /// Zero or below clears the goal. The flag guard keeps the UI call and CheckCompleteAllGoal to
    /// one call per stage reset.
    /// </summary>
    private void CheckCompleteRockGoal()
    {
        if (isClearRockGoal)
        {
            return;
        }

        if (rockGoalCount <= 0)
        {
            isClearRockGoal = true;
            UIManager.getInstance.SetClearScoreGoalUI();
            CheckCompleteAllGoal();
        }
    }

    /// <summary>
    /// Same threshold check as the rock goal, applied to jellyGoalCount.
    /// </summary>
    private void CheckCompleteJellyGoal()
    {
        if (isClearJellyGoal)
        {
            return;
        }

        if (jellyGoalCount <= 0)
        {
            isClearJellyGoal = true;
            UIManager.getInstance.SetClearScoreGoalUI();
            CheckCompleteAllGoal();
        }
    }

    /// <summary>
    /// Same threshold check, applied to dropGoalCount.
    /// </summary>
    private void CheckCompleteDropGoal()
    {
        if (isClearDropGoal)
        {
            return;
        }

        if (dropGoalCount <= 0)
        {
            isClearDropGoal = true;
            UIManager.getInstance.SetClearScoreGoalUI();
            CheckCompleteAllGoal();
        }
    }

    /// <summary>
    /// Clears once leftUFO, the summed UFO target, reaches zero.
    /// </summary>
    private void CheckCompleteUFOGoal()
    {
        if (isClearUFOGoal)
        {
            return;
        }
        
        if (leftUFO <= 0)
        {
            isClearUFOGoal = true;
            UIManager.getInstance.SetClearScoreGoalUI();
            CheckCompleteAllGoal();
        }
    }

    /// <summary>
    /// Clears once leftOver reaches zero. ChangeOverGoalCount is what lowers it.
    /// </summary>
    private void CheckCompleteOverGoal()
    {
        if (isClearOverGoal)
        {
            return;
        }
        
        if (leftOver <= 0)
        {
            isClearOverGoal = true;
            UIManager.getInstance.SetClearScoreGoalUI();
            CheckCompleteAllGoal();
        }
    }

    /// <summary>
    /// The combo goal is reached, not counted down: comboCount must rise to comboGoalCountMax.
    /// </summary>
    private void CheckCompleteComboGoal()
    {
        if (isClearComboGoal)
        {
            return;
        }
        
        if (comboCount >= comboGoalCountMax)
        {
            isClearComboGoal = true;
            UIManager.getInstance.ChangeComboGoalClear();
            CheckCompleteAllGoal();
        }
    }

    /// <summary>
    /// For each ball type with a positive clear-star requirement, this scans ballList for living
    /// balls whose BallType, cast to int, equals that index. The array index must therefore line up
    /// with the BallType enum. Types with requirement 0 are skipped, so their balls never block the
    /// goal. Each checked type gets a per-type UI update. The goal clears only when no required
    /// type has a living ball left. The work is types times balls on every call.
    /// </summary>
    private void CheckCompleteClearStarGoal()
    {
        if (isClearAllStarGoal)
        {
            return;
        }

        bool isClear = true;
        bool isAllClear = true;

        for (int i = 0; i < clearStarGoalCounts.Length; ++i)
        {
            if (clearStarGoalCounts[i] <= 0)
            {
                continue;
            }

            isClear = true;
            for (int j = 0; j < ballList.Count; ++j)
            {
                if (!ballList[j].IsDead)
                {
                    if ((int)ballList[j].BallType == i)
                    {
                        isAllClear = false;
                        isClear = false;
                    }
                }
            }

            UIManager.getInstance.ChangeAllClearGoalCount(i, isClear);
        }

        // When the goal clears, objAllClearBlock is hidden, the same object Init hides on reset.
        if (isAllClear)
        {
            isClearAllStarGoal = true;
            objAllClearBlock.SetActive(false);
            CheckCompleteAllGoal();
        }
    }


    /// <summary>
    /// Returns without effect in debug mode, when play is not active, or during fever time. Each
    /// CheckComplete method returns early once its own flag is set. So a goal finished while one of
    /// these guards holds does not bring control back here by itself; something else must call this
    /// method again.
    /// </summary>
    private void CheckCompleteAllGoal()
    {
        if (isDebugMode)
        {
            return;
        }

        if (!isPlayable)
        {
            return;
        }

        if (isFeverTime)
        {
            return;
        }
        
        // All twelve flags must be true. InitVariable always sets isClearBigBossGoal to true, and
        // sets the others to true whenever their goal type is absent.
        if (isClearStarGoal
            && isClearSpecialGoal
            && isClearScoreGoal
            && isClearBossGoal
            && isClearRockGoal
            && isClearJellyGoal
            && isClearDropGoal
            && isClearUFOGoal
            && isClearOverGoal
            && isClearComboGoal
            && isClearBigBossGoal
            && isClearAllStarGoal)
        {
            // StageNum 98 and above ends as a rank game. StartGame treats 98 and 99 as the rank
            // stages.
            if( PlayerInfoManager.getInstance.StageNum >= 98)
            {
                FinishRankGame();
            }
            else
            {
                StageClear();
            }
        }
    }
    #endregion

    #region game
    /// <summary>
    /// Stops music and every running coroutine first, so a tutorial or start sequence from the
    /// previous game cannot keep running. missionStep is reset to 0 before Init runs, and Init
    /// clears the board only on step 0.
    /// </summary>
    public void StartGame()
    {
        AudioManager.getInstance.StopBgm();
        StopAllCoroutines();
        ResetMissionStepUI();
        UIManager.getInstance.Init();
        createPos = new Vector2(0f, 5f);

        // The stage counts as new when its star entry in PlayerPrefs is missing or 0. Stages 1 to
        // 5 always use failCount 3. Later stages reuse the stored FailCount only while still
        // unstarred, and use 0 once starred.
        isNewStageClear = PlayerPrefs.GetInt(string.Format("Stage_{0}_Star", PlayerInfoManager.getInstance.GetStageKey()), 0) == 0;
        if (PlayerInfoManager.getInstance.StageNum <= 5)
        {
            failCount = 3;
        }
        else
        {
            failCount = isNewStageClear ? PlayerPrefs.GetInt("FailCount", 0) : 0;
        }

        // A stored count above 3 is capped at 3 and written back. A stage at 5 or below is already
        // exactly 3, so no write happens.
        if (failCount > 3)
        {
            failCount = 3;
            PlayerPrefs.SetInt("FailCount", failCount);
            PlayerPrefs.Save();
        }

        isTuturialMission = false;
        PlayerInfoManager.getInstance.IsBackKeyBlock = false;
        PlayerInfoManager.getInstance.IsGaming = true;
        // End is the default. Only stages 98 and 99 with StepNum 1 to 5 replace it below, and
        // RefreshMaxScoreUI and ResetBestScoreCount read it later.
        rankGameType = DataMaster.RankGameType.End;
        UIManager.getInstance.MoveDefaultDepthForceButton();

        // These stage and step pairs run a tutorial coroutine instead of StartProcess. Each
        // tutorial calls Init itself before play begins.
        if (PlayerInfoManager.getInstance.StageNum == 1 && PlayerInfoManager.getInstance.StepNum == 1)
        {
            StartCoroutine(PlayTutorial1());
        }
        else if (PlayerInfoManager.getInstance.StageNum == 2 && PlayerInfoManager.getInstance.StepNum == 6)
        {
            StartCoroutine(PlayTutorial12());
        }
        else if (PlayerInfoManager.getInstance.StageNum == 3 && PlayerInfoManager.getInstance.StepNum == 4)
        {
            StartCoroutine(PlayTutorial4());
        }
        else if (PlayerInfoManager.getInstance.StageNum == 7 && PlayerInfoManager.getInstance.StepNum == 1)
        {
            StartCoroutine(PlayTutorial16());
        }
        else if (PlayerInfoManager.getInstance.StageNum == 11 && PlayerInfoManager.getInstance.StepNum == 1)
        {
            StartCoroutine(PlayTutorial3());
        }
        else if (PlayerInfoManager.getInstance.StageNum == 98 || PlayerInfoManager.getInstance.StageNum == 99)
        {
            switch( PlayerInfoManager.getInstance.StepNum)
            {
                case 1:     rankGameType = DataMaster.RankGameType.Turn;        break;
                case 2:     rankGameType = DataMaster.RankGameType.Time;        break;
                case 3:     rankGameType = DataMaster.RankGameType.Survive;     break;
                case 4:     rankGameType = DataMaster.RankGameType.Over;        break;
                case 5:     rankGameType = DataMaster.RankGameType.Combo;       break;
            }

            StartCoroutine(StartProcess());
        }
        else
        {
            StartCoroutine(StartProcess());
        }
    }
    #endregion

    #region init
    /// <summary>
    /// InitVariable runs first, because it sets rankGameType-dependent flags and the goal flags
    /// from goalTypes. The later resets and checks rely on those. The board lists, timer and turns
    /// are cleared only on mission step 0, so later steps of the same stage keep the board, time
    /// and turns. Per-step lists, walls, seeds and effect pools are cleared on every call.
    /// </summary>
    private void Init()
    {
        InitVariable();
        
        if (missionStep == 0)
        {
            ClearAllBall();
            ballList.Clear();
            rockList.Clear();
            seedDropList.Clear();
            seedBallList.Clear();
            ResetTimer();
            ResetTurn();
        }

        bombList.Clear();
        checkList.Clear();
        deadList.Clear();
        rockCheckList.Clear();
        seedCheckList.Clear();
        recommandList.Clear();
        recommandListTemp.Clear();
        ClearAllWall();
        ClearAllSeed();                                
        bombSEffectList.Clear();
        bombMEffectList.Clear();
        bombLEffectList.Clear();
        rockHitEffectList.Clear();        
        destroyEffectList.Clear();
        InitInfoUI();
        ResetShuffleGauge();

        // Disables every item button, from index 0 up to ItemType.End.
        for (int i = 0; i < (int)DataMaster.ItemType.End; ++i)
        {
            UIManager.getInstance.SetItemButton(i, false);
        }

        aniBombDestroy.gameObject.SetActive(false);
        aniHitBoss.gameObject.SetActive(false);
        aniPokkiTime.gameObject.SetActive(false);
        aniHitBossBomb.gameObject.SetActive(false);
        objPhysicFrames.SetActive(true);
        objMissionClearEffect.SetActive(false);
        objTutoboxButton.SetActive(false);
        bigBossBall.gameObject.SetActive(false);
        objAllClearBlock.SetActive(false);
        ResetAllUFOHpUI();
        ResetBossHpUI();
        ResetTargetCount();
        ResetBombTargetCount();        
        ResetBossCount();
        ResetUFOCount();
        ResetOverCount();
        ResetRockTargetCount();
        ResetJellyTargetCount();
        ResetDropTargetCount();
        // This must run before ResetBestScoreCount. In survive mode it writes level 1 and score
        // 250, which ResetBestScoreCount then displays.
        ResetScoreCountUI();
        ResetTargetCombo();
        ResetBigBossCount();
        ResetBestScoreCount();
        ResetItemCountText();
    }

    /// <summary>
    /// Clears per-game state back to a playable start. It then reads goalTypes, after
    /// SetGameGoalTypeMode has run, to decide which goal flags start as already met.
    /// </summary>
    private void InitVariable()
    {
        isTouched = false;
        isPlayable = false;
        isGameMode = false;
        isStageClear = false;
        isBombPlaying = false;                
        isDestroyPlaying = false;
        isWarning = false;
        isTargetBoss = false;
        isTargetUFO = false;
        isFeverTime = false;
        isEnableRebornBall = true;
        isWaitGameOver = false;        
        isWaitTurnDelay = false;
        isUseItemMode = false;
        isOpenNextStage = false;
        touchBall = null;
        lastCheckBall = null;
        bossBall = null;
        SetGameLimitType();
        SetGameGoalTypeMode();
        SetBackground();
        // A stage with the ClearAllStar goal turns off isEnableRebornBall, overriding the true
        // assigned above.
        if(goalTypes.Contains(DataMaster.GoalType.ClearAllStar))
        {
            isEnableRebornBall = false;
        }

        // A goal type that is absent from goalTypes starts cleared, so it never blocks
        // CheckCompleteAllGoal. Only the goals actually listed have to be earned.
        isClearStarGoal = !goalTypes.Contains(DataMaster.GoalType.Star);
        isClearSpecialGoal = !goalTypes.Contains(DataMaster.GoalType.Special);
        isClearScoreGoal = !goalTypes.Contains(DataMaster.GoalType.Score);
        isClearBossGoal = !goalTypes.Contains(DataMaster.GoalType.Boss);
        isClearRockGoal = !goalTypes.Contains(DataMaster.GoalType.Rock);
        isClearJellyGoal = !goalTypes.Contains(DataMaster.GoalType.Jelly);
        isClearDropGoal = !goalTypes.Contains(DataMaster.GoalType.Drop);
        isClearUFOGoal = !goalTypes.Contains(DataMaster.GoalType.UFO);
        isClearOverGoal = !goalTypes.Contains(DataMaster.GoalType.Over);
        isClearComboGoal = !goalTypes.Contains(DataMaster.GoalType.Combo);
        isClearBigBossGoal = true;
        isClearAllStarGoal = !goalTypes.Contains(DataMaster.GoalType.ClearAllStar);
        // Combo mode is on when the stage has a combo goal or is the Combo rank game.
        isComboMode = !isClearComboGoal || rankGameType == DataMaster.RankGameType.Combo;
        selectBomb = DataMaster.BombType.End;
        lastBallType = DataMaster.BallType.Yellow;
        itemType = DataMaster.ItemType.End;
        ballCreateCount = 1;
        ballTypePerSum = 0;
        retryCount = 0;
        rescueStarCount = 0;
        findMatchDelay = 20;
        seCount = 0;
        getCoin = 0;
        feverCount = 0;
        comboCount = 0;
        comboCountTemp = 0;        
        comboTimeCounter = 0;
        autoFindTime = 6;
        matchCheckCount = 3;        
    }

    private void InitInfoUI()
    {
        UIManager.getInstance.DrawScore(PlayerInfoManager.getInstance.Score);        
        UIManager.getInstance.DrawLeftTurn(leftTurn);
    }

    /// <summary>
    /// The local array shadows the field of the same name. The loop runs over the field's length,
    /// so the database array must be at least that long. Each value is copied into both the maximum
    /// and the remaining counter. The maximum lets CheckCompleteBombGoal skip types that have no
    /// requirement.
    /// </summary>
    private void ResetBombTargetCount()
    {
        int[] bombGoalCounts = DBManager.getInstance.GetSpecialGoalList(PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum, missionStep);        
        UIManager.getInstance.InitBombCountSlots(bombGoalCounts);
        
        for (int i = 0; i < this.bombGoalCounts.Length; ++i)
        {
            bombGoalCountsMax[i] = bombGoalCounts[i];
            this.bombGoalCounts[i] = bombGoalCounts[i];
            UIManager.getInstance.ChangeBombCount((DataMaster.BombType)i, this.bombGoalCounts[i]);            
        }
    }

    /// <summary>
    /// The current count starts equal to the database maximum. The UI gets both a slot setup and
    /// the starting count.
    /// </summary>
    private void ResetRockTargetCount()
    {
        rockGoalCountMax = DBManager.getInstance.GetRockGoalCount(PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum, missionStep);
        rockGoalCount = rockGoalCountMax;
        UIManager.getInstance.InitRockCountSlots(this.rockGoalCount);        
        UIManager.getInstance.ChangeRockGoalCount(rockGoalCount);
    }

    private void ResetJellyTargetCount()
    {
        jellyGoalCountMax = DBManager.getInstance.GetJellyGoalCount(PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum, missionStep);
        jellyGoalCount = jellyGoalCountMax;
        UIManager.getInstance.InitJellyCountSlots(this.jellyGoalCount);
        UIManager.getInstance.ChangeJellyGoalCount(jellyGoalCount);
    }

    private void ResetDropTargetCount()
    {
        // dropGoalCount, dropGoalCountAll and dropGoalCountMax all start at the same database
        // value.
        dropGoalCountMax = DBManager.getInstance.GetDropGoalCount(PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum, missionStep);
        dropGoalCount = dropGoalCountAll = dropGoalCountMax;
        UIManager.getInstance.InitDropCountSlots(this.dropGoalCount);
        UIManager.getInstance.ChangeDropGoalCount(dropGoalCount);
    }

    /// <summary>
    /// Loads the boss hit points and the boss count. The hit points are shown as two digit sprites,
    /// through the clamping in ChangeBossHpUI.
    /// </summary>
    private void ResetBossCount()
    {
        bossHp = DBManager.getInstance.GetBossHp(PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum, missionStep);
        leftBoss = DBManager.getInstance.GetBossCount(PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum, missionStep);
        UIManager.getInstance.InitBossHpSlots(leftBoss);                            
        UIManager.getInstance.SetBosssGoalUI(leftBoss, bossHp);
        ChangeBossHpUI(bossHp);
    }

    /// <summary>
    /// leftUFOMax is the sum of the per-type UFO goals. For example, {2, 0, 1} gives 3, which also
    /// seeds leftUFO and ufoCountAll. It is reset to 0 before summing so that a repeated call does
    /// not add on to the old total.
    /// </summary>
    private void ResetUFOCount()
    {
        ufoHpMax = DBManager.getInstance.GetUFOHp(PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum, missionStep);
        ufoGoalCounts = DBManager.getInstance.GetUFOGoalList(PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum, missionStep);

        leftUFOMax = 0;

        for (int i = 0; i < ufoGoalCounts.Length; ++i)
        {
            leftUFOMax += ufoGoalCounts[i];
        }

        leftUFO = ufoCountAll = leftUFOMax;
        UIManager.getInstance.InitUFOCountSlots(leftUFO);
        UIManager.getInstance.ChangeUFOGoalCount(leftUFO);
    }

    /// <summary>
    /// The over goal and its link line come from the database. The gauge is shown when there is an
    /// over goal or in the Over rank mode.
    /// </summary>
    private void ResetOverCount()
    {
        leftOver = leftOverMax = DBManager.getInstance.GetOverGoal(PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum, missionStep);
        overCountLine = DBManager.getInstance.GetOverCount(PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum, missionStep);        
        UIManager.getInstance.InitOverCountSlots(leftOver, overCountLine);
        UIManager.getInstance.ChangeOverGoalCount(leftOver);
        UIManager.getInstance.SetActiveOverLinkGauge(leftOver > 0 || rankGameType == DataMaster.RankGameType.Over);
        // The UI receives overCountLine before the zero check below, so a stage with 0 sets the
        // gauge with 0. The rest of the game then sees 99.
        UIManager.getInstance.SetOverLinkGauge(0, overCountLine);
        if (overCountLine == 0)
        {
            overCountLine = 99;
        }
    }

    /// <summary>
    /// Big boss hit points start at 0, which turns the top frame back on. The hit point bar is
    /// drawn full, at 1f.
    /// </summary>
    private void ResetBigBossCount()
    {
        bigBossHpMax = bigBossHp = 0;
        UIManager.getInstance.SetActiveTopFrameBack(bigBossHp < 1);
        UIManager.getInstance.SetBigBossHpUI(1f);
        UIManager.getInstance.SetPositionBigBossHpFrame(1);
    }

    /// <summary>
    /// The rank modes show a best-score counter of 0. Survive instead shows the stored level and
    /// score, which are 1 and 250 right after RefreshMaxScoreUI. Non-rank stages (End) change
    /// nothing here.
    /// </summary>
    private void ResetBestScoreCount()
    {
        switch (rankGameType)
        {
            case DataMaster.RankGameType.Turn:
                UIManager.getInstance.ChangeBestScoreCount(0);
                break;
            case DataMaster.RankGameType.Time:
                UIManager.getInstance.ChangeBestScoreCount(0);
                break;
            case DataMaster.RankGameType.Survive:
                UIManager.getInstance.ChangeSurviveLevelCount(PlayerInfoManager.getInstance.RankGameSurviveLevel);
                UIManager.getInstance.ChangeSurviveScoreCount(PlayerInfoManager.getInstance.RankGameSurviveScore);
                break;
            case DataMaster.RankGameType.Over:
                UIManager.getInstance.ChangeBestScoreCount(0);
                break;
            case DataMaster.RankGameType.Combo:
                UIManager.getInstance.ChangeBestScoreCount(0);
                break;
        }
    }

    /// <summary>
    /// Item1Count to Item4Count map in order onto Hammer, Rainbow, Pallette and Bomb.
    /// </summary>
    private void ResetItemCountText()
    {
        UIManager.getInstance.SetItemCountText(DataMaster.ItemType.Hammer
            , PlayerInfoManager.getInstance.Item1Count);

        UIManager.getInstance.SetItemCountText(DataMaster.ItemType.Rainbow
            , PlayerInfoManager.getInstance.Item2Count);

        UIManager.getInstance.SetItemCountText(DataMaster.ItemType.Pallette
            , PlayerInfoManager.getInstance.Item3Count);

        UIManager.getInstance.SetItemCountText(DataMaster.ItemType.Bomb
            , PlayerInfoManager.getInstance.Item4Count);
    }

    /// <summary>
    /// The maximum is set before the target, and the survive branch of RefreshMaxScoreUI also
    /// resets stored progress.
    /// </summary>
    private void ResetScoreCountUI()
    {
        RefreshMaxScoreUI();        
        RefreshTargetScoreUI();
    }

    /// <summary>
    /// Like the bomb reset, the locals shadow the fields, and the loop uses
    /// this.starGoalCounts.Length. Both database arrays, and the clearStarGoalCounts field, must be
    /// at least that long. The UI gets the maximum per ball type as its starting count.
    /// </summary>
    private void ResetTargetCount()
    {
        int[] starGoalCounts = DBManager.getInstance.GetStarGoalList(PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum, missionStep);        
        int[] clearStarGoalCounts = DBManager.getInstance.GetClearStarList(PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum, missionStep);

        UIManager.getInstance.InitBallCountSlots(starGoalCounts, clearStarGoalCounts);

        for (int i = 0; i < this.starGoalCounts.Length; ++i)
        {
            starGoalCountsMax[i] = starGoalCounts[i];
            this.starGoalCounts[i] = starGoalCounts[i];
            this.clearStarGoalCounts[i] = clearStarGoalCounts[i];
            UIManager.getInstance.SetBallCount((DataMaster.BallType)i, starGoalCountsMax[i]);
        }
    }

    /// <summary>
    /// Uses a fixed count of 5, so objImageUFOHps must hold at least five entries. Each one is
    /// hidden and moved back under objectsParent.
    /// </summary>
    private void ResetAllUFOHpUI()
    {
        for (int i = 0; i < 5; ++i)
        {
            objImageUFOHps[i].SetActive(false);
            objImageUFOHps[i].transform.SetParent(objectsParent.transform);
        }
    }

    /// <summary>
    /// The single-index form of the UFO reset returns quietly for an index past the array.
    /// </summary>
    private void ResetUFOHpUI(int index = 0)
    {
        if (index >= objImageUFOHps.Length)
        {
            return;
        }

        objImageUFOHps[index].SetActive(false);
        objImageUFOHps[index].transform.SetParent(objectsParent.transform);
    }

    private void ResetBossHpUI()
    {
        objImageBossHp.SetActive(false);
        objImageBossHp.transform.SetParent(objectsParent.transform);
    }

    /// <summary>
    /// Mission steps restart at 0, and the step count comes from the database for the current stage
    /// and step.
    /// </summary>
    private void ResetMissionStepUI()
    {
        missionStep = 0;
        missionStepMax = DBManager.getInstance.GetStepCount(PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum);
        UIManager.getInstance.SetMissionStepUI(missionStep, missionStepMax);        
    }
    #endregion

    #region tutorial
    /// <summary>
    /// Runs the first tutorial in two phases. Each wait loop polls tutorialStep every 0.1 s, and
    /// nothing in this method raises it. Phase one spawns tutorial balls in batches of 3, 6 and 6
    /// and shows hints 0 to 2. Phase two restarts through StartProcess and walks focus hints until
    /// tutorialStep reaches 5.
    /// </summary>
    private IEnumerator PlayTutorial1()
    {
        Init();
        isEnableRebornBall = false;
        UIManager.getInstance.SetActiveForceButton(false);
        for (int i = 0; i < (int)DataMaster.ItemType.End; ++i)
        {
            UIManager.getInstance.SetItemButton(i, false);
        }

        isTuturialMission = true;
        tutorialStep = 0;
        yield return new WaitForSeconds(0.5f);

        WaitForSeconds delayWait = new WaitForSeconds(0.1f);
        StartCoroutine(CreateTutorialBalls(3));                
        
        PlayGameMusic();
        isPlayable = true;
        isGameMode = true;        
        StartCoroutine(ScoreCounter());
        yield return new WaitForSeconds(1.5f);
        UIManager.getInstance.ShowTutoObject(0);

        while (tutorialStep < 1)
        {
            yield return delayWait;
        }

        UIManager.getInstance.HideTutoObject();
        StartCoroutine(CreateTutorialBalls(6));
        yield return new WaitForSeconds(1.5f);
        UIManager.getInstance.ShowTutoObject(1);

        while (tutorialStep < 2)
        {            
            yield return delayWait;
        }

        UIManager.getInstance.HideTutoObject();
        StartCoroutine(CreateTutorialBalls(6));
        yield return new WaitForSeconds(1f);
        UIManager.getInstance.ShowTutoObject(2);

        while (tutorialStep < 3)
        {
            yield return delayWait;
        }

        // isWaitGameOver is held true from here until the restart has settled, two seconds after
        // StartProcess begins.
        isWaitGameOver = true;
        UIManager.getInstance.HideTutoObject();
        yield return new WaitForSeconds(1f);
        isTuturialMission = false;
        isPlayable = false;
        isGameMode = false;        
        UIManager.getInstance.Init();        
        // StartProcess runs up to its first yield inside StartCoroutine, so it sees
        // isTuturialMission as false. The flag is set back to true only afterwards.
        StartCoroutine(StartProcess());
        isTuturialMission = true;
        yield return new WaitForSeconds(2f);
        isWaitGameOver = false;
        UIManager.getInstance.ShowTutoFocusObject(0);
        yield return new WaitForSeconds(1f);
        objTutoboxButton.SetActive(true);

        while (tutorialStep < 4)
        {
            yield return delayWait;
        }

        UIManager.getInstance.ShowTutoFocusObject(1);
        yield return new WaitForSeconds(1f);
        objTutoboxButton.SetActive(true);

        while (tutorialStep < 5)
        {
            yield return delayWait;
        }

        UIManager.getInstance.HideTutoFocusObject();
        isTuturialMission = false;        
        yield return new WaitForSeconds(0.5f);
        UIManager.getInstance.ShowStartUI(0f);
        // The same event name is passed as category, action and label, with value 1, and is also
        // logged as a screen view.
        string eventName = "1_1tutoend";
        AnalyticsManager.getInstance.googleAnalytics.LogEvent(eventName, eventName, eventName, 1);
        AnalyticsManager.getInstance.googleAnalytics.LogScreen(eventName);
    }

    /// <summary>
    /// Starts at tutorialStep 4. After two seconds it turns ballList[21] and ballList[22] into
    /// bombs, so at least 23 balls must exist by then. It keeps the hand pointer 75 UI units above
    /// the first living bomb ball until tutorialStep reaches 6.
    /// </summary>
    private IEnumerator PlayTutorial2()
    {
        Init();
        SetBallTypePercent();
        WaitForSeconds delayWait = new WaitForSeconds(0.1f);
        UIManager.getInstance.SetActiveForceButton(false);
        for (int i = 0; i < (int)DataMaster.ItemType.End; ++i)
        {
            UIManager.getInstance.SetItemButton(i, false);
        }

        isTuturialMission = true;
        tutorialStep = 4;
        yield return new WaitForSeconds(0.5f);
        StartCoroutine(CreateBalls());

        PlayGameMusic();
        isPlayable = true;
        isGameMode = true;
        StartCoroutine(TimeCounter());
        StartCoroutine(ScoreCounter());
        yield return new WaitForSeconds(2f);

        CreateBomb(ballList[21], DataMaster.BombType.BombM);
        CreateBomb(ballList[22], DataMaster.BombType.BombL);

        yield return new WaitForSeconds(0.5f);
        UIManager.getInstance.ShowTutoObject(3);
        Ball tempBall = null;
        for (int i = 0; i < ballList.Count; ++i)
        {
            if (ballList[i].BallType == DataMaster.BallType.Bomb && !ballList[i].IsDead)
            {
                tempBall = ballList[i];
                break;
            }
        }

        while (tutorialStep < 5)
        {
            if (tempBall)
            {
                UIManager.getInstance.SetPositionTutorialHandClick(UIManager.getInstance.ChangeUIVector(tempBall.transform.position) + Vector2.up * 75f);
            }

            yield return delayWait;
        }

        // The second search replaces tempBall only when a living bomb is found; otherwise the
        // earlier ball is kept. A destroyed ball fails the Unity truth test in the loop, and the
        // pointer simply stops moving.
        for (int i = 0; i < ballList.Count; ++i)
        {
            if (ballList[i].BallType == DataMaster.BallType.Bomb && !ballList[i].IsDead)
            {
                tempBall = ballList[i];
                break;
            }
        }

        while (tutorialStep < 6)
        {
            if (tempBall)
            {
                UIManager.getInstance.SetPositionTutorialHandClick(UIManager.getInstance.ChangeUIVector(tempBall.transform.position) + Vector2.up * 75f);
            }

            yield return delayWait;
        }

        UIManager.getInstance.HideTutoObject();
        isTuturialMission = false;
        yield return new WaitForSeconds(0.5f);
        UIManager.getInstance.ShowMissionPlayInfo(missionStep);
        yield return new WaitForSeconds(0.5f);
        UIManager.getInstance.ShowStartUI(0f);
    }

    /// <summary>
    /// Starts at tutorialStep 7 and waits for step 8 while the force button sits in front of a
    /// black frame. The button depth and the frame are restored before the normal start UI is
    /// shown.
    /// </summary>
    private IEnumerator PlayTutorial3()
    {
        Init();
        SetBallTypePercent();
        WaitForSeconds delayWait = new WaitForSeconds(0.1f);
        UIManager.getInstance.SetActiveForceButton(false);
        for (int i = 0; i < (int)DataMaster.ItemType.End; ++i)
        {
            UIManager.getInstance.SetItemButton(i, false);
        }

        isTuturialMission = true;
        tutorialStep = 7;
        yield return new WaitForSeconds(0.5f);
        StartCoroutine(CreateBalls());

        PlayGameMusic();
        isPlayable = true;
        isGameMode = true;
        StartCoroutine(TimeCounter());
        StartCoroutine(ScoreCounter());
        yield return new WaitForSeconds(2f);
        // Adds one turn before the force-button step and redraws the turn counter to match.
        leftTurn++;
        UIManager.getInstance.DrawLeftTurn(leftTurn);
        UIManager.getInstance.SetJumpButtonUI(PlayerInfoManager.getInstance.StageNum);
        UIManager.getInstance.SetActiveBlackFrame(true);
        UIManager.getInstance.MoveFrontDepthForceButton();
        UIManager.getInstance.ShowTutoObject(5);
        UIManager.getInstance.SetActiveForceButton(true);

        while (tutorialStep < 8)
        {
            yield return delayWait;
        }
        
        UIManager.getInstance.MoveDefaultDepthForceButton();
        UIManager.getInstance.SetActiveBlackFrame(false);
        UIManager.getInstance.HideTutoObject();
        yield return new WaitForSeconds(1f);
        
        isTuturialMission = false;
        UIManager.getInstance.ShowMissionPlayInfo(missionStep);
        yield return new WaitForSeconds(0.5f);
        UIManager.getInstance.ShowStartUI(0f);
        // The force button was disabled at the start of this tutorial and is turned back on only
        // here, at the end.
        UIManager.getInstance.SetActiveForceButton(true);

    }
    #endregion
}
