// Drives the game as a player does, through the start's own scenes and commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives one shared engine and one prefs file, so the tests in this assembly run one at a time.
/// </summary>
public static class Game
{
    static bool registered;

    // A fresh start in the given scene, with empty PlayerPrefs.
    public static void Load(string scene = "MainScene")
    {
        Engine.Reset();
        // Prefs live in a file under the temp folder, and DeleteAll empties it on every load, so
        // no test sees another's saved stars, gold or items.
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "PokkiPopTests.prefs");
        PlayerPrefs.DeleteAll();
        // Scenes are registered once per process; every later Load reuses them.
        if (!registered)
        {
            Scenes.Register();
            registered = true;
        }
        Engine.LoadScene(scene);
        // One step lets the scene's start code run before any command is given.
        Engine.Step();
    }

    // Runs the player's commands, one a line; answers what they print.
    public static string Do(string commands) => string.Concat(commands.Split('\n').Select(Program.Run));

    // Chooses a stage and starts it, as the stage popup's start button does.
    public static void Start(int stage, int step, float wait = 3f)
    {
        Load();
        Do($"call PlayerInfoManager.InitStageInfo {stage} {step}\ncall GameMaster.StartGame\nwait {wait}");
    }

    public static string Screen => Engine.DumpScreen();

    // The text that an active Text of that name shows, or null when none is shown.
    public static string Text(string name)
    {
        // Multiline lets ^ and $ match each line of the dump; the escape makes brackets in names
        // like textBallCounts[0] match literally.
        var m = Regex.Match(Screen, "^Text " + Regex.Escape(name) + ": (.*)$", RegexOptions.Multiline);
        return m.Success ? m.Groups[1].Value : null;
    }

    /// <summary>
    /// Dead balls stay in the scene for a while, so they are filtered out.
    /// </summary>
    public static List<Ball> Balls => UnityEngine.Object.FindObjectsOfType<Ball>().Where(b => !b.IsDead).ToList();

    // Touching balls of one colour, linked one after another, as long as the board allows up to n: from a start
    // that passes the check (else any plain ball) on through plain balls (no jelly).
    public static List<Ball> FindLink(int n = 3, Func<Ball, bool> start = null)
    {
        // Balls born after the 100th may take a spot that another ball holds: a start has its spot alone, and a
        // link goes through the first ball of a spot.
        var all = Balls;
        // Two balls closer than 0.1 count as holding the same spot.
        Func<Ball, Func<Ball, bool>, bool> shared = (b, with) => all.Any(o => o != b && with(o)
            && Vector2.Distance(o.transform.position, b.transform.position) < 0.1f);
        // Only types below 5 take part, and a ball that shares its spot with an earlier ball in
        // the list is left out.
        var colours = all.Where(b => (int)b.BallType < 5 && !shared(b, o => all.IndexOf(o) < all.IndexOf(b))).ToList();
        var plain = colours.Where(b => b.Hp == 0).ToList();
        List<Ball> best = new List<Ball>();
        foreach (var first in colours.Where(b => (start ?? (s => s.Hp == 0))(b) && !shared(b, o => true)))
        {
            var path = Extend(new List<Ball> { first }, plain, n);
            if (path.Count > best.Count)
            {
                best = path;
            }
            // The first start that reaches n wins; otherwise the longest path found is kept.
            if (best.Count >= n)
            {
                break;
            }
        }
        return best;
    }

    static List<Ball> Extend(List<Ball> path, List<Ball> balls, int n)
    {
        // Depth-first search that stops as soon as a path holds n balls.
        if (path.Count >= n)
        {
            return path;
        }
        var best = path;
        var last = path[path.Count - 1];
        // Within 1.3 in local position counts as touching.
        foreach (var next in balls.Where(b => b.BallType == last.BallType && !path.Contains(b)
            && Vector2.Distance(b.transform.localPosition, last.transform.localPosition) <= 1.3f))
        {
            var longer = Extend(path.Append(next).ToList(), balls, n);
            if (longer.Count > best.Count)
            {
                best = longer;
            }
            if (best.Count >= n)
            {
                break;
            }
        }
        return best;
    }

    // Drags over the balls in order and lets go, then waits for the board to settle.
    public static void Link(IEnumerable<Ball> balls, float wait = 2f)
    {
        foreach (var ball in balls.ToList())
        {
            var p = ball.transform.position;
            // Invariant formatting keeps a dot as the decimal mark whatever the culture, so the
            // command parses.
            Do(FormattableString.Invariant($"touch {p.x} {p.y}"));
        }
        Do($"release\nwait {wait}");
    }

    /// <summary>
    /// Reads a field by reflection, private ones included; a wrong name makes GetField return null
    /// and the call throw.
    /// </summary>
    public static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(target);
}
