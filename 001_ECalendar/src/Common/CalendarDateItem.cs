/*
 * Holds one Gregorian date together with its lunar year, month and day, and formats either form as
 * text, choosing by the isNongli flag. Setting DateTime recomputes the three lunar fields through
 * CnNongLiManager, so the two forms stay in step only when the date changes through that property.
 */
using ECalendarClassLibrary.Helper;
using EtouchFun;
using System;

namespace ECalendar.Common
{
    public class CalendarDateItem
    {
        /// <summary>
        /// When true, Year, Month, Day and ValueString return lunar text; otherwise they return
        /// Gregorian numbers.
        /// </summary>
        public bool isNongli;

        #region 阳历
        private int _cnyear;
        /// <summary>
        /// Setting CnYear, CnMonth or CnDay changes only that lunar field and leaves DateTime as it
        /// was.
        /// </summary>
        public int CnYear
        {
            get
            {
                return _cnyear;
            }

            set
            {
                _cnyear = value;
            }
        }

        private int _cnmonth;
        public int CnMonth
        {
            get
            {
                return _cnmonth;
            }

            set
            {
                _cnmonth = value;
            }
        }

        private int _cnday;
        public int CnDay
        {
            get
            {
                return _cnday;
            }

            set
            {
                _cnday = value;
            }
        }

        private DateTime _dateTime;
        public DateTime DateTime
        {
            get
            {
                return _dateTime;
            }

            set
            {
                _dateTime = value;
                var nongliManager = new EtouchFun.CnNongLiManager();
                // The array is read as year at index 0, month at 1 and day at 2, with month and
                // day starting at 1, as the Month and Day getters assume.
                int[] cn = nongliManager.calGongliToNongli(_dateTime.Year, _dateTime.Month, _dateTime.Day);
                _cnyear = cn[0];
                _cnday = cn[2];
                _cnmonth = cn[1];
            }
        }
        #endregion

        public CalendarDateItem(bool isNongli)
        {
            this.isNongli = isNongli;
            // Assigning through the property rather than the field makes the lunar fields valid
            // from construction.
            DateTime = DateTime.Now;
        }

        public string Year
        {
            get
            {
                if (!isNongli)
                {
                    return _dateTime.Year + "";
                }
                return _cnyear + "";
            }
        }

        public string[] Months
        {
            get
            {
                return new string[] { "一月", "二月", "三月", "四月", "五月", "六月", "七月", "八月", "九月", "十月", "十一月", "十二月" };
            }
        }

        public string Month
        {
            get
            {
                if (!isNongli)
                {
                    // Gregorian months are padded to two digits, so 3 becomes "03" and 11 stays
                    // "11"; Day pads the same way.
                    if (_dateTime.Month >= 10)
                    {
                        return _dateTime.Month + "";
                    }
                    return "0" + _dateTime.Month;
                }
                return CnNongLiManager.lunarMonth[_cnmonth - 1];
            }
        }

        public string MonthStr
        {
            get
            {
                if (!isNongli)
                {
                    return Months[_dateTime.Month - 1];
                }
                return "";
            }
        }

        public string Day
        {
            get
            {
                if (!isNongli)
                {
                    if (_dateTime.Day >= 10)
                    {
                        return _dateTime.Day + "";
                    }
                    return "0" + _dateTime.Day;
                }
                return CnNongLiManager.lunarDate[_cnday - 1];
            }
        }

        public string DayStr
        {
            get
            {
                // DayOfWeek counts from Sunday as 0, and the weekday always comes from the
                // Gregorian date, even in lunar mode.
                return ConstBase.WEEKDAYSINCH[(int)new DateTime(_dateTime.Year, _dateTime.Month, _dateTime.Day).DayOfWeek];
            }
        }
        public string ValueString
        {
            get
            {
                // Gregorian text puts 年, 月 and 日 after the padded numbers; lunar text appends the
                // month and day names straight after 年 with no other separators.
                return isNongli ?
                    (Year + "年" + Month + Day) :
                     (Year + "年" + Month + "月" + Day + "日");

            }
        }
        public string TimeString
        {
            get
            {
                return _dateTime.ToShortTimeString();
            }
        }
    }
}
