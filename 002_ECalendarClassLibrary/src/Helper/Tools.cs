using System;

namespace ECalendarClassLibrary.Helper
{
    public static class Tools
    {
        //天气类型对应的图标序号，未知类型用0
        static readonly string[] WeatherTypes = { "晴", "多云", "阴", "阵雨", "雷阵雨", "冰雹", "雨夹雪", "小雨", "中雨", "大雨", "暴雨", "大暴雨", "特大暴雨", "阵雪", "小雪", "中雪", "大雪", "暴雪", "雾", "冻雨", "沙尘暴", "小到中雨", "中到大雨", "大到暴雨", "暴雨到大暴雨", "大暴雨到特大暴雨", "小到中雪", "中到大雪", "大到暴雪", "浮尘", "扬沙", "强沙尘暴", "霾" };

        /// <summary>
        /// 天气图标：isDay为当前是否白天，isDayPart为预报中的白天部分，二者之一为真取白天图标。
        /// "转"连接的天气取前一种。
        /// </summary>
        public static Uri GetWeatherIconFileUri(string type, bool isDay, bool isDayPart)
        {
            string first = (type ?? "").Split('转')[0];
            int index = Array.IndexOf(WeatherTypes, first);
            if (index < 0) index = 0;
            return new Uri("/Assets/img/weather/" + ((isDay || isDayPart) ? "d" : "n") + index + ".png", UriKind.Relative);
        }
    }
}
