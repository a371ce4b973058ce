// The start: loads Head and runs frames while it reads the player's commands from standard input, one a line.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// Main sends each input line to Run and writes its answer. Run is public, so code that has no
    /// standard input can drive the same commands through it.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // An optional first argument says where PlayerPrefs are kept; with none,
            // PlayerPrefs.FilePath is left as it is.
            if (args.Length > 0)
            {
                PlayerPrefs.FilePath = args[0];
            }
            // Registering comes first so that Head, Title and MainScene have builders before the
            // first load asks for Head.
            Scenes.Register();
            Engine.LoadScene("Head");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Blank lines are skipped: Run would find no first word, words[0] would throw, and
                // the answer would be "cannot read: ".
                if (line.Trim().Length > 0)
                {
                    Console.Write(Run(line));
                }
            }
            // As the engine does when the app quits.
            PlayerPrefs.Save();
        }

        /// <summary>Carries out one command; answers what it prints.</summary>
        public static string Run(string line)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // The invariant culture makes "0.5" parse the same whatever the machine's locale.
            var inv = CultureInfo.InvariantCulture;
            try
            {
                switch (words[0])
                {
                    case "touch":
                        Input.SetTouch(new Vector2(float.Parse(words[1], inv), float.Parse(words[2], inv)));
                        // Touch and release each advance exactly one frame, so the game sees the
                        // new touch state before the next command.
                        Engine.Step();
                        return "";
                    case "release":
                        Input.ReleaseTouch();
                        Engine.Step();
                        return "";
                    case "wait":
                        Engine.Run(float.Parse(words[1], inv));
                        return "";
                    case "pause":
                    case "resume":
                        Engine.SendApplicationPause(words[0] == "pause");
                        return "";
                    case "show":
                        return Engine.DumpScreen();
                    case "call":
                        return Call(words[1], words.Skip(2).ToArray());
                }
            }
            catch (TargetInvocationException e)
            {
                return $"Error: {e.InnerException}\n";
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is InvalidCastException
                || e is ArgumentOutOfRangeException || e is OverflowException)
            {
            }
            // Unknown commands, missing arguments and unparsable numbers all end here. For
            // example, "wait" alone makes words[1] throw IndexOutOfRangeException.
            return $"cannot read: {line.Trim()}\n";
        }

        // As a UI button's onClick does: a public method of the scene's component of that type.
        static string Call(string target, string[] args)
        {
            // Type and method split at the last dot: "Title.OnClickedAgreementOKButton" gives
            // Title and OnClickedAgreementOKButton. With no dot, dot is -1 and Substring(0, -1)
            // throws ArgumentOutOfRangeException, so "call StartGame" reads as "cannot read".
            int dot = target.LastIndexOf('.');
            var type = typeof(GameMaster).Assembly.GetType(target.Substring(0, dot)) ?? throw new FormatException();
            // This picks the first public instance method with that name and as many parameters as
            // there are arguments, so overloads are told apart only by their count.
            var method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == target.Substring(dot + 1) && m.GetParameters().Length == args.Length)
                ?? throw new FormatException();
            var component = UnityEngine.Object.FindObjectOfType(type);
            if (!component)
            {
                return $"no {type.Name} in this scene\n";
            }
            // Each argument string is converted to its parameter's type. A bad number throws
            // FormatException or OverflowException, and an enum parameter throws
            // InvalidCastException; each of these ends as "cannot read".
            var values = method.GetParameters()
                .Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
            method.Invoke(component, values);
            return "";
        }
    }
}
