/*
 * Shows one stored schedule entry, picked by the "id" query value, with its start and end times,
 * cycle name and reminder state. For lunar entries (isNormal 0) both times are first converted to
 * Gregorian dates. The reminder toggle only changes currentSchedule.isRing in memory. On leaving,
 * OnNavigatedFrom compares that value with isRing_old from load time, and on a change it saves the
 * row and removes or re-adds the reminder. Delete flags or removes the row, clears reminders and
 * aligns isRing_old so the leave handler does nothing more.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;
using EtouchFun;
using Microsoft.Phone.Controls;
using ECalendar.Common;
using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.Model;
using System.Data.Linq;

namespace ECalendar.View.Schedule
{
    public partial class DetailView : Microsoft.Phone.Controls.PhoneApplicationPage
    {
        /// <summary>
        /// Parsed from the query string; InitPage looks the row up by it and the edit button passes
        /// it on.
        /// </summary>
        int currentId;

        /// <summary>
        /// The row read through this context is tracked by it, so the SubmitChanges calls on leave
        /// and on delete save changes made to currentSchedule.
        /// </summary>
        private UserDataContext udContext = InstanceHelper.GetUserDataContext();

        private ContentItem currentSchedule;

        /// <summary>
        /// isRing as loaded; only a difference from it on leave causes a save and reminder work.
        /// </summary>
        private int isRing_old;

        public DetailView()
        {
            InitializeComponent();

        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            UmengSDK.UmengAnalytics.onPageStart("ECalendar.View.Schedule.DetailView");
            if (this.NavigationContext.QueryString.TryGetValue("id", out string sId))
            {
                // Convert.ToInt32 throws FormatException for a non-numeric id.
                currentId = Convert.ToInt32(sId);

                // Runs on every arrival, also on Back from EditView, so changes made there are
                // shown.
                this.InitPage();
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Toggling on and then off again ends equal to isRing_old, so nothing is saved or
            // rescheduled.
            if (isRing_old != currentSchedule.isRing)//如果提醒选项发生变化
            {
                // Only rows with a nonzero sid get sync markings; a row with sid 0 is saved with
                // just its new isRing.
                if (currentSchedule.sid != 0)//更改同步字段
                {
                    currentSchedule.flag = (int)ConstBase.SyncFlag.E;
                    currentSchedule.isSyn = 0;
                }
                // The new isRing is stored before any reminder is added or removed.
                udContext.SubmitChanges();

                ReminderHelper rmhelper = new ReminderHelper();
                if (currentSchedule.isRing == 0)
                {
                    rmhelper.RemoveReminders(currentSchedule.id);
                }
                else
                {
                    // TimerHelper is built on today's date at midnight; the time CaculateReachTime
                    // returns for the entry from it is the time the reminder is set for.
                    TimerHelper timerHelper = new TimerHelper(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day));
                    rmhelper.AddSingleReminder(timerHelper.CaculateReachTime(currentSchedule), "", currentSchedule.isNormal, currentSchedule.shour, currentSchedule.sminute);
                }
            }

            base.OnNavigatedFrom(e);
            UmengSDK.UmengAnalytics.onPageEnd("ECalendar.View.Schedule.DetailView");
        }

        private void InitPage()
        {
            // The row comes from the shared context, so later field changes on it are tracked for
            // SubmitChanges.
            this.currentSchedule = udContext.Contents.FirstOrDefault(f => f.id == currentId);

            isRing_old = currentSchedule.isRing;//判断是否更改提醒选项
            this.tb_Title.Text = currentSchedule.title;

            //取扩展数据
            ScheduleData sd = Tools.JsonToObject<ScheduleData>(currentSchedule.data);

            // Start comes from the row's own fields and end from sd.nDate in the JSON data; other
            // isNormal values leave both texts unset.
            if (currentSchedule.isNormal == 0)
            {
                CnNongLiManager cnobj = new CnNongLiManager();

                // The store keeps no leap flag, so the month is read as the ordinary one, as the
                // month list and the reminders read it.
                int[] rs1 = cnobj.nongliToGongli(currentSchedule.syear, currentSchedule.smonth, currentSchedule.sdate,
                     false);
                DateTime ds1 = new DateTime(rs1[0], rs1[1], rs1[2], currentSchedule.shour, currentSchedule.sminute, 0);
                // One item formats both lines: DateTime is set again for the end time before
                // ValueString is read a second time.
                CalendarDateItem cdItem1 = new CalendarDateItem(true);
                cdItem1.DateTime = ds1;
                // WEEKDAYSINCH is indexed by DayOfWeek, which counts from Sunday as 0 to Saturday
                // as 6.
                tb_Start.Text = string.Format("开始 {0} {1} {2}", cdItem1.ValueString, ConstBase.WEEKDAYSINCH[(int)cdItem1.DateTime.DayOfWeek], cdItem1.DateTime.ToString("HH:mm"));

                int[] rs2 = cnobj.nongliToGongli(sd.nDate.year, sd.nDate.month, sd.nDate.date, false);
                DateTime ds2 = new DateTime(rs2[0], rs2[1], rs2[2], sd.nDate.hour, sd.nDate.minute, 0);
                cdItem1.DateTime = ds2;
                tb_End.Text = string.Format("结束 {0} {1} {2}", cdItem1.ValueString, ConstBase.WEEKDAYSINCH[(int)cdItem1.DateTime.DayOfWeek], cdItem1.DateTime.ToString("HH:mm"));
            }
            else if (currentSchedule.isNormal == 1)
            {
                DateTime dt = new DateTime(currentSchedule.syear, currentSchedule.smonth, currentSchedule.sdate, currentSchedule.shour, currentSchedule.sminute, 0);
                tb_Start.Text = string.Format("开始 {0} {1} {2}", dt.ToString("yyyy-MM-dd"), ConstBase.WEEKDAYSINCH[(int)dt.DayOfWeek], dt.ToString("HH:mm"));

                dt = new DateTime(sd.nDate.year, sd.nDate.month, sd.nDate.date, sd.nDate.hour, sd.nDate.minute, 0);
                tb_End.Text = string.Format("结束 {0} {1} {2}", dt.ToString("yyyy-MM-dd"), ConstBase.WEEKDAYSINCH[(int)dt.DayOfWeek], dt.ToString("HH:mm"));
            }

            // The lunar flag passed on is isNormal == 0.
            this.tb_Cycle.Text = Tools.GetCycleName(currentSchedule.cycle, currentSchedule.isNormal == 0, currentSchedule.cycleWeek);
            this.toggle_Reminder.IsChecked = currentSchedule.isRing == 0 ? false : true;
            // When on, the label is the RemindeAdvanceC member name for the advance value;
            // Enum.GetName gives null if no member has that value.
            this.toggle_Reminder.Content = currentSchedule.isRing == 0 ? "不提醒" : Enum.GetName(typeof(ConstBase.RemindeAdvanceC), currentSchedule.advance);
        }

        private void toggle_Reminder_Checked(object sender, RoutedEventArgs e)
        {
            // Setting IsChecked in InitPage can raise this handler, which then writes the same
            // isRing the row already holds.
            this.toggle_Reminder.Content = Enum.GetName(typeof(ConstBase.RemindeAdvanceC), currentSchedule.advance);
            currentSchedule.isRing = 1;
        }

        private void toggle_Reminder_Unchecked(object sender, RoutedEventArgs e)
        {
            this.toggle_Reminder.Content = "不提醒";
            currentSchedule.isRing = 0;
        }

        private void AppBarEditSchedule_Click(object sender, EventArgs e)
        {
            UmengSDK.UmengAnalytics.onEvent("TheNotice", "edit_from_detail");
            // On Back from EditView, OnNavigatedTo reloads the row under this id.
            this.NavigationService.Navigate(new Uri("/View/Schedule/EditView.xaml?id=" + this.currentId, UriKind.Relative));
        }

        private void AppBarDeleteSchedule_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("确定要删除吗？", "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // A row with a nonzero sid is kept and flagged D, while a row with sid 0 is
                // removed from the table.
                if (currentSchedule.sid != 0)
                {
                    currentSchedule.flag = (int)ConstBase.SyncFlag.D;
                    currentSchedule.isSyn = 0;
                }
                else
                {
                    udContext.Contents.DeleteOnSubmit(currentSchedule);
                }
                udContext.SubmitChanges();

                // isRing is read after SubmitChanges; on a local-only row the entity object is
                // still in memory, so its fields stay readable after the delete. The reminder goes
                // if it was on at load or is on now; isRing_old then takes the current value, so
                // OnNavigatedFrom neither flags the deleted row 6 nor sets its reminder again.
                if (currentSchedule.isRing == 1 || isRing_old == 1)//是否提醒
                {
                    ReminderHelper rmhelper = new ReminderHelper();
                    rmhelper.RemoveReminders(currentSchedule.id);
                }
                isRing_old = currentSchedule.isRing;

                // GoBack raises OnNavigatedFrom, which now finds isRing unchanged.
                this.NavigationService.GoBack();
            }
        }

    }
}
