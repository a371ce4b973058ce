/*
 * Resolves a player's chain of selected balls and handles the ball lifecycle around it: spawning
 * balls, bosses, bombs and walls from pools, scoring, rank-game level-ups, turn counting and the
 * mark/focus/glow state of the selection. MatchCheck drives one resolution: it reads the chain in
 * checkList, kills or damages its balls, counts the kills into goalCount, and uses that count to
 * pick a bomb, score the chain and update goals. It then resolves the boss, UFOs, rocks and seeds,
 * clears the selection through UnMarkAll and ends the turn. The methods share checkList,
 * recommandList, ballList, deadList, ballTypeNumList and ballCreateCount. CreateRandomBall and
 * DestroyBall keep ballTypeNumList balanced between them.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using DataMaster;
using PelneLor;

public partial class GameMaster : MonoBehaviour
{
  #region Ball Effect Methods

  /// <summary>
  /// Returns silently when sparkCoinPool is empty. Otherwise the pool and BallType.End go to
  /// StartDestroyEffect, and the instance is also pushed on destroyEffectList.
  /// </summary>
  private void ShowSparkCoinEffect(Vector2 pos)
  {
    var effectInst = sparkCoinPool.Pop();
    if (!effectInst)
    {
      return;
    }
    var effect = effectInst.GetComponent<BallDestroyEffect>();
    if (effect)
    {
      effect.StartDestroyEffect(sparkCoinPool, BallType.End);
      effect.transform.position = pos;
      destroyEffectList.Push(effectInst);
    }
  }

  #endregion

  #region Mouse Input and Pull Ball Methods

  /// <summary>
  /// Forwards to FindMatchBalls with its flag set to true.
  /// </summary>
  private void GlowMatchBall(Ball ball)
  {
    FindMatchBalls(ball, true);
  }

  /// <summary>
  /// Sums the per-position score for chain positions 0 to matchBallCount-1, so a count of zero or
  /// less returns 0. If matchCheckCount were 3, five balls would score 10+10+10+20+30 = 80.
  /// </summary>
  private int GetBallsScore(int matchBallCount)
  {
    int result = 0;
    for(int i=0; i<matchBallCount; i++)
    {
      result += GetBallScore(i);
    }

    return result;
  }

  /// <summary>
  /// Positions below matchCheckCount earn the base 10. Each position at or past it adds another 10,
  /// so position matchCheckCount earns 20 and the one after it earns 30.
  /// </summary>
  private int GetBallScore(int matchIndex)
  {
    if (matchIndex >= matchCheckCount)
    {
      return 10 + 10 * ((matchIndex + 1) - matchCheckCount); //SCORE_BALL_BASE_DEFAULT
    }
    
    return 10; //SCORE_BALL_BASE_DEFAULT
  }

  #endregion

  #region Create Ball

  /// <summary>
  /// Returns null when the pool is empty. SetBallCreatePos runs before InitBall and advances
  /// ballCreateCount, so InitBall receives the already advanced (or wrapped) counter. Unlike
  /// CreateRandomBall, this does not touch ballTypeNumList.
  /// </summary>
  private Ball CreateTypeBall(BallType ballType = BallType.Yellow)
  {
    var ballInst = ballPool.Pop();
    if (!ballInst)
    {
      return null;
    }
    var ball = ballInst.GetComponent<Ball>();
    if (ball)
    {
      SetBallCreatePos(ball);
      ball.InitBall(ballType, ballCreateCount);
    }
    return ball;
  }

  /// <summary>
  /// Each random spawn takes one from that type's remaining count in ballTypeNumList, and
  /// DestroyBall adds it back. Types whose value is past the array's end are not counted. The
  /// decrement happens even if the instance has no Ball component.
  /// </summary>
  private Ball CreateRandomBall(bool isFirstSet = false)
  {
    var ballInst = ballPool.Pop();
    if (!ballInst)
    {
      return null;
    }
    var ball = ballInst.GetComponent<Ball>();
    var ballType = BallType.Yellow;
    ballType = GetRandomBallType(isFirstSet);
    if (ballTypeNumList.Length > Convert.ToInt32(ballType))
    {
      ballTypeNumList[Convert.ToInt32(ballType)]--;
    }
    if (ball)
    {
      SetBallCreatePos(ball);
      ball.InitBall(ballType, ballCreateCount);
    }

    return ball;
  }

  /// <summary>
  /// In debug mode nothing is drawn and the previous lastBallType is returned again.
  /// </summary>
  private BallType GetRandomBallType(bool isFirstSet, BallType denyType = BallType.End)
  {
    if (!isDebugMode)
    {
      // For the first set, the type with the largest remaining count is picked. The strict
      // comparison keeps the lowest index on ties. If no count is above zero, lastBallType stays
      // unchanged.
      if (isFirstSet)
      {
        int maxValue = 0;
        for (int i = 0; i < ballTypeNumList.Length; i++)
        {
          if (ballTypeNumList[i] > maxValue)
          {
            maxValue = ballTypeNumList[i];
            lastBallType = (BallType)i;
          }
        }
      }
      else
      {
        // Random.Next excludes its upper bound, so ranPer falls in 1 to ballTypePerSum+50. The
        // first non-zero entry that is at least ranPer wins. A draw above every entry picks
        // nothing and returns the previous lastBallType.
        int ranPer = rand.Next(1, ballTypePerSum + 1 + 50);
        for (int i = 0; i < ballTypePerList.Length; i++)
        {
          if (ballTypePerList[i] != 0 && ranPer <= ballTypePerList[i])
          {
            // Hitting the denied type triggers a fresh draw through recursion.
            if (i == Convert.ToInt32(denyType))
            {
              lastBallType = GetRandomBallType(isFirstSet, denyType);
            }
            else
            {
              lastBallType = (BallType)i;
            }
            break;
          }
        }
      }
    }
    return lastBallType;
  }

  /// <summary>
  /// Returns null when the pool is empty; otherwise leftBoss drops by one even if the instance has
  /// no Ball component.
  /// </summary>
  private Ball CreateBossBall()
  {
    var ballInst = ballPool.Pop();
    if (!ballInst)
    {
      return null;
    }
    // The boss letter from DBManager selects a bomb size: 'A' gives BombS, 'B' BombM, 'C' BombL.
    // Any other letter gives BombType.End.
    var bossType = DBManager.getInstance.GetBossType(
     PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum, missionStep);
    BombType bombType;
    switch (bossType)
    {
      case 'A':
        bombType = BombType.BombS; break;
      case 'B':
        bombType = BombType.BombM; break;
      case 'C':
        bombType = BombType.BombL; break;
      default:
        bombType = BombType.End; break;
    }
    var ball = ballInst.GetComponent<Ball>();
    if (ball)
    {
      ball.transform.localPosition = new Vector2(0f, 4f);
      ball.InitBoss(bombType);
      // The shared boss HP image is shown and attached only for a boss with no bomb type. For
      // bomb-type bosses it is hidden.
      objImageBossHp.SetActive(bombType == BombType.End);
      if (bombType == BombType.End)
      {
        SetBossHpTarget(ball);
      }
      bossBall = ball;
    }
    leftBoss--;
    return ball;
  }

  /// <summary>
  /// Places the big boss at the spawn point, hides the lightning effect and activates it before
  /// InitBigBoss and its animation start.
  /// </summary>
  private void InitBigBossBall()
  {
    bigBossBall.transform.localPosition = new Vector2(0f, 4f);
    objLightningEffect.SetActive(false);
    bigBossBall.gameObject.SetActive(true);
    bigBossBall.InitBigBoss();
    StartBigBossAnimation();
  }

  /// <summary>
  /// Rerolls every live ball whose type value is 5 or less, denying its current type. A draw that
  /// matches no entry returns lastBallType, which may still equal the current type.
  /// </summary>
  public void CheckChangeBall()
  {
    foreach (var ball in ballList)
    {
      if ((int)ball.BallType <= 5 && ball.Hp > 0)
      {
        ball.ChangeBallType(GetRandomBallType(false, ball.BallType));
      }
    }
  }

  /// <summary>
  /// Link balls spawn at the fixed point (0, 4) and are not added to ballList here.
  /// </summary>
  private Ball CreateLinkBall()
  {
    var ballInst = ballPool.Pop();
    if (!ballInst)
    {
      return null;
    }
    var ball = ballInst.GetComponent<Ball>();
    if (ball)
    {
      ball.transform.localPosition = new Vector2(0f, 4f);
      ball.InitLink();
    }
    return ball;
  }

  /// <summary>
  /// Walls are instantiated rather than pooled, and are tracked in wallList so ClearAllWall can
  /// destroy them. Each is parented under the ball pool at world position (0, 0.4).
  /// </summary>
  private void CreateWall()
  {
    var wallInst = Instantiate(objWall);
    wallList.Add(wallInst);
    wallInst.transform.parent = ballPool.transform;
    wallInst.transform.position = Vector2.up * 0.4f;
  }

  /// <summary>
  /// dropGoalCountAll is decremented before it sets the column. The remainder mod 3 picks x = -1.5,
  /// 0.5 or 2.5; for example, a count of 5 gives 5 % 3 = 2 and x = 2.5. C# keeps the sign of a
  /// negative count, so -1 gives x = -3.5.
  /// </summary>
  private Ball CreateDropBall(int dropIndex = 1)
  {
    var ballInst = ballPool.Pop();
    if (!ballInst)
    {
      return null;
    }
    dropGoalCountAll--;
    var ball = ballInst.GetComponent<Ball>();
    if (ball)
    {
      ball.transform.localPosition = new Vector2(-1.5f + (dropGoalCountAll % 3) * 2f, 4f);
      ball.InitDrop(0, 0);
      seedBallList.Add(ball);
    }
    return ball;
  }

  /// <summary>
  /// Stores the ball's bomb type in selectBomb and loads the ball into the matching area model.
  /// Types other than S, M and L set selectBomb but initialise no area.
  /// </summary>
  private void SetBombArea(Ball bomb)
  {
    if (!bomb)
    {
      return;
    }
    selectBomb = bomb.BombType;
    switch (bomb.BombType)
    {
      case BombType.BombS: bombSAreaPrefab.GetComponent<Bomb>().InitBomb(bomb); break;
      case BombType.BombM: bombMAreaPrefab.GetComponent<Bomb>().InitBomb(bomb); break;
      case BombType.BombL: bombLAreaPrefab.GetComponent<Bomb>().InitBomb(bomb); break;
    }
  }

  /// <summary>
  /// Resets selectBomb to End and empties the area model's ball list, undoing SetBombArea.
  /// </summary>
  private void DisableBombArea(Ball bomb)
  {
    if (!bomb)
    {
      return;
    }
    selectBomb = BombType.End;
    switch (bomb.BombType)
    {
      case BombType.BombS: bombSAreaPrefab.GetComponent<Bomb>().ClearBallList(); break;
      case BombType.BombM: bombMAreaPrefab.GetComponent<Bomb>().ClearBallList(); break;
      case BombType.BombL: bombLAreaPrefab.GetComponent<Bomb>().ClearBallList(); break;
    }
  }

  /// <summary>
  /// Unchecked recommendation glows are hidden first so that only the bomb's area is highlighted. A
  /// live boss is added to the area before it is drawn.
  /// </summary>
  private void ShowBombArea() //초록 표시
  {
    HideAllUnCheckedGlowBall();

    if (selectBomb != BombType.End)
    {
      Bomb bomb = GetBombModel(selectBomb);
      if (bossBall && !bossBall.IsDead)
      {
        bomb.AddBombArea(bossBall);
      }
      bomb.ShowBombArea();
    }
  }

  /// <summary>
  /// Maps a bomb size to its area model; End or any other value yields null.
  /// </summary>
  private Bomb GetBombModel(BombType type)
  {
    switch (type)
    {
      case BombType.BombS: return bombSAreaPrefab.GetComponent<Bomb>();
      case BombType.BombM: return bombMAreaPrefab.GetComponent<Bomb>();
      case BombType.BombL: return bombLAreaPrefab.GetComponent<Bomb>();
    }
    return null;
  }

  /// <summary>
  /// BallNum indexes the pool of UFO HP images, and an index past its end is skipped. Reparenting
  /// with zero local position and rotation makes the image follow the ball.
  /// </summary>
  private void SetUFOHpTarget(Ball ball)
  {
    if (!ball)
    {
      return;
    }
    int i = ball.BallNum;
    if (i >= objImageUFOHps.Length)
    {
      return;
    }
    objImageUFOHps[i].SetActive(true);
    objImageUFOHps[i].transform.SetParent(ball.transform);
    objImageUFOHps[i].transform.localPosition = Vector2.zero;
    objImageUFOHps[i].transform.localRotation = Quaternion.identity;
  }

  /// <summary>
  /// There is a single boss HP image, so attaching it to a ball moves it off any previous boss.
  /// </summary>
  private void SetBossHpTarget(Ball ball)
  {
    if (!ball)
    {
      return;
    }
    objImageBossHp.SetActive(true);
    objImageBossHp.transform.SetParent(ball.transform);
    objImageBossHp.transform.localPosition = Vector2.zero;
    objImageBossHp.transform.localRotation = Quaternion.identity;
  }

  /// <summary>
  /// Spawns a new bomb ball at the target's world position and adds it to ballList. The target
  /// itself is left as it is.
  /// </summary>
  private void CreateBomb(Ball targetBall, BombType bombType)
  {
    if (!targetBall)
    {
      return;
    }
    var ballInst = ballPool.Pop();
    if (!ballInst)
    {
      return;
    }
    var ball = ballInst.GetComponent<Ball>();
    if (ball)
    {
      ball.InitBomb( bombType );
      ball.transform.position = targetBall.transform.position;
      ballList.Add(ball);
    }
  }

  /// <summary>
  /// Same as the overload above, but uses an explicit world position; the tutorial uses it for a
  /// fixed spawn.
  /// </summary>
  private void CreateBomb(Vector2 pos, BombType bombType)
  {
    var ballInst = ballPool.Pop();
    if (!ballInst)
    {
      return;
    }
    var ball = ballInst.GetComponent<Ball>();
    if (ball)
    {
      ball.InitBomb(bombType);
      ball.transform.position = pos;
      ballList.Add(ball);
    }
  }

  /// <summary>
  /// Balls fill 7 columns from x = -2.4 to 2.4 in 0.8 steps, and each creation lifts y by 0.05 so
  /// later balls start higher. Counter 9 gives x = -2.4 + 2*0.8 = -0.8 and y = 4 + 9*0.05 = 4.45.
  /// Once the counter passes 100 it wraps to 1.
  /// </summary>
  private void SetBallCreatePos(Ball ball)
  {
    if (!ball)
    {
      return;
    }
    float _x = -2.4f + (ballCreateCount % 7) * 0.8f;
    float _y = 4f + ballCreateCount * 0.125f * 0.4f;
    ballCreateCount++;
    if (ballCreateCount > 100)
    {
      ballCreateCount = 1;
    }
    ball.transform.localPosition = new Vector2(_x, _y);
  }

  #endregion

  #region Rank Method
  /// <summary>
  /// After adding, Survive mode checks whether the score has reached the current level threshold
  /// and levels up if so.
  /// </summary>
  private void AddScore(int value = 1)
  {
    PlayerInfoManager.getInstance.AddScore(value);
    if (rankGameType == DataMaster.RankGameType.Survive &&
      PlayerInfoManager.getInstance.Score >=
      PlayerInfoManager.getInstance.RankGameSurviveScore)
    {
      LevelUpSurvive();
    }
  }

  /// <summary>
  /// Same as AddScore, but delayed by one second of scaled game time.
  /// </summary>
  private IEnumerator PlayAddScore(int value = 1)
  {
    yield return new WaitForSeconds(1f);
    PlayerInfoManager.getInstance.AddScore(value);
    if (rankGameType == DataMaster.RankGameType.Survive &&
      PlayerInfoManager.getInstance.Score >=
      PlayerInfoManager.getInstance.RankGameSurviveScore)
    {
      LevelUpSurvive();
    }
  }

  /// <summary>
  /// The player data is levelled up first so that RankGameSurviveScore already holds the new
  /// threshold when it is copied into scoreMax and the UI. The score is redrawn only when the UI
  /// counter has caught up to the real score.
  /// </summary>
  private void LevelUpSurvive()
  {
    AudioManager.getInstance.PlayLevelUpSE();
    PlayerInfoManager.getInstance.LevelUpSurvive();
    UIManager.getInstance.ResetUIScore();
    scoreMax = PlayerInfoManager.getInstance.RankGameSurviveScore;
    UIManager.getInstance.SetMaxScore(scoreMax);
    if (UIManager.getInstance.UiScore
      == PlayerInfoManager.getInstance.Score)
    {
      UIManager.getInstance.DrawScore(PlayerInfoManager.getInstance.Score);
    }
    UIManager.getInstance.ChangeSurviveLevelCount(
      PlayerInfoManager.getInstance.RankGameSurviveLevel);
    UIManager.getInstance.ChangeSurviveScoreCount(
      PlayerInfoManager.getInstance.RankGameSurviveScore);
    ResetTimer();
    StartCoroutine(PlayLevelUp());
  }

  /// <summary>
  /// Raises the required chain length by one per level, capped at 15, and refills leftOver to 1
  /// before redrawing the slots and an empty gauge.
  /// </summary>
  private void LevelUpOver()
  {
    AudioManager.getInstance.PlayLevelUpSE();
    PlayerInfoManager.getInstance.LevelUpOver();
    if (overCountLine < 15)
    {
      overCountLine++;
    }
    leftOver = 1;
    UIManager.getInstance.InitOverCountSlots(leftOver, overCountLine);
    UIManager.getInstance.SetOverLinkGauge(0, overCountLine);
    ResetTimer();
    StartCoroutine(PlayLevelUp());
  }

  /// <summary>
  /// Uses real time, so the two-second level-up text is not stretched or paused by timeScale.
  /// </summary>
  private IEnumerator PlayLevelUp()
  {
    UIManager.getInstance.SetLevelUpTextAnim();
    yield return new WaitForSecondsRealtime(2f);
    UIManager.getInstance.SetActiveLevelUpText(false);
  }
  #endregion

  #region Match Balls Utility

  /// <summary>
  /// Each checked ball is unmarked and the glows are hidden while checkList and recommandList are
  /// still populated; clearing them first would leave those balls marked and glowing.
  /// </summary>
  private void UnMarkAll()
  {
    for (int i = 0; i < checkList.Count; i++)
    {
      UnMarkBall(checkList[i]);
    }
    HideAllGlowBall();
    recommandList.Clear();
    checkList.Clear();
    UIManager.getInstance.HideChainUI();
  }

  private void UnFocusAllCheckedBall()
  {
    for (int i = 0; i < checkList.Count; i++)
    {
      UnFocusBall(checkList[i]);
    }
  }

  /// <summary>
  /// Both paths end with UnFocusAllCheckedBall and UnMarkAll, which clear the selection.
  /// </summary>
  private void MatchCheck()
  {
    bool isBomb = false;
    int goalCount = 0;
    var goalColor = new Dictionary<BallType, int>();
    // The tutorial path kills zero-HP balls, damages the rest and spawns scripted bombs per
    // tutorialStep. It then resolves the boss and UFOs and advances the step. It skips scoring,
    // goal checks and the turn count.
    if (isTuturialMission)
    {
      for (int i = 0; i < checkList.Count; i++)
      {
        if (checkList[i].Hp == 0)
        {
          KillBall(checkList[i]);
          deadList.Push(checkList[i]);
          goalCount++;
        }
        else
        {
          AttackJelly(checkList[i], true);
        }
      }
      if (tutorialStep == 1)
      {
        CreateBomb(new Vector2(0, -2.45f), BombType.BombS);
      }
      else if (tutorialStep == 20)
      {
        CreateBomb(checkList[checkList.Count - 1], BombType.BombS);
      }
      else if (tutorialStep == 23)
      {
        // At step 23, a chain of 8 or more spawns a medium bomb and counts it toward the bomb
        // goal; shorter chains get a small one.
        if (checkList.Count >= 8)
        {
          CreateBomb(checkList[checkList.Count - 1], BombType.BombM);
          ChangeBombGoalCount(BombType.BombM);
        }
        else
        {
          CreateBomb(checkList[checkList.Count - 1], BombType.BombS);
        }
      }

      StartCoroutine(DestroyBallPlay(deadList, isTargetBoss));
      if (bossBall && bossHp > 0 && !bossBall.IsDead && isTargetBoss)
      {
        if (bossBall.Hp <= 0)
        {
          HitBoss(1);
        }
        isTargetBoss = false;
      }

      if (leftUFO > 0 && isTargetUFO)
      {
        List<Ball> ufoBallList = new List<Ball>();
        int nonUFOBallCount = 0;
        for (int i = 0; i < checkList.Count; i++)
        {
          if (checkList[i].BallType == BallType.UFO)
          {
            ufoBallList.Add(checkList[i]);
          }
        }
        for (int i = 0; i < checkList.Count; i++)
        {
          if (checkList[i].BallType != BallType.UFO)
          {
            nonUFOBallCount++;
          }
        }
        for (int i = 0; i < ufoBallList.Count; i++)
        {
          DamageToUFO(ufoBallList[i], nonUFOBallCount);
        }
        isTargetUFO = false;
      }

      UnFocusAllCheckedBall();

      UnMarkAll();

      AddTutorialStep();

      return;
    }
    // UFOs at zero HP are not killed here because DamageToUFO below handles them. goalCount counts
    // killed colour balls and Link balls. goalColor keeps per-type kill counts without Link. Balls
    // still holding HP take jelly damage instead.
    for (int i = 0; i < checkList.Count; i++)
    {
      if (checkList[i].Hp == 0)
      {
        if (checkList[i].BallType == BallType.UFO)
          continue;
        
        KillBall(checkList[i]);
        deadList.Push(checkList[i]);
        if ((int)checkList[i].BallType < (int)BallType.End || checkList[i].BallType == BallType.Link) //WARN: Link is Always Dead
        {
          if (checkList[i].BallType != BallType.UFO)
            goalCount++;
        }
        if (checkList[i].BallType != BallType.Link)
        {
          if (goalColor.ContainsKey(checkList[i].BallType))
          {
            goalColor[checkList[i].BallType]++;
          }
          else
          {
            goalColor.Add(checkList[i].BallType, 1);
          }
        }        
      }
      else if ((int)checkList[i].BallType < (int)BallType.End)
      {
        AttackJelly(checkList[i], true);
      }
    }

    rescueStarCount += goalCount;

    BombType bornBomb = BombType.BombS;

    // Thresholds for the chain reward: 6-7 kills spawn BombS, 8-9 BombM, and 10 or more BombL.
    // Fewer than 6 spawns nothing.
    isBomb = goalCount >= 6;
    if (goalCount >= 10)
    {
      AudioManager.getInstance.PlayAmagingSE();
      UIManager.getInstance.ShowChainEffect(KillEffectType.Perfect);
      bornBomb = BombType.BombL;
    }
    else if (goalCount >= 8)
    {
      AudioManager.getInstance.PlayPerfectSE();
      UIManager.getInstance.ShowChainEffect(KillEffectType.Amazing);
      bornBomb = BombType.BombM;
    }
    else if (goalCount >= 6)
    {
      // seCount alternates, so the Good sound plays on the first, third, fifth such chain and so
      // on.
      if (seCount % 2 == 0)
      {
        AudioManager.getInstance.PlayGoodSE();
      }
      seCount++;
      UIManager.getInstance.ShowChainEffect(KillEffectType.Good);
      bornBomb = BombType.BombS;
    }

    // The bomb spawn site and score popup use the last dead ball in the chain, falling back to the
    // last ball selected.
    Ball bornBall = null;
    for (int i = checkList.Count - 1; i >= 0; i--)
    {
      if (checkList[i].IsDead)
      {
        bornBall = checkList[i];
        break;
      }
    }
    if (!bornBall)
    {
      bornBall = checkList[checkList.Count - 1];
    }

    if (isBomb)
    {
      AudioManager.getInstance.PlayBombBornSE();
      CreateBomb(bornBall, bornBomb);
      ChangeBombGoalCount(bornBomb);
    }
    foreach (var color in goalColor)
    {
      ChangeGoalCount(color.Key, color.Value);
    }

    // In Over rank mode, scoring happens only here: the general AddScore below skips that mode. A
    // chain shorter than overCountLine therefore scores nothing there, though its expected score
    // is still drawn.
    if (goalCount >= overCountLine)
    {
      if (rankGameType == DataMaster.RankGameType.Over)
      {
        AddScore(GetBallsScore(goalCount));

        LevelUpOver();
      }
      if (!isClearOverGoal)
      {
        ChangeOverGoalCount(1);
        AudioManager.getInstance.PlayLevelUpSE();
        UIManager.getInstance.ShowReleaseEffect(BallType.Over, checkList[0].transform.position);
      }
    }

    var curScore = GetBallsScore(goalCount);

    // In combo mode, combos above 1 multiply the score by 1 + 0.2 per extra combo; a combo of 3 on
    // 80 gives 80*1.4 = 112. A combo below 1 zeroes the score. Convert.ToInt32 rounds to the
    // nearest integer.
    if (isComboMode && !isStageClear)
    {
      if (comboCount > 1)
      {
        curScore = Convert.ToInt32(curScore * (1f + (comboCount-1) * 0.2f));
      }
      if(comboCount < 1)
      {
        curScore = 0;
      }
    }
    
    if (rankGameType != DataMaster.RankGameType.Over)
    {
      AddScore(curScore);
    }

    UIManager.getInstance.DrawScoreUpExpect(curScore, bornBall.transform.position);

    // isTargetBoss is read by the coroutine and the boss check before it is cleared. The boss
    // takes one hit only if its Hp has reached zero.
    StartCoroutine(DestroyBallPlay(deadList, isTargetBoss));
    if (bossBall && bossHp > 0 && !bossBall.IsDead && isTargetBoss)
    {
      if (bossBall.Hp <= 0)
      {
        HitBoss(1);
      }
      isTargetBoss = false;
    }

    // Each UFO in the chain takes damage equal to the number of non-UFO balls chained with it; for
    // example, 5 normal balls and one UFO deal 5.
    if (leftUFO > 0 && isTargetUFO)
    {
      List<Ball> ufoBallList = new List<Ball>();
      int nonUFOBallCount = 0;
      for (int i = 0; i < checkList.Count; i++)
      {
        if (checkList[i].BallType == BallType.UFO)
        {
          ufoBallList.Add(checkList[i]);
        }
      }
      for (int i = 0; i < checkList.Count; i++)
      {
        if (checkList[i].BallType != BallType.UFO)
        {
          nonUFOBallCount++;
        }
      }
      for (int i = 0; i < ufoBallList.Count; i++)
      {
        DamageToUFO(ufoBallList[i], nonUFOBallCount);
      }
      isTargetUFO = false;
    }
    // Every rock in rockCheckList awards 30 points. A rock with HP left loses one, while a rock at
    // zero is removed from rockList, killed and counted toward the rock goal.
    if (rockList.Count > 0 && rockCheckList.Count > 0)
    {
      for (int i = 0; i < rockCheckList.Count; i++)
      {
        AudioManager.getInstance.PlayRockSE();
        AddScore(30); //SCORE_BALL_BASE_ROCK
        UIManager.getInstance.ShowScoreUpUI(
          rockCheckList[i].transform.position, 30);
        if (rockCheckList[i].Hp > 0)
        {
          rockCheckList[i].Damage(1);
          rockCheckList[i].HideGlowEffect();
          ShowRockHitEffect(rockCheckList[i]);
        }
        else
        {
          if (rockList.Contains(rockCheckList[i]))
          {
            rockList.Remove(rockCheckList[i]);
          }
          KillBall(rockCheckList[i]);
          deadList.Push(rockCheckList[i]);
          ChangeRockGoalCount();
        }
      }
      rockCheckList.Clear();
    }
    // Every seed in seedCheckList awards 200 points. A seed above 1 HP loses one and, if it is
    // dropping, gets the drop-collision handling; otherwise it leaves seedBallList.
    if (seedBallList.Count > 0 && seedCheckList.Count > 0)
    {
      for (int i = 0; i < seedCheckList.Count; i++)
      {
        AudioManager.getInstance.PlayRockSE();
        AddScore(200);
        UIManager.getInstance.ShowScoreUpUI(
          seedCheckList[i].transform.position, 200);
        if (seedCheckList[i].Hp > 1)
        {
          seedCheckList[i].Damage(1);
          seedCheckList[i].HideGlowEffect();
          ShowRockHitEffect(seedCheckList[i]);
          if (seedDropList.Contains(seedCheckList[i]))
          {
            OnColEnterDropBall(seedCheckList[i]);
          }
        }
        else
        {
          if (seedBallList.Contains(seedCheckList[i]))
          {
            seedBallList.Remove(seedCheckList[i]);
          }
          seedBallList.Remove(seedCheckList[i]);
        }
      }
      seedCheckList.Clear();
    }
    // Goal checks are skipped after the stage is cleared, during fever time or while play is
    // locked.
    if (isPlayable && !isStageClear && !isFeverTime)
    {
      CheckCompleteGoal();
      CheckCompleteBombGoal();
      CheckCompleteScoreGoal();
      CheckCompleteRockGoal();
      CheckCompleteJellyGoal();
      CheckCompleteOverGoal();
      CheckCompleteClearStarGoal();
    }

    UnFocusAllCheckedBall();

    UnMarkAll();

    // Only turn-limited stages spend a turn per chain, and this happens after the selection has
    // been cleared.
    if (limitType == LimitType.Turn)
    {
      FinishTurn();
      UIManager.getInstance.SetVisibleMoveMinusMark(false);
    }
  }

  /// <summary>
  /// Runs the damage as a coroutine so the hits play out over time instead of in one frame.
  /// </summary>
  private void DamageToUFO(Ball ball, int damage = 1)
  {
    StartCoroutine(PlayDamageUFO(ball, damage));
  }

  /// <summary>
  /// Deals one point per 0.125 s step until the damage is spent or the UFO dies. With 5 damage on a
  /// 3-HP UFO, the hits leave 4, 3 and 2 damage pending; the even counts show the jelly effect. The
  /// third hit kills it and the remaining damage is dropped.
  /// </summary>
  private IEnumerator PlayDamageUFO(Ball ball, int damageCount)
  {
    if (!ball)
    {
      yield break;
    }
    var count = 0;
    var delay = new WaitForSeconds(0.125f);
    var delayUFO = new WaitForSeconds(0.05f);
    UIManager.getInstance.ShowUFODamage(ball, damageCount);
    while (damageCount > 0 && ball.Hp > 0)
    {
      damageCount--;
      ball.Damage(1);
      ChangeUFOHpUI(ball);
      if (damageCount % 2 == 0)
      {
        ball.ShowJellyEffect();
      }
      AudioManager.getInstance.PlayUfoGetScoreSE();
      if (ball.Hp <= 0)
      {
        KillBall(ball);
        UIManager.getInstance.SetActiveHelpMark(true, 1);
        // The help mark tracks the dying UFO for 20 steps of 0.05 s, about one second, before the
        // UFO is cleared.
        while (count < 20)
        {
          UIManager.getInstance.SetTargetHelpMark(ball.transform.position);
          count++;
          yield return delayUFO;
        }
        UIManager.getInstance.SetActiveHelpMark(false);
        AudioManager.getInstance.PlayUfoClearSE();
        UIManager.getInstance.ShowReleaseEffect(ball.BallType, ball.transform.position);
        ChangeUFOGoalCount();
        DestroyBall(ball);
        ResetUFOHpUI(ball.BallNum);
        // Another UFO is spawned only while ufoCountAll says more remain.
        if (ufoCountAll > 0)
        {
          StartCoroutine(PlayCreateUFOBall());
        }
        CheckCompleteUFOGoal();
      }
      else
      {
        AudioManager.getInstance.PlayUfoGetScoreSE();
      }
      yield return delay;
    }
  }
  #endregion

  #region Item Methods
  /// <summary>
  /// ItemType.End means no item was used. Any real item cancels item mode and drops the current
  /// touch so the next touch starts fresh.
  /// </summary>
  private void OnUsedItem(ItemType type)
  {
    if (type == ItemType.End)
    {
      return;
    }

    CancelUseItem();

    lastCheckBall = touchBall = null;
    isTouched = false;
  }

  #endregion

  #region Turn Check
  public void TestWin(bool isWithFever = false)
  {
  }

  public void TestLose()
  {
  }

  /// <summary>
  /// Debug mode and stages already out of turns leave the counter alone.
  /// </summary>
  private void FinishTurn()
  {
    if (isDebugMode)
    {
      return;
    }

    if (leftTurn <= 0)
    {
      return;
    }

    leftTurn--;

    UIManager.getInstance.DrawLeftTurn(leftTurn);

    // The warning shows once fewer than 5 turns remain. Going from 5 to 4 turns it on unless the
    // stage is cleared, and a cleared stage hides it.
    if (leftTurn < 5)
    {
      if (!isStageClear && !isWarning)
      {
        ShowWarningEffect();
      }
      else if (isStageClear && isWarning)
      {
        HideWarningEffect();
      }
    }
    else
    {
      if (isWarning)
      {
        HideWarningEffect();
      }
    }

    // The shuffle gauge refills to 2 at every turn.
    ResetShuffleGauge();

    if (!isStageClear && leftTurn <= 0)
    {
      CancelUseItem();

      StartCoroutine(PlayWaitCheckGameOver());
    }

    // Until the big boss goal is cleared, every turn starts the turn delay and moves the big boss
    // two seconds later.
    if (!isClearBigBossGoal)
    {
      StartTurnDelay();
      StartCoroutine(PlayBigBossMove());
    }
  }

  private IEnumerator PlayBigBossMove()
  {
    yield return new WaitForSeconds(2f);
    ChangeBigBossPosition();
    ChangeRandomStarToRock();
  }

  /// <summary>
  /// isWaitGameOver stays set while the result is pending. The check waits, polling every 0.1 s,
  /// for bomb and destroy animations to finish, then another second, so a last chain can still
  /// clear the stage.
  /// </summary>
  private IEnumerator PlayWaitCheckGameOver()
  {
    isWaitGameOver = true;
    var delay = new WaitForSeconds(0.1f);
    if (checkList.Count > 0)
    {
      UnMarkAll();
    }
    ResetFindMatchWaitTime();
    while (isBombPlaying || isDestroyPlaying)
    {
      yield return delay;
    }
    yield return new WaitForSeconds(1f);

    CheckCompleteAllGoal();

    isWaitGameOver = false;

    if (!isStageClear)
    {
      HideWarningEffect();
      UIManager.getInstance.DrawLeftTurn(0);

      // Failing with star goals unmet sets retryCount to -1.
      if (!isClearAllStarGoal)
      {
        retryCount = -1;
      }

      // Stage 98 and above ends a rank game; earlier stages go to GameSetReady.
      if (PlayerInfoManager.getInstance.StageNum >= 98) // STAGE_LAST
      {
        FinishRankGame();
      }
      else
      {
        GameSetReady();
      }
    }
  }

  /// <summary>
  /// A short click costs 1 from the gauge and any other shuffle empties it, so starting from the
  /// per-turn 2, two short clicks use it up.
  /// </summary>
  private void UseShuffle(bool isShotClick)
  {
    if (isShotClick)
    {
      shuffleGaugeValue -= 1f;
    }
    else
    {
      shuffleGaugeValue = 0f;
    }
    UIManager.getInstance.DrawShuffleGauge(shuffleGaugeValue);
  }

  private void ResetShuffleGauge()
  {
    shuffleGaugeValue = 2f;
    UIManager.getInstance.DrawShuffleGauge(shuffleGaugeValue);
  }
  #endregion

  #region Ball State Methods

  /// <summary>
  /// Special types at or past End cannot join a chain, except Link and UFO. The line to
  /// checkList[Count - 2] connects to the previous ball only when this ball is already the last
  /// entry of checkList.
  /// </summary>
  private void MarkBall(Ball ball)
  {
    if (!ball)
    {
      return;
    }
    if ((int)ball.BallType >= (int)BallType.End && ball.BallType != BallType.Link && ball.BallType != BallType.UFO)
    {
      return;
    }
    UnFocusAllCheckedBall();
    FocusBall(ball);
    ball.MarkBall(checkList.Count);
    if (checkList.Count > 1)
    {
      ball.DrawLine(checkList[checkList.Count - 2].gameObject);
    }
  }

  private void UnMarkBall(Ball ball)
  {
    if (!ball)
    {
      return;
    }
    UnFocusBall(ball);
    ball.UnMarkBall();
  }

  private void HideGlowBall(Ball ball)
  {
    if (!ball)
    {
      return;
    }
    ball.HideGlowEffect();
  }

  /// <summary>
  /// Clears glow on all three lists so that a ball held only in recommandList or checkList is also
  /// reset.
  /// </summary>
  private void HideAllGlowBall()
  {
    foreach (var ball in ballList)
    {
      ball.HideGlowEffect();
    }
    foreach (var ball in recommandList)
    {
      HideGlowBall(ball);
    }
    foreach (var ball in checkList)
    {
      ball.HideGlowEffect();
    }
  }

  /// <summary>
  /// Keeps the glow on balls that are part of the chain or the rock and seed selections, and hides
  /// the rest of the recommendations.
  /// </summary>
  private void HideAllUnCheckedGlowBall()
  {
    foreach (var ball in recommandList)
    {
      if (!checkList.Contains(ball)
        && !rockCheckList.Contains(ball) && !seedCheckList.Contains(ball))
      {
        HideGlowBall(ball);
      }
    }
  }

  /// <summary>
  /// Destroys the ball and adds a newly drawn random ball to ballList. The old ball is not removed
  /// from ballList here.
  /// </summary>
  private void RebornBall(Ball ball, bool isCoin = false)
  {
    if (!ball)
    {
      return;
    }
    DestroyBall(ball, isCoin);
    ballList.Add(CreateRandomBall());
  }

  /// <summary>
  /// Returns the ball's type to ballTypeNumList, mirroring the decrement in CreateRandomBall. A
  /// coin destroy also counts toward fever and updates the fever UI.
  /// </summary>
  private void DestroyBall(Ball ball, bool isCoin = false)
  {
    if (!ball)
    {
      return;
    }
    if (ballTypeNumList.Length > Convert.ToInt32(ball.BallType))
    {
      ballTypeNumList[Convert.ToInt32(ball.BallType)]++;
    }
    if (isCoin)
    {
      feverCount++;
      UIManager.getInstance.SetActiveFeverHand(false);
      UIManager.getInstance.SetFeverCountText(feverCount);
      ball.DestroyCoinBall();
    }
    else
    {
      ball.DestroyBall();
    }
  }

  /// <summary>
  /// Pooled balls go back to ballPool, while walls and seeds below are instantiated objects and get
  /// destroyed.
  /// </summary>
  private void ClearAllBall()
  {
    while (ballList.Count > 0)
    {
      ballPool.Push(ballList[0].gameObject);
      ballList.RemoveAt(0);
    }
  }

  private void ClearAllWall()
  {
    while (wallList.Count > 0)
    {
      Destroy(wallList[0].gameObject);
      wallList.RemoveAt(0);
    }
  }

  private void ClearAllSeed()
  {
    while (seedList.Count > 0)
    {
      Destroy(seedList[0].gameObject);
      seedList.RemoveAt(0);
    }
  }

  /// <summary>
  /// Unchecked glows are hidden even in fever time, but fever skips the size-up and chain preview.
  /// The preview counts chained balls that are dead and not UFO, plus every Link ball, and feeds
  /// the chain UI, bomb preview and over gauge.
  /// </summary>
  private void FocusBall(Ball ball)
  {
    if (!ball)
    {
      return;
    }
    HideAllUnCheckedGlowBall();
    if (isFeverTime)
    {
      return;
    }
    ball.SizeUp();
    ball.HideGlowEffect();
    GlowMatchBall(ball);
    var count = 0;
    for (int i = 0; i < checkList.Count; i++)
    {
      if ((checkList[i].Hp == 0 && checkList[i].BallType != BallType.UFO) || checkList[i].BallType == BallType.Link)
      {
        count++;
      }
    }
    UIManager.getInstance.ShowChainUI(count, ball.transform.position);
    UIManager.getInstance.SetBombBornExpect(count, ball.transform.position);
    // The over-link gauge is fed while the over goal is still open, or at any time in Over rank
    // mode.
    if (!isClearOverGoal || rankGameType == DataMaster.RankGameType.Over)
    {
      UIManager.getInstance.SetOverLinkGauge(count, overCountLine);
    }
  }

  /// <summary>
  /// Restores the ball's size and hides the bomb and over-gauge previews that FocusBall drew.
  /// </summary>
  private void UnFocusBall(Ball ball)
  {
    if (!ball)
    {
      return;
    }
    ball.SizeDefalut();
    UIManager.getInstance.HideBornBomb();
    UIManager.getInstance.ResetOverLinkGauge();
  }

  /// <summary>
  /// Only flags the ball dead. MatchCheck pushes it to deadList separately for the destroy
  /// animation.
  /// </summary>
  private void KillBall(Ball ball)
  {
    if (!ball)
    {
      return;
    }
    ball.Dead();
  }
  #endregion

}
