using System.Collections.Generic;

namespace ECalendarClassLibrary.Model
{
    /// <summary>
    /// 生日
    /// </summary>
    public class BirthdayData
    {
        /// <summary>
        /// 联系人
        /// </summary>
        public List<People> peoples { get; set; }
    }
}
