/*
 * Feeds the looping day selector by stepping one day forward or back inside the current month of a
 * CalendarDateItem, wrapping at the month's end. In lunar mode the month length and the conversion
 * back to a solar DateTime come from CnNongLiManager. In solar mode they come from DateTime, and
 * the time of day is kept.
 */
using System;
using Microsoft.Phone.Controls.Primitives;

namespace ECalendar.Common
{
    public class CnDayDataSource : LoopingDataSourceBase
    {
        /// <summary>
        /// Bounds with setters that require MinValue &lt; MaxValue. Breaking that throws
        /// ArgumentOutOfRangeException, and an equal value also fails.
        /// </summary>
        private int minValue = 1901;
        private int maxValue = 2070;
        public CnDayDataSource(bool isNongli)
        {
            this.isNongli = isNongli;
        }

        /// <summary>
        /// Gets or sets the minimum value of the data source.
        /// </summary>
        /// <value>The minimum value of the data source.</value>
        public int MinValue
        {
            get
            {
                return minValue;
            }
            set
            {
                // validate the value
                if (value >= MaxValue)
                {
                    throw new ArgumentOutOfRangeException("MinValue", "MinValue cannot be equal or greater than MaxValue");
                }

                minValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the maximum value of the data source.
        /// </summary>
        /// <value>The maximum value of the data source.</value>
        public int MaxValue
        {
            get
            {
                return maxValue;
            }
            set
            {
                // validate the value
                if (value <= MinValue)
                {
                    throw new ArgumentOutOfRangeException("MaxValue", "MaxValue cannot be equal or lower than MinValue");
                }

                maxValue = value;

            }
        }

        public override object GetNext(object relativeTo)
        {
            return GetRelativeTo(relativeTo, +1);
        }

        public override object GetPrevious(object relativeTo)
        {
            return GetRelativeTo(relativeTo, -1);
        }

        protected override object GetRelativeTo(object relativeDate, int delta)
        {
            // A null anchor gives null, which ends the sequence at that point.
            if (relativeDate == null)
            {
                return null;
            }
            if (isNongli)
            {
                CalendarDateItem item = (CalendarDateItem)relativeDate;
                // Lunar month length from CnNongLiManager. Example with 30 days, day 30 and delta
                // +1: (30+30-1+1)%30+1 = 1. With day 1 and delta -1: (30+1-1-1)%30+1 = 30.
                int days = new EtouchFun.CnNongLiManager().monthDays(item.CnYear, item.CnMonth);
                int day = (days + item.CnDay - 1 + delta) % days + 1;

                CalendarDateItem temp = new CalendarDateItem(isNongli);
                // The lunar year, month and new day are converted to solar, and arr[0..2] are used
                // as year, month and day.
                int[] arr = new EtouchFun.CnNongLiManager().nongliToGongli(item.CnYear, item.CnMonth, day, false);
                temp.DateTime = new DateTime(arr[0], arr[1], arr[2]);
                return temp;
            }
            else
            {
                CalendarDateItem item = (CalendarDateItem)relativeDate;
                int days = DateTime.DaysInMonth(item.DateTime.Year, item.DateTime.Month);
                // Same wrap on the solar month. Adding days before the modulo keeps delta -1 on
                // day 1 from going negative.
                int day = (days + item.DateTime.Day - 1 + delta) % days + 1;

                CalendarDateItem temp = new CalendarDateItem(isNongli);
                temp.DateTime = new DateTime(item.DateTime.Year, item.DateTime.Month, day, item.DateTime.Hour,
                    item.DateTime.Minute, item.DateTime.Second);
                return temp;
            }
        }

    }
}
