using System.Collections.Generic;

namespace ECalendarClassLibrary.Model
{
    /// <summary>
    /// 纪念日
    /// </summary>
    public class AnniversaryData
    {
        /// <summary>
        /// 联系人
        /// </summary>
        public List<People> peoples { get; set; }
        /// <summary>
        /// 地点
        /// </summary>
        public Place place { get; set; }
    }
}
