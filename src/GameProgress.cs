/*
 * Holds star counts for each stage and step, keyed by a number built from both, and converts them
 * to and from a text form for saving. ToStrings writes the records plus gold, the four item counts
 * and a daily reward number under reserved keys. FromString reads that text back and applies the
 * reserved values straight to PlayerInfoManager and PlayerPrefs. MergeWith then replaces the
 * current records with the parsed ones.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Text;

public class GameProgress : MonoBehaviour
{
    private static GameProgress instance;

    /// <summary>
    /// Finds the scene's GameProgress on first use and caches it; the result is null if the scene
    /// has none.
    /// </summary>
    public static GameProgress getInstance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(GameProgress)) as GameProgress;
            }
            return instance;
        }
    }

    public class StageRecord
    {
        private int star;

        public StageRecord(int star)
        {
            this.Star = star;
        }

        public int Star
        {
            get
            {
                return this.star;
            }

            set
            {
                this.star = value;
            }
        }
    }

    private Dictionary<int, int> stageRecords = new Dictionary<int, int>();

    // Use this for initialization
    void Start()
    {
    }

    /// <summary>
    /// Returns 0 when the stage and step have no record.
    /// </summary>
    public int GetData(int stageNum, int stepNum)
    {
        int key = GetStageKey(stageNum, stepNum);

        if (stageRecords.ContainsKey(key))
        {
            return stageRecords[key];
        }

        return 0;
    }

    public byte[] ToBytes()
    {
        return Encoding.Default.GetBytes(ToStrings());
    }

    /// <summary>
    /// All current records are cleared before the copy, so any record missing from the incoming
    /// data is lost. Gold, items and the daily reward number have already been applied during
    /// parsing.
    /// </summary>
    public void MergeWith(byte[] data)
    {
        GameProgress other = FromString(Encoding.Default.GetString(data));
        stageRecords.Clear();

        foreach (var kv in other.stageRecords)
        {
            stageRecords.Add(kv.Key, kv.Value);
        }
    }

    public void InputData(int key, int star)
    {
        if (stageRecords.ContainsKey(key))
        {
            stageRecords[key] = star;
        }
        else
        {
            stageRecords.Add(key, star);
        }
    }

    public string ToStrings()
    {
        // The format is "GPv3" followed by "?key!value" pairs. For example, stage 1 step 2 with 3
        // stars gives "GPv3?102!3" before the reserved pairs.
        string result = "GPv3";

        foreach (KeyValuePair<int, int> pair in stageRecords)
        {
            result = string.Format("{0}?{1}!{2}", result, pair.Key, pair.Value);
        }
        result = string.Format("{0}?{1}!{2}", result, 9981, PlayerInfoManager.getInstance.Gold);
        result = string.Format("{0}?{1}!{2}", result, 9982, PlayerInfoManager.getInstance.Item1Count);
        result = string.Format("{0}?{1}!{2}", result, 9983, PlayerInfoManager.getInstance.Item2Count);
        result = string.Format("{0}?{1}!{2}", result, 9984, PlayerInfoManager.getInstance.Item3Count);
        result = string.Format("{0}?{1}!{2}", result, 9985, PlayerInfoManager.getInstance.Item4Count);
        result = string.Format("{0}?{1}!{2}", result, 9989, PlayerPrefs.GetInt("DailyRewardNum", 0));

        return result;
    }

    public static GameProgress FromString(string input)
    {
        GameProgress gameProgress = new GameProgress();

        if (input == null)
        {
            return gameProgress;
        }

        string[] stages = input.Split('?');
        if (stages.Length > 0)
        {
            // Text without the prefix is rejected with an error and an empty result, and player
            // data is left untouched.
            if (!stages[0].StartsWith("GPv3", StringComparison.Ordinal))
            {
                Debug.LogError("Failed to parse game progress from: " + input);
                return gameProgress;
            }
            if (stages.Length > 1)
            {
                for (int i = 1; i < stages.Length; ++i)
                {
                    string[] record = stages[i].Split('!');
                    // Pairs without the "!" separator are skipped. A non-numeric key or value
                    // makes Convert.ToInt32 throw.
                    if (record.Length >= 2)
                    {
                        switch (record[0])
                        {
                            case "9981": PlayerInfoManager.getInstance.ChangeGold(Convert.ToInt32(record[1])); break;
                            case "9982": PlayerInfoManager.getInstance.SetItemCount(DataMaster.ItemType.Hammer, Convert.ToInt32(record[1])); break;
                            case "9983": PlayerInfoManager.getInstance.SetItemCount(DataMaster.ItemType.Rainbow, Convert.ToInt32(record[1])); break;
                            case "9984": PlayerInfoManager.getInstance.SetItemCount(DataMaster.ItemType.Pallette, Convert.ToInt32(record[1])); break;
                            case "9985": PlayerInfoManager.getInstance.SetItemCount(DataMaster.ItemType.Bomb, Convert.ToInt32(record[1])); break;
                            case "9989": PlayerPrefs.SetInt("DailyRewardNum", Convert.ToInt32(record[1])); break;
                            default: gameProgress.InputData(Convert.ToInt32(record[0]), Convert.ToInt32(record[1])); break;
                        }
                    }
                }
                // PlayerPrefs are saved only when at least one pair follows the prefix.
                PlayerPrefs.Save();
            }
        }

        return gameProgress;
    }

    /// <summary>
    /// Joins the stage number with the step number padded to two digits. Stage 3 step 5 gives
    /// "305", which becomes 305; stage 12 step 7 gives 1207.
    /// </summary>
    public int GetStageKey(int stageNum, int stepNum)
    {
        return Convert.ToInt32(string.Format("{0}{1:d2}", stageNum, stepNum));
    }
}
