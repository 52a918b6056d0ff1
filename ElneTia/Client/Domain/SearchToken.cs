/*
 * Stored search term with its category and last-used time, under a database-assigned id.
 */
using System;
using SQLite;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Client.Domain
{
    [Preserve(AllMembers = true)]
    public class SearchToken : IEntity<int>
    {
        #region properties

        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Category (order 0) and Value (order 1) share idx_SearchToken_Category, so lookups by
        /// category, or by category and value together, can use that index.
        /// </summary>
        [Indexed(Name = "idx_SearchToken_Category", Order = 0, Unique = false)]
        public string Category { get; set; }

        /// <summary>
        /// Time the token was last used.
        /// </summary>
        public DateTime Used { get; set; }

        [Indexed(Name = "idx_SearchToken_Category", Order = 1, Unique = true)]
        public string Value { get; set; }

        #endregion properties
    }
}
