using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Navigation;
using ECalendar.Common;

namespace ECalendar.View.Schedule {
    
    
    /// <summary>
    /// EditView
    /// </summary>
    public partial class EditView : Microsoft.Phone.Controls.PhoneApplicationPage {
        
        #region Fields
        /// <summary>
        /// 0 for a new schedule; otherwise the id query value, which InitPage loads.
        /// </summary>
        private int currentId;
        private ECalendarClassLibrary.Model.ContentItem editScheduleModel;
        /// <summary>
        /// Field copy of the loaded row, taken before any edit. Save compares against it to skip an
        /// unchanged write. It is null for a new schedule, which always saves.
        /// </summary>
        private ECalendarClassLibrary.Model.ContentItem scheduleModelOld;
        private ECalendarClassLibrary.Model.UserDataContext udContext;
        /// <summary>
        /// Start and end dates of a loaded schedule, given to the two date pickers by InitPage.
        /// </summary>
        private ECalendar.Common.CalendarDateItem cdis;
        private ECalendar.Common.CalendarDateItem cdie;
        private EtouchFun.CnNongLiManager cnlm;
        private string[] nlCycleSource;
        private string[] glCycleSource;
        /// <summary>
        /// Contacts attached to the schedule; while this is null or empty, Save stores no people.
        /// </summary>
        private System.Collections.Generic.List<ECalendar.Common.Person> persons;
        private ECalendar.Common.NotificationHelper notification;
        /// <summary>
        /// Hex colour string that SetColorCheck matches. It stays null for a new schedule until a
        /// colour is tapped.
        /// </summary>
        private string currentColor;
        /// <summary>
        /// The date query value, split as year-month-day. When it is set, InitPage leaves the
        /// pickers and repeat text as OnNavigatedTo set them.
        /// </summary>
        private string dateStr;
        // 重复周期
        private int cycle;
        // 重复周期设置
        private int cycleWeek;
        #endregion
        
        #region 页面控制
        public EditView()
        {
            InitializeComponent();
            lp_Reminder.ItemsSource = ECalendarClassLibrary.Helper.ConstBase.REMINDESOURCECS;
            udContext = ECalendarClassLibrary.Helper.InstanceHelper.GetUserDataContext();
            cnlm = new EtouchFun.CnNongLiManager();
            // Index 0 is the picker's idle entry; lunar dates offer only the first three repeat
            // rules, as in the festival editors.
            nlCycleSource = new string[] { "", ECalendarClassLibrary.Helper.ConstBase.GLCYCLESOURCE[0],
                ECalendarClassLibrary.Helper.ConstBase.GLCYCLESOURCE[1], ECalendarClassLibrary.Helper.ConstBase.GLCYCLESOURCE[2] };
            glCycleSource = new string[] { "", ECalendarClassLibrary.Helper.ConstBase.GLCYCLESOURCE[0],
                ECalendarClassLibrary.Helper.ConstBase.GLCYCLESOURCE[1], ECalendarClassLibrary.Helper.ConstBase.GLCYCLESOURCE[2],
                ECalendarClassLibrary.Helper.ConstBase.GLCYCLESOURCE[3], ECalendarClassLibrary.Helper.ConstBase.GLCYCLESOURCE[4] };
            // The page resources hold the editor's app bar and the weekday popup's (TogglePopup).
            this.ApplicationBar = (Microsoft.Phone.Shell.IApplicationBar)this.Resources["EditAppBar"];
        }
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            UmengSDK.UmengAnalytics.onPageStart("ECalendar.View.Schedule.EditView");

            // Once per page instance, also when a page rebuilt after tombstoning comes back by Back.
            if (editScheduleModel == null)
            {
                if (this.NavigationContext.QueryString.TryGetValue("date", out dateStr))
                {
                    // Needs three numeric parts split on '-'; fewer parts or a non-number throws
                    // here.
                    var dateArray = dateStr.Split('-');
                    DateTime dt = new DateTime(Convert.ToInt32(dateArray[0]), Convert.ToInt32(dateArray[1]),
                        Convert.ToInt32(dateArray[2]), DateTime.Now.Hour, DateTime.Now.Minute, 0);
                    // The start is five minutes after the current time of day on the given day,
                    // and the end an hour later, with seconds 0. At 9:30 the pickers show 9:35 and
                    // 10:35; at 23:58 the start moves to the next day.
                    this.datePickerStart.CalendarDate.DateTime = dt.AddMinutes(5.0);
                    this.datePickerEnd.CalendarDate.DateTime = dt.AddMinutes(65.0);
                    this.datePickerStart.Content = this.datePickerStart.CalendarDate.ValueString;
                    this.datePickerEnd.Content = this.datePickerEnd.CalendarDate.ValueString;
                    // InitPage skips the stored date and repeat for a given day; the day is a new
                    // solar schedule with the default yearly repeat (cycle 1).
                    this.lp_Cycle.ItemsSource = glCycleSource;
                    this.tb_Cycle.Text = ECalendarClassLibrary.Helper.Tools.GetCycleName(1, false, 0);
                }
            }

            // Runs after the date branch, so InitPage can copy the pickers it set into the time
            // pickers.
            if (editScheduleModel == null)
            {
                string sId;
                if (this.NavigationContext.QueryString.TryGetValue("id", out sId))
                {
                    // Without an id, currentId stays 0 and InitPage builds a new schedule.
                    currentId = Convert.ToInt32(sId);
                }
                InitPage();
            }
        }
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            UmengSDK.UmengAnalytics.onPageEnd("ECalendar.View.Schedule.EditView");
        }
        #endregion

        #region  初始化
        private void InitPage()
        {
            if (currentId != 0)
            {
                // First throws when no row has this id.
                this.editScheduleModel = (from s in udContext.Contents where s.id == currentId select s).First<ECalendarClassLibrary.Model.ContentItem>();
                // Copied field by field, not referenced, so edits to the tracked row leave this
                // copy as loaded.
                this.scheduleModelOld = new ECalendarClassLibrary.Model.ContentItem()
                {
                    title = this.editScheduleModel.title,
                    isRing = this.editScheduleModel.isRing,
                    isNormal = this.editScheduleModel.isNormal,
                    syear = this.editScheduleModel.syear,
                    smonth = this.editScheduleModel.smonth,
                    sdate = this.editScheduleModel.sdate,
                    shour = this.editScheduleModel.shour,
                    sminute = this.editScheduleModel.sminute,
                    advance = this.editScheduleModel.advance,
                    cycle = this.editScheduleModel.cycle,
                    cycleWeek = this.editScheduleModel.cycleWeek,
                    data = this.editScheduleModel.data
                };
            }
            {
                // New schedule: a solar event starting five minutes from now and ending an hour
                // after, with repeat cycle 1 and a reminder at the start time (advance 0).
                if (currentId == 0 || editScheduleModel == null)
                {
                    DateTime dt = DateTime.Now;
                    DateTime ds = dt.AddMinutes(5.0);
                    DateTime de = ds.AddHours(1.0);
                    editScheduleModel = new ECalendarClassLibrary.Model.ContentItem()
                    {
                        catId = 1000,
                        cycle = 1,
                        flag = (int)ECalendarClassLibrary.Helper.ConstBase.SyncFlag.A,
                        isNormal = 1,
                        lineType = (int)ECalendarClassLibrary.Helper.ConstBase.ContentType.EVENT,
                        isRing = 1,
                        syear = ds.Year,
                        sdate = ds.Day,
                        smonth = ds.Month,
                        shour = ds.Hour,
                        sminute = ds.Minute,
                        data = ECalendarClassLibrary.Helper.Tools.ObjectToJson<ECalendarClassLibrary.Model.ScheduleData>(
                            new ECalendarClassLibrary.Model.ScheduleData()
                            {
                                color = currentColor,
                                nDate = new ECalendarClassLibrary.Model.NDate()
                                {
                                    year = de.Year,
                                    month = de.Month,
                                    date = de.Day,
                                    hour = de.Hour,
                                    minute = de.Minute
                                }
                            })
                    };
                }
                // Stored cycle 3 loads as the page's 4, the pick-weekdays rule, and Save maps 4
                // back to 3. Page cycle 3, which repeats on the start's weekday, also stores as 3.
                this.cycle = (this.editScheduleModel.cycle != 3 ? this.editScheduleModel.cycle : 4);
                this.cycleWeek = this.editScheduleModel.cycleWeek;
                this.txt_Content.Text = this.editScheduleModel.title;
                if (string.IsNullOrEmpty(this.txt_Content.Text))
                {
                    this.txt_contentHint.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.txt_contentHint.Visibility = System.Windows.Visibility.Collapsed;
                }
                // nDate holds the end date and time, in lunar parts when isNormal is 0.
                ECalendarClassLibrary.Model.ScheduleData sd = ECalendarClassLibrary.Helper.Tools.JsonToObject<ECalendarClassLibrary.Model.ScheduleData>(this.editScheduleModel.data);
                {
                    if (string.IsNullOrEmpty(dateStr))
                    {
                        // isNormal 0 is a lunar schedule, 1 a solar one.
                        if (editScheduleModel.isNormal == 0)
                        {
                            lp_Cycle.ItemsSource = nlCycleSource;
                            cdie = new CalendarDateItem(true);
                            // The store keeps no leap flag: the month is the ordinary one, as the
                            // month list and the reminders read it.
                            int[] result = cnlm.nongliToGongli(sd.nDate.year, sd.nDate.month,
                                sd.nDate.date, false);
                            // The pickers keep a solar DateTime, so the stored lunar start and end
                            // are converted. Save reads the lunar parts back through CnYear,
                            // CnMonth and CnDay.
                            cdie.DateTime = new DateTime(result[0], result[1], result[2], sd.nDate.hour, sd.nDate.minute, 0);
                            cdis = new CalendarDateItem(true);
                            result = cnlm.nongliToGongli(this.editScheduleModel.syear, this.editScheduleModel.smonth,
                                this.editScheduleModel.sdate, false);
                            cdis.DateTime = new DateTime(result[0], result[1], result[2], this.editScheduleModel.shour, this.editScheduleModel.sminute, 0);
                        }
                        else if (editScheduleModel.isNormal == 1)
                        {
                            lp_Cycle.ItemsSource = glCycleSource;
                            cdie = new ECalendar.Common.CalendarDateItem(false);
                            cdis = new ECalendar.Common.CalendarDateItem(false);
                            cdis.DateTime = new DateTime(
                                this.editScheduleModel.syear, this.editScheduleModel.smonth,
                                this.editScheduleModel.sdate, this.editScheduleModel.shour,
                                this.editScheduleModel.sminute, 0);
                            cdie.DateTime = new DateTime(
                                sd.nDate.year, sd.nDate.month, sd.nDate.date,
                                sd.nDate.hour, sd.nDate.minute, 0);
                        }

                        this.datePickerStart.CalendarDate = cdis;
                        this.datePickerEnd.CalendarDate = cdie;

                        this.tb_Cycle.Text = ECalendarClassLibrary.Helper.Tools.GetCycleName(
                            this.editScheduleModel.cycle, cdis.isNongli, this.editScheduleModel.cycleWeek);
                    }

                    // The handler serves the user's picks; loading the start time keeps the end date
                    // already set.
                    this.timePickerStart.ValueChanged -= timePickerStart_ValueChanged;
                    this.timePickerStart.Value = datePickerStart.CalendarDate.DateTime;
                    this.timePickerStart.ValueChanged += timePickerStart_ValueChanged;
                    this.timePickerEnd.Value = datePickerEnd.CalendarDate.DateTime;

                    this.SetLPReminderSelectIndex();

                    // Read for every page, also one opened with a date, whose model is new and so
                    // holds no people or place.
                    ECalendarClassLibrary.Model.ScheduleData sdb = ECalendarClassLibrary.Helper.Tools.JsonToObject<ECalendarClassLibrary.Model.ScheduleData>(this.editScheduleModel.data);
                    {
                        if (sdb != null)
                        {
                            if (sdb.peoples != null)
                            {
                                this.txt_peoples.Text = "";
                                persons = new List<ECalendar.Common.Person>();
                                for (int i = 0; i < sdb.peoples.Count; i++)
                                {
                                    // Only names are stored, so each rebuilt person carries just a
                                    // name, with default values for the rest.
                                    ECalendar.Common.Person person = new ECalendar.Common.Person(
                                        sdb.peoples[i].name, new DateTime(), "", null);   
                                    persons.Add(person);
                                    this.txt_peoples.Text += sdb.peoples[i].name;
                                    if (i < sdb.peoples.Count - 1)
                                    {
                                        this.txt_peoples.Text += "，";
                                    }
                                }
                            }
                            else
                            {
                                this.txt_peoples.Text = "点击添加联系人";
                            }
                            if (sdb.place != null)
                            {
                                this.ptb_Address.Text = sdb.place.address;
                            }
                            // An empty stored colour keeps currentColor, so the check mark stays
                            // put.
                            if (!string.IsNullOrEmpty(sdb.color))
                            {
                                currentColor = sdb.color;
                            }
                        }
                        else
                        {
                            this.txt_peoples.Text = "点击添加联系人";
                        }
                        SetColorCheck();
                    }
                }
            }
        }
        /// <summary>
        /// Each known colour puts the check mark over its swatch column; any other value, null
        /// included, leaves the mark where it was.
        /// </summary>
        private void SetColorCheck()
        {
            switch (currentColor)
            {
                case "#5484ed":
                    Grid.SetColumn(img_colorCheck, 0);
                    break;
                case "#46d6db":
                    Grid.SetColumn(img_colorCheck, 2);
                    break;
                case "#51b749":
                    Grid.SetColumn(img_colorCheck, 4);
                    break;
                case "#ffb878":
                    Grid.SetColumn(img_colorCheck, 6);
                    break;
                case "#dc2127":
                    Grid.SetColumn(img_colorCheck, 8);
                    break;
            }
        }

        #region  初始化对话框
        /// <summary>
        /// Picker rows by advance in seconds: 1 at the start time (0), 2 five minutes (300), 3 ten,
        /// 4 thirty, 5 an hour (3600), 6 a day (86400), 7 three days (259200). Row 0 means no
        /// reminder and is also shown for an advance not listed. This must stay the inverse of
        /// SetIsRingAdvance.
        /// </summary>
        private void SetLPReminderSelectIndex()
        {
            int index = 0;
            if (this.editScheduleModel.isRing == 1)
            {
                switch (this.editScheduleModel.advance)
                {
                    case 0:
                        index = 1;
                        break;
                    case 300:
                        index = 2;
                        break;
                    case 600:
                        index = 3;
                        break;
                    case 1800:
                        index = 4;
                        break;
                    case 3600:
                        index = 5;
                        break;
                    case 86400:
                        index = 6;
                        break;
                    case 86400 * 3:
                        index = 7;
                        break;
                }
            }
            this.lp_Reminder.SelectedIndex = index;
        }
        #endregion

        #endregion

        #region 响应处理
        /// <summary>
        /// Inverse of SetLPReminderSelectIndex: row 0 clears isRing and advance, while rows 1-7 set
        /// isRing to 1 with that row's advance in seconds.
        /// </summary>
        private void SetIsRingAdvance()
        {
            this.editScheduleModel.isRing = 1;
            int index = this.lp_Reminder.SelectedIndex;
            switch (index)
            {
                case 0:
                    this.editScheduleModel.isRing = this.editScheduleModel.advance = 0;
                    break;
                case 1:
                    this.editScheduleModel.advance = 0;
                    break;
                case 2:
                    this.editScheduleModel.advance = 300;
                    break;
                case 3:
                    this.editScheduleModel.advance = 600;
                    break;
                case 4:
                    this.editScheduleModel.advance = 1800;
                    break;
                case 5:
                    this.editScheduleModel.advance = 3600;
                    break;
                case 6:
                    this.editScheduleModel.advance = 86400;
                    break;
                case 7:
                    this.editScheduleModel.advance = 86400 * 3;
                    break;
            }
        }
        /// <summary>
        /// cycleWeek packs seven days, 64 for cb1 down to 1 for cb7. The binary string is padded to
        /// seven digits so that chs[0] is the 64 bit: 16 gives "10000", padded to "0010000",
        /// ticking cb3 only. 127, every day, sets the all switch instead of the boxes.
        /// </summary>
        private void SetPopUpCycleDays(int cycleWeek)
        {
            if (cycleWeek == 127)
            {
                this.toggle_all.IsChecked = true;
            }
            else
            {
                string cweek = Convert.ToString(cycleWeek, 2);
                while (cweek.Length < 7)
                {
                    cweek = "0" + cweek;
                }
                char[] chs = cweek.ToCharArray();
                this.cb1.IsChecked = chs[0] == '1';
                this.cb2.IsChecked = chs[1] == '1';
                this.cb3.IsChecked = chs[2] == '1';
                this.cb4.IsChecked = chs[3] == '1';
                this.cb5.IsChecked = chs[4] == '1';
                this.cb6.IsChecked = chs[5] == '1';
                this.cb7.IsChecked = chs[6] == '1';
            }
        }
        /// <summary>
        /// Takes the start date's weekday as a Monday-first index 0-6 (DayOfWeek's Sunday 0 becomes
        /// 6) and returns the cycleWeek bit 2^(6-index): Monday 64, Wednesday 16, Sunday 1. These
        /// are the same bits as the popup's boxes.
        /// </summary>
        private int SetDateCycleWeek(bool isSetCycleName = true)
        {
            int dow = (int)datePickerStart.CalendarDate.DateTime.DayOfWeek;
            if (dow == 0)
            {
                dow = 6;
            }
            else
            {
                dow--;
            }
            if (isSetCycleName)
            {
                this.tb_Cycle.Text = ECalendarClassLibrary.Helper.ConstBase.WEEKDAYSCYCLE[dow];
            }
            return (int)Math.Pow(2, 6 - dow);
        }
        /// <summary>
        /// Maps the page's repeat back to the store (4 to 3) and keeps cycleWeek only for the
        /// weekday rule; other rules store 0.
        /// </summary>
        private void Save()
        {
            this.editScheduleModel.cycle = (cycle != 4 ? cycle : 3);
            this.editScheduleModel.cycleWeek = (editScheduleModel.cycle == 3 ? cycleWeek : 0);
            this.editScheduleModel.title = this.txt_Content.Text;
            // A lunar schedule stores lunar start and end parts in the s* and n* columns, while a
            // solar one sets only the start columns. Both also keep the end in data's nDate.
            if (datePickerStart.CalendarDate.isNongli)
            {
                editScheduleModel.isNormal = 0;
                editScheduleModel.syear = datePickerStart.CalendarDate.CnYear;
                editScheduleModel.smonth = datePickerStart.CalendarDate.CnMonth;
                editScheduleModel.sdate = datePickerStart.CalendarDate.CnDay;
                editScheduleModel.nyear = datePickerEnd.CalendarDate.CnYear;
                editScheduleModel.nmonth = datePickerEnd.CalendarDate.CnMonth;
                editScheduleModel.ndate = datePickerEnd.CalendarDate.CnDay;
            }
            else
            {
                editScheduleModel.isNormal = 1;
                this.editScheduleModel.syear = datePickerStart.CalendarDate.DateTime.Year;
                this.editScheduleModel.smonth = datePickerStart.CalendarDate.DateTime.Month;
                this.editScheduleModel.sdate = datePickerStart.CalendarDate.DateTime.Day;
            }
            // The hour and minute come from the time pickers, not from the date pickers' DateTime.
            this.editScheduleModel.shour = this.timePickerStart.Value.Value.Hour;
            this.editScheduleModel.sminute = this.timePickerStart.Value.Value.Minute;
            
            // Also sets isRing, which the change check and the reminder step below read.
            SetIsRingAdvance();
            ECalendarClassLibrary.Model.ScheduleData sd = new ECalendarClassLibrary.Model.ScheduleData()
            {
                color = currentColor,
                place = new ECalendarClassLibrary.Model.Place()
                {
                    address = this.ptb_Address.Text,
                    mapPicPath = ""
                },
                nDate = new ECalendarClassLibrary.Model.NDate()
                {
                    year = datePickerEnd.CalendarDate.isNongli ? datePickerEnd.CalendarDate.CnYear : datePickerEnd.CalendarDate.DateTime.Year,
                    month = datePickerEnd.CalendarDate.isNongli ? datePickerEnd.CalendarDate.CnMonth : datePickerEnd.CalendarDate.DateTime.Month,
                    date = datePickerEnd.CalendarDate.isNongli ? datePickerEnd.CalendarDate.CnDay : datePickerEnd.CalendarDate.DateTime.Day,
                    hour = this.timePickerEnd.Value.Value.Hour,
                    minute = this.timePickerEnd.Value.Value.Minute
                }
            };
            if (persons != null && persons.Count > 0)
            {
                sd.peoples = new List<ECalendarClassLibrary.Model.People>();
                for (int i = 0; i < persons.Count; i++)
                {
                    sd.peoples.Add(new ECalendarClassLibrary.Model.People()
                    {
                        name = persons[i].DisplayName
                    });
                }
            }
            editScheduleModel.data = ECalendarClassLibrary.Helper.Tools.ObjectToJson<ECalendarClassLibrary.Model.ScheduleData>(sd);
            // 判断数据是否发生变化
            if (scheduleModelOld != null && editScheduleModel.title == scheduleModelOld.title 
                && editScheduleModel.isRing == scheduleModelOld.isRing 
                && editScheduleModel.isNormal == scheduleModelOld.isNormal
                && editScheduleModel.syear == scheduleModelOld.syear 
                && editScheduleModel.smonth == scheduleModelOld.smonth
                && editScheduleModel.sdate == scheduleModelOld.sdate 
                && editScheduleModel.shour == scheduleModelOld.shour 
                && editScheduleModel.sminute == scheduleModelOld.sminute 
                && editScheduleModel.advance == scheduleModelOld.advance
                && editScheduleModel.cycle == scheduleModelOld.cycle 
                && editScheduleModel.cycleWeek == scheduleModelOld.cycleWeek
                && editScheduleModel.data == scheduleModelOld.data)
            {
                // Nothing changed: no write and no reminder change.
                return;
            }
            if (editScheduleModel.id == 0)  // 添加操作
            {
                // Set only on insert; an edit keeps the creation stamp.
                editScheduleModel.time = EtouchFun.EtouchTools.ConverDateTimeToJavaMilliSecond(DateTime.Now);
                udContext.Contents.InsertOnSubmit(editScheduleModel);
            }
            else
            {
                // A row that has a server id is flagged edited and marked unsynced; a row without
                // one keeps its add flag.
                if (editScheduleModel.sid != 0)
                {
                    editScheduleModel.flag = (int)ECalendarClassLibrary.Helper.ConstBase.SyncFlag.E;
                    editScheduleModel.isSyn = 0;
                }
            }
            udContext.SubmitChanges();
            {
                // 提醒服务
                if (editScheduleModel.isRing == 1)
                {
                    // Built from today's date at 00:00, with the time of day dropped.
                    ECalendarClassLibrary.Helper.TimerHelper th = new ECalendarClassLibrary.Helper.TimerHelper(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day));
                    ECalendar.Common.ReminderHelper rh = new ECalendar.Common.ReminderHelper();
                    rh.AddSingleReminder(th.CaculateReachTime(editScheduleModel), "", editScheduleModel.isNormal, editScheduleModel.shour, editScheduleModel.sminute);
                }
                else if (scheduleModelOld != null && scheduleModelOld.isRing == 1)
                {
                    // Switched off while editing: the reminder set before goes.
                    ECalendar.Common.ReminderHelper rh = new ECalendar.Common.ReminderHelper();
                    rh.RemoveReminders(editScheduleModel.id);
                }
            }
        }
        #endregion

        #region 事件处理
        /// <summary>
        /// Resetting to the blank row 0 after each pick lets the same rule be picked again. The
        /// reset raises this handler once more, which the check ignores. Row n is cycle n-1.
        /// </summary>
        private void lp_Cycle_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (lp_Cycle.SelectedIndex != 0)
            {
                cycle = lp_Cycle.SelectedIndex - 1;
                // Rules 0-2 are named at once. Rule 3 repeats on the start's weekday. Rule 4 opens
                // the weekday popup, prefilled with the start's weekday when no days are set yet.
                if (cycle < 3)
                {
                    this.tb_Cycle.Text = ECalendarClassLibrary.Helper.Tools.GetCycleName(cycle, datePickerStart.CalendarDate.isNongli, 0);
                }
                else if (cycle == 3)
                {
                    cycleWeek = this.SetDateCycleWeek();
                }
                else
                {
                    if (cycleWeek == 0)
                    {
                        cycleWeek = this.SetDateCycleWeek(false);
                    }
                    SetPopUpCycleDays(cycleWeek);
                    this.TogglePopup();
                }
                lp_Cycle.SelectedIndex = 0;
            }
        }
        private void AppBarAdd_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(this.txt_Content.Text))
            {
                notification = new ECalendar.Common.NotificationHelper();
                notification.CreateToast("还没有输入活动内容哦！", "");
                return;
            }
            // Built the way Save stores them: dates from the date pickers, hours and minutes from
            // the time pickers. Equal start and end pass.
            DateTime dts = new DateTime(this.datePickerStart.CalendarDate.DateTime.Year,
                this.datePickerStart.CalendarDate.DateTime.Month,
                this.datePickerStart.CalendarDate.DateTime.Day,
                this.timePickerStart.Value.Value.Hour,
                this.timePickerStart.Value.Value.Minute, 0);
            DateTime dte = new DateTime(this.datePickerEnd.CalendarDate.DateTime.Year,
                this.datePickerEnd.CalendarDate.DateTime.Month,
                this.datePickerEnd.CalendarDate.DateTime.Day,
                this.timePickerEnd.Value.Value.Hour,
                this.timePickerEnd.Value.Value.Minute, 0);
            if (dts > dte)
            {
                notification = new NotificationHelper();
                notification.CreateToast("开始时间不可以晚于结束时间", "");
                return;
            }
            this.Save();
            txt_Content.Text = "";
            this.NavigationService.GoBack();
        }
        private void AppBarCancel_Click(object sender, EventArgs e)
        {
            txt_Content.Text = "";
            this.NavigationService.GoBack();
        }
        private void CycleChanged(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Tapping the repeat text opens the list picker, whose handler does the choosing.
            lp_Cycle.Open();
        }
        private void datePickerStart_ValueChanged(object sender, ECalendar.Common.CalendarDateValueChangedEventArgs e)
        {
            // A new start date moves the end to the same date in the same calendar.
            this.datePickerEnd.CalendarDate = new CalendarDateItem(e.NewDate.isNongli) { DateTime = e.NewDate.DateTime };
            this.lp_Cycle.ItemsSource = e.NewDate.isNongli ? nlCycleSource : glCycleSource;
            // Lunar dates offer only rules 0-2, so a stored cycle above 2 drops to 0, no repeat.
            if (e.NewDate.isNongli && editScheduleModel.cycle > 2)
            {
                cycle = 0;
            }
            tb_Cycle.Text = ECalendarClassLibrary.Helper.Tools.GetCycleName(cycle, e.NewDate.isNongli, cycleWeek);
            // The weekday rule follows the new start's weekday.
            if (cycle == 3)
            {
                cycleWeek = this.SetDateCycleWeek();
            }
        }
        private void timePickerStart_ValueChanged(object sender, Microsoft.Phone.Controls.DateTimeValueChangedEventArgs e)
        {
            // The end time stays one hour after the start.
            timePickerEnd.Value = e.NewDateTime.Value.AddHours(1);
            // The end date follows the start date, a day later when the hour added passes midnight.
            this.datePickerEnd.CalendarDate.DateTime = this.datePickerStart.CalendarDate.DateTime.AddDays(e.NewDateTime.Value.Hour == 23 ? 1 : 0);
            this.datePickerEnd.Content = datePickerEnd.CalendarDate.ValueString;
        }
        private void datePickerEnd_ValueChanged(object sender, ECalendar.Common.CalendarDateValueChangedEventArgs e)
        {
            // Switching the end between lunar and solar switches the start too, so both dates use
            // one calendar.
            this.datePickerStart.CalendarDate.isNongli = e.NewDate.isNongli;
            this.datePickerStart.Content = datePickerStart.CalendarDate.ValueString;
            this.lp_Cycle.ItemsSource = e.NewDate.isNongli ? nlCycleSource : glCycleSource;
            if (e.NewDate.isNongli && editScheduleModel.cycle > 2)
            {
                cycle = 0;
            }
            tb_Cycle.Text = ECalendarClassLibrary.Helper.Tools.GetCycleName(cycle, e.NewDate.isNongli, cycleWeek);
        }
        private void ToggleSwitch_Toggle(object sender, System.Windows.RoutedEventArgs e)
        {
            // An IsChecked of null reads as false, clearing every box.
            bool isChecked = Convert.ToBoolean((sender as Microsoft.Phone.Controls.ToggleSwitch).IsChecked);
            this.cb1.IsChecked = this.cb2.IsChecked = this.cb3.IsChecked = this.cb4.IsChecked = this.cb5.IsChecked = this.cb6.IsChecked = this.cb7.IsChecked = isChecked;
        }
        /// <summary>
        /// Rebuilds cycleWeek from the boxes: cb1 and cb5 give 64 + 4 = 68. No box means no repeat
        /// (cycle 0), and all seven, 127, shows the every-day text. Otherwise cycle keeps the 4 set
        /// when the popup opened.
        /// </summary>
        private void AppBar_Click_OK(object sender, EventArgs e)
        {
            this.TogglePopup();
            List<string> list = new List<string>();
            cycleWeek = 0;
            if (Convert.ToBoolean(cb1.IsChecked))
            {
                list.Add(ECalendarClassLibrary.Helper.ConstBase.WEEKDAYSCYCLE[0]);
                cycleWeek += 64;
            }
            if (Convert.ToBoolean(cb2.IsChecked))
            {
                list.Add(ECalendarClassLibrary.Helper.ConstBase.WEEKDAYSCYCLE[1]);
                cycleWeek += 32;
            }
            if (Convert.ToBoolean(cb3.IsChecked))
            {
                list.Add(ECalendarClassLibrary.Helper.ConstBase.WEEKDAYSCYCLE[2]);
                cycleWeek += 16;
            }
            if (Convert.ToBoolean(cb4.IsChecked))
            {
                list.Add(ECalendarClassLibrary.Helper.ConstBase.WEEKDAYSCYCLE[3]);
                cycleWeek += 8;
            }
            if (Convert.ToBoolean(cb5.IsChecked))
            {
                list.Add(ECalendarClassLibrary.Helper.ConstBase.WEEKDAYSCYCLE[4]);
                cycleWeek += 4;
            }
            if (Convert.ToBoolean(cb6.IsChecked))
            {
                list.Add(ECalendarClassLibrary.Helper.ConstBase.WEEKDAYSCYCLE[5]);
                cycleWeek += 2;
            }
            if (Convert.ToBoolean(cb7.IsChecked))
            {
                list.Add(ECalendarClassLibrary.Helper.ConstBase.WEEKDAYSCYCLE[6]);
                cycleWeek += 1;
            }
            if (cycleWeek == 0)
            {
                tb_Cycle.Text = "不重复";
                cycle = 0;
                return;
            }
            if (cycleWeek == 127)
            {
                tb_Cycle.Text = "每天";
                return;
            }
            tb_Cycle.Text = String.Join(",", list);
        }
        private void AppBar_Click_Cancel(object sender, EventArgs e)
        {
            this.TogglePopup();
        }
        private void TogglePopup()
        {
            // The weekday popup brings its own app bar (OK, cancel); closing it gives the editor's
            // back. HideWeekDaysSB fades the days out and ends by closing the popup, so it is
            // stopped before the popup opens again.
            if (this.popup_WeekDays.IsOpen)
            {
                this.HideWeekDaysSB.Begin();
                this.ApplicationBar = (Microsoft.Phone.Shell.IApplicationBar)this.Resources["EditAppBar"];
            }
            else
            {
                this.HideWeekDaysSB.Stop();
                this.popup_WeekDays.IsOpen = true;
                this.ShowWeekDaysSB.Begin();
                this.ApplicationBar = (Microsoft.Phone.Shell.IApplicationBar)this.Resources["WeekDaysAppBar"];
            }
        }

        private void AddContacts_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // 在导航之前，将自身的响应事件先取消
            var OnNavigatedToHandler = new NavigatedEventHandler(NavigationService_Navigated);
            {
                // Removed before adding, so repeated taps never hook the handler twice.
                NavigationService.Navigated -= OnNavigatedToHandler;
                NavigationService.Navigated += OnNavigatedToHandler;
            }
            this.NavigationService.Navigate(new Uri("/View/More/ContactsChooseView.xaml?mode=multiple", UriKind.Relative));
        }
        private void NavigationService_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Needed for this one navigation only.
            NavigationService.Navigated -= NavigationService_Navigated;
            ECalendar.View.More.ContactsChooseView contacts = e.Content as ECalendar.View.More.ContactsChooseView;
            // Only the contacts page gets the DataBack handler; any other landing just unhooks.
            if (contacts != null)
            {
                contacts.DataBack += new EventHandler<ECalendar.View.More.ContactsChooseEventArgs>(contacts_DataBack);
            }
        }
        private void contacts_DataBack(object sender, ECalendar.View.More.ContactsChooseEventArgs e)
        {
            // Replaces the attached contacts; an empty pick means Save stores none.
            persons = e.list;
            if (e.list.Count > 0)
            {
                List<string> list = new List<string>();
                for (int i = 0; i < e.list.Count; i++)
                    list.Add(e.list[i].DisplayName);
                this.txt_peoples.Text = String.Join(",", list);
            }
        }
        private void ListBoxItem_Tap_1(object sender, System.Windows.Input.GestureEventArgs e)
        {
            ListBoxItem item = sender as ListBoxItem;
            // The item's Tag holds the colour string that SetColorCheck matches.
            currentColor = item.Tag.ToString();
            this.SetColorCheck();
        }
        private void ptb_Content_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // The hint overlays the empty box. It hides on focus and shows again on leaving only
            // when nothing was typed.
            txt_contentHint.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void ptb_Content_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(txt_Content.Text))
            {
                txt_contentHint.Visibility = System.Windows.Visibility.Visible;
            }
        }
        #endregion
    }
}

