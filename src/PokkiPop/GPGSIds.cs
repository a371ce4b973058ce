/*
 * Holds named string constants for achievement, leaderboard and event identifiers, so other code
 * can refer to them by name instead of repeating literals. The class has no methods or state. Each
 * member is a compile-time const, so its value is copied into each calling assembly when that
 * assembly is compiled, and a changed value takes effect only after callers are rebuilt.
 */
using UnityEngine;

namespace PokkiPop
{
        public static class GPGSIds {
                public const string achievement_time_mode_score_5000 = "ACHIEVEMENT_ID_TIME_MODE_SCORE_5000";
                public const string achievement_15_chapter_clear = "ACHIEVEMENT_ID_15_CHAPTER_CLEAR";
                /// <summary>
                /// This is the only event identifier here; the rest are achievements or
                /// leaderboards.
                /// </summary>
                public const string event_event1 = "EVENT_ID_EVENT1";
                /// <summary>
                /// Names and values differ in spelling: this name reads rescure and 50000pokki,
                /// while its value reads RESCUE_50000.
                /// </summary>
                public const string achievement_rescure_50000pokki = "ACHIEVEMENT_ID_RESCUE_50000";
                public const string achievement_move_mode_score5000 = "ACHIEVEMENT_ID_MOVE_MODE_SCORE_5000";
                public const string leaderboard_time_mode = "LEADERBOARD_ID_TIME_MODE";
                public const string achievement_rescure_10000pokki = "ACHIEVEMENT_ID_RESCUE_10000";
                public const string achievement_move_mode_open = "ACHIEVEMENT_ID_MOVE_MODE_OPEN";
                public const string achievement_time_mode_open = "ACHIEVEMENT_ID_TIME_MODE_OPEN";
                /// <summary>
                /// Renaming this constant to match its value would break every reference that uses
                /// the current name.
                /// </summary>
                public const string leaderboard_ievel = "LEADERBOARD_ID_LEVEL";
                public const string achievement_10_chapter_clear = "ACHIEVEMENT_ID_10_CHAPTER_CLEAR";
                public const string achievement_rescure_5000_pokki = "ACHIEVEMENT_ID_RESCUE_5000";
                public const string achievement_rush_mode_lv10 = "ACHIEVEMENT_ID_RUSH_MODE_LV10";
                public const string leaderboard_link_mode = "LEADERBOARD_ID_LINK_MODE";
                public const string achievement_rescure_100_pokki = "ACHIEVEMENT_ID_RESCUE_100";
                public const string achievement_rescure_1000_pokki = "ACHIEVEMENT_ID_RESCUE_1000";
                public const string achievement_1_chapter_clear = "ACHIEVEMENT_ID_1_CHAPTER_CLEAR";
                public const string leaderboard_move_mode = "LEADERBOARD_ID_MOVE_MODE";
                public const string leaderboard_rush_mode = "LEADERBOARD_ID_RUSH_MODE";
                public const string leaderboard_combo_mode = "LEADERBOARD_ID_COMBO_MODE";
                public const string achievement_5_chapter_clear = "ACHIEVEMENT_ID_5_CHAPTER_CLEAR";
                public const string achievement_rush_mode_open = "ACHIEVEMENT_ID_RUSH_MODE_OPEN";
                public const string achievement_rescure_500_pokki = "ACHIEVEMENT_ID_RESCUE_500";
                public const string achievement_20_chapter_clear = "ACHIEVEMENT_ID_20_CHAPTER_CLEAR";
        }
}
