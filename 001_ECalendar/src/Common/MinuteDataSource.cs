/*
 * Supplies minute values to a looping selector. It steps a TimeStr's minute by ±1 modulo 60 and
 * keeps the hour unchanged.
 */
using Microsoft.Phone.Controls.Primitives;

namespace ECalendar.Common
{
    public class MinuteDataSource : LoopingDataSourceBase
    {
        public MinuteDataSource(int hour,int minute)
        {
            SelectedItem = new TimeStr(hour,minute);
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
            int minutes = 60;
            // Adding 60 first keeps the result non-negative: minute 0 with delta -1 gives 59, and
            // 59 with +1 gives 0.
            int minute = (minutes + item.Minute + delta) % minutes;

            return new TimeStr(item.Hour,minute);
        }
    }
}
