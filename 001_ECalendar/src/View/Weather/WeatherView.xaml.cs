/*
 * Shows weather for one city chosen from a list of cities stored in a local database. The page has
 * current conditions, four forecast rows, a six-slot temperature trend chart, a life-index list,
 * and air-quality and alarm popups. The constructor loads the city rows and draws the chart grid.
 * OnNavigatedTo picks the current city from a tile's query string or from isolated settings, then
 * makes sure that city has a database row. It then builds the view model from the row's cached
 * XML, or requests fresh XML over HTTP. The HTTP callback parses the reply, stores it on the row,
 * redraws the page and refreshes any matching live tile. The shared state is currentCity,
 * weatherViewModel and the isRequestting flag, which blocks new requests and city switches while a
 * request is pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using ECalendarClassLibrary.Model;
using ECalendarClassLibrary.ViewModel;
using System.Windows.Shapes;
using System.Windows.Media;
using ECalendarClassLibrary.Service;
using System.Windows.Documents;
using ECalendarClassLibrary.Helper;
using System.IO;
using System.ComponentModel;
using ECalendar.Common;
using System.IO.IsolatedStorage;
using EtouchFun;
using System.Collections.ObjectModel;
using System.Windows.Media.Animation;
using Microsoft.Phone.Tasks;
using System.Windows.Input;
using UmengSDK;
using System.Windows.Resources;
using System.Windows.Navigation;


namespace ECalendar.View.Weather
{
    public partial class WeatherView : PhoneApplicationPage
    {
        /// <summary>
        /// Starts as the default item from InitDefaultCity and is replaced by the database row in
        /// InitCurrentCity. The HTTP callback writes the reply into whatever object this field
        /// holds when the reply arrives.
        /// </summary>
        private CityWeatherItem currentCity;


        //当前城市列表
        private ObservableCollection<CityWeatherItem> cityList_source;
        /// <summary>
        /// Snapshot of the city rows, read once in the constructor. InitCurrentCity searches it by
        /// CityKey to decide whether the current city already has a row.
        /// </summary>
        private List<CityWeatherItem> cityList_db;

        /// <summary>
        /// Data context whose CityWeathers table holds the city rows. Inserts, deletes and edits to
        /// tracked rows are written only when SubmitChanges is called.
        /// </summary>
        private UserDataContext udContext;
        /// <summary>
        /// One service instance is reused for every weather request made from this page.
        /// </summary>
        private HttpService httpService;

        //是否正在请求
        private Boolean isRequestting;

        /// <summary>
        /// Created lazily by ToastNotification on its first use.
        /// </summary>
        private NotificationHelper notification;

        //线条刷
        LinearGradientBrush dayLineBrush = new LinearGradientBrush
        {
            GradientStops = new GradientStopCollection()
            {
                new GradientStop{Color =  Color.FromArgb(0xFF,176,176,176),Offset = 0},
                new GradientStop{Color =  Color.FromArgb(0xFF,176,176,176),Offset = 0.2},
                new GradientStop{Color =  (Color)Application.Current.Resources["AppThemeHighlightColor"],Offset = 0.21},
                new GradientStop{Color =  (Color)Application.Current.Resources["AppThemeHighlightColor"],Offset = 1}
            },
            StartPoint = new Point(0, 0),
            EndPoint = new Point(1, 0)
        };
        /// <summary>
        /// Both brushes run left to right: gray up to offset 0.2, then a colour from 0.21. The
        /// polyline's box spans the chart points from averageX to 11*averageX, a width of
        /// 10*averageX. The first segment, from slot 0 to slot 1, covers 2*averageX of that, which
        /// is 0.2, so it is drawn gray when all six points are present.
        /// </summary>
        LinearGradientBrush nightLineBrush = new LinearGradientBrush
        {
            GradientStops = new GradientStopCollection()
            {
                new GradientStop{Color =  Color.FromArgb(0xFF,176,176,176),Offset = 0},
                new GradientStop{Color =  Color.FromArgb(0xFF,176,176,176),Offset = 0.2},
                new GradientStop{Color =  Color.FromArgb(0xFF,0x00,0xAC,0xE5),Offset = 0.21},
                new GradientStop{Color =  Color.FromArgb(0xFF,0x00,0xAC,0xE5),Offset = 1}
            },
            StartPoint = new Point(0, 0),
            EndPoint = new Point(1, 0)
        };

        //是否从选择城市页面返回
        public static bool SelectCityBack;

        //趋势表尺寸
        private double tableWidth;
        private double tableHeight;
        /// <summary>
        /// Set by InitQushiTable: averageX is a twelfth of the table width and averageY an eleventh
        /// of its height. For example, a 480-pixel-wide host gives tableWidth 456 and averageX 38.
        /// </summary>
        private double averageX;
        private double averageY;

        //当前天气模型
        private WeatherViewModel weatherViewModel;

        #region   构造函数
        /// <summary>
        /// Order matters here. udContext must exist before the rows are read, and
        /// InitializeComponent must run before the named popups are sized. InitDefaultCity must run
        /// before OnNavigatedTo, which writes into currentCity.
        /// </summary>
        public WeatherView()
        {
            udContext = InstanceHelper.GetUserDataContext();
            httpService = new HttpService(false);
            InitializeComponent();

            //初始化popup的宽高
            grid_pm.Width = grid_alarm.Width = Application.Current.Host.Content.ActualWidth;
            // Both popup grids are sized to the whole host content, so they cover the page when
            // open.
            grid_pm.Height = grid_alarm.Height = Application.Current.Host.Content.ActualHeight;

            //初始化联动列表
            cityList_source = new ObservableCollection<CityWeatherItem>();
            //读取数据库城市
            cityList_db = udContext.CityWeathers.ToList<CityWeatherItem>();
            //加载到城市列表等待绑定
            foreach (CityWeatherItem c in cityList_db)
            {
                // The list keeps the database order. Its order drives the "n/m" counter and the
                // next-city cycling in ChangeCity_Tap.
                cityList_source.Add(c);
            }
            //绑定联动列表的ItemSource全局变量
            lb_City.ItemsSource = cityList_source;

            //初始化当前城市
            InitDefaultCity();

            //初始化趋势表
            InitQushiTable();

        }
        #endregion

        #region  页面生命周期的方法

        /// <summary>
        /// The city and model are reloaded only on a forward or new navigation. Returning by Back
        /// keeps the state already built.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            UmengAnalytics.onPageStart("ECalendar.View.Weather.WeatherView");

            // When the static flag is set, the flag is reset. Two back entries are removed if the
            // back stack holds more than two, otherwise one.
            if (SelectCityBack)
            {
                //如果是从添加城市页面返回，则重置flag并多移除一页back journalentry
                SelectCityBack = false;
                if (this.NavigationService.BackStack.Count() > 2)
                {
                    this.NavigationService.RemoveBackEntry();
                }
                this.NavigationService.RemoveBackEntry();
            }
            if (e.NavigationMode != NavigationMode.Back)
            {
                //区分从外界传入添加磁贴的城市之当前城市
                if (this.NavigationContext.QueryString.ContainsKey("citykey")
                && this.NavigationContext.QueryString.ContainsKey("city"))
                {
                    // A tile launch writes the query values into the current object, which is the
                    // default item on first navigation. InitCurrentCity then swaps in the stored
                    // row if that key exists. The CurrentCity setting is not changed on this path.
                    currentCity.CityKey = this.NavigationContext.QueryString["citykey"];
                    currentCity.CityName = this.NavigationContext.QueryString["city"];
                }
                else
                {
                    //获取或创建用户选择的城市, 从从SelectCityView返回时不重新加载是为了防止在160ms后重新加载， 导致用户快速选择后列表定位到错误的项目
                    GetSetISCity();
                }
                // InitCurrentCity must run first because it replaces currentCity with the stored
                // row, which carries the cached XML and update time that InitWeatherViewModel
                // reads.
                InitCurrentCity();
                InitWeatherViewModel();
            }

            //适配appBar的星标
            if (ApplicationBar != null)
            {
                (ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = Convert.ToBoolean(currentCity.IsNotStart);
            }
        }
        /// <summary>
        /// Pairs with the onPageStart call in OnNavigatedTo for the same page name.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            UmengAnalytics.onPageEnd("ECalendar.View.Weather.WeatherView");
        }
        /// <summary>
        /// Back first closes any open popup, shows the application bar again and cancels the
        /// navigation. With no back history, Back opens the calendar page instead of leaving the
        /// app.
        /// </summary>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            if (popup_Alarm.IsOpen || popup_PM.IsOpen)
            {
                popup_Alarm.IsOpen = false;
                popup_PM.IsOpen = false;
                ApplicationBar.IsVisible = true;

                e.Cancel = true;
                return;
            }
            else
            {
                if (!NavigationService.CanGoBack)
                {
                    //如果不能后退，就转向日历主页
                    e.Cancel = true;
                    base.NavigationService.Navigate(new Uri("/View/Home/CalendarView.xaml", UriKind.Relative));
                }
            }
            base.OnBackKeyPress(e);

        }
        #endregion

        #region   toast

        /// <summary>
        /// Every failure and limit message on this page goes through here; the second toast
        /// argument is always an empty string.
        /// </summary>
        private void ToastNotification(string content)
        {
            if (notification == null)
            {
                notification = new NotificationHelper();
            }
            notification.CreateToast(content, "");
        }

        #endregion

        #region   初始化视图

        /// <summary>
        /// Fallback key and name used when no city is stored. On first run GetSetISCity saves this
        /// pair as the CurrentCity setting.
        /// </summary>
        private void InitDefaultCity()
        {
            //避免首次启动时读取数据库为空
            currentCity = new CityWeatherItem() { CityKey = "101010100", CityName = "北京" };
        }

        /// <summary>
        /// Draws the static chart grid into grid_qs. The chart data itself is drawn later by
        /// UpdateView into grid_qs_lines, using the same averageX and averageY units.
        /// </summary>
        private void InitQushiTable()
        {
            //计算控制基本单位
            tableWidth = Application.Current.Host.Content.ActualWidth - 24;
            tableHeight = Application.Current.Host.Content.ActualHeight - 332;
            // Twelve column units across and eleven row units down; the data points sit on odd
            // column units.
            averageX = tableWidth / 12;
            averageY = tableHeight / 11;

            //添加横线，横线0、10两根禁用，为了做一个晴雨表的效果
            Line line = null;
            double deltaY;

            double endX = tableWidth - averageX;
            var brush = Application.Current.Resources["SeperateLineColor"] as SolidColorBrush;
            // Twelve horizontal lines at y = averageY * i for i = 0 to 11, so the last one lies
            // exactly on tableHeight. Each spans x from averageX to tableWidth - averageX.
            for (int i = 0; i < 12; i++)
            {
                deltaY = averageY * i;
                line = new Line
                {
                    Stroke = brush,    //设置画笔颜色
                    StrokeThickness = 0.5,
                    X1 = averageX,
                    Y1 = deltaY,
                    X2 = endX,
                    Y2 = deltaY,
                };
                // The z-index -2 is lower than the -1 given to the temperature polylines.
                Canvas.SetZIndex(line, -2);
                grid_qs.Children.Add(line);
            }

            //添加纵线，为了做柔化边缘的动画效果
            for (int i = 0; i < 6; i++)
            {
                // The variable is reused as an x value here. The six vertical lines sit at
                // averageX*(2i+1); with averageX 38 that is 38, 114, 190, 266, 342 and 418. These
                // are the x positions of the six chart slots.
                deltaY = averageX * (2 * i + 1);
                line = new Line
                {
                    Stroke = brush,    //设置画笔颜色
                    StrokeThickness = 0.5,
                    X1 = deltaY,
                    Y1 = 0,
                    X2 = deltaY,
                    Y2 = tableHeight
                };
                Canvas.SetZIndex(line, -2);
                grid_qs.Children.Add(line);
            }
        }



        /// <summary>
        /// 获取并设置用户的选择城市，如果不存在则新建并设置
        /// </summary>

        private void GetSetISCity()
        {
            // A stored value that is not a two-element string array is ignored and currentCity
            // keeps its values. A missing key stores the current pair instead.
            if (IsolatedStorageSettings.ApplicationSettings.Contains("CurrentCity"))
            {
                string[] current = IsolatedStorageSettings.ApplicationSettings["CurrentCity"] as string[];
                if (current != null && current.Length == 2)
                {
                    currentCity.CityKey = current[0];
                    currentCity.CityName = current[1];
                }
            }
            else
            {
                //读取缓存是否存在，避免初次安装读取缓存为空
                IsolatedStorageSettings.ApplicationSettings["CurrentCity"] = new string[]{
                    currentCity.CityKey,currentCity.CityName};
                // Save persists the new setting, so later visits take the first branch.
                IsolatedStorageSettings.ApplicationSettings.Save();
            }


        }

        /// <summary>
        /// A city not yet in the table is inserted with UpdateTime set to now and no cached XML, so
        /// InitWeatherViewModel will request its weather. A city already in the table is swapped
        /// for its stored row object, which the context then tracks for later SubmitChanges calls.
        /// </summary>
        private void InitCurrentCity()
        {
            CityWeatherItem savedCity = cityList_db.Where<CityWeatherItem>(c => c.CityKey == currentCity.CityKey).FirstOrDefault<CityWeatherItem>();
            if (savedCity == null)
            {
                currentCity.UpdateTime = DateTime.Now;
                udContext.CityWeathers.InsertOnSubmit(currentCity);
                udContext.SubmitChanges();
                cityList_source.Add(currentCity);
            }
            else
            {
                currentCity = savedCity;
            }
        }


        /// <summary>
        /// Cached XML is parsed and refreshed only when it is stale. Empty XML gives a placeholder
        /// model plus a request. UpdateView runs right away on both paths, so the page shows the
        /// placeholder or cached data until the callback redraws it.
        /// </summary>
        private void InitWeatherViewModel()
        {
            //当前城市天气模型为空，没有读取过
            if (string.IsNullOrEmpty(currentCity.WeatherXMLContent))
            {
                //新建默认的天气模型
                weatherViewModel = new WeatherViewModel();
                // 1000 is the same "no value" marker that UpdateView uses for padded forecast
                // slots.
                weatherViewModel.wendu = 1000;

                StartHttpRequest();

            }
            else
            {
                //天气模型不为空，从当前城市反序列化，然后判断是否更新天气。
                weatherViewModel = new XMLParser().ParserWeatherXML(currentCity.WeatherXMLContent);

                //读取保存的是否自动更新天气的设置
                string autoUpdate;
                // A missing setting leaves autoUpdate null, which counts as auto refresh on.
                IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>("AutoRefreshWeather", out autoUpdate);
                //自动更新天气
                if (string.IsNullOrEmpty(autoUpdate) || autoUpdate == "On")
                {
                    //30分钟以前的视为无效数据，需要更新
                    if ((DateTime.Now - currentCity.UpdateTime).TotalMinutes >= 30)
                    {
                        StartHttpRequest();
                    }

                }

            }

            //最后还要记得刷新界面
            UpdateView();

        }


        /// <summary>
        /// 发起http请求
        /// </summary>
        private void StartHttpRequest()
        {
            // Only one request runs at a time. The flag is cleared only at the end of the
            // dispatched callback block.
            if (isRequestting)
            {
                return;
            }

            progress.Visibility = System.Windows.Visibility.Visible;
            isRequestting = true;
            // The city key is taken now, but the callback stores the reply into whatever
            // currentCity is when it runs. That is why switching cities and deleting the current
            // city are refused while the flag is set.
            httpService.RequestWeather(WeatherDataCallBack, currentCity.CityKey);
        }

        /// <summary>
        /// http请求回调
        /// </summary>
        /// <param name="e"></param>
        private void WeatherDataCallBack(HttpService.HttpCallBackEventArgs e)
        {
            //调整到UI线程
            Dispatcher.BeginInvoke(() =>
            {

                // The progress bar is hidden in every outcome: success, parse failure or HTTP
                // failure.
                progress.Visibility = System.Windows.Visibility.Collapsed;

                if (e.IsSuccess)
                {
                    try
                    {
                        // A parser exception and a null result both end in the same failure toast.
                        WeatherViewModel newViewModel = new XMLParser().ParserWeatherXML(e.Message);
                        // The city row is updated only after the new XML parses. On a parse
                        // failure the old model, cache and update time stay in place.
                        if (newViewModel != null)
                        {
                            weatherViewModel = newViewModel;
                            //天气数据存储
                            currentCity.InitCityWeatherItemFromWeatherViewModel(weatherViewModel, false);
                            currentCity.UpdateTime = DateTime.Now;
                            currentCity.WeatherXMLContent = e.Message;
                            // The row is the object tracked by udContext, so this submit saves the
                            // new XML, fields and update time.
                            udContext.SubmitChanges();

                            //刷新视图
                            UpdateView();

                            //更新相关小磁贴
                            Dispatcher.BeginInvoke(() =>
                            {
                                // The tile is matched by the same citykey URI form that PinToStart
                                // creates.
                                ShellTile shellTile = ShellTile.ActiveTiles.FirstOrDefault<ShellTile>(t => t.NavigationUri.OriginalString.Contains(
                                    "View/Weather/WeatherView.xaml?citykey=" + currentCity.CityKey));
                                if (shellTile != null)
                                {
                                    // The tile gets its own model from the tile-specific parser,
                                    // not the page model.
                                    WeatherViewModel tileViewModel = new XMLParser().ParserWeatherXMLForTile(e.Message);
                                    new TileHelper().UpdateWeatherTile(shellTile, tileViewModel);
                                }
                            });

                        }
                        else
                        {
                            ToastNotification("天气更新失败");
                        }

                    }
                    catch (Exception)
                    {
                        ToastNotification("天气更新失败");
                    }
                }
                else
                {
                    //弹窗提示：天气更新失败
                    ToastNotification("天气更新失败  " + e.Message);
                }

                // Cleared after success or failure, so the next request, city switch or delete is
                // allowed again.
                isRequestting = false;
            });
        }

        /// <summary>
        /// Fills every part of the page from weatherViewModel and currentCity. The counter is the
        /// city's position plus one; for example, index 2 of five cities shows "3/5".
        /// </summary>
        private void UpdateView()
        {
            //计数
            txt_count.Text = string.Format("{0}/{1}", cityList_source.IndexOf(currentCity) + 1, cityList_source.Count);

            //基础天气
            txt_city.Text = txt_qs_city.Text = currentCity.Alias;
            txt_qiwen.Text = currentCity.Qiwen;
            txt_feng.Text = weatherViewModel.fengxiang + weatherViewModel.fengli;
            txt_shidu.Text = weatherViewModel.shidu;
            if (!string.IsNullOrEmpty(weatherViewModel.updatetime))
            {
                // The stored update date comes first, then the feed's updatetime text. When that
                // text is empty, the previous label stays.
                this.txt_fabu.Text = currentCity.UpdateTime.ToString("MM-dd ddd " + weatherViewModel.updatetime);
            }


            //生活指数
            Zhishu ziwai = weatherViewModel.zhishus.Where<Zhishu>(w => w.name.Contains("紫外线")).FirstOrDefault<Zhishu>();
            // If no index name contains the UV term, the label keeps whatever it showed before,
            // possibly for another city.
            if (ziwai != null)
            {
                txt_ziwaixian.Text = ziwai.value;
            }
            //实况天气
            txt_wendu.Text = weatherViewModel.TempDisplay(weatherViewModel.wendu);

            //污染
            if (weatherViewModel.enviroment.quality != null)
            {
                // Air quality is shown only when the model has a quality value. The AQI picks the
                // icon and the popup binds to the same environment object.
                img_Quality.Source = new BitmapImage(Tools.GetPM25IconUri(weatherViewModel.enviroment.aqi));

                tb_Aqi.Text = weatherViewModel.enviroment.aqi.ToString();

                popup_PM.DataContext = weatherViewModel.enviroment;
                sp_Environment.Visibility = Visibility.Visible;
            }
            else
            {
                sp_Environment.Visibility = Visibility.Collapsed;
            }

            // 预警
            if (weatherViewModel.alarm.imgUrl != null)
            {
                // The alarm block is shown only when the alarm has an image URL. The label joins
                // type, degree and the alarm suffix.
                tb_Alarm.Text = weatherViewModel.alarm.alarmType + weatherViewModel.alarm.alarmDegree + "预警";

                popup_Alarm.DataContext = weatherViewModel.alarm;
                sp_Alarm.Visibility = Visibility.Visible;
            }
            else
            {
                sp_Alarm.Visibility = Visibility.Collapsed;
            }


            //趋势表数据
            //警告：以下数据处理不要随便改变, 方法和View层装入转换方法类似, 适合
            //警告：以下数据是六日的，输出只要了5日，1000是组件生成的，用于缺省处理

            //补足6天的缺少的天气信息
            DateTime now = DateTime.Now;
            // Today's date with the time dropped, used as the base for padded dates.
            DateTime todayWithoutTime = new DateTime(now.Year, DateTime.Now.Month, System.DateTime.Now.Day);
            // The forecast is padded to at least six days, which the indexes 0 to 5 below require.
            // The filler day lands at index i - 1; index 0 is yesterday, so it is dated today
            // plus (i - 2). It has high and low set to 1000 so that it
            // is skipped in the chart, and gets a day-plus-weekday label.
            for (int i = 1; i < 7; i++)
            {
                // Example: with four forecast entries, i = 5 and 6 add slots 4 and 5, dated today
                // + 3 and today + 4. The list is padded in place, so later calls on the same model
                // add nothing more.
                if (i > weatherViewModel.forecast.Count)
                {
                    var newDate = todayWithoutTime.AddDays(i - 2);
                    weatherViewModel.forecast.Add(new ECalendarClassLibrary.ViewModel.Weather()
                    {
                        date = string.Format("{0}日{1}", newDate.Day, ConstBase.WEEKDAYSINCH[(int)newDate.DayOfWeek]),
                        high = 1000,
                        low = 1000,
                    });
                }
            }

            //第二天天气
            txt_type.Text = weatherViewModel.forecast[1].type;
            // The text comes from slot 1, but the icon comes from the stored city row's image
            // path, not from the model.
            img_Type.Source = new BitmapImage(new Uri(this.currentCity.ImgtypeSource, UriKind.Relative));

            //计算
            txt_forcaset1_date.Text = weatherViewModel.forecast[2].date;
            txt_forcaset2_date.Text = weatherViewModel.forecast[3].date;
            txt_forcaset3_date.Text = weatherViewModel.forecast[4].date;
            txt_forcaset4_date.Text = weatherViewModel.forecast[5].date;
            txt_forcaset1_qiwen.Text = weatherViewModel.TempDisplay(weatherViewModel.forecast[2].high) + "/"
                + weatherViewModel.TempDisplay(weatherViewModel.forecast[2].low);
            txt_forcaset2_qiwen.Text = weatherViewModel.TempDisplay(weatherViewModel.forecast[3].high) + "/"
                + weatherViewModel.TempDisplay(weatherViewModel.forecast[3].low);
            txt_forcaset3_qiwen.Text = weatherViewModel.TempDisplay(weatherViewModel.forecast[4].high) + "/"
                + weatherViewModel.TempDisplay(weatherViewModel.forecast[4].low);
            txt_forcaset4_qiwen.Text = weatherViewModel.TempDisplay(weatherViewModel.forecast[5].high) + "/"
                + weatherViewModel.TempDisplay(weatherViewModel.forecast[5].low);

            //趋势界面
            // 0
            txt_qs_date0.Text = weatherViewModel.forecast[0].dateNight;
            // Each trend slot sets its labels and changes the UriSource of a named BitmapImage
            // page resource in place, rather than assigning new image sources.
            txt_qs_typed0.Text = weatherViewModel.forecast[0].day.type;
            txt_qs_typen0.Text = weatherViewModel.forecast[0].night.type;
            (Resources["TypeImgD0"] as BitmapImage).UriSource = weatherViewModel.forecast[0].typeImgDay;
            (Resources["TypeImgN0"] as BitmapImage).UriSource = weatherViewModel.forecast[0].typeImgNight;
            // 1
            txt_qs_date1.Text = weatherViewModel.forecast[1].dateNight;
            txt_qs_typed1.Text = weatherViewModel.forecast[1].day.type;
            txt_qs_typen1.Text = weatherViewModel.forecast[1].night.type;
            (Resources["TypeImgD1"] as BitmapImage).UriSource = weatherViewModel.forecast[1].typeImgDay;
            (Resources["TypeImgN1"] as BitmapImage).UriSource = weatherViewModel.forecast[1].typeImgNight;
            // 2
            txt_qs_date2.Text = weatherViewModel.forecast[2].dateNight;
            txt_qs_typed2.Text = weatherViewModel.forecast[2].day.type;
            txt_qs_typen2.Text = weatherViewModel.forecast[2].night.type;
            (Resources["TypeImgD2"] as BitmapImage).UriSource = weatherViewModel.forecast[2].typeImgDay;
            (Resources["TypeImgN2"] as BitmapImage).UriSource = weatherViewModel.forecast[2].typeImgNight;
            // 3        
            txt_qs_week3.Text = weatherViewModel.forecast[3].dateDay;
            // Slots 3 to 5 also get a dateDay label, which slots 0 to 2 do not have.
            txt_qs_date3.Text = weatherViewModel.forecast[3].dateNight;
            txt_qs_typed3.Text = weatherViewModel.forecast[3].day.type;
            txt_qs_typen3.Text = weatherViewModel.forecast[3].night.type;
            (Resources["TypeImgD3"] as BitmapImage).UriSource = weatherViewModel.forecast[3].typeImgDay;
            (Resources["TypeImgN3"] as BitmapImage).UriSource = weatherViewModel.forecast[3].typeImgNight;
            // 4        
            txt_qs_week4.Text = weatherViewModel.forecast[4].dateDay;
            txt_qs_date4.Text = weatherViewModel.forecast[4].dateNight;
            txt_qs_typed4.Text = weatherViewModel.forecast[4].day.type;
            txt_qs_typen4.Text = weatherViewModel.forecast[4].night.type;
            (Resources["TypeImgD4"] as BitmapImage).UriSource = weatherViewModel.forecast[4].typeImgDay;
            (Resources["TypeImgN4"] as BitmapImage).UriSource = weatherViewModel.forecast[4].typeImgNight;
            // 5        
            txt_qs_week5.Text = weatherViewModel.forecast[5].dateDay;
            txt_qs_date5.Text = weatherViewModel.forecast[5].dateNight;
            txt_qs_typed5.Text = weatherViewModel.forecast[5].day.type;
            txt_qs_typen5.Text = weatherViewModel.forecast[5].night.type;
            (Resources["TypeImgD5"] as BitmapImage).UriSource = weatherViewModel.forecast[5].typeImgDay;
            (Resources["TypeImgN5"] as BitmapImage).UriSource = weatherViewModel.forecast[5].typeImgNight;

            // The summary icons are copied from the trend's day or night images depending on the
            // time of day. The type text is taken from the day labels in both branches.
            if (EtouchFun.EtouchTools.isDay())
            {
                img_forcaset1_img.Source = img_qs_d2.Source;
                txt_forcaset1_type.Text = txt_qs_typed2.Text;
                img_forcaset2_img.Source = img_qs_d3.Source;
                txt_forcaset2_type.Text = txt_qs_typed3.Text;
                img_forcaset3_img.Source = img_qs_d4.Source;
                txt_forcaset3_type.Text = txt_qs_typed4.Text;
                img_forcaset4_img.Source = img_qs_d5.Source;
                txt_forcaset4_type.Text = txt_qs_typed5.Text;
            }
            else
            {
                img_forcaset1_img.Source = img_qs_n2.Source;
                txt_forcaset1_type.Text = txt_qs_typed2.Text;
                img_forcaset2_img.Source = img_qs_n3.Source;
                txt_forcaset2_type.Text = txt_qs_typed3.Text;
                img_forcaset3_img.Source = img_qs_n4.Source;
                txt_forcaset3_type.Text = txt_qs_typed4.Text;
                img_forcaset4_img.Source = img_qs_n5.Source;
                txt_forcaset4_type.Text = txt_qs_typed5.Text;
            }

            //生活指数
            if (weatherViewModel.zhishus.Count > 0)
            {
                // With no index entries, the list is hidden and a message asks the user to try
                // updating later.
                tb_zhishu_zanwu.Text = "今日生活指数";
                lb_zhishu.Visibility = System.Windows.Visibility.Visible;
                lb_zhishu.ItemsSource = weatherViewModel.zhishus;
            }
            else
            {
                tb_zhishu_zanwu.Text = "暂无天气指数信息，请稍后尝试更新！";
                lb_zhishu.Visibility = System.Windows.Visibility.Collapsed;
            }

            //绘制趋势表
            grid_qs_lines.Children.Clear();
            // The drawing was just cleared, so a redraw does not stack on the old one. Only slots
            // 0 to 5 count, and 1000 marks a missing high or low.
            var allHigh = weatherViewModel.forecast.Take(6).Where(w => w.high != 1000);
            var allLow = weatherViewModel.forecast.Take(6).Where(w => w.low != 1000);
            // With no valid highs or no valid lows, the chart stays empty.
            if (allHigh.Count() == 0 || allLow.Count() == 0)
            {

                return;
            }
            // The top and bottom row units are margins, so temperatures map into tableHeight -
            // 2*averageY. Example: tableHeight 468, averageY 42.5, max 30 and min 10 give
            // deltaTemp 383/20 = 19.15. A high of 30 then sits at y 42.5, and a low of 10 at
            // 425.5.
            int heighestTemp = allHigh.Max(m => m.high);   //最高温
            int loweistTemp = allLow.Min(m => m.low);   //最低温
            //计算公式：averageY+(ls.Max-qs)/(ls.Max-ls.Min)*(tableHeight-2*averageY)
            double deltaTemp = (tableHeight - 2 * averageY) / (heighestTemp - loweistTemp);

            //创建对应的折线
            PointCollection pointTempMax = new PointCollection();
            PointCollection pointTempMin = new PointCollection();

            ECalendarClassLibrary.ViewModel.Weather tempForecast = null;

            for (int i = 0; i < 6; i++)
            {
                tempForecast = weatherViewModel.forecast[i];
                // Same x as the vertical grid line for that slot.
                var deltaX = averageX * (2 * i + 1);

                //有效高温
                if (tempForecast.high != 1000)
                {
                    // Warmer values get a smaller y, so they sit higher on the chart.
                    var heightPoint = new Point()
                    {
                        X = deltaX,
                        Y = averageY + deltaTemp * (heighestTemp - tempForecast.high)
                    };

                    pointTempMax.Add(heightPoint);

                    //绘制关键点
                    Image img = new Image();
                    // Slot 0 gets the gray point, matching the gray first segment of the line
                    // brushes.
                    img.Source = i == 0 ? Resources["GrayPointImage"] as BitmapImage : Resources["HighPointImage"] as BitmapImage;
                    img.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    img.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    img.Stretch = System.Windows.Media.Stretch.None;
                    // The image's top-left corner is offset 14 pixels up and left of the data
                    // point.
                    img.Margin = new Thickness(heightPoint.X - 14, heightPoint.Y - 14, 0, 0);

                    grid_qs_lines.Children.Add(img);

                    //绘制关键点数据
                    TextBlock tempMax = new TextBlock()
                    {
                        Text = weatherViewModel.TempDisplay(tempForecast.high),
                        Style = Resources["QushiTempTextStyle"] as Style,
                        Margin = new Thickness(heightPoint.X - 18, heightPoint.Y - 36, 0, 0),
                        Foreground = new SolidColorBrush(Colors.White),

                    };
                    // High labels sit 36 pixels above the point; low labels below sit 9 pixels
                    // under it.
                    grid_qs_lines.Children.Add(tempMax);

                }

                //有效曲线低温
                if (tempForecast.low != 1000)
                {
                    var lowPoint = new Point()
                    {
                        X = deltaX,
                        Y = averageY + deltaTemp * (heighestTemp - tempForecast.low)
                    };

                    // A slot with a missing value adds no point, so the polyline joins its
                    // neighbours across the gap.
                    pointTempMin.Add(lowPoint);

                    //绘制关键点
                    Image img = new Image();
                    img.Source = i == 0 ? Resources["GrayPointImage"] as BitmapImage : Resources["LowPointImage"] as BitmapImage;
                    img.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    img.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    img.Stretch = System.Windows.Media.Stretch.None;
                    img.Margin = new Thickness(lowPoint.X - 14, lowPoint.Y - 14, 0, 0);

                    grid_qs_lines.Children.Add(img);

                    //绘制关键点数据
                    TextBlock tempMin = new TextBlock()
                    {
                        Text = weatherViewModel.TempDisplay(tempForecast.low),
                        Style = Resources["QushiTempTextStyle"] as Style,
                        Margin = new Thickness(lowPoint.X - 18, lowPoint.Y + 9, 0, 0),
                        Foreground = new SolidColorBrush(Colors.White),
                    };
                    grid_qs_lines.Children.Add(tempMin);
                }
            }

            //估计白天折线
            Polyline pHigh = new Polyline()
            {
                Stroke = dayLineBrush,
                StrokeThickness = 2,
                Points = pointTempMax
            };
            // Z-index -1 keeps the lines under the point images and labels added to the same grid.
            Canvas.SetZIndex(pHigh, -1);
            grid_qs_lines.Children.Add(pHigh);

            //估计夜晚折线
            Polyline pLow = new Polyline()
            {
                Stroke = nightLineBrush,
                StrokeThickness = 2,
                Points = pointTempMin
            };
            Canvas.SetZIndex(pLow, -1);
            grid_qs_lines.Children.Add(pLow);

        }

        /// <summary>
        /// Selecting the city already shown does no reload. Either way the pivot returns to its
        /// first item.
        /// </summary>
        private void SetDefaultCity(CityWeatherItem item)
        {
            if (item.CityKey != currentCity.CityKey)
            {
                IsolatedStorageSettings.ApplicationSettings["CurrentCity"] = new string[]{
                    item.CityKey,
                    item.CityName
                };
                IsolatedStorageSettings.ApplicationSettings.Save();

                currentCity = item;
                InitWeatherViewModel();
            }

            pivot.SelectedIndex = 0;
        }


        /// <summary>
        /// Hides every pivot item except the selected one, and both popups, before the snapshot.
        /// AppBarShare makes them visible again afterwards.
        /// </summary>
        private void HideUnSharedContent()
        {
            for (int i = 0; i < pivot.Items.Count; i++)
            {
                if (i != pivot.SelectedIndex)
                {
                    (pivot.Items[i] as PivotItem).Visibility = Visibility.Collapsed;
                }
            }

            popup_Alarm.Visibility = Visibility.Collapsed;
            popup_PM.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Pinning needs cached XML; a city without it returns with no message. An existing tile
        /// for the city is updated instead of a new one being created.
        /// </summary>
        private void PinToStart(CityWeatherItem item)
        {
            // Pinning a new tile is limited to three weather tiles across all cities; a city that
            // already has a tile may still refresh it.
            if (ShellTile.ActiveTiles.Where(t => t.NavigationUri.ToString().Contains("WeatherView.xaml")).Count() >= 3
                && !ShellTile.ActiveTiles.Any(t => t.NavigationUri.OriginalString.Contains("View/Weather/WeatherView.xaml?citykey=" + item.CityKey)))
            {
                ToastNotification("天气最多支持3个磁贴！");
                return;
            }

            //确保天气模型存在
            if (string.IsNullOrEmpty(item.WeatherXMLContent))
            {
                return;
            }

            WeatherViewModel cityViewModel = new XMLParser().ParserWeatherXMLForTile(item.WeatherXMLContent);
            if (item != null)
            {
                UmengAnalytics.onEvent("Weather", "pin");

                //原来并不存在的话就创建它
                TileHelper tileHelper = new TileHelper();
                // The tile is found by the citykey URI form that the new tile URI below also uses.
                ShellTile shellTile = ShellTile.ActiveTiles.FirstOrDefault(t => t.NavigationUri.OriginalString.Contains(
                                "View/Weather/WeatherView.xaml?citykey=" + item.CityKey));
                if (shellTile == null)
                {
                    //注意uri的点击跳转问题
                    var url = string.Format("/View/Weather/WeatherView.xaml?citykey={0}&city={1}", item.CityKey, item.CityName);

                    // The tile URI carries citykey and city, the two query keys OnNavigatedTo
                    // reads when the tile is opened.
                    Dispatcher.BeginInvoke(() =>
                       ShellTile.Create(new Uri(url, UriKind.Relative), tileHelper.GetWeatherTileData(cityViewModel))
                   );


                    // After pinning, the city moves to the end of the on-screen list. This changes
                    // the counter and the cycling order but not the database.
                    CityWeatherItem find = cityList_source.FirstOrDefault<CityWeatherItem>(c => c.CityKey == item.CityKey);
                    cityList_source.Remove(find);
                    cityList_source.Add(find);
                }
                //否则就更新一下它
                else
                {

                    Dispatcher.BeginInvoke(() =>
                        tileHelper.UpdateWeatherTile(shellTile, cityViewModel)
                     );
                }
            }
        }

        #endregion

        #region   应用菜单点击事件

        /// <summary>
        /// Moves to the next city in list order and wraps at the end. Nothing happens while a
        /// request runs or when only one city is left.
        /// </summary>
        private void ChangeCity_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (isRequestting)
            {
                return;
            }

            //仅剩一个城市不许切换
            if (cityList_source.Count == 1)
            {
                return;
            }

            int i = 0;
            for (i = 0; i < cityList_source.Count; i++)
            {
                if (cityList_source[i].CityKey == this.currentCity.CityKey)
                {
                    break;
                }
            }
            // Example with three cities: index 2 wraps to index 0, and index 0 goes to 1.
            CityWeatherItem target = i == cityList_source.Count - 1 ? cityList_source[0] : cityList_source[i + 1];

            // The choice is saved so the next fresh navigation restores it through GetSetISCity.
            IsolatedStorageSettings.ApplicationSettings["CurrentCity"] = new string[]{
                    target.CityKey,
                    target.CityName
                };
            IsolatedStorageSettings.ApplicationSettings.Save();

            currentCity = target;
            InitWeatherViewModel();

            (ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = Convert.ToBoolean(currentCity.IsNotStart);

        }



        #endregion

        #region   按钮点击事件

        #region   联动列表区域
        /// <summary>
        /// 用户选择联动列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBoxItemCity_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Refused while a request runs, because the reply would be written into the newly
            // selected city.
            if (isRequestting)
            {
                ToastNotification("当前正在更新天气，请稍后操作...");
                return;
            }

            UmengAnalytics.onEvent("Weather", "city_tap_from_list");
            // The tapped list item's Border carries its city row as DataContext.
            Border borderSelected = sender as Border;
            CityWeatherItem item = borderSelected.DataContext as CityWeatherItem;
            SetDefaultCity(item);

            (ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = Convert.ToBoolean(currentCity.IsNotStart);
        }

        /// <summary>
        /// 联动列表按钮点击事件--Pin
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PinToStart_Click(object sender, RoutedEventArgs e)
        {
            // The context menu item inherits the city row of its list entry as DataContext.
            CityWeatherItem clickedCity = (sender as MenuItem).DataContext as CityWeatherItem;
            PinToStart(clickedCity);
        }

        /// <summary>
        /// 联动列表按钮点击事件--Delete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // At least one city must remain; the page always needs a current city.
            if (cityList_source.Count == 1)
            {
                ToastNotification("请至少保留一个城市！");
                return;
            }
            MenuItem toDel = sender as MenuItem;
            CityWeatherItem cityModel = toDel.DataContext as CityWeatherItem;
            // The pending reply is written into currentCity, so the current city is not swapped
            // for another while its request runs.
            if (isRequestting && cityModel.CityKey == currentCity.CityKey)
            {
                ToastNotification("当前正在更新天气，请稍后操作...");
                return;
            }

            //删除已经固定好的磁贴
            ShellTile tile = ShellTile.ActiveTiles.Where(t => t.NavigationUri.ToString().Contains("citykey=" + cityModel.CityKey)
               ).FirstOrDefault();
            // Any live tile whose URI contains this city's key is removed as well.
            if (tile != null)
            {
                Dispatcher.BeginInvoke(() =>
                   tile.Delete());
            }

            //UI界面数据源及数据库删除
            udContext.CityWeathers.DeleteOnSubmit(cityModel);
            // The row is deleted from the database first, then removed from the bound list.
            udContext.SubmitChanges();
            cityList_source.Remove(cityModel);

            //视图刷新
            if (currentCity.CityKey == cityModel.CityKey)
            {
                // If the shown city was deleted, the first remaining city becomes current, is
                // saved to settings and is reloaded. The counter is then recomputed for either
                // case.
                CityWeatherItem target = cityList_source.Where<CityWeatherItem>(f => f.CityKey != cityModel.CityKey).FirstOrDefault<CityWeatherItem>();

                currentCity = target;
                IsolatedStorageSettings.ApplicationSettings["CurrentCity"] = new string[]{
                    currentCity.CityKey,
                    currentCity.CityName
                };
                IsolatedStorageSettings.ApplicationSettings.Save();
                InitWeatherViewModel();
            }

            //重新计数
            txt_count.Text = string.Format("{0}/{1}", cityList_source.IndexOf(currentCity) + 1, cityList_source.Count);
        }
        #endregion

        #region    应用菜单区域

        private void AppBarPin_Click(object sender, EventArgs e)
        {
            // Same path as pinning from the list, applied to the shown city.
            PinToStart(currentCity);
        }

        private void AppBarAddCity_Click(object sender, EventArgs e)
        {
            // The return from the city picker is handled by the SelectCityBack branch of
            // OnNavigatedTo.
            this.NavigationService.Navigate(new Uri("/View/Weather/SelectCityView.xaml", UriKind.Relative));
        }

        private void AppBarRefresh_Click(object sender, EventArgs e)
        {
            // Ignored while a request is already running; a manual refresh skips the 30-minute age
            // check.
            StartHttpRequest();
        }

        private void AppBarShare_Click(object sender, EventArgs e)
        {
            UmengAnalytics.onEvent("Weather", "share");
            // Hidden content must be gone before the snapshot is taken.
            HideUnSharedContent();

            //make snapshot
            LayoutRoot.Arrange(new Rect(0, 0, 480, 800));
            // The root is arranged at 480 by 800 and rendered into a bitmap.
            WriteableBitmap btm = new WriteableBitmap(LayoutRoot, null);
            //截图后恢复被隐藏的内容
            foreach (PivotItem item in pivot.Items)
            {
                // Visibility is restored right after capture, so the page looks unchanged.
                item.Visibility = Visibility.Visible;
            }
            popup_Alarm.Visibility = popup_PM.Visibility = Visibility.Visible;

            //存储
            string dir = "Shared/ShellContent/screenshot";
            // One file per city key; FileMode.Create overwrites an earlier snapshot of the same
            // city.
            string file = dir + "/" + currentCity.CityKey + ".jpg";
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!iso.DirectoryExists(dir))
                {
                    iso.CreateDirectory(dir);
                }

                using (IsolatedStorageFileStream stream = iso.OpenFile(file, FileMode.Create))
                {
                    // Saved at the bitmap's own size with quality 100.
                    btm.SaveJpeg(stream, btm.PixelWidth, btm.PixelHeight, 0, 100);
                }
            }

            //外加预警
            string content = currentCity.CityName + " ";
            // The share text is the city name, then the alarm and AQI when present, then slots 1
            // to 4 as date, type and raw low~high, then the UV detail.
            if (weatherViewModel.alarm.imgUrl != null)
            {
                content += weatherViewModel.alarm.alarmType + weatherViewModel.alarm.alarmDegree + "预警 ";
            }

            if (weatherViewModel.enviroment.quality != null)
            {
                content += "空气质量指数" + weatherViewModel.enviroment.aqi + " ";
            }

            for (int i = 1; i <= 4; i++)
            {
                content += weatherViewModel.forecast[i].date + " " + weatherViewModel.forecast[i].type + " "
                    + weatherViewModel.forecast[i].low + "℃~" + weatherViewModel.forecast[i].high + "℃,";
            }
            Zhishu ziwai = weatherViewModel.zhishus.Where<Zhishu>(w => w.name.Contains("紫外线")).FirstOrDefault<Zhishu>();
            if (ziwai != null)
            {
                content += ziwai.detail;
            }


            //转到分享页面
            string url = string.Format("/View/Share/ShareView.xaml?content={0}&img={1}", Uri.EscapeDataString(content), file);
            // The text is escaped for the query string; the image path is passed as the file's
            // isolated-storage path.
            this.NavigationService.Navigate(new Uri(url, UriKind.Relative));
        }
        #endregion

        /// <summary>
        /// 保证应用菜单情况下视图正常
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pivot_SelectionChanged_1(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Pivot item 1 minimizes the application bar; every other item shows it in full.
            if (pivot.SelectedIndex == 1)
            {
                ApplicationBar.Mode = ApplicationBarMode.Minimized;
            }
            else
            {
                ApplicationBar.Mode = ApplicationBarMode.Default;
            }
        }

        /// <summary>
        /// 环境质量点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sp_Environment_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Marks the tap handled so it does not route on to parent elements.
            e.Handled = true;

            //显示出来：方法一原来的动画演示，方法二下面的写法回专职的popup类写入即可，popup设置返回键无效，所以还是uc方便
            popup_PM.IsOpen = true;
            ApplicationBar.IsVisible = false;

            //取出转动的角度并设置动画
            int value = Convert.ToInt32((sender as StackPanel).Tag);
            //公式：180/500*value
            var angle = value * 180 / 500;

            // Integer arithmetic gives a rotation of value * 180 / 500, truncated. Example: a tag
            // of 120 gives 43 degrees, and 500 gives 180. The needle animates from 0 over 500 ms
            // each time.
            Storyboard storyboard = new Storyboard();
            DoubleAnimation daRotation = new DoubleAnimation()
            {
                From = 0,
                To = angle,
                Duration = new Duration(TimeSpan.FromMilliseconds(500))
            };
            // This path needs img_Pointer's RenderTransform to be a CompositeTransform.
            Storyboard.SetTargetProperty(daRotation, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.Rotation)"));
            Storyboard.SetTarget(daRotation, img_Pointer);
            storyboard.Children.Add(daRotation);
            storyboard.Begin();
        }

        /// <summary>
        /// popup点击关闭，否则的话设置返回按钮无效
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void popup_PM_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Tapping the popup closes both popups, as Back does, and shows the application bar
            // again.
            popup_PM.IsOpen = false;
            popup_Alarm.IsOpen = false;
            ApplicationBar.IsVisible = true;
        }

        /// <summary>
        /// 预警界面显示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sp_Alarm_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            e.Handled = true;

            // The alarm popup shows data set by UpdateView, and the application bar is hidden
            // while the popup is open.
            popup_Alarm.IsOpen = true;
            ApplicationBar.IsVisible = false;
        }
        #endregion
    }
}
