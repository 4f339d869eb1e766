/*
 * Maps the city reference table and defines the LINQ to SQL context over etouch_ecalendar.sdf,
 * which exposes the city, district, dream, huangli and province tables. TableName and the KEY_
 * strings only repeat the table and column names given in the attributes. Renaming a column
 * therefore means changing both the property and its string.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace ECalendarClassLibrary.Model
{
    /// <summary>
    /// Mapped by LINQ to SQL to the "city" table in the database behind FenbedorDataContext.
    /// </summary>
    [Table(Name = "city")]
    public class FenbedorCity
    {
        public static string TableName = "city";

        public static string KEY_id = "id";
        public static string KEY_cityName = "cityName";
        public static string KEY_cityKey = "cityKey";
        public static string KEY_districtId = "districtId";
        public static string KEY_sort = "sort";
        public static string KEY_isHotCity = "isHotCity";

        [Column(IsPrimaryKey = true)]
        public int id { get; set; }
        [Column]
        public string cityName { get; set; }
        [Column]
        public string cityKey { get; set; }
        [Column]
        public int districtId { get; set; }
        [Column]
        public int sort { get; set; }
        [Column]
        public int isHotCity { get; set; }
    }
}

namespace ECalendarClassLibrary.Model
{
    public class FenbedorDataContext : DataContext
    {
        /// <summary>
        /// The isostore: prefix places the .sdf file in the app's isolated storage; pass this
        /// string to the constructor.
        /// </summary>
        public static string DBConnectionString = "Data Source=isostore:/etouch_ecalendar.sdf";
        public FenbedorDataContext(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// LINQ to SQL fills these Table fields when the context is constructed.
        /// </summary>
        public Table<FenbedorCity> FenbedorCities;
        public Table<FenbedorDistrict> FenbedorDistricts;
        public Table<FenbedorDream> FenbedorDreams;
        public Table<FenbedorHuangli> FenbedorHuanglis;
        public Table<FenbedorProvince> FenbedorProvinces;
    }
}
