// Stand-in for the weather service (weather.example:901/Ecalender/WeatherApi): answers the posted
// "citykey=" with the gzip'd weather XML that XMLParser's ParserWeatherXML, ParserWeatherXMLForHome and
// ParserWeatherXMLForTile read: now, yesterday, five forecast days from today, air quality and life
// indexes. The figures are worked out from the city key, the date and the season; an unknown key gets
// the service's error element.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    public static class WeatherService
    {
        public const string Host = "weather.example";

        static readonly Dictionary<string, string> cities = new Dictionary<string, string>
        {
            { "101010100", "北京" }, { "101020100", "上海" }, { "101030100", "天津" }, { "101040100", "重庆" },
            { "101280101", "广州" }, { "101280601", "深圳" }, { "101210101", "杭州" }, { "101190101", "南京" },
            { "101200101", "武汉" }, { "101270101", "成都" }, { "101110101", "西安" }, { "101050101", "哈尔滨" }
        };
        static readonly string[] types = { "晴", "多云", "阴", "阵雨", "小雨", "中雨", "雷阵雨", "小雪", "雾", "霾" };
        static readonly string[] winds = { "北风", "东北风", "东风", "东南风", "南风", "西南风", "西风", "西北风" };
        static readonly string[] weekdays = { "星期日", "星期一", "星期二", "星期三", "星期四", "星期五", "星期六" };
        static readonly string[] indexes = { "穿衣指数", "紫外线强度指数", "感冒指数", "洗车指数", "运动指数" };

        public static async Task Handle(HttpContext context)
        {
            IFormCollection form = await context.Request.ReadFormAsync();
            byte[] xml = Encoding.UTF8.GetBytes(Weather(form["citykey"], DateTime.Now).ToString());
            MemoryStream body = new MemoryStream();
            using (GZipStream gzip = new GZipStream(body, CompressionLevel.Optimal, true))
            {
                gzip.Write(xml, 0, xml.Length);
            }
            context.Response.ContentType = "application/octet-stream";
            await context.Response.Body.WriteAsync(body.ToArray(), 0, (int)body.Length);
        }

        static XElement Weather(string cityKey, DateTime now)
        {
            string city;
            if (cityKey == null || !cities.TryGetValue(cityKey, out city))
                return new XElement("resp", new XElement("error", "citykey error"));

            DateTime today = now.Date;
            Day current = new Day(cityKey, today);
            int aqi = 20 + Seed(cityKey, today, 7) % 260;
            XElement forecast = new XElement("forecast");
            for (int i = 0; i < 5; i++)
            {
                Day d = new Day(cityKey, today.AddDays(i));
                forecast.Add(new XElement("weather",
                    new XElement("date", DateText(today.AddDays(i))),
                    new XElement("high", "高温 " + d.High + "℃"), new XElement("low", "低温 " + d.Low + "℃"),
                    new XElement("day", new XElement("type", d.DayType), new XElement("fengxiang", d.Wind), new XElement("fengli", d.Force + "级")),
                    new XElement("night", new XElement("type", d.NightType), new XElement("fengxiang", d.Wind), new XElement("fengli", d.Force + "级"))));
            }
            Day y = new Day(cityKey, today.AddDays(-1));
            XElement zhishus = new XElement("zhishus");
            for (int i = 0; i < indexes.Length; i++)
            {
                int level = Seed(cityKey, today, 20 + i) % 3;
                zhishus.Add(new XElement("zhishu", new XElement("name", indexes[i]),
                    new XElement("value", new[] { "弱", "中等", "强" }[level]), new XElement("detail", indexes[i] + "：" + new[] { "较低", "适中", "较高" }[level] + "。")));
            }
            int hourTemp = current.Low + (current.High - current.Low) * (12 - Math.Abs(now.Hour - 14)) / 12;
            return new XElement("resp",
                new XElement("city", city),
                new XElement("updatetime", now.ToString("HH:mm")),
                new XElement("wendu", Math.Max(current.Low, hourTemp)),
                new XElement("fengli", current.Force + "级"),
                new XElement("shidu", (30 + Seed(cityKey, today, 5) % 60) + "%"),
                new XElement("fengxiang", current.Wind),
                new XElement("environment",
                    new XElement("aqi", aqi), new XElement("pm25", aqi * 3 / 4), new XElement("suggest", aqi > 100 ? "减少户外活动" : "适宜户外活动"),
                    new XElement("quality", aqi <= 50 ? "优" : aqi <= 100 ? "良" : aqi <= 150 ? "轻度污染" : aqi <= 200 ? "中度污染" : "重度污染"),
                    new XElement("MajorPollutants", aqi > 50 ? "颗粒物(PM2.5)" : ""), new XElement("o3", aqi / 3), new XElement("co", 1),
                    new XElement("pm10", aqi), new XElement("so2", aqi / 8), new XElement("no2", aqi / 5),
                    new XElement("time", now.ToString("HH:00:00"))),
                new XElement("yesterday",
                    new XElement("date_1", DateText(today.AddDays(-1))),
                    new XElement("high_1", "高温 " + y.High + "℃"), new XElement("low_1", "低温 " + y.Low + "℃"),
                    new XElement("day_1", new XElement("type_1", y.DayType), new XElement("fx_1", y.Wind), new XElement("fl_1", y.Force + "级")),
                    new XElement("night_1", new XElement("type_1", y.NightType), new XElement("fx_1", y.Wind), new XElement("fl_1", y.Force + "级"))),
                forecast,
                zhishus);
        }

        // "13日星期日", as the phone shows a forecast day
        static string DateText(DateTime date)
        {
            return date.Day + "日" + weekdays[(int)date.DayOfWeek];
        }

        static int Seed(string cityKey, DateTime date, int salt)
        {
            int h = 17;
            foreach (char c in cityKey + date.ToString("yyyyMMdd") + salt) h = unchecked(h * 31 + c);
            return h & 0x7fffffff;
        }

        // One day's weather: temperatures follow the season (coldest in January) and the city's latitude
        // band, taken from its key; the sky and the wind vary by day.
        class Day
        {
            public int High, Low, Force;
            public string DayType, NightType, Wind;

            public Day(string cityKey, DateTime date)
            {
                int south = cityKey.StartsWith("10128") || cityKey.StartsWith("10121") || cityKey.StartsWith("10127") ? 8 : 0;
                int season = (int)(14 * -Math.Cos((date.DayOfYear - 15) * 2 * Math.PI / 365));
                High = 16 + south + season + Seed(cityKey, date, 1) % 5;
                Low = High - 6 - Seed(cityKey, date, 2) % 5;
                DayType = types[Seed(cityKey, date, 3) % types.Length];
                NightType = types[Seed(cityKey, date, 4) % types.Length];
                if (Low > 2 && DayType == "小雪") DayType = "小雨";
                if (Low > 2 && NightType == "小雪") NightType = "小雨";
                Wind = winds[Seed(cityKey, date, 6) % winds.Length];
                Force = 1 + Seed(cityKey, date, 8) % 5;
            }
        }
    }
}
