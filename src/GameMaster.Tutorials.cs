/*
 * Runs the scripted tutorials as coroutines on GameMaster, each steering the board and the
 * tutorial UI through a fixed sequence of timed waits. Most of them show one numbered tutorial
 * panel behind the black frame for five seconds and then open the start UI, passing 0 when
 * limitType is Time and 1 otherwise. The interactive ones (PlayTutorial4, 12, 14, 16, 17 and 22)
 * set tutorialStep to a starting value and poll it every 0.1 seconds until it reaches each next
 * threshold. AddTutorialStep raises tutorialStep by one, so each call can release one of those
 * waits. While waiting, several of them keep the tutorial hand over the first live target ball
 * found in ballList, and CreateTutorialBalls and CreateTutorialUFONBalls lay out rows of balls at
 * y 4 with 0.7 spacing.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;


public partial class GameMaster : MonoBehaviour
{

    /// <summary>
    /// Walks the player through bombs next to a boss. It places seven yellow balls and a boss with
    /// 55 hp, then runs three waves of three bombs (small, medium, large); each wave needs three
    /// step increments, taking tutorialStep from 10 to 13, then 16, then 19. When the last wave is
    /// done, the boss is hit for 999, the mission flag is cleared and 1500 points are added. This
    /// method does not open the start UI itself.
    /// </summary>
    IEnumerator PlayTutorial4()
    {
        Init();
        isEnableRebornBall = false;
        // One instance is reused by every poll loop below instead of allocating a new wait each
        // tick.
        var delayWait = new WaitForSeconds(0.1f);
        UIManager.getInstance.SetActiveForceButton(false);
        // Turns off each item button by index, from 0 up to but not including ItemType.End.
        for (int i = 0; i < (int)DataMaster.ItemType.End; ++i)
        {
            UIManager.getInstance.SetItemButton(i, false);
        }

        isTuturialMission = true;
        // Starts one below the first threshold of 10, so the first increment ends the wait after
        // panel 6; the last loop below waits for 19.
        tutorialStep = 9;

        yield return new WaitForSeconds(0.5f);

        // This call is not awaited: the seven yellow balls are placed one per yield while this
        // coroutine waits 0.5 s, and with count 7 they sit at x -2.1 to 2.1.
        StartCoroutine(CreateTutorialBalls(7));

        yield return new WaitForSeconds(0.5f);

        // The boss ball goes straight into ballList, and its hp is set to 55 and shown before play
        // is enabled.
        ballList.Add(CreateBossBall());
        bossHp = 55;
        ChangeBossHpUI(bossHp);
        PlayGameMusic();

        isPlayable = true;
        isGameMode = true;

        // ScoreCounter runs alongside this script for the rest of the tutorial.
        StartCoroutine(ScoreCounter());

        yield return new WaitForSeconds(1.5f);

        UIManager.getInstance.ShowTutoObject(6);

        // There is no timeout. If tutorialStep is never increased, the coroutine stays in this
        // loop and the bombs are never spawned.
        while (tutorialStep < 10)
        {
            yield return delayWait;
        }

        UIManager.getInstance.HideTutoObject();

        // Three small bombs spawn at y 4 on x -0.7, 0 and 0.7, the same 0.7 spacing used for the
        // tutorial balls.
        CreateBomb(new Vector2(-0.7f, 4), DataMaster.BombType.BombS);
        CreateBomb(new Vector2(0, 4), DataMaster.BombType.BombS);
        CreateBomb(new Vector2(0.7f, 4), DataMaster.BombType.BombS);

        yield return new WaitForSeconds(1.5f);

        UIManager.getInstance.ShowTutoObject(7);

        // Before each wait, the target is looked up once as the first live bomb in ballList order.
        // If none is found, the variable keeps its previous value, which is null on this first
        // search.
        Ball ball = null;
        
        for (int i = 0; i < ballList.Count; ++i)
        {
            if (ballList[i].BallType == DataMaster.BallType.Bomb && !ballList[i].IsDead)
            {
                ball = ballList[i];
                break;
            }
        }

        while (tutorialStep < 11)
        {
            // Unity's object bool test is false both for null and for a destroyed ball, so the
            // hand stops moving once its bomb is gone.
            if (ball)
            {
                // Converts the bomb's world position to UI space and lifts the hand 75 units above
                // it. Repeating this every 0.1 s lets the hand follow a moving bomb.
                UIManager.getInstance.SetPositionTutorialHandClick(UIManager.getInstance.ChangeUIVector(ball.transform.position) + (Vector2.up * 75));
            }

            yield return delayWait;
        }

        // The search runs again because the bomb targeted before the last step may now be dead;
        // the next live bomb in list order becomes the target.
        for (int i = 0; i < ballList.Count; ++i)
        {
            if (ballList[i].BallType == DataMaster.BallType.Bomb && !ballList[i].IsDead)
            {
                ball = ballList[i];
                break;
            }
        }

        while (tutorialStep < 12)
        {
            if (ball)
            {
                UIManager.getInstance.SetPositionTutorialHandClick(UIManager.getInstance.ChangeUIVector(ball.transform.position) + (Vector2.up * 75));
            }

            yield return delayWait;
        }

        for (int i = 0; i < ballList.Count; ++i)
        {
            if (ballList[i].BallType == DataMaster.BallType.Bomb && !ballList[i].IsDead)
            {
                ball = ballList[i];
                break;
            }
        }

        while (tutorialStep < 13)
        {
            if (ball)
            {
                UIManager.getInstance.SetPositionTutorialHandClick(UIManager.getInstance.ChangeUIVector(ball.transform.position) + (Vector2.up * 75));
            }

            yield return delayWait;
        }

        UIManager.getInstance.HideTutoObject();

        // The second wave repeats the same three-step pattern with medium bombs, using thresholds
        // 14, 15 and 16.
        CreateBomb(new Vector2(-0.7f, 4), DataMaster.BombType.BombM);
        CreateBomb(new Vector2(0, 4), DataMaster.BombType.BombM);
        CreateBomb(new Vector2(0.7f, 4), DataMaster.BombType.BombM);

        yield return new WaitForSeconds(1.5f);

        UIManager.getInstance.ShowTutoObject(7);

        for (int i = 0; i < ballList.Count; ++i)
        {
            if (ballList[i].BallType == DataMaster.BallType.Bomb && !ballList[i].IsDead)
            {
                ball = ballList[i];
                break;
            }
        }

        while (tutorialStep < 14)
        {
            if (ball)
            {
                UIManager.getInstance.SetPositionTutorialHandClick(UIManager.getInstance.ChangeUIVector(ball.transform.position) + (Vector2.up * 75));
            }

            yield return delayWait;
        }

        for (int i = 0; i < ballList.Count; ++i)
        {
            if (ballList[i].BallType == DataMaster.BallType.Bomb && !ballList[i].IsDead)
            {
                ball = ballList[i];
                break;
            }
        }

        while (tutorialStep < 15)
        {
            if (ball)
            {
                UIManager.getInstance.SetPositionTutorialHandClick(UIManager.getInstance.ChangeUIVector(ball.transform.position) + (Vector2.up * 75));
            }

            yield return delayWait;
        }

        for (int i = 0; i < ballList.Count; ++i)
        {
            if (ballList[i].BallType == DataMaster.BallType.Bomb && !ballList[i].IsDead)
            {
                ball = ballList[i];
                break;
            }
        }

        while (tutorialStep < 16)
        {
            if (ball)
            {
                UIManager.getInstance.SetPositionTutorialHandClick(UIManager.getInstance.ChangeUIVector(ball.transform.position) + (Vector2.up * 75));
            }

            yield return delayWait;
        }

        UIManager.getInstance.HideTutoObject();

        // The third wave uses large bombs, with thresholds 17, 18 and 19.
        CreateBomb(new Vector2(-0.7f, 4), DataMaster.BombType.BombL);
        CreateBomb(new Vector2(0, 4), DataMaster.BombType.BombL);
        CreateBomb(new Vector2(0.7f, 4), DataMaster.BombType.BombL);

        yield return new WaitForSeconds(1.5f);

        UIManager.getInstance.ShowTutoObject(7);

        for (int i = 0; i < ballList.Count; ++i)
        {
            if (ballList[i].BallType == DataMaster.BallType.Bomb && !ballList[i].IsDead)
            {
                ball = ballList[i];
                break;
            }
        }

        while (tutorialStep < 17)
        {
            if (ball)
            {
                UIManager.getInstance.SetPositionTutorialHandClick(UIManager.getInstance.ChangeUIVector(ball.transform.position) + (Vector2.up * 75));
            }

            yield return delayWait;
        }

        for (int i = 0; i < ballList.Count; ++i)
        {
            if (ballList[i].BallType == DataMaster.BallType.Bomb && !ballList[i].IsDead)
            {
                ball = ballList[i];
                break;
            }
        }

        while (tutorialStep < 18)
        {
            if (ball)
            {
                UIManager.getInstance.SetPositionTutorialHandClick(UIManager.getInstance.ChangeUIVector(ball.transform.position) + (Vector2.up * 75));
            }

            yield return delayWait;
        }

        for (int i = 0; i < ballList.Count; ++i)
        {
            if (ballList[i].BallType == DataMaster.BallType.Bomb && !ballList[i].IsDead)
            {
                ball = ballList[i];
                break;
            }
        }

        while (tutorialStep < 19)
        {
            if (ball)
            {
                UIManager.getInstance.SetPositionTutorialHandClick(UIManager.getInstance.ChangeUIVector(ball.transform.position) + (Vector2.up * 75));
            }

            yield return delayWait;
        }

        UIManager.getInstance.HideTutoObject();
        yield return new WaitForSeconds(1);

        // The damage passed, 999, exceeds the 55 assigned to bossHp at the start of this tutorial.
        HitBoss(999);

        isTuturialMission = false;

        AddScore(1500);
        
        yield return new WaitForSeconds(1.0f);
    }

    /// <summary>
    /// A timed panel variant that first switches off every item button, then shows panel 9 behind
    /// the black frame for 5 s before opening the start UI.
    /// </summary>
    IEnumerator PlayTutorial5()
    {
        yield return new WaitForSeconds(0.59f);

        for (int i = 0; i < (int)DataMaster.ItemType.End; ++i)
        {
            UIManager.getInstance.SetItemButton(i, false);
        }

        UIManager.getInstance.ShowTutoObject(9);
        UIManager.getInstance.SetActiveBlackFrame(true);
        
        yield return new WaitForSeconds(5f);

        UIManager.getInstance.HideTutoObject();
        UIManager.getInstance.SetActiveBlackFrame(false);
        
        yield return new WaitForSeconds(0.5f);

        // Passes index 0 for a Time limit and 1 for any other limit type; the same expression ends
        // most of the timed tutorials below.
        UIManager.getInstance.ShowStartUI(limitType == DataMaster.LimitType.Time ? 0 : 1);
    }

    /// <summary>
    /// Same timed panel pattern with panel 10: a 0.59 s delay, a 5 s display and a 0.5 s pause,
    /// then the start UI.
    /// </summary>
    IEnumerator PlayTutorial6()
    {
        yield return new WaitForSeconds(0.59f);

        UIManager.getInstance.ShowTutoObject(10);
        UIManager.getInstance.SetActiveBlackFrame(true);

        yield return new WaitForSeconds(5f);

        UIManager.getInstance.HideTutoObject();
        UIManager.getInstance.SetActiveBlackFrame(false);

        yield return new WaitForSeconds(0.5f);

        UIManager.getInstance.ShowStartUI(limitType == DataMaster.LimitType.Time ? 0 : 1);
    }

    /// <summary>
    /// Same timed panel pattern with panel 11.
    /// </summary>
    IEnumerator PlayTutorial7()
    {
        yield return new WaitForSeconds(0.59f);

        UIManager.getInstance.ShowTutoObject(11);
        UIManager.getInstance.SetActiveBlackFrame(true);

        yield return new WaitForSeconds(5f);

        UIManager.getInstance.HideTutoObject();
        UIManager.getInstance.SetActiveBlackFrame(false);

        yield return new WaitForSeconds(0.5f);

        UIManager.getInstance.ShowStartUI(limitType == DataMaster.LimitType.Time ? 0 : 1);
    }

    /// <summary>
    /// Same timed panel pattern with panel 12.
    /// </summary>
    IEnumerator PlayTutorial8()
    {
        yield return new WaitForSeconds(0.59f);

        UIManager.getInstance.ShowTutoObject(12);
        UIManager.getInstance.SetActiveBlackFrame(true);

        yield return new WaitForSeconds(5f);

        UIManager.getInstance.HideTutoObject();
        UIManager.getInstance.SetActiveBlackFrame(false);

        yield return new WaitForSeconds(0.5f);

        UIManager.getInstance.ShowStartUI(limitType == DataMaster.LimitType.Time ? 0 : 1);
    }

    /// <summary>
    /// Same timed panel pattern with panel 1, and it also hides the tutorial hand when the panel
    /// appears.
    /// </summary>
    IEnumerator PlayTutorial9()
    {
        yield return new WaitForSeconds(0.59f);

        UIManager.getInstance.ShowTutoObject(1);
        UIManager.getInstance.HideTutorialHand();
        UIManager.getInstance.SetActiveBlackFrame(true);

        yield return new WaitForSeconds(5f);

        UIManager.getInstance.HideTutoObject();
        UIManager.getInstance.SetActiveBlackFrame(false);

        yield return new WaitForSeconds(0.5f);

        UIManager.getInstance.ShowStartUI(limitType == DataMaster.LimitType.Time ? 0 : 1);
    }

    /// <summary>
    /// Same timed panel pattern with panel 3.
    /// </summary>
    IEnumerator PlayTutorial10()
    {
        yield return new WaitForSeconds(0.59f);

        UIManager.getInstance.ShowTutoObject(3);
        UIManager.getInstance.SetActiveBlackFrame(true);

        yield return new WaitForSeconds(5f);

        UIManager.getInstance.HideTutoObject();
        UIManager.getInstance.SetActiveBlackFrame(false);

        yield return new WaitForSeconds(0.5f);

        UIManager.getInstance.ShowStartUI(limitType == DataMaster.LimitType.Time ? 0 : 1);
    }
    
    /// <summary>
    /// Same timed panel pattern with panel 4.
    /// </summary>
    IEnumerator PlayTutorial11()
    {
        yield return new WaitForSeconds(0.59f);

        UIManager.getInstance.ShowTutoObject(4);
        UIManager.getInstance.SetActiveBlackFrame(true);

        yield return new WaitForSeconds(5f);

        UIManager.getInstance.HideTutoObject();
        UIManager.getInstance.SetActiveBlackFrame(false);

        yield return new WaitForSeconds(0.5f);

        UIManager.getInstance.ShowStartUI(limitType == DataMaster.LimitType.Time ? 0 : 1);
    }

    /// <summary>
    /// Item tutorial. It resets the game, starts the time and score counters and
    /// CreateItemTutorialBalls(1), then waits through step 21 to 22 with the item button focused.
    /// It waits to 23 with the hand over the first live blue ball, and to 24 with panel 92. It then
    /// pushes a bomb and starts BombPlay. After 2 s it clears the tutorial and game flags, resets
    /// the UI and restarts the normal flow through StartProcess.
    /// </summary>
    IEnumerator PlayTutorial12()
    {
        Init();
        isEnableRebornBall = false;
        UIManager.getInstance.SetActiveForceButton(false);
        for (int i = 0; i < (int)DataMaster.ItemType.End; ++i)
        {
            UIManager.getInstance.SetItemButton(i, false);
        }

        isTuturialMission = true;
        tutorialStep = 21;

        // A zero-second wait still suspends the coroutine, so the flags below are set on a later
        // frame than Init.
        yield return new WaitForSeconds(0);

        var delayWait = new WaitForSeconds(0.1f);

        isPlayable = true;
        isGameMode = true;
        PlayGameMusic();

        // Unlike PlayTutorial4 and PlayTutorial16, this tutorial also runs TimeCounter.
        StartCoroutine(TimeCounter());

        StartCoroutine(ScoreCounter());

        StartCoroutine(CreateItemTutorialBalls(1));

        yield return new WaitForSeconds(1.5f);

        // Grants one Rainbow item only when the stage is a new clear and Item2Count is zero, so a
        // replay or an already owned item grants nothing. ResetItemCountText below refreshes the
        // counts.
        if(isNewStageClear && PlayerInfoManager.getInstance.Item2Count == 0)
        {
            PlayerInfoManager.getInstance.AddItemCount(DataMaster.ItemType.Rainbow, 1);
        }

        UIManager.getInstance.ShowTutoObject(90);

        for (int i = 0; i < 4; ++i)
        {
            UIManager.getInstance.SetItemButton(1, true);
        }

        ResetItemCountText();
        UIManager.getInstance.SetActiveItemFreeImage(0, true);
        UIManager.getInstance.ShowTutoFocusObject(2);

        // Waits for step 21 to become 22 before the free image and the focus are removed.
        while (tutorialStep < 22)
        {
            yield return delayWait;
        }

        UIManager.getInstance.SetActiveItemFreeImage(0, false);
        UIManager.getInstance.HideTutoFocusObject();
        UIManager.getInstance.HideTutoObject();

        yield return new WaitForSeconds(0.5f);

        UIManager.getInstance.ShowTutoObject(91);

        Ball ball = null;

        for (int i = 0; i < ballList.Count; ++i)
        {
            // The target here is the first live Blue ball, and the hand sits 50 UI units above it
            // rather than the 75 used for bombs.
            if (ballList[i].BallType == DataMaster.BallType.Blue && !ballList[i].IsDead)
            {
                ball = ballList[i];
                break;
            }
        }

        while (tutorialStep < 23)
        {
            if (ball)
            {
                UIManager.getInstance.SetPositionTutorialHandClick(UIManager.getInstance.ChangeUIVector(ball.transform.position) + (Vector2.up * 50));
            }

            yield return delayWait;
        }


        UIManager.getInstance.HideTutoObject();

        yield return new WaitForSeconds(0.5f);

        UIManager.getInstance.ShowTutoObject(92);

        while (tutorialStep < 24)
        {
            yield return delayWait;
        }

        UIManager.getInstance.HideTutoObject();

        yield return new WaitForSeconds(0.5f);

        // Takes the first ball of type Bomb in list order, without an IsDead test, pushes it onto
        // bombList and sets its bomb area. BombPlay is started right after.
        for (int i = 0; i < ballList.Count; ++i)
        {
            if (ballList[i].BallType == DataMaster.BallType.Bomb)
            {
                bombList.Push(ballList[i]);
                SetBombArea(ballList[i]);
                break;
            }
        }

        StartCoroutine(BombPlay());

        // The 2 s wait gives BombPlay time to run before play is switched off. The flags are
        // cleared before UIManager.Init and StartProcess, so the normal start runs with the
        // tutorial mission flag off.
        yield return new WaitForSeconds(2.0f);
        isTuturialMission = false;
        isPlayable = false;
        isGameMode = false;

        UIManager.getInstance.Init();

        StartCoroutine(StartProcess());
    }

    /// <summary>
    /// Timed panel with panel 5. The tutorial hand is hidden one yield after the panel is shown,
    /// not together with it.
    /// </summary>
    IEnumerator PlayTutorial13()
    {
        yield return new WaitForSeconds(0.59f);
        UIManager.getInstance.ShowTutoObject(5);
        UIManager.getInstance.SetActiveBlackFrame(true);

        yield return new WaitForSeconds(0);
        UIManager.getInstance.HideTutorialHand();

        yield return new WaitForSeconds(5f);

        UIManager.getInstance.HideTutoObject();
        UIManager.getInstance.SetActiveBlackFrame(false);

        yield return new WaitForSeconds(0.5f);

        UIManager.getInstance.ShowStartUI(limitType == DataMaster.LimitType.Time ? 0 : 1);
    }

    /// <summary>
    /// Teaches one item. itemIndex picks the item and the focused object (itemIndex + 3, so index 1
    /// focuses 4). Step 25 to 26 waits while that object is focused. Item-use mode is then turned
    /// on for the item, and the hand follows the first live blue ball with Hp 0 until step 27. On a
    /// new stage clear, the matching item is granted if its count is zero, and then the start UI
    /// opens.
    /// </summary>
    IEnumerator PlayTutorial14(int itemIndex = 0)
    {
        var delayWait = new WaitForSeconds(0.1f);

        tutorialStep = 25;
        
        isTuturialMission = true;

        yield return new WaitForSeconds(0.485f);
        UIManager.getInstance.ShowTutoFocusObject(itemIndex + 3);
        yield return new WaitForSeconds(1f);
        // The tutorial box button appears one second after the focus, before the wait for step 26
        // begins.
        objTutoboxButton.SetActive(true);       
        
        while (tutorialStep < 26)
        {
            yield return delayWait;
        }

        // The cast uses itemIndex as the ItemType value, and the same index selects the item
        // button whose effect is turned on below.
        itemType = (DataMaster.ItemType)itemIndex;

        isUseItemMode = true;
        UIManager.getInstance.SetItemButtonEffect(itemIndex, isUseItemMode);

        UIManager.getInstance.HideTutoFocusObject();
        UIManager.getInstance.ShowTutoObject(93);

        Ball ball = null;
        
        for (int i = 0; i < ballList.Count; ++i)
        {
            // Only a blue ball that is alive and has Hp 0 qualifies. If none exists, the hand is
            // not moved during this wait.
            if (ballList[i].BallType == DataMaster.BallType.Blue && !ballList[i].IsDead && ballList[i].Hp == 0)
            {
                ball = ballList[i];
                break;
            }
        }

        while (tutorialStep < 27)
        {
            if (ball)
            {
                UIManager.getInstance.SetPositionTutorialHandClick(UIManager.getInstance.ChangeUIVector(ball.transform.position) + (Vector2.up * 50));
            }

            yield return delayWait;
        }

        UIManager.getInstance.HideTutoObject();

        yield return new WaitForSeconds(0.5f);
        
        if(isNewStageClear)
        {
            // Index 0 grants Hammer (Item1Count), 1 Rainbow (Item2Count), 2 Pallette (Item3Count)
            // and 3 Bomb (Item4Count); any other index grants nothing. Each grant adds one, and
            // only when that count is zero.
            switch (itemIndex)
            {
                case 0:
                    if (PlayerInfoManager.getInstance.Item1Count == 0)
                        PlayerInfoManager.getInstance.AddItemCount(DataMaster.ItemType.Hammer, 1);
                    break;
                case 1:
                    if (PlayerInfoManager.getInstance.Item2Count == 0)
                        PlayerInfoManager.getInstance.AddItemCount(DataMaster.ItemType.Rainbow, 1);
                    break;
                case 2:
                    if (PlayerInfoManager.getInstance.Item3Count == 0)
                        PlayerInfoManager.getInstance.AddItemCount(DataMaster.ItemType.Pallette, 1);
                    break;
                case 3:
                    if (PlayerInfoManager.getInstance.Item4Count == 0)
                        PlayerInfoManager.getInstance.AddItemCount(DataMaster.ItemType.Bomb, 1);
                    break;
            }
        }


        // Runs whether or not an item was granted, refreshing the item count text before the start
        // UI appears.
        ResetItemCountText();
        
        isTuturialMission = false;
        
        UIManager.getInstance.ShowStartUI(limitType == DataMaster.LimitType.Time ? 0 : 1);
    }

    /// <summary>
    /// Timed panel with panel 14, using the same timing as the others.
    /// </summary>
    IEnumerator PlayTutorial15()
    {
        yield return new WaitForSeconds(0.59f);

        UIManager.getInstance.ShowTutoObject(14);
        UIManager.getInstance.SetActiveBlackFrame(true);
        yield return new WaitForSeconds(5f);
        UIManager.getInstance.HideTutoObject();
        UIManager.getInstance.SetActiveBlackFrame(false);

        yield return new WaitForSeconds(0.5f);

        UIManager.getInstance.ShowStartUI(limitType == DataMaster.LimitType.Time ? 0 : 1);
    }

    /// <summary>
    /// UFO tutorial. The first wave is three yellow balls and a 3 hp UFO (step 28 to 29). The
    /// second wave is four yellow balls with a 4 hp UFO in the middle (step to 30). Then a 9 hp UFO
    /// appears with one small, one medium and one large bomb, and three increments take
    /// tutorialStep to 33. Afterwards the first live UFO takes 999 damage and 1500 points are
    /// added.
    /// </summary>
    IEnumerator PlayTutorial16()
    {
        Init();
        isEnableRebornBall = false;
        UIManager.getInstance.SetActiveForceButton(false);
        
        for (int i = 0; i < (int)DataMaster.ItemType.End; ++i)
        {
            UIManager.getInstance.SetItemButton(i, false);
        }

        isTuturialMission = true;
        tutorialStep = 28;
        // Matches the three UFOs this script creates: one in each CreateTutorialUFONBalls call and
        // the 9 hp one below.
        leftUFO = 3;

        yield return new WaitForSeconds(0.5f);

        var delayWait = new WaitForSeconds(0.1f);

        // Started without waiting, like the second wave below. Its help mark over the UFO begins
        // about 2 s after the call and lasts about 1 s, while this coroutine shows panel 14 after
        // 1.5 s.
        StartCoroutine(CreateTutorialUFONBalls(3));

        PlayGameMusic();

        isPlayable = true;
        isGameMode = true;

        StartCoroutine(ScoreCounter());

        yield return new WaitForSeconds(1.5f);

        UIManager.getInstance.ShowTutoObject(14);

        while (tutorialStep < 29)
        {
            yield return delayWait;
        }

        UIManager.getInstance.HideTutoObject();

        yield return new WaitForSeconds(1.5f);

        StartCoroutine(CreateTutorialUFONBalls(4));

        yield return new WaitForSeconds(1.5f);

        UIManager.getInstance.ShowTutoObject(15);

        while (tutorialStep < 30)
        {
            yield return delayWait;
        }

        UIManager.getInstance.HideTutoObject();

        yield return new WaitForSeconds(1.5f);

        // ufoHpMax is assigned immediately before every CreateUFOBall call in this file; here it
        // is 9, against 3 and 4 in the two waves.
        ufoHpMax = 9;
        var ufoBallTemp = CreateUFOBall(0);
        ufoBallTemp.transform.localPosition = new Vector2(0, 4);

        yield return new WaitForSeconds(0.5f);

        Ball ball = null;

        // One bomb of each size spawns at x -0.7, 0 and 0.7. Each of the three waits below
        // retargets the first live bomb.
        CreateBomb(new Vector2(-0.7f, 4), DataMaster.BombType.BombS);
        CreateBomb(new Vector2(0, 4), DataMaster.BombType.BombM);
        CreateBomb(new Vector2(0.7f, 4), DataMaster.BombType.BombL);

        yield return new WaitForSeconds(1.5f);

        UIManager.getInstance.ShowTutoObject(16);

        for (int i = 0; i < ballList.Count; ++i)
        {
            if (ballList[i].BallType == DataMaster.BallType.Bomb && !ballList[i].IsDead)
            {
                ball = ballList[i];
                break;
            }
        }

        while (tutorialStep < 31)
        {
            if (ball)
            {
                UIManager.getInstance.SetPositionTutorialHandClick(UIManager.getInstance.ChangeUIVector(ball.transform.position) + (Vector2.up * 75));
            }

            yield return delayWait;
        }

        for (int i = 0; i < ballList.Count; ++i)
        {
            if (ballList[i].BallType == DataMaster.BallType.Bomb && !ballList[i].IsDead)
            {
                ball = ballList[i];
                break;
            }
        }

        while (tutorialStep < 32)
        {
            if (ball)
            {
                UIManager.getInstance.SetPositionTutorialHandClick(UIManager.getInstance.ChangeUIVector(ball.transform.position) + (Vector2.up * 75));
            }

            yield return delayWait;
        }

        for (int i = 0; i < ballList.Count; ++i)
        {
            if (ballList[i].BallType == DataMaster.BallType.Bomb && !ballList[i].IsDead)
            {
                ball = ballList[i];
                break;
            }
        }

        while (tutorialStep < 33)
        {
            if (ball)
            {
                UIManager.getInstance.SetPositionTutorialHandClick(UIManager.getInstance.ChangeUIVector(ball.transform.position) + (Vector2.up * 75));
            }

            yield return delayWait;
        }

        UIManager.getInstance.HideTutoObject();
        yield return new WaitForSeconds(0.5f);

        // Cleared so that, if no live UFO is found, the last bomb reference is not passed to
        // DamageToUFO.
        ball = null;

        for (int i = 0; i < ballList.Count; ++i)
        {
            if (ballList[i].BallType == DataMaster.BallType.UFO && !ballList[i].IsDead)
            {
                ball = ballList[i];
                break;
            }
        }

        if (ball)
        {
            // The damage passed, 999, is far above the 9 hp set for the last UFO.
            DamageToUFO(ball, 999);
        }
        
        isTuturialMission = false;

        AddScore(1500);

        yield return new WaitForSeconds(1.0f);
    }

    /// <summary>
    /// Shows panel 17 with focus object 7 and waits for tutorialStep to go from 33 to 34. It then
    /// clears the mission flag and opens the start UI with index 0, whatever limitType is. It does
    /// not set isTuturialMission to true itself.
    /// </summary>
    IEnumerator PlayTutorial17()
    {
        tutorialStep = 33;

        var delayWait = new WaitForSeconds(0.1f);

        yield return new WaitForSeconds(0.45f);
        UIManager.getInstance.ShowTutoFocusObject(7);
        UIManager.getInstance.ShowTutoObject(17);

        yield return new WaitForSeconds(1f);

        objTutoboxButton.SetActive(true);

        while (tutorialStep < 34)
        {
            yield return delayWait;
        }

        UIManager.getInstance.HideTutoObject();
        UIManager.getInstance.HideTutoFocusObject();
        isTuturialMission = false;

        yield return new WaitForSeconds(0.5f);

        UIManager.getInstance.ShowStartUI(0);
    }

    /// <summary>
    /// Same timed panel pattern with panel 18.
    /// </summary>
    IEnumerator PlayTutorial18()
    {
        yield return new WaitForSeconds(0.59f);
        UIManager.getInstance.ShowTutoObject(18);
        UIManager.getInstance.SetActiveBlackFrame(true);
        yield return new WaitForSeconds(5f);
        UIManager.getInstance.HideTutoObject();
        UIManager.getInstance.SetActiveBlackFrame(false);

        yield return new WaitForSeconds(0.5f);

        UIManager.getInstance.ShowStartUI(limitType == DataMaster.LimitType.Time ? 0 : 1);
    }

    /// <summary>
    /// Same timed panel pattern with panel 19.
    /// </summary>
    IEnumerator PlayTutorial19()
    {
        yield return new WaitForSeconds(0.59f);

        UIManager.getInstance.ShowTutoObject(19);
        UIManager.getInstance.SetActiveBlackFrame(true);
        yield return new WaitForSeconds(5f);
        UIManager.getInstance.HideTutoObject();
        UIManager.getInstance.SetActiveBlackFrame(false);

        yield return new WaitForSeconds(0.5f);

        UIManager.getInstance.ShowStartUI(limitType == DataMaster.LimitType.Time ? 0 : 1);
    }

    /// <summary>
    /// Same timed panel pattern with panel 20.
    /// </summary>
    IEnumerator PlayTutorial20()
    {
        yield return new WaitForSeconds(0.59f);

        UIManager.getInstance.ShowTutoObject(20);
        UIManager.getInstance.SetActiveBlackFrame(true);
        yield return new WaitForSeconds(5f);
        UIManager.getInstance.HideTutoObject();
        UIManager.getInstance.SetActiveBlackFrame(false);

        yield return new WaitForSeconds(0.5f);

        UIManager.getInstance.ShowStartUI(limitType == DataMaster.LimitType.Time ? 0 : 1);
    }

    /// <summary>
    /// Same timed panel pattern with panel 21.
    /// </summary>
    IEnumerator PlayTutorial21()
    {
        yield return new WaitForSeconds(0.59f);

        UIManager.getInstance.ShowTutoObject(21);
        UIManager.getInstance.SetActiveBlackFrame(true);
        yield return new WaitForSeconds(5f);
        UIManager.getInstance.HideTutoObject();
        UIManager.getInstance.SetActiveBlackFrame(false);

        yield return new WaitForSeconds(0.5f);

        UIManager.getInstance.ShowStartUI(limitType == DataMaster.LimitType.Time ? 0 : 1);
    }

    /// <summary>
    /// Shows focus object 8 with limitType temporarily set to Turn, waits for step 35 to become 36,
    /// then shows panel 22 behind the black frame for 3 s. Afterwards limitType is set to Time and
    /// the timer is reset, so the closing ShowStartUI expression evaluates to 0.
    /// </summary>
    IEnumerator PlayTutorial22()
    {
        tutorialStep = 35;
        limitType = DataMaster.LimitType.Turn;

        var delayWait = new WaitForSeconds(0.1f);
        
        yield return new WaitForSeconds(0.59f);

        UIManager.getInstance.ShowTutoFocusObject(8);

        yield return new WaitForSeconds(1f);

        objTutoboxButton.SetActive(true);

        while (tutorialStep < 36)
        {
            yield return delayWait;
        }

        UIManager.getInstance.HideTutoFocusObject();
        UIManager.getInstance.ShowTutoObject(22);
        UIManager.getInstance.SetActiveBlackFrame(true);

        yield return new WaitForSeconds(3f);

        UIManager.getInstance.HideTutoObject();
        UIManager.getInstance.SetActiveBlackFrame(false);

        limitType = DataMaster.LimitType.Time;
        ResetTimer();

        yield return new WaitForSeconds(0.5f);

        UIManager.getInstance.ShowStartUI(limitType == DataMaster.LimitType.Time ? 0 : 1);
    }

    /// <summary>
    /// Timed panel with panel 14 again, hiding the tutorial hand as PlayTutorial9 does.
    /// </summary>
    IEnumerator PlayTutorial23()
    {
        yield return new WaitForSeconds(0.59f);

        UIManager.getInstance.ShowTutoObject(14);
        UIManager.getInstance.HideTutorialHand();
        UIManager.getInstance.SetActiveBlackFrame(true);

        yield return new WaitForSeconds(5f);

        UIManager.getInstance.HideTutoObject();
        UIManager.getInstance.SetActiveBlackFrame(false);

        yield return new WaitForSeconds(0.5f);

        UIManager.getInstance.ShowStartUI(limitType == DataMaster.LimitType.Time ? 0 : 1);
    }

    /// <summary>
    /// Each call moves tutorialStep up by one and so releases one wait loop in whichever
    /// interactive tutorial is running. For example, PlayTutorial4 starts at 9 and needs ten calls
    /// to pass its last threshold of 19.
    /// </summary>
    private void AddTutorialStep()
    {
        tutorialStep++;
    }

    /// <summary>
    /// Places count yellow balls in a row at y 4, 0.7 apart, starting at -Truncate(count / 2) ×
    /// 0.7. For count 7 that is -3 × 0.7 = -2.1, giving x -2.1, -1.4 … 2.1. Even counts are not
    /// centred: count 4 gives -1.4 to 0.7.
    /// </summary>
    IEnumerator CreateTutorialBalls(int count)
    {
        var ball = default(Ball);
        var posX = -Convert.ToSingle(Math.Truncate(count * 0.5f)) * 0.7f;
        var delay = new WaitForSeconds(0);

        for (int i = 0; i < count; ++i)
        {
            ball = CreateTypeBall(DataMaster.BallType.Yellow);
            ball.transform.localPosition = new Vector2(posX, 4);

            posX += 0.7f;
            yield return delay;
            // Each ball is added to ballList only after the yield, so for that interval it exists
            // without being in the list that the tutorial searches scan.
            ballList.Add(ball);
        }
    }

    /// <summary>
    /// Works like CreateTutorialBalls but leaves room for one UFO, starting at -Truncate((count +
    /// 1) / 2) × 0.7. For count 3 the start is -1.4: yellow balls at -1.4, -0.7 and 0, and a 3 hp
    /// UFO at 0.7 after the loop. For count 4 the start is also -1.4: yellows at -1.4 and -0.7, a 4
    /// hp UFO at 0, then yellows at 0.7 and 1.4. Other counts create no UFO.
    /// </summary>
    IEnumerator CreateTutorialUFONBalls(int count)
    {
        var ball = default(Ball);
        var ufoBallTemp = default(Ball);
        var posX = -Convert.ToSingle(Math.Truncate((count + 1) * 0.5f)) * 0.7f;
        var delay = new WaitForSeconds(0);

        for (int i = 0; i < count; ++i)
        {
            // The UFO is inserted before the third yellow ball and takes its slot, shifting the
            // remaining balls right by 0.7.
            if(count == 4 && i == 2)
            {
                ufoHpMax = 4;
                ufoBallTemp = CreateUFOBall(0);
                ufoBallTemp.transform.localPosition = new Vector2(posX, 4);
                posX += 0.7f;
            }

            ball = CreateTypeBall(DataMaster.BallType.Yellow);
            ball.transform.localPosition = new Vector2(posX, 4);
            posX += 0.7f;
            yield return delay;
            ballList.Add(ball);
        }

        if(count == 3)
        {
            ufoHpMax = 3;
            ufoBallTemp = CreateUFOBall(0);
            ufoBallTemp.transform.localPosition = new Vector2(posX, 4);
        }

        yield return new WaitForSeconds(0.5f);

        // Unity's bool test is false while ufoBallTemp is still default, so counts other than 3
        // and 4 end after the 0.5 s wait. The test is also false if the UFO has already been
        // destroyed.
        if (ufoBallTemp)
        {
            yield return new WaitForSeconds(1.5f);


            var delayUFO = new WaitForSeconds(0.05f);
            UIManager.getInstance.SetActiveHelpMark(true, 0);

            // Twenty updates at 0.05 s keep the help mark over the UFO's current position for
            // about one second before it is hidden.
            for (var k = 0; k < 20; ++k)
            {
                UIManager.getInstance.SetTargetHelpMark(ufoBallTemp.transform.position);
                yield return delayUFO;
            }

            UIManager.getInstance.SetActiveHelpMark(false, 0);
        }
    }
}
