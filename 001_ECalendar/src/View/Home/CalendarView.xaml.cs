/*
 * Drives the calendar home page. It draws the shown month as a grid of day cells and fills each
 * cell from the lunar data, the holiday and workday table and the month's events. It also keeps a
 * weather strip filled from a cached or freshly fetched city forecast, starts content sync, and
 * opens the other pages. The constructor runs once per page instance, while Init runs on every
 * arrival, so changes made on other pages show up when the user comes back. The field currentDate
 * is the shared state: the vertical drag, the double tap, the date picker and the sync callback
 * all change it or rebuild from it. A month change moves the old cells to grid_yueli so a
 * storyboard can animate them while the new month is built in grid_yueli_back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using ECalendarClassLibrary.ViewModel;
using ECalendarClassLibrary.Helper;
using EtouchFun;
using ECalendarClassLibrary.Model;
using Microsoft.Phone.Scheduler;
using ECalendarClassLibrary.Service;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Xml.Linq;
using ECalendar.Common;
using System.Windows.Threading;
using Microsoft.Phone.Marketplace;
using System.Windows.Navigation;
using System.Diagnostics;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;



namespace ECalendar.View.Home
{
    public partial class CalendarView : PhoneApplicationPage
    {

        #region private  property
        /// <summary>
        /// Holds a DayOfWeek name as text. SetFirstDayofweek overwrites it from settings through
        /// TryGetValue. Only an exact match with Monday's name starts the week on Monday; any other
        /// value, including an unset one, gives the Sunday-first layout in SetOneMonthView.
        /// </summary>
        private string firstDayOfWeek = DayOfWeek.Sunday.ToString();
        private AccountHelper accountH = AccountHelper.GetInstance();
        /// <summary>
        /// Today's date with the time stripped, so comparisons with other date-only values work.
        /// Its Year and Month pick the month that is drawn, and its Day is used for the lunar
        /// header and as the base offset when a cell is tapped.
        /// </summary>
        private DateTime currentDate=new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day);
        private DateButton dateButton = new DateButton();
        private CnJieQiManager jieqiManager;
        private CnNongLiManager nongliManager = new CnNongLiManager();
        private EtouchTools etouchTool = new EtouchTools();
        /// <summary>
        /// One lunar int array per day of the shown month, indexed by day minus one. SetOneDayView
        /// reads element 1 as the lunar month, element 2 as the lunar day (both 1-based) and
        /// element 6 as a leap-month flag equal to 1.
        /// </summary>
        private List<int[]> monthNongLi;
        /// <summary>
        /// Entries for the shown month, tied to a day by leftDaysCompare and sorted by time, newest
        /// first, so FirstOrDefault in SetOneDayView picks the latest matching entry.
        /// </summary>
        private List<ContentViewModel> oneMonthEvents;
        private NotificationHelper notification;
        private UserDataContext context_user = InstanceHelper.GetUserDataContext();
        /// <summary>
        /// The highlighted cell and its day number. sel_day outlives rebuilds, so the same day
        /// number is highlighted in whatever month is drawn next. While it is still 0 it matches no
        /// cell.
        /// </summary>
        private Grid sel_grid;
        private int sel_day;
        private TimerHelper th;
        /// <summary>
        /// These flags are true while a month-shift storyboard runs.
        /// GestureListener_DragCompleted_1 ignores drags while either is set, and the storyboards'
        /// Completed handlers clear them.
        /// </summary>
        private bool isShowingNextMonthStory;
        private bool isShowingPreMonthStory;
        #endregion

        #region public  property
        public bool isPinEnable;
        private CityWeatherItem currentCity;
        /// <summary>
        /// When true, tapping the weather strip opens the city picker instead of the weather page.
        /// </summary>
        private bool noCity;
        /// <summary>
        /// Number of event entries on the day cell being built; SetOneDayView resets and recomputes
        /// it for each day that has entries.
        /// </summary>
        private int scheduleCount;
        #endregion

        /// <summary>
        /// The order matters: first-launch work resets reminders before anything else, the periodic
        /// task is ensured next, and then the static parts of the view are set up. The month itself
        /// is drawn later, by Init in OnNavigatedTo.
        /// </summary>
        public CalendarView()
        {
            InitializeComponent();
            #region 首次启动加载
            FirstStart();
            #endregion
            #region 磁贴启动定时任务
            StartPeriodicTask();
            #endregion
            #region 初始化界面
            InitView();
            #endregion
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Starts the analytics page record, which OnNavigatedFrom ends.
            UmengSDK.UmengAnalytics.onPageStart("ECalendar.View.Home.CalendarView");
            // Clears every back entry, so pressing Back on this page leaves the app instead of
            // returning to a page opened earlier.
            while (NavigationService.BackStack.Any())
            {
                NavigationService.RemoveBackEntry();
            }

            // Runs on each arrival, so the week start, events, counts, account menu and weather
            // reflect any edits made on other pages.
            Init();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom( e);
            UmengSDK.UmengAnalytics.onPageEnd("ECalendar.View.Home.CalendarView");
        }
        /// <summary>
        /// Keeps one periodic task under a fixed name. A task that is both enabled and scheduled is
        /// left alone. A disabled or unscheduled one is removed, with any failure ignored, and then
        /// re-added. A failed Add is only written to debug output, so the page still opens.
        /// </summary>
        private void StartPeriodicTask()
        {
            var oldTask = ScheduledActionService.Find(ConstBase.PERIODICTASKNAME_MAINAPP);
            if (oldTask != null)
            {
                if (oldTask.IsEnabled && oldTask.IsScheduled)
                {
                    return;
                }
                else
                {
                    try
                    {
                        ScheduledActionService.Remove(ConstBase.PERIODICTASKNAME_MAINAPP);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            PeriodicTask task = new PeriodicTask(ConstBase.PERIODICTASKNAME_MAINAPP);
            task.Description = "更新首页所有中华万年历的磁贴信息。";
            try
            {
                ScheduledActionService.Add(task);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Asks for confirmation only when the "ExitConfirm" setting exists and reads exactly "On".
        /// Choosing Cancel cancels the back navigation and so keeps the app open. If showing the
        /// box throws, e.Cancel is set to false and the app exits as usual.
        /// </summary>
        private void PhoneApplicationPage_BackKeyPress_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (IsolatedStorageSettings.ApplicationSettings.Contains("ExitConfirm"))
            {
                var exit = IsolatedStorageSettings.ApplicationSettings["ExitConfirm"].ToString();
                if (!string.IsNullOrEmpty(exit) && exit == "On")
                {
                    try
                    {
                        if (MessageBox.Show("您确定要退出“中华万年历”吗?", "", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                        {
                            e.Cancel = true;
                        }
                    }
                    catch
                    {
                        e.Cancel = false;
                    }
                }
            }
        }


        #region Notification
        /// <summary>
        /// Creates the notification helper on first use and reuses it for every later toast from
        /// this page.
        /// </summary>
        private void ToastNotification(string content)
        {
            if(notification==null)
            {
                notification=new NotificationHelper();
            }
            notification.CreateToast(content,"");         
        }
        #endregion
        #region FirstStart
        private void FirstStart()
        {
            InitializeHelper helper = new InitializeHelper();
            // A flag of 0 or less means no first-launch work. Any positive flag resets the
            // reminders. A flag of exactly 2 also shows a toast advising the user to clear
            // duplicate synced data in settings.
            int flag=helper.IsFirstLaunch();
            if (flag > 0)
            {
                ReminderHelper reminderHelper = new ReminderHelper();
                reminderHelper.ResetReminders();
                if(flag==2)
                {
                    NotificationHelper notification = new NotificationHelper();
                    notification.CreateToast("针对上一个版本同步出现重复数据的问题，您可以在”系统设置“中清理掉同步产生的重复数据，对此给您造成的不便，我们深表歉意...", "");
                }
            }
        }
        #endregion
        private void InitView()
        {
            // Eight entries for the "more" list, whose backgrounds cycle through TileBackL1, L2
            // and L3. Grid_Tap_1 reads the URI back from the tapped item's DataContext, so adding
            // an entry here also makes it navigable.
            List<HomePageMoreViewModel> morelist = new List<HomePageMoreViewModel>()
            {
              new HomePageMoreViewModel()   {
                BackColor =this.Resources["TileBackL1"] as SolidColorBrush,Name="黄历",Source="/Assets/img/common/fun_ic_huangli.png",URI=new Uri("/View/More/HuangliView.xaml",UriKind.Relative)
              },
               new HomePageMoreViewModel()   {
                   BackColor = this.Resources["TileBackL2"] as SolidColorBrush,Name="系统设置",Source="/Assets/img/common/fun_ic_setting.png",URI=new Uri("/View/More/SettingsView.xaml",UriKind.Relative)
              },
               new HomePageMoreViewModel()   {
                     BackColor = this.Resources["TileBackL3"] as SolidColorBrush,Name="主题皮肤",Source="/Assets/img/common/fun_ic_theme.png",URI=new Uri("/View/More/ThemesView.xaml",UriKind.Relative)
              },
              new HomePageMoreViewModel()   {
                        BackColor = this.Resources["TileBackL1"] as SolidColorBrush,Name="磁贴设置",Source="/Assets/img/common/fun_ic_tile.png" ,URI=new Uri("/View/More/TileView.xaml",UriKind.Relative)
              },
               new HomePageMoreViewModel()   {
                   BackColor = this.Resources["TileBackL2"] as SolidColorBrush,Name="周公解梦",Source="/Assets/img/common/fun_ic_jiemeng.png",URI=new Uri("/View/More/JiemengView.xaml",UriKind.Relative)
              },
               new HomePageMoreViewModel()   {
                      BackColor = this.Resources["TileBackL3"] as SolidColorBrush,Name="生理规律",Source="/Assets/img/common/fun_ic_shengli.png",URI=new Uri("/View/More/PhysiologyView.xaml",UriKind.Relative)
              },
              new HomePageMoreViewModel()   {
                        BackColor = this.Resources["TileBackL1"] as SolidColorBrush,Name="日期计算",Source="/Assets/img/common/fun_ic_jisuan.png",URI=new Uri("/View/More/DateCalcView.xaml",UriKind.Relative)
              },
              new HomePageMoreViewModel()   {
                   BackColor = this.Resources["TileBackL2"] as SolidColorBrush,Name="关于我们",Source="/Assets/img/common/fun_ic_info.png",URI=new Uri("/View/More/AboutView.xaml",UriKind.Relative)
              }        
            };
            lb_more.ItemsSource = morelist;
            // Seeds the date picker with today. Its ValueChanged event is the picker's only way
            // back into the page; the handler redraws the month.
            var calendarDate = new CalendarDateItem(false) { DateTime = currentDate };
            dateButton.CalendarDate = calendarDate;
            dateButton.ValueChanged += new EventHandler<CalendarDateValueChangedEventArgs>(dateButton_ValueChanged);
        }
        private void Init()
        {
            // SetFirstDayofweek must run before SetOneMonthView, because the month layout reads
            // firstDayOfWeek to count the leading empty cells.
            SetFirstDayofweek();
            SetOneMonthView();
            InitDataNum();
            HandleAccount();     
            InitWeather();
        }

        private void HandleAccount()
        {
            // Signed out, the menu offers login; signed in, it offers the account page.
            bool hasUser = !string.IsNullOrEmpty(accountH.UserName);
            (ApplicationBar.MenuItems[0] as ApplicationBarMenuItem).IsEnabled = !hasUser;
            (ApplicationBar.MenuItems[1] as ApplicationBarMenuItem).IsEnabled = hasUser;
        }

        private void InitDataNum()
        {
            // This local fetches a data context for the counts and shadows the field of the same
            // name.
            var context_user = InstanceHelper.GetUserDataContext();
            // Counts unsynced notes, festivals and events: rows with an id above PROSTART, isSyn
            // equal to 0 and a flag other than D. A count of 0 shows an empty badge instead of
            // "0".
            var noteCount=context_user.Contents.Count(w => w.id > ConstBase.PROSTART && w.lineType == (int)ConstBase.ContentType.NOTE && w.isSyn == 0 && w.flag!= (int)ConstBase.SyncFlag.D);

            var festivalCount=context_user.Contents.Count(w => w.id > ConstBase.PROSTART && w.lineType == (int)ConstBase.ContentType.FESTIVAL && w.isSyn == 0 && w.flag != (int)ConstBase.SyncFlag.D);
            
            var eventCount=context_user.Contents.Count(w => w.id > ConstBase.PROSTART && w.lineType == (int)ConstBase.ContentType.EVENT && w.isSyn == 0 && w.flag != (int)ConstBase.SyncFlag.D);
            
            txt_unSynNoteNum.Text = noteCount > 0 ? noteCount.ToString() : "";
            txt_unSynFestNum.Text = festivalCount > 0 ? festivalCount.ToString() : "";
            txt_unSynScheNum.Text = eventCount > 0 ? eventCount.ToString() : "";
        }
        private void InitWeather()
        {
            // The stored setting is a two-element array of city key and city name. A value of any
            // other shape, or a key with no matching row in CityWeathers, puts the strip into the
            // no-city state.
            if(IsolatedStorageSettings.ApplicationSettings.Contains("CurrentCity"))
            {
                string[] temp = IsolatedStorageSettings.ApplicationSettings["CurrentCity"] as string[];
                if(temp!=null&&temp.Length==2)
                {
                    currentCity = context_user.CityWeathers.Where(w => w.CityKey == temp[0]).FirstOrDefault();
                    if(currentCity!=null)
                    {
                        InitWeatherWithCath();                      
                    }
                    else
                    {
                        InitWeatherNull();
                    }
                }
                else
                {
                    InitWeatherNull();
                }
            }
            else
            {
                // Without a stored choice, the first stored city is taken and saved as the current
                // city, so the same city is picked on later visits.
                currentCity = context_user.CityWeathers.FirstOrDefault();
                if(currentCity==null)
                {
                    InitWeatherNull();
                }
                else
                {
                    //save city
                
                    IsolatedStorageSettings.ApplicationSettings["CurrentCity"] = new string[] { currentCity.CityKey, currentCity.CityName };
                    IsolatedStorageSettings.ApplicationSettings.Save();
                    InitWeatherWithCath();
                }

            }
        }

        private void InitWeatherWithCath()
        {
            noCity = false;
            (ApplicationBar.Buttons[1] as ApplicationBarIconButton).IsEnabled = true;
            // The cached XML is shown at once. An empty cache is fetched; so is one older than 30
            // minutes while "AutoRefreshWeather" is on or unset, as WeatherView does.
            if (string.IsNullOrEmpty(currentCity.WeatherXMLContent))
            {
                RequestWeather();
                return;
            }
            // If the cached XML does not parse into a model, nothing is drawn from the cache, but
            // the staleness check below still runs and can trigger a fetch.
            WeatherViewModel weatherViewModel = new XMLParser().ParserWeatherXMLForHome(currentCity.WeatherXMLContent);
            if (weatherViewModel != null)
            {
                UpdateWeatherView(weatherViewModel);
            }
            string autoUpdate;
            IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>(ConstBase.APPSETTINGKEY_REFRESHWEATHER, out autoUpdate);
            // For example, a city updated 29 minutes ago is not fetched, while one updated 31
            // minutes ago is. The setting value "Off", or any value other than "On", turns off the
            // automatic fetch.
            if ((string.IsNullOrEmpty(autoUpdate) || autoUpdate == "On") && (DateTime.Now - currentCity.UpdateTime).TotalMinutes >= 30)
            {
                RequestWeather();
            }
        }

        private void InitWeatherNull()
        {
            // No city yet: the strip asks for one, and tapping it opens the city picker.
            noCity = true;
            (ApplicationBar.Buttons[1] as ApplicationBarIconButton).IsEnabled = false;
            progress_weather.Visibility = Visibility.Collapsed;
            txt_type.Text = "点击添加城市";
        }

        private void RequestWeather()
        {
            // The spinner is hidden again by UpdateWeatherView or by the callback's failure paths.
            progress_weather.Visibility = Visibility.Visible;
            HttpService hs = new HttpService(false);
            // currentCity is set here: the app-bar refresh is enabled only while there is a city.
            // The reply goes to the city it was asked for, even if the page has moved to another
            // city before it comes back.
            CityWeatherItem city = currentCity;
            hs.RequestWeather(new HttpService.HttpCallBack(e => WeatherDataCallBack(e, city)),city.CityKey);
        }

        private void WeatherDataCallBack(HttpService.HttpCallBackEventArgs e, CityWeatherItem city)
        {
            // The HTTP reply is handled inside Dispatcher.BeginInvoke, because the work that
            // follows touches controls and the shared data context.
            Dispatcher.BeginInvoke(() =>
                {
                    WeatherViewModel weatherViewModel=null;
                    if (e.IsSuccess)
                    {
                        try
                        {
                            weatherViewModel = new XMLParser().ParserWeatherXMLForHome(e.Message);
                            if (weatherViewModel != null)
                            {
                                // On a parsed reply the city row takes the new values, the update
                                // time and the raw XML, and is saved. The XML kept here is the
                                // cache that InitWeatherWithCath reads on the next visit.
                                city.InitCityWeatherItemFromWeatherViewModel(weatherViewModel, true);
                                city.UpdateTime = DateTime.Now;
                                city.WeatherXMLContent = e.Message;
                                context_user.SubmitChanges();

                                //update the Weather UI
                                if (city == currentCity)
                                {
                                    UpdateWeatherView(weatherViewModel);
                                }
                                // The tile update is queued as a separate dispatcher call after
                                // the view update. The pinned tile is found as the first active
                                // tile whose navigation URI contains this city's weather path and
                                // key.
                                Dispatcher.BeginInvoke(() =>
                                {
                                    var tile = ShellTile.ActiveTiles.FirstOrDefault(t => t.NavigationUri.OriginalString.Contains("View/Weather/WeatherView.xaml?citykey="+city.CityKey));
                                    if (tile != null)
                                    {
                                        var tileWeather = new XMLParser().ParserWeatherXMLForTile(e.Message);
                                        TileHelper tileHelper = new TileHelper();
                                        tileHelper.UpdateWeatherTile(tile, tileWeather);
                                    }
                                });
                            }
                            else
                            {
                                // A reply that reports success but does not parse shows the same
                                // failure toast as an exception does.
                                ToastNotification("天气更新失败");
                            }
                        }
                        catch (Exception)
                        {
                            ToastNotification("天气更新失败");
                        }
                        // A reply that does not parse updates no view, so the spinner stops here too.
                        progress_weather.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        // A failed request adds the service's message to the toast text.
                        ToastNotification("天气更新失败  " + e.Message);
                        progress_weather.Visibility = Visibility.Collapsed;
                    }
                });
        }
        /// <summary>
        /// The value 1000 marks a missing number: wind 1000 is shown as 0, and temperature 1000 is
        /// shown as an empty string. The spinner is hidden first, so it stops even on the cached
        /// path.
        /// </summary>
        private void UpdateWeatherView(WeatherViewModel weatherViewModel)
        {
            progress_weather.Visibility = Visibility.Collapsed;
            var etouchTools=new EtouchTools();
            var fengli= etouchTools.GetNumbersFromString(weatherViewModel.fengli);
            txt_fengli.Text = (fengli == 1000 ? 0 : fengli) + "mph";
            txt_shidu.Text = weatherViewModel.shidu;
            txt_wendu.Text =  weatherViewModel.wendu==1000?"":weatherViewModel.wendu.ToString();
            DateTime currentTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            // Pads the forecast to five entries with placeholder days, so the fixed reads of
            // indexes 0 to 4 below always find an entry. For example, with 2 entries, i = 3, 4 and
            // 5 add today+2, today+3 and today+4, each with high and low set to 1000. This changes
            // the list of the model that was passed in.
            for (int i = 1; i < 6; i++)
            {
                if (i > weatherViewModel.forecast.Count)
                {
                    DateTime date = currentTime.AddDays(i - 1);
                    var day = new ECalendarClassLibrary.ViewModel.Weather();
                    day.date = string.Format("{0}日{1}",date.Day,ConstBase.WEEKDAYSINCH[(int)date.DayOfWeek]);
                    day.high = 1000;
                    day.low = 1000;
                    weatherViewModel.forecast.Add(day);
                }
            }
            // Index 0 fills the large "today" part of the strip; indexes 1 to 4 fill the four
            // small forecast cells in order.
            txt_type.Text = weatherViewModel.forecast[0].type;
            img_type.Source = new BitmapImage { UriSource = weatherViewModel.forecast[0].typeImg };
            txt_qiwen.Text = weatherViewModel.TempDisplay(weatherViewModel.forecast[0].high)+"/" + weatherViewModel.TempDisplay(weatherViewModel.forecast[0].low);
            txt_forcaset1_date.Text = weatherViewModel.forecast[1].dateDay;
            txt_forcaset2_date.Text = weatherViewModel.forecast[2].dateDay;
            txt_forcaset3_date.Text = weatherViewModel.forecast[3].dateDay;
            txt_forcaset4_date.Text = weatherViewModel.forecast[4].dateDay;
            txt_forcaset1_qiwen.Text = weatherViewModel.TempDisplay(weatherViewModel.forecast[1].high) + "/" + weatherViewModel.TempDisplay(weatherViewModel.forecast[1].low);
            txt_forcaset2_qiwen.Text = weatherViewModel.TempDisplay(weatherViewModel.forecast[2].high) + "/" + weatherViewModel.TempDisplay(weatherViewModel.forecast[2].low);
            txt_forcaset3_qiwen.Text = weatherViewModel.TempDisplay(weatherViewModel.forecast[3].high) + "/" + weatherViewModel.TempDisplay(weatherViewModel.forecast[3].low);
            txt_forcaset4_qiwen.Text = weatherViewModel.TempDisplay(weatherViewModel.forecast[4].high) + "/" + weatherViewModel.TempDisplay(weatherViewModel.forecast[4].low);
            img_forcaset1_img.Source = new BitmapImage { UriSource = weatherViewModel.forecast[1].typeImg };
            img_forcaset2_img.Source = new BitmapImage { UriSource = weatherViewModel.forecast[2].typeImg };
            img_forcaset3_img.Source = new BitmapImage { UriSource = weatherViewModel.forecast[3].typeImg };
            img_forcaset4_img.Source = new BitmapImage { UriSource = weatherViewModel.forecast[4].typeImg };
        }
        /// <summary>
        /// Builds the whole month: the Gregorian and lunar headers, the solar-term helper for the
        /// month, the month's lunar data and events, and then one cell per day. Old cells are
        /// cleared from grid_yueli_back first, so a repeated call never stacks two months.
        /// </summary>
        private void SetOneMonthView()
        {
            //set day
            txt_top_yearAndMonth.Text =string.Format("{0}年{1}月",currentDate.Year,currentDate.Month);
            //set lunar day
            int[] datenLunar = nongliManager.calGongliToNongli(currentDate.Year, currentDate.Month,currentDate.Day);
            var strLMonth = "";
            // A leap lunar month gets the leap prefix. lunarMonth is indexed by the lunar month
            // minus one.
            if (datenLunar[6] == 1)
            {
                strLMonth = "闰" + CnNongLiManager.lunarMonth[datenLunar[1] - 1];
            }
            else
            {
                strLMonth = CnNongLiManager.lunarMonth[datenLunar[1] - 1];
            }
            // Composes the cyclical year name, the zodiac animal, the year character and the lunar
            // month name, in that order, from the format indexes 0, 2 and 1.
            txt_top_nyearAndMonth.Text = string.Format("{0}{2}年{1}", nongliManager.cyclicalm(datenLunar[3]), strLMonth, nongliManager.AnimalsYear(datenLunar[0]));
            // Created per month, because getJieQi and getShuJiuOrShufu in SetOneDayView take only
            // a day number.
            jieqiManager = new CnJieQiManager(currentDate.Year, currentDate.Month);

            #region create oneMonthEvents

           
            InitOneMonthEvents();
           
            grid_yueli_back.Children.Clear();
            int daysOfMonth = DateTime.DaysInMonth(currentDate.Year, currentDate.Month);
            // Leading empty cells equal the weekday of the 1st, with Sunday as 0. A Monday start
            // shifts that back by one, and Sunday wraps from -1 to 6, so a month starting on
            // Sunday then places day 1 in the last column.
            int days_in_lastmonth = (int)new DateTime(currentDate.Year, currentDate.Month, 1).DayOfWeek;
            if (firstDayOfWeek == DayOfWeek.Monday.ToString())
            {
                days_in_lastmonth--;
                if (days_in_lastmonth < 0)
                {
                    days_in_lastmonth = 6;
                }
            }
            // Rows are the total cell count rounded up to whole weeks. For example, 30 days with 3
            // leading cells give 33 cells, so 33 / 7 = 4 with a remainder of 5, which makes 5
            // rows.
            int rows = (daysOfMonth + days_in_lastmonth) / 7;
            if ((daysOfMonth + days_in_lastmonth) % 7 != 0)
            {
                rows++;
            }
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < 7; j++)
                {
                    int index = j + i * 7;
                    // Only indexes past the leading blanks and inside the month get a cell. In the
                    // example above, index 3 becomes day 1 at row 0, column 3.
                    if (index >= days_in_lastmonth && index < daysOfMonth + days_in_lastmonth)
                    {
                        SetOneDayView(index - days_in_lastmonth + 1, i, j);
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Builds one day cell as a Grid tagged with its day number. Children are added in this
        /// order: holiday or workday badge, today marker, event-count badge, the day number and one
        /// caption. The caption comes from the first source that gives one: a chosen entry, then
        /// the solar term, then the counting-nine or dog-days label, and finally the lunar date.
        /// </summary>
        private void SetOneDayView(int dayOfMonth,int row,int column)
        {
            int[] nongli = monthNongLi[dayOfMonth - 1];    
            Grid stack = new Grid();
            stack.Tag = dayOfMonth;
            stack.Tap += new EventHandler<GestureEventArgs>(oneDayStack_Tap);
            Grid.SetColumn(stack, column);
            Grid.SetRow(stack, row);
            if (sel_day == dayOfMonth)
            {
                stack.Background = this.Resources["CalendarSelDaybg"] as ImageBrush;
                sel_grid = stack;
            }
            else
            {
                stack.Background = new SolidColorBrush(Colors.Transparent);
            }
            //显示公共节日
            int result = etouchTool.CheckIsHolidayOrWorkday(currentDate.Year, currentDate.Month, dayOfMonth);
            if (result == 1)
            {
                //上班
                var border = new Border();
                border.Style = this.Resources["TiaoxiuBorderStyle"] as Style;
                var tBlock1 = new TextBlock();
                tBlock1.Style = this.Resources["BaseTopBanTextStyle"] as Style;
                tBlock1.Text = "班";
                border.Child = tBlock1;
                stack.Children.Add(border);
            }
            else if (result == 2)
            {
                //放假
                var border = new Border();
                border.Style = this.Resources["HolidayBorderStyle"] as Style;
                var tBlock1 = new TextBlock();
                tBlock1.Style = this.Resources["BaseTopTextStyle"] as Style;
                tBlock1.Text = "假";
                tBlock1.Foreground = new SolidColorBrush(Colors.White);
                border.Child = tBlock1;
                stack.Children.Add(border);
            }           
            //显示公历day
            var title1 = new TextBlock();
            title1.Text = dayOfMonth.ToString();
            var dt = new DateTime(currentDate.Year, currentDate.Month, dayOfMonth);
            // The today image appears only when the day, month and year all match the current
            // date, so the same day number in another month is not marked.
            if (dayOfMonth==DateTime.Now.Day)
            {
                if (currentDate.Month == DateTime.Now.Month)
                {
                    if (currentDate.Year == DateTime.Now.Year)
                    {
                        var image1 = new Image()
                        {
                            Source = new BitmapImage { UriSource = new Uri("/ECalendar;component/Assets/img/home/today_bg.png", UriKind.Relative), CreateOptions = BitmapCreateOptions.IgnoreImageCache },
                            Margin = new Thickness(0, 18, 0, 0),                  
                        };
                        // Raises the today image above the cell's siblings that keep the default
                        // z-index.
                        Canvas.SetZIndex(image1, 1);
                        stack.Children.Add(image1);
                    }
                }
            }
            // Weekend styling follows the real weekday of the date, so it stays correct under
            // either week-start layout.
            if (dt.DayOfWeek == DayOfWeek.Saturday || dt.DayOfWeek == DayOfWeek.Sunday)
            {
                title1.Style = this.Resources["WeekendDayTextStyle"] as Style;                
            }
            else
            {
                title1.Style = this.Resources["BaseDayTextStyle"] as Style;
                title1.Foreground = new SolidColorBrush(Colors.White);
            }
            //显示日程标注
            var title2 = new TextBlock();
            ContentViewModel contentvm=null;
            var dayEvent = oneMonthEvents.Where(w => w.leftDaysCompare == dayOfMonth).ToList();

            if (dayEvent.Count != 0)//该日有日程
            {
                scheduleCount = 0;
                // Only when the lunar month and the lunar day are both 1 is the entry with id 1
                // used as the caption. On other days, the first festival entry is used. If the
                // chosen entry is missing, contentvm stays null and the caption falls through to
                // the later sources.
                if (nongli[1] == nongli[2]&&nongli[2]==1)//初一显示成黄历节日
                {
                    contentvm = dayEvent.Where(w => w.id == 1).FirstOrDefault();
                }
                else
                {
                    contentvm = dayEvent.Where(w => w.lineType == (int)ConstBase.ContentType.FESTIVAL).FirstOrDefault();
                }
                scheduleCount = dayEvent.Where(w => w.lineType == (int)ConstBase.ContentType.EVENT).Count();
                if (scheduleCount > 0)
                {
                    var border = new Border();
                    border.Style = this.Resources["ScheduleBorderStyle"] as Style;
                    var tBlock1 = new TextBlock();
                    tBlock1.Style = this.Resources["BaseTopTextStyle"] as Style;
                    // The badge shows at most one digit; for example, 12 events on a day show "9".
                    tBlock1.Text = (scheduleCount > 9 ? 9 : scheduleCount).ToString();
                    border.Child = tBlock1;
                    stack.Children.Add(border);
                }
            }
            string jieqi = jieqiManager.getJieQi(dayOfMonth);

            string[] shujiushufu = jieqiManager.getShuJiuOrShufu(dayOfMonth);
            if (contentvm != null)
            {
                // Captions are cut to four characters, so a six-character title shows only its
                // first four.
                title2.Text = contentvm.title.Length > 4 ? contentvm.title.Substring(0, 4) : contentvm.title;
                
                // The caption style is picked by category: countdown, then anniversary or
                // birthday, and every other category gets the festival style.
                if (contentvm.catId == ConstBase.CatIdCountdown)
                {
                    title2.Style = this.Resources["DaoshuriStyle"] as Style;
                }
                //人物生日
                else if (contentvm.catId == ConstBase.CatIdAnniversary || contentvm.catId == ConstBase.CatIdBirthday)
                {
                    title2.Style = this.Resources["ShengriStyle"] as Style;
                }
                //一般事件
                else
                {
                    title2.Style = this.Resources["JieriStyle"] as Style;
                }
            }
            else if (!string.IsNullOrEmpty(jieqi))//显示节气
            {
                title2.Text = jieqi;
                title2.Style = this.Resources["JieqiStyle"] as Style;
            }
            else if (!string.IsNullOrEmpty(shujiushufu[0]))//数九数伏
            {
                title2.Text = shujiushufu[0];
                title2.Style = this.Resources["JieqiStyle"] as Style;
            }
            else//没有事件显示农历
            {
                // lunarDate is indexed by the lunar day minus one. On lunar day 1 the caption is
                // replaced with the month name, with the leap prefix when flag 6 is 1.
                title2.Text = CnNongLiManager.lunarDate[nongli[2] - 1];
                if (nongli[2] == 1)
                {
                    if (nongli[6] == 1)
                    {
                        title2.Text = "闰" + CnNongLiManager.lunarMonth[nongli[1] - 1];
                    }
                    else
                    {
                        title2.Text = CnNongLiManager.lunarMonth[nongli[1] - 1];
                    }
                }
                title2.Style = this.Resources["BaseDayInfoTextStyle"] as Style;
                title2.Foreground = new SolidColorBrush(Colors.White);
            }
            stack.Children.Add(title1);
            stack.Children.Add(title2);
            grid_yueli_back.Children.Add(stack);
        }

        /// <summary>
        /// Only moves the weekday header labels. In the Sunday-first layout txt_week_7 moves to
        /// column 0 and the others shift right by one. When no setting is stored, the labels keep
        /// their positions from the XAML.
        /// </summary>
        private void SetFirstDayofweek()
        {

            if (IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>("FirstDayOfWeek", out firstDayOfWeek))
            {
                if (firstDayOfWeek == DayOfWeek.Monday.ToString())
                {
                    Grid.SetColumn(this.txt_week_1, 0);
                    Grid.SetColumn(this.txt_week_2, 1);
                    Grid.SetColumn(this.txt_week_3, 2);
                    Grid.SetColumn(this.txt_week_4, 3);
                    Grid.SetColumn(this.txt_week_5, 4);
                    Grid.SetColumn(this.txt_week_6, 5);
                    Grid.SetColumn(this.txt_week_7, 6);
                }
                else//SUNDAY
                {
                    Grid.SetColumn(this.txt_week_1, 1);
                    Grid.SetColumn(this.txt_week_2, 2);
                    Grid.SetColumn(this.txt_week_3, 3);
                    Grid.SetColumn(this.txt_week_4, 4);
                    Grid.SetColumn(this.txt_week_5, 5);
                    Grid.SetColumn(this.txt_week_6, 6);
                    Grid.SetColumn(this.txt_week_7, 0);
                }
            }
        }

        private void InitOneMonthEvents()
        {
            // The helper is built from the 1st of the shown month: AddDays(1 - Day) moves, for
            // example, day 17 back by 16 days to day 1.
            th = new TimerHelper(currentDate.AddDays(1 - currentDate.Day));

            monthNongLi = th.InitMonthNongli();

            oneMonthEvents = th.HandelOneMonthEvents(1);
            //母亲节父亲节复活节感恩节
            var etouchTools = new EtouchTools();
            var motherDay = etouchTools.GetMotherDay(currentDate.Year, currentDate.Month);
            var fatherDay = etouchTools.GetFatherDay(currentDate.Year, currentDate.Month);
            var easterDay = etouchTools.GetEasterDay(currentDate.Year, currentDate.Month);
            var thanksDay = etouchTools.GetThanksgiving(currentDate.Year, currentDate.Month);
            // The helper results are treated as a day of month, and only values above 0 add an
            // entry. The negative ids -1 to -4 keep these built-in entries apart from stored ones
            // (-1 Easter, -2 Mother's Day, -3 Father's Day, -4 Thanksgiving, as ReminderHelper and
            // Festival/DetailView number them), and lineType 2 lets SetOneDayView pick them as the
            // day's title.
            if (motherDay > 0)
            {
                ContentViewModel mothers = new ContentViewModel()
                {
                    id = -2,
                    catId = 999L,
                    lineType = (int)ConstBase.ContentType.FESTIVAL,
                    leftDaysCompare = motherDay,
                    title = "母亲节",
                    time = EtouchTools.ConverDateTimeToJavaMilliSecond(DateTime.Now),
                    cycleDisplay = motherDay.ToString()
                };
                oneMonthEvents.Add(mothers);
            }
            if (fatherDay > 0)
            {
                ContentViewModel fathers = new ContentViewModel()
                {
                    id = -3,
                    catId = 999L,
                    title = "父亲节",
                    lineType = (int)ConstBase.ContentType.FESTIVAL,
                    leftDaysCompare = fatherDay,
                    time = EtouchTools.ConverDateTimeToJavaMilliSecond(DateTime.Now),
                    cycleDisplay = fatherDay.ToString()
                };
                oneMonthEvents.Add(fathers);
            }
            if (easterDay > 0)
            {
                ContentViewModel easter = new ContentViewModel()
                {
                    id = -1,
                    catId = 999L,
                    title = "复活节",
                    lineType = (int)ConstBase.ContentType.FESTIVAL,
                    leftDaysCompare = easterDay,
                    time = EtouchTools.ConverDateTimeToJavaMilliSecond(DateTime.Now),
                    cycleDisplay = easterDay.ToString()
                };
                oneMonthEvents.Add(easter);
            }
            if (thanksDay > 0)
            {
                ContentViewModel thanks = new ContentViewModel()
                {
                    id = -4,
                    catId = 999L,
                    title = "感恩节",
                    lineType = (int)ConstBase.ContentType.FESTIVAL,
                    leftDaysCompare = thanksDay,
                    time = EtouchTools.ConverDateTimeToJavaMilliSecond(DateTime.Now),
                    cycleDisplay = thanksDay.ToString()
                };
                oneMonthEvents.Add(thanks);
            }
            // The built-in entries carry the current time, so after this descending sort they
            // usually come ahead of stored festivals on the same day and become that day's
            // caption. A stored entry wins only if its time is later.
            oneMonthEvents = oneMonthEvents.OrderByDescending(o => o.time).ToList();
        }

        /// <summary>
        /// AddMonths clamps the day, so day 31 moved into a 30-day month becomes day 30. Going past
        /// December of 2070 wraps around to January 1 of 1901.
        /// </summary>
        private void ShowNextOneMonth()
        {
            currentDate = currentDate.AddMonths(1);
            if (currentDate.Year > 2070)
            {
                currentDate = new DateTime(1901, 1, 1);
            }
            ShowNextMonth();
        }
        private void ShowNextMonth()
        {
            // The old cells are copied out and the back grid is cleared before they are added to
            // grid_yueli, because an element can have only one parent. grid_yueli then holds the
            // outgoing month for the storyboard while SetOneMonthView fills grid_yueli_back.
            var arr_last = new UIElement[grid_yueli_back.Children.Count];
            grid_yueli_back.Children.CopyTo(arr_last, 0);
            grid_yueli_back.Children.Clear();
            grid_yueli.Children.Clear();
            foreach (var item in arr_last)
            {
                grid_yueli.Children.Add(item);
            }
            SetOneMonthView();
            // Set before Begin, so a drag that arrives during the animation is already blocked.
            // ShowNextMonthStory_Completed_1 clears it.
            isShowingNextMonthStory = true;
            ShowNextMonthStory.Begin();
        }
       
        private void ShowPreOneMonth()
        {
            // Going back from January of 1901 wraps around to December 1 of 2070, which mirrors
            // the forward wrap.
            currentDate = currentDate.AddMonths(-1);
            if (currentDate.Year < 1901)
            {
                currentDate = new DateTime(2070, 12, 1);
            }
            ShowPreMonth();
        }
        private void ShowPreMonth()
        {
            var arr_last = new UIElement[grid_yueli_back.Children.Count];
            grid_yueli_back.Children.CopyTo(arr_last, 0);
            grid_yueli_back.Children.Clear();
            grid_yueli.Children.Clear();
            foreach (var item in arr_last)
            {
                grid_yueli.Children.Add(item);
            }
            SetOneMonthView();
            isShowingPreMonthStory = true;
            ShowPreMonthStory.Begin();
        }
        
        /// <summary>
        /// Compares full dates. Any difference, even within the same month, rebuilds the view: the
        /// next-month animation plays when the viewed date is earlier than today, and the
        /// previous-month animation when it is later. The same date does nothing.
        /// </summary>
        private void ShowToday()
        {
            var last = currentDate;
            currentDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            if(last!=currentDate)
            {
                if(last < currentDate)
                {
                    ShowNextMonth();
                }
                else
                {
                    ShowPreMonth();
                }

            }

        }
        /// <summary>
        /// Static, so every instance of this page shares it. It is set while a sync request is
        /// pending and cleared in SyncContentCallBack, so further sync taps do nothing until the
        /// reply comes back.
        /// </summary>
        public static bool isSync=false;
        private void Sync()
        {
            // Without a signed-in user, sync is not attempted and the login page opens instead.
            if (string.IsNullOrEmpty(accountH.UserName))
            {
                NavigateToLogin();
                return;
            }           
            if(!isSync)
            {
                progress_sync.Visibility = Visibility.Visible;
                isSync=true;
                HttpService hs = new HttpService(true);
                hs.SyncContent(new HttpService.HttpCallBack(SyncContentCallBack));
            }

        }
   
        private void ListBoxItem_Tap_8(object sender, GestureEventArgs e)
        {
            dateButton.OpenPage();
        }

        private void dateButton_ValueChanged(object sender, CalendarDateValueChangedEventArgs e)
        {
            // Takes the picked date as is, including its day. The month and the base for tap
            // offsets follow it.
            currentDate=e.NewDate.DateTime;
            SetOneMonthView();          
        }

        private void oneDayStack_Tap(object sender, GestureEventArgs e)
        {
            Grid selectElement = sender as Grid;
            if(sel_grid!=null)
            {
                sel_grid.Background = new SolidColorBrush(Colors.Transparent);
            }
            // Moves the highlight: the previous cell goes transparent and the tapped cell gets the
            // selected background. sel_day keeps the same day number highlighted after a rebuild.
            selectElement.Background = this.Resources["CalendarSelDaybg"] as ImageBrush;
            sel_grid = selectElement;
                        
            int day = (int)selectElement.Tag;
            sel_day = day;
            // Converts the tapped day number into a full date of the shown month. For example,
            // with day 17 shown, tapping 5 gives AddDays(-12), and the date is passed to the day
            // page as yyyy-MM-dd.
            string time=currentDate.AddDays(day - currentDate.Day).ToString("yyyy-MM-dd");
            NavigationService.Navigate(new Uri("/View/Home/OneDayView.xaml?time=" + time, UriKind.Relative));
        }

        private void SyncTap(object sender, GestureEventArgs e)
        {
            UmengSDK.UmengAnalytics.onEvent("Manual_syn", "sync_from_calendarViewTitle");
            Sync();
        }

        private void ApplicationBarIconButton_Click_1(object sender, EventArgs e)
        {
            UmengSDK.UmengAnalytics.onEvent("Manual_syn", "sync_from_calendarViewAppbar");
            Sync();
        }

        private void ApplicationBarIconButton_Click_2(object sender, EventArgs e)
        {
            NavigateToLogin();
        }

        private void SyncContentCallBack(HttpService.HttpCallBackEventArgs e)
        {
            progress_sync.Visibility = Visibility.Collapsed;
            isSync=false;
            // The message "1004" signs the user out and opens login with message=sync. It returns
            // before the badge counts are refreshed. Every other reply, whether it succeeded or
            // failed, shows its message as a toast.
            if(e.Message=="1004")
            {
                accountH.LogoutSetAppSetting();
                NavigationService.Navigate(new Uri("/View/Account/LoginView.xaml?message=sync", UriKind.Relative));
                return;
            }
            else
            {
                ToastNotification(e.Message);
            }
            if (e.IsSuccess)
            {

                // After a successful sync the month is redrawn with the new entries, and the
                // reminders are rebuilt: RemoveReminders(-2) runs first, then
                // AddRemindersExceptSys.
                SetOneMonthView();
                ReminderHelper reminderHelper = new ReminderHelper();
                reminderHelper.RemoveReminders(-2);
                reminderHelper.AddRemindersExceptSys();
            }
            // Unsynced counts are refreshed after any reply other than "1004".
            InitDataNum();


        }

        private void GestureListener_DragCompleted_1(object sender, DragCompletedGestureEventArgs e)
        {
            // Drags are ignored while a month animation runs, so two shifts cannot overlap.
            if (isShowingNextMonthStory || isShowingPreMonthStory)
            {
                return;
            }
            // A sideways move of more than 100 in either direction cancels the gesture. For
            // example, a drag of 150 down and 40 sideways shows the previous month, while 120
            // sideways does nothing.
            if (e.HorizontalChange > 100 || e.HorizontalChange < -100)
            {
                return;
            }
            if (e.VerticalChange > 100)
            {
                ShowPreOneMonth();
            }
            else if (e.VerticalChange < -100)
            {
                ShowNextOneMonth();
            }
            // The picker is set to currentDate after every drag that gets past the checks above,
            // shifted or not, so its next opening starts from the shown month.
            dateButton.CalendarDate.DateTime = currentDate;
            dateButton.Content = dateButton.CalendarDate.ValueString;
        }

        private void GestureListener_DoubleTap_1(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            ShowToday();
        }

        private void ShowPreMonthStory_Completed_1(object sender, EventArgs e)
        {
            isShowingPreMonthStory = false;
        }

        private void ShowNextMonthStory_Completed_1(object sender, EventArgs e)
        {
            isShowingNextMonthStory = false;
        }

        /// <summary>
        /// Refreshes the current city's weather. The button is enabled only while a city exists,
        /// which keeps currentCity set for RequestWeather.
        /// </summary>
        private void ApplicationBarIconButton_Click_3(object sender, EventArgs e)
        {
            RequestWeather();
        }
        private void ListBoxItem_Tap_1(object sender, GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri("/View/Note/NoteView.xaml", UriKind.Relative));
        }

        private void ListBoxItem_Tap_11(object sender, GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri("/View/Note/NoteView.xaml", UriKind.Relative));
        }

        private void ListBoxItem_Tap_2(object sender, GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri("/View/Festival/FestivalView.xaml", UriKind.Relative));
        }

        private void ListBoxItem_Tap_9(object sender, GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri("/View/Festival/FestivalView.xaml", UriKind.Relative));
        } private void ListBoxItem_Tap_3(object sender, GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri("/View/Schedule/ScheduleView.xaml", UriKind.Relative));
        }

        private void ListBoxItem_Tap_10(object sender, GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri("/View/Schedule/ScheduleView.xaml", UriKind.Relative));
        }

        private void ApplicationBarIconButton_Click_4(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/View/Weather/WeatherView.xaml", UriKind.Relative));
        }

        private void ListBoxItem_Tap(object sender, GestureEventArgs e)
        {
            // Uses the noCity state set by the weather initializers: with no city the tap opens
            // the city picker, otherwise the weather page.
            if (noCity)
            {
                NavigationService.Navigate(new Uri("/View/Weather/SelectCityView.xaml", UriKind.Relative));
            }
            else
            {
                NavigationService.Navigate(new Uri("/View/Weather/WeatherView.xaml", UriKind.Relative));
            }
        }

  

        private void NavigateToLogin()
        {
            NavigationService.Navigate(new Uri("/View/Account/LoginView.xaml", UriKind.Relative));
        }


        /// <summary>
        /// Handles taps on the "more" list. It navigates to the URI of the HomePageMoreViewModel
        /// bound to the tapped grid, and ignores the tap if the sender or its DataContext is of
        /// another type.
        /// </summary>
        private void Grid_Tap_1(object sender, GestureEventArgs e)
        {
            Grid grid = sender as Grid;
            if (grid != null)
            {
                var item = grid.DataContext as HomePageMoreViewModel;
                if (item != null)
                {
                    NavigationService.Navigate(item.URI);
                }
            }
        }

        private void ApplicationBarIconButton_Click_5(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/View/Weather/SelectCityView.xaml", UriKind.Relative));
        }

        private void ListBoxItem_Tap_5(object sender, GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri("/View/Note/EditView.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Records an analytics event and then opens the account management page, the second menu
        /// item that HandleAccount enables only when signed in.
        /// </summary>
        private void appbarmenu_changeUser_Click_2(object sender, EventArgs e)
        {
            UmengSDK.UmengAnalytics.onEvent("Manage_user", "Manage_user");
            NavigationService.Navigate(new Uri("/View/Account/ManageView.xaml", UriKind.Relative));
        }
    }
}
