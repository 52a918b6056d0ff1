/*
 * Per-device, per-member row with a single flag, HasProFlywheel, stored under a database-assigned
 * id.
 */
using SQLite;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Client.Domain
{
    [Preserve(AllMembers = true)]
    public class InrideSettings : IEntity<int>
    {
        #region properties

        /// <summary>
        /// With AutoIncrement, SQLite assigns the id on insert, so new objects can leave it at 0.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public int DeviceId { get; set; }

        public int MemberId { get; set; }

        public bool HasProFlywheel { get; set; }

        #endregion properties
    }
}
