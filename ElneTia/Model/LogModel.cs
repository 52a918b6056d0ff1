namespace ElneTia.Model
{
    using System;

    /// <summary>
    /// The log model.
    /// </summary>
    public class LogModel
    {
        /// <summary>
        /// The member Id.
        /// </summary>
        public int MemberId { get; set; }

        /// <summary>
        /// The Logger.
        /// </summary>
        public string Logger { get; set; }

        /// <summary>
        /// The log message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// The name of the log?
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The stack trace.
        /// </summary>
        public string StackTrace { get; set; }

        /// <summary>
        /// The log type.
        /// </summary>
        public string Type { get; set; }
    }
}
