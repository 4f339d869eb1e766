/*
 * Edits or creates a birthday entry stored as a ContentItem in the user database, with support for
 * solar and lunar dates. OnNavigatedTo reads an optional "date" and "id" from the query string,
 * then InitPage loads the entry (or builds a default one) into the name, note, date, time and
 * reminder controls. Save copies the controls back into the entry, skips the write when nothing
 * changed against the snapshot, inserts or updates the row, then adds or removes the alarm. It
 * runs from the save button and from the back key when a name is present. A contact chooser page
 * can fill in the name and birthday through its DataBack event.
 */
using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.Model;
using Microsoft.Phone.Controls;
using System;
using System.Windows;
using System.Windows.Navigation;
using System.Data.Linq;
using System.Linq;
using System.ComponentModel;
using ECalendar.Common;
using EtouchFun;
using UmengSDK;
namespace ECalendar.View.Festival
{
    public partial class EditBirthdayView : PhoneApplicationPage
    {
        /// <summary>
        /// Data context shared through InstanceHelper; Save inserts into it and submits changes on
        /// it.
        /// </summary>
        private UserDataContext udContext = InstanceHelper.GetUserDataContext();
        /// <summary>
        /// Entry being edited; it stays null until the first InitPage, which is what keeps a return
        /// from the contact chooser from reloading it.
        /// </summary>
        private ContentItem editFestModel;
        /// <summary>
        /// Snapshot of the loaded entry's editable fields; Save compares against it to skip
        /// unchanged edits. It stays null for new entries, so they are always written.
        /// </summary>
        private ContentItem festModelOld;
        private CalendarDateItem cdi;
        /// <summary>
        /// Id from the query string; 0 means a new entry.
        /// </summary>
        private int currentId;
        /// <summary>
        /// Reminder flag as loaded, so Save knows whether an existing alarm has to be removed when
        /// the reminder is turned off.
        /// </summary>
        private int isRing_old;
        /// <summary>
        /// Optional date from the query string, in year-month-day form; when set, it overrides the
        /// entry's own date in the picker.
        /// </summary>
        private string dateStr;
        public EditBirthdayView()
        {
            InitializeComponent();
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            UmengAnalytics.onPageStart(this.GetType().ToString());
            // The reminder list and the preset date are applied only on a fresh navigation, not
            // when coming back from another page.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
            {
                lp_Reminder.ItemsSource = ConstBase.REMINDESOURCEBA;
                if (this.NavigationContext.QueryString.TryGetValue("date", out dateStr))
                {
                    string[] ds = dateStr.Split('-');
                    // The parts are read in year, month, day order, and the time is fixed at
                    // 10:00.
                    datePicker.CalendarDate.DateTime = new System.DateTime(Convert.ToInt32(ds[0]), Convert.ToInt32(ds[1]), Convert.ToInt32(ds[2]), 10, 0, 0);
                    datePicker.Content = datePicker.CalendarDate.ValueString;
                }
            }
            if (editFestModel == null)
            {
                string id;
                if (this.NavigationContext.QueryString.TryGetValue("id", out id))
                {
                    currentId = Convert.ToInt32(id);
                }
                InitPage();
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            UmengAnalytics.onPageEnd(this.GetType().ToString());
        }
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            //save
            if (!string.IsNullOrEmpty(txt_Name.Text))
                Save();
            base.OnBackKeyPress(e);
        }

        private void InitPage()
        {
            if (currentId != 0)
            {
                // When no row matches the id, editFestModel stays null and the default new entry
                // below is used.
                editFestModel = udContext.Contents.FirstOrDefault(c => c.id == currentId);
                if (editFestModel != null)
                {
                    festModelOld = new ContentItem
                    {
                        title = editFestModel.title,
                        note = editFestModel.note,
                        syear = editFestModel.syear,
                        smonth = editFestModel.smonth,
                        sdate = editFestModel.sdate,
                        shour = editFestModel.shour,
                        sminute = editFestModel.sminute,
                        isNormal = editFestModel.isNormal,
                        isRing = editFestModel.isRing,
                        advance = editFestModel.advance
                    };
                }
            }
            if (currentId == 0 || editFestModel == null)
            {
                // Default new entry: solar birthday, reminder on, dated today at 10:00, with sync
                // flag A.
                editFestModel = new ContentItem()
                {
                    catId = ConstBase.CatIdBirthday,
                    cycle = 1,
                    flag = (int)ConstBase.SyncFlag.A,
                    isNormal = 1,
                    lineType = (int)ConstBase.ContentType.FESTIVAL,
                    isRing = 1,
                    syear = System.DateTime.Now.Year,
                    sdate = System.DateTime.Now.Day,
                    smonth = System.DateTime.Now.Month,
                    shour = 10
                };
            }
            isRing_old = editFestModel.isRing;
            txt_Name.Text = editFestModel.title;
            ptb_Mark.Text = editFestModel.note;

            // When a date came through the query string, the picker already holds it and the
            // entry's date is not applied.
            if (string.IsNullOrEmpty(dateStr))
            {
                if (editFestModel.isNormal == 0)
                {
                    CnNongLiManager nongli = new CnNongLiManager();
                    cdi = new CalendarDateItem(true);
                    // Lunar entries store the lunar year, month and day. The picker needs the
                    // solar date, so the value is converted. The stored month carries no leap
                    // flag, so it is the ordinary month, as TimerHelper reads it.
                    int[] gongli = nongli.nongliToGongli(editFestModel.syear, editFestModel.smonth, editFestModel.sdate, false);
                    // Hour and minute come from the entry, because the lunar conversion only
                    // yields a date.
                    cdi.DateTime = new System.DateTime(gongli[0], gongli[1], gongli[2], editFestModel.shour, editFestModel.sminute, 0);
                }
                else if (editFestModel.isNormal == 1)
                {
                    cdi = new CalendarDateItem(false);
                    cdi.DateTime = new System.DateTime(editFestModel.syear, editFestModel.smonth, editFestModel.sdate, editFestModel.shour, editFestModel.sminute, 0);
                }
                datePicker.CalendarDate = cdi;
            }
            // The time picker takes its hour and minute from whichever date the picker now holds.
            timePicker.Value = datePicker.CalendarDate.DateTime;
            SetLPReminderSelectionIndex();
        }
        /// <summary>
        /// Maps the stored advance, in seconds, to a reminder list index: 0 means no reminder, 1
        /// means on the day, and 2 to 7 mean 1, 2, 3, 7, 15 or 30 days earlier. For example,
        /// advance 172800 (2 × 86400) selects index 3.
        /// </summary>
        private void SetLPReminderSelectionIndex()
        {
            int selectIndex = 0;
            if (editFestModel.isRing == 1)
            {
                switch (editFestModel.advance)
                {
                    case 0: selectIndex = 1; break;
                    case 1 * 60 * 60 * 24: selectIndex = 2; break;
                    case 2 * 60 * 60 * 24: selectIndex = 3; break;
                    case 3 * 60 * 60 * 24: selectIndex = 4; break;
                    case 7 * 60 * 60 * 24: selectIndex = 5; break;
                    case 15 * 60 * 60 * 24: selectIndex = 6; break;
                    case 30 * 60 * 60 * 24: selectIndex = 7; break;
                    // An advance not in this list leaves index 0, the no-reminder entry.
                    default: break;
                }
            }
            // The index is only set when the list has items, since the source is assigned only on
            // a fresh navigation.
            if (lp_Reminder.ItemsSource != null)
            {
                lp_Reminder.SelectedIndex = selectIndex;
            }
        }
        /// <summary>
        /// Inverse of SetLPReminderSelectionIndex: index 0 turns the reminder off, and any other
        /// index keeps it on with the matching advance in seconds. For example, index 5 gives 7 ×
        /// 86400 = 604800.
        /// </summary>
        private void SetIsRingAdvance()
        {
            editFestModel.isRing = 1;
            switch (lp_Reminder.SelectedIndex)
            {
                case 0: editFestModel.isRing = 0; editFestModel.advance = 0; break;
                case 1: editFestModel.advance = 0; break;
                case 2: editFestModel.advance = 1 * 60 * 60 * 24; break;
                case 3: editFestModel.advance = 2 * 60 * 60 * 24; break;
                case 4: editFestModel.advance = 3 * 60 * 60 * 24; break;
                case 5: editFestModel.advance = 7 * 60 * 60 * 24; break;
                case 6: editFestModel.advance = 15 * 60 * 60 * 24; break;
                case 7: editFestModel.advance = 30 * 60 * 60 * 24; break;
                default: break;
            }
        }
        private void Save()
        {
            editFestModel.title = txt_Name.Text;
            editFestModel.note = ptb_Mark.Text;
            // A lunar date is stored as the lunar year, month and day with isNormal 0, and a solar
            // date as calendar values with isNormal 1; InitPage reads them back the same way.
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
            // The time picker must hold a value here, because Value.Value is read directly.
            editFestModel.shour = timePicker.Value.Value.Hour;
            editFestModel.sminute = timePicker.Value.Value.Minute;
            // This runs before the comparison, so a change to the reminder alone still counts as
            // an edit.
            SetIsRingAdvance();
            //没有更改就不更新数据库并且不需要更新闹钟
            if (festModelOld != null
                && (editFestModel.title == festModelOld.title
                && editFestModel.note == festModelOld.note
                && editFestModel.isNormal == festModelOld.isNormal
                && editFestModel.syear == festModelOld.syear
                && editFestModel.smonth == festModelOld.smonth
                && editFestModel.sdate == festModelOld.sdate
                && editFestModel.shour == festModelOld.shour
                && editFestModel.sminute == festModelOld.sminute
                && editFestModel.isRing == festModelOld.isRing
                && editFestModel.advance == festModelOld.advance))
            {
                return;
            }
            //update db
            if (editFestModel.id == 0)
            {
                // Creation time is stored as Java-style milliseconds.
                editFestModel.time = EtouchTools.ConverDateTimeToJavaMilliSecond(System.DateTime.Now);
                udContext.Contents.InsertOnSubmit(editFestModel);
            }
            else
            {
                //update云账户数据条目修改标志
                if (editFestModel.sid != 0)
                {
                    editFestModel.flag = (int)ConstBase.SyncFlag.E;
                    editFestModel.isSyn = 0;
                }
            }
            udContext.SubmitChanges();
            if (editFestModel.isRing == 1)
            {
                // The reach time is worked out from today's date at midnight.
                TimerHelper th = new TimerHelper(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day));
                ReminderHelper rh = new ReminderHelper();
                // This path runs after every saved change while the reminder is on, not only when
                // it was just turned on.
                rh.AddSingleReminder(th.CaculateReachTime(editFestModel), "", editFestModel.isNormal, editFestModel.shour, editFestModel.sminute);
            }
            else
            {
                // The alarm is removed only when the entry had a reminder when the page loaded.
                if (isRing_old == 1)
                {
                    ReminderHelper rh = new ReminderHelper();
                    rh.RemoveReminders(editFestModel.id);
                }
            }
        }
        private void AddUser_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Removing the handler before adding it keeps repeated taps from attaching it more
            // than once.
            NavigationService.Navigated -= NavigationService_Navigated;
            NavigationService.Navigated += NavigationService_Navigated;
            this.NavigationService.Navigate(new Uri("/View/More/ContactsChooseView.xaml?mode=single", UriKind.Relative));
        }
        private void NavigationService_Navigated(object sender, NavigationEventArgs e)
        {
            // Needed only for the navigation to the chooser; unhooked so the shared service lets
            // go of this page.
            NavigationService.Navigated -= NavigationService_Navigated;
            View.More.ContactsChooseView contact = e.Content as View.More.ContactsChooseView;
            if (contact != null)
            {
                // The chooser page reports the picked contacts back through this event.
                contact.DataBack += new EventHandler<View.More.ContactsChooseEventArgs>(contacts_DataBack);
            }
        }
        private void contacts_DataBack(object sender, View.More.ContactsChooseEventArgs e)
        {
            // Only the first contact is used; an empty or null list leaves the fields unchanged.
            if (e.list != null && e.list.Count > 0)
            {
                txt_Name.Text = e.list[0].DisplayName;
                // Birthdays before 1900 fall back to now. An unset birthday held as DateTime's
                // default of year 1 would fail this check.
                datePicker.CalendarDate.DateTime = e.list[0].Birthday >= new DateTime(1900, 1, 1) ? e.list[0].Birthday : DateTime.Now;
                // The button text is refreshed by hand because only the picker's date object was
                // changed.
                datePicker.Content = datePicker.CalendarDate.ValueString;
            }
        }
        /// <summary>
        /// An empty name shows a toast and keeps the page open without saving.
        /// </summary>
        private void AppBarSave_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txt_Name.Text))
            {
                NotificationHelper nh = new NotificationHelper();
                nh.CreateToast("请填写姓名...", "");
                return;
            }
            Save();
            txt_Name.Text = "";
            this.NavigationService.GoBack();
        }
        private void AppBarCancel_Click(object sender, EventArgs e)
        {
            // Leaves without calling Save; the name is cleared before going back.
            txt_Name.Text = "";
            this.NavigationService.GoBack();
        }
    }
}
