/*
 * Paged theme list response: status, current page, page count and that page's themes, with no
 * default list.
 */
using System.Collections.Generic;

namespace ECalendarClassLibrary.ViewModel
{
    public class ThemeResponseViewModel
    {
        public int status { get; set; }
        public int page { get; set; }
        public int pageTotal { get; set; }
        public List<ThemeViewModel> themes { get; set; }
    }
}
