/*
 * Holds one city's weather as deserialized data and derives display values from it.
 * WeatherViewModel owns the current readings, a forecast list of Weather entries, Zhishu entries,
 * air data and an alarm. Its constructor creates each list and nested object, so they read as
 * non-null until replaced. Each Weather splits into Day and Night parts, and its type and icon
 * properties choose between them through EtouchTools.isDay at read time. The same entry can
 * therefore show different values as the clock changes. Zhishu keeps its icon path out of XML
 * serialization.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ECalendarClassLibrary.ViewModel
{
    //"city": "北京",
    //"updatetime": "18:40",
    //"wendu": 12,
    //"fengli": "<![CDATA[微风]]>",
    //"shidu": "43%",
    //"fengxiang": "<![CDATA[南风]]>",


    public class WeatherViewModel
    {

        /// <summary>
        /// Reads made before any data is loaded find empty lists and objects rather than null. aqi
        /// starts at -1 instead of 0, so a model that never receives air data still holds -1.
        /// </summary>
        public WeatherViewModel()
        {
            forecast = new List<Weather>();
            zhishus = new List<Zhishu>();
            enviroment = new WEnvironment();
            enviroment.aqi = -1;
            alarm = new Alarm();
        }
        public string city { get; set; }
        public string updatetime { get; set; }
        public int wendu { get; set; }
        private string _fengli = "";
        /// <summary>
        /// fengli, shidu and fengxiang start as empty strings and ignore null assignments, so none
        /// of them ever returns null.
        /// </summary>
        public string fengli
        {
            get { return _fengli; }
            set { if (value != null) _fengli = value; }
        }
        private string _shidu = "";
        public string shidu
        {
            get { return _shidu; }
            set { if (value != null) _shidu = value; }
        }
        private string _fengxiang = "";
        public string fengxiang 
        {
            get { return _fengxiang; }
            set { if (value != null) _fengxiang = value; }
        }
        public List <Weather>forecast { get; set; }
        public List <Zhishu>zhishus { get; set; }
        public WEnvironment enviroment { get; set; }
        public Alarm alarm { get; set; }
        /// <summary>
        /// Appends a degree sign to the number: 12 gives "12°" and -3 gives "-3°". The value 1000
        /// is handled separately and yields only "°".
        /// </summary>
        public string TempDisplay(int temp)
        {
            if (temp != 1000)
            {
                return temp + "°";
            }
            else
            {
                return "°";
            }
        }
    }
    //{"forecast": [
    //{"date": "15日星期一", "high": 12, "low": 1, 
    //"day": {"type": "晴", "fengxiang": "无持续风向", "fengli": "微风"},
    //"night": {"type": "晴", "fengxiang": "", "fengli": "微风"}},}
    public class Weather
    {

        public Weather()
        {
            day = new Day();
            night = new Night();
        }
        public string date { get; set; }
        public int high { get; set; }
        public int low { get; set; }
        public Day day { get; set; }
        public Night night { get; set; }
        /// <summary>
        /// isDay is checked on every read. When it is true, the day part's type is used; otherwise
        /// the night part's. A null or empty type gives an empty string. Both parts come from the
        /// constructor, and setting either to null makes this property throw
        /// NullReferenceException.
        /// </summary>
        public string type 
        {
            get
            {
                if (EtouchFun.EtouchTools.isDay())
                {
                    if (!string.IsNullOrEmpty(day.type))
                        return day.type;
                    else return "";
                }
                else
                {
                    if (!string.IsNullOrEmpty(night.type))
                        return night.type;
                    else return "";
                }
                
            }
        }
        /// <summary>
        /// typeImg passes the current isDay result as the second flag, so its icon follows the
        /// clock. typeImgDay and typeImgNight always pass false there and differ only in the third
        /// flag and the part whose type they use.
        /// </summary>
        public Uri typeImg
        {
            get 
            {
                return ECalendarClassLibrary.Helper.Tools.GetWeatherIconFileUri(type, EtouchFun.EtouchTools.isDay(), false);
            }
        }
        public Uri typeImgDay
        {
            get 
            {
                return ECalendarClassLibrary.Helper.Tools.GetWeatherIconFileUri(day.type, false, true);
            }
        }
        public Uri typeImgNight
        {
            get 
            {
                return ECalendarClassLibrary.Helper.Tools.GetWeatherIconFileUri(night.type, false, false);
            }
        }
        /// <summary>
        /// Splits date on 星 and rebuilds the text from that character on, so "15日星期一" gives "星期一".
        /// A date without 星 makes index 1 out of range, and a null date throws.
        /// </summary>
        public string dateDay
        {
            get
            {
                return "星" + date.Split('星')[1];
            }
        }
        /// <summary>
        /// Keeps the text before the first 星, giving "15日" for the same date. A date without 星
        /// comes back whole.
        /// </summary>
        public string dateNight
        {
            get
            {
                return date.Split('星')[0];
            }
        }
    }
    /// <summary>
    /// Day and Night have identical fields, and the shown Weather code reads only their type.
    /// </summary>
    public class Day
    {
        public string type { get; set; }
        public string fengxiang { get; set; }
        public string fengli { get; set; }
    }
    public class Night
    {
        public string type { get; set; }
        public string fengxiang { get; set; }
        public string fengli { get; set; }
    }

    public class Zhishu
    {
        //"name": "kfhf"
        //"value": "hfjff"
        //"detail": "fjs}"
        public string name { get; set; }

        /// <summary>
        /// XmlIgnore keeps icoUri out of XmlSerializer output and input, so the value is lost after
        /// an XML round trip and must be set again.
        /// </summary>
        [XmlIgnore]
        public string icoUri { get; set; }
        public string value { get; set; }
        public string detail { get; set; }

    }

    /// <summary>
    /// aqi keeps the -1 set by WeatherViewModel's constructor until data replaces it. The other
    /// integer readings default to 0 and the strings to null.
    /// </summary>
    public class WEnvironment
    {
        //"aqi":202,
        //        "pm25":304,
        //        "suggest":"",
        //        "quality":"优",
        //        "MajorPollutants":"颗粒物（PM2.5）",
        //        "o3":0,
        //        "co":1,
        //        "pm10":0,
        //        "so2":2,
        //        "no2":2,
        //        "time":"2014-02-13"
        public int aqi { get; set; }
        public int pm25 { get; set; }
        public string suggest { get; set; }
        public string quality { get; set; }
        public string MajorPollutants { get; set; }
        public int o3 { get; set; }
        public int co { get; set; }
        public int pm10 { get; set; }
        public int so2 { get; set; }
        public int no2 { get; set; }
        public string time { get; set; }
    }

    /// <summary>
    /// Every alarm field, including alarmType, alarmDegree and time, is kept as a string, and
    /// nothing here parses or checks them.
    /// </summary>
    public class Alarm
    {
        //    "cityKey": "101180604",
        //    "cityName": "杞县",
        //    "alarmType": "01",
        //    "alarmDegree": "03",
        //    "alarmText": "强",
        //    "alarm_details": "河南省气象台于2014年01月30日16时00分发布道路结冰黄色预警信号：预计未来24小时内我省及周边地区将有雨转雪或雨夹雪，局地可能有冻雨，路面结冰,容易造成交通事故，请有关单位和相关人员注意防范。\n",
        //    "standard": "标准：道路结冰黄色预警信号：预计12小时内可能出现对交通有影响的降雪或路表温度低于0℃，对交通有影响。",
        //    "suggest": "建议：1.有关部门和单位要注意路面及桥上上面的积雪观测，适时采取融雪剂、防滑、交通管理等措施。2.行人最好穿平底防滑鞋，最好避开结冰的桥梁。\n",
        //    "imgUrl": "http://image.nmc.cn/alarm/2014-01-30/i_1401301607204227313.png",
        //    "time": "2014-01-30 16:00:00"
        public string cityKey { get; set; }
        public string cityName { get; set; }
        public string alarmType { get; set; }
        public string alarmDegree { get; set; }
        public string alarmText { get; set; }
        public string alarm_details { get; set; }
        public string standard { get; set; }
        public string suggest { get; set; }
        public string imgUrl { get; set; }
        public string time { get; set; }

    }
}
