/*
 * Plain data holder for IExtendInterval: a start, a duration, and two flags named Applied and
 * Undo, with no logic of its own.
 */
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Client.Domain
{
    [Preserve(AllMembers = true)]
    public class ExtendInterval : IExtendInterval
    {
        #region properties

        public int Start { get; set; }

        public int Duration { get; set; }

        public bool Applied { get; set; }

        public bool Undo { get; set; }

        #endregion properties
    }
}
