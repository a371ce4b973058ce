/*
 * Holds the player's progress: the current stage, step and score live in fields, while gold, item
 * counts and rank records are read from and written to PlayerPrefs on every access. InitStageInfo
 * starts a stage with score and over level at zero, and SetNextStageInit moves on using the last
 * step of each stage. The item unlocks compare the current stage key against fixed tutorial
 * stages. A few methods only open popups or the heart UI set in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerInfoManager : MonoBehaviour
{
    private static PlayerInfoManager instance;
    public static PlayerInfoManager getInstance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(PlayerInfoManager)) as PlayerInfoManager;
            }
            return instance;
        }
    }

    [SerializeField] private GameObject objChargePopup;
    [SerializeField] private GameObject objItemAddPopup;
    [SerializeField] private Text textItemAddName;
    [SerializeField] private GameObject objHeartUI;

    /// <summary>
    /// Both arrays follow ItemType order Hammer, Rainbow, Pallette, Bomb; ItemType.End is past
    /// their ends.
    /// </summary>
    private static readonly string[] itemKeys = { "Item1Count", "Item2Count", "Item3Count", "Item4Count" };
    private static readonly string[] itemNames = { "Hammer", "Rainbow", "Palette", "Bomb" };

    /// <summary>
    /// Stage 1-1 until InitStageInfo runs.
    /// </summary>
    private int stageNum = 1;
    private int stepNum = 1;
    private int score;
    private int rankGameSurviveLevel = 1;
    /// <summary>
    /// Goal of the first survive level; LevelUpSurvive adds 250 per level, and InitStageInfo resets
    /// neither survive field.
    /// </summary>
    private int rankGameSurviveScore = 250;
    private int overLevel;

    public int StageNum { get { return stageNum; } }
    public int StepNum { get { return stepNum; } }
    public int Score { get { return score; } }
    public bool IsGaming { get; set; }
    public bool IsBackKeyBlock { get; set; }

    #region stage
    public void InitStageInfo(int stage, int step)
    {
        stageNum = stage;
        stepNum = step;
        score = 0;
        overLevel = 0;
    }

    public void SetNextStageInit()
    {
        // e.g. 1-3 goes to 1-4, and 1-4, the last step of stage 1, goes to 2-1.
        if (stepNum < GetLastStep(stageNum))
        {
            InitStageInfo(stageNum, stepNum + 1);
        }
        else
        {
            // From stage 98 on the stage stays and the step returns to 1, so 99-5 goes to 99-1.
            InitStageInfo(stageNum >= 98 ? stageNum : stageNum + 1, 1);
        }
    }

    // Last step of a stage: 1-4 and 5-11 (chapter achievements), 30-8 (the game's end), rank modes 5, else 10.
    private int GetLastStep(int stage)
    {
        switch (stage)
        {
            case 1: return 4;
            case 5: return 11;
            case 30: return 8;
        }
        return stage >= 98 ? 5 : 10;
    }

    // Same as GameProgress.GetStageKey: "{stage}{step:d2}".
    public int GetStageKey()
    {
        // e.g. 4-5 gives 405; steps stay below 100, so keys order by stage, then step.
        return stageNum * 100 + stepNum;
    }

    public void AddScore(int value)
    {
        score += value;
    }

    // Score bar stars at 1/3, 2/3 and all of maxScore.
    public int GetStarNum(int maxScore)
    {
        if (maxScore <= 0)
        {
            return 0;
        }
        // score * 3 is computed in long so a large score can't overflow; e.g. score 500 and
        // maxScore 1200 give 1500 / 1200 = 1 star, and any score of maxScore or more gives 3.
        return Mathf.Clamp((int)(score * 3L / maxScore), 0, 3);
    }
    #endregion

    #region gold, items
    /// <summary>
    /// 0 when the key has never been set.
    /// </summary>
    public int Gold { get { return PlayerPrefs.GetInt("Gold", 0); } }

    public void AddGold(int value)
    {
        ChangeGold(Gold + value);
    }

    public void UseGold(int value)
    {
        ChangeGold(Gold - value);
    }

    public void ChangeGold(int value)
    {
        PlayerPrefs.SetInt("Gold", value);
        // Save writes the change to disk right away.
        PlayerPrefs.Save();
    }

    public int Item1Count { get { return GetItemCount(DataMaster.ItemType.Hammer); } }
    public int Item2Count { get { return GetItemCount(DataMaster.ItemType.Rainbow); } }
    public int Item3Count { get { return GetItemCount(DataMaster.ItemType.Pallette); } }
    public int Item4Count { get { return GetItemCount(DataMaster.ItemType.Bomb); } }

    // Items open from their tutorial stage on: hammer 2-1, rainbow 2-6, palette 4-5, bomb 5-7.
    public bool Item1Unlock { get { return GetStageKey() >= 201; } }
    public bool Item2Unlock { get { return GetStageKey() >= 206; } }
    public bool Item3Unlock { get { return GetStageKey() >= 405; } }
    public bool Item4Unlock { get { return GetStageKey() >= 507; } }

    private int GetItemCount(DataMaster.ItemType type)
    {
        // Unset keys read as 0.
        return PlayerPrefs.GetInt(itemKeys[(int)type], 0);
    }

    public void SetItemCount(DataMaster.ItemType type, int count)
    {
        PlayerPrefs.SetInt(itemKeys[(int)type], count);
        PlayerPrefs.Save();
    }

    public void AddItemCount(DataMaster.ItemType type, int count)
    {
        SetItemCount(type, GetItemCount(type) + count);
    }

    public void UseItem(DataMaster.ItemType type)
    {
        // The check keeps the count from going below zero; with none left the call does nothing.
        if (GetItemCount(type) > 0)
        {
            AddItemCount(type, -1);
        }
    }
    #endregion

    #region rank
    /// <summary>
    /// Every record reads as 0 for a player who has none stored.
    /// </summary>
    public int RankMaxStage { get { return PlayerPrefs.GetInt("RankStageMax", 0); } }
    public int RankGameTurnMaxScore { get { return PlayerPrefs.GetInt("RankTurnMaxScore", 0); } }
    public int RankGameTimeMaxScore { get { return PlayerPrefs.GetInt("RankTimeMaxScore", 0); } }
    public int RankGameSurvivalMaxLevel { get { return PlayerPrefs.GetInt("RankSurviveMaxLevel", 0); } }
    public int RankGameOverMaxScore { get { return PlayerPrefs.GetInt("RankOverMaxScore", 0); } }
    public int RankGameComboMaxScore { get { return PlayerPrefs.GetInt("RankComboMaxScore", 0); } }
    public int RankGameSurviveLevel { get { return rankGameSurviveLevel; } }
    public int RankGameSurviveScore { get { return rankGameSurviveScore; } }

    public void SetRankMaxStage(int value) { PlayerPrefs.SetInt("RankStageMax", value); }
    public void SetRankTurnMaxScore(int value) { PlayerPrefs.SetInt("RankTurnMaxScore", value); }
    public void SetRankTimeMaxScore(int value) { PlayerPrefs.SetInt("RankTimeMaxScore", value); }
    public void SetRankSurviveLevelMax(int value) { PlayerPrefs.SetInt("RankSurviveMaxLevel", value); }
    public void SetRankOverMaxScore(int value) { PlayerPrefs.SetInt("RankOverMaxScore", value); }
    public void SetRankComboMaxScore(int value) { PlayerPrefs.SetInt("RankComboMaxScore", value); }
    /// <summary>
    /// These two stay in fields only and are never written to PlayerPrefs.
    /// </summary>
    public void SetRankSurviveLevel(int value) { rankGameSurviveLevel = value; }
    public void SetRankSurviveScore(int value) { rankGameSurviveScore = value; }

    // Survive level up: the score bar starts over and the next level's goal grows by 250.
    public void LevelUpSurvive()
    {
        rankGameSurviveLevel++;
        rankGameSurviveScore += 250;
        // e.g. at level 1 with goal 250, one level up gives level 2, goal 500, and a score back at
        // 0.
        score = 0;
    }

    public void LevelUpOver()
    {
        // overLevel goes back to 0 in InitStageInfo.
        overLevel++;
    }
    #endregion

    #region popup
    public void ShowChargePopup()
    {
        objChargePopup.SetActive(true);
    }

    public void ShowItemAddPopup(DataMaster.ItemType type)
    {
        textItemAddName.text = itemNames[(int)type];
        objItemAddPopup.SetActive(true);
    }

    public void ShowHeartUI()
    {
        objHeartUI.SetActive(true);
    }
    #endregion
}
