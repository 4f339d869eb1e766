/*
 * Holds one calendar entry's data for display. Plain settable fields carry its timing, category
 * and reminder state. Read-only properties turn those fields into strings a view binds to: a
 * shortened title, a marker color, a time color and a visibility value. The derived properties are
 * computed on every read, so they reflect whatever title, catId, leftDaysCompare and isRing hold
 * at that moment. No property raises change notifications.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using ECalendarClassLibrary.Helper;

namespace ECalendarClassLibrary.ViewModel
{
    /// <summary>
    /// 数据的 ViewModel
    /// </summary>
    public class ContentViewModel
    {
        
        public int id { get; set; }
        public long catId { get; set; }
        public int cycle { get; set; }
        public int lineType { get; set; }
        public int advance { get; set; }
        public string title { get; set; }
        public string content { get; set; }
        /// <summary>
        /// Titles of at most 21 characters come back unchanged. Longer ones keep their first 21
        /// characters and gain "...", so a 30-character title shows as 24 characters. A null or
        /// empty title gives an empty string.
        /// </summary>
        public string titleAlias
        {
            get
            {
                if (!string.IsNullOrEmpty(title))
                {
                    if (title.Length <= 21)
                    {
                        return title;
                    }
                    else
                    {
                        return title.Substring(0, 21) + "...";
                    }
                }
                return "";
            }
        }
        public int reachYear { get; set; }
        public int reachMonth { get; set; }
        public int reachDay { get; set; }
        public int reachHour { get; set; }
        public int reachMinute { get; set; }
        public string reachtimeDisplay { get; set; }
        /// <summary>
        /// This is the magnitude of leftDaysCompare, so an entry 5 days past (-5) and one 5 days
        /// ahead (5) both show 5. The sign can only be read from leftDaysCompare.
        /// </summary>
        public int leftDays { get { return Math.Abs(leftDaysCompare); } }
        public int jiangeYears { get; set; }
        //到达日距TimerHelper起点的天数，已过为负；按月事件（HandelOneMonthEvents）中为这天的日期
        public int leftDaysCompare { get; set; }
        public string description { get; set; }
        //重复方式的名称；按月事件（HandelOneMonthEvents）中为两位的日期，是日程列表的分组键
        private string _cycleDisplay = "";
        public string cycleDisplay
        {
            get{return _cycleDisplay;}
            // Null assignments are ignored, so the property never returns null and keeps its
            // previous value.
            set { if(value!=null) _cycleDisplay=value; }
        }
        public List<DateTime> ringTimes { get; set; }
        public bool isTop { get; set; }
        public int isRing { get; set; } //0是关闭提醒1是开启提醒
        public long time { get; set; } 

        #region 用于绑定的属性


        private string _MarkColor = "Transparent";
        /// <summary>
        /// The color is chosen in order. For catId 1002 the stored color is returned, even for past
        /// entries. Otherwise a negative leftDaysCompare returns one fixed color whatever the
        /// category. Otherwise 999, 998 and the birthday, anniversary and countdown constants map
        /// to fixed colors, and any other category falls back to the stored color, initially
        /// "Transparent".
        /// </summary>
        public string MarkColor
        {
            get
            {
                if (catId == 1002)
                {
                    return _MarkColor;
                }
                else if (leftDaysCompare < 0)
                {
                    return "#99FFFFFF";
                }
                else
                {
                    switch (catId)
                    {
                        case 999:
                        case 998:
                            return "#00CFCE";
                        case ConstBase.CatIdBirthday:
                            return "#ff4dc6";
                        case ConstBase.CatIdAnniversary:
                            return "#fe6141";
                        case ConstBase.CatIdCountdown:
                            return "#8cbe00";
                        default:
                            return _MarkColor;
                    }
                }

            }
            // Null or empty values are ignored. The stored color is only read for catId 1002 or
            // categories without a fixed color, so setting it changes nothing for other entries.
            set { if(!string.IsNullOrEmpty(value)) _MarkColor = value; }
        }
        public string TimeColor
        {
            get
            {
                // Any nonzero isRing counts as on here, while ringImgVisible tests for exactly 1.
                // A value such as 2 therefore colors the time but collapses the icon.
                if (isRing != 0)
                {
                    return "#fe6141";
                }
                else
                {
                    return "#888";
                }
            }
        }

        public string ringImgVisible
        {
            get
            {
                if (isRing == 1)
                {
                    return "Visible";
                }
                else
                {
                    return "Collapsed";
                }
            }
        }
        #endregion
    }
}
