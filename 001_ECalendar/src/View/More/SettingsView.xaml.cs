using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using ECalendar.Common;
using ECalendarClassLibrary.Helper;

namespace ECalendar.View.More
{
    /// <summary>
    /// The settings other pages read: first day of week (CalendarView), GPS locate
    /// (SelectCityView), exit confirmation (CalendarView), weather auto-refresh (WeatherView)
    /// and festival reminders (ReminderHelper). Each switch is stored as "On" or "Off".
    /// </summary>
    public partial class SettingsView : PhoneApplicationPage
    {
        public SettingsView()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            UmengSDK.UmengAnalytics.onPageStart("ECalendar.View.More.SettingsView");
            string value;
            IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>(ConstBase.APPSETTINGKEY_FIRSTDAYOFWEEK, out value);
            lp_FirstDayOfWeek.SelectedIndex = value == DayOfWeek.Monday.ToString() ? 1 : 0;
            // A missing value reads as its reader takes it: auto-refresh on, the others off.
            ts_GPSLocate.IsChecked = ReadSwitch(ConstBase.APPSETTINGKEY_GPSLOCATESWITCH) == "On";
            ts_ExitConfirm.IsChecked = ReadSwitch(ConstBase.APPSETTINGKEY_EXITCONFIRM) == "On";
            value = ReadSwitch(ConstBase.APPSETTINGKEY_REFRESHWEATHER);
            ts_RefreshWeather.IsChecked = string.IsNullOrEmpty(value) || value == "On";
            ts_SystemReminders.IsChecked = ReadSwitch(ConstBase.APPSETTINGKEY_SYSTEMR) == "On";
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            UmengSDK.UmengAnalytics.onPageEnd("ECalendar.View.More.SettingsView");
        }

        private string ReadSwitch(string key)
        {
            string value;
            IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>(key, out value);
            return value;
        }

        /// <summary>
        /// Shows the switch's state and stores it under key. Returns false when the stored value
        /// is already the same, as when OnNavigatedTo sets the switch from the setting.
        /// </summary>
        private bool SaveSwitch(string key, ToggleSwitch ts)
        {
            ts.Content = ts.IsChecked == true ? "开" : "关";
            string value = ts.IsChecked == true ? "On" : "Off";
            if (value == ReadSwitch(key))
            {
                return false;
            }
            IsolatedStorageSettings.ApplicationSettings[key] = value;
            IsolatedStorageSettings.ApplicationSettings.Save();
            return true;
        }

        private void lp_FirstDayOfWeek_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire while InitializeComponent is still building the XAML,
            // before the named picker is assigned.
            if (lp_FirstDayOfWeek == null)
            {
                return;
            }
            IsolatedStorageSettings.ApplicationSettings[ConstBase.APPSETTINGKEY_FIRSTDAYOFWEEK] = lp_FirstDayOfWeek.SelectedIndex == 1 ? DayOfWeek.Monday.ToString() : DayOfWeek.Sunday.ToString();
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        private void ts_GPSLocate_Toggle(object sender, RoutedEventArgs e)
        {
            SaveSwitch(ConstBase.APPSETTINGKEY_GPSLOCATESWITCH, ts_GPSLocate);
        }

        private void ts_ExitConfirm_Toggle(object sender, RoutedEventArgs e)
        {
            SaveSwitch(ConstBase.APPSETTINGKEY_EXITCONFIRM, ts_ExitConfirm);
        }

        private void ts_RefreshWeather_Toggle(object sender, RoutedEventArgs e)
        {
            SaveSwitch(ConstBase.APPSETTINGKEY_REFRESHWEATHER, ts_RefreshWeather);
        }

        private void ts_SystemReminders_Toggle(object sender, RoutedEventArgs e)
        {
            if (SaveSwitch(ConstBase.APPSETTINGKEY_SYSTEMR, ts_SystemReminders))
            {
                // Festival reminders carry the system marker, so -3 removes only them.
                ReminderHelper rh = new ReminderHelper();
                if (ts_SystemReminders.IsChecked == true)
                {
                    rh.AddSystemReminders();
                }
                else
                {
                    rh.RemoveReminders(-3);
                }
            }
        }
    }
}
