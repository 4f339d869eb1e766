/*
 * Helpers shared by the calendar and its weather tiles. They turn weather types, life-index names
 * and AQI values into relative icon URIs under /Assets/img/weather, and build the one-line weather
 * text for a tile. They also resolve theme image paths and the display name of a repeat rule, wrap
 * Newtonsoft.Json for strings and objects, and keep a per-install device id in
 * IsolatedStorageSettings. Each method is independent except GetDeviceUniqueId, which calls
 * CreateDeviceNum first so the key it reads is present.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using ECalendarClassLibrary.ViewModel;
using Newtonsoft.Json;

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
            // A null type is treated as empty, and only the part before '转' is matched. For
            // example, "小雨转中雨" becomes "小雨", which is index 7, giving d7.png by day and n7.png by
            // night.
            string first = (type ?? "").Split('转')[0];
            int index = Array.IndexOf(WeatherTypes, first);
            // An unrecognised type falls back to index 0, the same icon as "晴".
            if (index < 0) index = 0;
            return new Uri("/Assets/img/weather/" + ((isDay || isDayPart) ? "d" : "n") + index + ".png", UriKind.Relative);
        }

        //生活指数名称关键字对应的图标序号，未知指数用0
        static readonly string[] ZhiShuNames = { "", "穿衣", "紫外线", "感冒", "洗车", "运动", "晨练", "晾晒", "旅游", "舒适度", "空气污染", "雨伞", "钓鱼" };

        /// <summary>
        /// 生活指数图标：按名称中的关键字取序号
        /// </summary>
        public static Uri GetZhiShuIconFileUri(string name)
        {
            int index = 0;
            // The loop starts at 1 because entry 0 is "", and every name contains the empty
            // string. The first keyword found in array order wins, so "紫外线强度指数" gives zhishu2.
            for (int i = 1; i < ZhiShuNames.Length; i++)
            {
                if ((name ?? "").Contains(ZhiShuNames[i]))
                {
                    index = i;
                    break;
                }
            }
            return new Uri("/Assets/img/weather/zhishu" + index + ".png", UriKind.Relative);
        }

        /// <summary>
        /// 空气质量图标：按AQI分级 0-50优 51-100良 101-150轻度 151-200中度 201-300重度 300以上严重
        /// </summary>
        public static Uri GetPM25IconUri(int aqi)
        {
            int[] levels = { 50, 100, 150, 200, 300 };
            int level = 1;
            // The level rises once for each threshold the AQI exceeds. An AQI of 120 passes 50 and
            // 100 and stops at 150, giving aqi3; 350 passes all five thresholds, giving aqi6. Zero
            // or a negative value stays at aqi1.
            while (level <= levels.Length && aqi > levels[level - 1])
            {
                level++;
            }
            return new Uri("/Assets/img/weather/aqi" + level + ".png", UriKind.Relative);
        }

        /// <summary>
        /// 磁贴上的一行天气：城市 天气 低温~高温，取不到天气时为空
        /// </summary>
        public static string GetWeatherInfo(WeatherViewModel vm)
        {
            // The first forecast entry is taken as today, and an empty forecast yields an empty
            // line.
            if (vm == null || vm.forecast.Count == 0) return "";
            Weather today = vm.forecast[0];
            return string.Format("{0} {1} {2}~{3}", vm.city, today.type, vm.TempDisplay(today.low), vm.TempDisplay(today.high));
        }

        /// <summary>
        /// 主题图片路径：type 0 为安装包内图片，1 为下载的主题，2 为自定义主题（后两者在独立存储中）
        /// </summary>
        public static string GetThemeImageUri(int themid, int type)
        {
            switch (type)
            {
                case 1:
                    return ConstBase.PATHDOWNLOADSKIN + "/" + themid + ".jpg";
                case 2:
                    return ConstBase.PATHCUSTOMSKIN + "/" + themid + ".jpg";
                // Type 0 and any other unlisted value use the packaged skin image.
                default:
                    return "/Assets/img/skins/skin" + themid + ".jpg";
            }
        }

        /// <summary>
        /// 重复方式的名称：cycle 0不重复 1按年 2按月 3(界面上4)按周，按周时cycleWeek为周一64…周六2、周日1的位组合
        /// </summary>
        public static string GetCycleName(int cycle, bool isNongli, int cycleWeek)
        {
            if (cycle == 0)
            {
                return ConstBase.GLCYCLESOURCE[0];
            }
            // Yearly (1) and monthly (2) names get the "农历" prefix for lunar dates. Every value of
            // 3 or more is handled as weekly.
            if (cycle < 3)
            {
                return (isNongli ? "农历" : "") + ConstBase.GLCYCLESOURCE[cycle];
            }
            // 127 has all seven day bits set.
            if (cycleWeek == 127)
            {
                return "每天";
            }
            if (cycleWeek == 0)
            {
                return ConstBase.GLCYCLESOURCE[3];
            }
            List<string> days = new List<string>();
            for (int i = 0; i < 7; i++)
            {
                // Bit 64 >> i selects WEEKDAYSCYCLE[i], so the days are listed from 64 down to 1.
                // For example, 65 (64 + 1) gives entries 0 and 6 joined by ",".
                if ((cycleWeek & (64 >> i)) != 0)
                {
                    days.Add(ConstBase.WEEKDAYSCYCLE[i]);
                }
            }
            return string.Join(",", days);
        }

        public static T JsonToObject<T>(this string json)
        {
            // Null or empty input returns default(T), which is null for reference types, instead
            // of calling the deserializer.
            return string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }

        public static string ObjectToJson<T>(this T obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static bool CheckNetworkAvailable()
        {
            return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// 生成本机设备号存入"DeviceID"，已有则保留
        /// </summary>
        public static void CreateDeviceNum()
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            // The id is written only once, so later calls keep the same value. Format "N" gives 32
            // hex digits with no hyphens.
            if (!settings.Contains(ConstBase.APPSETTINGKEY_DEVICEID))
            {
                settings[ConstBase.APPSETTINGKEY_DEVICEID] = Guid.NewGuid().ToString("N");
                settings.Save();
            }
        }

        public static string GetDeviceUniqueId()
        {
            CreateDeviceNum();
            // The "as string" cast yields null if the stored value is not a string.
            return IsolatedStorageSettings.ApplicationSettings[ConstBase.APPSETTINGKEY_DEVICEID] as string;
        }
    }
}
