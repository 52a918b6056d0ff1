/*
 * Team row with a name, description and privacy flag.
 */
using SQLite;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Client.Domain
{
    [Preserve(AllMembers = true)]
    public class Team : IEntity<int>
    {
        #region properties

        /// <summary>
        /// Without AutoIncrement the caller must set Id before insert.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsPrivate { get; set; }

        #endregion properties
    }
}
