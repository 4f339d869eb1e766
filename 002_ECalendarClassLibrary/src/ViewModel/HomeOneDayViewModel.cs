/*
 * Carries one day cell's values: a day number, a text line and three double-typed visibility
 * values, with no logic.
 */
using System.Windows;

namespace ECalendarClassLibrary.ViewModel
{
    public class HomeOneDayViewModel
    {
        public double JiaVisible { get; set; }
        public double BanVisible { get; set; }
        public double ScheduleVisible { get; set; }
        public int Day { get; set; }
        public string DayInfo{ get; set; }
    }
}
