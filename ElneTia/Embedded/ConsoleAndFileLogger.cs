/*
 * Echoes each log line to the console as "tag: trimmed line" and then passes the same lines,
 * untrimmed, to the base FileLogger.
 */
using System;
using System.Collections.Generic;
using ElneTia.Client.Services;
using ElneTia.Interfaces;

namespace ElneTia.Embedded
{
    public class ConsoleAndFileLogger : FileLogger
    {
        public ConsoleAndFileLogger(IFileStore fileStore) : base(fileStore)
        {
        }

        public override void WriteLines(IEnumerable<string> lines, string tag, bool? indexWithLogEntries = null)
        {
            foreach (var line in lines)
            {
                Console.WriteLine($"{tag}: {line?.Trim()}");
            }
            // The sequence is enumerated here and again by the base, so a lazy sequence is
            // evaluated twice.
            base.WriteLines(lines, tag, indexWithLogEntries);
        }
    }
}
