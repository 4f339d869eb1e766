/*
 * Contract for pages that expose a read-write CalendarDateItem value.
 */
namespace ECalendar.Common
{
    public interface  IDateTimePickerPage
    {
        CalendarDateItem Value {get;set;}
    }
}
