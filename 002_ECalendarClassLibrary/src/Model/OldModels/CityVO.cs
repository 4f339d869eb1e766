/*
 * Plain row shape with the same columns as FenbedorCity but no LINQ to SQL mapping.
 */
namespace ECalendarClassLibrary.Model.OldModels
{
    public class CityVO
    {
        public int id { get; set; }
        public string cityName { get; set; }
        public string cityKey { get; set; }
        public int districtId { get; set; }
        public int sort { get; set; }
        public int isHotCity { get; set; }
    }
}
