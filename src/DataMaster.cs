/*
 * Shared game enums. Members named End give counts that size arrays, so only BallType's five
 * colours before End get per-colour slots; LimitType and GoalType names are parsed from table text
 * exactly as written.
 */
namespace DataMaster
{
    public enum BallType { Yellow, Green, Red, Puple, Blue, End, Bomb, Boss, Rock, Drop, Link, UFO, BigBoss, Over }

    public enum BombType { BombS, BombM, BombL, End }

    public enum ItemType { Hammer, Rainbow, Pallette, Bomb, End }

    public enum GoalType { Star, Special, Score, Boss, Rock, Jelly, Drop, UFO, Over, Combo, ClearAllStar }

    public enum LimitType { Time, Turn }

    public enum RankGameType { Turn, Time, Survive, Over, Combo, End }

    public enum LanguageType { English, Korean, ChineseSm, ChineseTr, Japanese, Spanish, Portuguese, Russian, Italian, German, French, Indonesian, Thai, Arabic, Vietnamese }
}

namespace PelneLor
{
    public enum KillEffectType { Good, Amazing, Perfect }
}
