using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.DotNetCommons
{
    public class PerfTimer
    {
        private static Dictionary<string, DateTime> _StartTimes = 
            new Dictionary<string, DateTime>();

        /// <summary>
        /// Will auto create lists after being accessed once
        /// </summary>
        private static AutoAddDictionary<string, IList<double>> _Durations =
            new AutoAddDictionary<string, IList<double>>(() => new List<double>(), null);

        /// <summary>
        /// Start a timer running
        /// </summary>
        /// <param name="key">aribrary key that names timer</param>
        public static void Start(string key)
        {
            // While disabled, nothing is recorded. If timing is enabled between Start and Stop,
            // the Stop has no start time for its key.
            if (!IsEnabled) return;

            _StartTimes[key] = DateTime.Now;
            if (PrintStarts)
            {
                Console.WriteLine("Start: {0}", key);
            }
        }

        /// <summary>
        /// Stop a timer running; accumulates duration into
        /// duration log
        /// </summary>
        /// <param name="key">key that names timer</param>
        public static void Stop(string key)
        {
            if (!IsEnabled) return;

            // Throws KeyNotFoundException if Start was never called for this key. The start time
            // is kept, so a second Stop measures from the same start.
            DateTime start = _StartTimes[key];
            // Uses wall-clock time. A start at 10:00:00.000 and a stop at 10:00:01.250 give 1.25
            // seconds.
            double duration = (DateTime.Now - start).TotalSeconds;
            if (PrintStops)
            {
                Console.WriteLine("Stop:  {0}: {1:f3}", key, duration);
            }
            // The list is created on first access, and each Stop appends to it. Three Start/Stop
            // pairs on one key leave three entries.
            _Durations[key].Add(duration);
        }

        public static void Clear()
        {
            _StartTimes.Clear();
            // Start times are cleared too, so a Stop after Clear fails for timers that were
            // running.
            _Durations.Clear();
        }

        public static void PrintDurations()
        {
            PrintDurations(Console.Out);
        }

        public static void PrintDurations(System.IO.TextWriter writer)
        {
            writer.WriteLine("Performance durations (seconds):");
            foreach (KeyValuePair<string, IList<double>> kvp in _Durations)
            {
                string key = kvp.Key;
                IList<double> durations = kvp.Value;

                if (durations.Count > 0)
                {
                    writer.WriteLine("  {0}: {1:f3}", key, durations[0]);
                }

                // Later durations are indented by the key's width. For key "load" with 1.2 and
                // 0.5, the output is "  load: 1.200" and then "        0.500", with the values
                // aligned.
                if (durations.Count > 1)
                {
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < key.Length; i++)
                    {
                        sb.Append(" ");
                    }
                    string dupKeyName = sb.ToString();

                    for (int i = 1; i < durations.Count; i++)
                    {
                        writer.WriteLine("  {0}  {1:f3}", dupKeyName, durations[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Auto enable/disable of performance timers
        /// by the app, not the developer
        /// </summary>
        public static bool IsEnabled { get; set; }

        /// <summary>
        /// Should we echo timer starts to console
        /// </summary>
        public static bool PrintStarts { get; set; }
        /// <summary>
        /// Should we echo timer stops to console
        /// </summary>
        public static bool PrintStops { get; set; }

        /// <summary>
        /// Get a copy of all recorded dirations
        /// </summary>
        /// <returns></returns>
        public static IDictionary<string, IList<double>> GetDurations()
        {
            // The dictionary is new, but the lists are the live ones, so later Stops appear in the
            // returned lists.
            return new Dictionary<string, IList<double>>(_Durations);
        }
    }
}
