/*
 * Sync progress events and the ProgressInfo value they carry.
 */
using ElneTia.Client.Interfaces.Events;

namespace ElneTia.Client.Interfaces.Events
{
    public class SyncProgressEvent : Event<ProgressInfo>
    {
        public SyncProgressEvent(ProgressInfo item) : base(item)
        {
        }
    }

    /// <summary>
    /// Adds only a type argument, so it is still a SyncProgressEvent.
    /// </summary>
    public class SyncProgressEvent<TEntity> : SyncProgressEvent
    {
        public SyncProgressEvent(ProgressInfo item) : base(item)
        {
        }
    }

    public struct ProgressInfo
    {
        public readonly int Complete;
        public readonly string Message;
        public readonly int Total;

        public ProgressInfo(int complete, int total, string message = null)
        {
            Complete = complete;
            Message = message;
            Total = total;
            inProgress = null;
        }

        /// <summary>
        /// ProgressInfo is a struct, so setting this on a copy leaves the original unchanged.
        /// </summary>
        public int? InProgress
        {
            get { return inProgress; }
            set { inProgress = value; }
        }

        /// <summary>
        /// A fraction, not a percent: 3 of 12 gives 0.25, and a zero Total reports 1.
        /// </summary>
        public double Percentage => Total != 0 ? (double)Complete / Total : 1;
        public int? inProgress;
    }
}
