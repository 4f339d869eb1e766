using System.Collections.Generic;

namespace ECalendarClassLibrary.Model
{
    /// <summary>
    /// 日程
    /// </summary>
    public class ScheduleData
    {
        /// <summary>
        /// 联系人
        /// </summary>
        public List<People> peoples { get; set; }
        /// <summary>
        /// 地点
        /// </summary>
        public Place place { get; set; }
        /// <summary>
        /// 是否短信提醒
        /// </summary>
        public bool isSmsNotice { get; set; }
        /// <summary>
        /// 背景颜色
        /// </summary>
        public string color { get; set; }
        /// <summary>
        /// 日期
        /// </summary>
        public NDate nDate { get; set; }
        /// <summary>
        /// 是否全天任务
        /// </summary>
        public bool isAllDayTask { get; set; }
    }
}
