/*
 * Handles the ball side of the game: a once-per-second timer runs the hint search and the time
 * limit, coroutines pop matched balls one after another and set off bombs, and one coroutine
 * builds the starting board. Groups of connected balls are found by recursive Physics2D circle
 * overlaps around a ball. The results go into recommandList, recommandListTemp or deadList, and
 * balls already in checkList are skipped. Flags shared with the rest of the class, such as
 * isDestroyPlaying, isBombPlaying and isWarning, are raised and cleared here, so TimeCounter holds
 * the hint countdown while those sequences run. Effect objects are popped from pools and pushed to
 * lists or back to their pools when done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class GameMaster : MonoBehaviour {
	/// <summary>
	/// Ticks once per real-time second while isGameMode holds, so the count ignores Time.timeScale.
	/// A tick in which isPlayable is false does nothing. The loop ends through the break below,
	/// once the time limit reaches zero.
	/// </summary>
	IEnumerator TimeCounter () {
		while (isGameMode) {
			
			yield return new WaitForSecondsRealtime(1.0f);
			if (!isPlayable)
				continue;

			// The hint countdown runs only when no tutorial, fever, bomb or destroy sequence is
			// active. Trace from autoFindTime 3: the next tick makes it 2 and starts a hint
			// search, and two more ticks take it to -1, where it stays. From then on, every tick
			// checks that the hinted group is still intact.
			if (!isTuturialMission && !isFeverTime && !isBombPlaying && !isDestroyPlaying) {
				if (autoFindTime >= 0)
					autoFindTime--;

				if (autoFindTime == 2)
					StartCoroutine(PlayAutoFindMatchBall());
				else if (autoFindTime < 0) {
					// If the hint group is smaller than matchCheckCount and every star goal is
					// cleared, OnClickedAddForceButton(false) is called again on each tick.
					if (recommandList.Count >= matchCheckCount) {
						// A false result means the hinted group has changed size since it was
						// found, so a fresh search is started.
						if (!IsMatchedBalls (recommandList [0])) {
							StartCoroutine (PlayAutoFindMatchBall ());
						}
					} else {
						if (isClearAllStarGoal) {
							OnClickedAddForceButton(false);
						}
					}
				}
			}

			if (limitType == DataMaster.LimitType.Time) {
				// leftTime stops at zero and never goes negative.
				if (leftTime > 0)
					leftTime -= 1;

				UIManager.getInstance.DrawTimeCount (leftTime);
				// isWarning makes the warning start only once below 10 seconds instead of
				// replaying its sound on every tick. It is hidden if the stage is cleared during
				// the warning, or once time is 10 or more.
				if (leftTime < 10) {
					if (!isStageClear && !isWarning)
						ShowWarningEffect ();
					else if (isStageClear && isWarning)
						HideWarningEffect ();
				} else {
					if (isWarning)
						HideWarningEffect ();
				}

				// Starts the fever countdown once, when exactly 5 seconds remain, if it is not
				// already running.
				if (leftTime == 5 && isFeverTime && !UIManager.getInstance.IsActiveFeverCountDown())
					UIManager.getInstance.StartFeverCountDown();

				if (!isStageClear || isFeverTime) {
					// At zero, fever ends the run: stage 98 and above goes to FinishRankGame and
					// the rest to GameSetReady. Outside fever, the game-over check runs instead.
					// The break after this ensures the end is handled only once.
					if (leftTime < 1) {
						CancelUseItem ();

						if (isFeverTime) {
							HideWarningEffect ();

							UIManager.getInstance.DrawLeftTurn (0);

							if (PlayerInfoManager.getInstance.StageNum >= 98) {
								FinishRankGame ();
							} else {
								GameSetReady ();
							}

						} else {
							// Saves the combo count before the game-over check, which runs as a
							// separate coroutine.
							if (isComboMode)
								comboCountTemp = comboCount;
							StartCoroutine (PlayWaitCheckGameOver ());
						}

						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Each call counts one combo. From the second combo on, it plays a combo sound, with index
	/// comboCount - 2, so the second combo uses index 0, and shows the combo UI. It then counts
	/// comboTimeCounter down in 0.05 s steps: 40 steps is about 2 s and 80 is about 4 s. After that
	/// the combo resets to zero. DestroyBallPlay restarts this coroutine by name, and a new combo
	/// within that window keeps the count rising.
	/// </summary>
	IEnumerator ComboCounter () {
		comboCount++;

		WaitForSeconds delayCombo = new WaitForSeconds (0.05f);

		if (comboCount > 1) {
			AudioManager.getInstance.PlayComboSE (comboCount - 2);
			UIManager.getInstance.SetComboEffect (true, comboCount);
		}

		if (rankGameType == DataMaster.RankGameType.End)
			CheckCompleteComboGoal ();
		
		while (comboTimeCounter > 0) {
			comboTimeCounter--;
			yield return delayCombo;
		}

		comboCount = 0;

		// The combo UI is only hidden while time remains.
		if (leftTime > 0)
			UIManager.getInstance.SetComboEffect (false, 0);
	}

	void ShowWarningEffect () {
		isWarning = true;
		UIManager.getInstance.ShowWarning (limitType);
		AudioManager.getInstance.PlayWarningSE ();
	}

	void HideWarningEffect () {
		isWarning = false;
		UIManager.getInstance.HideWarning ();
		AudioManager.getInstance.StopWarningSE ();
	}

	/// <summary>
	/// Logs the size of each ball list every half second for as long as the game runs.
	/// </summary>
	IEnumerator DebugCounter () {
		WaitForSeconds delay = new WaitForSeconds (0.5f);

		while (isGameMode) {
			Debug.Log ("BallList: " + ballList.Count);
			Debug.Log ("CheckList: " + checkList.Count);
			Debug.Log ("RecommandList: " + recommandList.Count);
			Debug.Log ("DeadList: " + deadList.Count);
			Debug.Log ("bombList: " + bombList.Count);

			yield return delay;
		}
	}

	IEnumerator PlayDestroyBallForce () {
		yield return new WaitForSeconds(0.0f);
	}

	/// <summary>
	/// Pops balls in stack order, so the last ball pushed is removed first. count is the index
	/// passed to GetBallScore and only advances for normal-typed balls: the first normal ball
	/// scores GetBallScore(0), the next GetBallScore(1), and so on. PlayBallSE uses the same index
	/// before it advances.
	/// </summary>
	IEnumerator DestroyBallPlay (Stack<Ball> balls, bool isFastAni = false) {
		int count = 0;

		WaitForSeconds delayZero = new WaitForSeconds (0.0f);
		WaitForSeconds delayOne = new WaitForSeconds (0.1f);

		bool isGetCoin = false;
		bool isCoinBall;

		isDestroyPlaying = true;

		// 999 steps of 0.05 s is about 50 s, which keeps a running ComboCounter from running out
		// while this sequence plays. The real window is set after the loop.
		if (isComboMode && !isStageClear)
			comboTimeCounter = 999;

		while (balls.Count > 0) {
			isCoinBall = false;

			Ball ball = balls.Pop ();
            AudioManager.getInstance.PlayBallSE(count);

			// During fever, every popped ball counts as a coin ball.
			if (isFeverTime) {
				if (!isGetCoin)
					isGetCoin = true;
				
				isCoinBall = true;
			} 
			
			if ((int)ball.BallType < (int)DataMaster.BallType.End) {
				UIManager.getInstance.ShowScoreUpUI (ball.transform.position, GetBallScore (count++));

				if (isCoinBall)
					UIManager.getInstance.ShowGetCoinEffect (ball.transform.position);

				bool isHit = false;
				// A normal ball counts as hitting the big boss if its x lies within 1.5 units of
				// the boss's x. With the boss at x = 0, balls from x = -1.5 to 1.5 hit it.
				if (!isClearBigBossGoal) {
					if (bigBossBall) {
						if (bigBossBall.transform.position.x - 1.5f <= ball.transform.position.x) {
							if (bigBossBall.transform.position.x + 1.5f >= ball.transform.position.x) {
								HitBigBoss (ball);

								isHit = true;
							}
						}
					}
				}

				if (!isHit)
					UIManager.getInstance.ShowReleaseEffect (ball.BallType, ball.transform.position);
				else
					UIManager.getInstance.ShowReleaseEffect (ball.BallType, ball.transform.position, bigBossBall);
				
			} else if (ball.BallType == DataMaster.BallType.Rock) {
				// A rock shows a fixed 30-point popup instead of a value from GetBallScore.
				ShowRockHitEffect (ball);
				UIManager.getInstance.ShowScoreUpUI (ball.transform.position, 30);
			}

			ShowSparkEffect (ball.transform.position, ball.BallType);
			// Depending on isEnableRebornBall, the ball object is either recycled as a new ball or
			// destroyed.
			if (isEnableRebornBall)
				RebornBall (ball, isCoinBall);
			else 
				DestroyBall (ball, isCoinBall);
			
			// Fast mode waits a zero-second delay between balls; otherwise each ball takes 0.1 s,
			// so 10 balls take about a second.
			if (isFastAni)
				yield return delayZero;
			else
				yield return delayOne;
		}

		if (isComboMode && !isStageClear) {
			// Stage 15 and below gets 80 countdown steps (about 4 s) to chain the next combo;
			// later stages get 40 (about 2 s). The coroutine is stopped by name before restarting
			// so that only one copy counts down.
			comboTimeCounter = PlayerInfoManager.getInstance.StageNum <= 15 ? 80 : 40;
			StopCoroutine ("ComboCounter");
			StartCoroutine ("ComboCounter");
		}

		// In fast mode, the coin sound plays once at the end if any coin ball was popped.
		if (isFastAni && isGetCoin) {
			AudioManager.getInstance.PlayGetCoinSE ();
		}

		// Clearing this flag lets TimeCounter resume the hint countdown.
		isDestroyPlaying = false;
	}

	/// <summary>
	/// Fills 45 slots. Rocks take slots away from the coloured balls: with rockCountList {0, 2, 1},
	/// there are 3 rocks and 42 coloured balls, and rockDistMax = 45 / 3 = 15.
	/// </summary>
	IEnumerator CreateBalls () {
		List<DataMaster.BallType> ballTypeList = new List<DataMaster.BallType> ();

		// Index j of jellyList selects a ball type and cover layers, as used below. Index j of
		// rockCountList is passed as the hp of the rocks it counts.
		int[] jellyList = DBManager.getInstance.GetJellyStarList (PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum, missionStep);
		int[] rockCountList = DBManager.getInstance.GetRockCountList (PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum, missionStep);
		int rockDist = 0;
		int totalRockCount = 0;

		for (int i = 0; i < rockCountList.Length; i++) {
			totalRockCount += rockCountList [i];
		}

		int rockDistMax = totalRockCount > 0 ? 45 / totalRockCount : 1;
		int jellyDist = 0;

		for (int i = 0; i < 45 - totalRockCount; i++) {
			DataMaster.BallType typeTemp = GetRandomBallType (true);

			// Each chosen type's entry in ballTypeNumList is reduced by one, but only if that
			// index exists.
			if (ballTypeNumList.Length > Convert.ToInt32 (typeTemp))
				ballTypeNumList [Convert.ToInt32 (typeTemp)]--;

			ballTypeList.Add (typeTemp);
		}

		Ball ball = null;
		// The first three entries are replaced by GetRandomBallType(false) picks; the shuffles
		// then spread them across the board.
		if (ballTypeList.Count > 3) {
			for (int i = 0; i < 3; i++) {
				ballTypeList [i] = GetRandomBallType (false);
			}
		}

		WaitForSeconds delay = new WaitForSeconds (0.05f);
		yield return delay;
		Shuffle (ballTypeList);
		yield return delay;
		Shuffle (ballTypeList);
		yield return delay;

		for (int i = 0; i < ballTypeList.Count; i++) {
			ball = CreateTypeBall (ballTypeList [i]);

			if (ball) {
				if (totalRockCount > 0) {
					// rand.Next excludes its upper bound, so the spacing falls between rockDistMax
					// - 2 and rockDistMax; for 15 that is 13 to 15. It is raised to at least 1 so
					// the modulo below never divides by zero.
					rockDist = rand.Next (rockDistMax - 2, rockDistMax + 1);
					if (rockDist <= 0)
						rockDist = 1;

					// Index 0 always passes this test, so the first ball is followed by a rock if
					// any rocks remain. Each placed rock takes the lowest index that still has a
					// count.
					if (i % rockDist == 0) {
						for (int j = 0; j < rockCountList.Length; j++) {
							if (rockCountList [j] > 0) {
								CreateRockBall (j);
								rockCountList [j]--;
								totalRockCount--;
								break;
							}
						}
					}
				}
					
				ballList.Add (ball);
			}
		}

		// Rocks not placed between balls are added here. The loop bound is read once, so the inner
		// decrements don't shorten it.
		if (totalRockCount > 0) {
			for (int i = 0; i < totalRockCount; i++) {
				for (int j = 0; j < rockCountList.Length; j++) {
					if (rockCountList [j] > 0) {
						CreateRockBall (j);
						rockCountList [j]--;
						break;
					}
				}
			}
		}

		// Only normal balls with Hp at or below 0 get jelly covers. jellyDist requires at least
		// four such balls to be skipped before a cover is placed. If no jelly entry matches the
		// type, the next eligible ball tries again without waiting.
		for (int i = 0; i < ballList.Count; i++) {
			if ((int)ballList [i].BallType < (int)DataMaster.BallType.End && ballList [i].Hp <= 0) {
				if (jellyDist > 3) {
					for (int j = 0; j < jellyList.Length; j++) {
						// Both j and j + End map to the same type. Indices below End give a
						// one-layer cover, and higher ones give two.
						if (jellyList [j] > 0 && Convert.ToInt32 (ballList [i].BallType) == (j % Convert.ToInt32 (DataMaster.BallType.End))) {
							ballList [i].AddCover (j < Convert.ToInt32 (DataMaster.BallType.End) ? 1 : 2);
							jellyList [j]--;
							jellyDist = 0;
							break;
						}
					}
				} else {
					jellyDist++;
				}
			}
		}

		// Any jelly still left is placed on the first matching eligible balls, with no spacing.
		bool isLeftJelly = false;
		for (int i = 0; i < jellyList.Length; i++) {
			if (jellyList [i] > 0) {
				isLeftJelly = true;
				break;
			}
		}

		if (isLeftJelly) {
			for (int i = 0; i < ballList.Count; i++) {
				if ((int)ballList [i].BallType < (int)DataMaster.BallType.End && ballList [i].Hp <= 0) {
					for (int j = 0; j < jellyList.Length; j++) {
						if (jellyList [j] > 0 && Convert.ToInt32 (ballList [i].BallType) == (j % Convert.ToInt32 (DataMaster.BallType.End))) {
							ballList [i].AddCover (j < Convert.ToInt32 (DataMaster.BallType.End) ? 1 : 2);
							jellyList [j]--;
							break;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// With the default count of 0, nothing is created.
	/// </summary>
	void CreateNormalBalls (int ballCount = 0) {
		for (int i = 0; i < ballCount; i++) {
			Ball ball = CreateTypeBall (GetRandomBallType(false));
			ballList.Add (ball);
		}
	}

	/// <summary>
	/// If the pool is empty, nothing is created. Otherwise the rock is tracked in both rockList and
	/// ballList.
	/// </summary>
	void CreateRockBall (int hp) {
		GameObject objBall = ballPool.Pop ();
		if (!objBall)
			return;

		Ball ball = objBall.GetComponent<Ball> ();

		if (ball) {
			SetBallCreatePos (ball);
			ball.InitRock (hp);
			rockList.Add (ball);

			ballList.Add (ball);
		}
	}

	/// <summary>
	/// Takes the first UFO HP image slot that is not active, using 0 if every slot is active. The
	/// slot also sets the spawn x: slots 0, 1 and 2 go to -1.5, 0.5 and 2.5 at a height of 4.
	/// Returns null if the pool is empty.
	/// </summary>
	Ball CreateUFOBall (int typeIndex) {
		GameObject objBall = ballPool.Pop ();
		if (!objBall)
			return null;

		Ball ball = objBall.GetComponent<Ball> ();
		int hpIndex = 0;

		for (int i = 0; i < objImageUFOHps.Length; i++) {
			if (!objImageUFOHps [i].activeSelf) {
				hpIndex = i;
				break;
			}
		}

		ball.InitUFO (typeIndex, ufoHpMax, hpIndex);
		ball.transform.localPosition = new Vector2 (-1.5f + (hpIndex % 3) * 2.0f, 4.0f);
		ballList.Add (ball);
		SetUFOHpTarget (ball);
		ChangeUFOHpUI (ball);
		ufoCountAll--;

		return ball;
	}

	/// <summary>
	/// Fisher–Yates shuffle: walking down from the end, each position is swapped with a random
	/// index from 0 to itself. Lists with zero or one element are left as they are.
	/// </summary>
	public void Shuffle<T> (IList<T> list) {
		int n = list.Count;
		while (n > 1) {
			n--;
			int k = rand.Next (n + 1);
			T value = list [k];
			list [k] = list [n];
			list [n] = value;
		}
	}

	/// <summary>
	/// Adds one random ball every 0.05 s, so the balls arrive one after another.
	/// </summary>
	IEnumerator AddBalls (int count = 1) {
		WaitForSeconds delay = new WaitForSeconds (0.05f);

		for (int i = 0; i < count; i++) {
			ballList.Add (CreateRandomBall ());
			yield return delay;
		}
	}

	IEnumerator ClearAllBombPlay () {
		WaitForSeconds delay = new WaitForSeconds (0.3f);
		WaitForSeconds delayBombArea = new WaitForSeconds (0.2f);
		WaitForSeconds delayBombAnim = new WaitForSeconds (0.2f);

		// Polls every 0.3 s until any bomb or destroy sequence has finished, so the board is
		// stable before every bomb is gathered.
		while (isBombPlaying || isDestroyPlaying) {
			yield return delay;
		}

		// 폭탄 볼 리스트업
		for (int i = 0; i < ballList.Count; i++) {
			if (ballList [i].BallType == DataMaster.BallType.Bomb)
				bombList.Push (ballList [i]);
		}

		// Bombs go off in reverse order of discovery. Each one uses the bomb model chosen by
		// selectBomb, not a model taken from the ball. The game is cleared one second after the
		// last bomb.
		while (bombList.Count > 0) {
			Ball bomb = bombList.Pop ();

			UIManager.getInstance.SetActiveBlackFrame (false);
			SetBombArea (bomb);
			yield return delayBombArea;
			Bomb (GetBombModel (selectBomb));
			yield return delayBombAnim;
			DisableBombArea (bomb);
		}

		UIManager.getInstance.SetActiveBlackFrame (true);
		AudioManager.getInstance.StopBgm ();
		AudioManager.getInstance.PlayFeverOverSE ();
		objPhysicFrames.SetActive (false);
		yield return new WaitForSeconds (1.0f);
		GameClear ();
	}

	/// <summary>
	/// Drains bombList, which is filled elsewhere. The first bomb skips the 0.75 s lead-in and the
	/// SetBombArea call; each later bomb gets both. Each bomb shows one explosion animation at its
	/// position.
	/// </summary>
	IEnumerator BombPlay () {
		isBombPlaying = true;

		bool isCheckedBomb = false;
		bool isFirstBomb = true;

		WaitForSeconds delayFirstBomb = new WaitForSeconds (0.75f);
		WaitForSeconds delayBombArea = new WaitForSeconds (0.2f);
		WaitForSeconds delayBombAnim = new WaitForSeconds (0.2f);

		while (bombList.Count > 0) {
			if (!isCheckedBomb)
				isCheckedBomb = true;
			
			Ball bomb = bombList.Pop ();
		
			if (!isFirstBomb) {
				yield return delayFirstBomb;
				SetBombArea (bomb);
			}

			yield return delayBombArea;

			Bomb (GetBombModel (selectBomb));

			aniBombDestroy.transform.position = bomb.transform.position;
			aniBombDestroy.gameObject.SetActive (true);
			aniBombDestroy.Play ("Bomb Event", -1, 0.0f);
			yield return delayBombAnim;
			aniBombDestroy.gameObject.SetActive (false);

			DisableBombArea (bomb);

			if (isFirstBomb)
				isFirstBomb = false;
		}

		isBombPlaying = false;
	}

	/// <summary>
	/// Turns off the check collider on every ball whose type value is at or below Bomb, except
	/// balls of the given type. EnableCheckCol turns it back on for all balls.
	/// </summary>
	void DisableCheckCol (DataMaster.BallType type) {
		List<Ball>.Enumerator enumeBall = ballList.GetEnumerator ();

		while (enumeBall.MoveNext ()) {
			if ((int)enumeBall.Current.BallType <= (int)DataMaster.BallType.Bomb && enumeBall.Current.BallType != type)
				enumeBall.Current.DisableCheckCol ();
		}
	}

	void EnableCheckCol () {
		List<Ball>.Enumerator enumeBall = ballList.GetEnumerator ();

		while (enumeBall.MoveNext ()) {
			enumeBall.Current.EnableCheckCol ();
		}
	}

	void ShowBossHitEffect (Ball ball) {
		StartCoroutine (PlayBossHitEffect (ball));
	}

	/// <summary>
	/// The single boss-hit animator is moved and restarted, so overlapping hits show only the
	/// latest one.
	/// </summary>
	IEnumerator PlayBossHitEffect (Ball ball) {
		if (!ball)
			yield break;

		aniHitBoss.transform.position = ball.transform.position;
		aniHitBoss.gameObject.SetActive (true);
		aniHitBoss.Play ("Hit Boss", -1, 0.0f);

		yield return new WaitForSeconds (0.3f);
		aniHitBoss.gameObject.SetActive (false);
	}

	void ShowRockHitEffect (Ball ball) {
		StartCoroutine (PlayRockHitEffect (ball));
	}

	/// <summary>
	/// The effect is parked in rockHitEffectList while it plays at half scale, then pushed back to
	/// the pool after 0.5 s.
	/// </summary>
	IEnumerator PlayRockHitEffect (Ball ball) {
		GameObject objRockHitEffect = rockHitEffectPool.Pop ();

		if (!ball || !objRockHitEffect)
			yield break;
		
		rockHitEffectList.Push (objRockHitEffect);
		objRockHitEffect.transform.localScale = Vector2.one * 0.5f;
		objRockHitEffect.transform.position = ball.transform.position;
		objRockHitEffect.GetComponent<Animator> ().Play ("Hit Boss Bomb", -1, 0.0f);

		yield return new WaitForSeconds (0.5f);
		rockHitEffectPool.Push (objRockHitEffect);
	}

	void ShowBossHitBombEffect (Ball ball) {
		StartCoroutine (PlayBossHitBombEffect (ball));
	}

	IEnumerator PlayBossHitBombEffect (Ball ball) {
		if (!ball)
			yield break;

		aniHitBossBomb.transform.position = ball.transform.position;
		aniHitBossBomb.gameObject.SetActive (true);
		aniHitBossBomb.Play ("Hit Boss Bomb", -1, 0.0f);

		yield return new WaitForSeconds (0.5f);
		aniHitBossBomb.gameObject.SetActive (false);
	}

	/// <summary>
	/// Marks the boss as targeted, and lights it, once any ball in the current selection lies
	/// within the same 0.897 radius used for matching. isTargetBoss stops further checks until
	/// CancelAttackBoss clears it.
	/// </summary>
	void CheckAttackBoss (Ball ball) {
		if (bossBall) {
			if (!bossBall.IsDead) {
				if (!isTargetBoss) {
					Collider2D[] colBalls = Physics2D.OverlapCircleAll (ball.transform.position, 0.8970001f, 256);
					for (int i = 0; i < colBalls.Length; i++) {
						Ball colBall = colBalls [i].gameObject.GetComponent<Ball> ();

						if (colBall && colBall.BallType == DataMaster.BallType.Boss) {
							isTargetBoss = true;
							colBall.ShowGlowEffect ();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Each rock next to the selection is added to rockCheckList and lit only once.
	/// </summary>
	void CheckAttackRock (Ball ball) {
		if (rockList.Count > 0) {
			Collider2D[] colBalls = Physics2D.OverlapCircleAll (ball.transform.position, 0.8970001f, 256);
			for (int i = 0; i < colBalls.Length; i++) {
				Ball colBall = colBalls [i].gameObject.GetComponent<Ball> ();

				if (colBall && colBall.BallType == DataMaster.BallType.Rock && !rockCheckList.Contains(colBall)) {
					rockCheckList.Add (colBall);
					colBall.ShowGlowEffect ();
				}
			}
		}
	}

	/// <summary>
	/// Only seeds (Drop balls) with more than 1 Hp can be targeted.
	/// </summary>
	void CheckAttackSeed (Ball ball) {
		if (seedBallList.Count > 0) {
			Collider2D[] colBalls = Physics2D.OverlapCircleAll (ball.transform.position, 0.8970001f, 256);
			for (int i = 0; i < colBalls.Length; i++) {
				Ball colBall = colBalls [i].gameObject.GetComponent<Ball> ();

				if (colBall && colBall.BallType == DataMaster.BallType.Drop && !seedCheckList.Contains(colBall) && colBall.Hp > 1) {
					seedCheckList.Add (colBall);
					colBall.ShowGlowEffect ();
				}
			}
		}
	}

	/// <summary>
	/// Scores 30, counts one rock toward the goal, and then removes or recycles the rock before
	/// checking whether the rock goal is complete.
	/// </summary>
	void AttackRock (Ball ball) {
		if (!ball)
			return;

		bool isCoinBall = false;

		AddScore (30);
		UIManager.getInstance.ShowScoreUpUI (ball.transform.position, 30);
		KillBall (ball);

		AudioManager.getInstance.PlayRockSE ();
		ShowSparkEffect (ball.transform.position, ball.BallType);
		ShowRockHitEffect (ball);

		ChangeRockGoalCount (1);
		
		if (isEnableRebornBall)
			RebornBall (ball, isCoinBall);
		else
			DestroyBall (ball, isCoinBall);
		
		CheckCompleteRockGoal ();
	}

	/// <summary>
	/// The 200 points are given on every hit, but damage is dealt only while Hp is above 1.
	/// </summary>
	void AttackSeed (Ball ball) {
		if (!ball || (ball && ball.IsDead))
			return;

		AddScore (200);
		UIManager.getInstance.ShowScoreUpUI (ball.transform.position, 200);

		AudioManager.getInstance.PlayRockSE ();

		if (ball.Hp > 1) {
			ball.Damage (1);
			ball.HideGlowEffect ();
			ShowRockHitEffect (ball);

			if (seedDropList.Contains (ball)) {
				OnColEnterDropBall (ball);
			}
		}
	}

	/// <summary>
	/// Scores 10 and shares the big-boss test from DestroyBallPlay. The goal count uses
	/// ball.BallType read after the ball is removed or recycled.
	/// </summary>
	void BreakBall (Ball ball, bool isShowScore = true, bool isCoinBall = false) {
		if (!ball)
			return;
		
		AddScore (10);
		KillBall (ball);

		if (isShowScore)
			UIManager.getInstance.ShowScoreUpUI (ball.transform.position, 10);

		ShowSparkEffect (ball.transform.position, ball.BallType);

		bool isHit = false;
		if (!isClearBigBossGoal) {
			if (bigBossBall) {
				if ((int)(ball.BallType) < (int)DataMaster.BallType.End) {
					if (bigBossBall.transform.position.x - 1.5f <= ball.transform.position.x) {
						if (bigBossBall.transform.position.x + 1.5f >= ball.transform.position.x) {
							HitBigBoss (ball);

							isHit = true;
						}
					}
				}
			}
		}

		if (!isHit)
			UIManager.getInstance.ShowReleaseEffect (ball.BallType, ball.transform.position);
		else
			UIManager.getInstance.ShowReleaseEffect (ball.BallType, ball.transform.position, bigBossBall);

		if (isEnableRebornBall)
			RebornBall (ball, isCoinBall);
		else
			DestroyBall (ball, isCoinBall);
	
		ChangeGoalCount (ball.BallType, 1);
	}

	void BreakRock (Ball ball) {
		if (!ball)
			return;
		
		// Rocks already marked by CheckAttackRock are skipped. Other rocks are always recycled,
		// whatever isEnableRebornBall says.
		if (!rockCheckList.Contains (ball)) {
			AddScore (30);
			UIManager.getInstance.ShowScoreUpUI (ball.transform.position, 30);
			KillBall (ball);

			RebornBall (ball);
		}
	}

	/// <summary>
	/// Converts the ball in place and plays a small bomb effect on it if the pool has one left.
	/// </summary>
	void ChangeToLinkBall (Ball ball) {
		if (!ball)
			return;
		
		ball.ChangeBallType (DataMaster.BallType.Link);

		GameObject bombSEffect;
		bombSEffect = bombSPool.Pop ();
		if (bombSEffect) {
			bombSEffectList.Push (bombSEffect);
			bombSEffect.transform.position = ball.transform.position;
			StartCoroutine (PlayBombEffect (bombSEffect, DataMaster.BombType.BombS));
		}
	}

	void ChangeToItemBomb (Ball ball) {
		if (!ball)
			return;

		AudioManager.getInstance.PlayLinkBallSE ();
		ball.ChangeBallType (DataMaster.ItemType.Bomb);

		GameObject bombSEffect;
		bombSEffect = bombSPool.Pop ();
		if (bombSEffect) {
			bombSEffectList.Push (bombSEffect);
			bombSEffect.transform.position = ball.transform.position;
			StartCoroutine (PlayBombEffect (bombSEffect, DataMaster.BombType.BombS));
		}
	}

	/// <summary>
	/// The jelly goal is counted on the hit that finds Hp at 1, meaning the hit that takes off the
	/// last layer.
	/// </summary>
	void AttackJelly (Ball ball, bool isPlaySE = true) {
		if (!ball)
			return;
		
		if (isPlaySE)
			AudioManager.getInstance.PlayBlackJellySE ();
		
		AddScore (50);
		UIManager.getInstance.ShowScoreUpUI (ball.transform.position, 50);
		
		if (ball.Hp == 1) {
			ChangeJellyGoalCount (1);
		}

		ball.Damage (1);
	}

	void CancelAttackBoss () {
		isTargetBoss = false;

		if (bossBall)
			bossBall.HideGlowEffect ();
	}

	void CancelAttackRock () {
		for (int i = 0; i < rockCheckList.Count; i++) {
			rockCheckList [i].HideGlowEffect ();
		}

		rockCheckList.Clear ();
	}

	void CancelAttackSeed () {
		for (int i = 0; i < seedCheckList.Count; i++) {
			seedCheckList [i].HideGlowEffect ();
		}

		seedCheckList.Clear ();
	}

	/// <summary>
	/// Old glows are always cleared first. New targets are looked for only when the selection has
	/// at least three balls. The rock and seed versions below work the same way.
	/// </summary>
	void CheckAllAttackBoss () {
		CancelAttackBoss ();

		if (checkList.Count >= 3) {
			for (int i = 0; i < checkList.Count; i++) {
				CheckAttackBoss (checkList [i]);
			}
		}
	}

	void CheckAllAttackRock () {
		CancelAttackRock ();

		if (checkList.Count >= 3) {
			for (int i = 0; i < checkList.Count; i++) {
				CheckAttackRock (checkList [i]);
			}
		}
	}

	void CheckAllAttackSeed () {
		CancelAttackSeed ();

		if (checkList.Count >= 3) {
			for (int i = 0; i < checkList.Count; i++) {
				CheckAttackSeed (checkList [i]);
			}
		}
	}

	/// <summary>
	/// Resets the hint list and floods out from the given ball.
	/// </summary>
	void FindMatchBalls (Ball ball, bool isGlowImmediately) {
		if (!ball)
			return;

		recommandList.Clear ();
		
		StartFindMatchBalls (ball, isGlowImmediately);
	}

	void StartFindMatchBalls (Ball ball, bool isGlowImmediately) {
		if (!ball)
			return;

		if (isGlowImmediately)
			ball.ShowGlowEffect ();
		
		recommandList.Add (ball); 

		Collider2D[] colBalls = Physics2D.OverlapCircleAll (ball.transform.position, 0.8970001f, 256);
		for (int i = 0; i < colBalls.Length; i++) {
			Ball colBall = colBalls [i].gameObject.GetComponent<Ball> ();

			if (colBall && !colBall.IsDead) {
				// Neighbours join the group if they share a normal type. A UFO matches a normal
				// ball when its UFOType equals that ball's type, and two UFOs match when their
				// UFOTypes are equal.
				if ((int)colBall.BallType < (int)DataMaster.BallType.End && colBall.BallType == ball.BallType 
					|| (colBall.BallType == DataMaster.BallType.UFO && ball.BallType != DataMaster.BallType.UFO && colBall.UFOType == ball.BallType) 
					|| (colBall.BallType == DataMaster.BallType.UFO && ball.BallType == DataMaster.BallType.UFO && colBall.UFOType == ball.UFOType)
					|| (colBall.BallType != DataMaster.BallType.UFO && ball.BallType == DataMaster.BallType.UFO && ball.UFOType == colBall.BallType)) {
					// Skipping balls already gathered or already selected stops the recursion from
					// revisiting a ball.
					if (!recommandList.Contains (colBall) && !checkList.Contains (colBall))
						StartFindMatchBalls (colBall, isGlowImmediately);
				}
			}
		}
	}

	/// <summary>
	/// Runs the same flood with only the plain same-type rule and compares the size with the stored
	/// hint. If a hint of 4 balls now reaches only 3, the result is false.
	/// </summary>
	bool IsMatchedBalls (Ball ball) {
		if (!ball)
			return false;

		recommandListTemp.Clear ();
	
		return StartIsMatchedBalls (ball);
	}

	bool StartIsMatchedBalls (Ball ball) {
		if (!ball)
			return false;

		recommandListTemp.Add (ball);

		Collider2D[] colBalls = Physics2D.OverlapCircleAll (ball.transform.position, 0.8970001f, 256);
		for (int i = 0; i < colBalls.Length; i++) {
			Ball colBall = colBalls [i].gameObject.GetComponent<Ball> ();

			if (colBall && !colBall.IsDead) {
				if ((int)colBall.BallType < (int)DataMaster.BallType.End && colBall.BallType == ball.BallType)
					if (!recommandListTemp.Contains (colBall) && !checkList.Contains (colBall))
						StartIsMatchedBalls (colBall);
			}
		}

		return recommandListTemp.Count == recommandList.Count;
	}

	/// <summary>
	/// Kills the ball first, so the IsDead check stops neighbours from recursing back into it. It
	/// then pushes the ball to deadList and spreads to every live neighbour of the same type that
	/// is not selected.
	/// </summary>
	void DestroyMatchBalls (Ball ball) {
		if (!ball)
			return;
		
		KillBall (ball);

		deadList.Push (ball);

		Collider2D[] colBalls = Physics2D.OverlapCircleAll (ball.transform.position, 0.8970001f, 256);
		for (int i = 0; i < colBalls.Length; i++) {
			Ball colBall = colBalls [i].gameObject.GetComponent<Ball> ();

			if (colBall && !colBall.IsDead) {
				if (colBall.BallType == ball.BallType) {
					if (!checkList.Contains (colBall) && !deadList.Contains (colBall))
						DestroyMatchBalls (colBall);
				}
			}
		}
	}

	/// <summary>
	/// Special types at or past End get no spark. The effect object is handed its pool in
	/// StartDestroyEffect and tracked in destroyEffectList.
	/// </summary>
	void ShowSparkEffect (Vector2 pos, DataMaster.BallType type) {
		if (type >= DataMaster.BallType.End)
			return;

		GameObject SparkEffect = sparkPool.Pop ();

		if (!SparkEffect)
			return;
		
		BallDestroyEffect ballDestroyEffect = SparkEffect.GetComponent<BallDestroyEffect> ();

		if (ballDestroyEffect) {
			ballDestroyEffect.StartDestroyEffect (sparkPool, type);
			ballDestroyEffect.transform.position = pos;
			destroyEffectList.Push (SparkEffect);
		}
	}
}
