/*
 * Shows the user's festivals, birthdays, anniversaries and countdowns on a four-tab pivot, with
 * the nearest upcoming entry in a shared header, and routes to the add, edit, detail and delete
 * actions. On each navigation to the page, InitSystemFestList builds sysFestList from the records
 * with catId 999, and GetFestivalList then merges those into the user's own records. The merged
 * list is sorted, bound to every tab, and the header is set from the first item of the selected
 * tab. Deleting an item updates the database and reloads the user's list, reusing the sysFestList
 * already built.
 */
using ECalendarClassLibrary.Model;
using ECalendarClassLibrary.ViewModel;
using Microsoft.Phone.Controls;
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Scheduler;
using ECalendar.Common;
using ECalendarClassLibrary.Helper;
using ECalendar.View.Festival;
using UmengSDK;

namespace ECalendar.View.Festival
{
    public partial class FestivalView : PhoneApplicationPage
    {
        //数据库存储的list
        private List<ContentItem> contentList = new List<ContentItem>();
        //系统节日列表
        private List<ContentViewModel> sysFestList;
        //未创建节日的无数据字段
        private ContentViewModel festivalNoData;

        private UserDataContext udContext = InstanceHelper.GetUserDataContext();
        /// <summary>
        /// Built from the date, with its time part dropped, at which the page object is created;
        /// later navigations back to the same page instance keep that date.
        /// </summary>
        private TimerHelper th = new TimerHelper(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day));
        /// <summary>
        /// Comparer passed to every OrderBy on leftDaysCompare.
        /// </summary>
        private LeftDaysCompare ldc = new LeftDaysCompare();

        public FestivalView()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            UmengAnalytics.onPageStart("ECalendar.View.Festival.FestivalView");

            // Must run before GetFestivalList, which calls AddRange with sysFestList; a null list
            // there would throw ArgumentNullException.
            InitSystemFestList();

            GetFestivalList();
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            UmengAnalytics.onPageEnd("ECalendar.View.Festival.FestivalView");
        }

        private void InitSystemFestList()
        {
            // The anonymous projection limits the query to these columns, and the second Select
            // runs over the materialized list, so the ContentItem objects are new instances that
            // the DataContext does not track; columns left out of the projection keep their
            // default values.
            var sysFestLunarList = udContext.Contents.Where(c => c.catId == 999).Select(c => new
            {
                catId = c.catId,
                cycle = c.cycle,
                cycleWeek = c.cycleWeek,
                id = c.id,
                isNormal = c.isNormal,
                isTop = c.isTop,
                sdate = c.sdate,
                smonth = c.smonth,
                syear = c.syear,
                title = c.title
            }).ToList().Select(c => new ContentItem()
            {
                catId = c.catId,
                cycle = c.cycle,
                cycleWeek = c.cycleWeek,
                id = c.id,
                isNormal = c.isNormal,
                isTop = c.isTop,
                sdate = c.sdate,
                smonth = c.smonth,
                syear = c.syear,
                title = c.title
            }).ToList();

            ReminderHelper reminderHelper = new ReminderHelper();
            reminderHelper.HandelXFestivalRemind(sysFestLunarList);

            // Only the first four entries, after sorting with ldc, are kept.
            sysFestList = th.CaculateReachTimes(sysFestLunarList).OrderBy(o => o.leftDaysCompare, ldc).Take<ContentViewModel>(4).ToList();
        }

        /// <summary>
        /// 获取节日列表
        /// </summary>
        private void GetFestivalList()
        {
            // Takes records with catId above 999 and the festival line type, skipping those
            // flagged D, which is how MenuItemDeleteFestival_Click marks synced records it cannot
            // remove outright.
            contentList = udContext.Contents.Where(c => (c.catId > 999 && c.lineType == (int)ConstBase.ContentType.FESTIVAL && c.flag != (int)ConstBase.SyncFlag.D)).Select(c => new
            {
                catId = c.catId,
                cycle = c.cycle,
                cycleWeek = c.cycleWeek,
                id = c.id,
                isNormal = c.isNormal,
                isTop = c.isTop,
                sdate = c.sdate,
                smonth = c.smonth,
                syear = c.syear,
                title = c.title
            }).ToList().Select(c => new ContentItem()
                  {
                      catId = c.catId,
                      cycle = c.cycle,
                      cycleWeek = c.cycleWeek,
                      id = c.id,
                      isNormal = c.isNormal,
                      isTop = c.isTop,
                      sdate = c.sdate,
                      smonth = c.smonth,
                      syear = c.syear,
                      title = c.title
                  }).ToList();

            List<ContentViewModel> festList = th.CaculateReachTimes(contentList);
            festList.AddRange(sysFestList);
            // Enumerable sorts are stable, so the second sort makes isTop the primary key while
            // items with equal isTop keep their leftDaysCompare order; pinned items come first,
            // each group ordered by days left.
            festList = festList.OrderBy(o => o.leftDaysCompare, ldc).OrderByDescending(o => o.isTop).ToList();

            lb_AllFestival.ItemsSource = festList;
            // These tab sources are deferred Where queries over festList, filtered on catId, so
            // each tab shows a subset of the sorted list in the same order.
            lb_Birthday.ItemsSource = festList.Where(w => w.catId == ConstBase.CatIdBirthday);
            lb_Anniversary.ItemsSource = festList.Where(w => w.catId == ConstBase.CatIdAnniversary);
            lb_Countdown.ItemsSource = festList.Where(w => w.catId == ConstBase.CatIdCountdown);

            SetHeaderDataContext();
        }

        private void SetHeaderDataContext()
        {
            // Indices 0 to 3 match the all, birthday, anniversary and countdown tabs; any other
            // index leaves the header's previous DataContext in place.
            switch (pivot.SelectedIndex)
            {
                case 0:
                    sp_AllHeader.DataContext = lb_AllFestival.Items.Count > 0 ? lb_AllFestival.Items[0] as ContentViewModel : GetNoData();
                    break;
                case 1:
                    sp_AllHeader.DataContext = lb_Birthday.Items.Count > 0 ? lb_Birthday.Items[0] as ContentViewModel : GetNoData();
                    break;
                case 2:
                    sp_AllHeader.DataContext = lb_Anniversary.Items.Count > 0 ? lb_Anniversary.Items[0] as ContentViewModel : GetNoData();
                    break;
                case 3:
                    sp_AllHeader.DataContext = lb_Countdown.Items.Count > 0 ? lb_Countdown.Items[0] as ContentViewModel : GetNoData();
                    break;
                default:
                    break;
            }
        }

        private ContentViewModel GetNoData()
        {
            // Created once per page instance, so reachtimeDisplay holds the date of the first call
            // and is not refreshed later.
            if (festivalNoData == null)
            {
                festivalNoData = new ContentViewModel()
                {
                    title = "暂无内容",
                    description = "赶紧添加属于你的节日吧！",
                    reachtimeDisplay = DateTime.Now.ToString("yyyy年MM月dd日"),
                    leftDaysCompare = 0
                };
            }
            return festivalNoData;
        }

        private void MenuItemEditFestival_Click(object sender, RoutedEventArgs e)
        {
            UmengAnalytics.onEvent("Festival", "edit_from_list");

            // The menu item's Tag carries the record id as a boxed int, so the cast requires an
            // int to have been bound there.
            int id = (int)(sender as MenuItem).Tag;
            var festivalItem = udContext.Contents.FirstOrDefault(f => f.id == id);

            long catId = festivalItem.catId;

            //生日
            if (catId == ConstBase.CatIdBirthday)
            {
                NavigationService.Navigate(new Uri("/View/Festival/EditBirthdayView.xaml?id=" + id, UriKind.Relative));
                return;
            }

            //纪念日
            if (catId == ConstBase.CatIdAnniversary)
            {
                NavigationService.Navigate(new Uri("/View/Festival/EditAnniversaryView.xaml?id=" + id, UriKind.Relative));
                return;
            }

            //自定义节日
            if (catId == ConstBase.CatIdCountdown)
            {
                NavigationService.Navigate(new Uri("/View/Festival/EditCountdownView.xaml?id=" + id, UriKind.Relative));
                return;
            }
        }

        private void MenuItemDeleteFestival_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("确定要删除吗？", "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                int id = (int)(sender as MenuItem).Tag;
                var festivalItem = udContext.Contents.FirstOrDefault(f => f.id == id);

                if (festivalItem == null)
                    return;

                // A nonzero sid leads to a soft delete: flag D and isSyn 0 hide the record from
                // GetFestivalList while keeping the row. With sid 0 the row is deleted from the
                // table.
                if (festivalItem.sid != 0)
                {
                    festivalItem.flag = (int)ConstBase.SyncFlag.D;
                    festivalItem.isSyn = 0;
                }
                else
                {
                    udContext.Contents.DeleteOnSubmit(festivalItem);
                }
                udContext.SubmitChanges();

                // Runs after SubmitChanges and reads the in-memory entity, whose id and isRing are
                // still available after the row is deleted.
                if (festivalItem.isRing == 1)
                {
                    ReminderHelper rh = new ReminderHelper();
                    rh.RemoveReminders(festivalItem.id);
                }

                // Reloads only the user's records; the sysFestList from the last navigation is
                // reused.
                GetFestivalList();
            }
        }

        private void FestivalDetail_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            UmengAnalytics.onEvent("Festival", "one_fest_tap");

            int id = (int)(sender as Grid).Tag;
            NavigationService.Navigate(new Uri(String.Format("/View/Festival/DetailView.xaml?id={0}", id), UriKind.Relative));
        }

        private void Grid_Hold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            //隐藏系统节日的弹出框
            var targetObj = sender as Grid;
            // Same Tag-to-id contract as the menu handlers, since the context menu's items live on
            // this Grid.
            int id = (int)targetObj.Tag;
            var festivalItem = udContext.Contents.FirstOrDefault(f => f.id == id);
            // For catId 999 or 998, or an id with no record, the context menu is removed so edit
            // and delete cannot be reached. The code never puts it back, so that Grid stays
            // without a menu afterward.
            if (festivalItem == null || festivalItem.catId == 999 || festivalItem.catId == 998)
                ContextMenuService.SetContextMenu(targetObj, null);
        }

        private void Pivot_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // Moves the underline to the grid column whose index equals the selected pivot index,
            // so the layout's columns must line up with the tabs.
            Grid.SetColumn(bottomLine, pivot.SelectedIndex);
            SetHeaderDataContext();
        }


        private void listBoxItem_Tap_1(object sender, System.Windows.Input.GestureEventArgs e)
        {
            ListBoxItem listBoxItem = sender as ListBoxItem;
            // The tapped item's grid column selects the add page: 1 birthday, 2 anniversary, 3
            // countdown. Column 0 or any other value does nothing.
            int column = Grid.GetColumn(listBoxItem);
            if (column == 1)
            {
                UmengAnalytics.onEvent("Festival", "add_from_fest_birthday");

                // No id in the query string, unlike the edit navigation, so the target page gets
                // no record to load.
                NavigationService.Navigate(new Uri("/View/Festival/EditBirthdayView.xaml", UriKind.Relative));
            }
            else if (column == 2)
            {
                UmengAnalytics.onEvent("Festival", "add_from_fest_anniversary");

                NavigationService.Navigate(new Uri("/View/Festival/EditAnniversaryView.xaml", UriKind.Relative));
            }
            else if (column == 3)
            {
                UmengAnalytics.onEvent("Festival", "add_from_fest_countdown");

                NavigationService.Navigate(new Uri("/View/Festival/EditCountdownView.xaml", UriKind.Relative));
            }
        }
    }
}
