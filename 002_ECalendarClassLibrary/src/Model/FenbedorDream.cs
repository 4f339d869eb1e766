/*
 * Maps the dream table behind FenbedorDataContext.FenbedorDreams, keyed by an integer id.
 * TableName and the KEY_ strings are hand-kept copies of the mapped table and column names.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace ECalendarClassLibrary.Model
{
    [Table(Name = "dream")]
    public class FenbedorDream
    {
        public static string TableName = "dream";

        public static string KEY_id = "id";
        public static string KEY_step = "step";
        public static string KEY_name = "name";
        public static string KEY_parentId = "parentId";
        public static string KEY_sort = "sort";

        [Column(IsPrimaryKey = true)]
        public int id { get; set; }
        [Column]
        public int step { get; set; }
        [Column]
        public string name { get; set; }
        [Column]
        public int parentId { get; set; }
        [Column]
        public int sort { get; set; }
    }
}
