/*
 * Groups a status code with a list of dated ad entries, each holding text, image and link.
 */
using System.Collections.Generic;

namespace ECalendarClassLibrary.ViewModel
{
    public class Ad4MydayViewModel
    {
        /// <summary>
        /// 状态。
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 广告列表。
        /// </summary>
        public List<Ad4MydayPartViewModel> stories { get; set; }
    }
}
