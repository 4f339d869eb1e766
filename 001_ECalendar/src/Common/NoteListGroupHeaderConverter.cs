/*
 * Turns a group header date string into a relative label when it matches yesterday, today or
 * tomorrow, and otherwise returns the value unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
namespace ECalendar.Common
{
    public class NoteListGroupHeaderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                              object parameter, CultureInfo culture)
        {
            string timeStr = value.ToString();
            // The match is exact text against GetTimeStr, so the header must use the same
            // year-年-MM月-dd日 form with zero-padding.
            if (timeStr == GetTimeStr(DateTime.Now.AddDays(-1)))
                return "昨天";
            else if (timeStr == GetTimeStr(DateTime.Now))
                return "今天";
            else if (timeStr == GetTimeStr(DateTime.Now.AddDays(1)))
                return "明天";

            return value;
        }
        public object ConvertBack(object value, Type targetType,
                                  object parameter, CultureInfo culture)
        {
            // One-way converter, so nothing converts back.
            return null;
        }
        public string GetTimeStr(DateTime dt)
        {
            // Month and day are padded to two digits, for example month 3 becomes "03". The year
            // is left as it is.
            return dt.Year + "年" + (dt.Month < 10 ? "0" + dt.Month : dt.Month.ToString()) + "月" + (dt.Day < 10 ? "0" + dt.Day : dt.Day.ToString()) + "日";
        }
    }
}
