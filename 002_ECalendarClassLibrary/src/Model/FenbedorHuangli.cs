/*
 * Maps the huangli2012 table. No column is marked as primary key, so LINQ to SQL can query these
 * rows but cannot insert, update or delete them.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace ECalendarClassLibrary.Model
{
    [Table(Name = "huangli2012")]
    public class FenbedorHuangli
    {
        public static string TableName = "huangli2012";

        public static string KEY_jx = "jx";
        public static string KEY_gz = "gz";
        public static string KEY_ji = "ji";
        public static string KEY_yi = "yi";

        [Column]
        public int jx { get; set; }
        [Column]
        public int gz { get; set; }
        [Column]
        public string ji { get; set; }
        [Column]
        public string yi { get; set; }
    }
}
