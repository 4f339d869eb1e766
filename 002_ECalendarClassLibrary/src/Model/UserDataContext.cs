using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace ECalendarClassLibrary.Model
{
    /// <summary>
    /// LINQ to SQL context over the user's own data: categories, contents, city weather and cache.
    /// </summary>
    public class UserDataContext : DataContext
    {
        /// <summary>
        /// A separate file from etouch_ecalendar.sdf, so user data and reference tables are stored
        /// apart.
        /// </summary>
        public static string DBConnectionString = "Data Source=isostore:/userDB.sdf";
        public UserDataContext(string connectionString)
            : base(connectionString)
        {
        }

        public Table<CategoryItem> Categories;
        public Table<CityWeatherItem> CityWeathers;
        public Table<ContentItem> Contents;
        public Table<AppCache> AppCaches;
    }
}
