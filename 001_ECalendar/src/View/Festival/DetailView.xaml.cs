/*
 * Shows one birthday, anniversary, countdown or computed festival entry with a live countdown, and
 * lets the user switch its reminder and pin state, edit it, delete it or share it. OnNavigatedTo
 * reads the id, and InitPage loads the entry, either from the user database or, for negative ids,
 * built in memory. InitPage records the switch states at load, and CaculateReachTime fills the
 * date text and starts a background thread that recomputes the remaining time each second and
 * posts it to the UI through the Dispatcher. The toggle handlers change currentFestival in memory
 * only; OnNavigatedFrom stops the countdown loop, writes the changes back and adds or removes the
 * system reminder.
 */
using ECalendar.Common;
using EtouchFun;
using Microsoft.Phone.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Threading;
using System.Windows.Threading;
using ECalendarClassLibrary;
using ECalendarClassLibrary.Model;
using System.Data.Linq;
using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.ViewModel;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.IO;
using System.IO.IsolatedStorage;

namespace ECalendar.View.Festival
{
    public partial class DetailView : PhoneApplicationPage
    {
        /// <summary>
        /// Shared data context: currentFestival is tracked by it, so SubmitChanges here writes the
        /// edited fields of a loaded row back to the store.
        /// </summary>
        private UserDataContext udContext = InstanceHelper.GetUserDataContext();

        /// <summary>
        /// Id taken from the query string; negative values select a festival computed in
        /// InitCurrentFestival rather than a stored row.
        /// </summary>
        private int currentId;
        private ContentItem currentFestival;
        /// <summary>
        /// Result of TimerHelper.CaculateReachTime: the next occurrence, its display texts and the
        /// day difference that the countdown thread starts from.
        /// </summary>
        private ContentViewModel viewModel;
        private Thread thread;
        /// <summary>
        /// Loop flag for the countdown thread: set in CaculateReachTime and cleared in
        /// OnNavigatedFrom, and read by the worker on each pass.
        /// </summary>
        private bool isUpdateLeftTimeSync;
        private int isRing_old;
        private string txtRemind_old;
        private bool isRemind_old = false;
        private bool isTop_old = false;

        /// <summary>
        /// Written by the countdown thread on each pass and read by the Dispatcher lambda when it
        /// runs on the UI thread.
        /// </summary>
        private int leftDays;
        private int leftHours;
        private int leftMinutes;
        private int leftSecond;
        
        public DetailView()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // 记录友盟统计：进入页面
            UmengSDK.UmengAnalytics.onPageStart("ECalendar.View.Festival.DetailView");

            string _id;
            // Without an id, InitPage is not called and the page stays unfilled; Convert.ToInt32
            // throws for text that is not a number.
            if (NavigationContext.QueryString.TryGetValue("id", out _id))
            {
                currentId = Convert.ToInt32(_id);
                InitPage();
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Clearing the flag ends the countdown loop after the worker's current one-second
            // sleep.
            isUpdateLeftTimeSync = false;

            // Compares the toggles against their values at load (InitPage); the entry is saved
            // only when a switch moved, and isTop was already written to currentFestival by the
            // toggle handler.
            if (toggle_Remind.IsChecked != isRemind_old || toggle_SetTop.IsChecked != isTop_old)
            {
                // Only stored entries that already have a server id (sid not 0) are marked E and
                // unsynced; computed festivals (catId 999) and never-synced rows are saved without
                // the mark.
                if (currentFestival.catId != 999 && currentFestival.sid != 0)
                {
                    currentFestival.flag = (int)ConstBase.SyncFlag.E;
                    currentFestival.isSyn = 0;
                }

                udContext.SubmitChanges();
            }

            // The reminder is touched only when isRing differs from its value at load: turned off
            // removes every reminder for the entry's id, turned on builds one from viewModel, the
            // note, the calendar type (isNormal) and the hour and minute.
            if (isRing_old != currentFestival.isRing)
            {
                ReminderHelper reminderHelper = new ReminderHelper();
                if (currentFestival.isRing == 0)
                {
                    reminderHelper.RemoveReminders(currentFestival.id);
                }
                else
                {
                    reminderHelper.AddSingleReminder(viewModel, currentFestival.note, currentFestival.isNormal, currentFestival.shour, currentFestival.sminute);
                }
            }

            base.OnNavigatedFrom(e);

            // 记录友盟统计：退出页面
            UmengSDK.UmengAnalytics.onPageEnd("ECalendar.View.Festival.DetailView");
        }
                

        private void InitPage()
        {
            // Must run first: every later step reads currentFestival.
            InitCurrentFestival();

            // The values at load: OnNavigatedFrom compares the switches with them.
            isRing_old = currentFestival.isRing;
            isRemind_old = currentFestival.isRing == 1;
            isTop_old = currentFestival.isTop;
            // The lead-time label follows the entry's list: countdowns use the schedule names.
            txtRemind_old = currentFestival.catId >= ConstBase.CatIdCountdown
                ? Enum.GetName(typeof(ConstBase.RemindeAdvanceC), currentFestival.advance)
                : Enum.GetName(typeof(ConstBase.RemindeAdvanceAB), currentFestival.advance);

            // The header names the category; any other catId, including 999 for computed
            // festivals, shows as a festival.
            switch (currentFestival.catId)
            {
                case ConstBase.CatIdBirthday:
                    topTitle.ContentTitle = "生日";
                    break;
                case ConstBase.CatIdAnniversary:
                    topTitle.ContentTitle = "纪念日";
                    break;
                case ConstBase.CatIdCountdown:
                    topTitle.ContentTitle = "倒数日";
                    break;
                default:
                    topTitle.ContentTitle = "节日";
                    break;
            }
            txt_title.Text = currentFestival.title;
            txt_note.Text = currentFestival.note ?? "";

            // Fills viewModel before the toggles are set, and starts the countdown thread.
            CaculateReachTime();

            // Setting IsChecked runs the toggle handlers, so the labels are set after it.
            toggle_Remind.IsChecked = currentFestival.isRing == 1;
            toggle_Remind.Content = currentFestival.isRing == 1 ? txtRemind_old : "不提醒";
            toggle_SetTop.IsChecked = currentFestival.isTop;
            toggle_SetTop.Content = currentFestival.isTop ? "已置顶" : "未置顶";
        }

        /// <summary>
        /// 初始化当前节日/生日/纪念日/倒计时信息
        /// </summary>
        private void InitCurrentFestival()
        {
            // Negative ids build an unsaved entry for the current year: Gregorian (isNormal 1),
            // reminder on, at 10:00, with catId 999 marking it as computed. Only -1 to -4 get a
            // title and date; other negative ids leave them unset.
            if (currentId < 0)
            {
                currentFestival = new ContentItem();
                currentFestival.catId = 999;
                currentFestival.syear = DateTime.Now.Year;
                currentFestival.isNormal = 1;
                currentFestival.isRing = 1;
                currentFestival.lineType = (int)ConstBase.ContentType.FESTIVAL;
                currentFestival.shour = 10;

                EtouchTools tools = new EtouchTools();
                switch (currentId)
                {
                    case -1:
                        currentFestival.title = "复活节";
                        currentFestival.smonth = 3;
                        // A negative result from the March call means Easter is not in March, so
                        // the April date is asked for instead.
                        currentFestival.sdate = tools.GetEasterDay(DateTime.Now.Year, 3);
                        if (currentFestival.sdate < 0)
                        {
                            currentFestival.smonth = 4;
                            currentFestival.sdate = tools.GetEasterDay(DateTime.Now.Year, 4);
                        }
                        break;
                    case -2:
                        currentFestival.title = "母亲节";
                        currentFestival.smonth = 5;
                        currentFestival.sdate = tools.GetMotherDay(DateTime.Now.Year, 5);
                        break;
                    case -3:
                        currentFestival.title = "父亲节";
                        currentFestival.smonth = 6;
                        currentFestival.sdate = tools.GetFatherDay(DateTime.Now.Year, 6);
                        break;
                    case -4:
                        currentFestival.title = "感恩节";
                        currentFestival.smonth = 11;
                        currentFestival.sdate = tools.GetThanksgiving(DateTime.Now.Year, 11);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // FirstOrDefault yields null when no stored row has this id.
                currentFestival = udContext.Contents.FirstOrDefault(f => f.id == currentId);
            }
        }

        /// <summary>
        /// 计算出下一次时间
        /// </summary>
        private void CaculateReachTime()
        {
            // TimerHelper is given today at midnight, so the next occurrence is counted in whole
            // days from today.
            TimerHelper helper = new TimerHelper(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day));
            viewModel = helper.CaculateReachTime(currentFestival);
            
            // 设置生日/纪念日日期
            tb_Datetime.Text = string.Format("{0}  {1:D2}:{2:D2}", viewModel.reachtimeDisplay, currentFestival.shour, currentFestival.sminute);
            // 设置循环周期
            txt_cycle.Text = viewModel.cycleDisplay;

            // The run flag is set first, so a thread still in its last sleep goes on counting;
            // a second countdown thread is started only when none is alive.
            isUpdateLeftTimeSync = true;
            if (thread == null || !thread.IsAlive)
            {
                // 启动线程，倒计时
                thread = new Thread(UpdateLeftTimeSync);
                thread.Name = "UpdateLeftTimeSync";
                thread.Start();
            }

            if (currentFestival.catId == ConstBase.CatIdBirthday)
            {
                img_small.Source = new System.Windows.Media.Imaging.BitmapImage() { UriSource = new Uri("/Assets/img/festival/birthday_white.png", UriKind.Relative), CreateOptions = BitmapCreateOptions.BackgroundCreation };

                // For a Gregorian birthday the stored start date is converted to the lunar
                // calendar so that the zodiac animal comes from the lunar year; a lunar birthday
                // already stores a lunar year.
                int reachYear = currentFestival.syear;
                CnNongLiManager manager = new CnNongLiManager();
                if (currentFestival.isNormal == 1)//公历
                {
                    int[] nowlunar = manager.calGongliToNongli(currentFestival.syear, currentFestival.smonth, currentFestival.sdate);
                    reachYear = nowlunar[0];
                }

                // jiangeYears from the view model gives the age in full years, followed by the
                // zodiac animal.
                txt_detail.Text = string.Format("{0}周岁（{1}）", viewModel.jiangeYears, manager.AnimalsYear(reachYear));
            }
            else if (currentFestival.catId == ConstBase.CatIdAnniversary)
            {
                img_small.Source = new System.Windows.Media.Imaging.BitmapImage() { UriSource = new Uri("/Assets/img/festival/anniversary_white.png", UriKind.Relative), CreateOptions = BitmapCreateOptions.BackgroundCreation };
                txt_detail.Text = String.Format("{0}周年", viewModel.jiangeYears);
            }
        }

        /// <summary>
        /// 循环更新控件的显示，每次循环减1s
        /// </summary>
        private void UpdateLeftTimeSync()
        {
            // leftSeconds is the gap from now to the entry's time of day; it is negative when that
            // time has already passed today.
            leftDays = viewModel.leftDaysCompare;
            int leftSeconds = (currentFestival.shour - DateTime.Now.Hour) * 3600
                + (currentFestival.sminute - DateTime.Now.Minute) * 60 - DateTime.Now.Second;

            // One day is moved into leftSeconds so that it shares the sign of the day count, and
            // the hours, minutes and seconds derived below keep that sign. E.g. leftDays 3, target
            // 10:00, now 12:00:00: leftSeconds -7200 becomes 79200 with 2 days, shown as 还有 2天
            // 22小时. With leftDays -1, the same times give leftSeconds -93600 and 0 days; the loop
            // then gets -1 day and -2 hours, shown as 已过 1天 02小时.
            if (leftDays > 0) { leftDays--; leftSeconds += 86400; }
            else if (leftDays < 0) { leftDays++; leftSeconds -= 86400; }

            int days = leftDays;

            while (isUpdateLeftTimeSync)
            {
                // C# integer division and % truncate toward zero, so for negative leftSeconds
                // every part comes out negative (or zero), which is why the past-time branches use
                // Math.Abs.
                leftDays = days + leftSeconds / (3600 * 24);
                leftHours = (leftSeconds % (3600 * 24)) / 3600;
                leftMinutes = (leftSeconds % (3600 * 24)) % 3600 / 60;
                leftSecond = (leftSeconds % (3600 * 24)) % 3600 % 60;

                // UI controls may only be touched on the UI thread, so the texts are posted
                // through the Dispatcher; the lambda reads the fields when it runs.
                Dispatcher.BeginInvoke(() =>
                {
                    // The sign of the largest non-zero unit picks 还有 or 已过 and the unit pair: days
                    // with hours, then hours with minutes, then minutes with seconds.
                    if (leftDays > 0)
                    {
                        txt_haiOrYiguo.Text = "还有";
                        txt_left1.Text = leftDays.ToString();
                        txt_left1Unit.Text = "天";
                        txt_left2.Text = leftHours.ToString("00");
                        txt_left2Unit.Text = "小时";
                    }
                    else if (leftDays < 0)
                    {
                        txt_haiOrYiguo.Text = "已过";
                        txt_left1.Text = Math.Abs(leftDays).ToString();
                        txt_left1Unit.Text = "天";
                        txt_left2.Text = Math.Abs(leftHours).ToString("00");
                        txt_left2Unit.Text = "小时";
                    }
                    else
                    {
                        if (leftHours > 0)
                        {
                            txt_haiOrYiguo.Text = "还有";
                            txt_left1.Text = leftHours.ToString();
                            txt_left1Unit.Text = "小时";
                            txt_left2.Text = leftMinutes.ToString("00");
                            txt_left2Unit.Text = "分钟";
                        }
                        else if (leftHours < 0)
                        {
                            txt_haiOrYiguo.Text = "已过";
                            txt_left1.Text = Math.Abs(leftHours).ToString();
                            txt_left1Unit.Text = "小时";
                            txt_left2.Text = Math.Abs(leftMinutes).ToString("00");
                            txt_left2Unit.Text = "分钟";
                        }
                        else
                        {
                            // When the minutes are 0, a second count of zero or more still counts
                            // as ahead, so the exact target moment shows 还有 0分钟 00秒.
                            if (leftMinutes > 0 || leftMinutes == 0 && leftSecond >= 0)
                            {
                                txt_haiOrYiguo.Text = "还有";
                                txt_left1.Text = leftMinutes.ToString();
                                txt_left1Unit.Text = "分钟";
                                txt_left2.Text = leftSecond.ToString("00");
                                txt_left2Unit.Text = "秒";
                            }
                            else
                            {
                                txt_haiOrYiguo.Text = "已过";
                                txt_left1.Text = Math.Abs(leftMinutes).ToString();
                                txt_left1Unit.Text = "分钟";
                                txt_left2.Text = Math.Abs(leftSecond).ToString("00");
                                txt_left2Unit.Text = "秒";
                            }
                        }
                    }
                });

                // One second is taken off per pass, after the update is posted; the next pass
                // recomputes every unit from the lowered count.
                leftSeconds--;
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// 开关切换：是否设置提醒
        /// </summary>
        private void toggle_Remind_Toggle(object sender, RoutedEventArgs e)
        {
            // Only the label and isRing change here; the reminder itself is set or removed in
            // OnNavigatedFrom.
            if (toggle_Remind.IsChecked == true)
            {
                // For a reminder that was off at load, the label shows the category's default lead
                // time (on time for countdowns, same day for the others); advance itself is not
                // changed.
                if (isRing_old == 0)
                {
                    if (currentFestival.catId >= ConstBase.CatIdCountdown) // countdown
                    {
                        toggle_Remind.Content = ConstBase.RemindeAdvanceC.正点提醒;
                    }
                    else
                    {
                        toggle_Remind.Content = ConstBase.RemindeAdvanceAB.当天提醒;
                    }
                }
                else
                {
                    toggle_Remind.Content = txtRemind_old;
                }

                currentFestival.isRing = 1;
            }
            else
            {
                toggle_Remind.Content = "不提醒";
                currentFestival.isRing = 0;
            }
        }

        /// <summary>
        /// 编辑事件
        /// </summary>
        private void AppBarEdit_Click(object sender, EventArgs e)
        {
            // 记录友盟统计
            UmengSDK.UmengAnalytics.onEvent("Festival", "edit_from_detail");

            long catId = currentFestival.catId;
            // Only the birthday, anniversary and countdown categories have an edit page, passed
            // the same id; other catIds, such as 999 for computed festivals, do nothing.
            if (catId >= ConstBase.CatIdBirthday && catId <= ConstBase.CatIdCountdown)
            {
                switch (catId)
                {
                    case ConstBase.CatIdBirthday:
                        NavigationService.Navigate(new Uri("/View/Festival/EditBirthdayView.xaml?id=" + currentId, UriKind.Relative));
                        break;
                    case ConstBase.CatIdAnniversary:
                        NavigationService.Navigate(new Uri("/View/Festival/EditAnniversaryView.xaml?id=" + currentId, UriKind.Relative));
                        break;
                    case ConstBase.CatIdCountdown:
                        NavigationService.Navigate(new Uri("/View/Festival/EditCountdownView.xaml?id=" + currentId, UriKind.Relative));
                        break;
                }
            }
        }

        /// <summary>
        /// 删除事件
        /// </summary>
        private void AppBarDelete_Click(object sender, EventArgs e)
        {
            // Computed festivals (negative ids) are built in memory and never stored, so there is
            // nothing to delete.
            if (currentId < 0) return;

            if (MessageBox.Show("确定要删除吗？", "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // A row that already has a server id is kept, marked D and unsynced; a row never
                // synced (sid 0) is removed from the table.
                if (currentFestival.sid != 0)
                {
                    currentFestival.flag = (int)ConstBase.SyncFlag.D;
                    currentFestival.isSyn = 0;
                }
                else
                {
                    udContext.Contents.DeleteOnSubmit(currentFestival);
                }
                udContext.SubmitChanges();

                // 根据用户、日历、倒计时的ID，删除相应的系统提醒
                // The reminder goes if it was on at load or is on now. The load values then take
                // the current ones, so OnNavigatedFrom neither flags the deleted entry 6 nor sets
                // its reminder again.
                if (currentFestival.isRing == 1 || isRing_old == 1)
                {
                    ReminderHelper rHelper = new ReminderHelper();
                    rHelper.RemoveReminders(currentFestival.id);
                }
                isRing_old = currentFestival.isRing;
                isRemind_old = toggle_Remind.IsChecked == true;
                isTop_old = toggle_SetTop.IsChecked == true;

                // Deleting returns to the previous page right away.
                NavigationService.GoBack();
            }
        }

        /// <summary>
        /// 保存图片 + 跳转分享页面
        /// </summary>
        private void AppBarShare_Click(object sender, EventArgs e)
        {
            // 记录友盟统计
            UmengSDK.UmengAnalytics.onEvent("Festival", "share");

            // 保存图片
            LayoutRoot.Arrange(new Rect(0, 0, 480, 800));
            WriteableBitmap bitmap = new WriteableBitmap(LayoutRoot, null);

            string dir = "Shared/ShellContent/screenshot";
            // The image is named by the entry id, so sharing the same entry again replaces its
            // earlier image.
            string path = dir + "/" + currentFestival.id + ".jpg";
            {
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!storage.DirectoryExists(dir))
                    {
                        storage.CreateDirectory(dir);
                    }

                    // The old file is deleted first so that OpenOrCreate starts from an empty file
                    // and no bytes of a larger earlier image remain after the new JPEG.
                    if (storage.FileExists(path))
                    {
                        storage.DeleteFile(path);
                    }

                    using (IsolatedStorageFileStream stream = storage.OpenFile(path, FileMode.OpenOrCreate))
                    {
                        // Saved at full size and quality 100.
                        bitmap.SaveJpeg(stream, bitmap.PixelWidth, bitmap.PixelHeight, 0, 100);
                    }
                }
            }

            // 组成需要分享的内容
            int reachYear, reachMonth, reachDay;
            int month, day;

            CnNongLiManager manager = new CnNongLiManager();

            // The share text carries both calendars: a Gregorian entry converts its next date to
            // lunar for the lunar part, and a lunar entry converts its next date to Gregorian,
            // calling nongliToGongli with false as its last argument.
            if (currentFestival.isNormal == 1) // 公历
            {
                reachYear = viewModel.reachYear;
                reachMonth = viewModel.reachMonth;
                reachDay = viewModel.reachDay;

                int[] lunarreachtime = manager.calGongliToNongli(
                                            viewModel.reachYear,
                                            viewModel.reachMonth,
                                            viewModel.reachDay);
                month = lunarreachtime[1];
                day = lunarreachtime[2];
            }
            else
            {
                month = viewModel.reachMonth;
                day = viewModel.reachDay;

                int[] realreachtime = manager.nongliToGongli(
                                            viewModel.reachYear,
                                            viewModel.reachMonth,
                                            viewModel.reachDay,
                                            false);
                reachYear = realreachtime[0];
                reachMonth = realreachtime[1];
                reachDay = realreachtime[2];
            }
            
            // month and day index the lunar name tables from 1, hence month - 1 and day - 1. The
            // output reads like "生日：title", then the Gregorian date, the lunar month and day
            // names, and the reach time with a two-digit hour and minute.
            string shareContent =
                string.Format("{0}：{1}\r\n时间：{2}-{3}-{4}（农历{5}{6}） {7:D2}:{8:D2}",
                                this.topTitle.ContentTitle,
                                this.txt_title.Text,
                                reachYear,
                                reachMonth,
                                reachDay,
                                CnNongLiManager.lunarMonth[month - 1],
                                CnNongLiManager.lunarDate[day - 1],
                                viewModel.reachHour,
                                viewModel.reachMinute);
            // shareContent is escaped, so a title with query-string characters reaches ShareView whole.
            string uri = "/View/Share/ShareView.xaml?content=" + Uri.EscapeDataString(shareContent) + "&img=" + path + "&from=" + this.topTitle.ContentTitle;

            NavigationService.Navigate(new Uri(uri, UriKind.Relative));
        }

        /// <summary>
        /// 开关切换：是否设置置顶
        /// </summary>
        private void toggle_SetTop_Toggle(object sender, RoutedEventArgs e)
        {
            // Only isTop and the label change here; the value is written to the store in
            // OnNavigatedFrom.
            if (toggle_SetTop.IsChecked == true)
            {
                currentFestival.isTop = true;
                toggle_SetTop.Content = "已置顶";
            }
            else
            {
                currentFestival.isTop = false;
                toggle_SetTop.Content = "未置顶";
            }
        }
    }
}
