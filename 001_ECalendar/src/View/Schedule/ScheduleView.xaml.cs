/*
 * Lists the schedule entries of one month, grouped and ordered, and moves to the previous, next or
 * current month or to a month picked with a DateButton. currentDate holds the first day of the
 * shown month, and preDate and nextDatte hold its neighbours. Every move updates all three and
 * then calls GetOneMonthEvents, which rebuilds the list and the header texts. Taps and the context
 * menu open the detail or edit page by id; delete flags or removes the row, clears its reminders
 * and reloads. Opening and closing the group view swivel the group tiles, and a close is held back
 * until the hide animation ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Navigation;
using ECalendar.Common;
using System.Data.Linq;

using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.Model;
using ECalendarClassLibrary.ViewModel;

namespace ECalendar.View.Schedule
{
    public partial class ScheduleView : Microsoft.Phone.Controls.PhoneApplicationPage
    {
        /// <summary>
        /// Set when a group view opens; the hide animation's Completed handler closes it and clears
        /// it.
        /// </summary>
        LongListSelector currentSelector;
        
        /// <summary>
        /// All three are first days of months: currentDate is the shown one, preDate the one
        /// before, nextDatte the one after.
        /// </summary>
        DateTime currentDate, preDate, nextDatte;

        /// <summary>
        /// Built in code and created only once per page; Grid_Tap opens its picker and month moves
        /// keep its date in step.
        /// </summary>
        DateButton dateButton;

         UserDataContext context_user = InstanceHelper.GetUserDataContext();

        public ScheduleView()
        {
            InitializeComponent();

            
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            UmengSDK.UmengAnalytics.onPageStart("ECalendar.View.Schedule.ScheduleView");
          
            // The date button and its handler are built once per page instance, also when a page
            // rebuilt after tombstoning comes back by Back; on a back navigation to the kept page
            // its month stays and only the list reloads, so edits made elsewhere show up.
            if (dateButton == null)//页面刚加载时
            {
                // Time of day is dropped, so the page opens on the first of this month at
                // midnight.
                this.currentDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                this.preDate = this.currentDate.AddMonths(-1);
                this.nextDatte = this.currentDate.AddMonths(1);

                dateButton = new DateButton();
                dateButton.HideDay = true;
                CalendarDateItem dateItem = new CalendarDateItem(false);
                dateItem.DateTime = this.currentDate;
                dateButton.CalendarDate = dateItem;
                dateButton.ValueChanged += new EventHandler<CalendarDateValueChangedEventArgs>(dateButton_ValueChanged);
            }
            // Reloads on every arrival, so an entry added, edited or deleted on another page shows
            // in the list.
            GetOneMonthEvents();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            UmengSDK.UmengAnalytics.onPageEnd("ECalendar.View.Schedule.ScheduleView");
        }

        private void GetOneMonthEvents()
        {
            // The month's lunar data is set up on the helper before the month's events are
            // gathered from it.
            TimerHelper th = new TimerHelper(this.currentDate);
            th.InitMonthNongli();
            var list = th.HandelOneMonthEvents(3);  
            CustomKeyCompare comparer = new CustomKeyCompare();
            // Entries are sorted by time of day in minutes, e.g. 8:30 gives 8*60+30 = 510, before
            // grouping; LINQ grouping keeps that order within each group.
            var groups = from v in list
                         orderby v.reachHour * 60 + v.reachMinute
                         group v by v.cycleDisplay into g
                         select new GroupingLayer<string, ContentViewModel>(g);
             // Groups are then ordered by the number in the first two characters of their key.
             var groupOrderby = groups.OrderBy(o => o.Key, comparer);
            this.list_show.ItemsSource = groupOrderby;
            this.txt_top_yearAndMonth.Text = this.currentDate.ToString("yyyy年MM月");
            // Texts of the two items whose taps move one month back or forward.
            this.tb_PreMonth.Text = string.Format("查看{0}年{1}月的日程", this.preDate.Year, this.preDate.Month);
            this.tb_NextMonth.Text = string.Format("查看{0}年{1}月的日程", this.nextDatte.Year, this.nextDatte.Month);
        }
        private void dateButton_ValueChanged(object sender, CalendarDateValueChangedEventArgs e)
        {
            // Any picked day is moved to the first of its month, e.g. day 17 plus (1 - 17) days
            // gives day 1.
            this.currentDate = e.NewDate.DateTime.AddDays(1 - e.NewDate.DateTime.Day);
            this.preDate = this.currentDate.AddMonths(-1);
            this.nextDatte = this.currentDate.AddMonths(1);

            this.GetOneMonthEvents();

        }

        private void AppBarAddSchedule_Click(object sender, EventArgs e)
        {
            UmengSDK.UmengAnalytics.onEvent("TheNotice", "add_from_list");
            this.NavigationService.Navigate(new Uri("/View/Schedule/EditView.xaml", UriKind.Relative));
        }

        private void Schedule_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            UmengSDK.UmengAnalytics.onEvent("TheNotice", "one_notice_tap");
            // The tapped item's Tag holds the entry id; an empty Tag opens nothing.
            string id = (sender as ListBoxItem).Tag.ToString();
            if (!string.IsNullOrEmpty(id))
            {
                this.NavigationService.Navigate(new Uri("/View/Schedule/DetailView.xaml?id=" + id, UriKind.Relative));
            }
        }
        private void appbar_today_Click_1(object sender, EventArgs e)
        {
            DateTime dt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            // Already on this month, so the list is not reloaded.
            if (this.currentDate == dt)
            {
                return;
            }
            this.currentDate = dt;
            this.preDate = this.currentDate.AddMonths(-1);
            this.nextDatte = this.currentDate.AddMonths(1);

            // Keeps the date button on the shown month, so its picker opens there.
            this.dateButton.CalendarDate.DateTime = this.currentDate;

            this.GetOneMonthEvents();
        }

        private void Grid_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            this.dateButton.OpenPage();
        }

        private void MenuItemEditSchedule_Click(object sender, RoutedEventArgs e)
        {
            UmengSDK.UmengAnalytics.onEvent("TheNotice", "edit_from_list");
            // The Tag is unboxed straight to int, so it must hold a boxed int.
            int id = (int)((sender as Microsoft.Phone.Controls.MenuItem).Tag);
            this.NavigationService.Navigate(new Uri("/View/Schedule/EditView.xaml?id=" + id, UriKind.Relative));
        }

        private void MenuItemDeleteSchedule_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("确定要删除吗？", "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                int id = (int)((sender as Microsoft.Phone.Controls.MenuItem).Tag);
                // The list holds ContentViewModel items, so the row is looked up again in the
                // store by id.
                ContentItem item = context_user.Contents.FirstOrDefault(s => s.id == id);
                if (item != null)
                {
                    // Same rule as on the detail page: rows with a nonzero sid are kept and
                    // flagged D, and others are removed.
                    if (item.sid != 0)
                    {
                        item.flag = (int)ConstBase.SyncFlag.D;
                        item.isSyn = 0;
                    }
                    else
                    {
                        context_user.Contents.DeleteOnSubmit(item);
                    }
                    context_user.SubmitChanges();

                    // The entity object is still in memory after the submit, so its isRing can be
                    // read; reminders are removed only when it is 1.
                    if (item.isRing == 1)
                    {
                        ReminderHelper rmhelper = new ReminderHelper();
                        rmhelper.RemoveReminders(item.id);
                    }

                    // Rebuilds the list from the store after the change.
                    this.GetOneMonthEvents();
                }
            }
        }

        private void ListBoxItem_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Previous-month tap: the old previous month becomes current, and both neighbours are
            // worked out again from it.
            this.currentDate = this.preDate;
            this.preDate = this.preDate.AddMonths(-1);
            this.nextDatte = this.currentDate.AddMonths(1);

            // Keeps the date button's picker on the new month, as the next-month tap does.
            this.dateButton.CalendarDate.DateTime = this.currentDate;
            
            this.GetOneMonthEvents();
        }

        private void ListBoxItem_Tap_1(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Next-month tap: the old next month becomes current, and both neighbours are worked
            // out again from it.
            this.currentDate = this.nextDatte;
            this.nextDatte = this.nextDatte.AddMonths(1);
            this.preDate = this.currentDate.AddMonths(-1);

            this.dateButton.CalendarDate.DateTime = this.currentDate;
            this.GetOneMonthEvents();
        }

        /// <summary>
        /// 组列表打开时的动画效果
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GroupViewOpened(object sender, GroupViewOpenedEventArgs e)
        {
            UmengSDK.UmengAnalytics.onEvent("TheNotice", "groupViewOpened");
            currentSelector = sender as LongListSelector;
            IEasingFunction ease = new QuadraticEase { EasingMode = EasingMode.EaseOut };

            Storyboard _swivelShow = new Storyboard();
            var _list = e.ItemsControl;
            // Each group tile with a generated container has the Projection of its first child
            // Border swivelled on RotationX from -60 to 0 in 85 ms; tiles without a container or a
            // Border are skipped.
            foreach (var item in _list.Items)
            {
                UIElement container = _list.ItemContainerGenerator.ContainerFromItem(item) as UIElement;
                if (container != null)
                {
                    Border border = VisualTreeHelper.GetChild(container, 0) as Border;
                    if (border != null)
                    {
                        DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();
                        animation.KeyFrames.Add(new EasingDoubleKeyFrame { KeyTime = TimeSpan.FromMilliseconds(0), Value = -60, EasingFunction = ease });
                        animation.KeyFrames.Add(new EasingDoubleKeyFrame { KeyTime = TimeSpan.FromMilliseconds(85), Value = 0, EasingFunction = ease });
                        Storyboard.SetTargetProperty(animation, new PropertyPath(PlaneProjection.RotationXProperty));
                        Storyboard.SetTarget(animation, border.Projection);
                        _swivelShow.Children.Add(animation);
                    }

                }
            }
            // All tiles share one storyboard, so they swivel together.
            _swivelShow.Begin();
        }

        private void GroupViewClosing(object sender, GroupViewClosingEventArgs e)
        {
            // The close is cancelled so the tiles can swivel away first; the chosen group is
            // scrolled to while the view is still open.
            e.Cancel = true;
            if (e.SelectedGroup != null)
            {
                currentSelector.ScrollToGroup(e.SelectedGroup);
            }
            // The hide animation is built through the dispatcher after this handler returns,
            // turning each tile from 0 to 90 in 125 ms.
            this.Dispatcher.BeginInvoke(() =>
            {
                IEasingFunction ease = new QuadraticEase { EasingMode = EasingMode.EaseOut };
                Storyboard _swivelHide = new Storyboard();
                var _list = e.ItemsControl;
                foreach (var item in _list.Items)
                {
                    UIElement container = _list.ItemContainerGenerator.ContainerFromItem(item) as UIElement;
                    if (container != null)
                    {
                        Border border = VisualTreeHelper.GetChild(container, 0) as Border;
                        if (border != null)
                        {
                            DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();
                            animation.KeyFrames.Add(new EasingDoubleKeyFrame { KeyTime = TimeSpan.FromMilliseconds(0), Value = 0, EasingFunction = ease });
                            animation.KeyFrames.Add(new EasingDoubleKeyFrame { KeyTime = TimeSpan.FromMilliseconds(125), Value = 90, EasingFunction = ease });
                            Storyboard.SetTargetProperty(animation, new PropertyPath(PlaneProjection.RotationXProperty));
                            Storyboard.SetTarget(animation, border.Projection);
                            _swivelHide.Children.Add(animation);
                        }
                    }
                }
                // When the animation ends, the handler closes the group view for real.
                _swivelHide.Completed += new EventHandler(_swivelHide_Completed);
                _swivelHide.Begin();
            });
        }

        void _swivelHide_Completed(object sender, EventArgs e)
        {
            // currentSelector is cleared after closing, so a later completion finds null and
            // closes nothing.
            if (currentSelector != null)
            {
                currentSelector.CloseGroupView();
                currentSelector = null;
            }
        }

    }
    /// <summary>
    /// Orders keys by the integer in their first two characters: "03..." against "12..." gives 3 -
    /// 12 = -9, so "03..." sorts first. Every key must start with two digits, or Substring or
    /// Convert.ToInt32 throws.
    /// </summary>
    public class CustomKeyCompare : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            int first = Convert.ToInt32(x.Substring(0, 2));
            int second = Convert.ToInt32(y.Substring(0, 2));
            return first - second;
        }
    }
}
