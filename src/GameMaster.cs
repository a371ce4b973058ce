/*
 * Runs one stage of a ball-matching game as a scene-wide singleton that holds the object pools,
 * scene references, ball lists, goal counters and state flags shared by the other methods of this
 * partial class. The StartProcess coroutine sets up a stage in a fixed order: it reads limits,
 * goals and ball ratios from DBManager, creates the board and any special balls (boss, big boss,
 * drop, UFO), runs a tutorial or the start UI, and then sets isPlayable and isGameMode. Those two
 * flags gate FixedUpdate's touch polling and keep the TimeCounter and ScoreCounter loops running.
 * PlayAutoFindMatchBall and IsEndAllClearMission read ballList and recommandList to highlight a
 * playable group or to end an all-star mission that can no longer progress. SaveGameData records
 * stars and coins in PlayerPrefs when a stage is cleared.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class GameMaster : MonoBehaviour
{
    /// <summary>
    /// Cached singleton reference; it stays null until getInstance is first read.
    /// </summary>
    private static GameMaster instance;
    /// <summary>
    /// On first access, and again whenever Unity's null check reports the cached object destroyed,
    /// it searches the scene with FindObjectOfType; if no GameMaster exists it returns null.
    /// </summary>
    public static GameMaster getInstance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(GameMaster)) as GameMaster;
            }
            return instance;
        }
    }

    /// <summary>
    /// Read-only view of isGameMode, which is set true at the end of StartProcess and keeps
    /// ScoreCounter looping while it stays true.
    /// </summary>
    public bool IsGameMode
    {
        get
        {
            return isGameMode;
        }
    }

    public bool IsNewStageClear
    {
        get
        {
            return isNewStageClear;
        }
    }
    
    /// <summary>
    /// Pools for balls and effects, assigned in the Inspector and shared by the rest of the partial
    /// class.
    /// </summary>
    [SerializeField]
    private GameObjectPool ballPool;
    [SerializeField]
    private GameObjectPool sparkPool;
    [SerializeField]
    private GameObjectPool sparkCoinPool;
    [SerializeField]
    private GameObjectPool bombSPool;
    [SerializeField]
    private GameObjectPool bombMPool;
    [SerializeField]
    private GameObjectPool bombLPool;
    [SerializeField]
    private GameObjectPool rockHitEffectPool;

    [SerializeField]
    private GameObject objectsParent;
    [SerializeField]
    private GameObject bombSAreaPrefab;
    [SerializeField]
    private GameObject bombMAreaPrefab;
    [SerializeField]
    private GameObject bombLAreaPrefab;
    [SerializeField]
    private GameObject objPhysicFrames;
    [SerializeField]
    private GameObject objShuffleGauge;

    [SerializeField]
    private GameObject objWall;
    [SerializeField]
    private GameObject objSeed;
    [SerializeField]
    private GameObject objFlower;

    [SerializeField]
    private GameObject objMissionClearEffect;
    [SerializeField]
    private GameObject objTouchBlockInvisibleFrame;
    [SerializeField]
    private GameObject objTouchBlockBlackFrame;
    [SerializeField]
    private GameObject objTutoboxButton;
    [SerializeField]
    private GameObject objImageBossHp;
    [SerializeField]
    private GameObject objLightningEffect;
    [SerializeField]
    private GameObject objAllClearBlock;
    [SerializeField]
    private GameObject objAllClearBlockTop;
    [SerializeField]
    private GameObject objMissionStepTutoArrow;
    [SerializeField]
    private SpriteRenderer spriteBossHPTen;
    [SerializeField]
    private SpriteRenderer spriteBossHPOne;
    [SerializeField]
    private SpriteRenderer spriteBG;
    [SerializeField]
    private SpriteRenderer spriteGround;

    /// <summary>
    /// Sized to the number of BombType values so that each bomb type indexes its own effect object;
    /// serialized Inspector data can replace this initial array.
    /// </summary>
    [SerializeField]
    private GameObject[] objBombEffect = new GameObject[System.Convert.ToInt32(DataMaster.BombType.End)];
    /// <summary>
    /// Five slots for UFO HP displays; each UFO display uses one entry in each of the three
    /// parallel arrays that start here.
    /// </summary>
    [SerializeField]
    private GameObject[] objImageUFOHps = new GameObject[5];
    [SerializeField]
    private SpriteRenderer[] spriteUFOHPTens = new SpriteRenderer[5];
    [SerializeField]
    private SpriteRenderer[] spriteUFOHPOnes = new SpriteRenderer[5];

    /// <summary>
    /// Every ball currently on the board; the auto-find search and the dead-end check both walk
    /// this list in order.
    /// </summary>
    List<Ball> ballList = new List<Ball>();
    List<Ball> checkList = new List<Ball>();
    /// <summary>
    /// Filled by FindMatchBalls with the group found for the last ball it was given; callers read
    /// it right after each call, so its contents always reflect the most recent search.
    /// </summary>
    List<Ball> recommandList = new List<Ball>();
    List<Ball> recommandListTemp = new List<Ball>();
    List<Ball> rockList = new List<Ball>();
    List<Ball> rockCheckList = new List<Ball>();
    List<GameObject> wallList = new List<GameObject>();
    List<GameObject> seedList = new List<GameObject>();
    List<Ball> seedBallList = new List<Ball>();
    List<Ball> seedCheckList = new List<Ball>();
    List<Ball> seedDropList = new List<Ball>();
    Stack<Ball> deadList = new Stack<Ball>();
    Stack<Ball> bombList = new Stack<Ball>();

    Stack<GameObject> destroyEffectList = new Stack<GameObject>();
    Stack<GameObject> bombSEffectList = new Stack<GameObject>();
    Stack<GameObject> bombMEffectList = new Stack<GameObject>();
    Stack<GameObject> bombLEffectList = new Stack<GameObject>();
    Stack<GameObject> rockHitEffectList = new Stack<GameObject>();

    /// <summary>
    /// After SetBallTypePercent runs, holds a running total of the per-type percentages, giving
    /// cumulative thresholds per ball type.
    /// </summary>
    int[] ballTypePerList = new int[System.Convert.ToInt32(DataMaster.BallType.End)];
    /// <summary>
    /// Per-type ball counts derived from the stage's percentage table in SetBallTypePercent.
    /// </summary>
    int[] ballTypeNumList = new int[System.Convert.ToInt32(DataMaster.BallType.End)];
    int[] bombGoalCounts = new int[System.Convert.ToInt32(DataMaster.BombType.End)];
    int[] bombGoalCountsMax = new int[System.Convert.ToInt32(DataMaster.BombType.End)];
    int[] starGoalCounts = new int[System.Convert.ToInt32(DataMaster.BallType.End)];
    int[] starGoalCountsMax = new int[System.Convert.ToInt32(DataMaster.BallType.End)];
    /// <summary>
    /// Remaining UFOs to spawn per type index; PlayCreateUFOBall takes one unit from the lowest
    /// index that still has a count.
    /// </summary>
    int[] ufoGoalCounts = new int[System.Convert.ToInt32(DataMaster.BallType.End)];
    /// <summary>
    /// A positive entry marks a color that counts toward the all-star goal. Such colors need only
    /// matchCheckCount matched balls to be hinted, where other colors need twice that.
    /// </summary>
    int[] clearStarGoalCounts = new int[System.Convert.ToInt32(DataMaster.BallType.End)];
    /// <summary>
    /// End means no rank game; while it is End, ScoreCounter skips the best-score update.
    /// </summary>
    DataMaster.RankGameType rankGameType = DataMaster.RankGameType.End;
    System.Random rand = new System.Random();
    
    DataMaster.BombType selectBomb;

    bool isTouched = false;
    /// <summary>
    /// Together with isWaitGameOver and isWaitTurnDelay, this decides whether FixedUpdate reads
    /// touches.
    /// </summary>
    bool isPlayable = false;
    bool isStageClear = false;
    bool isBombPlaying = false;
    bool isDestroyPlaying = false;
    bool isWarning = false;
    /// <summary>
    /// In StartProcess and PlayAutoFindMatchBall, a false isClear...Goal flag is treated as "this
    /// goal type is active for the stage", for example spawning the boss when isClearBossGoal is
    /// false.
    /// </summary>
    bool isClearStarGoal = false;
    bool isClearSpecialGoal = false;
    bool isClearScoreGoal = false;
    bool isClearBossGoal = false;
    bool isClearRockGoal = false;
    bool isClearJellyGoal = false;
    bool isClearDropGoal = false;
    bool isClearUFOGoal = false;
    bool isClearOverGoal = false;
    bool isClearComboGoal = false;
    bool isClearBigBossGoal = false;
    bool isClearAllStarGoal = false;
    bool isTargetBoss = false;
    bool isTargetUFO = false;
    bool isFeverTime = false;
    bool isTuturialMission = false;
    bool isEnableRebornBall = false;
    bool isGameMode = false;
    bool isWaitGameOver = false;
    bool isWaitTurnDelay = false;
    bool isUseItemMode = false;
    bool isEnableFreeForce = false;
    bool isNewStageClear = false;

    DataMaster.LimitType limitType = DataMaster.LimitType.Time;
    HashSet<DataMaster.GoalType> goalTypes;
    DataMaster.ItemType itemType;

    // 디버그 모드.
    [SerializeField]
    bool isDebugMode = false;
    bool isOpenNextStage = false;
    bool isComboMode = false;
    int bossHp = 0;
    int leftBoss = 0;
    int ufoHpMax = 0;
    int bigBossHp = 0;
    int bigBossHpMax = 0;
    int leftUFOMax = 0;
    int ufoCountAll = 0;
    int leftUFO = 0;
    int overCountLine = 0;
    int leftOverMax = 0;
    int leftOver = 0;
    /// <summary>
    /// PlayAutoFindMatchBall searches only while this value is 2 or less; StartProcess sets it to 6
    /// when play begins.
    /// </summary>
    int autoFindTime = 0;
    int leftTurn = 0;
    int leftTurnMax = 0;
    int leftTime = 0;
    int leftTimeMax = 0;
    int ballCreateCount = 0;
    int ballTypePerSum = 0;
    int retryCount = 0;
    int shuffleCount = 0;
    int tutorialStep = 0;
    int rockGoalCount = 0;
    int rockGoalCountMax = 0;
    int jellyGoalCount = 0;
    int jellyGoalCountMax = 0;
    int dropGoalCount = 0;
    int dropGoalCountAll = 0;
    int dropGoalCountMax = 0;
    int comboGoalCountMax = 0;
    int rescueStarCount = 0;
    int findMatchDelay = 0;
    int seCount = 0;
    int getCoin = 0;
    int feverCount = 0;
    int comboCount = 0;
    int comboCountTemp = 0;
    int comboTimeCounter = 0;
    int failCount = 0;
    int scoreGoal = 0;
    int scoreMax = 0;

    /// <summary>
    /// Minimum number of non-UFO balls a group must have before the auto-find search treats it as a
    /// playable match.
    /// </summary>
    int matchCheckCount = 0;

    int missionStep = 0;
    int missionStepMax = 0;

    float shuffleGaugeValue = 0f;
    
    Vector2 clickPos;
    Vector2 createPos;
    RaycastHit2D hit;

    [SerializeField]
    Animator aniHitBoss;
    [SerializeField]
    Animator aniPokkiTime;
    [SerializeField]
    Animator aniStarBombEffect;
    [SerializeField]
    Animator aniMoonBombEffect;
    [SerializeField]
    Animator aniSunBombEffect;
    [SerializeField]
    Animator aniBombDestroy;
    [SerializeField]
    Animator aniHitBossBomb;

    Ball touchBall;
    Ball lastCheckBall;
    Ball bossBall;
    [SerializeField]
    Ball bigBossBall;
    DataMaster.BallType lastBallType;

    /// <summary>
    /// Intentionally empty; the stage starts through the StartProcess coroutine, not here.
    /// </summary>
    void Start()
    {

    }

    // 앱이 일시정지 되었을 때
    void OnApplicationPause(bool pauseState)
    {
        // Reacts only when the app is being paused (pauseState true), not when it resumes, and
        // only during active play. The touch-block frames are switched off after
        // OnClickedPauseButton, so this state wins over anything that call sets on them.
        if (isPlayable && isGameMode && pauseState)
        {
            OnClickedPauseButton();
            objTouchBlockInvisibleFrame.SetActive(false);
            objTouchBlockBlackFrame.SetActive(false);
        }
    }

    void FixedUpdate()
    {
        // Touches are polled at the physics rate and ignored while a game-over or turn delay is
        // pending.
        if (isPlayable && !isWaitGameOver && !isWaitTurnDelay)
        { 
            CheckTouchInput();
        }
    }

    /// <summary>
    /// Uses the percentage table to set per-type ball counts and cumulative thresholds.
    /// ballTypePerSum is a field, so the totals continue from whatever value it holds on entry.
    /// </summary>
    void SetBallTypePercent()
    {
        // starGoalStarCount is computed here but is not read later in this method.
        int starGoalStarCount = 0;
        for (int i = 0; i < starGoalCountsMax.Length; i++)
        {
            if (starGoalCountsMax[i] != 0)
            {
                starGoalStarCount++;
            }
        }

        // One entry per ball type for the current stage, step and mission step; per must not be
        // longer than ballTypeNumList, because the write below is not bounds-checked.
        int[] per = DBManager.getInstance.GetStarPerList(PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum, missionStep);

        for (int i = 0; i < per.Length; i++)
        {
            // After three or more failures, each entry above 200 is raised by 30%; for example 250
            // becomes 250 * 1.3 = 325, while an entry of 200 stays 200.
            if (failCount >= 3)
            {
                if (per[i] > 200)
                {
                    per[i] = System.Convert.ToInt32(per[i] * 1.3f);
                }
            }
            // Scales the percentage to a count, with Convert.ToInt32 rounding to the nearest
            // integer; for example 325 * 45 * 0.001 = 14.625 gives 15, and 100 gives 4.5, which
            // rounds to 4 because ties go to the even number.
            ballTypeNumList[i] = System.Convert.ToInt32(per[i] * 45 * 0.001f);
            // Running sum: with per {300, 250, 450} the thresholds become 300, 550 and 1000.
            ballTypePerSum += per[i];
            if (ballTypePerList.Length > i)
            {
                ballTypePerList[i] = ballTypePerSum;
            }
        }
    }

    /// <summary>
    /// 게임이 끝났을 때 저장 함수.
    /// </summary>
    void SaveGameData()
    {
        // starCheck is the best star count stored earlier for this stage key, or 0 if none was
        // stored; starCount is the rating for scoreMax.
        int starCheck = PlayerPrefs.GetInt(string.Format("Stage_{0}_Star", PlayerInfoManager.getInstance.GetStageKey()), 0);
        int starCount = PlayerInfoManager.getInstance.GetStarNum(scoreMax);
        // For stage numbers below 98, coins are paid only for star positions the player had not
        // reached before. For example, a stored 1 and a new 3 pay for positions 1 and 2, giving 3
        // + 5 = 8 coins; a repeat at the same rating pays nothing.
        if (PlayerInfoManager.getInstance.StageNum < 98)
        {
            for (int i = 0; i < starCount; i++)
            {
                if (i >= starCheck)
                {
                    switch (i)
                    {
                        case 0:
                            GetCoin(2);
                            break;
                        case 1:
                            GetCoin(3);
                            break;
                        case 2:
                            GetCoin(5);
                            break;
                    }
                }
            }
        }
        else
        {
            // Stages 98 and up always record three stars and give no star coins.
            starCount = 3;
        }
        
        // The record and GameProgress are updated only when the rating improves, so a worse replay
        // never lowers the saved stars.
        if (starCheck < starCount)
        {
            PlayerPrefs.SetInt(
                string.Format("Stage_{0}_Star", PlayerInfoManager.getInstance.GetStageKey()),
                starCount);
            PlayerPrefs.Save();
            GameProgress.getInstance.InputData(PlayerInfoManager.getInstance.GetStageKey(), starCount);
        }

        // GA 스테이지 클리어 정보 보내기.
        var missionClearLog = $"{PlayerInfoManager.getInstance.StageNum}CH{PlayerInfoManager.getInstance.StepNum}CR";
        // The event name is built from the stage and step numbers; stage 5 step 2 gives "5CH2CR".
        AnalyticsManager.getInstance.googleAnalytics.LogEvent(missionClearLog, missionClearLog, missionClearLog, 1);
        AnalyticsManager.getInstance.googleAnalytics.LogScreen(missionClearLog);

        // 미션 성공 실패 카운트.
        failCount = 0;
        // Clearing a mission resets the persisted failure counter, which turns off the 30% boost
        // that SetBallTypePercent applies after three failures.
        PlayerPrefs.SetInt("FailCount", failCount);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// 스테이지에 맞춰 제한할 게임의 종류 설정.
    /// </summary>
    void SetGameLimitType()
    {
        limitType = DBManager.getInstance.GetLimitType(PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum, missionStep);
        UIManager.getInstance.SetGameLimitUI(limitType);

        // The shuffle gauge is shown only for turn-limited stages.
        objShuffleGauge.SetActive(limitType == DataMaster.LimitType.Turn);
    }

    /// <summary>
    /// 배경화면 세팅.
    /// </summary>
    void SetBackground()
    {
        // Time-limited stages use the rank-mode background; every other limit type uses the normal
        // background.
        spriteBG.sprite = limitType == DataMaster.LimitType.Time ? ResourceManager.getInstance.rankModeBG : ResourceManager.getInstance.normalModeBG;
        int index = 0;
        if (PlayerInfoManager.getInstance.StageNum > 20)
        {
            index = 2;
        }
        else if (PlayerInfoManager.getInstance.StageNum == 20)
        {
            if (PlayerInfoManager.getInstance.StepNum > 5)
            {
                index = 2;
            }
            else
            {
                index = 1;
            }
        }
        else if (PlayerInfoManager.getInstance.StageNum > 10)
        {
            index = 1;
        }
        else if (PlayerInfoManager.getInstance.StageNum == 10)
        {
            if (PlayerInfoManager.getInstance.StepNum > 5)
            {
                index = 1;
            }
            else
            {
                index = 0;
            }
        }
        else
        {
            index = 0;
        }

        if (index >= ResourceManager.getInstance.groundSprites.Length)
        {
            index = 0;
        }
        index = 0;
        spriteGround.sprite = ResourceManager.getInstance.groundSprites[index];
    }

    /// <summary>
    /// 스테이지에 맞춰 클리어 할 목표 종류 설정.
    /// </summary>
    void SetGameGoalTypeMode()
    {
        // goalTypes holds the active goals for the current mission step; the UI is built from it
        // along with the rank game type.
        goalTypes = DBManager.getInstance.GetGoalType(PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum, missionStep);
        UIManager.getInstance.SetGameGoalUI(goalTypes);
        UIManager.getInstance.SetRankGameGoalUI(rankGameType);
    }

    IEnumerator StartProcess()
    {
        // Init runs first so that the later setup works from reset state.
        Init();

        if (DBManager.getInstance.GetWallCount(PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum, missionStep) != 0)
        {
            // Walls are built only when the database gives a nonzero wall count for this mission
            // step.
            CreateWall();
        }

        // ballTypePer를 활용해서 ballTypeNumList에 저장.
        // ballTypeNumList는 한 게임판 내에 놓이는 공의 개수.
        SetBallTypePercent();

        // 미션 정보 보여주기.
        UIManager.getInstance.ShowMissionPlayInfo(missionStep);

        // 강제 버블 링크 버튼 활성화.
        UIManager.getInstance.SetActiveForceButton(true);

        // 아이템 버튼 활성화.
        UIManager.getInstance.SetItemButton(0, PlayerInfoManager.getInstance.Item1Unlock);
        UIManager.getInstance.SetItemButton(1, PlayerInfoManager.getInstance.Item2Unlock);
        UIManager.getInstance.SetItemButton(2, PlayerInfoManager.getInstance.Item3Unlock);
        UIManager.getInstance.SetItemButton(3, PlayerInfoManager.getInstance.Item4Unlock);

        // 미션 스텝 정보 갱신.
        UIManager.getInstance.SetMissionStepUI(missionStep, missionStepMax);

        // 스킵버튼 예산 갱신.
        UIManager.getInstance.SetJumpButtonUI(PlayerInfoManager.getInstance.StageNum);

        // 1초 기다리기
        yield return new WaitForSeconds(1.0f);

        // Balls are created and limits are reset only on the first mission step, so later steps
        // continue on the existing board and limiter.
        if (missionStep == 0)
        {
            StartCoroutine(CreateBalls());
            // 게임 제한사항 초기화.
            ResetGameLimiter();
        }

        // BGM 재생.
        PlayGameMusic();

        // 1초 기다리기
        yield return new WaitForSeconds(1.0f);

        // 우주포탈 미션 일 경우.
        if (!isClearBigBossGoal)
        {
            // 빅 보스 UI 갱신.
            UIManager.getInstance.ShowBigBossWarning();
        }

        // Each tutorial branch below starts its tutorial coroutine, turns off the generic start UI
        // and waits 2 seconds; a stage and step pair with no case here keeps the start UI.
        bool isShowStartEffect = true;
        if(PlayerInfoManager.getInstance.StageNum == 1)
        {
            if (PlayerInfoManager.getInstance.StepNum == 4)
            {
                isShowStartEffect = false;
                StartCoroutine(PlayTutorial5());
                yield return new WaitForSeconds(2f);
            }
        }
        else if(PlayerInfoManager.getInstance.StageNum == 2)
        {
            switch(PlayerInfoManager.getInstance.StepNum)
            {
                case 1:
                    isShowStartEffect = false;
                    StartCoroutine(PlayTutorial14(0));
                    yield return new WaitForSeconds(2f);
                    break;
                case 2:
                    isShowStartEffect = false;
                    StartCoroutine(PlayTutorial6());
                    yield return new WaitForSeconds(2f);
                    break;
                case 3:
                    isShowStartEffect = false;
                    StartCoroutine(PlayTutorial17());
                    yield return new WaitForSeconds(2f);
                    break;
                case 4:
                    isShowStartEffect = false;
                    StartCoroutine(PlayTutorial17());
                    yield return new WaitForSeconds(2f);
                    break;
                case 5:
                    isShowStartEffect = false;
                    StartCoroutine(PlayTutorial9());
                    yield return new WaitForSeconds(2f);
                    break;
            }
        }
        else if (PlayerInfoManager.getInstance.StageNum == 3)
        {
            switch (PlayerInfoManager.getInstance.StepNum)
            {
                case 1:
                    isShowStartEffect = false;
                    StartCoroutine(PlayTutorial18());
                    yield return new WaitForSeconds(2f);
                    break;
                case 2:
                    isShowStartEffect = false;
                    StartCoroutine(PlayTutorial11());
                    yield return new WaitForSeconds(2f);
                    break;
                case 3:
                    isShowStartEffect = false;
                    StartCoroutine(PlayTutorial11());
                    yield return new WaitForSeconds(2f);
                    break;
            }
        }
        else if (PlayerInfoManager.getInstance.StageNum == 4)
        {
            if (PlayerInfoManager.getInstance.StepNum == 1)
            {
                isShowStartEffect = false;
                StartCoroutine(PlayTutorial7());
                yield return new WaitForSeconds(2f);
            }
            else if (PlayerInfoManager.getInstance.StepNum == 4)
            {
                isShowStartEffect = false;
                StartCoroutine(PlayTutorial10());
                yield return new WaitForSeconds(2f);
            }
            else if (PlayerInfoManager.getInstance.StepNum == 5)
            {
                isShowStartEffect = false;
                StartCoroutine(PlayTutorial14(2));
                yield return new WaitForSeconds(2f);
            }
        }
        else if (PlayerInfoManager.getInstance.StageNum == 5)
        {
            if (PlayerInfoManager.getInstance.StepNum == 7)
            {
                isShowStartEffect = false;
                StartCoroutine(PlayTutorial14(3));
                yield return new WaitForSeconds(2f);
            }
            else if (PlayerInfoManager.getInstance.StepNum == 10)
            {
                isShowStartEffect = false;
                StartCoroutine(PlayTutorial22());
                yield return new WaitForSeconds(2f);
            }
        }
        else if (PlayerInfoManager.getInstance.StageNum == 6)
        {
            if (PlayerInfoManager.getInstance.StepNum == 1)
            {
                isShowStartEffect = false;
                StartCoroutine(PlayTutorial8());
                yield return new WaitForSeconds(2f);
            }
            else if (PlayerInfoManager.getInstance.StepNum == 2)
            {
                isShowStartEffect = false;
                StartCoroutine(PlayTutorial8());
                yield return new WaitForSeconds(2f);
            }
            else if (PlayerInfoManager.getInstance.StepNum == 7)
            {
                isShowStartEffect = false;
                StartCoroutine(PlayTutorial20());
                yield return new WaitForSeconds(2f);
            }
        }
        else if (PlayerInfoManager.getInstance.StageNum == 7)
        {
            if (PlayerInfoManager.getInstance.StepNum == 2)
            {
                isShowStartEffect = false;
                StartCoroutine(PlayTutorial23());
                yield return new WaitForSeconds(2f);
            }
            else if (PlayerInfoManager.getInstance.StepNum == 9)
            {
                isShowStartEffect = false;
                StartCoroutine(PlayTutorial22());
                yield return new WaitForSeconds(2f);
            }
        }
        else if (PlayerInfoManager.getInstance.StageNum == 10)
        {
            if (PlayerInfoManager.getInstance.StepNum == 8)
            {
                isShowStartEffect = false;
                StartCoroutine(PlayTutorial21());
                yield return new WaitForSeconds(2f);
            }
        }

        // 보스 미션 일 경우.
        if (!isClearBossGoal)
        {
            // 보스 공 추가.
            ballList.Add(CreateBossBall());
        }

        // 우주포탈 미션 일 경우.
        if (!isClearBigBossGoal)
        {
            InitBigBossBall();
        }

        // When the database start count is 0, the full drop goal count is spawned at the start;
        // for example a goal of 4 with a start value of 0 creates 4 drop balls.
        if (dropGoalCount > 0)
        {
            // 드롭 미션 아이템 추가.
            int dropCount = DBManager.getInstance.GetDropStartCount(PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum, missionStep);
            if(dropCount == 0)
            {
                dropCount = dropGoalCount;
            }

            for (int i = 0; i < dropCount; i++)
            {
                ballList.Add(CreateDropBall(1));
            }
        }

        // The UFO count falls back to leftUFO in the same way. Each coroutine is started with no
        // delay, and the 1.5-second wait leaves time for them to spawn.
        if (leftUFO > 0)
        {
            // UFO 생성.
            int ufoCount = DBManager.getInstance.GetUFOStart(PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum, missionStep);
            if(ufoCount == 0)
            {
                ufoCount = leftUFO;
            }

            for (int i = 0; i < ufoCount; i++)
            {
                // These coroutines run side by side but each takes its own unit from
                // ufoGoalCounts, because a coroutine decrements its count before it next yields.
                StartCoroutine(PlayCreateUFOBall(0f));
            }
            yield return new WaitForSeconds(1.5f);
        }
        
        yield return new WaitForSeconds(0.5f);

        if (isShowStartEffect)
        {
            // 튜토리얼 시작 연출 보여주기.
            if (!(PlayerInfoManager.getInstance.StageNum == 1 && PlayerInfoManager.getInstance.StepNum == 1))
            {
                UIManager.getInstance.ShowStartUI(limitType == DataMaster.LimitType.Time ? 1f : 0f);
            }
        }

        // The big-boss HP frame is shown only when the big boss has HP above 0.
        UIManager.getInstance.SetActiveBigBossHpFrame(bigBossHp > 0);

        // Time-limited stages wait one more second before play starts.
        if (limitType == DataMaster.LimitType.Time)
        {
            yield return new WaitForSeconds(1.0f);
        }
        
        // 게임 가능상태 On.
        isPlayable = true;
        isGameMode = true;
        StartCoroutine(TimeCounter());
        StartCoroutine(ScoreCounter());
        // 스스로 매칭 버블을 찾기 위한 대기시간 세팅.
        ResetFindMatchWaitTime();
        // Values above 2 make PlayAutoFindMatchBall return at once.
        autoFindTime = 6;
        if (isDebugMode)
        {
            StartCoroutine(DebugCounter());
        }

        // 모든 별을 모아야하는 미션일 경우.
        if (!isClearAllStarGoal)
        {
            objAllClearBlockTop.SetActive(false);
            objAllClearBlock.SetActive(true);

            AudioManager.getInstance.PlayColorLightSE();

            yield return new WaitForSeconds(0.5f);

            objAllClearBlockTop.SetActive(true);
        }

        // The mission-start event is sent only for stage 1; step 3 gives "1_3missionstart".
        if (PlayerInfoManager.getInstance.StageNum == 1)
        {
            var missionStartLog = $"{PlayerInfoManager.getInstance.StageNum}_{PlayerInfoManager.getInstance.StepNum}missionstart";
            AnalyticsManager.getInstance.googleAnalytics.LogEvent(missionStartLog, missionStartLog, missionStartLog, 1);
            AnalyticsManager.getInstance.googleAnalytics.LogScreen(missionStartLog);
        }
    }

    /// <summary>
    /// Waits delayTime, then spawns at most one UFO, of the lowest type index that still has a
    /// remaining count.
    /// </summary>
    IEnumerator PlayCreateUFOBall(float delayTime = 1.0f)
    {
        yield return new WaitForSeconds(delayTime);

        // 생성할 UFO 검사.
        int ufoIndex = -1;
        for (int i = 0; i < ufoGoalCounts.Length; i++)
        {
            if (ufoGoalCounts[i] > 0)
            {
                ufoIndex = i;
                ufoGoalCounts[i]--;
                break;
            }
        }

        // If no type has a count left, the coroutine ends without creating a UFO.
        if (ufoIndex < 0)
        {
            yield break;
        }

        Ball ufoBallTemp = CreateUFOBall(ufoIndex);

        yield return new WaitForSeconds(1.5f);

        // The help mark follows the UFO for 20 updates 0.05 seconds apart, about one second,
        // because the UFO may move; mark slot 0 is shared by every running UFO coroutine.
        var delayUFO = new WaitForSeconds(0.05f);
        UIManager.getInstance.SetActiveHelpMark(true, 0);
        for(int i = 0; i < 20; i++)
        {
            UIManager.getInstance.SetTargetHelpMark(ufoBallTemp.transform.position);
            yield return delayUFO;
        }
        UIManager.getInstance.SetActiveHelpMark(false, 0);
    }

    /// <summary>
    /// Every 0.04 seconds, moves the displayed score toward the real score, using bigger steps for
    /// bigger gaps.
    /// </summary>
    IEnumerator ScoreCounter()
    {
        int step = 0;
        var delay = new WaitForSeconds(0.04f);
        while (isGameMode)
        {
            if(UIManager.getInstance.UiScore < PlayerInfoManager.getInstance.Score)
            {
                // A gap of 200 steps by 64, a gap of 40 by 16, a gap of 20 by 4, and a gap of 8 or
                // less by 1, so the count slows as it gets close.
                if (PlayerInfoManager.getInstance.Score - UIManager.getInstance.UiScore > 128)
                {
                    step = 64;
                }
                else if (PlayerInfoManager.getInstance.Score - UIManager.getInstance.UiScore > 32)
                {
                    step = 16;
                }
                else if (PlayerInfoManager.getInstance.Score - UIManager.getInstance.UiScore > 8)
                {
                    step = 4;
                }
                else
                {
                    step = 1;
                }
                UIManager.getInstance.DrawScoreWithEffect(step);
            }
            else if(UIManager.getInstance.UiScore > PlayerInfoManager.getInstance.Score)
            {
                UIManager.getInstance.DrawScore(PlayerInfoManager.getInstance.Score);
            }
            if(rankGameType != DataMaster.RankGameType.End)
            {
                UIManager.getInstance.ChangeBestScoreCount(UIManager.getInstance.UiScore);
            }
            yield return delay;
        }
    }

    /// <summary>
    /// Finds a group of matching balls to highlight as a hint, or, in an all-star mission, ends the
    /// game if the board cannot progress. The method gives up when autoFindTime is above 2 or a
    /// finger is on the screen.
    /// </summary>
    IEnumerator PlayAutoFindMatchBall()
    {
        if (autoFindTime > 2)
        {
            UIManager.getInstance.SetActiveForceButtonEffect(false);
            yield break;
        }

        if (Input.touchCount > 0)
        {
            yield break;
        }

        recommandList.Clear();

        // A zero-second wait still yields for a frame, so a long scan of ballList is spread over
        // several frames.
        var delay = new WaitForSeconds(0f);

        int findBallsCount = 0;
        int findBallsCountTemp = 0;
        int ballTypeIndex = 0;
        int matchCount = 0;

        Ball matchKeyBall = null;

        bool isFindPrimaryColor = false;

        // 모든 별 먼저 제거.
        if (!isClearAllStarGoal)
        {
            for (int i = 0; i < ballList.Count; i++)
            {
                // autoFindTime is checked again on each pass, because it can change during the
                // frames this coroutine yields.
                if (autoFindTime > 2)
                {
                    UIManager.getInstance.SetActiveForceButtonEffect(false);
                    yield break;
                }

                findBallsCount = 0;
                ballTypeIndex = System.Convert.ToInt32(ballList[i].BallType);

                // With matchCheckCount 3, a color that counts toward the all-star goal needs 3
                // non-UFO balls, and any other type needs 6.
                matchCount = clearStarGoalCounts.Length > ballTypeIndex && clearStarGoalCounts[ballTypeIndex] > 0 ? matchCheckCount : matchCheckCount * 2;

                FindMatchBalls(ballList[i], false);
                for (int j = 0; j < recommandList.Count; j++)
                {
                    if (recommandList[j].BallType != DataMaster.BallType.UFO)
                    {
                        findBallsCount++;
                    }
                }

                // The loop stops at the first ball that meets its threshold, so recommandList
                // still holds that ball's group.
                if (findBallsCount >= matchCount)
                {
                    break;
                }

                yield return delay;
            }
            // 강제 버블이 있을 때.
            if (findBallsCount >= matchCount)
            {
                HideAllGlowBall();
                for (int i = 0; i < recommandList.Count; i++)
                {
                    recommandList[i].ShowGlowEffect();
                }
            }
            else if (IsEndAllClearMission())
            {
                CancelUseItem();
                // 강제 종료.
                retryCount = -1;
                GameSetReady();
            }
            else if (findBallsCount >= matchCheckCount)
            {
                HideAllGlowBall();
                for (int i = 0; i < recommandList.Count; i++)
                {
                    recommandList[i].ShowGlowEffect();
                }
            }
        }
        else
        {
            for (int i = 0; i < ballList.Count; i++)
            {
                if (autoFindTime > 2)
                {
                    UIManager.getInstance.SetActiveForceButtonEffect(false);
                    yield break;
                }

                ballTypeIndex = System.Convert.ToInt32(ballList[i].BallType);
                // Skips ball types outside starGoalCounts. Once a ball of a color with remaining
                // star goals has been chosen, and the star goal is not yet cleared, it also skips
                // colors with no star goals left.
                if (starGoalCounts.Length <= ballTypeIndex || (!isClearStarGoal && starGoalCounts[ballTypeIndex] < 1 && isFindPrimaryColor))
                {
                    continue;
                }

                findBallsCount = 0;
                FindMatchBalls(ballList[i], false);
                for (int j = 0; j < recommandList.Count; j++)
                {
                    if (recommandList[j].BallType != DataMaster.BallType.UFO)
                    {
                        findBallsCount++;
                    }
                }

                if (matchCheckCount <= findBallsCount)
                {
                    // The first qualifying ball of a star-goal color replaces the current pick
                    // whatever its group size; after that, a candidate replaces the pick only with
                    // a strictly larger group.
                    if(!isFindPrimaryColor && starGoalCounts[ballTypeIndex] > 0)
                    {
                        findBallsCountTemp = findBallsCount;
                        matchKeyBall = ballList[i];
                        isFindPrimaryColor = true;
                    }
                    else if(findBallsCount > findBallsCountTemp)
                    {
                        findBallsCountTemp = findBallsCount;
                        matchKeyBall = ballList[i];
                    }
                }

                yield return null;
            }

            // The search runs again on the chosen ball because recommandList still holds the group
            // of the last ball scanned.
            if (matchKeyBall != null)
            {
                findBallsCount = 0;
                FindMatchBalls(matchKeyBall, false);

                for (int i = 0; i < recommandList.Count; i++)
                {
                    if (recommandList[i].BallType != DataMaster.BallType.UFO)
                    {
                        findBallsCount++;
                    }
                }
            }
            // If no preferred group reached the threshold, the first ball in ballList whose group
            // does is used instead.
            if (findBallsCount < matchCheckCount)
            {
                for (int i = 0; i < ballList.Count; i++)
                {
                    findBallsCount = 0;
                    FindMatchBalls(ballList[i], false);
                    for (int j = 0; j < recommandList.Count; j++)
                    {
                        if (recommandList[j].BallType != DataMaster.BallType.UFO)
                        {
                            findBallsCount++;
                        }
                    }

                    if (findBallsCount >= matchCheckCount)
                    {
                        break;
                    }

                    yield return null;
                }
            }

            // A found group is highlighted and the force button effect is turned off; if none is
            // found, the effect is turned on.
            if (findBallsCount >= matchCheckCount)
            {
                HideAllGlowBall();
                for (int i = 0; i < recommandList.Count; i++)
                {
                    recommandList[i].ShowGlowEffect();
                }
                UIManager.getInstance.SetActiveForceButtonEffect(false);
            }
            else
            {
                UIManager.getInstance.SetActiveForceButtonEffect(true);
            }
        }
    }

    /// <summary>
    /// Returns true only when the board has no way to progress: no bomb, no color with enough
    /// balls, and no link with at least two counted balls. It returns false at once if the last
    /// search already found matchCheckCount or more balls.
    /// </summary>
    private bool IsEndAllClearMission()
    {
        if (recommandList.Count >= matchCheckCount)
        {
            return false;
        }

        bool bombExist = false;
        bool linkExist = false;
        bool colorExist = false;

        int[] colorNumList = new int[System.Convert.ToInt32(DataMaster.BallType.End)];
        int colorType = 0;
        int colorTotalCount = 0;
        for(int i = 0; i < ballList.Count; i++)
        {
            // 폭탄이 있으면 진행 가능.
            if(!bombExist && ballList[i].BallType == DataMaster.BallType.Bomb)
            {
                bombExist = true;
            }

            // 링크가 있으면 진행 가능.
            if(!linkExist && ballList[i].BallType == DataMaster.BallType.Link)
            {
                linkExist = true;
            }

            // 색 버블 개수 수집.
            colorType = System.Convert.ToInt32(ballList[i].BallType);
            // Only type indexes below End are counted, so each counted ball has a slot in
            // colorNumList.
            if(colorType < System.Convert.ToInt32(DataMaster.BallType.End) && colorType < colorNumList.Length)
            {
                colorNumList[colorType]++;
                colorTotalCount++;
            }
        }

        for (int i = 0; i < colorNumList.Length; i++)
        {
            // These limits are fixed at 3 for a goal color and 6 for any other type, and do not
            // follow matchCheckCount.
            if ((colorNumList[i] >= 3 && clearStarGoalCounts[i] > 0) ||
                (colorNumList[i] >= 6 && clearStarGoalCounts[i] <= 0))
            {
                colorExist = true;
                break;
            }
        }


        // For example, with no bomb or link, 2 balls of a goal color and 5 of another color give
        // true, meaning the mission is over.
        return !(bombExist || colorExist || (linkExist && colorTotalCount >= 2));
    }
}
