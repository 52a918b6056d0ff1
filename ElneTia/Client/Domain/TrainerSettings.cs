/*
 * Per-device, per-member trainer setting: a mode string, a PowerMatch value and an integer offset,
 * stored under a database-assigned id.
 */
using SQLite;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Client.Domain
{
    [Preserve(AllMembers = true)]
    public class TrainerSettings : IEntity<int>
    {
        #region properties

        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public int DeviceId { get; set; }

        public int MemberId { get; set; }

        public string Mode { get; set; }

        /// <summary>
        /// The enum is stored in its underlying numeric form by sqlite-net.
        /// </summary>
        public PowerMatch PowerMatch { get; set; }

        public int Offset { get; set; }

        #endregion properties
    }
}
