/*
 * Draws the in-game HUD, fed by game code through public methods: score and score bar, turn or
 * time limit, goal counters and their checks, rank-mode records, item and shake buttons, board
 * effects, notices, the fever countdown, popups and tutorial marks. It keeps small mirrors of what
 * it shows (ballCounts, bombCounts, goalLefts, goals, limitType, rankGameType) for later draws and
 * checks. Brief effects go through ShowFor, which hides an object after a delay unless it was
 * shown again meanwhile, and pooled effects rotate through fixed arrays. ClearScreen, run by
 * Start, Init and DestroyManager, stops every coroutine and hides all transient UI.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DataMaster;
using PelneLor;

public class UIManager : MonoBehaviour
{
    private static UIManager instance;
    /// <summary>
    /// Only a found instance is cached, so with none in the scene this returns null and searches
    /// again on the next access.
    /// </summary>
    public static UIManager getInstance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(UIManager)) as UIManager;
            }
            return instance;
        }
    }

    // 상단 정보: 점수, 제한(턴/시간), 셔플, 미션 스텝.
    [SerializeField] private GameObject objTopFrameBack;
    [SerializeField] private Text textScore;
    [SerializeField] private Image imgScoreBar;
    [SerializeField] private GameObject[] objScoreBarStars = new GameObject[3];
    [SerializeField] private Text textLimitTitle;
    [SerializeField] private Text textLeftTurn;
    [SerializeField] private Text textLeftTime;
    [SerializeField] private Image imgShuffleGauge;
    [SerializeField] private GameObject objMissionStepFrame;
    [SerializeField] private Text textMissionStep;

    // 목표.
    [SerializeField] private GameObject[] objGoalFrames = new GameObject[(int)GoalType.ClearAllStar + 1];
    [SerializeField] private GameObject[] objGoalChecks = new GameObject[(int)GoalType.ClearAllStar + 1];
    [SerializeField] private Text[] textBallCounts = new Text[(int)BallType.End];
    [SerializeField] private Text[] textClearStarGoals = new Text[(int)BallType.End];
    [SerializeField] private Text[] textBombCounts = new Text[(int)BombType.End];
    [SerializeField] private Text textTargetScore;
    [SerializeField] private Text textBossGoalCount;
    [SerializeField] private Text textBossHp;
    [SerializeField] private Text textRockGoalCount;
    [SerializeField] private Text textJellyGoalCount;
    [SerializeField] private Text textDropGoalCount;
    [SerializeField] private Text textUFOGoalCount;
    [SerializeField] private Text textOverGoalCount;
    [SerializeField] private Text textOverLine;
    [SerializeField] private Image imgOverLinkGauge;
    [SerializeField] private Text textComboGoalCount;
    [SerializeField] private GameObject objBigBossHpFrame;
    [SerializeField] private Image imgBigBossHp;

    // 랭크 모드.
    [SerializeField] private Text textRankGoalTitle;
    [SerializeField] private Text textBestScoreCount;
    [SerializeField] private Text textSurviveLevel;
    [SerializeField] private Text textSurviveScore;

    // 아이템, 강제 버튼(흔들기).
    [SerializeField] private GameObject[] objItemButtons = new GameObject[(int)ItemType.End];
    [SerializeField] private GameObject[] objItemButtonEffects = new GameObject[(int)ItemType.End];
    [SerializeField] private Text[] textItemCounts = new Text[(int)ItemType.End];
    [SerializeField] private Text[] textItemFrees = new Text[(int)ItemType.End];
    [SerializeField] private GameObject objForceButton;
    [SerializeField] private GameObject objForceButtonEffect;
    [SerializeField] private Text textJumpCost;
    [SerializeField] private Text textMoveMinus;

    // 게임판 위 효과.
    [SerializeField] private GameObject objBlackFrame;
    /// <summary>
    /// Pool of 20 used in turn by ShowScoreUpUI; a 21st score-up while all are showing reuses the
    /// oldest.
    /// </summary>
    [SerializeField] private Text[] textScoreUps = new Text[20];
    [SerializeField] private Text textScoreUpExpect;
    /// <summary>
    /// Pool used in turn by ShowReleaseEffect, the same way as the score-up texts.
    /// </summary>
    [SerializeField] private GameObject[] objReleaseEffects = new GameObject[20];
    [SerializeField] private GameObject[] objBombReleaseEffects = new GameObject[(int)BombType.End];
    /// <summary>
    /// Ten coin effects used in turn by ShowGetCoinEffect.
    /// </summary>
    [SerializeField] private GameObject[] objCoinEffects = new GameObject[10];
    [SerializeField] private Text textChainCount;
    [SerializeField] private Text textChainEffect;
    [SerializeField] private Text textCombo;
    [SerializeField] private GameObject[] objBornBombs = new GameObject[(int)BombType.End];
    [SerializeField] private Text textBossDamage;
    [SerializeField] private Text textUFODamage;
    [SerializeField] private GameObject[] objHelpMarks = new GameObject[2];

    // 안내 문구.
    [SerializeField] private Text textMissionInfo;
    [SerializeField] private Text textStart;
    [SerializeField] private Text textWarning;
    [SerializeField] private Text textBigBossWarning;
    [SerializeField] private Text textLevelUp;
    [SerializeField] private Text textTimeUp;
    [SerializeField] private Text textRankGameWin;
    [SerializeField] private Text textClearChar;

    // 포키 타임(피버).
    [SerializeField] private Text textFeverTime;
    [SerializeField] private Text textFeverCount;
    [SerializeField] private Text textFeverCountDown;
    [SerializeField] private GameObject objFeverHand;

    // 팝업.
    [SerializeField] private GameObject objAllBlackFrame;
    [SerializeField] private GameObject objContinueFrame;
    [SerializeField] private Text textContinue;
    [SerializeField] private Text textContinueCost;
    [SerializeField] private GameObject objGameOverFrame;
    [SerializeField] private Text textGameOver;
    [SerializeField] private GameObject objPauseFrame;
    [SerializeField] private Text textPause;
    [SerializeField] private GameObject objTipPopup;
    [SerializeField] private Text textTip;
    [SerializeField] private GameObject objGameClearFrame;
    [SerializeField] private Text textGameClear;
    [SerializeField] private Text textClearScore;
    [SerializeField] private Text textClearStars;
    [SerializeField] private Text textClearCoin;
    [SerializeField] private GameObject objRankGameClearFrame;
    [SerializeField] private Text textRankGameClear;
    [SerializeField] private Text textRankClearScore;
    [SerializeField] private Text textRankClearBest;
    [SerializeField] private Text textNewRecord;
    [SerializeField] private Text textComplete;
    [SerializeField] private GameObject objRankCompleteMark;

    // 튜토리얼 (ShowTutoObject 0..22, 90..93 / ShowTutoFocusObject 0..8).
    [SerializeField] private Text[] textTutos = new Text[94];
    [SerializeField] private GameObject[] objTutoFocuses = new GameObject[9];
    [SerializeField] private GameObject objTutorialHand;

    // 튜토리얼에서 강제 버튼을 검은 판 위로 올릴 때의 부모.
    [SerializeField] private GameObject objFrontLayer;

    /// <summary>
    /// Shown one at a time in the tip popup; ChangeTipFrame steps through them and wraps.
    /// </summary>
    private static readonly string[] tips =
    {
        "Link 3 or more balls of the same colour.",
        "A Link ball joins a chain of any colour.",
        "Link 6 or more balls to make a bomb: 8 for a bigger one, 10 for the biggest.",
        "Tap a bomb to set it off.",
        "No chain to make? Press the shake button.",
    };

    /// <summary>
    /// The displayed score, kept apart from PlayerInfoManager.Score so it can be stepped up on
    /// screen by DrawScoreWithEffect.
    /// </summary>
    private int uiScore;
    /// <summary>
    /// Only sets the point at which the score bar is full.
    /// </summary>
    private int maxScore;
    /// <summary>
    /// Compared with PlayerInfoManager.Score, not uiScore, in SetClearScoreGoalUI.
    /// </summary>
    private int targetScore;
    /// <summary>
    /// Stars of each colour still to clear; ShowReleaseEffect counts them down.
    /// </summary>
    private int[] ballCounts = new int[(int)BallType.End];
    private int[] bombCounts = new int[(int)BombType.End];
    /// <summary>
    /// Left count per GoalType; only SetGoalCount writes it, for Rock, Jelly, Drop, UFO and Over.
    /// </summary>
    private int[] goalLefts = new int[(int)GoalType.ClearAllStar + 1];
    /// <summary>
    /// Active goals; SetGoalCheck shows no check for a goal outside this set.
    /// </summary>
    private HashSet<GoalType> goals = new HashSet<GoalType>();
    private LimitType limitType = LimitType.Turn;
    /// <summary>
    /// End means a normal stage, not a rank mode.
    /// </summary>
    private RankGameType rankGameType = RankGameType.End;
    /// <summary>
    /// True when the shake button costs a move; set by SetJumpButtonUI.
    /// </summary>
    private bool isJumpCost;
    private int tipIndex;
    /// <summary>
    /// -1 means no tutorial text is showing; the same holds for tutoFocusIndex below.
    /// </summary>
    private int tutoIndex = -1;
    private int tutoFocusIndex = -1;
    /// <summary>
    /// Remembers that the hand was placed, so SetActiveTutorialFrame(true) brings it back only
    /// then.
    /// </summary>
    private bool isTutoHandShown;
    private int scoreUpIndex;
    private int releaseIndex;
    private int coinIndex;
    /// <summary>
    /// The force button's own parent, saved the first time the button is raised to the front layer.
    /// </summary>
    private Transform forceButtonParent;
    /// <summary>
    /// Handles kept so a new call can stop the previous run; ClearScreen nulls them after stopping
    /// all coroutines.
    /// </summary>
    private Coroutine startRoutine;
    private Coroutine feverCountDownRoutine;
    /// <summary>
    /// Counter per object for ShowFor: only the latest HideLater for an object may hide it.
    /// </summary>
    private readonly Dictionary<GameObject, int> hideSerials = new Dictionary<GameObject, int>();

    public int UiScore
    {
        get { return uiScore; }
    }

    #region init
    private void Start()
    {
        // Hides all transient UI when the scene starts.
        ClearScreen();
    }

    public void Init()
    {
        // ClearScreen runs first so stale effects and coroutines are gone before the counts reset;
        // maxScore, targetScore, goals, limitType and rankGameType keep their last values until
        // their Set methods run.
        ClearScreen();
        uiScore = 0;
        DrawScoreText();
        textFeverCount.text = "0";
        tipIndex = 0;
        for (int i = 0; i < goalLefts.Length; i++)
        {
            goalLefts[i] = 0;
            objGoalChecks[i].SetActive(false);
        }
        for (int i = 0; i < ballCounts.Length; i++)
        {
            ballCounts[i] = 0;
        }
        for (int i = 0; i < bombCounts.Length; i++)
        {
            bombCounts[i] = 0;
        }
        Show(false, objItemButtonEffects);
        Show(false, textItemFrees);
        Show(false, objForceButtonEffect, objBigBossHpFrame);
        Show(false, imgBigBossHp, imgOverLinkGauge, textFeverCount);
        // Puts the force button back under its own parent if a tutorial left it on the front
        // layer.
        MoveDefaultDepthForceButton();
    }

    public void DestroyManager()
    {
        ClearScreen();
    }

    // 스테이지가 화면에 남긴 팝업과 효과를 모두 지운다.
    private void ClearScreen()
    {
        // Stopping all coroutines also ends pending HideLater, MoveEffect, start and fever runs; a
        // MoveEffect still in flight then never calls HitBossBomb, and the two handles are nulled
        // as their runs are gone.
        StopAllCoroutines();
        startRoutine = null;
        feverCountDownRoutine = null;
        Show(false, objBlackFrame, objAllBlackFrame, objContinueFrame, objGameOverFrame, objPauseFrame, objTipPopup,
            objGameClearFrame, objRankGameClearFrame, objRankCompleteMark, objFeverHand, objTutorialHand);
        Show(false, textContinue, textContinueCost, textGameOver, textPause, textTip, textGameClear, textClearScore,
            textClearStars, textClearCoin, textRankGameClear, textRankClearScore, textRankClearBest, textNewRecord,
            textComplete, textMissionInfo, textStart, textWarning, textBigBossWarning, textLevelUp, textTimeUp,
            textRankGameWin, textClearChar, textFeverTime, textFeverCountDown, textScoreUpExpect, textChainCount,
            textChainEffect, textCombo, textBossDamage, textUFODamage, textMoveMinus);
        Show(false, textScoreUps);
        Show(false, objReleaseEffects);
        Show(false, objBombReleaseEffects);
        Show(false, objCoinEffects);
        Show(false, objBornBombs);
        Show(false, objHelpMarks);
        Show(false, textTutos);
        Show(false, objTutoFocuses);
        tutoIndex = -1;
        tutoFocusIndex = -1;
        isTutoHandShown = false;
    }
    #endregion

    #region score, limit
    public void DrawScore(int score)
    {
        uiScore = score;
        DrawScoreText();
    }

    // 점수가 올라가는 연출: 한 번에 step만큼.
    public void DrawScoreWithEffect(int step)
    {
        // e.g. uiScore 100 with step 20 shows 120; the step is added as is, with no stop at any
        // target.
        uiScore += step;
        DrawScoreText();
    }

    public void ResetUIScore()
    {
        uiScore = 0;
        DrawScoreText();
    }

    public void SetMaxScore(int score)
    {
        maxScore = score;
        DrawScoreText();
    }

    private void DrawScoreText()
    {
        textScore.text = uiScore.ToString();
        // e.g. 600 of 1200 fills half; a score above maxScore stays full, and maxScore 0 shows
        // empty rather than dividing by zero.
        imgScoreBar.fillAmount = maxScore > 0 ? Mathf.Clamp01((float)uiScore / maxScore) : 0f;
    }

    public void ShowScoreBarStar(bool isShow)
    {
        Show(isShow, objScoreBarStars);
    }

    public void SetGameLimitUI(LimitType type)
    {
        limitType = type;
        textLimitTitle.text = type == LimitType.Time ? "TIME" : "MOVES";
        textLeftTime.gameObject.SetActive(type == LimitType.Time);
        textLeftTurn.gameObject.SetActive(type == LimitType.Turn);
    }

    public void DrawLeftTurn(int turn)
    {
        textLeftTurn.text = turn.ToString();
    }

    public void DrawTimeCount(int time)
    {
        // Negative time shows 0:00; e.g. 75 seconds shows "1:15", the seconds padded to two
        // digits.
        time = Mathf.Max(0, time);
        textLeftTime.text = string.Format("{0}:{1:00}", time / 60, time % 60);
    }

    // 셔플 게이지: 최대 2.
    public void DrawShuffleGauge(float value)
    {
        // A value of 1 fills half the gauge; 2 or more fills it.
        imgShuffleGauge.fillAmount = Mathf.Clamp01(value / 2f);
    }

    // 미션은 0..stepMax, step은 끝낸 미션 수.
    public void SetMissionStepUI(int step, int stepMax)
    {
        // e.g. step 1 with stepMax 2 shows "1/3"; a one-mission stage, stepMax 0, hides the frame
        // and text.
        textMissionStep.text = string.Format("{0}/{1}", step, stepMax + 1);
        Show(stepMax > 0, objMissionStepFrame);
        Show(stepMax > 0, textMissionStep);
    }

    public void SetActiveMissionStepFrame(bool isActive)
    {
        Show(isActive, objMissionStepFrame);
        Show(isActive, textMissionStep);
    }

    public void SetActiveTopFrameBack(bool isActive)
    {
        objTopFrameBack.SetActive(isActive);
    }

    public void ShowWarning(LimitType type)
    {
        ShowText(textWarning, type == LimitType.Time ? "HURRY UP!" : "FEW MOVES LEFT!");
    }

    public void HideWarning()
    {
        Show(false, textWarning);
    }
    #endregion

    #region goals
    public void SetGameGoalUI(HashSet<GoalType> goalTypes)
    {
        // A copy, so later changes to the caller's set don't change which checks may show.
        goals = new HashSet<GoalType>(goalTypes);
        for (int i = 0; i < objGoalFrames.Length; i++)
        {
            // Frames are indexed by GoalType value, so the Inspector array order must match the
            // enum.
            objGoalFrames[i].SetActive(goals.Contains((GoalType)i));
            objGoalChecks[i].SetActive(false);
        }
        Show(goals.Contains(GoalType.Score), textTargetScore);
        Show(goals.Contains(GoalType.Combo), textComboGoalCount);
    }

    private void SetGoalCheck(GoalType type, bool isClear)
    {
        // A check needs both a cleared count and the goal being active in this stage.
        objGoalChecks[(int)type].SetActive(isClear && goals.Contains(type));
    }

    public void InitBallCountSlots(int[] starGoals, int[] clearStarGoals)
    {
        for (int i = 0; i < textBallCounts.Length; i++)
        {
            // Colours missing from a shorter starGoals array get 0, and a slot holding 0 is
            // hidden.
            ballCounts[i] = i < starGoals.Length ? starGoals[i] : 0;
            textBallCounts[i].text = ballCounts[i].ToString();
            Show(ballCounts[i] > 0, textBallCounts[i]);

            textClearStarGoals[i].text = "ALL";
            // Every clear-all slot starts at "ALL"; only colours with a value above 0 show it.
            Show(i < clearStarGoals.Length && clearStarGoals[i] > 0, textClearStarGoals[i]);
        }
    }

    public void SetBallCount(BallType type, int count)
    {
        int index = (int)type;
        // Non-colour kinds such as Bomb or Boss lie past the array and are ignored.
        if (index < 0 || index >= ballCounts.Length)
        {
            return;
        }
        ballCounts[index] = count;
        DrawBallCount(index);
    }

    private void DrawBallCount(int index)
    {
        textBallCounts[index].text = ballCounts[index].ToString();
        bool isClear = true;
        for (int i = 0; i < ballCounts.Length; i++)
        {
            // The Star check needs every colour at 0 or below, colours that started at 0 included;
            // e.g. {0, 0, 2, 0, 0} leaves it unchecked.
            isClear &= ballCounts[i] <= 0;
        }
        SetGoalCheck(GoalType.Star, isClear);
    }

    public void ChangeAllClearGoalCount(int colorIndex, bool isClear)
    {
        if (colorIndex < 0 || colorIndex >= textClearStarGoals.Length)
        {
            return;
        }
        // The slot reads "CLEAR" once its colour is all gone and "ALL" otherwise.
        textClearStarGoals[colorIndex].text = isClear ? "CLEAR" : "ALL";
    }

    public void InitBombCountSlots(int[] counts)
    {
        for (int i = 0; i < textBombCounts.Length; i++)
        {
            bombCounts[i] = i < counts.Length ? counts[i] : 0;
            textBombCounts[i].text = bombCounts[i].ToString();
            Show(bombCounts[i] > 0, textBombCounts[i]);
        }
    }

    public void ChangeBombCount(BombType type, int count)
    {
        int index = (int)type;
        if (index < 0 || index >= bombCounts.Length)
        {
            return;
        }
        bombCounts[index] = count;
        textBombCounts[index].text = count.ToString();
        bool isClear = true;
        // Same rule as the stars: all three bomb counts must be at 0 or below for the Special
        // check.
        for (int i = 0; i < bombCounts.Length; i++)
        {
            isClear &= bombCounts[i] <= 0;
        }
        SetGoalCheck(GoalType.Special, isClear);
    }

    public void SetTargetScore(int score)
    {
        targetScore = score;
        // Shown no lower than 0, while targetScore keeps the value as given.
        textTargetScore.text = Mathf.Max(0, score).ToString();
    }

    // 점수/바위/젤리/드롭/UFO/오버 목표 중 다 채운 것에 완료 표시.
    public void SetClearScoreGoalUI()
    {
        // Reads the real score rather than uiScore, so the check can show before the on-screen
        // count reaches the target.
        SetGoalCheck(GoalType.Score, PlayerInfoManager.getInstance.Score >= targetScore);
        // goalLefts is 0 after Init, so these pass for an active goal whose count was never set;
        // SetGoalCheck still hides checks for goals not in goals.
        SetGoalCheck(GoalType.Rock, goalLefts[(int)GoalType.Rock] <= 0);
        SetGoalCheck(GoalType.Jelly, goalLefts[(int)GoalType.Jelly] <= 0);
        SetGoalCheck(GoalType.Drop, goalLefts[(int)GoalType.Drop] <= 0);
        SetGoalCheck(GoalType.UFO, goalLefts[(int)GoalType.UFO] <= 0);
        SetGoalCheck(GoalType.Over, goalLefts[(int)GoalType.Over] <= 0);
    }

    public void InitBossHpSlots(int bossCount)
    {
        // One flag shows or hides both the boss count and the boss hp texts.
        Show(bossCount > 0, textBossGoalCount, textBossHp);
    }

    public void SetBosssGoalUI(int leftBoss, int bossHp)
    {
        textBossHp.text = Mathf.Max(0, bossHp).ToString();
        SetTargetBossCount(leftBoss);
    }

    public void SetTargetBossCount(int leftBoss)
    {
        textBossGoalCount.text = Mathf.Max(0, leftBoss).ToString();
        SetGoalCheck(GoalType.Boss, leftBoss <= 0);
    }

    public void InitRockCountSlots(int count)
    {
        Show(count > 0, textRockGoalCount);
    }

    public void ChangeRockGoalCount(int count)
    {
        SetGoalCount(GoalType.Rock, textRockGoalCount, count);
    }

    public void InitJellyCountSlots(int count)
    {
        Show(count > 0, textJellyGoalCount);
    }

    public void ChangeJellyGoalCount(int count)
    {
        SetGoalCount(GoalType.Jelly, textJellyGoalCount, count);
    }

    public void InitDropCountSlots(int count)
    {
        Show(count > 0, textDropGoalCount);
    }

    public void ChangeDropGoalCount(int count)
    {
        SetGoalCount(GoalType.Drop, textDropGoalCount, count);
    }

    public void InitUFOCountSlots(int count)
    {
        Show(count > 0, textUFOGoalCount);
    }

    public void ChangeUFOGoalCount(int count)
    {
        SetGoalCount(GoalType.UFO, textUFOGoalCount, count);
    }

    // 오버 목표: overLine개 이상 연결을 leftOver번.
    public void InitOverCountSlots(int leftOver, int overLine)
    {
        textOverLine.text = overLine.ToString();
        // Both texts show only when some over links are still to make.
        Show(leftOver > 0, textOverGoalCount, textOverLine);
    }

    public void ChangeOverGoalCount(int count)
    {
        SetGoalCount(GoalType.Over, textOverGoalCount, count);
    }

    private void SetGoalCount(GoalType type, Text text, int count)
    {
        // The raw count is kept, even below 0, for SetClearScoreGoalUI; only the text stops at 0,
        // and no check is set here.
        goalLefts[(int)type] = count;
        text.text = Mathf.Max(0, count).ToString();
    }

    public void SetActiveOverLinkGauge(bool isActive)
    {
        Show(isActive, imgOverLinkGauge);
    }

    public void SetOverLinkGauge(int count, int overLine)
    {
        // e.g. 4 balls against an over line of 8 fill half; overLine 0 shows empty.
        imgOverLinkGauge.fillAmount = overLine > 0 ? Mathf.Clamp01((float)count / overLine) : 0f;
    }

    public void ResetOverLinkGauge()
    {
        imgOverLinkGauge.fillAmount = 0f;
    }

    public void SetTargetComboCount(int count)
    {
        textComboGoalCount.text = count.ToString();
    }

    public void ChangeComboGoalClear()
    {
        SetGoalCheck(GoalType.Combo, true);
    }

    public void SetActiveBigBossHpFrame(bool isActive)
    {
        Show(isActive, objBigBossHpFrame);
        Show(isActive, imgBigBossHp);
    }

    public void SetBigBossHpUI(float rate)
    {
        imgBigBossHp.fillAmount = Mathf.Clamp01(rate);
    }

    // 빅 보스 위치(0: 왼쪽, 1: 가운데, 2: 오른쪽)를 따라간다.
    public void SetPositionBigBossHpFrame(int position)
    {
        Vector3 pos = objBigBossHpFrame.transform.localPosition;
        // Position 0 gives x -150, 1 gives 0 and 2 gives 150; y and z stay as they were.
        pos.x = (position - 1) * 150f;
        objBigBossHpFrame.transform.localPosition = pos;
        imgBigBossHp.transform.localPosition = pos;
    }
    #endregion

    #region rank
    public void SetRankGameGoalUI(RankGameType type)
    {
        rankGameType = type;
        textRankGoalTitle.text = GetRankModeName(type);
        // End hides the title; Survive shows the level and survive score in place of the best
        // score.
        Show(type != RankGameType.End, textRankGoalTitle);
        Show(type != RankGameType.End && type != RankGameType.Survive, textBestScoreCount);
        Show(type == RankGameType.Survive, textSurviveLevel, textSurviveScore);
    }

    public void ChangeBestScoreCount(int score)
    {
        textBestScoreCount.text = score.ToString();
    }

    public void ChangeSurviveLevelCount(int level)
    {
        textSurviveLevel.text = level.ToString();
    }

    public void ChangeSurviveScoreCount(int score)
    {
        textSurviveScore.text = score.ToString();
    }

    public void SetLevelUpTextAnim()
    {
        ShowText(textLevelUp, "LEVEL UP!");
    }

    public void SetActiveLevelUpText(bool isActive)
    {
        Show(isActive, textLevelUp);
    }

    public void SetRankGameWinTextAnim(bool isShow)
    {
        textRankGameWin.text = "CLEAR!";
        Show(isShow, textRankGameWin);
    }

    public void SetActiveRankGameWinText(bool isActive)
    {
        Show(isActive, textRankGameWin);
    }

    public void ShowRankStageClearUI(RankGameType type, bool isNewRecord, bool isRankMission)
    {
        PlayerInfoManager info = PlayerInfoManager.getInstance;
        int best = 0;
        switch (type)
        {
            case RankGameType.Turn: best = info.RankGameTurnMaxScore; break;
            case RankGameType.Time: best = info.RankGameTimeMaxScore; break;
            case RankGameType.Survive: best = info.RankGameSurvivalMaxLevel; break;
            case RankGameType.Over: best = info.RankGameOverMaxScore; break;
            case RankGameType.Combo: best = info.RankGameComboMaxScore; break;
        }
        // Survive is judged by level, every other mode by score.
        int result = type == RankGameType.Survive ? info.RankGameSurviveLevel : info.Score;

        objRankGameClearFrame.SetActive(true);
        ShowText(textRankGameClear, GetRankModeName(type));
        ShowText(textRankClearScore, result.ToString());
        // With a new record the result is shown as the best, e.g. score 900 over a stored 700
        // reads "BEST 900"; otherwise the stored best.
        ShowText(textRankClearBest, "BEST " + (isNewRecord ? result : best));
        textNewRecord.text = "NEW RECORD!";
        Show(isNewRecord, textNewRecord);
        objRankCompleteMark.SetActive(isRankMission);
    }

    public void SetActiveRankGameClearFrame(bool isActive)
    {
        objRankGameClearFrame.SetActive(isActive);
        Show(isActive, textRankGameClear, textRankClearScore, textRankClearBest);
        // Hiding also clears the new record, complete text and mark; showing again doesn't bring
        // them back.
        if (!isActive)
        {
            Show(false, textNewRecord, textComplete);
            objRankCompleteMark.SetActive(false);
        }
    }

    public void HideNewRecordEffect()
    {
        Show(false, textNewRecord);
    }

    public void HideRankCompleteMark()
    {
        objRankCompleteMark.SetActive(false);
    }

    public void ShowCompleteEffect()
    {
        ShowText(textComplete, "COMPLETE!");
    }

    public void ResetCompleteEffect()
    {
        Show(false, textComplete);
    }

    private static string GetRankModeName(RankGameType type)
    {
        switch (type)
        {
            case RankGameType.Turn: return "MOVE MODE";
            case RankGameType.Time: return "TIME MODE";
            case RankGameType.Survive: return "RUSH MODE";
            case RankGameType.Over: return "LINK MODE";
            case RankGameType.Combo: return "COMBO MODE";
        }
        // RankGameType.End, a normal stage, gets an empty name.
        return "";
    }
    #endregion

    #region items, force button
    public void SetItemButton(int index, bool isActive)
    {
        if (index < 0 || index >= objItemButtons.Length)
        {
            return;
        }
        objItemButtons[index].SetActive(isActive);
        // The count follows the button; the effect is forced off when the button hides, but not
        // turned on when it shows.
        Show(isActive, textItemCounts[index]);
        if (!isActive)
        {
            objItemButtonEffects[index].SetActive(false);
        }
    }

    public void SetItemButtonEffect(int index, bool isActive)
    {
        if (index < 0 || index >= objItemButtonEffects.Length)
        {
            return;
        }
        objItemButtonEffects[index].SetActive(isActive);
    }

    public void SetItemCountText(ItemType type, int count)
    {
        int index = (int)type;
        if (index < 0 || index >= textItemCounts.Length)
        {
            return;
        }
        textItemCounts[index].text = count.ToString();
    }

    public void SetActiveItemFreeImage(int index, bool isActive)
    {
        if (index < 0 || index >= textItemFrees.Length)
        {
            return;
        }
        // The text is always "FREE"; only isActive decides whether it shows.
        textItemFrees[index].text = "FREE";
        Show(isActive, textItemFrees[index]);
    }

    public void SetActiveForceButton(bool isActive)
    {
        objForceButton.SetActive(isActive);
        // The move cost label shows only while the button does and the shake costs a move.
        Show(isActive && isJumpCost, textJumpCost);
    }

    public void SetActiveForceButtonEffect(bool isActive)
    {
        objForceButtonEffect.SetActive(isActive);
    }

    public bool IsActivedForceButtonEffect()
    {
        return objForceButtonEffect.activeSelf;
    }

    // 11 스테이지부터 턴 모드의 흔들기는 한 턴을 쓴다.
    public void SetJumpButtonUI(int stageNum)
    {
        // Reads limitType, so SetGameLimitUI must run first; e.g. stage 11 in turn mode shows
        // "-1", while stage 11 in time mode or stage 10 doesn't.
        isJumpCost = stageNum >= 11 && limitType == LimitType.Turn;
        textJumpCost.text = "-1";
        Show(isJumpCost && objForceButton.activeSelf, textJumpCost);
    }

    public void MoveFrontDepthForceButton()
    {
        if (forceButtonParent == null)
        {
            // Saved only once, so a second call doesn't record the front layer as the button's own
            // parent.
            forceButtonParent = objForceButton.transform.parent;
        }
        // With worldPositionStays false the button keeps its local position, rotation and scale
        // under the new parent.
        objForceButton.transform.SetParent(objFrontLayer.transform, false);
    }

    public void MoveDefaultDepthForceButton()
    {
        if (forceButtonParent != null)
        {
            // Does nothing if the button was never raised.
            objForceButton.transform.SetParent(forceButtonParent, false);
        }
    }

    public void ShowMoveMinusEffect()
    {
        textMoveMinus.text = "-1";
        // The "-1" shows for one second, then hides itself.
        ShowFor(textMoveMinus.gameObject, 1f);
    }

    public void SetVisibleMoveMinusMark(bool isVisible)
    {
        Show(isVisible, textMoveMinus);
    }
    #endregion

    #region effects
    public void ShowScoreUpUI(Vector3 pos, int score)
    {
        Text text = textScoreUps[scoreUpIndex];
        scoreUpIndex = (scoreUpIndex + 1) % textScoreUps.Length;
        text.text = "+" + score;
        // Each score-up stays 0.6 seconds where it was placed.
        ShowAt(text.gameObject, pos, 0.6f);
    }

    public void DrawScoreUpExpect(int score, Vector3 pos)
    {
        // Zero or negative scores show nothing.
        if (score <= 0)
        {
            return;
        }
        textScoreUpExpect.text = "+" + score;
        ShowAt(textScoreUpExpect.gameObject, pos, 1f);
    }

    public void ClearAllScoreUI()
    {
        Show(false, textScoreUps);
        Show(false, textScoreUpExpect);
    }

    // 터진 공의 효과. 색 공이면 그 색 목표 칸의 수가, 오버 링크면 오버 목표의 수가 하나 준다.
    public void ShowReleaseEffect(BallType type, Vector3 pos, Ball target = null, BombType bombType = BombType.End)
    {
        GameObject effect = objReleaseEffects[releaseIndex];
        releaseIndex = (releaseIndex + 1) % objReleaseEffects.Length;
        ShowAt(effect, pos, 0.5f);
        // The Unity object test is false for null and for a destroyed ball alike.
        if (target)
        {
            StartCoroutine(MoveEffect(effect, pos, target, bombType, 0.3f));
        }
        if (bombType != BombType.End)
        {
            // BombType.End, the default, means the ball wasn't a bomb and no bomb effect shows.
            ShowAt(objBombReleaseEffects[(int)bombType], pos, 0.5f);
        }

        int index = (int)type;
        // A colour with stars still needed counts one down, e.g. Red at 2 becomes 1;
        // BallType.Over's value is past the array, so the first test fails before indexing and the
        // over goal drops by one instead.
        if (index < ballCounts.Length && ballCounts[index] > 0)
        {
            ballCounts[index]--;
            DrawBallCount(index);
        }
        else if (type == BallType.Over)
        {
            ChangeOverGoalCount(goalLefts[(int)GoalType.Over] - 1);
        }
    }

    // 보스에 닿은 폭탄 효과는 보스를 친다: 방패가 있으면 방패를, 없으면 체력을.
    private IEnumerator MoveEffect(GameObject effect, Vector3 from, Ball target, BombType bombType, float time)
    {
        // The target's position is read once, so the effect flies to where the ball was when the
        // flight started.
        Vector3 to = target.transform.position;
        for (float t = 0f; t < time; t += Time.deltaTime)
        {
            effect.transform.position = from + (to - from) * (t / time);
            yield return null;
        }
        // The loop stops short of time, so the effect is snapped onto the end point.
        effect.transform.position = to;
        // Only a boss target takes a hit, once the flight is over.
        if (target.BallType == BallType.Boss)
        {
            GameMaster.getInstance.HitBossBomb(bombType);
        }
    }

    public void ClearAllReleaseEffect()
    {
        Show(false, objReleaseEffects);
        Show(false, objBombReleaseEffects);
        Show(false, objCoinEffects);
    }

    public void ShowGetCoinEffect(Vector3 pos)
    {
        GameObject effect = objCoinEffects[coinIndex];
        coinIndex = (coinIndex + 1) % objCoinEffects.Length;
        ShowAt(effect, pos, 0.5f);
    }

    public void ShowChainUI(int count, Vector3 pos)
    {
        textChainCount.text = count.ToString();
        textChainCount.transform.position = pos;
        // A count of 0 hides the number.
        Show(count > 0, textChainCount);
    }

    public void HideChainUI()
    {
        Show(false, textChainCount);
    }

    public void ShowChainEffect(KillEffectType type)
    {
        switch (type)
        {
            case KillEffectType.Good: textChainEffect.text = "GOOD!"; break;
            case KillEffectType.Amazing: textChainEffect.text = "AMAZING!"; break;
            case KillEffectType.Perfect: textChainEffect.text = "PERFECT!"; break;
        }
        ShowFor(textChainEffect.gameObject, 1f);
    }

    public void ClearChainEffect()
    {
        Show(false, textChainEffect, textChainCount, textCombo);
        Show(false, objBornBombs);
    }

    public void SetComboEffect(bool isShow, int combo)
    {
        textCombo.text = "COMBO x" + combo;
        Show(isShow, textCombo);
    }

    // 연결 수에 따라 생길 폭탄(6: S, 8: M, 10: L)을 미리 보여준다.
    public void SetBombBornExpect(int count, Vector3 pos)
    {
        // e.g. 7 balls preview BombS, 9 BombM, 12 BombL, and 5 shows none, as -1 matches no index.
        int bomb = count >= 10 ? (int)BombType.BombL : count >= 8 ? (int)BombType.BombM : count >= 6 ? (int)BombType.BombS : -1;
        for (int i = 0; i < objBornBombs.Length; i++)
        {
            objBornBombs[i].SetActive(i == bomb);
        }
        if (bomb >= 0)
        {
            objBornBombs[bomb].transform.position = pos;
        }
    }

    public void HideBornBomb()
    {
        Show(false, objBornBombs);
    }

    public void ShowBossDamage(Ball boss, int damage)
    {
        if (!boss)
        {
            return;
        }
        textBossDamage.text = "-" + damage;
        ShowAt(textBossDamage.gameObject, boss.transform.position, 0.5f);
    }

    public void ShowUFODamage(Ball ufo, int damage)
    {
        if (!ufo)
        {
            return;
        }
        textUFODamage.text = "-" + damage;
        ShowAt(textUFODamage.gameObject, ufo.transform.position, 1f);
    }

    // 0: 새 UFO, 1: UFO 격파.
    public void SetActiveHelpMark(bool isActive, int type = 0)
    {
        for (int i = 0; i < objHelpMarks.Length; i++)
        {
            // A type other than 0 or 1 hides both marks.
            objHelpMarks[i].SetActive(isActive && i == type);
        }
    }

    public void SetTargetHelpMark(Vector3 pos)
    {
        for (int i = 0; i < objHelpMarks.Length; i++)
        {
            // Only the mark now showing is moved.
            if (objHelpMarks[i].activeSelf)
            {
                objHelpMarks[i].transform.position = pos;
            }
        }
    }

    public void SetActiveBlackFrame(bool isActive)
    {
        objBlackFrame.SetActive(isActive);
    }

    public void SetActiveAllBlackFrame(bool isActive)
    {
        objAllBlackFrame.SetActive(isActive);
    }

    // 게임 좌표 -> UI 좌표 (1 = 100).
    public Vector2 ChangeUIVector(Vector3 worldPos)
    {
        // e.g. (1.5, -2, 0) becomes (150, -200); z is dropped.
        return new Vector2(worldPos.x * 100f, worldPos.y * 100f);
    }
    #endregion

    #region notices
    public void ShowMissionPlayInfo(int missionStep)
    {
        string info;
        if (rankGameType != RankGameType.End)
        {
            info = GetRankModeName(rankGameType);
        }
        else
        {
            info = string.Format("STAGE {0}-{1}", PlayerInfoManager.getInstance.StageNum, PlayerInfoManager.getInstance.StepNum);
        }
        // missionStep counts from 0, so stage 3-2 with mission 0 reads "STAGE 3-2 MISSION 1".
        textMissionInfo.text = info + " MISSION " + (missionStep + 1);
        ShowFor(textMissionInfo.gameObject, 2f);
    }

    // readyTime초 동안 READY, 그 다음 START!
    public void ShowStartUI(float readyTime)
    {
        if (startRoutine != null)
        {
            // Stopping the earlier run keeps two runs from switching textStart at different times.
            StopCoroutine(startRoutine);
        }
        startRoutine = StartCoroutine(PlayStartUI(readyTime));
    }

    private IEnumerator PlayStartUI(float readyTime)
    {
        textStart.gameObject.SetActive(true);
        // A readyTime of 0 or less skips READY and shows START! at once.
        if (readyTime > 0f)
        {
            textStart.text = "READY";
            yield return new WaitForSeconds(readyTime);
        }
        textStart.text = "START!";
        yield return new WaitForSeconds(1f);
        textStart.gameObject.SetActive(false);
        // Clearing the handle once the run ends lets the next ShowStartUI skip the stop.
        startRoutine = null;
    }

    public void ShowBigBossWarning()
    {
        textBigBossWarning.text = "WARNING! BIG BOSS";
        ShowFor(textBigBossWarning.gameObject, 2f);
    }

    public void ShowClearCharEffect()
    {
        textClearChar.text = "MISSION CLEAR!";
        ShowFor(textClearChar.gameObject, 2.5f);
    }

    public void SetTimeUpTextAnim()
    {
        ShowText(textTimeUp, "TIME UP!");
    }

    public void SetActiveTimeUpText(bool isActive)
    {
        Show(isActive, textTimeUp);
    }
    #endregion

    #region fever
    public void SetFeverTimeTextAnim()
    {
        ShowText(textFeverTime, "POKKI TIME!");
    }

    public void SetActiveFeverTimeText(bool isActive)
    {
        Show(isActive, textFeverTime);
    }

    public void SetActiveFeverCountUI(bool isActive)
    {
        Show(isActive, textFeverCount);
    }

    public void SetFeverCountText(int count)
    {
        textFeverCount.text = count.ToString();
    }

    public void SetActiveFeverHand(bool isActive)
    {
        objFeverHand.SetActive(isActive);
    }

    public void ShowFeverHandAni()
    {
        objFeverHand.SetActive(true);
    }

    // 남은 5초를 센다 (게임의 시간과 같이 1초씩).
    public void StartFeverCountDown()
    {
        if (feverCountDownRoutine != null)
        {
            StopCoroutine(feverCountDownRoutine);
        }
        feverCountDownRoutine = StartCoroutine(PlayFeverCountDown());
    }

    private IEnumerator PlayFeverCountDown()
    {
        textFeverCountDown.gameObject.SetActive(true);
        for (int i = 5; i > 0; i--)
        {
            textFeverCountDown.text = i.ToString();
            // WaitForSecondsRealtime is not scaled by Time.timeScale, so the count keeps going at
            // a time scale of 0, unlike the WaitForSeconds waits elsewhere in this class.
            yield return new WaitForSecondsRealtime(1f);
        }
        textFeverCountDown.gameObject.SetActive(false);
        feverCountDownRoutine = null;
    }

    public bool IsActiveFeverCountDown()
    {
        // True while the countdown runs: five seconds after StartFeverCountDown, or until
        // ClearScreen hides it.
        return textFeverCountDown.gameObject.activeSelf;
    }
    #endregion

    #region popups
    public void ShowGameContinueUI(LimitType type)
    {
        objContinueFrame.SetActive(true);
        ShowText(textContinue, type == LimitType.Time ? "CONTINUE? +20 SECONDS" : "CONTINUE? +5 MOVES");
        ShowText(textContinueCost, "500");
    }

    public void HideGameContinueUI()
    {
        objContinueFrame.SetActive(false);
        Show(false, textContinue, textContinueCost);
    }

    public void ShowGameOverUI()
    {
        objGameOverFrame.SetActive(true);
        ShowText(textGameOver, "GAME OVER");
    }

    public void ShowGamePauseUI()
    {
        objPauseFrame.SetActive(true);
        ShowText(textPause, "PAUSE");
    }

    public void HideGamePauseUI()
    {
        objPauseFrame.SetActive(false);
        Show(false, textPause);
    }

    public void SetActiveTipPopup(bool isActive)
    {
        objTipPopup.SetActive(isActive);
        Show(isActive, textTip);
        // The tip is drawn even when hiding, so the popup opens on the current tip; tipIndex
        // survives between opens and Init resets it.
        DrawTip();
    }

    public void ChangeTipFrame()
    {
        // With 5 tips, index 4 wraps to 0.
        tipIndex = (tipIndex + 1) % tips.Length;
        DrawTip();
    }

    private void DrawTip()
    {
        // e.g. the second tip reads "TIP 2/5: A Link ball joins a chain of any colour."
        textTip.text = string.Format("TIP {0}/{1}: {2}", tipIndex + 1, tips.Length, tips[tipIndex]);
    }

    public void ShowStageClearUI(int score, int maxScore, int coin, int star, int prevStar)
    {
        // Stars outside 0 to 3 are clamped.
        star = Mathf.Clamp(star, 0, 3);
        objGameClearFrame.SetActive(true);
        ShowText(textGameClear, "STAGE CLEAR");
        ShowText(textClearScore, score.ToString());
        ShowText(textClearStars, star.ToString());
        ShowText(textClearCoin, "+" + coin);
    }

    public void SetActiveGameClearFrame(bool isActive)
    {
        objGameClearFrame.SetActive(isActive);
        Show(isActive, textGameClear, textClearScore, textClearStars, textClearCoin);
    }
    #endregion

    #region tutorial
    public void ShowTutoObject(int index)
    {
        if (index < 0 || index >= textTutos.Length)
        {
            return;
        }
        // Only one tutorial text shows at a time; the one before is hidden.
        if (tutoIndex >= 0)
        {
            textTutos[tutoIndex].gameObject.SetActive(false);
        }
        tutoIndex = index;
        textTutos[index].gameObject.SetActive(true);
    }

    public void HideTutoObject()
    {
        if (tutoIndex >= 0)
        {
            textTutos[tutoIndex].gameObject.SetActive(false);
        }
        tutoIndex = -1;
        // Hiding the text also hides the hand and clears its flag.
        HideTutorialHand();
    }

    public void ShowTutoFocusObject(int index)
    {
        if (index < 0 || index >= objTutoFocuses.Length)
        {
            return;
        }
        if (tutoFocusIndex >= 0)
        {
            objTutoFocuses[tutoFocusIndex].SetActive(false);
        }
        tutoFocusIndex = index;
        objTutoFocuses[index].SetActive(true);
    }

    public void HideTutoFocusObject()
    {
        if (tutoFocusIndex >= 0)
        {
            objTutoFocuses[tutoFocusIndex].SetActive(false);
        }
        tutoFocusIndex = -1;
    }

    // pos: UI 좌표 (ChangeUIVector).
    public void SetPositionTutorialHandClick(Vector2 pos)
    {
        isTutoHandShown = true;
        objTutorialHand.SetActive(true);
        objTutorialHand.transform.localPosition = pos;
    }

    public void HideTutorialHand()
    {
        isTutoHandShown = false;
        objTutorialHand.SetActive(false);
    }

    // 일시 정지 동안 튜토리얼을 가렸다가 다시 보여준다.
    public void SetActiveTutorialFrame(bool isActive)
    {
        if (tutoIndex >= 0)
        {
            textTutos[tutoIndex].gameObject.SetActive(isActive);
        }
        if (tutoFocusIndex >= 0)
        {
            objTutoFocuses[tutoFocusIndex].SetActive(isActive);
        }
        // The hand returns only if it was placed and not hidden since.
        objTutorialHand.SetActive(isActive && isTutoHandShown);
    }
    #endregion

    #region utility
    /// <summary>
    /// A Text[] argument binds to the Component[] overload below through array covariance, since it
    /// can't convert to GameObject[].
    /// </summary>
    private static void Show(bool isActive, params GameObject[] objs)
    {
        for (int i = 0; i < objs.Length; i++)
        {
            objs[i].SetActive(isActive);
        }
    }

    private static void Show(bool isActive, params Component[] components)
    {
        for (int i = 0; i < components.Length; i++)
        {
            components[i].gameObject.SetActive(isActive);
        }
    }

    private static void ShowText(Text text, string value)
    {
        text.text = value;
        text.gameObject.SetActive(true);
    }

    private void ShowAt(GameObject obj, Vector3 pos, float time)
    {
        obj.transform.position = pos;
        ShowFor(obj, time);
    }

    // 잠깐 보여주고 스스로 사라진다. 다시 보여주면 그때부터 다시 센다.
    private void ShowFor(GameObject obj, float time)
    {
        obj.SetActive(true);
        // Every call starts a new HideLater; earlier ones for the same object still run but no
        // longer hide it.
        StartCoroutine(HideLater(obj, time));
    }

    private IEnumerator HideLater(GameObject obj, float time)
    {
        int serial;
        // An object seen the first time reads 0, so its first serial is 1.
        hideSerials.TryGetValue(obj, out serial);
        hideSerials[obj] = ++serial;
        // WaitForSeconds follows Time.timeScale, so at a time scale of 0 these effects stay on
        // screen.
        yield return new WaitForSeconds(time);
        // e.g. showing an object for 1 s gives serial 1; showing it again at 0.5 s gives serial 2,
        // so the first run finds 2 at 1 s and leaves it, and the second hides it at 1.5 s.
        if (hideSerials[obj] == serial)
        {
            obj.SetActive(false);
        }
    }
    #endregion
}
