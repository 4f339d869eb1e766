/*
 * Holds one saved city row from the old MyCities table. The migration keeps only city, cityKey,
 * typeDay, typeNight, qiwen and createTime, and reads createTime as DateTime ticks.
 */
namespace ECalendarClassLibrary.Model.OldModels
{
    public class MyCityVO
    {
        public string city { get; set; }
        public string cityKey { get; set; }
        public string alias { get; set; }
        public string wendu { get; set; }
        public string fengliDay { get; set; }
        public string fengliNight { get; set; }
        public string shidu { get; set; }
        public string fengxiangDay { get; set; }
        public string fengxiangNight { get; set; }
        public string typeDay { get; set; }
        public string typeNight { get; set; }
        /// <summary>
        /// Read as high and low joined by '/'. For example, "30℃/22℃" gives high "30℃" and low
        /// "22℃"; any other shape gives a bare ℃ for both.
        /// </summary>
        public string qiwen { get; set; }
        public string imgtypeSourceDay { get; set; }
        public string imgtypeSourceNight { get; set; }
        public long createTime { get; set; }
        public bool isNotStart { get; set; }
        public string type { get; set; }

        public string imgtypeSource
        {
            get;
            set;
        }
    }
}
