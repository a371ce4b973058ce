/*
 * Answers per-stage questions from the StageTable text asset, which it parses into memory on the
 * first question. Each non-blank line not starting with '#' is split into columns; the first three
 * give the stage, step and mission step and form the row's key. The getters pick a fixed column
 * for a single value, or consecutive columns for a list, and parse it as an int, an enum name, a
 * comma list of goal names or a single char. The highest mission step seen for each stage-step
 * pair is kept as well, for GetStepCount.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 스테이지 정보: Resources/StageTable.txt (one row a stage, step and mission step; its header names the columns),
/// read once on the first question.
/// </summary>
public class DBManager : MonoBehaviour
{
    private static DBManager instance;
    public static DBManager getInstance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(DBManager)) as DBManager;
            }
            return instance;
        }
    }

    // The column of each field in a row (of a list: its first column).
    const int LimitTypeCol = 3, LimitValueCol = 4, GoalTypeCol = 5, StarPerCol = 6, StarGoalCol = 11, ClearStarCol = 16,
        SpecialGoalCol = 21, RockCountCol = 24, RockGoalCol = 27, JellyStarCol = 28, JellyGoalCol = 38,
        DropStartCol = 39, DropGoalCol = 40, BossTypeCol = 41, BossHpCol = 42, BossCountCol = 43, UFOGoalCol = 44,
        UFOHpCol = 49, UFOStartCol = 50, OverGoalCol = 51, OverCountCol = 52, ComboGoalCol = 53, WallCountCol = 54,
        GoalScoreCol = 55, MaxScoreCol = 56;

    /// <summary>
    /// Five, the colour members before BallType.End, which is why the per-colour lists are five
    /// columns long: StarPerCol 6 covers columns 6 to 10 so StarGoalCol starts at 11, and
    /// JellyStarCol 28 with its 10 columns reaches 37 before JellyGoalCol 38.
    /// </summary>
    const int ColorCount = (int)DataMaster.BallType.End;

    /// <summary>
    /// Whole split lines keyed "stage-step-mission", e.g. "3-2-0"; each keeps its first three
    /// columns, so the column constants count from the start of the line.
    /// </summary>
    Dictionary<string, string[]> rows;
    /// <summary>
    /// Highest mission step per "stage-step" key, e.g. "3-2" mapped to 2.
    /// </summary>
    Dictionary<string, int> lastMissionSteps;

    void LoadTable()
    {
        // Resources.Load looks the asset up by its path, without extension, under a Resources
        // folder.
        TextAsset table = Resources.Load<TextAsset>("StageTable");

        rows = new Dictionary<string, string[]>();
        lastMissionSteps = new Dictionary<string, int>();
        // Splitting on '\n' alone leaves a '\r' at the end of lines from a CRLF file; the Trim
        // below removes it before the '#' test and the column split.
        string[] lines = table.text.Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i].Trim();
            if (line.Length == 0 || line[0] == '#')
            {
                continue;
            }

            // RemoveEmptyEntries merges runs of separators, so "1 | 2" gives two columns; an empty
            // field therefore can't be written, and every column needs a value such as 0 or "-" or
            // the later columns shift left.
            string[] cols = line.Split(new char[] { ' ', '\t', '|' }, StringSplitOptions.RemoveEmptyEntries);

            string stageStep = cols[0] + "-" + cols[1];
            int missionStep = int.Parse(cols[2]);
            // A repeated stage-step-mission key replaces the earlier line.
            rows[stageStep + "-" + missionStep] = cols;

            int last;
            // A key seen the first time is stored; afterwards only a larger step replaces it, so
            // rows in any order, e.g. missions 2, 0, 1, leave 2.
            if (!lastMissionSteps.TryGetValue(stageStep, out last) || last < missionStep)
            {
                lastMissionSteps[stageStep] = missionStep;
            }
        }
    }

    string[] GetRow(int stageNum, int stepNum, int missionStep)
    {
        // rows stays null until the first call, so every getter loads the table lazily through
        // here.
        if (rows == null)
        {
            LoadTable();
        }

        // A key not in the table throws KeyNotFoundException.
        return rows[stageNum + "-" + stepNum + "-" + missionStep];
    }

    int GetValue(int stageNum, int stepNum, int missionStep, int col)
    {
        // int.Parse throws FormatException on non-numeric text such as "-".
        return int.Parse(GetRow(stageNum, stepNum, missionStep)[col]);
    }

    // A fresh array each time: callers change it.
    int[] GetList(int stageNum, int stepNum, int missionStep, int col, int length)
    {
        // Reads row[col] to row[col + length - 1]; e.g. StarGoalCol 11 with length 5 reads columns
        // 11 to 15.
        string[] row = GetRow(stageNum, stepNum, missionStep);
        int[] list = new int[length];
        for (int i = 0; i < length; i++)
        {
            list[i] = int.Parse(row[col + i]);
        }
        return list;
    }

    /// <summary>
    /// 마지막 미션 스텝 번호 (한 스텝 미션은 0).
    /// </summary>
    public int GetStepCount(int stageNum, int stepNum)
    {
        // The call is made for its effect: it loads the table if needed and throws if the pair has
        // no mission 0 row, before the lookup below.
        GetRow(stageNum, stepNum, 0);
        return lastMissionSteps[stageNum + "-" + stepNum];
    }

    public DataMaster.LimitType GetLimitType(int stageNum, int stepNum, int missionStep)
    {
        // Enum.Parse here is case-sensitive, so the column must read exactly "Time" or "Turn".
        return (DataMaster.LimitType)Enum.Parse(typeof(DataMaster.LimitType), GetRow(stageNum, stepNum, missionStep)[LimitTypeCol]);
    }

    // Turns, or seconds.
    public int GetLimitValue(int stageNum, int stepNum, int missionStep) { return GetValue(stageNum, stepNum, missionStep, LimitValueCol); }

    // Goal names joined by ',' ("-": none).
    public HashSet<DataMaster.GoalType> GetGoalType(int stageNum, int stepNum, int missionStep)
    {
        var goalTypes = new HashSet<DataMaster.GoalType>();
        string goals = GetRow(stageNum, stepNum, missionStep)[GoalTypeCol];
        // Spaces inside the list would already have split it into separate columns, so names are
        // joined by commas alone, as in "Star,Rock".
        if (goals != "-")
        {
            foreach (string goal in goals.Split(','))
            {
                // A repeated name adds nothing, as the set keeps one of each.
                goalTypes.Add((DataMaster.GoalType)Enum.Parse(typeof(DataMaster.GoalType), goal));
            }
        }
        return goalTypes;
    }

    // Per mille by colour.
    public int[] GetStarPerList(int stageNum, int stepNum, int missionStep) { return GetList(stageNum, stepNum, missionStep, StarPerCol, ColorCount); }

    public int[] GetStarGoalList(int stageNum, int stepNum, int missionStep) { return GetList(stageNum, stepNum, missionStep, StarGoalCol, ColorCount); }

    // Above 0: every ball of that colour must go.
    public int[] GetClearStarList(int stageNum, int stepNum, int missionStep) { return GetList(stageNum, stepNum, missionStep, ClearStarCol, ColorCount); }

    // By bomb type S, M, L.
    public int[] GetSpecialGoalList(int stageNum, int stepNum, int missionStep) { return GetList(stageNum, stepNum, missionStep, SpecialGoalCol, (int)DataMaster.BombType.End); }

    // By rock hp 0, 1, 2.
    public int[] GetRockCountList(int stageNum, int stepNum, int missionStep) { return GetList(stageNum, stepNum, missionStep, RockCountCol, 3); }

    public int GetRockGoalCount(int stageNum, int stepNum, int missionStep) { return GetValue(stageNum, stepNum, missionStep, RockGoalCol); }

    // Index colour + 5 x (cover hp - 1).
    public int[] GetJellyStarList(int stageNum, int stepNum, int missionStep) { return GetList(stageNum, stepNum, missionStep, JellyStarCol, ColorCount * 2); }

    public int GetJellyGoalCount(int stageNum, int stepNum, int missionStep) { return GetValue(stageNum, stepNum, missionStep, JellyGoalCol); }

    public int GetDropStartCount(int stageNum, int stepNum, int missionStep) { return GetValue(stageNum, stepNum, missionStep, DropStartCol); }

    public int GetDropGoalCount(int stageNum, int stepNum, int missionStep) { return GetValue(stageNum, stepNum, missionStep, DropGoalCol); }

    // 'A', 'B', 'C': shield broken by bomb S, M, L; '-': no shield.
    public char GetBossType(int stageNum, int stepNum, int missionStep) { return GetRow(stageNum, stepNum, missionStep)[BossTypeCol][0]; }

    public int GetBossHp(int stageNum, int stepNum, int missionStep) { return GetValue(stageNum, stepNum, missionStep, BossHpCol); }

    public int GetBossCount(int stageNum, int stepNum, int missionStep) { return GetValue(stageNum, stepNum, missionStep, BossCountCol); }

    // By UFO colour.
    public int[] GetUFOGoalList(int stageNum, int stepNum, int missionStep) { return GetList(stageNum, stepNum, missionStep, UFOGoalCol, ColorCount); }

    public int GetUFOHp(int stageNum, int stepNum, int missionStep) { return GetValue(stageNum, stepNum, missionStep, UFOHpCol); }

    public int GetUFOStart(int stageNum, int stepNum, int missionStep) { return GetValue(stageNum, stepNum, missionStep, UFOStartCol); }

    public int GetOverGoal(int stageNum, int stepNum, int missionStep) { return GetValue(stageNum, stepNum, missionStep, OverGoalCol); }

    // The over line: balls in one link.
    public int GetOverCount(int stageNum, int stepNum, int missionStep) { return GetValue(stageNum, stepNum, missionStep, OverCountCol); }

    public int GetComboGoalCount(int stageNum, int stepNum, int missionStep) { return GetValue(stageNum, stepNum, missionStep, ComboGoalCol); }

    public int GetWallCount(int stageNum, int stepNum, int missionStep) { return GetValue(stageNum, stepNum, missionStep, WallCountCol); }

    public int GetGoalScore(int stageNum, int stepNum, int missionStep) { return GetValue(stageNum, stepNum, missionStep, GoalScoreCol); }

    public int GetMaxScore(int stageNum, int stepNum, int missionStep) { return GetValue(stageNum, stepNum, missionStep, MaxScoreCol); }
}
