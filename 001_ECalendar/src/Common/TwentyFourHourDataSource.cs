/*
 * Supplies hour values to a looping selector. It steps a TimeStr's hour by ±1 modulo 24 and keeps
 * the minute unchanged.
 */
using Microsoft.Phone.Controls.Primitives;

namespace ECalendar.Common
{
    /// <summary>
    /// LoopingSelectorDataSource that provides 24 hour time strings
    /// </summary>
    public class TwentyFourHourDataSource : LoopingDataSourceBase
    {
        public TwentyFourHourDataSource(int hour, int minute)
        {
            SelectedItem = new TimeStr(hour, minute);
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
            TimeStr item = relativeDate as TimeStr;
            int hours = 24;
            // Adding 24 before the modulo wraps downward: hour 0 with delta -1 gives 23, and 23
            // with +1 gives 0.
            int hour = (hours + item.Hour + delta) % hours;

            return new TimeStr(hour,item.Minute);
        }
    }
}
