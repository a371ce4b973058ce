/*
 * Handles the game screen's button presses and spawns the scripted balls for the item tutorial.
 * Several handlers first check the shared flags isGameMode, isPlayable and isFeverTime and whether
 * checkList is empty. They then pass the work to UIManager, PlayerInfoManager or the GameMaster
 * methods Pause, Resume, Continue, Retry and GameOver. Opening the tip popup stops game time
 * through SetGameTimePass and closing it restarts it. Item buttons set itemType and isUseItemMode,
 * which the rest of GameMaster reads to apply the chosen item.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DataMaster;

public partial class GameMaster : MonoBehaviour
{
    /// <summary>
    /// Coroutine that places the tutorial's row of balls at local y = 4. Step 0 builds seven balls:
    /// indices 0–2 green, 3 a link ball and 4–6 blue, placed from x = -2.4 to 2.4. Step 1 builds
    /// eight balls: indices 0–3 red, 4 blue and 5–7 yellow. Any other step creates nothing.
    /// </summary>
    IEnumerator CreateItemTutorialBalls(int step = 0)
    {
        Ball ball = null;

        // A zero-second wait still suspends the coroutine until a later frame, so the balls appear
        // one after another rather than all in one frame.
        WaitForSeconds delay = new WaitForSeconds(0.0f);

        if (step == 0)
        {
            for (int i = 0; i < 7; i++)
            {
                if (i != 3)
                {
                    ball = CreateTypeBall(i < 4 ? BallType.Green : BallType.Blue);
                }
                else
                {
                    ball = CreateLinkBall();
                }
                switch (i)
                {
                    case 0: ball.transform.localPosition = new Vector2(-2.4f, 4); break;
                    case 1: ball.transform.localPosition = new Vector2(-1.7f, 4); break;
                    case 2: ball.transform.localPosition = new Vector2(-1f, 4); break;
                    case 3: ball.transform.localPosition = new Vector2(0, 4); break;
                    case 4: ball.transform.localPosition = new Vector2(1f, 4); break;
                    case 5: ball.transform.localPosition = new Vector2(1.7f, 4); break;
                    case 6: ball.transform.localPosition = new Vector2(2.4f, 4); break;
                }
                yield return delay;
                // Each ball is added only after the wait, so code reading ballList while spawning
                // is under way sees just the balls created so far.
                ballList.Add(ball);
            }
        }
        else if (step == 1)
        {
            for (int i = 0; i < 8; i++)
            {
                if (i < 4)
                {
                    ball = CreateTypeBall(BallType.Red);
                }
                else if (i > 4)
                {
                    ball = CreateTypeBall(BallType.Yellow);
                }
                else
                {
                    ball = CreateTypeBall(BallType.Blue);
                }

                switch (i)
                {
                    case 0: ball.transform.localPosition = new Vector2(-2.05f, 4); break;
                    case 1: ball.transform.localPosition = new Vector2(-2.4f, 4); break;
                    case 2: ball.transform.localPosition = new Vector2(-1.7f, 4); break;
                    case 3: ball.transform.localPosition = new Vector2(-1f, 4); break;
                    case 4: ball.transform.localPosition = new Vector2(0, 4); break;
                    case 5: ball.transform.localPosition = new Vector2(1f, 4); break;
                    case 6: ball.transform.localPosition = new Vector2(1.7f, 4); break;
                    case 7: ball.transform.localPosition = new Vector2(2.4f, 4); break;
                }
                yield return delay;
                ballList.Add(ball);
            }
        }
    }

    public void OnClickedPauseButton()
    {
        if (isGameMode)
        {
            Pause();
        }
    }

    public void OnClickedResumeButton()
    {
        if (isGameMode)
        {
            Resume();
        }
    }

    public void OnClickedShowTip()
    {
        // The tip cannot open during fever time. Opening it darkens the screen and stops game time
        // until OnClickedCloseTip restarts it.
        if (isGameMode && !isFeverTime)
        {
            UIManager.getInstance.SetActiveAllBlackFrame(true);
            UIManager.getInstance.SetActiveTipPopup(true);

            SetGameTimePass(false);
        }
    }

    public void OnClickedChangeTip()
    {
        if (isGameMode)
        {
            UIManager.getInstance.ChangeTipFrame();
        }
    }

    public void OnClickedCloseTip()
    {
        if (isGameMode)
        {
            UIManager.getInstance.SetActiveAllBlackFrame(false);
            UIManager.getInstance.SetActiveTipPopup(false);

            SetGameTimePass(true);
        }
    }

    public void OnClickCloseTutorialButton()
    {
        // Unlike the tip handlers, this one does not check isGameMode, so closing the tutorial
        // object always restarts game time.
        SetGameTimePass(true);
        UIManager.getInstance.HideTutoObject();
    }

    /// <summary>
    /// Pushes every ball in ballList to shake the pile. The press is ignored while play is locked,
    /// outside game mode, while checkList still holds entries, or during fever time.
    /// </summary>
    public void OnClickedAddForceButton(bool isCost = false)
    {
        if (!isPlayable || !isGameMode || checkList.Count > 0 || isFeverTime)
        {
            return;
        }

        // Before stage 11 the push is always free, whatever the caller passed.
        if (PlayerInfoManager.getInstance.StageNum < 11)
        {
            isCost = false;
        }

        // In turn-limited mode a paid push spends a turn, shown by the minus-move effect, unless
        // the force button effect is already active.
        if (limitType == LimitType.Turn && isCost)
        {
            if (!UIManager.getInstance.IsActivedForceButtonEffect())
            {
                UIManager.getInstance.ShowMoveMinusEffect();
                FinishTurn();
            }
        }

        ResetFindMatchWaitTime();
        UIManager.getInstance.SetActiveForceButtonEffect(false);

        Rigidbody2D rigid;

        foreach (Ball ball in ballList)
        {
            rigid = ball.GetComponent<Rigidbody2D>();
            if (rigid)
            {
                // The force scales with 3 minus the ball's local y, so lower balls are pushed
                // harder. A ball at y = -2 gets (0.5, 1) × 5 = (2.5, 5). A ball above y = 3 gets a
                // negative factor and is pushed down and to the left.
                rigid.AddForce(new Vector2(0.5f, 1) * -(ball.transform.localPosition.y - 3));
                // Adds a small rotation nudge of one degree times the fixed time step.
                rigid.MoveRotation(rigid.rotation + 1f * Time.fixedDeltaTime);
            }
        }

        // In the tutorial, pressing the push button at step 7 advances to the next step.
        if (isTuturialMission && tutorialStep == 7)
        {
            AddTutorialStep();
        }
    }

    public void OnClickedFocusBoxButton()
    {
        AddTutorialStep();

        objTutoboxButton.SetActive(false);
    }

    public void OnClickedContinueButton()
    {
        // Continuing costs 500 gold. On success retryCount is increased before Continue runs;
        // otherwise the charge popup opens and nothing else changes.
        int cost = 500;
        if (PlayerInfoManager.getInstance.Gold >= cost)
        {
            PlayerInfoManager.getInstance.UseGold(cost);
            ++retryCount;
            Continue();
        }
        else
        {
            PlayerInfoManager.getInstance.ShowChargePopup();
        }
    }

    public void OnClickedNextStageButton()
    {
        // Analytics events are sent only for stage 1 and are tagged with the stage and step
        // numbers.
        if (PlayerInfoManager.getInstance.StageNum == 1)
        {
            string logText = string.Format("{0}_{1}clear nextmission", PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum);
            AnalyticsManager.getInstance.googleAnalytics.LogEvent(logText, logText, logText, 1);
            AnalyticsManager.getInstance.googleAnalytics.LogScreen(logText);
        }

        // At stage 30, step 8 or later ends the stage sequence through the menu instead of opening
        // the next stage.
        if (PlayerInfoManager.getInstance.StageNum == 30 && PlayerInfoManager.getInstance.StepNum >= 8)
        {
            MenuManager.getInstance.OnClickStageEndButton();
        }
        else
        {
            StartCoroutine(PlayOpenNextStageInfo());
        }
    }

    public void OnClickedRetryButton()
    {
        // In the tutorial a retry ends the stage instead of restarting it.
        if (isTuturialMission)
        {
            EndStage();
        }
        else
        {
            Retry();
        }
    }

    public void OnClickedGiveUpButton()
    {
        if (PlayerInfoManager.getInstance.StageNum == 1)
        {
            string logText = string.Format("{0}_{1}missiongiveup", PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum);
            AnalyticsManager.getInstance.googleAnalytics.LogEvent(logText, logText, logText, 1);
            AnalyticsManager.getInstance.googleAnalytics.LogScreen(logText);
        }

        UIManager.getInstance.HideGameContinueUI();
        // retryCount is set to -1 before GameOver runs, so GameOver sees this value rather than
        // the count of paid continues.
        retryCount = -1;
        GameOver();
    }

    /// <summary>
    /// Selects or toggles an item for use. Index 0 to 3 maps to Hammer, Rainbow, Pallette and Bomb,
    /// and any other index cancels item mode.
    /// </summary>
    public void OnClickedUseItemButton(int index)
    {
        // During the tutorial only the Rainbow button at step 21 does anything: it turns item mode
        // on directly and advances the step. Every other press is ignored.
        if (isTuturialMission)
        {
            if (tutorialStep == 21 && index == 1)
            {
                itemType = ItemType.Rainbow;
                isUseItemMode = true;
                UIManager.getInstance.SetItemButtonEffect(index, isUseItemMode);

                AddTutorialStep();
            }
            return;
        }

        if (!isPlayable || !isGameMode || checkList.Count > 0 || isFeverTime)
        {
            return;
        }

        // If a different item is already selected, its highlight and the flag are cleared, so the
        // toggle below turns the new item on. Pressing the selected item again cancels it. The
        // comparison treats (int)itemType and the button index as the same numbering.
        if (isUseItemMode)
        {
            if ((int)itemType != index)
            {
                isUseItemMode = false;
                UIManager.getInstance.SetItemButtonEffect((int)itemType, isUseItemMode);
            }
            else
            {
                CancelUseItem();
                return;
            }
        }

        switch (index)
        {
            case 0:
                itemType = ItemType.Hammer;
                // itemType is set before the count check, so it changes even when the player owns
                // none of the item and the add-item popup opens instead.
                if (PlayerInfoManager.getInstance.Item1Count < 1)
                {
                    PlayerInfoManager.getInstance.ShowItemAddPopup(itemType);
                    return;
                }
                isUseItemMode = !isUseItemMode;
                UIManager.getInstance.SetItemButtonEffect(index, isUseItemMode);
                break;
            case 1:
                itemType = ItemType.Rainbow;
                if (PlayerInfoManager.getInstance.Item2Count < 1)
                {
                    PlayerInfoManager.getInstance.ShowItemAddPopup(itemType);
                    return;
                }
                isUseItemMode = !isUseItemMode;
                UIManager.getInstance.SetItemButtonEffect(index, isUseItemMode);
                break;
            case 2:
                itemType = ItemType.Pallette;
                if (PlayerInfoManager.getInstance.Item3Count < 1)
                {
                    PlayerInfoManager.getInstance.ShowItemAddPopup(itemType);
                    return;
                }
                isUseItemMode = !isUseItemMode;
                UIManager.getInstance.SetItemButtonEffect(index, isUseItemMode);
                break;
            case 3:
                itemType = ItemType.Bomb;
                if (PlayerInfoManager.getInstance.Item4Count < 1)
                {
                    PlayerInfoManager.getInstance.ShowItemAddPopup(itemType);
                    return;
                }
                isUseItemMode = !isUseItemMode;
                UIManager.getInstance.SetItemButtonEffect(index, isUseItemMode);
                break;
            default:
                CancelUseItem();
                break;
        }
    }
}
