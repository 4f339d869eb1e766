/*
 * Converts between XML and objects in two ways: generic XmlSerializer helpers that save, load and
 * round-trip objects through files or strings, and hand-written LINQ to XML readers that turn
 * specific server response documents into view models. Each reader parses the whole string with
 * XDocument.Parse, finds its expected root element, pulls child elements by name and fills a model
 * it creates itself. The class has no fields, so the readers share no state and can be called in
 * any order on one instance or several. The readers report failure through their return value, not
 * an exception: depending on the method, this is a null result, a model with status -1, or a model
 * holding only a non-OK server status. Apart from the few elements that are checked first, a
 * missing element makes .Value throw, and the whole result is discarded.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Linq;
using EtouchFun;
using ECalendarClassLibrary.ViewModel;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using ECalendarClassLibrary.Model;

namespace ECalendarClassLibrary.Helper
{
    /// <summary>
    /// Holds no fields; the static members handle XmlSerializer round trips and the instance
    /// members parse response XML, so sharing one instance or creating one per call behaves the
    /// same.
    /// </summary>
    public class XMLParser
    {
        #region Serialize and Deserialize
        /// <summary>
        /// 指定Xml输出位置和对象保存Xml
        /// </summary>
        /// <param name="filePath">输出位置</param>
        /// <param name="obj">需要序列化对象</param>
        /// <param name="type">类型</param>
        public static void SaveXml(string filePath, object obj, Type type)
        {
            // new StreamWriter(filePath) creates the file or truncates an existing one, so old
            // content is replaced, not appended to; unlike XmlSerialize, any I/O or serialization
            // exception reaches the caller.
            using (StreamWriter sw = new StreamWriter(filePath))
            {
                // type should be the runtime type of obj or a base it derives from; XmlSerializer
                // needs a public parameterless constructor on that type and throws
                // InvalidOperationException when it cannot build a serializer for it.
                XmlSerializer serializer = new XmlSerializer(type);
                serializer.Serialize(sw, obj);
            }
        }

        /// <summary>
        /// 从filePath 获得类 反序列化
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static object LoadXml(string filePath, Type type)
        {
            // A missing file yields null instead of an exception, but a file that exists yet holds
            // XML for another type still throws from Deserialize, as do read errors.
            if (!System.IO.File.Exists(filePath))
            {
                return null;
            }
            object serchResult;
            using (StreamReader sr = new StreamReader(filePath))
            {
                XmlSerializer serializer = new XmlSerializer(type);
                // The result is returned as object, so the caller casts it to the same type that
                // was passed in.
                serchResult = serializer.Deserialize(sr);
            }
            return serchResult;
        }

        /// <summary>
        /// 将指定对象序列化为XML字符
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string XmlSerialize<T>(T obj)
        {
            // string.Empty is also the result when serialization fails, because the catch only
            // writes the message to the debug output.
            string xmlString = string.Empty;
            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(T));
                using (var memoryStream = new MemoryStream())
                {
                    ser.Serialize(memoryStream, obj);
                    // Serialize leaves the stream positioned at its end; rewinding to 0 lets the
                    // reader see the bytes just written, and without it ReadToEnd would return an
                    // empty string.
                    memoryStream.Position = 0;
                    xmlString = new StreamReader(memoryStream).ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return xmlString;
        }

        /// <summary>
        /// Inverse of XmlSerialize: it parses a string back into T, swallowing any exception into
        /// the debug output.
        /// </summary>
        public static T XmlDeserialize<T>(string xmlString)
        {
            // default(T) is returned on any failure: null for reference types and a zero-filled
            // value for value types, so for a value type a failed parse looks the same as a
            // genuine default value.
            T model = default(T);

            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(T));
                // The string is encoded as UTF-8 bytes and read back through an XmlReader; an
                // empty or malformed string makes Deserialize throw, and the catch then yields the
                // default result.
                using (Stream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xmlString)))
                {
                    using (XmlReader reader = XmlReader.Create(stream))
                    {
                        model = (T)ser.Deserialize(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return model;
        }
        #endregion

        /// <summary>
        /// xml解析 Tile
        /// </summary>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        public WeatherViewModel ParserWeatherXMLForTile(string xmlString)
        {
            // A new EtouchTools is created per call, and its GetNumbersFromString is applied to
            // wendu, aqi, high and low before they are stored.
            EtouchTools tools = new EtouchTools();
            WeatherViewModel model = new WeatherViewModel();
            Weather forecast = null;

            try
            {
                // XDocument.Parse throws on null or malformed input; the catch below turns that,
                // and any NullReferenceException from a missing element's .Value, into a null
                // result.
                XDocument xdoc = XDocument.Parse(xmlString);
                var resp = xdoc.Element("resp");
                // A document without a resp root, or one carrying an error child, is reported
                // exactly like a parse failure, with null.
                if (resp == null || resp.Element("error") != null)
                {
                    return null;
                }

                model.city = resp.Element("city").Value;
                model.updatetime = resp.Element("updatetime").Value;
                model.wendu = tools.GetNumbersFromString(resp.Element("wendu").Value);
                model.fengli = resp.Element("fengli").Value;
                model.shidu = resp.Element("shidu").Value;

                model.fengxiang = resp.Element("fengxiang").Value;

                // environment and alarm are optional. When they are absent, model.enviroment and
                // model.alarm keep what the WeatherViewModel constructor gave them. When they are
                // present, the code writes into those objects without creating them, so they must
                // already exist, or the assignment throws and the method returns null.
                var environment = resp.Element("environment");
                if (environment != null)
                {
                    model.enviroment.aqi = tools.GetNumbersFromString(environment.Element("aqi").Value);
                }

                var alarm = resp.Element("alarm");

                if (alarm != null)
                {
                    model.alarm.alarmType = alarm.Element("alarmType").Value;
                    model.alarm.alarmDegree = alarm.Element("alarmDegree").Value;
                }

                // A missing forecast element makes Element return null and the Elements call
                // throw, so the whole result becomes null; an empty forecast element just leaves
                // the list empty.
                var items = resp.Element("forecast").Elements("weather");
                foreach (var item in items)
                {
                    // Each entry gets a new Weather whose day and night parts are filled in place,
                    // so Weather has to provide those sub-objects itself.
                    forecast = new Weather();
                    forecast.date = item.Element("date").Value;
                    forecast.high = tools.GetNumbersFromString(item.Element("high").Value);
                    forecast.low = tools.GetNumbersFromString(item.Element("low").Value);

                    var day = item.Element("day");
                    forecast.day.type = day.Element("type").Value;
                    forecast.day.fengxiang = day.Element("fengxiang").Value;
                    forecast.day.fengli = day.Element("fengli").Value;

                    var night = item.Element("night");
                    forecast.night.type = night.Element("type").Value;
                    forecast.night.fengxiang = night.Element("fengxiang").Value;
                    forecast.night.fengli = night.Element("fengli").Value;

                    // The count check comes after the Add, so with five weather entries the list
                    // ends holding entries one to three, while with two entries both are kept and
                    // the loop ends normally.
                    model.forecast.Add(forecast);

                    //只显示三天的天气
                    if (model.forecast.Count >= 3)
                        break;
                }

                return model;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// xml解析 Home
        /// </summary>
        /// <param name="xmlString"></param>
        /// <returns></returns>

        public WeatherViewModel ParserWeatherXMLForHome(string xmlString)
        {
            // This Home variant reads the same current readings as the tile parser except
            // fengxiang, and skips environment and alarm. It keeps every forecast entry with no
            // three-entry limit and takes only the weather type for day and night, leaving their
            // wind fields unset.
            EtouchTools tools = new EtouchTools();
            WeatherViewModel model = new WeatherViewModel();
            Weather forecast = null;

            try
            {
                XDocument xdoc = XDocument.Parse(xmlString);
                var resp = xdoc.Element("resp");
                if (resp == null || resp.Element("error") != null)
                {
                    return null;
                }

                model.city = resp.Element("city").Value;
                model.updatetime = resp.Element("updatetime").Value;
                model.wendu = tools.GetNumbersFromString(resp.Element("wendu").Value);
                model.fengli = resp.Element("fengli").Value;
                model.shidu = resp.Element("shidu").Value;


                // All weather entries are added in document order, so list index 0 is the first
                // forecast entry in the XML.
                var items = resp.Element("forecast").Elements("weather");
                foreach (var item in items)
                {
                    forecast = new Weather();
                    forecast.date = item.Element("date").Value;
                    forecast.high = tools.GetNumbersFromString(item.Element("high").Value);
                    forecast.low = tools.GetNumbersFromString(item.Element("low").Value);

                    var day = item.Element("day");
                    forecast.day.type = day.Element("type").Value;

                    var night = item.Element("night");
                    forecast.night.type = night.Element("type").Value;

                    model.forecast.Add(forecast);
                }

                return model;
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// xml解析 Detail
        /// </summary>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        public WeatherViewModel ParserWeatherXML(string xmlString)
        {
            // This Detail variant is the fullest reader: it fills every environment and alarm
            // field, adds a yesterday entry, then all forecast days and the zhishu list.
            EtouchTools tools = new EtouchTools();
            WeatherViewModel model = new WeatherViewModel();
            Weather forecast = null;

            try
            {
                XDocument xdoc = XDocument.Parse(xmlString);
                var resp = xdoc.Element("resp");
                if (resp == null || resp.Element("error") != null)
                {
                    return null;
                }

                model.city = resp.Element("city").Value;
                model.updatetime = resp.Element("updatetime").Value;
                model.wendu = tools.GetNumbersFromString(resp.Element("wendu").Value);
                model.fengli = resp.Element("fengli").Value;
                model.shidu = resp.Element("shidu").Value;

                model.fengxiang = resp.Element("fengxiang").Value;
                // Inside environment every listed child is required; a present environment block
                // that lacks, for example, no2 makes the whole result null, not just an empty no2.
                var environment = resp.Element("environment");
                if (environment != null)
                {
                    model.enviroment.aqi = tools.GetNumbersFromString(environment.Element("aqi").Value);
                    model.enviroment.pm25 = tools.GetNumbersFromString(environment.Element("pm25").Value);
                    model.enviroment.suggest = environment.Element("suggest").Value;
                    model.enviroment.quality = environment.Element("quality").Value;
                    model.enviroment.MajorPollutants = environment.Element("MajorPollutants").Value;
                    model.enviroment.o3 = tools.GetNumbersFromString(environment.Element("o3").Value);
                    model.enviroment.co = tools.GetNumbersFromString(environment.Element("co").Value);
                    model.enviroment.pm10 = tools.GetNumbersFromString(environment.Element("pm10").Value);
                    model.enviroment.so2 = tools.GetNumbersFromString(environment.Element("so2").Value);
                    model.enviroment.no2 = tools.GetNumbersFromString(environment.Element("no2").Value);

                    model.enviroment.time = environment.Element("time").Value;
                }

                var alarm = resp.Element("alarm");

                // Likewise all ten alarm children are required once alarm exists; one missing
                // child discards the entire weather model.
                if (alarm != null)
                {
                    model.alarm.cityKey = alarm.Element("cityKey").Value;
                    model.alarm.cityName = alarm.Element("cityName").Value;
                    model.alarm.alarmType = alarm.Element("alarmType").Value;
                    model.alarm.alarmDegree = alarm.Element("alarmDegree").Value;
                    model.alarm.alarmText = alarm.Element("alarmText").Value;
                    model.alarm.alarm_details = alarm.Element("alarm_details").Value;
                    model.alarm.standard = alarm.Element("standard").Value;
                    model.alarm.suggest = alarm.Element("suggest").Value;
                    model.alarm.imgUrl = alarm.Element("imgUrl").Value;
                    model.alarm.time = alarm.Element("time").Value;
                }
                // yesterday is not optional here: if it is absent, yesterday.Element throws and
                // the method returns null. Its children use the _1 suffix and the short names fx_1
                // and fl_1, which map onto the same fengxiang and fengli fields as the forecast
                // days.
                var yesterday = resp.Element("yesterday");
                forecast = new Weather();
                forecast.date = yesterday.Element("date_1").Value;
                forecast.high = tools.GetNumbersFromString(yesterday.Element("high_1").Value);
                forecast.low = tools.GetNumbersFromString(yesterday.Element("low_1").Value);

                var yesterdayday = yesterday.Element("day_1");
                forecast.day.type = yesterdayday.Element("type_1").Value;
                forecast.day.fengxiang = yesterdayday.Element("fx_1").Value;
                forecast.day.fengli = yesterdayday.Element("fl_1").Value;

                var yesterdaynight = yesterday.Element("night_1");
                forecast.night.type = yesterdaynight.Element("type_1").Value;
                forecast.night.fengxiang = yesterdaynight.Element("fx_1").Value;
                forecast.night.fengli = yesterdaynight.Element("fl_1").Value;

                // Adding yesterday first makes model.forecast[0] the previous day, so the forecast
                // days start at index 1 here, whereas in the tile and home models they start at
                // index 0.
                model.forecast.Add(forecast);



                var items = resp.Element("forecast").Elements("weather");
                foreach (var item in items)
                {
                    forecast = new Weather();
                    forecast.date = item.Element("date").Value;
                    forecast.high = tools.GetNumbersFromString(item.Element("high").Value);
                    forecast.low = tools.GetNumbersFromString(item.Element("low").Value);

                    var day = item.Element("day");
                    forecast.day.type = day.Element("type").Value;
                    forecast.day.fengxiang = day.Element("fengxiang").Value;
                    forecast.day.fengli = day.Element("fengli").Value;

                    var night = item.Element("night");
                    forecast.night.type = night.Element("type").Value;
                    forecast.night.fengxiang = night.Element("fengxiang").Value;
                    forecast.night.fengli = night.Element("fengli").Value;

                    model.forecast.Add(forecast);
                }

                // zhishus is required as well; each zhishu needs name, value and detail children.
                var zhishus = resp.Element("zhishus").Elements("zhishu");
                Zhishu zhishu = null;
                foreach (var item in zhishus)
                {
                    zhishu = new Zhishu();
                    // The full-width colon is stripped before the name is stored and used as the
                    // key for Tools.GetZhiShuIconFileUri, so a name ending in that colon and the
                    // same name without it get the same icon; the lookup result is kept as its
                    // string form.
                    zhishu.name = item.Element("name").Value.Replace("：", "");
                    zhishu.icoUri = Tools.GetZhiShuIconFileUri(zhishu.name).ToString();
                    zhishu.value = item.Element("value").Value;
                    zhishu.detail = item.Element("detail").Value;

                    model.zhishus.Add(zhishu);
                }


                return model;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// xml解析 Theme
        /// </summary>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        public ThemeResponseViewModel ParserThemeXML(string xmlString)
        {
            // Unlike the weather readers, this one never returns null: every exit yields a model,
            // with status -1 for a missing resp or head or any exception.
            ThemeResponseViewModel model = new ThemeResponseViewModel();

            try
            {
                XDocument xdoc = XDocument.Parse(xmlString);
                var resp = xdoc.Element("resp");
                if (resp == null)
                {
                    return new ThemeResponseViewModel { status = -1 };
                }

                var head = resp.Element("head");
                if (head == null)
                {
                    return new ThemeResponseViewModel { status = -1 };
                }

                // status comes from head; any value other than ConstBase.ResponseType.OK ends
                // parsing early with themes, page and pageTotal not set by this method.
                model.status = Convert.ToInt32(head.Element("status").Value);
                if (model.status != (int)ConstBase.ResponseType.OK)
                {
                    return model;
                }

                // themes is created only on the OK path, so an OK response with an empty data
                // block gives an empty list.
                model.themes = new List<ThemeViewModel>();
                model.page = Convert.ToInt32(head.Element("page").Value);
                // page and pageTotal come from head's page and total children; a non-numeric value
                // makes Convert.ToInt32 throw FormatException, and the whole response becomes
                // status -1.
                model.pageTotal = Convert.ToInt32(head.Element("total").Value);

                // data is required on the OK path; without it the Elements call throws and the
                // result is status -1.
                var data = resp.Element("data");
                var items = data.Elements("theme");
                ThemeViewModel theme = null;
                foreach (var item in items)
                {
                    // type is fixed at 1 for every theme read here; themid must parse as Int32, or
                    // the entire response, not just this theme, is discarded as status -1.
                    theme = new ThemeViewModel() { type = 1 };

                    theme.themid = Convert.ToInt32(item.Element("themid").Value);
                    theme.icon = item.Element("icon").Value;
                    theme.title = item.Element("title").Value;
                    theme.background = item.Element("background").Value;

                    model.themes.Add(theme);
                }

                return model;
            }
            catch
            {
                return new ThemeResponseViewModel { status = -1 };
            }
        }

        /// <summary>
        /// xml解析 Ad4Myday
        /// </summary>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        public Ad4MydayViewModel ParserAd4MydayXML(string xmlString)
        {
            // This reader uses the same failure pattern as ParserThemeXML: status -1 for a missing
            // resp or head or any exception, and the bare status for a non-OK response.
            Ad4MydayViewModel model = new Ad4MydayViewModel();

            try
            {
                XDocument xdoc = XDocument.Parse(xmlString);
                var resp = xdoc.Element("resp");
                if (resp == null)
                {
                    return new Ad4MydayViewModel { status = -1 };
                }

                var head = resp.Element("head");
                if (head == null)
                {
                    return new Ad4MydayViewModel { status = -1 };
                }

                model.status = Convert.ToInt32(head.Element("status").Value);
                if (model.status != (int)ConstBase.ResponseType.OK)
                {
                    return model;
                }

                // stories is a flat list: the parts under every story's for element are appended
                // in document order, so two stories with two and three parts give five entries and
                // the story grouping is lost.
                model.stories = new List<Ad4MydayPartViewModel>();

                var data = resp.Element("data");
                var items = data.Elements("story");

                Ad4MydayPartViewModel story = null;
                foreach (var item in items)
                {
                    // Every story needs a for child; one story without it throws and turns the
                    // whole response into status -1.
                    var parts = item.Element("for").Elements("part");
                    foreach (var part in parts)
                    {
                        story = new Ad4MydayPartViewModel();
                        // id, start and end are attributes, not child elements; start and end are
                        // parsed as Int64 and passed through
                        // EtouchTools.ConvertJavaMiliSecondToDateTime before storing.
                        story.id = Convert.ToInt32(part.Attribute("id").Value);
                        story.start = EtouchTools.ConvertJavaMiliSecondToDateTime(Convert.ToInt64(part.Attribute("start").Value));
                        story.end = EtouchTools.ConvertJavaMiliSecondToDateTime(Convert.ToInt64(part.Attribute("end").Value));

                        story.text = part.Element("text").Value;
                        story.image = part.Element("image").Value;
                        story.url = part.Element("url").Value;

                        model.stories.Add(story);
                    }
                }

                return model;
            }
            catch
            {
                return new Ad4MydayViewModel { status = -1 };
            }
        }

        /// <summary>
        /// xml解析 com.sn.a.Ad4Cor插件配置信息 
        /// </summary>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        public List<Ad4CorInsettingViewModel> ParserAd4CorXML(string xmlString)
        {
            // This reader returns null for a missing resp or softlist and for any parse error, but
            // an empty list when softlist exists with no soft children, so callers can tell the
            // two cases apart.
            var model = new List<Ad4CorInsettingViewModel>();

            try
            {
                XDocument xdoc = XDocument.Parse(xmlString);
                var resp = xdoc.Element("resp");
                if (resp == null)
                {
                    return null;
                }

                var softlist = resp.Element("softlist");
                if (softlist == null)
                {
                    return null;
                }

                var items = softlist.Elements("soft");
                Ad4CorInsettingViewModel ad = null;
                foreach (var item in items)
                {
                    // All five children are required per soft entry; one entry lacking des makes
                    // the whole list null rather than skipping that entry.
                    ad = new Ad4CorInsettingViewModel
                    {
                        title = item.Element("title").Value,
                        icon = item.Element("icon").Value,
                        url = item.Element("url").Value,
                        guid = item.Element("guid").Value,
                        des = item.Element("des").Value
                    };

                    model.Add(ad);
                }

                return model;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// xml解析 syncbackcontent 比对后的设置结果，同时包含用户当前所有的message
        /// </summary>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        public JSONSyncBackContent ParserSyncXML(string xmlString)
        {
            // resp and head are not checked first; a missing one makes the next lines throw, and
            // this method then returns null, not a status -1 model.
            var model = new JSONSyncBackContent();

            try
            {
                XDocument xdoc = XDocument.Parse(xmlString);
                var resp = xdoc.Element("resp");
                var head = resp.Element("head");

                // desc is read before the status check, so it is required even for error
                // responses; a non-OK status returns with desc filled and data left unset.
                model.status = Convert.ToInt32(head.Element("status").Value);
                model.desc = head.Element("desc").Value;
                if (model.status != (int)ConstBase.ResponseType.OK)
                {
                    return model;
                }

                var data = resp.Element("data");
                model.data = new JSONSyncBackContentData();

                // token, synced and error are all required on the OK path, even when synced or
                // error has no children.
                model.data.token = data.Element("token").Value;

                #region synced
                //synced比较
                model.data.synced = new List<JSONSyncBackContentDataItem>();
                JSONSyncBackContentDataItem item = null;
                foreach (var element in data.Element("synced").Elements("con"))
                {
                    item = new JSONSyncBackContentDataItem();
                    // uuid is the only optional attribute on a con entry; type, id, catid, tx and
                    // act are required, and id and tx must parse as Int64.
                    if (element.Attribute("uuid") != null)
                    {
                        item.uuid = element.Attribute("uuid").Value;
                    }
                    item.type = element.Attribute("type").Value;
                    item.id = Convert.ToInt64(element.Attribute("id").Value);
                    item.catid = element.Attribute("catid").Value;
                    item.tx = Convert.ToInt64(element.Attribute("tx").Value);
                    item.act = element.Attribute("act").Value;

                    // XElement.Value concatenates all descendant text, so content holds the con
                    // element's text including any nested elements' text, without their markup.
                    item.content = element.Value;

                    model.data.synced.Add(item);
                }
                #endregion

                #region error best to same with synced in server side
                //error回卷
                model.data.error = new List<JSONSyncBackContentDataErrorItem>();
                JSONSyncBackContentDataErrorItem errorItem = null;
                // Error entries are e elements with type, id, act and errorcode attributes; an
                // empty error element gives an empty list, but a missing one makes the whole
                // result null.
                foreach (var element in data.Element("error").Elements("e"))
                {
                    errorItem = new JSONSyncBackContentDataErrorItem();
                    errorItem.type = element.Attribute("type").Value;
                    errorItem.id = Convert.ToInt64(element.Attribute("id").Value);
                    errorItem.act = element.Attribute("act").Value;
                    errorItem.errorcode = element.Attribute("errorcode").Value;
                    model.data.error.Add(errorItem);
                }
                #endregion

                return model;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// xml解析 CatSyncBack 比对后的设置结果，同时包含用户当前所有的message
        /// </summary>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        public JSONSyncBackCat ParserCatXML(string xmlString)
        {
            // This reader returns status -1 on failure like the theme reader, but it does not
            // check resp and head first, so a missing one also lands in the catch and gives status
            // -1.
            var model = new JSONSyncBackCat();

            try
            {
                XDocument xdoc = XDocument.Parse(xmlString);
                var resp = xdoc.Element("resp");
                var head = resp.Element("head");

                model.status = Convert.ToInt32(head.Element("status").Value);
                model.desc = head.Element("desc").Value;

                if (model.status != (int)ConstBase.ResponseType.OK)
                {
                    return model;
                }

                var data = resp.Element("data");
                // The two lists are built in subdata, and model.data is assigned only after both
                // loops have finished.
                var subdata = new JSONSyncBackCatDataData();

                #region add
                //add比较
                subdata.add = new List<JSONSyncCatItem>();
                JSONSyncCatItem item = null;
                foreach (var element in data.Element("add").Elements("cat"))
                {
                    item = new JSONSyncCatItem();
                    // Entries under add require a uuid attribute; entries under full do not read
                    // one, so their uuid stays at the JSONSyncCatItem default.
                    item.uuid = element.Attribute("uuid").Value;
                    item.ctype = element.Element("ctype").Value;
                    item.catid = Convert.ToInt64(element.Element("catid").Value);
                    item.catname = element.Element("catname").Value;
                    item.catimage = element.Element("catimage").Value;

                    subdata.add.Add(item);
                }

                #endregion

                #region full
                //all比较
                subdata.full = new List<JSONSyncCatItem>();
                // The item variable is reused, but each pass creates a new JSONSyncCatItem, so the
                // add and full lists never share objects.
                foreach (var element in data.Element("full").Elements("cat"))
                {
                    item = new JSONSyncCatItem();
                    item.ctype = element.Element("ctype").Value;
                    item.catid = Convert.ToInt64(element.Element("catid").Value);
                    item.catname = element.Element("catname").Value;
                    item.catimage = element.Element("catimage").Value;

                    subdata.full.Add(item);
                }
                #endregion

                // The two lists end up two levels down, at model.data.data.add and
                // model.data.data.full.
                model.data = new JSONSyncBackCatData
                {
                    data = subdata
                };

                return model;
            }
            catch
            {
                return new JSONSyncBackCat { status = -1 };
            }
        }

        /// <summary>
        /// 返回注册、登录后的接口处理
        /// </summary>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        public JSONSyncZRegisterZlogin ParserRegisterLoginXML(string xmlString)
        {
            // This reader also returns status -1 on any exception, including a missing resp or
            // head, and the bare status plus desc on a non-OK response.
            var model = new JSONSyncZRegisterZlogin();

            try
            {
                XDocument xdoc = XDocument.Parse(xmlString);
                var resp = xdoc.Element("resp");
                var head = resp.Element("head");

                model.status = Convert.ToInt32(head.Element("status").Value);
                model.desc = head.Element("desc").Value;

                if (model.status != (int)ConstBase.ResponseType.OK)
                {
                    return model;
                }

                model.data = new JSONSyncZRegisterZloginData();
                var data = resp.Element("data");
                // uid and acctk are required; device, sys_loc and user_loc are optional and keep
                // their default values when absent.
                model.data.uid = data.Element("uid").Value;
                model.data.acctk = data.Element("acctk").Value;
                if (data.Element("device") != null)
                {
                    model.data.device = data.Element("device").Value;
                }
                if (data.Element("sys_loc") != null)
                {
                    model.data.sys_loc = data.Element("sys_loc").Value;
                }
                if (data.Element("user_loc") != null)
                {
                    model.data.user_loc = data.Element("user_loc").Value;
                }

                return model;
            }
            catch
            {
                return new JSONSyncZRegisterZlogin { status = -1 };
            }
        }

        /// <summary>
        /// 返回重置密码后的接口处理
        /// </summary>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        public JSONSyncResetPWD ParserResetPWDXML(string xmlString)
        {
            // It handles head in the same way as the login reader; on OK only sec is read from
            // data, and it is required.
            var model = new JSONSyncResetPWD();

            try
            {
                XDocument xdoc = XDocument.Parse(xmlString);
                var resp = xdoc.Element("resp");
                var head = resp.Element("head");

                model.status = Convert.ToInt32(head.Element("status").Value);
                model.desc = head.Element("desc").Value;

                if (model.status != (int)ConstBase.ResponseType.OK)
                {
                    return model;
                }

                model.data = new JSONSyncResetPWDData();
                var data = resp.Element("data");
                model.data.sec = data.Element("sec").Value;

                return model;
            }
            catch
            {
                return new JSONSyncResetPWD { status = -1 };
            }
        }

        /// <summary>
        /// 返回用户的ugc信息统计
        /// </summary>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        public JSONSyncUGCStats ParserUGCXML(string xmlString)
        {
            // The shape is the same as the other head-based readers; on failure it returns status
            // -1, never null.
            var model = new JSONSyncUGCStats();

            try
            {
                XDocument xdoc = XDocument.Parse(xmlString);
                var resp = xdoc.Element("resp");
                var head = resp.Element("head");

                model.status = Convert.ToInt32(head.Element("status").Value);
                model.desc = head.Element("desc").Value;

                if (model.status != (int)ConstBase.ResponseType.OK)
                {
                    return model;
                }

                model.data = new JSONSyncUGCStatsData();
                var data = resp.Element("data");
                // The four counts must all be present and parse as Int32; one bad count turns the
                // response into status -1 rather than a partial set.
                model.data.NOTE = Convert.ToInt32(data.Element("NOTE").Value);
                model.data.FESTIVAL = Convert.ToInt32(data.Element("FESTIVAL").Value);
                model.data.EVENT = Convert.ToInt32(data.Element("EVENT").Value);
                model.data.TODO = Convert.ToInt32(data.Element("TODO").Value);

                return model;
            }
            catch
            {
                return new JSONSyncUGCStats { status = -1 };
            }
        }


        /// <summary>
        /// 经纬度转Location
        /// </summary>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        public LocationCity ParserLocationXML(string xmlString)
        {
            // This reader handles a different document shape, rooted at GeocoderSearchResponse,
            // with a string status instead of a numeric head status.
            LocationCity model = new LocationCity();

            try
            {
                XDocument xdoc = XDocument.Parse(xmlString);
                var response = xdoc.Element("GeocoderSearchResponse");

                model.status = response.Element("status").Value;

                // Equals is an ordinal, case-sensitive comparison, so only exactly OK continues;
                // any other status returns the model with province, city and district unset.
                if (!model.status.Equals("OK"))
                {
                    return model;
                }

                // result and addressComponent are walked again for each field; a missing level
                // throws, and the method returns null, dropping the status it already read.
                model.province = response.Element("result").Element("addressComponent").Element("province").Value;
                model.city = response.Element("result").Element("addressComponent").Element("city").Value;
                model.district = response.Element("result").Element("addressComponent").Element("district").Value;

                return model;

            }
            catch
            {
                // Unlike the non-OK path, a parse failure discards the status as well, so callers
                // get null rather than a model.
                return null;
            }
        }

    }
}
