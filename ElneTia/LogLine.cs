/*
 * Mutable holder for the text of a single log line in Content.
 */
namespace ElneTia
{
    public class LogLine
    {
        public string Content
        {
            get; set;
        }
    }
}
