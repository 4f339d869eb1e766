namespace ECalendarClassLibrary.ViewModel
{
    /// <summary>
    /// One ad entry shown in the settings area. Every field is a plain string filled from the ad
    /// data.
    /// </summary>
    public class Ad4CorInsettingViewModel
    {
        /// <summary>
        /// 标题。
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// 广告ICON路径。
        /// </summary>
        public string icon { get; set; }

        /// <summary>
        /// 广告ICON的GUID。
        /// </summary>
        public string guid { get; set; }

        /// <summary>
        /// 广告的wap路径。
        /// </summary>
        public string url { get; set; }

        /// <summary>
        /// 广告的描述。
        /// </summary>
        public string des { get; set; }
    }
}
