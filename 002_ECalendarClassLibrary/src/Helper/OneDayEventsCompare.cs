/*
 * Sorts hour values by their distance after a fixed date's hour, so that hour and later ones come
 * first and earlier hours come after.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ECalendarClassLibrary.Model;

namespace ECalendarClassLibrary.Helper
{
    public class OneDayEventsCompare : IComparer<int>
    {
        private DateTime _currentDate;

        public OneDayEventsCompare(DateTime currentDate){
            _currentDate = currentDate;
        }
        #region IComparer<int> Members

        public int Compare(int x, int y)
        {
            int firstDiff = x - _currentDate.Hour;
            int secondDiff = y - _currentDate.Hour;

            // With current hour 10, hour 8 gives -2 and becomes 26, so it sorts after hour 23,
            // whose difference is 13.
            if (firstDiff < 0) { firstDiff = 24 + Math.Abs(firstDiff); }
            if (secondDiff < 0) { secondDiff = 24 + Math.Abs(secondDiff); }

            return firstDiff - secondDiff;
        }

        #endregion
    }
}
