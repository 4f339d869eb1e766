/*
 * Plain date and time holder with minute precision; ScheduleData carries one as nDate.
 */
namespace ECalendarClassLibrary.Model
{
    public class NDate
    {
        public int year { get; set; }
        public int month { get; set; }
        public int date { get; set; }
        public int hour { get; set; }
        public int minute { get; set; }
    }
}
