/*
 * Runs the end-of-stage flow and reads touch input on the ball board. The clear and finish
 * coroutines first lock the board through isStageClear and isPlayable. They then move on to the
 * next mission, start a timed fever bonus or call GameSetReady. CheckTouchInput builds a chain of
 * adjacent, compatible balls in checkList while the finger is down, and also handles bombs, items
 * and rocks. On release it runs MatchCheck if the chain is long enough. The teardown helpers empty
 * the effect lists back into their pools, and the goal counters count down and never go below
 * zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class GameMaster : MonoBehaviour
{
	/// <summary>
	/// Compares the current result with the stored best for the active rank mode. Survive compares
	/// levels and every other mode compares Score. A mode matching none of the five cases leaves
	/// isNewRecord false and takes the ordinary win branch.
	/// </summary>
	private IEnumerator PlayRankGameResultEffect()
	{
		// Stage number 98 is passed to the clear UI as the rank-mission flag.
		bool isRankMission = PlayerInfoManager.getInstance.StageNum == 98;
		bool isNewRecord = false;
		switch (this.rankGameType)
		{
		case DataMaster.RankGameType.Turn:
			isNewRecord = (PlayerInfoManager.getInstance.Score > PlayerInfoManager.getInstance.RankGameTurnMaxScore);
			break;
		case DataMaster.RankGameType.Time:
			isNewRecord = (PlayerInfoManager.getInstance.Score > PlayerInfoManager.getInstance.RankGameTimeMaxScore);
			break;
		case DataMaster.RankGameType.Survive:
			isNewRecord = (PlayerInfoManager.getInstance.RankGameSurviveLevel > PlayerInfoManager.getInstance.RankGameSurvivalMaxLevel);
			break;
		case DataMaster.RankGameType.Over:
			isNewRecord = (PlayerInfoManager.getInstance.Score > PlayerInfoManager.getInstance.RankGameOverMaxScore);
			break;
		case DataMaster.RankGameType.Combo:
			isNewRecord = (PlayerInfoManager.getInstance.Score > PlayerInfoManager.getInstance.RankGameComboMaxScore);
			break;
		}
		// Both marks are hidden first so that only the chosen branch's effect ends up visible.
		UIManager.getInstance.HideNewRecordEffect();
		UIManager.getInstance.HideRankCompleteMark();
		if (isNewRecord)
		{
			AudioManager.getInstance.PlayRankBestBgm();
			UIManager.getInstance.ShowRankStageClearUI(this.rankGameType, true, isRankMission);
			yield return new WaitForSeconds(0.5f);
			this.objMissionClearEffect.SetActive(true);
			// Saving runs only on a new record, after the comparison against the stored best has
			// already been made.
			this.SaveLocalRankGameData();
		}
		else
		{
			UIManager.getInstance.ResetCompleteEffect();
			AudioManager.getInstance.PlayRankWinBgm();
			UIManager.getInstance.ShowRankStageClearUI(this.rankGameType, false, isRankMission);
			yield return new WaitForSeconds(0.5f);
			UIManager.getInstance.ShowCompleteEffect();
		}
		yield break;
	}

	private void FinishRankGame()
	{
		// Runs the finish sequence as a coroutine so it can be triggered from ordinary,
		// non-coroutine code.
		base.StartCoroutine(this.PlayFinishRankGame());
	}

	private IEnumerator PlayFinishRankGame()
	{
		// Locks the board before any waiting, so input stops at once while the two one-second
		// steps play out.
		this.isStageClear = true;
		this.isPlayable = false;
		this.HideWarningEffect();
		UIManager.getInstance.ClearChainEffect();
		UIManager.getInstance.SetActiveForceButtonEffect(false);
		UIManager.getInstance.SetActiveBlackFrame(true);
		yield return new WaitForSeconds(1f);
		AudioManager.getInstance.PlayClearSE();
		UIManager.getInstance.SetRankGameWinTextAnim(true);
		yield return new WaitForSeconds(1f);
		UIManager.getInstance.SetActiveRankGameWinText(false);
		// ClearAllBombPlay is started rather than awaited, so this coroutine ends right away.
		base.StartCoroutine(this.ClearAllBombPlay());
		yield break;
	}

	private void StageClear()
	{
		base.StartCoroutine(this.PlayStageClear());
	}

	private IEnumerator PlayStageClear()
	{
		// Same lock and cleanup as the rank finish; the outcome depends on whether more mission
		// steps remain.
		this.isStageClear = true;
		this.isPlayable = false;
		this.HideWarningEffect();
		UIManager.getInstance.ClearChainEffect();
		UIManager.getInstance.SetActiveForceButtonEffect(false);
		UIManager.getInstance.SetActiveBlackFrame(true);
		yield return new WaitForSeconds(0.5f);
		// Intermediate step: a short win text, then NextMission continues the same stage.
		if (this.missionStep < this.missionStepMax)
		{
			AudioManager.getInstance.PlayClearSE();
			UIManager.getInstance.SetRankGameWinTextAnim(true);
			yield return new WaitForSeconds(1f);
			UIManager.getInstance.SetActiveRankGameWinText(false);
			this.NextMission();
		}
		else
		{
			UIManager.getInstance.ShowClearCharEffect();
			AudioManager.getInstance.PlayClearSE();
			yield return new WaitForSeconds(2.5f);
			UIManager.getInstance.SetMissionStepUI(this.missionStep + 1, this.missionStepMax);
			// Sets the fever bonus seconds. A turn-limited stage earns 5 seconds if at least 18%
			// of its turns remain; with leftTurnMax 20 the threshold is 3.6, so 4 turns qualify
			// and 3 do not. A time-limited stage earns 5 seconds if at least 10 remain. Otherwise
			// leftTime becomes 0.
			if (this.limitType == DataMaster.LimitType.Turn)
			{
				if (this.leftTurn >= this.leftTurnMax * 0.18f)
				{
					this.leftTimeMax = (this.leftTime = 5);
				}
				else
				{
					this.leftTime = 0;
				}
			}
			else if (this.leftTime >= 10)
			{
				this.leftTimeMax = (this.leftTime = 5);
			}
			else
			{
				this.leftTime = 0;
			}
			// Fever runs only on a first-time clear that earned bonus time, except at stage 3 step
			// 4 and stage 7 step 1. Stage 1 step 1 always gets fever, even with leftTime 0.
			if ((this.isNewStageClear && this.leftTime > 0 && ((PlayerInfoManager.getInstance.StageNum != 3 || PlayerInfoManager.getInstance.StepNum != 4) && (PlayerInfoManager.getInstance.StageNum != 7 || PlayerInfoManager.getInstance.StepNum != 1))) || (PlayerInfoManager.getInstance.StageNum == 1 && PlayerInfoManager.getInstance.StepNum == 1))
			{
				// Tops the board up to 45 balls only once, guarded by isEnableRebornBall; with 38
				// balls present it creates 7.
				if (!this.isEnableRebornBall)
				{
					this.isEnableRebornBall = true;
					this.CreateNormalBalls(45 - this.ballList.Count);
				}
				UIManager.getInstance.SetFeverTimeTextAnim();
				AudioManager.getInstance.PlayPokkiTimeSE();
				// Stage 1 step 1 waits a second with the fever text showing, then hides it early
				// and plays the touch-screen cue.
				if (PlayerInfoManager.getInstance.StageNum == 1 && PlayerInfoManager.getInstance.StepNum == 1)
				{
					yield return new WaitForSeconds(1f);
					UIManager.getInstance.SetActiveFeverTimeText(false);
					AudioManager.getInstance.PlayTouchScreenSE();
				}
				UIManager.getInstance.SetActiveBlackFrame(false);
				UIManager.getInstance.SetActiveForceButton(false);
				// Turns off every item button, from index 0 up to but not including the
				// ItemType.End sentinel.
				for (int i = 0; i < (int)DataMaster.ItemType.End; i++)
				{
					UIManager.getInstance.SetItemButton(i, false);
				}
				UIManager.getInstance.SetActiveOverLinkGauge(false);
				this.isFeverTime = true;
				this.AddScore(this.scoreMax);
				UIManager.getInstance.SetActiveMissionStepFrame(false);
				UIManager.getInstance.SetActiveFeverHand(true);
				UIManager.getInstance.ShowFeverHandAni();
				AudioManager.getInstance.PlayPokkiBgm();
				UIManager.getInstance.SetActiveFeverCountUI(true);
				// Stage 1 step 1 also logs an analytics event and shows tutorial object 8 behind
				// the black frame for 2 seconds before play resumes.
				if (PlayerInfoManager.getInstance.StageNum == 1 && PlayerInfoManager.getInstance.StepNum == 1)
				{
					string eventName = "1_1pokkitimeend";
					AnalyticsManager.getInstance.googleAnalytics.LogEvent(eventName, eventName, eventName, 1L);
					AnalyticsManager.getInstance.googleAnalytics.LogScreen(eventName);
					UIManager.getInstance.SetActiveBlackFrame(true);
					UIManager.getInstance.ShowTutoObject(8);
					yield return new WaitForSeconds(2f);
					UIManager.getInstance.SetActiveBlackFrame(false);
					UIManager.getInstance.HideTutoObject();
				}
				this.aniPokkiTime.gameObject.SetActive(true);
				this.aniPokkiTime.Play("RoundAni", -1, 0f);
				// Fever always runs on the clock: a turn limit is switched to Time here and stays
				// Time afterward, so the time UI and countdown apply.
				if (this.limitType == DataMaster.LimitType.Turn)
				{
					this.limitType = DataMaster.LimitType.Time;
				}
				UIManager.getInstance.SetGameLimitUI(this.limitType);
				// The current value is drawn before the increment, so a bonus of 5 shows 5 while
				// leftTime becomes 6.
				UIManager.getInstance.DrawTimeCount(this.leftTime);
				this.leftTime++;
				// Re-enables input, which was locked at the start of this coroutine, so the player
				// can act during fever.
				this.isPlayable = true;
				yield return new WaitForSeconds(1f);
				UIManager.getInstance.SetActiveFeverTimeText(false);
			}
			else
			{
				// No fever, so the stage moves straight on to its result through GameSetReady.
				this.GameSetReady();
			}
		}
		yield break;
	}

	private void CancelUseItem()
	{
		// ItemType.End is the "no item selected" sentinel, so cancelling with nothing selected
		// does nothing.
		if (this.itemType == DataMaster.ItemType.End)
		{
			return;
		}
		this.isUseItemMode = false;
		UIManager.getInstance.SetItemButtonEffect((int)this.itemType, false);
		this.itemType = DataMaster.ItemType.End;
	}

	private IEnumerator PlayOpenNextStageInfo()
	{
		UIManager.getInstance.SetActiveGameClearFrame(false);
		UIManager.getInstance.SetActiveRankGameClearFrame(false);
		// isOpenNextStage ensures SetNextStageInit runs at most once for this GameMaster.
		if (!this.isOpenNextStage)
		{
			this.isOpenNextStage = true;
			PlayerInfoManager.getInstance.SetNextStageInit();
		}
		this.objMissionStepTutoArrow.SetActive(false);
		MenuManager.getInstance.LoadEndGameAd();
		// At stage 4 step 3 the tutorial arrow appears only while the stage's star pref reads 0; a
		// missing key also reads 0 through the default.
		if (PlayerInfoManager.getInstance.StageNum == 4 && PlayerInfoManager.getInstance.StepNum == 3)
		{
			int stageKey = PlayerInfoManager.getInstance.GetStageKey();
			if (PlayerPrefs.GetInt(string.Format("Stage_{0}_Star", stageKey), 0) == 0)
			{
				this.objMissionStepTutoArrow.SetActive(true);
			}
		}
		// The heart UI, review popup and item popup for the current stage and step appear together
		// after half a second.
		yield return new WaitForSeconds(0.5f);
		PlayerInfoManager.getInstance.ShowHeartUI();
		MenuManager.getInstance.ShowReviewPopup();
		MenuManager.getInstance.OnClickPopupItemButton(PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum);
		yield break;
	}

	private void StartTurnDelay()
	{
		// The flag stays true for 2.5 seconds. Each call starts its own timer, and the first timer
		// to expire clears the flag.
		this.isWaitTurnDelay = true;
		base.StartCoroutine(this.PlayTurnDelayCounter());
	}

	private IEnumerator PlayTurnDelayCounter()
	{
		yield return new WaitForSeconds(2.5f);
		this.isWaitTurnDelay = false;
		yield break;
	}

	public void StartNextStage()
	{
		this.StartGame();
	}

	private void Pause()
	{
		// timeScale 0 freezes WaitForSeconds-based coroutines as well as physics, and isPlayable
		// false blocks input.
		this.SetGameTimePass(false);
		if (this.isTuturialMission)
		{
			// The tutorial frame is hidden while paused and shown again by Resume.
			UIManager.getInstance.SetActiveTutorialFrame(false);
		}
		UIManager.getInstance.ShowGamePauseUI();
	}

	private void Resume()
	{
		this.SetGameTimePass(true);
		if (this.isTuturialMission)
		{
			UIManager.getInstance.SetActiveTutorialFrame(true);
		}
		UIManager.getInstance.HideGamePauseUI();
	}

	public void EndStage()
	{
		// timeScale is restored to 1 first, because a pause may have left it at 0.
		Time.timeScale = 1f;
		PlayerInfoManager.getInstance.IsGaming = false;
		PlayerInfoManager.getInstance.IsBackKeyBlock = true;
		// Stops every coroutine on this component before teardown, so none of them keeps running
		// once effects, UI and balls are cleared.
		base.StopAllCoroutines();
		UIManager.getInstance.ClearAllScoreUI();
		UIManager.getInstance.ClearAllReleaseEffect();
		this.ClearAllDestroyEffect();
		this.ClearAllBombEffect();
		UIManager.getInstance.DestroyManager();
		AudioManager.getInstance.StopBgm();
		this.ClearAllBall();
	}

	public void ClearAllDestroyEffect()
	{
		// Pops every entry, so the list always ends empty. Only effects that still exist and are
		// active are finished; destroyed or inactive ones are just dropped.
		while (this.destroyEffectList.Count > 0)
		{
			BallDestroyEffect ballDestroyEffect = this.destroyEffectList.Pop().GetComponent<BallDestroyEffect>();
			if (ballDestroyEffect && ballDestroyEffect.gameObject.activeSelf)
			{
				ballDestroyEffect.DestroyEffect();
			}
		}
		while (this.rockHitEffectList.Count > 0)
		{
			// Rock hit effects are not destroyed: any that are still active go back into
			// rockHitEffectPool for reuse.
			GameObject rockHitEffect = this.rockHitEffectList.Pop();
			if (rockHitEffect && rockHitEffect.activeSelf)
			{
				this.rockHitEffectPool.Push(rockHitEffect);
			}
		}
	}

	/// <summary>
	/// Same drain pattern for the small, medium and large bomb effects, each returned to the pool
	/// of its own size. Only active objects are pooled.
	/// </summary>
	public void ClearAllBombEffect()
	{
		while (this.bombSEffectList.Count > 0)
		{
			GameObject bombEffect = this.bombSEffectList.Pop();
			if (bombEffect && bombEffect.activeSelf)
			{
				this.bombSPool.Push(bombEffect);
			}
		}
		while (this.bombMEffectList.Count > 0)
		{
			GameObject bombEffect = this.bombMEffectList.Pop();
			if (bombEffect && bombEffect.activeSelf)
			{
				this.bombMPool.Push(bombEffect);
			}
		}
		while (this.bombLEffectList.Count > 0)
		{
			GameObject bombEffect = this.bombLEffectList.Pop();
			if (bombEffect && bombEffect.activeSelf)
			{
				this.bombLPool.Push(bombEffect);
			}
		}
	}

	public void ReturnBall(Ball ball)
	{
		// A null or destroyed ball is ignored.
		if (!ball)
		{
			return;
		}
		// Takes the ball out of the live list and stores its GameObject in ballPool, so later ball
		// creation can reuse it.
		this.ballList.Remove(ball);
		this.ballPool.Push(ball.gameObject);
	}

	public void OnColEnterDropBall(Ball ball)
	{
		// A ball that is missing or already dead is ignored, so it cannot be counted twice.
		if (!ball || (ball && ball.IsDead))
		{
			return;
		}
		// Only a ball with Hp below 2 counts as dropped. Hp 0 leaves a seed and Hp 1 leaves a
		// flower, placed 0.3 units below the ball.
		if (ball.Hp < 2)
		{
			this.KillBall(ball);
			AudioManager.getInstance.PlaySeedSE();
			GameObject seed = UnityEngine.Object.Instantiate<GameObject>((ball.Hp <= 0) ? this.objSeed : this.objFlower, ball.transform.position - Vector3.up * 0.3f, Quaternion.identity);
			if (ball.Hp > 0)
			{
				SpriteRenderer seedSprite = seed.GetComponent<SpriteRenderer>();
				// The flower's sprite comes from SeedIndex only when that index falls within
				// flowerGroundSprites; otherwise the prefab's own sprite stays.
				if (seedSprite && ball.SeedIndex < ResourceManager.getInstance.flowerGroundSprites.Length)
				{
					seedSprite.sprite = ResourceManager.getInstance.flowerGroundSprites[ball.SeedIndex];
				}
			}
			this.seedList.Add(seed);
			// Each drop is worth 200 points and advances the drop goal by one.
			this.AddScore(200);
			UIManager.getInstance.ShowScoreUpUI(ball.transform.position, 200);
			this.ChangeDropGoalCount(1);
			this.RebornBall(ball, false);
			UIManager.getInstance.ShowReleaseEffect(ball.BallType, ball.transform.position, null, DataMaster.BombType.End);
			// A new drop ball is created only while dropGoalCountAll is still positive, so the
			// goal check below runs after the last one has been used.
			if (this.dropGoalCountAll > 0)
			{
				this.ballList.Add(this.CreateDropBall(1));
			}
			this.CheckCompleteDropGoal();
		}
		else if (!this.seedDropList.Contains(ball))
		{
			this.seedDropList.Add(ball);
		}
	}

	public void OnColExitDropBall(Ball ball)
	{
		// Leaving the drop area removes the ball from the waiting list. Dead or missing balls are
		// ignored, just as on entry.
		if (!ball || (ball && ball.IsDead))
		{
			return;
		}
		if (this.seedDropList.Contains(ball))
		{
			this.seedDropList.Remove(ball);
		}
	}

	private void ResetFindMatchWaitTime()
	{
		// Restarts the hint countdown at 4. CheckTouchInput treats a value below 1 as "hint glow
		// may be showing".
		this.autoFindTime = 4;
		this.HideAllGlowBall();
	}

	public void SetGameTimePass(bool isOn)
	{
		// Play is enabled exactly when time runs, so Pause and Resume always toggle both together.
		Time.timeScale = ((!isOn) ? 0f : 1f);
		this.isPlayable = isOn;
	}

	public DataMaster.RankGameType GetRankGameType()
	{
		return this.rankGameType;
	}

	private void ChangeRandomStarToRock()
	{
		base.StartCoroutine(this.PlayChangeRandomStarToRock());
	}

	private IEnumerator PlayChangeRandomStarToRock()
	{
		// Waits one short step before acting, so the lightning and the conversion happen after the
		// current frame.
		yield return new WaitForSeconds(0.01f);
		this.objLightningEffect.SetActive(true);
		Ball changeBall = null;
		// The scan starts at a random index in the first half of the list. With 9 balls,
		// Convert.ToInt32(4.5) rounds to even, giving 4, so the start is 0 to 3. With 0 or 1 balls
		// the range is empty and Next returns 0.
		int ran = this.rand.Next(0, Convert.ToInt32(this.ballList.Count * 0.5f));
		for (int i = ran; i < this.ballList.Count; i++)
		{
			// The first plain colored ball from the start index onward becomes a rock. If none is
			// found, nothing changes and the lightning shows briefly without being aimed.
			if ((int)this.ballList[i].BallType < (int)DataMaster.BallType.End)
			{
				this.ballList[i].ChangeBallType(DataMaster.BallType.Rock);
				this.rockList.Add(this.ballList[i]);
				changeBall = this.ballList[i];
				changeBall.ShowGlowEffect();
				break;
			}
		}
		if (changeBall)
		{
			this.objLightningEffect.transform.LookAt(changeBall.transform);
			// The lightning is aimed at the chosen ball and stretched along z by the distance ×
			// 0.18, so a distance of 5 gives a z scale of 0.9.
			this.objLightningEffect.transform.localScale = new Vector3(1f, 1f, Vector3.Distance(this.objLightningEffect.transform.position, changeBall.transform.position) * 0.18f);
		}
		yield return new WaitForSeconds(0.49f);
		this.objLightningEffect.SetActive(false);
		if (changeBall)
		{
			changeBall.HideGlowEffect(false);
		}
		yield break;
	}

	private void ChangeBigBossPosition()
	{
		if (!this.bigBossBall)
		{
			return;
		}
		// Cycles the boss through left (−1.5), centre (0), right (1.5) and centre again (0.01).
		// The two centre values tell the two passes apart, so the order is left, centre, right,
		// centre, left. An x matching none of these leaves the boss where it is.
		if (this.bigBossBall.transform.localPosition.x < -1f)
		{
			// The y of 4 set here is replaced on the animation coroutine's next step, which keeps
			// x and rewrites y.
			this.bigBossBall.transform.localPosition = new Vector2(0f, 4f);
			UIManager.getInstance.SetPositionBigBossHpFrame(1);
		}
		else if (this.bigBossBall.transform.localPosition.x == 0f)
		{
			this.bigBossBall.transform.localPosition = new Vector2(1.5f, 4f);
			UIManager.getInstance.SetPositionBigBossHpFrame(2);
		}
		else if (this.bigBossBall.transform.localPosition.x == 0.01f)
		{
			this.bigBossBall.transform.localPosition = new Vector2(-1.5f, 4f);
			UIManager.getInstance.SetPositionBigBossHpFrame(0);
		}
		else if (this.bigBossBall.transform.localPosition.x > 1f)
		{
			this.bigBossBall.transform.localPosition = new Vector2(0.01f, 4f);
			UIManager.getInstance.SetPositionBigBossHpFrame(1);
		}
		this.objLightningEffect.SetActive(false);
	}

	private void StartBigBossAnimation()
	{
		base.StartCoroutine(this.PlayBigBossAnimation());
	}

	private IEnumerator PlayBigBossAnimation()
	{
		// Returns at once if no boss exists; otherwise it loops until the boss object is
		// deactivated.
		if (!this.bigBossBall)
		{
			yield break;
		}
		int angle = 0;
		WaitForSeconds delay = new WaitForSeconds(0.05f);
		while (this.bigBossBall.gameObject.activeSelf)
		{
			// Bobs the boss around y = 2.75 by ±0.2. The angle grows 5° every 0.05 s, so one full
			// bob takes 72 steps, about 3.6 s of scaled time.
			this.bigBossBall.transform.localPosition = new Vector2(this.bigBossBall.transform.localPosition.x, 2.75f + Mathf.Sin(angle * Mathf.Deg2Rad) * 0.2f);
			angle += 5;
			yield return delay;
		}
		yield break;
	}

	private void CheckTouchInput()
	{
		// Each call first handles the finger while it is down, then checks for release in the
		// isTouched block below.
		if (Input.touchCount > 0)
		{
			if (!this.isTouched)
			{
				// The first frame of a touch clears the boss and UFO targeting flags left from the
				// previous chain.
				this.isTouched = true;
				this.isTargetBoss = false;
				this.isTargetUFO = false;
			}
			this.clickPos = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
			this.hit = Physics2D.Raycast(this.clickPos, Vector2.zero, float.PositiveInfinity, 1024);
			if (this.hit)
			{
				if (this.hit.collider)
				{
					// Colliders sit on a child object, so the Ball component is read from the
					// collider's parent.
					this.touchBall = this.hit.collider.transform.parent.GetComponent<Ball>();
					if (this.touchBall && !this.touchBall.IsDead)
					{
						// A value below 1 means the hint glow may be showing, so a full reset
						// hides it. Values 1 to 3 only restart the countdown.
						if (this.autoFindTime < 1)
						{
							this.ResetFindMatchWaitTime();
						}
						else if (this.autoFindTime < 4)
						{
							this.autoFindTime = 4;
						}
						if (this.bombList.Count > 0)
						{
							// With a bomb already queued, touching any other ball outside the
							// tutorial cancels the bomb. lastCheckBall is the queued bomb at this
							// point.
							if (!this.isTuturialMission && this.touchBall != this.lastCheckBall && this.lastCheckBall.BallType == DataMaster.BallType.Bomb)
							{
								this.lastCheckBall.HideBombFireMark();
								this.bombList.Clear();
								this.DisableBombArea(this.lastCheckBall);
								this.HideAllGlowBall();
							}
						}
						else
						{
							// Only types up to Bomb, plus Link and UFO, can join a chain; rocks
							// are handled in their own branch.
							if ((int)this.touchBall.BallType <= (int)DataMaster.BallType.Bomb || this.touchBall.BallType == DataMaster.BallType.Link || this.touchBall.BallType == DataMaster.BallType.UFO)
							{
								if (!this.touchBall.IsMarked)
								{
									if (this.checkList.Count > 0)
									{
										this.lastCheckBall = this.checkList[this.checkList.Count - 1];
										// The touched ball may extend the chain when any of these
										// holds: it has the same type as the tip and the tip is
										// not a UFO; either ball is a Link; a touched UFO has a
										// UFOType equal to the tip's type; a UFO tip has a UFOType
										// equal to the touched non-UFO type; or both are UFOs with
										// the same UFOType. For example, a Red tip accepts a UFO
										// whose UFOType is Red.
										if (((this.lastCheckBall.BallType == this.touchBall.BallType && this.lastCheckBall.BallType != DataMaster.BallType.UFO) || (this.lastCheckBall.BallType == DataMaster.BallType.Link || this.touchBall.BallType == DataMaster.BallType.Link || (this.touchBall.BallType == DataMaster.BallType.UFO && this.lastCheckBall.BallType == this.touchBall.UFOType) || (this.lastCheckBall.BallType == DataMaster.BallType.UFO && this.touchBall.BallType != DataMaster.BallType.UFO && this.touchBall.BallType == this.lastCheckBall.UFOType))) || (this.lastCheckBall.BallType == DataMaster.BallType.UFO && this.touchBall.BallType == DataMaster.BallType.UFO && this.lastCheckBall.UFOType == this.touchBall.UFOType))
										{
											// The new ball must also lie within about 1.3 local
											// units of the tip, so only neighbours join the chain.
											if (Vector2.Distance(this.lastCheckBall.transform.localPosition, this.touchBall.transform.localPosition) <= 1.3000001f)
											{
												this.checkList.Add(this.touchBall);
												// A colored ball narrows the colliders through
												// DisableCheckCol, a Link reopens them all, and a
												// UFO makes the release need one more ball.
												if ((int)this.touchBall.BallType < (int)DataMaster.BallType.End)
												{
													this.DisableCheckCol(this.touchBall.BallType);
												}
												else if (this.touchBall.BallType == DataMaster.BallType.Link)
												{
													this.EnableCheckCol();
												}
												else if (this.touchBall.BallType == DataMaster.BallType.UFO)
												{
													this.isTargetUFO = true;
												}
												AudioManager.getInstance.PlayLineSE();
												this.MarkBall(this.touchBall);
												if (this.bossHp > 0)
												{
													this.CheckAllAttackBoss();
												}
												if (this.rockList.Count > 0)
												{
													this.CheckAllAttackRock();
												}
												if (this.seedBallList.Count > 0)
												{
													this.CheckAllAttackSeed();
												}
											}
										}
									}
									else if (this.touchBall.BallType == DataMaster.BallType.Bomb)
									{
										if (this.isUseItemMode)
										{
											if (this.itemType == DataMaster.ItemType.Hammer)
											{
												this.KillBall(this.touchBall);
												this.DestroyBall(this.touchBall, false);
												this.OnUsedItem(this.itemType);
												// From tutorial step 26 the hammer advances the
												// tutorial and returns before any item stock is
												// spent.
												if (this.isTuturialMission && this.tutorialStep >= 26)
												{
													this.AddTutorialStep();
													return;
												}
												PlayerInfoManager.getInstance.UseItem(this.itemType);
												UIManager.getInstance.SetItemCountText(this.itemType, PlayerInfoManager.getInstance.Item1Count);
											}
											else
											{
												// Any other item touching a bomb is cancelled
												// outside the tutorial, and the bomb shows its
												// blocked-touch response.
												if (!this.isTuturialMission)
												{
													this.CancelUseItem();
												}
												this.touchBall.BlockTouchBall();
											}
										}
										else if (!this.isBombPlaying && !this.bombList.Contains(this.touchBall))
										{
											this.lastCheckBall = this.touchBall;
											this.bombList.Push(this.touchBall);
											this.SetBombArea(this.touchBall);
											if (this.isFeverTime)
											{
												base.StartCoroutine(this.BombPlay());
											}
											else
											{
												this.touchBall.ShowBombFireMark();
											}
											UIManager.getInstance.SetActiveForceButtonEffect(false);
										}
									}
									else if (!this.isFeverTime)
									{
										if (this.isUseItemMode)
										{
											bool itemUsed = false;
											switch (this.itemType)
											{
											case DataMaster.ItemType.Rainbow:
												// In the tutorial the rainbow works only on a Blue
												// ball from step 20 on. It returns in every case,
												// skipping the cancel below.
												if (this.isTuturialMission)
												{
													if (this.tutorialStep >= 20 && this.touchBall.BallType == DataMaster.BallType.Blue)
													{
														AudioManager.getInstance.PlayLinkBallSE();
														this.ChangeToLinkBall(this.touchBall);
														this.OnUsedItem(this.itemType);
														this.AddTutorialStep();
													}
													return;
												}
												// The rainbow needs a plain colored ball with Hp 0;
												// any other target falls through with itemUsed false
												// and the item is cancelled.
												if (this.touchBall.Hp == 0 && (int)this.touchBall.BallType < (int)DataMaster.BallType.End)
												{
													AudioManager.getInstance.PlayLinkBallSE();
													this.ChangeToLinkBall(this.touchBall);
													itemUsed = true;
													PlayerInfoManager.getInstance.UseItem(this.itemType);
													UIManager.getInstance.SetItemCountText(this.itemType, PlayerInfoManager.getInstance.Item2Count);
												}
												break;
											case DataMaster.ItemType.Hammer:
												if ((int)this.touchBall.BallType < (int)DataMaster.BallType.End)
												{
													AudioManager.getInstance.PlayHammerSE();
													if (this.touchBall.Hp > 0)
													{
														// Jelly is attacked Hp + 1 times before the break,
														// so Hp 2 takes 3 AttackJelly calls.
														for (int hammerAttack = 0; hammerAttack < this.touchBall.Hp + 1; hammerAttack++)
														{
															this.AttackJelly(this.touchBall, false);
														}
													}
													this.BreakBall(this.touchBall, true, false);
													if (this.isTuturialMission && this.tutorialStep >= 26)
													{
														this.OnUsedItem(this.itemType);
														this.AddTutorialStep();
														return;
													}
													itemUsed = true;
													PlayerInfoManager.getInstance.UseItem(this.itemType);
													UIManager.getInstance.SetItemCountText(this.itemType, PlayerInfoManager.getInstance.Item1Count);
													this.CheckCompleteGoal();
													this.CheckCompleteScoreGoal();
													this.CheckCompleteClearStarGoal();
												}
												break;
											case DataMaster.ItemType.Pallette:
												if ((int)this.touchBall.BallType < (int)DataMaster.BallType.End)
												{
													// Every ball of the touched type is gathered first
													// and broken in a second pass, so ballList is not
													// iterated while balls are being broken.
													Stack<Ball> palletteBallStack = new Stack<Ball>();
													foreach (Ball ball in this.ballList)
													{
														if (ball.BallType == this.touchBall.BallType)
														{
															palletteBallStack.Push(ball);
														}
													}
													foreach (Ball palletteBall in palletteBallStack)
													{
														if (palletteBall.Hp > 0)
														{
															for (int palletAttack = 0; palletAttack < palletteBall.Hp + 1; palletAttack++)
															{
																this.AttackJelly(palletteBall, false);
															}
														}
														this.BreakBall(palletteBall, true, false);
													}
													AudioManager.getInstance.PlayColorLightSE();
													if (this.isTuturialMission && this.tutorialStep >= 26)
													{
														this.OnUsedItem(this.itemType);
														this.AddTutorialStep();
														return;
													}
													itemUsed = true;
													PlayerInfoManager.getInstance.UseItem(this.itemType);
													UIManager.getInstance.SetItemCountText(this.itemType, PlayerInfoManager.getInstance.Item3Count);
													this.CheckCompleteGoal();
													this.CheckCompleteScoreGoal();
													this.CheckCompleteClearStarGoal();
												}
												break;
											case DataMaster.ItemType.Bomb:
												if (this.touchBall.Hp == 0 && (int)this.touchBall.BallType < (int)DataMaster.BallType.End)
												{
													AudioManager.getInstance.PlayLinkBallSE();
													this.ChangeToItemBomb(this.touchBall);
													if (this.isTuturialMission && this.tutorialStep >= 26)
													{
														this.OnUsedItem(this.itemType);
														this.AddTutorialStep();
														return;
													}
													itemUsed = true;
													PlayerInfoManager.getInstance.UseItem(this.itemType);
													UIManager.getInstance.SetItemCountText(this.itemType, PlayerInfoManager.getInstance.Item4Count);
												}
												break;
											}
											// A successful use calls OnUsedItem. A target the item
											// cannot act on cancels item mode instead.
											if (itemUsed)
											{
												this.OnUsedItem(this.itemType);
											}
											else
											{
												this.CancelUseItem();
											}
										}
										else
										{
											// Without an item, the touched ball starts a fresh
											// chain and becomes its tip.
											this.lastCheckBall = this.touchBall;
											this.checkList.Add(this.touchBall);
											if ((int)this.touchBall.BallType < (int)DataMaster.BallType.End)
											{
												this.DisableCheckCol(this.touchBall.BallType);
											}
											if (this.touchBall.BallType == DataMaster.BallType.UFO)
											{
												this.isTargetUFO = true;
											}
											this.MarkBall(this.touchBall);
											if (this.bossHp > 0)
											{
												this.CheckAllAttackBoss();
											}
											if (this.rockList.Count > 0)
											{
												this.CheckAllAttackRock();
											}
											if (this.seedBallList.Count > 0)
											{
												this.CheckAllAttackSeed();
											}
											UIManager.getInstance.SetActiveForceButtonEffect(false);
										}
									}
								}
								else if (this.checkList.Count > 1)
								{
									this.lastCheckBall = this.checkList[this.checkList.Count - 1];
									if (this.lastCheckBall != this.touchBall)
									{
										this.UnMarkBall(this.lastCheckBall);
										this.checkList.RemoveAt(this.checkList.Count - 1);
										this.FocusBall(this.checkList[this.checkList.Count - 1]);
										// If the new tip is a Link, all colliders are opened again
										// so any color can follow it.
										if (this.checkList[this.checkList.Count - 1].BallType == DataMaster.BallType.Link)
										{
											this.EnableCheckCol();
										}
										if (this.bossHp > 0)
										{
											this.CheckAllAttackBoss();
										}
										if (this.rockList.Count > 0)
										{
											this.CheckAllAttackRock();
										}
										if (this.seedBallList.Count > 0)
										{
											this.CheckAllAttackSeed();
										}
										// Removing a UFO drops the extra-ball requirement for the
										// release.
										if (this.lastCheckBall.BallType == DataMaster.BallType.UFO)
										{
											this.isTargetUFO = false;
										}
									}
								}
							}
							else if (this.touchBall.BallType == DataMaster.BallType.Rock)
							{
								// During fever a tap breaks a rock outright; outside fever only
								// the hammer can damage it.
								if (this.isFeverTime)
								{
									this.BreakRock(this.touchBall);
								}
								else if (this.isUseItemMode && this.itemType == DataMaster.ItemType.Hammer)
								{
									AudioManager.getInstance.PlayHammerSE();
									this.AttackRock(this.touchBall);
									this.OnUsedItem(this.itemType);
									if (this.isTuturialMission && this.tutorialStep >= 26)
									{
										this.AddTutorialStep();
										return;
									}
									PlayerInfoManager.getInstance.UseItem(this.itemType);
									UIManager.getInstance.SetItemCountText(this.itemType, PlayerInfoManager.getInstance.Item1Count);
								}
							}
							// Outside the tutorial, item mode always ends after a touch is
							// handled, whether or not the item was used.
							if (this.isUseItemMode && !this.isTuturialMission)
							{
								this.CancelUseItem();
							}
						}
					}
				}
			}
		}
		if (this.isTouched)
		{
			// Release is detected when neither a mouse button nor any touch is down.
			if (!Input.GetMouseButton(0) && Input.touchCount < 1)
			{
				this.isTouched = false;
				// A bomb queued while the finger was down goes off now.
				if (!this.isBombPlaying && this.bombList.Count > 0)
				{
					base.StartCoroutine(this.BombPlay());
				}
				// Each tutorial step has its own chain length that triggers MatchCheck, replacing
				// matchCheckCount.
				if (this.isTuturialMission)
				{
					if (this.tutorialStep == 0 && this.checkList.Count >= 3)
					{
						this.MatchCheck();
					}
					if (this.tutorialStep == 1 && this.checkList.Count >= 6)
					{
						this.MatchCheck();
					}
					if (this.tutorialStep == 9 && this.checkList.Count >= 7)
					{
						this.MatchCheck();
					}
					if (this.tutorialStep == 20 && this.checkList.Count >= 6)
					{
						this.MatchCheck();
					}
					if (this.tutorialStep >= 23 && this.tutorialStep < 28 && this.checkList.Count >= 6)
					{
						this.MatchCheck();
					}
					if (this.tutorialStep == 28 && this.checkList.Count > 3)
					{
						this.MatchCheck();
					}
					if (this.tutorialStep == 29 && this.checkList.Count > 4)
					{
						this.MatchCheck();
					}
				}
				else if (this.touchBall)
				{
					// Normal play needs matchCheckCount balls, plus one if the chain contains a
					// UFO. With a count of 3, a chain including a UFO needs 4.
					if (this.checkList.Count >= ((!this.isTargetUFO) ? this.matchCheckCount : (this.matchCheckCount + 1)))
					{
						this.MatchCheck();
					}
				}
				else if (this.checkList.Count >= this.matchCheckCount)
				{
					this.MatchCheck();
				}
				// Any chain left over, matched or not, is unmarked, and then the hint timer and
				// colliders are reset for the next touch.
				if (this.checkList.Count > 0)
				{
					this.UnMarkAll();
				}
				this.ResetFindMatchWaitTime();
				this.EnableCheckCol();
			}
			else if (this.touchBall)
			{
				if (this.touchBall.BallType == DataMaster.BallType.Bomb)
				{
					// Holding a bomb outside fever keeps its blast area visible.
					if (!this.isFeverTime)
					{
						this.ShowBombArea();
					}
				}
				else if ((int)this.touchBall.BallType < (int)DataMaster.BallType.End)
				{
					if (this.isFeverTime)
					{
						// In fever, holding a free ball destroys its match group at once, unless
						// destruction is already running or deadList is not empty; the score
						// follows deadList's size.
						if (!this.isDestroyPlaying && this.deadList.Count == 0 && this.touchBall && !this.touchBall.IsDead && !this.touchBall.IsMarked && ((int)this.touchBall.BallType < (int)DataMaster.BallType.End || this.touchBall.BallType == DataMaster.BallType.Link || this.touchBall.BallType == DataMaster.BallType.UFO))
						{
							this.DestroyMatchBalls(this.touchBall);
							this.AddScore(this.GetBallsScore(this.deadList.Count));
							base.StartCoroutine(this.DestroyBallPlay(this.deadList, true));
						}
					}
					else if (this.touchBall.IsMarked && !this.touchBall.IsDead)
					{
						// Holding on a marked ball counts down findMatchDelay. Every 20 calls it
						// refreshes the glow on balls that can join the chain.
						this.findMatchDelay--;
						if (this.findMatchDelay <= 0)
						{
							this.findMatchDelay = 20;
							this.HideAllUnCheckedGlowBall();
							this.GlowMatchBall(this.touchBall);
						}
					}
				}
			}
		}
	}

	private void ChangeGoalCount(DataMaster.BallType type, int value)
	{
		int typeIndex = Convert.ToInt32(type);
		// Types beyond the goal array are ignored, so special types do not touch the star goals.
		if (typeIndex >= this.starGoalCounts.Length)
		{
			return;
		}
		// Counts down toward zero and clamps there: a count of 2 minus 3 gives −1, which becomes
		// 0, and a count already at 0 stays 0.
		if (this.starGoalCounts[typeIndex] > 0)
		{
			this.starGoalCounts[typeIndex] -= value;
		}
		if (this.starGoalCounts[typeIndex] < 0)
		{
			this.starGoalCounts[typeIndex] = 0;
		}
	}

	private void ChangeBombGoalCount(DataMaster.BombType type, int value = 1)
	{
		// Uses the same clamp as ChangeGoalCount, then sends the new count to the bomb goal UI.
		int typeIndex = Convert.ToInt32(type);
		if (this.bombGoalCounts[typeIndex] > 0)
		{
			this.bombGoalCounts[typeIndex] -= value;
		}
		if (this.bombGoalCounts[typeIndex] < 0)
		{
			this.bombGoalCounts[typeIndex] = 0;
		}
		UIManager.getInstance.ChangeBombCount(type, this.bombGoalCounts[typeIndex]);
	}
}
