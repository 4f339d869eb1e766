/*
 * Sets up the phone application. After loading the XAML resources and building the transition root
 * frame, the constructor checks a stored start date to decide whether reminders are reset. It then
 * applies the user's theme background image and content opacity from isolated storage settings.
 * Missing or malformed settings are replaced with defaults and saved, so later launches read valid
 * values. The root frame becomes the visual only after its first navigation, and navigation
 * failures or unhandled exceptions break into the debugger while one is attached.
 */
using System;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Media.Imaging;
using ECalendarClassLibrary.Helper;
using ECalendar.Common;

namespace ECalendar
{
    public partial class App : Application
    {
        /// <summary>
        /// 提供对 Silverlight 阶段框架的轻松访问。
        /// </summary>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public App()
        {
            // 全局未经处理的异常处理程序。
            UnhandledException += Application_UnhandledException;

            // 标准的 XAML 初始化
            InitializeComponent();

            // 特定于电话的初始化
            InitializePhoneApplication();

            // 显示当前配置文件的图形分析信息。
            if (Debugger.IsAttached)
            {
                // 显示当前帧速率计数器。
                Application.Current.Host.Settings.EnableFrameRateCounter = true;

                // 请勿在应用程序正在调试时禁用用户空闲检测。
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
            // Both calls run after InitializeComponent because InitTheme writes to brushes in
            // this.Resources, which exist only once the XAML has been loaded.
            InitFestivalReminder();
            InitTheme();
        }

        #region 初始化

        /// <summary>
        /// Keeps the "StartTime" setting as a yyyy-MM-dd string. When that value is unreadable or
        /// more than 28 whole days old, all reminders are reset through ReminderHelper and today
        /// becomes the new start. On first run today is stored without any reset.
        /// </summary>
        private void InitFestivalReminder()
        {
            if (IsolatedStorageSettings.ApplicationSettings.Contains("StartTime"))
            {
                string startTime = IsolatedStorageSettings.ApplicationSettings["StartTime"].ToString();
                DateTime time;
                try
                {
                    var dateParts = startTime.Split('-');
                    // Any failure here (too few parts, non-numeric text or an impossible date)
                    // lands in the catch, which treats the value as corrupt and starts a fresh
                    // period.
                    time = new DateTime(Convert.ToInt32(dateParts[0]), Convert.ToInt32(dateParts[1]), Convert.ToInt32(dateParts[2]));
                }
                catch
                {
                    var reminderHelper = new ReminderHelper();
                    reminderHelper.ResetReminders();
                    IsolatedStorageSettings.ApplicationSettings["StartTime"] = DateTime.Now.ToString("yyyy-MM-dd");
                    IsolatedStorageSettings.ApplicationSettings.Save();
                    return;
                }
                // Days truncates, and the stored date is at midnight while Now has a time of day.
                // So 28 days and some hours gives 28, which keeps the period, while 29 days gives
                // 29 and triggers a reset. A start date in the future gives a negative count and
                // is also kept.
                int agoTime = (DateTime.Now - time).Days;
                if (agoTime > 28)
                {
                    var reminderHelper = new ReminderHelper();
                    reminderHelper.ResetReminders();
                    IsolatedStorageSettings.ApplicationSettings["StartTime"] = DateTime.Now.ToString("yyyy-MM-dd");
                    IsolatedStorageSettings.ApplicationSettings.Save();
                }
                else
                {
                    return;
                }
            }
            else
            {
                IsolatedStorageSettings.ApplicationSettings["StartTime"] = DateTime.Now.ToString("yyyy-MM-dd");
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }

        /// <summary>
        /// "AppTheme" holds a year, the letter Z, then a month index; for example "1Z0" splits into
        /// year 1 and index 0. Index 0 loads a packaged image from a relative URI built by
        /// Tools.GetThemeImageUri. Any other index loads the file at that path from isolated
        /// storage. An empty value, a value without exactly two parts, or a missing file falls back
        /// to the default value; opacity is applied afterwards.
        /// </summary>
        private void InitTheme()
        {
            if (IsolatedStorageSettings.ApplicationSettings.Contains("AppTheme"))
            {
                string Theme = IsolatedStorageSettings.ApplicationSettings["AppTheme"].ToString();
                if (string.IsNullOrEmpty(Theme))
                {
                    InitDefaultTheme();
                }
                else
                {
                    string[] themes = Theme.Split('Z');
                    if (themes.Length != 2)
                    {
                        InitDefaultTheme();
                    }
                    else
                    {
                        int year = Convert.ToInt32(themes[0]);
                        int monthIndex = Convert.ToInt32(themes[1]);
                        string uri = Tools.GetThemeImageUri(year, monthIndex);
                        // DelayCreation defers creating the packaged image until it is first
                        // needed, so startup does not wait on it.
                        if (monthIndex == 0)
                        {
                            (this.Resources["AppThemeBackground"] as ImageBrush).ImageSource =
                                new BitmapImage() { UriSource = new Uri(uri, UriKind.Relative), CreateOptions = BitmapCreateOptions.DelayCreation };
                        }
                        else
                        {
                            using (var userStore = IsolatedStorageFile.GetUserStoreForApplication())
                            {
                                if (userStore.FileExists(uri))
                                {
                                    var myBitmap = new BitmapImage();

                                    using (IsolatedStorageFileStream fileStream = userStore.OpenFile(uri, System.IO.FileMode.Open, FileAccess.Read))
                                    {
                                        myBitmap.SetSource(fileStream);
                                    }
                                    (this.Resources["AppThemeBackground"] as ImageBrush).ImageSource = myBitmap;
                                }
                                else
                                {
                                    InitDefaultTheme();
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                InitDefaultTheme();
            }
            InitThemeOpacity();
        }

        /// <summary>
        /// Only stores the default "1Z0" (year 1, packaged image index 0) and leaves the background
        /// brush as declared in the resources, so the default image is applied on the next launch
        /// when InitTheme reads this value back.
        /// </summary>
        private void InitDefaultTheme()
        {
            IsolatedStorageSettings.ApplicationSettings["AppTheme"] = "1Z0";
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        /// <summary>
        /// A stored opacity from 0 to 1 inclusive is applied to the content background brush; a
        /// missing or out-of-range value is replaced by the default.
        /// </summary>
        private void InitThemeOpacity()
        {
            if (IsolatedStorageSettings.ApplicationSettings.Contains("AppThemeOpacity"))
            {
                double opacity = Convert.ToDouble(IsolatedStorageSettings.ApplicationSettings["AppThemeOpacity"]);
                if (opacity >= 0 && opacity <= 1)
                {
                    (this.Resources["AppContentBackColor"] as SolidColorBrush).Opacity = opacity;
                }
                else
                {
                    InitDefaultThemeOpacity();
                }

            }
            else
            {
                InitDefaultThemeOpacity();
            }
        }

        /// <summary>
        /// Sets both the live brush and the stored setting to 0.3, so the value is already valid
        /// when it is read back on the next launch.
        /// </summary>
        private void InitDefaultThemeOpacity()
        {
            (this.Resources["AppContentBackColor"] as SolidColorBrush).Opacity = 0.3;
            IsolatedStorageSettings.ApplicationSettings["AppThemeOpacity"] = 0.3;
            IsolatedStorageSettings.ApplicationSettings.Save();
        }
        #endregion
        // 应用程序启动(例如，从“开始”菜单启动)时执行的代码
        // 此代码在重新激活应用程序时不执行
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            //友盟统计
            UmengSDK.UmengAnalytics.onLaunching("UMENG_APP_KEY_PLACEHOLDER", "bbsetouch");
        }

        // 应用程序激活(已启动到前台)时执行的代码
        // 此代码在首次启动应用程序时不执行
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        // 应用程序停用(发送到后台)时执行的代码
        // 此代码在应用程序关闭时不执行
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        // 应用程序关闭(例如，用户点击“后退”)时执行的代码
        // 此代码在应用程序停用时不执行
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        // 导航到失败时执行的代码
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // 导航已失败；强制进入调试器
                Debugger.Break();
            }
        }

        // 出现未处理的异常时执行的代码
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // 出现未处理的异常；强制进入调试器
                Debugger.Break();
            }
        }

        #region 特定于 Phone 的应用程序初始化

        // 避免双重初始化
        private bool phoneApplicationInitialized = false;

        // 请勿向此方法中添加任何其他代码
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // 创建框架，但先不要将它设置为 RootVisual；这允许
            // 启动屏幕保持活动状态，直至准备好呈现应用程序。
            RootFrame = new TransitionFrame() { Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent) };
            // Navigated fires once the first page has loaded; the handler then makes the frame the
            // RootVisual and unhooks itself, so that swap happens a single time.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // 处理导航失败
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // 确保我们还没有被再次初始化
            phoneApplicationInitialized = true;
            RootFrame.Navigating += RootFrame_Navigating;
        }

        void RootFrame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
        }

        // 请勿向此方法中添加任何其他代码
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // 设置根可视
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // 移除此处理程序，因为它不再是必需的
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
