/*
 * Feeds looping selector wheels for year and month. Given the item on display, each source builds
 * a new CalendarDateItem one step forward or back, in lunar or Gregorian terms depending on
 * isNongli. Years wrap between 1901 and 2070, months wrap within the same year, and the day is
 * clamped to the length of the target month. The shared base class stores the selected item and
 * raises SelectionChanged when it changes.
 */
using Microsoft.Phone.Controls.Primitives;
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using EtouchFun;

namespace ECalendar.Common
{
    public class DataSource
    {
        public DataSource()
        {
        }
    }

    public abstract class LoopingDataSourceBase : ILoopingSelectorDataSource
    {
        public bool isNongli { get; set; }
        public abstract object GetNext(object relativeTo);
        public abstract object GetPrevious(object relativeTo);

        private object selectedItem;
        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                // CalendarDateItem does not override Equals, so this compares references, and a
                // freshly built item always counts as a change even if it holds the same date.
                // While nothing is selected, any assignment raises the event, including null.
                if (selectedItem == null || (!Object.Equals(selectedItem, value)))
                {
                    object oldSelectedItem = selectedItem;
                    selectedItem = value;
                    this.OnSelectionChanged(oldSelectedItem, selectedItem);
                }
            }
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        protected abstract object GetRelativeTo(object relativeDate, int delta);

        protected virtual void OnSelectionChanged(object oldSelectedItem, object newSelectedItem)
        {
            EventHandler<SelectionChangedEventArgs> handler = this.SelectionChanged;

            if (handler != null)
            {
                // The old and new items are each wrapped in a one-element list; on the first
                // selection the old one is null.
                handler(this, new SelectionChangedEventArgs(new List<object> { oldSelectedItem }, new List<object> { newSelectedItem }));
            }
        }
    }

    public class CnYearDataSource : LoopingDataSourceBase
    {
        private int minValue = 1901;
        private int maxValue = 2070;

        public CnYearDataSource(bool isNongli)
        {
            this.isNongli = isNongli;
        }

        public int MinValue
        {
            get
            {
                return this.minValue;
            }

            set
            {
                // The bounds must stay strictly ordered, so moving the range upward means setting
                // MaxValue first. For example, going from 1901–2070 to 2080–2100 by setting
                // MinValue to 2080 first throws, because 2080 >= 2070.
                if (value >= this.MaxValue)
                {
                    throw new ArgumentOutOfRangeException("MinValue", "MinValue cannot be equal or greater than MaxValue");
                }

                this.minValue = value;
            }
        }

        public int MaxValue
        {
            get
            {
                return this.maxValue;
            }

            set
            {
                if (value <= this.MinValue)
                {
                    throw new ArgumentOutOfRangeException("MaxValue", "MaxValue cannot be equal or lower than MinValue");
                }

                this.maxValue = value;
            }
        }

        public override object GetNext(object relativeTo)
        {
            return this.GetRelativeTo(relativeTo, 1);
        }

        public override object GetPrevious(object relativeTo)
        {
            return this.GetRelativeTo(relativeTo, -1);
        }

        /// <summary>
        /// GetNext and GetPrevious both route here with a delta of +1 or -1; a null item yields
        /// null.
        /// </summary>
        protected override object GetRelativeTo(object relativeDate, int delta)
        {
            if (relativeDate == null)
            {
                return null;
            }
            else if (isNongli)
            {

                CalendarDateItem sel = (CalendarDateItem)relativeDate;


                var nongliManager = new EtouchFun.CnNongLiManager();

                // The year wraps at the ends: 2070 plus one gives 1901 and 1901 minus one gives
                // 2070.
                var cnyear = sel.CnYear + delta;
                if (cnyear < 1901)
                    cnyear = 2070;
                else if (cnyear > 2070)
                    cnyear = 1901;

                // The lunar day is clamped to the length of the same lunar month in the new year,
                // then converted to a Gregorian date. Assigning DateTime recomputes the lunar
                // fields of the result.
                var cnday = Math.Min(sel.CnDay, nongliManager.monthDays(cnyear, sel.CnMonth));

                var selectedDate = new CalendarDateItem(isNongli);
                var cn = new EtouchFun.CnNongLiManager().nongliToGongli(cnyear, sel.CnMonth, cnday, false);
                // The new item holds only the date, so its time of day is midnight.
                selectedDate.DateTime = new DateTime(cn[0], cn[1], cn[2]);
                return selectedDate;
            }
            else
            {
                CalendarDateItem sel = (CalendarDateItem)relativeDate;
                var year = sel.DateTime.Year + delta;

                if (year < 1901)
                    year = 2070;
                else if (year > 2070)
                    year = 1901;


                // Clamping covers month lengths that differ between years: 29 February stepped
                // into a non-leap year becomes the 28th.
                var day = Math.Min(sel.DateTime.Day, DateTime.DaysInMonth(year, sel.DateTime.Month));

                var selectedDate = new CalendarDateItem(isNongli);

                // The Gregorian path carries over the hour, minute and second.
                selectedDate.DateTime = new DateTime(year, sel.DateTime.Month, day, sel.DateTime.Hour, sel.DateTime.Minute, sel.DateTime.Second);

                return selectedDate;
            }
        }
    }

    public class CnMonthDataSource : LoopingDataSourceBase
    {
        private int minValue = 1901;
        private int maxValue = 2070;

        public CnMonthDataSource(bool isNongli)
        {
            this.isNongli = isNongli;
        }

        public int MinValue
        {
            get
            {
                return this.minValue;
            }

            set
            {
                if (value >= this.MaxValue)
                {
                    throw new ArgumentOutOfRangeException("MinValue", "MinValue cannot be equal or greater than MaxValue");
                }

                this.minValue = value;
            }
        }

        public int MaxValue
        {
            get
            {
                return this.maxValue;
            }

            set
            {
                if (value <= this.MinValue)
                {
                    throw new ArgumentOutOfRangeException("MaxValue", "MaxValue cannot be equal or lower than MinValue");
                }

                this.maxValue = value;
            }
        }

        public override object GetNext(object relativeTo)
        {
            return this.GetRelativeTo(relativeTo, 1);
        }

        public override object GetPrevious(object relativeTo)
        {
            return this.GetRelativeTo(relativeTo, -1);
        }

        protected override object GetRelativeTo(object relativeDate, int delta)
        {
            if (relativeDate == null)
            {
                return null;
            }
            else if (isNongli)
            {
                CalendarDateItem sel = (CalendarDateItem)relativeDate;


                // Maps month 1–12 to 0–11, shifts it, wraps it and maps it back; adding 12 keeps
                // the value non-negative when stepping back from 1. Month 12 with +1 gives
                // (12+12-1+1)%12+1 = 1, and month 1 with -1 gives (12+1-1-1)%12+1 = 12. The year
                // stays the same on wrap, and the day is clamped to the new month's length in that
                // year.
                var cnmonth = (12 + sel.CnMonth - 1 + delta) % 12 + 1;
                var cnday = Math.Min(sel.CnDay, new EtouchFun.CnNongLiManager().monthDays(sel.CnYear, cnmonth));

                var selectedDate = new CalendarDateItem(isNongli);
                var cn = new EtouchFun.CnNongLiManager().nongliToGongli(sel.CnYear, cnmonth, cnday, false);
                selectedDate.DateTime = new DateTime(cn[0], cn[1], cn[2]);
                return selectedDate;
            }
            else
            {
                CalendarDateItem sel = (CalendarDateItem)relativeDate;
                var month = (12 + sel.DateTime.Month - 1 + delta) % 12 + 1;
                // The day is clamped to the target month, so the 31st stepped back from March
                // becomes the 28th or 29th of February in the same year.
                var day = Math.Min(sel.DateTime.Day, DateTime.DaysInMonth(sel.DateTime.Year, month));

                var selectedDate = new CalendarDateItem(isNongli);

                selectedDate.DateTime = new DateTime(sel.DateTime.Year, month, day, sel.DateTime.Hour, sel.DateTime.Minute, sel.DateTime.Second);
                return selectedDate;
            }
        }
    }
}
