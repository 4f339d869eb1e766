/*
 * Builds and publishes live tiles: the app's primary calendar tile, per-city weather tiles and
 * per-note tiles. For the primary tile, PrepareMainTileData must run first to fill resultArray and
 * currentDate. The GetMain_* methods then write each face's text lines to small files in isolated
 * storage. UpdateMainTileUnder78 or UpdateMainTileBeyond78 read those files back and push
 * StandardTileData or FlipTileData to the first active tile. Because faces live in storage,
 * drawing and publishing can happen in separate calls, and a face never drawn reads back as blank.
 * On/off and style flags decide whether tile text is filled or cleared. Weather and note tiles are
 * found by their navigation URIs and updated through the supplied Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using EtouchFun;
using ECalendarClassLibrary.Model;
using ECalendarClassLibrary.ViewModel;
using Microsoft.Phone.Shell;

namespace ECalendarClassLibrary.Helper
{
    /// <summary>
    /// 活动磁贴：主磁贴（日期、农历、星期、当天节日、天气；ECalendar和经典两种样式；中、宽两种尺寸；7.8之前和之后），
    /// 天气磁贴和记事磁贴。主磁贴的每一面先画到磁贴目录里（可以分几次后台任务画），发布时读回来填进磁贴数据；
    /// 这里只画文字，宽磁贴只有背面一处文字，所以正面、背面各占一行。
    /// </summary>
    public class TileHelper
    {
        //7.8起有翻转磁贴和宽磁贴
        public static bool IsTargetedVersion
        {
            // Type.GetType returns null when the named type can't be found. A null result
            // therefore selects the StandardTileData path.
            get { return Type.GetType("Microsoft.Phone.Shell.FlipTileData, Microsoft.Phone") != null; }
        }

        /// <summary>
        /// PrepareMainTileData的结果：[0]年 [1]月 [2]日 [3]星期 [4]干支年 [5]生肖 [6]农历月 [7]农历日
        /// [8]当天的节日（空格隔开） [9]节气或数九、三伏 [10]是否经典样式（"True"/"False"）
        /// </summary>
        public string[] resultArray;
        /// <summary>
        /// This flag is public because PrepareMainTileData copies it into resultArray[10].
        /// </summary>
        public bool isMainClassical;
        /// <summary>
        /// PrepareMainTileData overwrites this value, so the initial DateTime.Now only matters if a
        /// face method runs before it.
        /// </summary>
        public DateTime currentDate = DateTime.Now;

        /// <summary>
        /// These default to on. A constructor that reads only one kind of settings leaves the other
        /// kind on; e.g. TileHelper("calendar") keeps isWeatherOn true.
        /// </summary>
        private bool isMainOn = true;
        private bool isWeatherOn = true;
        private bool isWeatherClassical;
        private bool isNoteClassical;

        /// <summary>
        /// 天气磁贴和记事磁贴，按磁贴设置页存下的设置
        /// </summary>
        public TileHelper()
            : this("weather")
        {
            // Only index 1, the style, is used for note tiles. A missing setting yields "1", which
            // makes note tiles non-classical.
            isNoteClassical = ReadSettings("NoteTileSettings")[1] != "1";
        }

        /// <summary>
        /// "calendar"为主磁贴，"weather"为天气磁贴，按磁贴设置页存下的设置
        /// </summary>
        public TileHelper(string kind)
        {
            if (kind == "calendar")
            {
                // settings[0] is the switch and settings[1] the style. Any style value other than
                // exactly "1" counts as classical.
                string[] settings = ReadSettings("MainTileSettings");
                isMainOn = settings[0] == "1";
                isMainClassical = settings[1] != "1";
            }
            else
            {
                string[] settings = ReadSettings("WeatherTileSettings");
                isWeatherOn = settings[0] == "1";
                isWeatherClassical = settings[1] != "1";
            }
        }

        /// <summary>
        /// 磁贴设置页给的设置：主磁贴开关和样式、天气磁贴开关和样式、记事磁贴样式，样式为真是经典样式
        /// </summary>
        public TileHelper(bool mainOn, bool mainClassical, bool weatherOn, bool weatherClassical, bool noteClassical)
        {
            isMainOn = mainOn;
            isMainClassical = mainClassical;
            isWeatherOn = weatherOn;
            isWeatherClassical = weatherClassical;
            isNoteClassical = noteClassical;
        }

        //"开关_样式"：开关"1"为开，样式"1"为ECalendar样式、其余为经典样式；没有设置时为开、ECalendar样式
        private static string[] ReadSettings(string key)
        {
            // This takes the first cache row with the given key. A stored value must contain "_"
            // so that Split yields two elements; otherwise the callers' [1] index throws
            // IndexOutOfRangeException.
            AppCache item = InstanceHelper.GetUserDataContext().AppCaches.FirstOrDefault(a => a.Key == key);
            // When no row exists, the tile is on and uses the ECalendar style.
            return item == null ? new string[] { "1", "1" } : item.Value.Split('_');
        }

        #region 主磁贴

        /// <summary>
        /// 一次画完并发布主磁贴，weather为宽磁贴上的一行天气
        /// </summary>
        public void UpdateMainTile(string weather)
        {
            // Every face reads resultArray and currentDate, so the data must be prepared before
            // any face is drawn. Here it is prepared for the current moment.
            PrepareMainTileData(DateTime.Now);
            // Only the chosen style's medium faces are drawn. Both styles write the same face
            // files, so this replaces whatever the other style left there.
            if (isMainClassical)
            {
                GetMain_Background_Medium_Classical();
                GetMain_BackBackground_Medium_Classical();
            }
            else
            {
                GetMain_Background_Medium_ECalendar();
                GetMain_BackBackground_Medium_ECalendar();
            }
            // Wide faces are drawn only when FlipTileData exists, because only that data type has
            // a wide back field to show them.
            if (IsTargetedVersion)
            {
                GetMain_Background_Wide_ECalendar(weather);
                GetMain_BackBackground_Wide_ECalendar();
                UpdateMainTileBeyond78();
            }
            else
            {
                UpdateMainTileUnder78();
            }
        }

        /// <summary>
        /// 算出date这一天主磁贴要显示的内容，存入resultArray
        /// </summary>
        public void PrepareMainTileData(DateTime date)
        {
            currentDate = date;
            CnNongLiManager cnlm = new CnNongLiManager();
            // The result is used by index below. [0] goes to AnimalsYear and [3] to cyclicalm. [1]
            // and [2] are 1-based month and day, hence the -1 when indexing the name tables. [6]
            // equals 1 for a leap month.
            int[] nongli = cnlm.calGongliToNongli(date.Year, date.Month, date.Day);

            //当天的节日：和首页月历一样，节日事件加上母亲节、父亲节、复活节、感恩节
            List<string> festivals = new TimerHelper(date.AddDays(1 - date.Day)).HandelOneMonthEvents((int)ConstBase.ContentType.FESTIVAL)
                .Where(e => e.lineType == (int)ConstBase.ContentType.FESTIVAL && e.leftDaysCompare == date.Day).Select(e => e.title).ToList();
            // The query above starts TimerHelper on the 1st of the month, so its leftDaysCompare
            // holds the day number and can be matched against date.Day. It asks for FESTIVAL and
            // later types, then keeps only festivals. Each floating-festival method below returns
            // -1 outside its own month, so it never matches a real day by accident.
            EtouchTools tools = new EtouchTools();
            if (tools.GetMotherDay(date.Year, date.Month) == date.Day) festivals.Add("母亲节");
            if (tools.GetFatherDay(date.Year, date.Month) == date.Day) festivals.Add("父亲节");
            if (tools.GetEasterDay(date.Year, date.Month) == date.Day) festivals.Add("复活节");
            if (tools.GetThanksgiving(date.Year, date.Month) == date.Day) festivals.Add("感恩节");

            CnJieQiManager jieqiManager = new CnJieQiManager(date.Year, date.Month);
            string jieqi = jieqiManager.getJieQi(date.Day);
            // When the day has no solar term, element 0 of getShuJiuOrShufu is taken as-is for
            // resultArray[9].
            if (string.IsNullOrEmpty(jieqi))
            {
                jieqi = jieqiManager.getShuJiuOrShufu(date.Day)[0];
            }

            // The face methods read this array by fixed index, so reordering entries means
            // updating each of them.
            resultArray = new string[]
            {
                date.Year.ToString(),
                date.Month.ToString(),
                date.Day.ToString(),
                ConstBase.WEEKDAYSINCH[(int)date.DayOfWeek],
                cnlm.cyclicalm(nongli[3]),
                cnlm.AnimalsYear(nongli[0]),
                (nongli[6] == 1 ? "闰" : "") + CnNongLiManager.lunarMonth[nongli[1] - 1],
                CnNongLiManager.lunarDate[nongli[2] - 1],
                string.Join(" ", festivals),
                jieqi,
                isMainClassical.ToString()
            };
        }

        //当天的节日和节气
        private string DayNote()
        {
            // Trim drops the joining space when either part is empty. A day with neither festival
            // nor term therefore yields "", which callers test by Length.
            return (resultArray[8] + " " + resultArray[9]).Trim();
        }

        //干支年和生肖，如"丙午马年"
        private string YearName()
        {
            return resultArray[4] + resultArray[5] + "年";
        }

        /// <summary>
        /// 中磁贴正面，ECalendar样式：公历日期和星期
        /// </summary>
        public void GetMain_Background_Medium_ECalendar()
        {
            DrawFace("main_medium_front", string.Format("{0}月{1}日 {2}", currentDate.Month, currentDate.Day, ConstBase.WEEKDAYSINCH[(int)currentDate.DayOfWeek]));
        }

        /// <summary>
        /// 中磁贴正面，经典样式：日子和农历
        /// </summary>
        public void GetMain_Background_Medium_Classical()
        {
            DrawFace("main_medium_front", string.Format("{0}日 {1}{2}", currentDate.Day, resultArray[6], resultArray[7]));
        }

        /// <summary>
        /// 中磁贴背面，ECalendar样式：农历和节日，没有节日时为干支年
        /// </summary>
        public void GetMain_BackBackground_Medium_ECalendar()
        {
            // Example: with no festival and no solar term, DayNote() is "", so the second line
            // falls back to YearName().
            DrawFace("main_medium_back", resultArray[6] + resultArray[7], DayNote().Length > 0 ? DayNote() : YearName());
        }

        /// <summary>
        /// 中磁贴背面，经典样式：干支年和星期、节日
        /// </summary>
        public void GetMain_BackBackground_Medium_Classical()
        {
            // The weekday is always present, so the second line is never empty; Trim only removes
            // the trailing space when DayNote() is "".
            DrawFace("main_medium_back", YearName(), (resultArray[3] + " " + DayNote()).Trim());
        }

        /// <summary>
        /// 宽磁贴正面：公历、星期、农历和一行天气
        /// </summary>
        public void GetMain_Background_Wide_ECalendar(string weather)
        {
            // Trim removes the trailing space when weather is empty.
            DrawFace("main_wide_front", string.Format("{0}年{1}月{2}日 {3} {4}{5} {6}", currentDate.Year, currentDate.Month, currentDate.Day,
                ConstBase.WEEKDAYSINCH[(int)currentDate.DayOfWeek], resultArray[6], resultArray[7], weather).Trim());
        }

        /// <summary>
        /// 宽磁贴背面：干支年和节日
        /// </summary>
        public void GetMain_BackBackground_Wide_ECalendar()
        {
            DrawFace("main_wide_back", (YearName() + " " + DayNote()).Trim());
        }

        /// <summary>
        /// 7.0/7.1：用画好的中磁贴两面发布主磁贴
        /// </summary>
        public void UpdateMainTileUnder78()
        {
            // ReadFace always returns at least two elements, so back[1] is valid even for a
            // one-line or missing face.
            string[] back = ReadFace("main_medium_back");
            // Starting from empty strings means a switched-off tile has its old text cleared
            // rather than left in place.
            StandardTileData data = new StandardTileData { Title = "", BackTitle = "", BackContent = "" };
            if (isMainOn)
            {
                data.Title = ReadFace("main_medium_front")[0];
                data.BackTitle = back[0];
                data.BackContent = back[1];
            }
            // The first entry of ShellTile.ActiveTiles is the application's primary tile;
            // secondary weather and note tiles are untouched.
            ShellTile.ActiveTiles.First().Update(data);
        }

        /// <summary>
        /// 7.8起：用画好的中、宽磁贴各面发布主磁贴
        /// </summary>
        public void UpdateMainTileBeyond78()
        {
            string[] back = ReadFace("main_medium_back");
            FlipTileData data = new FlipTileData { Title = "", BackTitle = "", BackContent = "", WideBackContent = "" };
            if (isMainOn)
            {
                data.Title = ReadFace("main_medium_front")[0];
                data.BackTitle = back[0];
                data.BackContent = back[1];
                // The wide back has a single text field, so the wide front and back lines are
                // joined into it with a newline.
                data.WideBackContent = ReadFace("main_wide_front")[0] + "\n" + ReadFace("main_wide_back")[0];
            }
            ShellTile.ActiveTiles.First().Update(data);
        }

        private static string FacePath(string face)
        {
            return ConstBase.PATHTILEIMAGE + "/" + face + ".txt";
        }

        /// <summary>
        /// Lines are joined with "\n", and FileMode.Create replaces any earlier text for the face.
        /// CreateDirectory runs on every call so that the very first write has its folder.
        /// </summary>
        private static void DrawFace(string face, params string[] lines)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.CreateDirectory(ConstBase.PATHTILEIMAGE);
                using (StreamWriter writer = new StreamWriter(store.OpenFile(FacePath(face), FileMode.Create, FileAccess.Write)))
                {
                    writer.Write(string.Join("\n", lines));
                }
            }
        }

        //没画过的面为空白
        private static string[] ReadFace(string face)
        {
            // Starting from "\n" makes a missing file split into {"", ""}.
            string text = "\n";
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(FacePath(face)))
                {
                    using (StreamReader reader = new StreamReader(store.OpenFile(FacePath(face), FileMode.Open, FileAccess.Read)))
                    {
                        // Appending "\n" guarantees at least two elements: "A" gives {"A", ""} and
                        // "A\nB" gives {"A", "B", ""}. Callers can therefore always read [0] and
                        // [1].
                        text = reader.ReadToEnd() + "\n";
                    }
                }
            }
            return text.Split('\n');
        }

        #endregion

        #region 天气磁贴

        /// <summary>
        /// 天气磁贴：正面城市，背面天气、温度、空气质量和预警；关闭时只有城市
        /// </summary>
        public ShellTileData GetWeatherTileData(WeatherViewModel model)
        {
            // The city title is set before any check. A tile that is switched off or lacks a
            // forecast still shows its city, with its back cleared.
            StandardTileData data = new StandardTileData { Title = model.city, BackTitle = "", BackContent = "" };
            if (isWeatherOn && model.forecast.Count > 0)
            {
                Weather today = model.forecast[0];
                string temp = model.TempDisplay(today.low) + "~" + model.TempDisplay(today.high);
                // A negative aqi is treated as unavailable and omitted. The leading spaces in air
                // and alarm are why the back text is trimmed when one of them is missing.
                string air = model.enviroment.aqi >= 0 ? " 空气" + model.enviroment.aqi : "";
                string alarm = string.IsNullOrEmpty(model.alarm.alarmType) ? "" : " " + model.alarm.alarmType + model.alarm.alarmDegree + "预警";
                if (isWeatherClassical)
                {
                    data.BackTitle = model.city + " " + today.type;
                    data.BackContent = temp + alarm;
                }
                else
                {
                    // The ECalendar style replaces the plain city title with city plus current
                    // temperature.
                    data.Title = model.city + " " + model.TempDisplay(model.wendu);
                    data.BackTitle = today.type + " " + temp;
                    data.BackContent = (air + alarm).Trim();
                }
            }
            return data;
        }

        /// <summary>
        /// 用天气刷新一个天气磁贴，没有解析出天气时磁贴不变
        /// </summary>
        public void UpdateWeatherTile(ShellTile tile, WeatherViewModel model)
        {
            if (model != null)
            {
                // A null model leaves the tile unchanged instead of clearing it.
                tile.Update(GetWeatherTileData(model));
            }
        }

        /// <summary>
        /// 用各城市存下的天气刷新全部天气磁贴
        /// </summary>
        public void UpdateAllWeatherTiles(Dispatcher dispatcher, UserDataContext context)
        {
            // Each tile's city key is the digit run after "citykey=". A tile whose key has no
            // stored XML is skipped and keeps its old content.
            foreach (ShellTile tile in ShellTile.ActiveTiles.Where(t => t.NavigationUri.OriginalString.Contains("WeatherView.xaml?citykey=")))
            {
                string cityKey = Regex.Match(tile.NavigationUri.OriginalString, "citykey=([0-9]+)").Groups[1].Value;
                CityWeatherItem city = context.CityWeathers.FirstOrDefault(c => c.CityKey == cityKey);
                if (city != null && !string.IsNullOrEmpty(city.WeatherXMLContent))
                {
                    WeatherViewModel model = new XMLParser().ParserWeatherXMLForTile(city.WeatherXMLContent);
                    // Parsing runs on the calling thread, and only the tile update is queued to
                    // the dispatcher's thread. Because model is declared inside the loop, each
                    // queued update keeps its own parsed data.
                    dispatcher.BeginInvoke(() => UpdateWeatherTile(tile, model));
                }
            }
        }

        #endregion

        #region 记事磁贴

        /// <summary>
        /// 记事磁贴：标题（note）、时间和记事正文（title）
        /// </summary>
        public ShellTileData GetNoteTileData(NoteViewModel model)
        {
            if (isNoteClassical)
            {
                // The two styles differ only in which of note and dateTimeShow goes on the front;
                // model.title always fills BackContent.
                return new StandardTileData { Title = model.dateTimeShow, BackTitle = model.note, BackContent = model.title };
            }
            return new StandardTileData { Title = model.note, BackTitle = model.dateTimeShow, BackContent = model.title };
        }

        public void UpdateNoteTile(ShellTile tile, NoteViewModel model)
        {
            tile.Update(GetNoteTileData(model));
        }

        /// <summary>
        /// 用记事的当前内容刷新全部记事磁贴
        /// </summary>
        public void UpdateAllNoteTiles(Dispatcher dispatcher, UserDataContext context)
        {
            // Each tile is matched to a stored row by the digits after "id=". A tile whose row no
            // longer exists is left unchanged.
            foreach (ShellTile tile in ShellTile.ActiveTiles.Where(t => t.NavigationUri.OriginalString.Contains("View/Note/DetailView.xaml?id=")))
            {
                int id = Convert.ToInt32(Regex.Match(tile.NavigationUri.OriginalString, "id=([0-9]+)").Groups[1].Value);
                ContentItem item = context.Contents.FirstOrDefault(c => c.id == id);
                if (item != null)
                {
                    // The stored row's date, time and text fields are copied into a fresh view
                    // model for each note.
                    NoteViewModel model = new NoteViewModel
                    {
                        id = item.id,
                        syear = item.syear,
                        smonth = item.smonth,
                        sdate = item.sdate,
                        note = item.note,
                        title = item.title,
                        shour = item.shour,
                        sminute = item.sminute
                    };
                    dispatcher.BeginInvoke(() => UpdateNoteTile(tile, model));
                }
            }
        }

        #endregion
    }
}
