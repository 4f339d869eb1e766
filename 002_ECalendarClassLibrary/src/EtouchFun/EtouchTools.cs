using System;

namespace EtouchFun
{
    public class EtouchTools
    {
        /// <summary>
        /// 白天为6点到18点（含6点，不含18点）
        /// </summary>
        public static bool isDay()
        {
            int hour = DateTime.Now.Hour;
            return hour >= 6 && hour < 18;
        }
    }
}
