/*
 * Holds cached weather for one city as a LINQ to SQL row in CityWeathers, plus two small binding
 * types for city pickers and location lookups. InitCityWeatherItemFromWeatherViewModel fills the
 * stored columns from a WeatherViewModel. The unmapped properties Alias, Type, Qiwen and
 * ImgtypeSource derive display text from those columns each time they are read, caching the result
 * and raising change events when it differs. IsNotStart checks the phone's pinned tiles for one
 * that opens this city, and CreateTableCommand describes the data as a raw SQL table keyed by
 * CityKey.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;
using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.ViewModel;
using Microsoft.Phone.Shell;
using System.Linq;
using EtouchFun;
using System.Diagnostics;

namespace ECalendarClassLibrary.Model
{
    [Table(Name = "CityWeathers")]
    public class CityWeatherItem : INotifyPropertyChanged, INotifyPropertyChanging
    {
        #region static
        public static string TableName = "CityWeathers";
        public static string KEY_CityKey = "CityKey";//城市key
        public static string KEY_City = "CityName";//城市名称
        public static string KEY_TypeDay = "TypeDay";//白天类型
        public static string KEY_TypeNight = "TypeNight";//晚上类型
        public static string KEY_TempH = "TempH";//温度1
        public static string KEY_TempL = "TempL";//温度2
        public static string KEY_WeatherXMLContent = "WeatherXMLContent";//全部xml内容
        public static string KEY_UpdateTime = "UpdateTime";//更新时间
        /// <summary>
        /// Concatenates to a CREATE TABLE IF NOT EXISTS statement for CityWeathers with CityKey as
        /// TEXT PRIMARY KEY, UpdateTime as LONG and every other column as TEXT, and it defines no
        /// ID column.
        /// </summary>
        public static string CreateTableCommand = "CREATE  TABLE  IF NOT EXISTS " + TableName + " ("
            + KEY_CityKey + " TEXT PRIMARY KEY, "
            + KEY_City + " TEXT, "
            + KEY_TypeDay + " TEXT, "
            + KEY_TypeNight + " TEXT, "
            + KEY_TempH + " TEXT, "
            + KEY_TempL + " TEXT, "
            + KEY_UpdateTime + " LONG, "
            + KEY_WeatherXMLContent + " TEXT); ";

        #endregion static

        private int _ID;
        private string _CityKey;
        private string _CityName;
        /// <summary>
        /// Placeholder text shows until real forecast data is copied in, and the two temperature
        /// fields start as the unit sign alone.
        /// </summary>
        private string _TypeDay = "暂无";
        private string _TypeNight = "暂无";
        private string _TempH = "℃";
        private string _TempL = "℃";
        private string _WeatherXMLContent = "";
        private DateTime _UpdateTime;
        private string _Alias = "";
        private string _Type = "";
        private string _Qiwen = "";
        private string _ImgtypeSource = "";

        [Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]
        public int ID
        {
            get { return _ID; }
            set
            {
                if (_ID != value)
                {
                    NotifyPropertyChanging("ID");
                    _ID = value;
                    NotifyPropertyChanged("ID");
                }
            }
        }

        [Column]
        public string CityKey
        {
            get { return _CityKey; }
            set
            {
                if (_CityKey != value)
                {
                    NotifyPropertyChanging("CityKey");
                    _CityKey = value;
                    NotifyPropertyChanged("CityKey");
                }
            }
        }

        [Column]
        public string CityName
        {
            get { return _CityName; }
            set
            {
                if (_CityName != value)
                {
                    NotifyPropertyChanging("CityName");
                    _CityName = value;
                    NotifyPropertyChanged("CityName");
                }
            }
        }

        [Column]
        public string TypeDay
        {
            get { return _TypeDay; }
            set
            {
                // Null is ignored here and in the other three forecast setters, so a missing value
                // from the forecast keeps the previous text instead of clearing it.
                if (value != null && _TypeDay != value)
                {
                    NotifyPropertyChanging("TypeDay");
                    _TypeDay = value;
                    NotifyPropertyChanged("TypeDay");
                }
            }
        }

        [Column]
        public string TypeNight
        {
            get { return _TypeNight; }
            set
            {
                if (value != null && _TypeNight != value)
                {
                    NotifyPropertyChanging("TypeNight");
                    _TypeNight = value;
                    NotifyPropertyChanged("TypeNight");
                }
            }
        }

        [Column]
        public string TempH
        {
            get { return _TempH; }
            set
            {
                if (value != null && _TempH != value)
                {
                    NotifyPropertyChanging("TempH");
                    _TempH = value;
                    NotifyPropertyChanged("TempH");
                }
            }
        }

        [Column]
        public string TempL
        {
            get { return _TempL; }
            set
            {
                if (value != null && _TempL != value)
                {
                    NotifyPropertyChanging("TempL");
                    _TempL = value;
                    NotifyPropertyChanged("TempL");
                }
            }
        }

        /// <summary>
        /// NText suits the large XML payload, and UpdateCheck.Never leaves this column out of LINQ
        /// to SQL's optimistic concurrency comparison when the row is updated.
        /// </summary>
        [Column(DbType = "NText", UpdateCheck = UpdateCheck.Never)]
        public string WeatherXMLContent
        {
            get { return _WeatherXMLContent; }
            set
            {
                if (_WeatherXMLContent != value)
                {
                    NotifyPropertyChanging("WeatherXMLContent");
                    _WeatherXMLContent = value;
                    NotifyPropertyChanged("WeatherXMLContent");
                }
            }
        }

        [Column]
        public DateTime UpdateTime
        {
            get { return _UpdateTime; }
            set
            {
                if (_UpdateTime != value)
                {
                    NotifyPropertyChanging("UpdateTime");
                    _UpdateTime = value;
                    NotifyPropertyChanged("UpdateTime");
                }
            }
        }

        /// <summary>
        /// 城市简写,中国=>中国,哈尔滨  =>哈尔滨,化德塔拉图 =>化德塔...
        /// </summary>
        public string Alias
        {
            get
            {
                // Names longer than four characters become their first three plus "...", so a
                // five-character name gives three characters and "...", while a four-character
                // name is kept whole and null or empty gives "".
                var str = string.IsNullOrEmpty(CityName) ? ""
                    : CityName.Length > 4 ? CityName.Substring(0, 3) + "..." : CityName;

                // Reading compares the fresh value with the cached field and raises change events
                // when they differ. Setting CityName raises nothing for Alias, so views see a new
                // alias only after something reads it again.
                if (str != _Alias)
                {
                    NotifyPropertyChanging("Alias");
                    _Alias = str;
                    NotifyPropertyChanged("Alias");
                }

                return _Alias;
            }
        }

        /// <summary>
        /// 城市天气类型
        /// </summary>
        public string Type
        {
            get
            {
                // Picks the day or night condition by EtouchTools.isDay() at the moment of
                // reading, mapping null or empty to "". The result can change with the clock while
                // the stored columns stay the same.
                var str = EtouchTools.isDay() ? (string.IsNullOrEmpty(TypeDay) ? "" : TypeDay)
                    : (string.IsNullOrEmpty(TypeNight) ? "" : TypeNight);
                if (str != _Type)
                {
                    NotifyPropertyChanging("Type");
                    _Type = str;
                    NotifyPropertyChanged("Type");
                }

                return _Type;
            }
        }

        /// <summary>
        /// 气温
        /// </summary>
        public string Qiwen
        {
            get
            {
                // Joins TempH and TempL with a slash, so with the initial values this reads "℃/℃".
                var str = "";
                str += TempH;
                str += "/";
                str += TempL;

                if (str != _Qiwen)
                {
                    NotifyPropertyChanging("Qiwen");
                    _Qiwen = str;
                    NotifyPropertyChanged("Qiwen");
                }

                return _Qiwen;
            }
        }
        /// <summary>
        /// 图标
        /// </summary>
        public string ImgtypeSource
        {
            get
            {
                // Builds the icon URI from the current Type and the same day check, passing false
                // as the third argument, and keeps its string form for binding. Reading Type here
                // can itself raise Type's change events.
                var str = Tools.GetWeatherIconFileUri(Type, EtouchTools.isDay(), false).ToString();
                if (str != _ImgtypeSource)
                {
                    NotifyPropertyChanging("ImgtypeSource");
                    _ImgtypeSource = str;
                    NotifyPropertyChanged("ImgtypeSource");
                }

                return _ImgtypeSource;
            }
        }
        /// <summary>
        /// 在Scrol等界面绑定的城市磁贴启用属性
        /// </summary>
        public string IsNotStart
        {
            get
            {
                // Searches the active tiles for one whose navigation URI contains
                // WeatherView.xaml?citykey= followed by this CityKey, as a substring match that
                // repeats on every read.
                var tile = ShellTile.ActiveTiles.FirstOrDefault(t => t.NavigationUri.ToString().Contains("WeatherView.xaml?citykey=" + CityKey));
                // Returns strings rather than bool: "False" when such a tile is pinned and "True"
                // when none is.
                if (tile != null) return "False";
                return "True";
            }
        }

        #region
        /// <summary>
        /// Copies the city name, the high and low temperatures through model.TempDisplay, and the
        /// day and night conditions from one forecast entry, index 0 when isHome is true and
        /// otherwise index 1. A null model leaves the item untouched.
        /// </summary>
        public void InitCityWeatherItemFromWeatherViewModel(WeatherViewModel model,bool isHome=false)
        {
            if (model == null)
                return;
            // Any failure, such as a forecast list too short for the index, is written to debug
            // output and swallowed. CityName is assigned before that point, so the item can hold a
            // new name with old forecast values.
            try
            {
                int i = isHome ? 0 : 1;
                CityName = model.city;
                TempH = model.TempDisplay(model.forecast[i].high);
                TempL = model.TempDisplay(model.forecast[i].low);
                TypeDay = model.forecast[i].day.type;
                TypeNight = model.forecast[i].night.type;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }
        #endregion

        #region INotifyPropertyChanged
        /// <summary>
        /// The empty starting delegate lets NotifyPropertyChanged invoke the event with no null
        /// check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        void NotifyPropertyChanged(String propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion I Notify property Changed 

        #region INotifyPropertyChanging
        public event PropertyChangingEventHandler PropertyChanging = delegate { };
        void NotifyPropertyChanging(String propertyName)
        {
            PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
        }
        #endregion INotifyPropertyChanging 

    }


    /// <summary>
    /// Plain binding item for a city choice list.
    /// </summary>
    public class SelectedCity
    {
        public int id { get; set; }
        public string name { get; set; }
        public string cityKey { get; set; }
        public string level { get; set; }

        public string IsCity
        {
            get
            {
                // Yields a Visibility-style string: "Collapsed" when level is exactly "city", and
                // "Visible" for any other value, including null.
                return level == "city" ? "Collapsed" : "Visible";
            }
        }
    }

    /// <summary>
    /// Plain container for a location lookup result, with four string fields and no checks.
    /// </summary>
    public class LocationCity
    {
        public string status { get; set; }
        public string province { get; set; }
        public string city { get; set; }
        public string district { get; set; }
    }
}
