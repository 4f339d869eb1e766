/*
 * Maps the district table behind FenbedorDataContext.FenbedorDistricts. TableName and the KEY_
 * strings copy the names in the attributes by hand, so a renamed column needs its KEY_ string
 * changed to match.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace ECalendarClassLibrary.Model
{
    [Table(Name = "district")]
    public class FenbedorDistrict
    {
        public static string TableName = "district";

        public static string KEY_id = "id";
        public static string KEY_districtName = "districtName";
        public static string KEY_districtKey = "districtKey";
        public static string KEY_proId = "proId";
        public static string KEY_sort = "sort";

        [Column(IsPrimaryKey = true)]
        public int id { get; set; }
        [Column]
        public string districtName { get; set; }
        [Column]
        public string districtKey { get; set; }
        [Column]
        public int proId { get; set; }
        [Column]
        public int sort { get; set; }
    }
}
