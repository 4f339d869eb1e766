using System;

namespace ECalendarClassLibrary.ViewModel
{
    /// <summary>
    /// A single ad with its own active window. The start and end values bound when it applies, and
    /// text, image and url describe what is shown.
    /// </summary>
    public class Ad4MydayPartViewModel
    {
        /// <summary>
        /// 广告id。
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 广告开始时间。
        /// </summary>
        public DateTime start { get; set; }

        /// <summary>
        /// 广告结束时间。
        /// </summary>
        public DateTime end { get; set; }

        /// <summary>
        /// 广告文本。
        /// </summary>
        public string text { get; set; }

        /// <summary>
        /// 广告图片路径。
        /// </summary>
        public string image { get; set; }

        /// <summary>
        /// 广告路径。
        /// </summary>
        public string url { get; set; }

    }
}
