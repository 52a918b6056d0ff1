using System;
using System.Linq;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Client.Services.Persistors
{
    // ReSharper disable once UnusedMember.Global (instantiated via reflection)
    [Preserve(AllMembers = true)]
    public class LogLinePersistor : IFilePersistor<LogLine>
    {
        object IFilePersistor.Read(string data)
        {
            return Read(data);
        }

        /// <summary>
        /// Only Content is stored; any other LogLine state is lost on a round trip.
        /// </summary>
        public string Write(LogLine entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            return entity.Content + Environment.NewLine;
        }

        public LogLine Read(string data)
        {
            // Null and empty input both throw, because an empty line has no content to keep.
            if (String.IsNullOrEmpty(data))
                throw new ArgumentNullException("data");
            var logLine = new LogLine();
            // Format is like "2017-08-24 16:16:59.252	Logging using level Debug"
            // To account for old formats, strip out everything before \t, if it exists
            logLine.Content = (data.Contains("\t") ? data.Split('\t')[1] : data).Trim();
            return logLine;
        }
    }
}
