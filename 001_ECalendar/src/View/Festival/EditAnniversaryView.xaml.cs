/*
 * Edits an existing anniversary entry in the local user database, or creates a new one, on a phone
 * page. On arrival, the query string can carry the id of an existing item and a date. InitPage
 * loads the item, or builds a new one, into the text box, the date and time pickers, the repeat
 * label, the reminder picker, the people label and the address field. Repeat choices go through
 * lp_Cycle and, for custom weekdays, through a popup whose checkboxes form a seven-bit mask.
 * Contacts come back from the chooser page through its DataBack event. Save writes the controls
 * back into the item, skips the write when nothing differs from the snapshot taken on load,
 * submits, and then adds or removes the reminder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using ECalendar.Common;
using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.Model;
using EtouchFun;
namespace ECalendar.View.Festival
{
    public partial class EditAnniversary : PhoneApplicationPage
    {
        UserDataContext udContext = ECalendarClassLibrary.Helper.InstanceHelper.GetUserDataContext();
        
        /// <summary>
        /// The item being edited. It stays null until InitPage runs, and that is how OnNavigatedTo
        /// tells a first arrival from a return from the contact chooser.
        /// </summary>
        private ContentItem editFestModel;
        /// <summary>
        /// Copy of the stored fields, taken when an existing item loads; Save compares against it
        /// to skip unchanged saves. It stays null for a new item, so a new item is always written.
        /// </summary>
        private ContentItem festModelOld;
        /// <summary>
        /// Date built by InitPage for a stored item and handed to datePicker.
        /// </summary>
        private CalendarDateItem cdi;
        /// <summary>
        /// Id from the query string; 0 means a new item.
        /// </summary>
        private int currentId;
        /// <summary>
        /// Reminder state at load. Save uses it to remove reminders when ringing has been turned
        /// off.
        /// </summary>
        private int isRing_old;

        /// <summary>
        /// People picked for the entry. It is rebuilt from the stored data or replaced by the
        /// contact chooser, and only display names are saved.
        /// </summary>
        List<Person> persons;
        /// <summary>
        /// Raw "date" query value. When it is set, InitPage leaves the date picker and the repeat
        /// label as OnNavigatedTo set them.
        /// </summary>
        string dateStr;
        /// <summary>
        /// Page-side repeat code, equal to the picker index minus one: 0-2 as stored, 3 for weekly
        /// on the picked date's weekday, and 4 for custom weekdays. Both 3 and 4 are stored as
        /// cycle 3.
        /// </summary>
        int cycle;
        /// <summary>
        /// Weekday mask, with bit 64 for Monday down to 1 for Sunday (see SetDateCycleWeek); 127
        /// means every day.
        /// </summary>
        int cycleWeek;
        #region old
        /// <summary>
        /// Repeat choices for a lunar date: a blank slot at index 0, then cycles 0-2.
        /// </summary>
        string[] nlCycleSource = new string[] { "", ConstBase.GLCYCLESOURCE[0], 
            ConstBase.GLCYCLESOURCE[1], ConstBase.GLCYCLESOURCE[2] };

        /// <summary>
        /// Repeat choices for a solar date: a blank slot, then cycles 0-4. The blank slot lets
        /// lp_Cycle_SelectionChanged reset the picker to index 0 after each choice.
        /// </summary>
        string[] glCycleSource = new string[] { "", ConstBase.GLCYCLESOURCE[0], 
            ConstBase.GLCYCLESOURCE[1], ConstBase.GLCYCLESOURCE[2], ConstBase.GLCYCLESOURCE[3], 
            ConstBase.GLCYCLESOURCE[4] };

        public EditAnniversary()
        {
            InitializeComponent();
            // Picker indexes follow the advance table in SetLPReminderSelectIndex and
            // SetIsRingAdvance.
            lp_Reminder.ItemsSource = ConstBase.REMINDESOURCEBA;
            // The page resources hold the editor's app bar and the weekday popup's (TogglePopup).
            ApplicationBar = (Microsoft.Phone.Shell.IApplicationBar)Resources["EditAppBar"];
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Paired with onPageEnd in OnNavigatedFrom.
            UmengSDK.UmengAnalytics.onPageStart(this.GetType().ToString());
            // As in EditBirthdayView: the "date" value is applied only on a fresh navigation, and
            // InitPage runs once, so the picks made in the contact chooser are kept.
            if (e.NavigationMode == NavigationMode.New)
            {
                if (this.NavigationContext.QueryString.TryGetValue("date", out dateStr))
                {
                    // "year-month-day"; the time is 10:00, as for a new entry.
                    string[] ds = dateStr.Split('-');
                    // Convert.ToInt32 and the index reads need three numeric parts.
                    datePicker.CalendarDate.DateTime = new DateTime(Convert.ToInt32(ds[0]), Convert.ToInt32(ds[1]), Convert.ToInt32(ds[2]), 10, 0, 0);
                    datePicker.Content = datePicker.CalendarDate.ValueString;
                    // InitPage skips the stored date and repeat for a given day; the day is a new
                    // solar anniversary with the default yearly repeat (cycle 1).
                    lp_Cycle.ItemsSource = glCycleSource;
                    tb_Cycle.Text = Tools.GetCycleName(1, false, 0);
                }
            }
            // A return from the contact chooser finds editFestModel already set, so the page is
            // not reloaded over the user's edits.
            if (editFestModel == null)
            {
                string id;
                if (this.NavigationContext.QueryString.TryGetValue("id", out id))
                {
                    // A missing id leaves currentId at 0, which makes InitPage build a new item.
                    currentId = Convert.ToInt32(id);
                }
                InitPage();
            }
        }
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            UmengSDK.UmengAnalytics.onPageEnd(this.GetType().ToString());
        }

        void InitPage()
        {
            if (currentId != 0)
            {
                // The item comes from the data context, so the field changes Save makes on it are
                // what SubmitChanges writes.
                editFestModel = udContext.Contents.FirstOrDefault(f => f.id == currentId);
                // Only the fields that Save compares are copied; id, sid, flag and note are left
                // out.
                festModelOld = new ContentItem
                    {
                        title = editFestModel.title,
                        isRing = editFestModel.isRing,
                        isNormal = editFestModel.isNormal,
                        syear = editFestModel.syear,
                        smonth = editFestModel.smonth,
                        sdate = editFestModel.sdate,
                        shour = editFestModel.shour,
                        sminute = editFestModel.sminute,
                        advance = editFestModel.advance,
                        cycle = editFestModel.cycle,
                        cycleWeek = editFestModel.cycleWeek,
                        data = editFestModel.data
                    };
            }
            else
            {
                // A new entry is today at 10:00, solar, repeating yearly, with the reminder on.
                // Its id stays 0, which Save treats as an insert.
                if (currentId == 0 || editFestModel == null)
                    editFestModel = new ContentItem
                    {
                        catId = ConstBase.CatIdAnniversary,
                        syear = DateTime.Now.Year,
                        sdate = DateTime.Now.Day,
                        smonth = DateTime.Now.Month,
                        shour = 10,
                        cycle = 1,
                        flag = (int)ConstBase.SyncFlag.A,
                        isNormal = 1,
                        lineType = (int)ConstBase.ContentType.FESTIVAL,
                        isRing = 1
                    };
            }
            // Stored cycle 3 opens as page cycle 4 (custom weekdays), so a later date change in
            // datePicker_ValueChanged keeps the stored mask instead of replacing it with the new
            // date's weekday.
            cycle = editFestModel.cycle == 3 ? 4 : editFestModel.cycle;
            cycleWeek = editFestModel.cycleWeek;
            isRing_old = editFestModel.isRing;
            // Title and note are shown as one text, separated by a space. Save writes the whole
            // text to title and clears note, so an old note merges into the title.
            txt_Content.Text = editFestModel.title + (string.IsNullOrEmpty(editFestModel.note) ? "" : " " + editFestModel.note);
            if (string.IsNullOrEmpty(txt_Content.Text))
                txt_contentHint.Visibility = Visibility.Visible;
            else
                txt_contentHint.Visibility = Visibility.Collapsed;
            // With a "date" query value, the picker, the repeat source and the label were already
            // set in OnNavigatedTo.
            if (string.IsNullOrEmpty(dateStr))
            {
                if (editFestModel.isNormal == 0)
                {
                    lp_Cycle.ItemsSource = nlCycleSource;
                    CnNongLiManager cn = new CnNongLiManager();
                    cdi = new CalendarDateItem(true);
                    // The stored lunar month carries no leap flag, so it is the ordinary month,
                    // as TimerHelper reads it.
                    int[] ss = cn.nongliToGongli(editFestModel.syear, editFestModel.smonth, editFestModel.sdate, false);
                    cdi.DateTime = new DateTime(ss[0], ss[1], ss[2], editFestModel.shour, editFestModel.sminute, 0);
                }
                else
                {
                    lp_Cycle.ItemsSource = glCycleSource;
                    cdi = new CalendarDateItem(false);
                    cdi.DateTime = new DateTime(editFestModel.syear, editFestModel.smonth, editFestModel.sdate, editFestModel.shour, editFestModel.sminute, 0);
                }
                datePicker.CalendarDate = cdi;
                // The label uses the stored cycle, before the 3-to-4 mapping.
                tb_Cycle.Text = Tools.GetCycleName(editFestModel.cycle, cdi.isNongli, editFestModel.cycleWeek);
            }

            // The time picker starts from the date picker's time: the stored hour and minute, or
            // 10:00 for a date from the query.
            timePicker.Value = datePicker.CalendarDate.DateTime;

            #region Reminder

            SetLPReminderSelectIndex();

            #endregion

            #region Others

            // The stored data is JSON. When this gives null, the people label shows the
            // add-contacts hint.
            var festivalData = Tools.JsonToObject<AnniversaryData>(editFestModel.data);
            if (festivalData != null)
            {
                if (festivalData.peoples != null)
                {
                    txt_peoples.Text = "";
                    persons = new List<Person>();
                    for (int i = 0; i < festivalData.peoples.Count; i++)
                    {
                        // Only names are stored, so the rebuilt Person has a default date and an
                        // empty third value.
                        var p = new Person(festivalData.peoples[i].name, default(DateTime), "");
                        persons.Add(p);
                        txt_peoples.Text += festivalData.peoples[i].name;
                        // Names are joined with a full-width comma here, while contacts_DataBack
                        // joins them with an ASCII comma.
                        if (i < festivalData.peoples.Count - 1)
                            txt_peoples.Text += "，";
                    }
                }
                else
                {
                    txt_peoples.Text = "点击添加联系人";
                }
                if (festivalData.place != null)
                {
                    txt_Address.Text = festivalData.place.address;
                }
            }
            else
            {
                txt_peoples.Text = "点击添加联系人";
            }

            #endregion
        }

        /// <summary>
        /// Maps the stored advance, in seconds, to a reminder picker index. An advance of 0 (at the
        /// time itself) gives index 1, and 1, 2, 3, 7, 15 and 30 days give indexes 2-7. Ringing
        /// off, or any other advance, gives 0. Example: 604800 = 7 × 86400 gives index 5.
        /// </summary>
        void SetLPReminderSelectIndex()
        {
            int ind = 0;
            if (editFestModel.isRing == 1)
            {
                switch (editFestModel.advance)
                {
                    case 0:
                        ind = 1;
                        break;
                    case 86400:
                        ind = 2;
                        break;
                    case 172800:
                        ind = 3;
                        break;
                    case 259200:
                        ind = 4;
                        break;
                    case 604800:
                        ind = 5;
                        break;
                    case 1296000:
                        ind = 6;
                        break;
                    case 2592000:
                        ind = 7;
                        break;
                }
            }
            lp_Reminder.SelectedIndex = ind;
        }

        /// <summary>
        /// Inverse of SetLPReminderSelectIndex. Index 0 turns ringing off with advance 0, and
        /// indexes 1-7 turn it on with the matching advance in seconds. An index outside 0-7 leaves
        /// both fields as they were.
        /// </summary>
        void SetIsRingAdvance()
        {
            int ind = lp_Reminder.SelectedIndex;
            switch (ind)
            {
                case 0:
                    editFestModel.isRing = editFestModel.advance = 0;
                    break;

                case 1:
                    editFestModel.isRing = 1;
                    editFestModel.advance = 0;
                    break;

                case 2:
                    editFestModel.isRing = 1;
                    editFestModel.advance = 86400;
                    break;

                case 3:
                    editFestModel.isRing = 1;
                    editFestModel.advance = 172800;
                    break;

                case 4:
                    editFestModel.isRing = 1;
                    editFestModel.advance = 259200;
                    break;

                case 5:
                    editFestModel.isRing = 1;
                    editFestModel.advance = 604800;
                    break;

                case 6:
                    editFestModel.isRing = 1;
                    editFestModel.advance = 1296000;
                    break;

                case 7:
                    editFestModel.isRing = 1;
                    editFestModel.advance = 2592000;
                    break;
            }
        }

        /// <summary>
        /// Loads a weekday mask into the popup. For 127 it only sets toggle_all. Otherwise the mask
        /// is written as seven binary digits, the leftmost for cb1 (64). Example: 5 becomes "101",
        /// padded to "0000101", which checks cb5 and cb7.
        /// </summary>
        void SetPopUpCycleDays(int cycleWeek)
        {
            if (cycleWeek == 127)
            {
                toggle_all.IsChecked = true;
                return;
            }
            string cycleBinary = Convert.ToString(cycleWeek, 2);//convert to binary string
            while (cycleBinary.Length < 7)
                cycleBinary = "0" + cycleBinary;
            char[] weekDays = cycleBinary.ToCharArray();
            cb1.IsChecked = weekDays[0] == '1';
            cb2.IsChecked = weekDays[1] == '1';
            cb3.IsChecked = weekDays[2] == '1';
            cb4.IsChecked = weekDays[3] == '1';
            cb5.IsChecked = weekDays[4] == '1';
            cb6.IsChecked = weekDays[5] == '1';
            cb7.IsChecked = weekDays[6] == '1';
        }

        /// <summary>
        /// Gives the mask bit for the picked date's weekday. DayOfWeek counts from Sunday = 0, so
        /// it is shifted to Monday = 0 through Sunday = 6, and the bit is 2^(6 - week). Example: a
        /// Wednesday is 3, shifted to 2, giving 16, the bit of cb3. With isSetCycleName, the repeat
        /// label shows that weekday's name.
        /// </summary>
        int SetDateCycleWeek(bool isSetCycleName = true)
        {
            int week = (int)datePicker.CalendarDate.DateTime.DayOfWeek;
            if (week == 0)
                week = 6;
            else
                week--;
            if (isSetCycleName)
                tb_Cycle.Text = ConstBase.WEEKDAYSCYCLE[week];
            return (int)Math.Pow(2, 6 - week);
        }
        #endregion

        #region Click Events
        void Save()
        {
            // Page cycle 4 (custom weekdays) is stored as 3, like page cycle 3. The mask is kept
            // only for stored cycle 3 and is 0 otherwise.
            editFestModel.cycle = cycle == 4 ? 3 : cycle;
            editFestModel.cycleWeek = editFestModel.cycle == 3 ? cycleWeek : 0;
            editFestModel.title = txt_Content.Text;
            // The note was shown inside the text box and is now part of title, so it is cleared.
            if (!string.IsNullOrEmpty(editFestModel.note))
            {
                editFestModel.note = "";
            }
            // Lunar dates are stored as lunar year, month and day with isNormal 0; InitPage
            // converts them back to solar for the picker.
            if (datePicker.CalendarDate.isNongli)
            {
                editFestModel.isNormal = 0;
                editFestModel.syear = datePicker.CalendarDate.CnYear;
                editFestModel.smonth = datePicker.CalendarDate.CnMonth;
                editFestModel.sdate = datePicker.CalendarDate.CnDay;
            }
            else
            {
                editFestModel.isNormal = 1;
                editFestModel.syear = datePicker.CalendarDate.DateTime.Year;
                editFestModel.smonth = datePicker.CalendarDate.DateTime.Month;
                editFestModel.sdate = datePicker.CalendarDate.DateTime.Day;
            }
            // Hour and minute come from the time picker, not from the date picker's DateTime.
            editFestModel.shour = timePicker.Value.Value.Hour;
            editFestModel.sminute = timePicker.Value.Value.Minute;

            SetIsRingAdvance();

            // Data is rebuilt from the controls on every save: the address always, and people only
            // when there are any.
            var data = new AnniversaryData();
            data.place = new Place
            {
                address = txt_Address.Text,
                mapPicPath = ""
            };

            if (persons != null && persons.Count > 0)
            {

                data.peoples = new List<People>();
                for (int i = 0; i < persons.Count; i++)
                {
                    data.peoples.Add(new People { name = persons[i].DisplayName });
                }
            }
            editFestModel.data = Tools.ObjectToJson<AnniversaryData>(data);

            // For an unchanged existing item, nothing is submitted and the reminder block below
            // does not run. data is compared as JSON text, so any difference in the serialized
            // text counts as a change.
            if ((festModelOld != null && editFestModel.title == festModelOld.title && editFestModel.isRing == festModelOld.isRing && editFestModel.isNormal == festModelOld.isNormal && editFestModel.syear == festModelOld.syear && editFestModel.smonth == festModelOld.smonth && editFestModel.sdate == festModelOld.sdate && editFestModel.shour == festModelOld.shour && editFestModel.sminute == festModelOld.sminute && editFestModel.advance == festModelOld.advance && editFestModel.cycle == festModelOld.cycle && editFestModel.cycleWeek == festModelOld.cycleWeek && editFestModel.data == festModelOld.data))
            {
                // nothing changed
                return;
            }

            // An id of 0 means the item is not in the database yet, so its creation time is set
            // and it is queued for insert.
            if (editFestModel.id == 0)
            {
                editFestModel.time = EtouchFun.EtouchTools.ConverDateTimeToJavaMilliSecond(DateTime.Now);
                udContext.Contents.InsertOnSubmit(editFestModel);
            }
            else
            {
                //if this item is synchoronized
                if (editFestModel.sid != 0)
                {
                    // A synced item is marked with flag E and isSyn 0 for the sync. An item with
                    // sid 0 keeps its flag, such as A for a new one.
                    editFestModel.flag = (int)ConstBase.SyncFlag.E;
                    editFestModel.isSyn = 0;
                }
            }

            // Writes the insert, or the changed fields of the tracked item.
            udContext.SubmitChanges();

            #region Reminder
            // TimerHelper is given today at midnight as its base. CaculateReachTime gives the date
            // handed to AddSingleReminder, along with the stored hour and minute.
            if (editFestModel.isRing == 1)
            {
                TimerHelper timerHelper = new TimerHelper(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day));
                ReminderHelper rh = new ReminderHelper();
                rh.AddSingleReminder(timerHelper.CaculateReachTime(editFestModel), "", editFestModel.isNormal,
                    editFestModel.shour, editFestModel.sminute);
            }
            else if (isRing_old == 1)
            {
                // Ringing was on at load and is now off, so the item's reminders are removed by
                // id.
                ReminderHelper rh = new ReminderHelper();
                rh.RemoveReminders(editFestModel.id);
            }
            #endregion
        }

        private void AppBarAdd_Click(object sender, EventArgs e)
        {
            // An empty text shows a toast and keeps the page open; nothing is saved.
            if (string.IsNullOrEmpty(txt_Content.Text))
            {
                NotificationHelper notify = new NotificationHelper();
                notify.CreateToast("请填写纪念内容...", "");
                return;
            }
            Save();

            txt_Content.Text = "";
            this.NavigationService.GoBack();
        }
        private void AppBarCancel_Click(object sender, EventArgs e)
        {
            // Leaves the page without calling Save.
            txt_Content.Text = "";
            this.NavigationService.GoBack();
        }

        private void lp_Cycle_SelectionChanged(object sender,
                                              SelectionChangedEventArgs e)
        {
            //当控件类型为ListPicker时添加以下事件
            if (lp_Cycle.SelectedIndex != 0)
            {
                // Index 0 is the blank slot, so index n is cycle n - 1. Example: on a solar date,
                // index 4 gives cycle 3, weekly on the date's weekday.
                cycle = lp_Cycle.SelectedIndex - 1;
                if (cycle < 3)
                {
                    tb_Cycle.Text = Tools.GetCycleName(cycle, datePicker.CalendarDate.isNongli, 0);
                }
                else if (cycle == 3)
                {
                    // Weekly: the mask becomes the single bit of the picked date's weekday, and
                    // the label becomes that weekday's name.
                    cycleWeek = SetDateCycleWeek();
                }
                else
                {
                    // Custom weekdays: with no mask yet, the popup starts with the date's weekday
                    // checked. The label is left for AppBar_Click_OK to set.
                    if (cycleWeek == 0)
                        cycleWeek = SetDateCycleWeek(false);
                    SetPopUpCycleDays(cycleWeek);
                    TogglePopup();
                }
                // Resetting to the blank slot lets the same choice fire again. The nested
                // SelectionChanged sees index 0 and does nothing.
                lp_Cycle.SelectedIndex = 0;
            }
        }

        private void CycleChanged(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Tapping the repeat row opens the picker, which works as a menu.
            lp_Cycle.Open();
        }

        private void ToggleSwitch_Toggle(object sender, RoutedEventArgs e)
        {
            // Checks or clears all seven weekday boxes together.
            bool isChecked = (sender as ToggleSwitch).IsChecked == true;
            cb1.IsChecked = cb2.IsChecked = cb3.IsChecked = cb4.IsChecked = cb5.IsChecked = cb6.IsChecked = cb7.IsChecked = isChecked;
        }

        private void AppBar_Click_OK(object sender, EventArgs e)
        {
            // The popup is closed first, then the mask is rebuilt from the boxes, cb1 = 64 down to
            // cb7 = 1. Example: cb1, cb3 and cb5 give 64 + 16 + 4 = 84.
            TogglePopup();
            List<string> cycleList = new List<string>();
            cycleWeek = 0;
            if (cb1.IsChecked == true)
            {
                cycleList.Add(ConstBase.WEEKDAYSCYCLE[0]);
                cycleWeek += 64;
            }

            if (cb2.IsChecked == true)
            {
                cycleList.Add(ConstBase.WEEKDAYSCYCLE[1]);
                cycleWeek += 32;
            }

            if (cb3.IsChecked == true)
            {
                cycleList.Add(ConstBase.WEEKDAYSCYCLE[2]);
                cycleWeek += 16;
            }

            if (cb4.IsChecked == true)
            {
                cycleList.Add(ConstBase.WEEKDAYSCYCLE[3]);
                cycleWeek += 8;
            }

            if (cb5.IsChecked == true)
            {
                cycleList.Add(ConstBase.WEEKDAYSCYCLE[4]);
                cycleWeek += 4;
            }

            if (cb6.IsChecked == true)
            {
                cycleList.Add(ConstBase.WEEKDAYSCYCLE[5]);
                cycleWeek += 2;
            }

            if (cb7.IsChecked == true)
            {
                cycleList.Add(ConstBase.WEEKDAYSCYCLE[6]);
                cycleWeek++;
            }

            // No day picked means no repeat. 127 (every day) keeps cycle 4, so it is stored as
            // cycle 3 with mask 127.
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
                tb_Cycle.Text = string.Join(",", cycleList);
            }
        }

        private void AppBar_Click_Cancel(object sender, EventArgs e)
        {
            // Closes the popup without reading the boxes. cycle is already 4 from
            // lp_Cycle_SelectionChanged, and the mask stays as it was before the popup opened.
            TogglePopup();
        }

        void TogglePopup()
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
        #endregion

        private void AddContacts_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Removing before adding keeps a single subscription, however often the row is tapped.
            this.NavigationService.Navigated -= new NavigatedEventHandler(NavigationService_Navigated);
            this.NavigationService.Navigated += new NavigatedEventHandler(NavigationService_Navigated);
            // The chooser opens in multiple-selection mode. On the way back, OnNavigatedTo finds
            // editFestModel set and keeps the edits.
            this.NavigationService.Navigate(new Uri("/View/More/ContactsChooseView.xaml?mode=multiple", UriKind.Relative));
        }

        void NavigationService_Navigated(object sender, NavigationEventArgs e)
        {
            // Needed only for the navigation to the chooser; unhooked so the shared service lets
            // go of this page.
            this.NavigationService.Navigated -= new NavigatedEventHandler(NavigationService_Navigated);
            View.More.ContactsChooseView contacts = e.Content as View.More.ContactsChooseView;
            if (contacts != null)
            {
                // The chooser reports the picked contacts through DataBack, which
                // contacts_DataBack handles.
                contacts.DataBack += new EventHandler<View.More.ContactsChooseEventArgs>(contacts_DataBack);
            }
        }

        void contacts_DataBack(object sender, View.More.ContactsChooseEventArgs e)
        {
            // An empty selection replaces persons too, so Save then stores no people and the
            // label shows the hint again.
            persons = e.list;
            if (e.list.Count > 0)
            {
                List<string> names = new List<string>();
                for (int i = 0; i < e.list.Count; i++)
                {
                    names.Add(e.list[i].DisplayName);
                }

                txt_peoples.Text = string.Join(",", names);
            }
            else
            {
                txt_peoples.Text = "点击添加联系人";
            }
        }

        private void datePicker_ValueChanged(object sender, CalendarDateValueChangedEventArgs e)
        {
            // The repeat choices follow the calendar of the new date.
            lp_Cycle.ItemsSource = e.NewDate.isNongli ? nlCycleSource : glCycleSource;
            // A lunar date allows only cycles 0-2, so the page's weekly choice falls back to no
            // repeat.
            if (e.NewDate.isNongli && cycle > 2)
                cycle = 0;
            tb_Cycle.Text = Tools.GetCycleName(cycle, e.NewDate.isNongli, cycleWeek);
            if (cycle == 3)
            {
                // Weekly on the date's weekday follows the new date, so the mask and label are
                // replaced by its weekday. Custom weekdays (4) keep their mask.
                cycleWeek = SetDateCycleWeek();
            }
        }

        private void txt_Content_GotFocus(object sender, RoutedEventArgs e)
        {
            // The hint sits over the text box and is hidden while typing; LostFocus shows it again
            // only when the box is empty.
            txt_contentHint.Visibility = Visibility.Collapsed;
        }

        private void txt_Content_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txt_Content.Text))
                txt_contentHint.Visibility = Visibility.Visible;
        }
    }
}
