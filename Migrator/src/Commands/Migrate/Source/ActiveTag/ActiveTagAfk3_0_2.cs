/*
 * Plain settable data shapes for last-used tags and notes for pomodoro work and break periods and
 * for the stopwatch, plus named timer durations.
 */
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    public class SourceLastPomodoroTag
    {
        public string[] LastWorkTags { get; set; }

        public string LastWorkNotes { get; set; }

        public string[] LastBreakTags { get; set; }

        public string LastBreakNotes { get; set; }
    }

    public class SourceLastStopwatchTag
    {
        public string[] LastTags { get; set; }

        public string LastNotes { get; set; }
    }

    public class SourceLastTimerDurations
    {
        /// <summary>
        /// Durations are kept as a list of key/value entries, so nothing here stops the same key
        /// appearing twice.
        /// </summary>
        public List<SourceLastDurationKeyValuePair> LastTimerDurationList { get; set; }
    }

    public class SourceLastDurationKeyValuePair
    {
        public string Key { get; set; }

        public System.TimeSpan Value { get; set; }
    }
}
