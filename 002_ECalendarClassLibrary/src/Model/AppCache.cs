/*
 * LINQ to SQL entity for the AppCaches table in userDB.sdf: one string-keyed row with an NText
 * value and an update time.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;

namespace ECalendarClassLibrary.Model
{
    [Table(Name = "AppCaches")]
    public class AppCache
    {
        private string _Value = "";

        /// <summary>
        /// Key
        /// </summary>
        [Column(IsPrimaryKey = true)]
        public string Key { get; set; }

        /// <summary>
        /// Value
        /// </summary>
        [Column(DbType = "NText", UpdateCheck = UpdateCheck.Never)]
        public string Value
        {
            get { return _Value; }
            // Null is ignored, so Value stays "" or keeps its last non-null string.
            set { if (value != null) { _Value = value; } }
        }

        [Column]
        public DateTime UpdateTime { get; set; }
    }
}
