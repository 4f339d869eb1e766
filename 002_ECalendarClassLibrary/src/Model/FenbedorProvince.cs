/*
 * Maps the prov table: an integer key, a name and a sort value. The KEY_ strings repeat the column
 * names.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace ECalendarClassLibrary.Model
{
    [Table(Name = "prov")]
    public class FenbedorProvince
    {
        public static string TableName = "prov";

        public static string KEY_id = "id";
        public static string KEY_ProvName = "ProvName";
        public static string KEY_sort = "sort";

        [Column(IsPrimaryKey = true)]
        public int id { get; set; }
        [Column]
        public string ProvName { get; set; }
        [Column]
        public int sort { get; set; }
    }
}
