/*
 * Row holding a block of content text under an integer id, with an update time and a ToString that
 * prints all three values.
 */
using System;
using SQLite;
using ElneTia.Interfaces;

namespace ElneTia.Client.Domain
{
    public class DynamicContent : IEntity<int>, IUpdatable
    {
        #region properties

        [PrimaryKey]
        public int Id { get; set; }

        public string Content { get; set; }

        public DateTime Updated { get; set; }

        #endregion properties

        #region methods

        public override string ToString()
        {
            // Content is printed in full, so long content produces a long string.
            return $"Id: {Id}, Content:{Content}, Updated {Updated}";
        }

        #endregion methods
    }
}
