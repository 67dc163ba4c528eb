/*
 * Stand-in for the Unity engine, which no registry serves. It holds only what the project's code
 * uses, and RunFrame and quitRequested for the host (a program or a test) that plays the engine's
 * part: it runs the frames on its own thread until Quit is requested or it stops waiting. It
 * renders nothing and never ends the process.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();

        // Each running coroutine with the real time at which what it last yielded is done.
        static readonly List<KeyValuePair<IEnumerator, TimeSpan>> running = new List<KeyValuePair<IEnumerator, TimeSpan>>();

        /// <summary>
        /// Runs the routine at once up to its first yield; RunFrame takes it on from there.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Step(routine);
        }

        /// <summary>
        /// One frame: each coroutine whose yield is done runs to its next yield or its end. A null
        /// yield is done by the next frame, a WaitForSecondsRealtime once its time has passed.
        /// </summary>
        public static void RunFrame()
        {
            var due = running.FindAll(entry => entry.Value <= clock.Elapsed);
            running.RemoveAll(due.Contains);
            foreach (var entry in due)
            {
                Step(entry.Key);
            }
        }

        static void Step(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                var wait = routine.Current as WaitForSecondsRealtime;
                var seconds = wait == null ? 0 : wait.seconds;
                running.Add(new KeyValuePair<IEnumerator, TimeSpan>(routine, clock.Elapsed + TimeSpan.FromSeconds(seconds)));
            }
        }
    }

    /// <summary>
    /// Counted afresh from each time it is yielded, so one instance may be yielded again and again.
    /// </summary>
    public class WaitForSecondsRealtime
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float time)
        {
            seconds = time;
        }
    }

    public static class Application
    {
        static readonly AssemblyName program = (Assembly.GetEntryAssembly() ?? typeof(Application).Assembly).GetName();

        public static string version => program.Version.ToString();

        /// <summary>
        /// A folder for the program under the user's local application data; the host may point
        /// it elsewhere.
        /// </summary>
        public static string persistentDataPath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), program.Name);

        /// <summary>
        /// Set by Quit. The host ends its frame loop when it reads true, and may clear it.
        /// </summary>
        public static bool quitRequested { get; set; }

        public static void Quit()
        {
            quitRequested = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }
    }
}
