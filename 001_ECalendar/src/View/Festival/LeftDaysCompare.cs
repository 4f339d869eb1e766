/*
 * Orders day counts with non-negative values first, ascending, then negative values from nearest
 * zero outward.
 */
using System.Collections.Generic;

namespace ECalendar.View.Festival
{
    public class LeftDaysCompare : IComparer<int>
    {
        public int Compare(int x, int y)
        {
            if (x >= 0 && y >= 0)
            {
                return x - y ;
            }
            else if (x < 0 && y < 0)
            {
                // Both negative: -1 sorts before -5, since Compare(-1, -5) returns -4.
                return y - x;
            }
            else if (x < 0)
            {
                return -x;
            }
            else
            {
                return y;
            }
        }
    }
}
