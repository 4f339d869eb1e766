/*
 * Reads dream entries and province, district and city records through one LINQ to SQL data context
 * that the constructor opens, turning each query into a list or a single record. Provinces,
 * districts and cities are fetched level by level, each by the parent's id.
 */
using System.Collections.Generic;
using System.Linq;
using ECalendarClassLibrary.Model;
using System.Data.Linq.Mapping;
using System.Data.Linq;

namespace ECalendarClassLibrary.Service
{
    public class FenbedorDataService
    {
        /// <summary>
        /// Created once per service and shared by every query method below.
        /// </summary>
        FenbedorDataContext context; 

        public FenbedorDataService()
        {
            context = new FenbedorDataContext(FenbedorDataContext.DBConnectionString);  
        }

        public List<FenbedorDream> GetDreamList(int step, int pID)
        {
            // Both step and parentId must match; no match gives an empty list.
            return context.FenbedorDreams.Where(w => w.step == step && w.parentId == pID).ToList();
        }

        public List<FenbedorProvince> GetProvinceList()
        {
            return context.FenbedorProvinces.OrderByDescending(o => o.sort).ToList();
        }

        public List<FenbedorCity> GetHotCityList()
        {
            // Keeps cities whose isHotCity is above zero, highest value first, so that value
            // serves as a rank.
            return context.FenbedorCities.Where(w => w.isHotCity > 0).OrderByDescending(o => o.isHotCity).ToList();
        }

        public List<FenbedorDistrict> GetDistrictList(int proId)
        {
            return context.FenbedorDistricts.Where(w => w.proId == proId).OrderBy(o => o.districtKey).ToList();
        }

        public List<FenbedorCity> GetCityList(int districtId)
        {
            return context.FenbedorCities.Where(w => w.districtId == districtId).OrderBy(o => o.cityKey).ToList();
        }

        public FenbedorCity GetCityItem(string cityKey)
        {
            // Returns null when no city has this key.
            return context.FenbedorCities.Where(w => w.cityKey == cityKey).FirstOrDefault();
        }

        public FenbedorCity GetCityItemByName(string cityName)
        {
            // Matches the exact name; with duplicate names, one arbitrary match is returned.
            return context.FenbedorCities.Where(w => w.cityName == cityName).FirstOrDefault();
        }
    }
}
