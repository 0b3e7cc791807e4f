// The start: plays the engine's part for the game's scripts. It runs the game's start-up methods,
// registers the scenes (built in code, see Scenes.cs), loads the menu and runs the frame loop at a
// fixed simulated step, taking the player's input as typed commands from standard input (a scripted
// run, -autoplay <role>, plays by itself instead).
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Brasatro.Host
{
    public static class Program
    {
        public const float Step = 1f / 60f;

        public static int Main(string[] args)
        {
            Start();
            // A scripted run (-autoplay <role>) plays by itself; -mute alone still takes commands.
            int i = Array.IndexOf(args, "-autoplay");
            if (i >= 0 && i + 1 < args.Length) RunByItself();
            else Run(Console.In);
            return Engine.ExitCode;
        }

        /// <summary>Runs frames until Application.Quit, paced to the wall clock: the roles meet another
        /// process over a real socket and time their steps in real seconds.</summary>
        static void RunByItself()
        {
            var clock = Stopwatch.StartNew();
            for (long frames = 1; !Engine.QuitRequested; frames++)
            {
                Engine.Frame(Step);
                var ahead = frames * Step - clock.Elapsed.TotalSeconds;
                if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
            }
        }

        /// <summary>Start-up as the engine does it: BeforeSceneLoad methods, the first scene, AfterSceneLoad.</summary>
        public static void Start(string firstScene = Scenes.Menu)
        {
            RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
            Scenes.Register();
            SceneManager.LoadNow(firstScene);
            RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
            // The first frame (Start) comes before any input.
            Engine.Frame(Step);
        }

        /// <summary>The game's start-up methods, found once.</summary>
        static readonly MethodInfo[] Initializers = typeof(Brasatro.Game.Stations.IFlourSource).Assembly.GetTypes()
            .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(m => m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))).ToArray();

        static void RunInitializers(RuntimeInitializeLoadType when)
        {
            foreach (var m in Initializers)
                if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>().loadType == when)
                    m.Invoke(null, null);
        }

        /// <summary>Reads commands until quit, Application.Quit or the end of input.</summary>
        public static void Run(TextReader input)
        {
            string line;
            while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
                Execute(line);
        }

        /// <summary>Runs frames for the given simulated seconds, or until the game quits.</summary>
        public static void Wait(float seconds)
        {
            for (float t = 0f; t < seconds && !Engine.QuitRequested; t += Step) Engine.Frame(Step);
        }

        public static void Execute(string line)
        {
            var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#")) return;
            switch (parts[0])
            {
                case "wait" when parts.Length > 1: Wait(Number(parts[1])); break;
                case "quit": Application.Quit(); break;
                case "press" when parts.Length > 1: HostInput.Hold(parts[1], 0f); break;
                case "hold" when parts.Length > 2: HostInput.Hold(parts[1], Number(parts[2])); break;
                case "look" when parts.Length > 2: HostInput.Look(Number(parts[1]), Number(parts[2])); break;
                case "scroll" when parts.Length > 1: HostInput.Scroll(Number(parts[1])); break;
                case "click" when parts.Length > 1: HostInput.Click(parts[1]); break;
                case "type" when parts.Length > 2: HostInput.Type(parts[1], parts[2]); break;
                case "screen": HostInput.PrintScreen(); break;
                default: Console.WriteLine("? unknown command: " + line.Trim()); break;
            }
        }

        internal static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    }
}
