/*
 * Prefixes every log tag with the calling managed thread id, so tag "Net" written from thread 5
 * reaches the base logger as "(Thread 5)\tNet".
 */
using System.Collections.Generic;
using ElneTia.Interfaces;

namespace ElneTia.Client.Services
{
    public class FileLogger : ElneTia.FileLogger
    {
        public FileLogger(IFileStore fileStore) : base(fileStore)
        {
        }

        public override void WriteLines(IEnumerable<string> lines, string tag, bool? indexWithLogEntries = null)
        {
            base.WriteLines(lines, $"(Thread {System.Threading.Thread.CurrentThread.ManagedThreadId})\t{tag}", indexWithLogEntries);
        }
    }
}
