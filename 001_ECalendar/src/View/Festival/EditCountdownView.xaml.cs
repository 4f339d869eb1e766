/*
 * Creates or edits a countdown entry. If the "id" query value is present, it loads that
 * ContentItem from the user database; otherwise it builds a new solar entry dated now. The entry's
 * values fill the title box, the solar or lunar date picker, the time control, the repeat label
 * and the reminder picker, and on save they are written back, the row is inserted or updated, and
 * its reminder is added or removed. OnNavigatedTo must run first, because InitPage creates
 * editFestModel, which every later handler reads. While editing, the repeat choice lives in the
 * fields cycle and cycleWeek, which the list picker, the weekday popup and the date picker all
 * update. A snapshot taken at load lets Save skip the database and reminders when nothing changed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ECalendar.Common;
using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.Model;
using EtouchFun;
using Microsoft.Phone.Controls;

namespace ECalendar.View.Festival
{
    public partial class EditCountdown : PhoneApplicationPage
    {

        /// <summary>
        /// Data context used for both load and save; the entity InitPage reads from it is the same
        /// object Save submits, so edits made to it are tracked.
        /// </summary>
        private UserDataContext udContext = InstanceHelper.GetUserDataContext();
        /// <summary>
        /// Entity being edited. It stays null until InitPage runs, and OnNavigatedTo relies on that
        /// to load the page only once.
        /// </summary>
        private ContentItem editFestModel;
        /// <summary>
        /// Copy of the stored fields taken at load, for existing entries only. Save compares
        /// against it and returns early when nothing differs; it stays null for new entries, so
        /// they are always saved.
        /// </summary>
        private ContentItem festModelOld;
        private CalendarDateItem cdi;
        /// <summary>
        /// Row id from the "id" query value; 0 means a new countdown.
        /// </summary>
        private int currentId;
        private int isRing_old;
        /// <summary>
        /// The "date" query value, kept so InitPage knows the picker was already set from it.
        /// </summary>
        private string dateStr;

        /// <summary>
        /// Repeat choice in the page's own numbering: 0 to 2 are the plain options, 3 is weekly on
        /// the picked date's weekday, and 4 is a custom weekday set. Save maps 4 to the stored 3,
        /// and InitPage maps a stored 3 to 4.
        /// </summary>
        private int cycle;
        /// <summary>
        /// Seven-bit weekday mask running from Monday as 64 down to Sunday as 1, so 127 is every
        /// day. It is only saved when the stored cycle is 3.
        /// </summary>
        private int cycleWeek;

        /// <summary>
        /// Lunar repeat list. The empty first entry is the picker's resting index 0, which
        /// lp_Cycle_SelectionChanged ignores; after it come only the first three repeat options, so
        /// weekly repeats are not offered for lunar dates.
        /// </summary>
        private string[] nlCycleSource = {
                                          "",
                                          ConstBase.GLCYCLESOURCE[0],
                                          ConstBase.GLCYCLESOURCE[1],
                                          ConstBase.GLCYCLESOURCE[2]
                                      };
        /// <summary>
        /// Solar repeat list, with the same empty slot at index 0 followed by five options, so
        /// SelectedIndex - 1 gives cycle values 0 to 4.
        /// </summary>
        private string[] glCycleSource = {
                                          "",
                                          ConstBase.GLCYCLESOURCE[0],
                                          ConstBase.GLCYCLESOURCE[1],
                                          ConstBase.GLCYCLESOURCE[2],
                                          ConstBase.GLCYCLESOURCE[3],
                                          ConstBase.GLCYCLESOURCE[4]
                                      };


        public EditCountdown()
        {
            InitializeComponent();
            // Positions in this list are what SetLPReminderSelectIndex and SetIsRingAdvance
            // translate to and from isRing and advance.
            lp_Reminder.ItemsSource = ConstBase.REMINDESOURCECS;
            // The page resources hold the editor's app bar and the weekday popup's (TogglePopup).
            ApplicationBar = (Microsoft.Phone.Shell.IApplicationBar)Resources["EditAppBar"];
        }
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Analytics page timing starts here and ends in OnNavigatedFrom.
            UmengSDK.UmengAnalytics.onPageStart("ECalendar.View.Festival.EditCountdown");
            // As in EditBirthdayView: the "date" value is applied only on a fresh navigation, and
            // InitPage runs once, so a kept page keeps the user's edits.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
            {
                if (this.NavigationContext.QueryString.TryGetValue("date", out dateStr))
                {
                    // Expects three hyphen-separated numbers in year, month, day order; fewer
                    // parts or non-numeric parts throw here.
                    string[] ds = dateStr.Split('-');
                    this.datePicker.CalendarDate.DateTime = new DateTime(Convert.ToInt32(ds[0]), Convert.ToInt32(ds[1]), Convert.ToInt32(ds[2]));
                    this.datePicker.Content = this.datePicker.CalendarDate.ValueString;
                    // InitPage skips the stored date and repeat for a given day; the day is a new
                    // solar countdown with the default yearly repeat (cycle 1).
                    this.lp_Cycle.ItemsSource = glCycleSource;
                    this.tb_Cycle.Text = Tools.GetCycleName(1, false, 0);
                }
            }
            // editFestModel is null only before the first load, so on a back navigation the loaded
            // entity and its edits are kept.
            if (editFestModel == null)
            {
                string id;
                if (this.NavigationContext.QueryString.TryGetValue("id", out id))
                {
                    // Convert.ToInt32 throws on a non-numeric id. With no id, currentId stays 0
                    // and a new entry is built.
                    currentId = Convert.ToInt32(id);
                }
                InitPage();
            }
        }
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            UmengSDK.UmengAnalytics.onPageEnd("ECalendar.View.Festival.EditCountdown");
        }

        private void InitPage()
        {
            #region 查询数据库获取当前编辑实体数据

            if (currentId != 0)
            {
                // First throws when no row has this id.
                editFestModel = udContext.Contents.First((f) => f.id == currentId);
                // Snapshot of exactly the fields Save compares; note and the other fields are not
                // copied.
                this.festModelOld = new ContentItem()
                {
                    title = editFestModel.title,
                    isNormal = editFestModel.isNormal,
                    syear = editFestModel.syear,
                    smonth = editFestModel.smonth,
                    sdate = editFestModel.sdate,
                    shour = editFestModel.shour,
                    sminute = editFestModel.sminute,
                    isRing = editFestModel.isRing,
                    advance = editFestModel.advance,
                    cycle = editFestModel.cycle,
                    cycleWeek = editFestModel.cycleWeek
                };
            }
            if (currentId == 0 || editFestModel == null)
            {
                // A new entry belongs to the countdown category, repeats yearly (cycle 1), is
                // solar, rings, is dated now and is flagged SyncFlag.A. Its id stays 0, which
                // tells Save to insert it.
                editFestModel = new ContentItem()
                {
                    catId = ConstBase.CatIdCountdown,//倒数日分类

                    cycle = 1,

                    flag = (int)ConstBase.SyncFlag.A,
                    isNormal = 1,
                    lineType = (int)ConstBase.ContentType.FESTIVAL,
                    isRing = 1,

                    syear = DateTime.Now.Year,
                    sdate = DateTime.Now.Day,
                    smonth = DateTime.Now.Month,
                    shour = DateTime.Now.Hour,
                    sminute = DateTime.Now.Minute
                };
            }
            // A stored weekly entry keeps only its mask, so it reopens as the custom weekday
            // choice (4), whose popup can show any mask.
            this.cycle = editFestModel.cycle == 3 ? 4 : editFestModel.cycle;
            this.cycleWeek = editFestModel.cycleWeek;
            // Save removes the reminder only when ringing was on here and is switched off.
            this.isRing_old = editFestModel.isRing;

            // Title and note are shown together in one box; Save writes the whole text to title
            // and empties note.
            this.txt_Content.Text = editFestModel.title + (string.IsNullOrEmpty(editFestModel.note) ? "" : " " + editFestModel.note);
            if (string.IsNullOrEmpty(this.txt_Content.Text))
            {
                this.txt_contentHint.Visibility = Visibility.Visible;
            }
            else
            {
                this.txt_contentHint.Visibility = Visibility.Collapsed;
            }
            if (string.IsNullOrEmpty(dateStr))
            {
                // isNormal 0 means a lunar date and 1 a solar one; the picker mode and the repeat
                // list follow that choice.
                if (editFestModel.isNormal == 0)
                {
                    this.lp_Cycle.ItemsSource = nlCycleSource;
                    cdi = new CalendarDateItem(true);
                    CnNongLiManager cnNongli = new CnNongLiManager();
                    // A lunar entry stores lunar year, month and day. Convert to solar for the
                    // picker; the stored month carries no leap flag, so it is the ordinary month,
                    // as TimerHelper reads it.
                    int[] dtr = cnNongli.nongliToGongli(editFestModel.syear, editFestModel.smonth, editFestModel.sdate, false);
                    cdi.DateTime = new DateTime(dtr[0], dtr[1], dtr[2]);

                }
                else if (editFestModel.isNormal == 1)
                {
                    this.lp_Cycle.ItemsSource = glCycleSource;
                    cdi = new CalendarDateItem(false);
                    cdi.DateTime = new DateTime(editFestModel.syear, editFestModel.smonth, editFestModel.sdate);
                }

                this.datePicker.CalendarDate = cdi;
                // The label uses the stored cycle, not the page's mapped value.
                this.tb_Cycle.Text = Tools.GetCycleName(editFestModel.cycle, cdi.isNongli, editFestModel.cycleWeek);
            }
            this.timeUC.InitDataSource(editFestModel.shour, editFestModel.sminute);
            // The reminder picker is set last, once editFestModel is final.
            SetLPReminderSelectIndex();
            #endregion
        }
        /// <summary>
        /// 按照日程已经设置的IsRing和提前量设置lp_Reminder的SelectedIndex
        /// </summary>
        private void SetLPReminderSelectIndex()
        {
            // Index 0 means no reminder. It is also used when ringing is on but advance matches
            // none of the listed lead times.
            int indexTmp = 0;
            if (editFestModel.isRing == 1)
            {
                // advance is in seconds before the event: 300 is 5 minutes, 600 is 10, 1800 half
                // an hour, 3600 an hour, 86400 a day and 259200 three days.
                switch (editFestModel.advance)
                {
                    case 0:
                        {
                            indexTmp = 1; break;
                        }
                    case 300:
                        {
                            indexTmp = 2; break;
                        }
                    case 600:
                        {
                            indexTmp = 3; break;
                        }
                    case 1800:
                        {
                            indexTmp = 4; break;
                        }
                    case 3600:
                        {
                            indexTmp = 5; break;
                        }
                    case 86400:
                        {
                            indexTmp = 6; break;
                        }
                    case 259200:
                        {
                            indexTmp = 7; break;
                        }
                }
            }
            lp_Reminder.SelectedIndex = indexTmp;
        }

        /// <summary>
        /// 按照lp_Reminder的SelectedIndex设置editFestModel的IsRing和提前量
        /// </summary>
        private void SetIsRingAdvance()
        {
            // Ringing is switched on first, and only index 0 switches it off; an index outside 0
            // to 7 leaves advance unchanged with ringing on.
            editFestModel.isRing = 1;
            int rmIndex = lp_Reminder.SelectedIndex;
            switch (rmIndex)
            {
                case 0:
                    {
                        // The chained assignment sets both isRing and advance to 0.
                        editFestModel.isRing = editFestModel.advance = 0;
                        break;
                    }
                case 1:
                    {
                        editFestModel.advance = 0;
                        break;
                    }
                case 2:
                    {
                        editFestModel.advance = 300;
                        break;
                    }
                case 3:
                    {
                        editFestModel.advance = 600;
                        break;
                    }
                case 4:
                    {
                        editFestModel.advance = 1800;
                        break;
                    }
                case 5:
                    {
                        editFestModel.advance = 3600;
                        break;
                    }
                case 6:
                    {
                        editFestModel.advance = 86400;
                        break;
                    }
                case 7:
                    {
                        editFestModel.advance = 259200;
                        break;
                    }
            }
        }

        /// <summary>
        /// Sets the popup's checkboxes from a mask, with cb1 taking the 64 bit through cb7 taking
        /// the 1 bit.
        /// </summary>
        private void SetPopUpCycleDays(int cycleWeek)
        {
            // The full week is shown by switching toggle_all on instead of setting each box here.
            if (cycleWeek == 127)
            {
                toggle_all.IsChecked = true;
                return;
            }
            // The binary string is padded to seven digits so index 0 is always the Monday bit. For
            // example, 40 gives "101000", padded to "0101000", which checks cb2 and cb4.
            string weekBit = Convert.ToString(cycleWeek, 2);
            while (weekBit.Length < 7)
                weekBit = "0" + weekBit;
            char[] weekArray = weekBit.ToCharArray();
            this.cb1.IsChecked = weekArray[0] == '1';
            this.cb2.IsChecked = weekArray[1] == '1';
            this.cb3.IsChecked = weekArray[2] == '1';
            this.cb4.IsChecked = weekArray[3] == '1';
            this.cb5.IsChecked = weekArray[4] == '1';
            this.cb6.IsChecked = weekArray[5] == '1';
            this.cb7.IsChecked = weekArray[6] == '1';
        }

        /// <param name="isSetCycleName">是否需要设置重复所显示的名称,点击确定时会设置,不需要,如选择每周六</param>
        /// <returns>cycleWeek</returns>
        private int SetDateCycleWeek(bool isSetCycleName = true)
        {
            // .NET numbers the days Sunday 0 to Saturday 6; this shifts them to Monday 0 through
            // Sunday 6 to match WEEKDAYSCYCLE and the checkbox order.
            int sDateDayofWeek = (int)(datePicker.CalendarDate.DateTime.DayOfWeek);
            if (sDateDayofWeek == 0)
                sDateDayofWeek = 6;
            else
                sDateDayofWeek = sDateDayofWeek - 1;
            if (isSetCycleName)
                this.tb_Cycle.Text = ConstBase.WEEKDAYSCYCLE[sDateDayofWeek];
            // Bit for that day: Wednesday is DayOfWeek 3, which becomes index 2 and gives 2^(6-2)
            // = 16, the same value cb3 adds in AppBar_Click_OK.
            return (int)Math.Pow(2, (6 - sDateDayofWeek));
        }
        /// <summary>
        /// 保存实体数据
        /// </summary>
        private void Save()
        {
            // Both weekly choices are stored as cycle 3; the mask tells which days.
            editFestModel.cycle = cycle == 4 ? 3 : cycle;

            // Any non-weekly cycle saves a zero mask, so a weekday set left over from the popup is
            // dropped.
            editFestModel.cycleWeek = editFestModel.cycle != 3 ? 0 : cycleWeek;

            editFestModel.title = this.txt_Content.Text;
            // The note is folded into title here, since the box showed both.
            if (!string.IsNullOrEmpty(editFestModel.note))
            {
                editFestModel.note = "";
            }

            // Lunar dates store the lunar year, month and day, solar ones the calendar date;
            // isNormal records which.
            if (this.datePicker.CalendarDate.isNongli)
            {
                editFestModel.isNormal = 0;
                editFestModel.syear = this.datePicker.CalendarDate.CnYear;
                editFestModel.smonth = this.datePicker.CalendarDate.CnMonth;
                editFestModel.sdate = this.datePicker.CalendarDate.CnDay;
            }
            else
            {
                editFestModel.isNormal = 1;
                editFestModel.syear = this.datePicker.CalendarDate.DateTime.Year;
                editFestModel.smonth = this.datePicker.CalendarDate.DateTime.Month;
                editFestModel.sdate = this.datePicker.CalendarDate.DateTime.Day;
            }
            editFestModel.shour = this.timeUC.Hour;
            editFestModel.sminute = this.timeUC.Minute;


            // This runs before the comparison so that a changed reminder choice counts as a
            // change.
            SetIsRingAdvance();

            // Every snapshot field is compared, and if all match the method returns before
            // touching the database or reminders.
            if (festModelOld != null && editFestModel.title == festModelOld.title
                && editFestModel.isRing == festModelOld.isRing
                && editFestModel.isNormal == festModelOld.isNormal
                && editFestModel.syear == festModelOld.syear
                && editFestModel.smonth == festModelOld.smonth
                && editFestModel.sdate == festModelOld.sdate
                && editFestModel.shour == festModelOld.shour
                && editFestModel.sminute == festModelOld.sminute
                && editFestModel.advance == festModelOld.advance
                && editFestModel.cycle == festModelOld.cycle
                && editFestModel.cycleWeek == festModelOld.cycleWeek
                )
                return;
            // id 0 means the entity is not in the table yet, so it is timestamped in Java
            // milliseconds and queued for insert.
            if (editFestModel.id == 0)
            {
                editFestModel.time = EtouchTools.ConverDateTimeToJavaMilliSecond(DateTime.Now);
                udContext.Contents.InsertOnSubmit(editFestModel);
            }
            else
            {
                // A nonzero sid marks the row as edited and unsynced; rows with sid 0 keep their
                // flag.
                if (editFestModel.sid != 0)
                {
                    editFestModel.flag = (int)ConstBase.SyncFlag.E;
                    editFestModel.isSyn = 0;
                }
            }
            // This one call writes both the insert and the update.
            udContext.SubmitChanges();
            if (editFestModel.isRing == 1)
            {
                // The reach time is worked out from today's midnight, then a single reminder is
                // added at the entry's hour and minute.
                TimerHelper th = new TimerHelper(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day));
                ReminderHelper reminder = new ReminderHelper();
                reminder.AddSingleReminder(th.CaculateReachTime(editFestModel), "", editFestModel.isNormal, editFestModel.shour, editFestModel.sminute);
            }
            else
            {
                // The reminder is removed only when ringing is turned off here; isRing_old is the
                // state InitPage loaded.
                if (isRing_old == 1)
                {
                    ReminderHelper reminder = new ReminderHelper();
                    reminder.RemoveReminders(editFestModel.id);
                }
            }
        }
        /// <summary>
        ///保存日程并返回到之前的Page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AppBarAdd_Click(object sender, EventArgs e)
        {
            // An empty title blocks saving and shows a toast; the page stays open.
            if (string.IsNullOrEmpty(this.txt_Content.Text))
            {
                NotificationHelper notify = new NotificationHelper();
                notify.CreateToast("请填写倒数日标题...", "");
                return;
            }
            Save();
            this.txt_Content.Text = "";
            this.NavigationService.GoBack();
        }
        /// <summary>
        /// 返回之前的Page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AppBarCancel_Click(object sender, EventArgs e)
        {
            // Leaves without calling Save, so nothing is written.
            this.txt_Content.Text = "";
            this.NavigationService.GoBack();
        }

        /// <summary>
        /// The picker is opened through CycleChanged; each pick is handled and then the index goes
        /// back to 0.
        /// </summary>
        private void lp_Cycle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lp_Cycle.SelectedIndex != 0)
            {
                // Index 1 of either list is cycle 0, so cycle runs 0 to 2 for lunar dates and 0 to
                // 4 for solar ones.
                cycle = lp_Cycle.SelectedIndex - 1;
                if (cycle < 3)
                {
                    //重复
                    tb_Cycle.Text = Tools.GetCycleName(cycle, this.datePicker.CalendarDate.isNongli, 0);

                }
                else if (cycle == 3)
                {
                    //每周
                    cycleWeek = SetDateCycleWeek(true);
                }
                else
                {
                    // With no mask yet, the popup starts with the date's own weekday checked; the
                    // label is left alone until OK.
                    if (cycleWeek == 0)
                        cycleWeek = SetDateCycleWeek(false);
                    SetPopUpCycleDays(cycleWeek);
                    TogglePopup();
                }
                // Returning to the blank entry lets the same option be picked again, and the event
                // this raises is ignored by the index 0 check.
                lp_Cycle.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Tapping the repeat label opens the list picker.
        /// </summary>
        private void CycleChanged(object sender, System.Windows.Input.GestureEventArgs e)
        {
            this.lp_Cycle.Open();
        }

        private void ToggleSwitch_Toggle(object sender, RoutedEventArgs e)
        {
            // A null switch state counts as off, and all seven boxes follow the switch.
            bool isChecked = ((ToggleSwitch)sender).IsChecked ?? false;
            this.cb1.IsChecked = this.cb2.IsChecked = this.cb3.IsChecked = this.cb4.IsChecked = this.cb5.IsChecked = this.cb6.IsChecked = this.cb7.IsChecked = isChecked;
        }
        //确定
        private void AppBar_Click_OK(object sender, EventArgs e)
        {
            // The popup closes first, then the boxes are read into a new mask.
            TogglePopup();
            var weekList = new System.Collections.Generic.List<string>();
            // The mask is rebuilt from zero so that unchecked days drop out.
            cycleWeek = 0;
            if (cb1.IsChecked == true)
            {
                weekList.Add(ConstBase.WEEKDAYSCYCLE[0]);
                cycleWeek += 64;
            }
            if (cb2.IsChecked == true)
            {
                weekList.Add(ConstBase.WEEKDAYSCYCLE[1]);
                cycleWeek += 32;
            }
            if (cb3.IsChecked == true)
            {
                weekList.Add(ConstBase.WEEKDAYSCYCLE[2]);
                cycleWeek += 16;
            }
            if (cb4.IsChecked == true)
            {
                weekList.Add(ConstBase.WEEKDAYSCYCLE[3]);
                cycleWeek += 8;
            }
            if (cb5.IsChecked == true)
            {
                weekList.Add(ConstBase.WEEKDAYSCYCLE[4]);
                cycleWeek += 4;
            }
            if (cb6.IsChecked == true)
            {
                weekList.Add(ConstBase.WEEKDAYSCYCLE[5]);
                cycleWeek += 2;
            }
            if (cb7.IsChecked == true)
            {
                weekList.Add(ConstBase.WEEKDAYSCYCLE[6]);
                cycleWeek += 1;
            }
            // With no day checked, repeating is turned off entirely (cycle 0). With all seven
            // checked, the every-day label is shown; otherwise the chosen day names are listed, so
            // mask 40 shows the second and fourth names.
            if (cycleWeek == 0)
            {
                tb_Cycle.Text = "不重复";
                cycle = 0;
            }
            else if (cycleWeek == 127)
            {
                tb_Cycle.Text = "每天";
            }
            else
            {
                tb_Cycle.Text = string.Join(",", weekList);
            }
        }
        //取消
        private void AppBar_Click_Cancel(object sender, EventArgs e)
        {
            // Closes the popup without reading the boxes, so cycle and cycleWeek stay as they
            // were.
            TogglePopup();
        }

        private void TogglePopup()
        {
            // The weekday popup brings its own app bar (OK, cancel); closing it gives the editor's
            // back. HideWeekDaysSB fades the days out and ends by closing the popup, so it is
            // stopped before the popup opens again.
            if (popup_WeekDays.IsOpen)
            {
                HideWeekDaysSB.Begin();
                ApplicationBar = (Microsoft.Phone.Shell.IApplicationBar)Resources["EditAppBar"];
            }
            else
            {
                HideWeekDaysSB.Stop();
                popup_WeekDays.IsOpen = true;
                ShowWeekDaysSB.Begin();
                ApplicationBar = (Microsoft.Phone.Shell.IApplicationBar)Resources["WeekDaysAppBar"];
            }
        }

        private void datePicker_ValueChanged(object sender, CalendarDateValueChangedEventArgs e)
        {
            // Lunar and solar dates offer different repeat lists.
            this.lp_Cycle.ItemsSource = (e.NewDate.isNongli ? nlCycleSource : glCycleSource);
            // Lunar dates only offer the first three repeat options, so the page's weekly repeat
            // is cleared when the date switches to lunar.
            if (e.NewDate.isNongli && cycle > 2)
                cycle = 0;//重置为不重复状态
            tb_Cycle.Text = Tools.GetCycleName(cycle, e.NewDate.isNongli, cycleWeek);
            if (cycle == 3)
            {
                // Weekly repeat on the date follows the date, so its bit moves to the new weekday.
                cycleWeek = SetDateCycleWeek(true);
            }
        }

        private void txt_Content_GotFocus(object sender, RoutedEventArgs e)
        {
            // The hint overlay hides while the box has focus and comes back when the box is left
            // empty.
            this.txt_contentHint.Visibility = Visibility.Collapsed;
        }

        private void txt_Content_LostFocus(object sender, RoutedEventArgs e)
        {

            if (string.IsNullOrEmpty(this.txt_Content.Text))
            {
                this.txt_contentHint.Visibility = Visibility.Visible;
            }
        }

        
    }
}
