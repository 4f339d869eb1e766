using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.ViewModel;
using EtouchFun;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;

namespace ECalendar.View.Home
{
    /// <summary>
    /// One day of the month grid: its lunar date and badges, and its festivals, birthdays,
    /// anniversaries, countdowns and schedules.
    /// </summary>
    public partial class OneDayView : PhoneApplicationPage
    {
        private DateTime currentDate;

        public OneDayView()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            UmengSDK.UmengAnalytics.onPageStart("ECalendar.View.Home.OneDayView");
            // "time" is yyyy-MM-dd as CalendarView sends it.
            string time;
            if (NavigationContext.QueryString.TryGetValue("time", out time))
            {
                string[] ds = time.Split('-');
                currentDate = new DateTime(Convert.ToInt32(ds[0]), Convert.ToInt32(ds[1]), Convert.ToInt32(ds[2]));
                // Runs on every visit, so an item added, edited or deleted from here shows on
                // return.
                InitPage();
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            UmengSDK.UmengAnalytics.onPageEnd("ECalendar.View.Home.OneDayView");
        }

        private void InitPage()
        {
            EtouchTools etouchTools = new EtouchTools();
            CnNongLiManager nongliManager = new CnNongLiManager();
            int[] nongli = nongliManager.calGongliToNongli(currentDate.Year, currentDate.Month, currentDate.Day);

            // The day's events are taken as CalendarView takes them for its cell: the month's
            // events whose leftDaysCompare (the day of the month) is this day, and the floating
            // festivals falling on it.
            TimerHelper th = new TimerHelper(currentDate.AddDays(1 - currentDate.Day));
            List<ContentViewModel> events = th.HandelOneMonthEvents(2).Where(w => w.leftDaysCompare == currentDate.Day).ToList();
            AddFloatingFestival(events, -1, "复活节", etouchTools.GetEasterDay(currentDate.Year, currentDate.Month));
            AddFloatingFestival(events, -2, "母亲节", etouchTools.GetMotherDay(currentDate.Year, currentDate.Month));
            AddFloatingFestival(events, -3, "父亲节", etouchTools.GetFatherDay(currentDate.Year, currentDate.Month));
            AddFloatingFestival(events, -4, "感恩节", etouchTools.GetThanksgiving(currentDate.Year, currentDate.Month));

            // 1 is a make-up workday and 2 a holiday, as on the month grid.
            int holiday = etouchTools.CheckIsHolidayOrWorkday(currentDate.Year, currentDate.Month, currentDate.Day);
            string jieqi = new CnJieQiManager(currentDate.Year, currentDate.Month).getJieQi(currentDate.Day);
            HomeOneDayViewModel day = new HomeOneDayViewModel()
            {
                Day = currentDate.Day,
                // For example "星期一 甲午年腊月初八 小寒".
                DayInfo = string.Format("{0} {1}年{2}{3}{4} {5}",
                    ConstBase.WEEKDAYSINCH[(int)currentDate.DayOfWeek],
                    nongliManager.cyclicalm(nongli[3]),
                    nongli[6] == 1 ? "闰" : "",
                    CnNongLiManager.lunarMonth[nongli[1] - 1],
                    CnNongLiManager.lunarDate[nongli[2] - 1],
                    jieqi),
                JiaVisible = holiday == 2 ? 1 : 0,
                BanVisible = holiday == 1 ? 1 : 0,
                ScheduleVisible = events.Any(w => w.lineType == (int)ConstBase.ContentType.EVENT) ? 1 : 0
            };
            txt_top_yearAndMonth.Text = currentDate.ToString("yyyy年MM月");
            sp_DayHeader.DataContext = day;
            // Items still to come today first, by hour; the passed ones after them.
            lb_Events.ItemsSource = events.OrderBy(o => o.reachHour, new OneDayEventsCompare(DateTime.Now)).ToList();
        }

        private void AddFloatingFestival(List<ContentViewModel> events, int id, string title, int day)
        {
            // The ids are the ones Festival/DetailView and ReminderHelper give these festivals.
            if (day == currentDate.Day)
            {
                events.Add(new ContentViewModel() { id = id, catId = 999L, lineType = (int)ConstBase.ContentType.FESTIVAL, title = title, reachHour = 10 });
            }
        }

        private void Event_Tap(object sender, GestureEventArgs e)
        {
            ContentViewModel item = (sender as FrameworkElement).DataContext as ContentViewModel;
            if (item != null)
            {
                // Schedules open their own detail page; every other item the festival one.
                string page = item.lineType == (int)ConstBase.ContentType.EVENT ? "/View/Schedule/DetailView.xaml?id=" : "/View/Festival/DetailView.xaml?id=";
                NavigationService.Navigate(new Uri(page + item.id, UriKind.Relative));
            }
        }

        private void NavigateToEditor(string page)
        {
            // The editors start on this day when given "date".
            NavigationService.Navigate(new Uri(page + "?date=" + currentDate.ToString("yyyy-MM-dd"), UriKind.Relative));
        }

        private void AppBarAddSchedule_Click(object sender, EventArgs e)
        {
            NavigateToEditor("/View/Schedule/EditView.xaml");
        }

        private void AppBarAddBirthday_Click(object sender, EventArgs e)
        {
            NavigateToEditor("/View/Festival/EditBirthdayView.xaml");
        }

        private void AppBarAddAnniversary_Click(object sender, EventArgs e)
        {
            NavigateToEditor("/View/Festival/EditAnniversaryView.xaml");
        }

        private void AppBarAddCountdown_Click(object sender, EventArgs e)
        {
            NavigateToEditor("/View/Festival/EditCountdownView.xaml");
        }
    }
}
