/*
 * Carries the date item before and after a change, both fixed at construction because the setters
 * are private.
 */
using System;
using System.Windows;

namespace ECalendar.Common
{
    public class CalendarDateValueChangedEventArgs : System.EventArgs
    {
        public CalendarDateValueChangedEventArgs(CalendarDateItem oldDate, CalendarDateItem newDate)
        {
            OldDate = oldDate;
            NewDate = newDate;
        }

        public CalendarDateItem OldDate
        {
            get;
            private set;
        }

        public CalendarDateItem NewDate
        {
            get;
            private set;
        }
    }
}
