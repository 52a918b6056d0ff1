/*
 * Key/value setting stored as a row. Because the string Id is the primary key, each key holds at
 * most one value.
 */
using SQLite;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Client.Domain
{
    [Preserve(AllMembers = true)]
    public class GlobalSetting : IEntity<string>
    {
        #region properties

        [PrimaryKey]
        public string Id { get; set; }

        public string Value { get; set; }

        #endregion properties
    }
}
