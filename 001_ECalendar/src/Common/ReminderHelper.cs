/*
 * Rebuilds the phone's scheduled reminders from the user's stored calendar entries. ResetReminders
 * first clears every Reminder. It then recreates the system set (entries with catId 0 to 999, plus
 * computed floating festivals) when the SystemReminders setting is "On", and always recreates the
 * user set (catId 1000 or above, or negative). Both sets query only entries due later this month
 * or in the next month. Each entry becomes a ContentViewModel via TimerHelper and goes through
 * AddReminders, which names reminders "Z{id}W{catId}L{index}"; RemoveReminders relies on that
 * naming. A limit of 50 reminders is checked before every add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Scheduler;
using EtouchFun;
using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.Model;
using ECalendarClassLibrary.ViewModel;

namespace ECalendar.Common
{
    public class ReminderHelper
    {
        #region 重置指定的提醒
        /// <summary>
        /// Counts every scheduled Reminder on each call and returns false once 50 exist;
        /// AddReminders treats that as the signal to stop adding.
        /// </summary>
        public bool CanAddReminder()
        {
            return ScheduledActionService.GetActions<Reminder>().Count() < 50;
        }

        public void ResetReminders()
        {
            // Clearing everything first (-1) also drops reminders for entries that no longer fall
            // inside the query windows below.
            RemoveReminders(-1);
            string systemReminders;
            // System reminders are added only when the key exists and is exactly "On"; a missing
            // key or any other value skips them, while user reminders are rebuilt regardless.
            if (IsolatedStorageSettings.ApplicationSettings.TryGetValue("SystemReminders", out systemReminders) &&
                systemReminders.Equals("On"))
            {
                AddSystemReminders();
            }
            AddRemindersExceptSys();
        }

        /// <summary>
        /// Schedules one reminder per entry in model.ringTimes, all sharing title, content, link
        /// and recurrence. ringTimes must be non-null because it is enumerated, and title must be
        /// non-null because its Length is read.
        /// </summary>
        private void AddReminders(ContentViewModel model)
        {
            if (!CanAddReminder())
            {
                return;
            }

            Reminder reminder = null;
            // catId 1000 opens the schedule detail page; every other category, including system
            // reminders forced to catId 99, opens the festival detail page.
            var uri = new Uri((model.catId == 1000 ? "/View/Schedule/DetailView.xaml?id=" : "/View/Festival/DetailView.xaml?id=") + model.id, UriKind.Relative);
            int nIndex = 0;
            string strTitle = model.title;
            // Titles over 50 characters become 47 plus "...", exactly 50. The year suffix below is
            // appended after the cut and can push the title past 50.
            if (strTitle.Length > 50)
            {
                strTitle = strTitle.Substring(0, 47) + "...";
            }
            // Birthdays and anniversaries get jiangeYears appended with the matching suffix, so
            // the count appears in the reminder title.
            if (model.catId == ConstBase.CatIdBirthday)
            {
                strTitle += "  " + model.jiangeYears + "周岁";
            }
            else if (model.catId == ConstBase.CatIdAnniversary)
            {
                strTitle += "  " + model.jiangeYears + "周年";
            }
            
            string strContent = String.IsNullOrEmpty(model.content) ? "" : model.content;
            // Content over 256 characters becomes the first 252 plus "...", 255 in total; null
            // content becomes empty.
            if (strContent.Length > 256)
            {
                strContent = strContent.Substring(0, 252) + "...";
            }
            // Example: id 12 with catId 1000 gives "Z12W1000L", and the ring times are named
            // "Z12W1000L0", "Z12W1000L1" and so on.
            string reminderBaseName = String.Format("Z{0}W{1}L", model.id, model.catId);
            foreach (var ringTime in model.ringTimes)
            {
                // Re-checked for each ring time because each successful Add takes one of the 50
                // slots; once full, the remaining times are dropped without notice.
                if (!CanAddReminder())
                {
                    return;
                }

                var remindername = reminderBaseName + nIndex;
                // Names must be unique among scheduled actions, so a reminder with the same name
                // is removed before the new one is added.
                reminder = ScheduledActionService.Find(remindername) as Reminder;
                if (reminder != null)
                {
                    ScheduledActionService.Remove(remindername);
                }
                reminder = new Reminder(remindername);
                reminder.BeginTime = ringTime;
                reminder.Title = strTitle;
                reminder.Content = strContent;
                reminder.NavigationUri = uri;
                // Every ring time of the model gets the same recurrence, derived from the model's
                // cycle.
                reminder.RecurrenceType = ConvertMyCycleToRecurrenceInterval(model.cycle);
                try
                {
                    ScheduledActionService.Add(reminder);
                }
                catch
                {
                   // Any failure from Add abandons this and all later ring times of the model
                   // without reporting; reminders already added stay scheduled.
                   return;
                }
                nIndex++;
            }
        }

        /// <summary>
        /// Unknown cycle codes fall back to None, so such a reminder fires once.
        /// </summary>
        private RecurrenceInterval ConvertMyCycleToRecurrenceInterval(int cycle)
        {
            switch (cycle)
            {
                case 0:
                    return RecurrenceInterval.None;
                case 1:
                    return RecurrenceInterval.Yearly;
                case 2:
                    return RecurrenceInterval.Monthly;
                case 3:
                    return RecurrenceInterval.Weekly;
                case 4:
                    return RecurrenceInterval.Daily;
                default:
                    return RecurrenceInterval.None;
            }
        }
        #endregion 重置指定的提醒

        #region 全部提醒
        /// <summary>
        /// contentID is either an entry id or a selector. -1 removes all reminders. -2 removes all
        /// except system ones, whose names contain "W99L" from catId 99. -3 removes only system
        /// ones. Any other value removes every reminder of that entry, across all ring indexes and
        /// categories. Ids -1 to -3 therefore always act as selectors.
        /// </summary>
        public void RemoveReminders(int contentID)
        {
            var reminders = ScheduledActionService.GetActions<Reminder>();
            switch (contentID)
            {
                case -1:
                    foreach (var reminder in reminders)
                    {
                        ScheduledActionService.Remove(reminder.Name);
                    }
                    break;
                case -2:
                    foreach (var reminder in reminders)
                    {
                        if (!reminder.Name.Contains("W99L"))
                        {
                            ScheduledActionService.Remove(reminder.Name);
                        }
                    }
                    break;
                case -3:
                    foreach (var reminder in reminders)
                    {
                        if (reminder.Name.Contains("W99L"))
                        {
                            ScheduledActionService.Remove(reminder.Name);
                        }
                    }
                    break;
                default:
                    // Matching "Z{id}W" rather than "Z{id}" keeps id 1 from matching reminders of
                    // id 12, because W must directly follow the id.
                    string NameBase = "Z" + contentID + "W";
                    foreach (var reminder in reminders)
                    {
                        if (reminder.Name.Contains(NameBase))
                        {
                            ScheduledActionService.Remove(reminder.Name);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds system reminders for entries with catId 0 to 999 plus floating festivals. Each
        /// gets a single ring time from the yearly calculation at the entry's hour and minute.
        /// </summary>
        public void AddSystemReminders()
        {
            // Midnight today, so TimerHelper works from the date alone.
            DateTime nowDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            var timerHelper = new TimerHelper(nowDate);
            int nmonth = timerHelper.nmonth;
            int nday = timerHelper.nday;
            // The month after nmonth, wrapping 12 to 1, is used for isNormal 0 rows. nextmonth
            // does the same for the system date via AddMonths; December gives 1.
            int nnextmonth = nmonth==12?1:nmonth + 1;
            int nextmonth = DateTime.Now.AddMonths(1).Month;
            var ctx = InstanceHelper.GetUserDataContext();
            // Selects entries due later this month or on any day of next month. The day must be
            // strictly after today, so today's entries are excluded. isNormal 0 rows compare with
            // TimerHelper's nmonth and nday; isNormal 1 rows compare with the system date.
            var query = from c in ctx.Contents
                        where ((c.catId < 1000 && c.catId >= 0) && ((c.isNormal == 0 && ((c.sdate > nday && c.smonth == nmonth) || c.smonth == nnextmonth)) || (c.isNormal == 1 && ((c.sdate > DateTime.Now.Day && c.smonth == DateTime.Now.Month) || c.smonth == nextmonth))))
                        select new { c.catId, c.cycle, c.cycleWeek, c.id, c.isNormal, c.isTop, c.syear, c.smonth, c.sdate, c.shour, c.sminute, c.title, c.note };
            // Copies the projected columns into ContentItem objects; fields not selected are not
            // set here.
            List<ContentItem> list = (from c in query.ToList()
                                      select new ContentItem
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
                                          shour = c.shour,
                                          sminute = c.sminute,
                                          title = c.title,
                                          note = c.note
                                      }).ToList();
            // Appends floating festivals to the same list, so they are reminded like stored
            // entries.
            HandelXFestivalRemind(list);
            ContentViewModel model = null;
            foreach (ContentItem item in list)
            {
                model = timerHelper.CaculateReachTimeYearly(item);
                // catId 99 puts "W99L" into every reminder name, which is how RemoveReminders -2
                // and -3 tell system reminders apart.
                model.catId = 99;
                model.content = item.note;
                model.ringTimes = new List<DateTime>();
                DateTime systemRemindTime;
                // isNormal 0 reach dates pass through nongliToGongli before the DateTime is built;
                // isNormal 1 dates are used as they are. No advance offset applies here.
                if (item.isNormal == 0)
                {
                    int[] gongliDate = timerHelper.cnlm.nongliToGongli(model.reachYear, model.reachMonth, model.reachDay, false);
                    systemRemindTime = new DateTime(gongliDate[0], gongliDate[1], gongliDate[2], item.shour, item.sminute, 0);
                }
                else
                {
                    systemRemindTime = new DateTime(model.reachYear, model.reachMonth, model.reachDay, item.shour, item.sminute, 0);
                }
                model.ringTimes.Add(systemRemindTime);
                AddReminders(model);
            }
        }
        /// <summary>
        /// Adds computed festivals only in the months before or during them: Easter in February to
        /// April, Mother's Day in April and May, Father's Day in May and June, and Thanksgiving in
        /// October and November. They get ids -1 to -4.
        /// </summary>
        public void HandelXFestivalRemind(List<ContentItem> list)
        {
            EtouchTools tools = new EtouchTools();
            if (DateTime.Now.Month == 2 || DateTime.Now.Month == 3 || DateTime.Now.Month == 4)
            {
                ContentItem item = CreateFestivalInstance();
                item.id = -1;
                item.title = "复活节";
                item.smonth = 3;
                // GetEasterDay is asked for a March day first; a negative result makes the code
                // retry with April.
                item.sdate = tools.GetEasterDay(DateTime.Now.Year, 3);
                if (item.sdate < 0)
                {
                    item.smonth = 4;
                    item.sdate = tools.GetEasterDay(DateTime.Now.Year, 4);
                }
                JudgeXFestival(item, list);
            }
            if (DateTime.Now.Month == 4 || DateTime.Now.Month == 5)
            {
                ContentItem item2 = CreateFestivalInstance();
                item2.id = -2;
                item2.title = "母亲节";
                item2.smonth = 5;
                item2.sdate = tools.GetMotherDay(DateTime.Now.Year, 5);
                JudgeXFestival(item2, list);
            }
            if (DateTime.Now.Month == 5 || DateTime.Now.Month == 6)
            {
                ContentItem item3 = CreateFestivalInstance();
                item3.id = -3;
                item3.title = "父亲节";
                item3.smonth = 6;
                item3.sdate = tools.GetFatherDay(DateTime.Now.Year, 6);
                JudgeXFestival(item3, list);
            }
            if (DateTime.Now.Month == 10 || DateTime.Now.Month == 11)
            {
                ContentItem item4 = CreateFestivalInstance();
                item4.id = -4;
                item4.title = "感恩节";
                item4.smonth = 11;
                item4.sdate = tools.GetThanksgiving(DateTime.Now.Year, 11);
                JudgeXFestival(item4, list);
            }
        }
        /// <summary>
        /// Template for festival entries: ringing on, catId 999, hour 10, isNormal 1 so the date is
        /// used without conversion, and the current year.
        /// </summary>
        private ContentItem CreateFestivalInstance()
        {
            ContentItem item = new ContentItem();
            item.isRing = 1;
            item.catId = 999L;
            item.shour = 10;
            item.isNormal = 1;
            item.syear = DateTime.Now.Year;
            item.lineType = (int)ConstBase.ContentType.FESTIVAL;
            return item;
        }
        private void JudgeXFestival(ContentItem item, List<ContentItem> list)
        {
            // && binds tighter than ||, so the test reads: same month and a later day, or any
            // later month. On 20 April, a May date passes by month; on 15 May, a 12 May date
            // fails.
            if ((item.smonth == DateTime.Now.Month) && (item.sdate > DateTime.Now.Day) || (item.smonth > DateTime.Now.Month))
            {
                list.Add(item);
            }
        }
        /// <summary>
        /// Builds reminders for user entries: id above PROSTART, ringing enabled, and catId of 1000
        /// or more or negative, which is the complement of the system range.
        /// </summary>
        public void AddRemindersExceptSys()
        {
            CnNongLiManager cnlm = new CnNongLiManager();
            // Today's date passed through calGongliToNongli; its month and day are what isNormal 0
            // rows are compared with.
            int[] ngl = cnlm.calGongliToNongli(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            int nmonth = ngl[1];
            int nday = ngl[2];
            int nnextmonth = nmonth == 12 ? 1 : nmonth + 1;
            int nextmonth = DateTime.Now.AddMonths(1).Month;
            var ctx = InstanceHelper.GetUserDataContext();
            var query = from c in ctx.Contents
                        where (c.id > ConstBase.PROSTART && c.isRing == 1 && (c.catId >= 1000 || c.catId < 0) && ((c.isNormal == 0 && ((c.sdate > nday && c.smonth == nmonth) || c.smonth == nnextmonth)) || (c.isNormal == 1 && ((c.sdate > DateTime.Now.Day && c.smonth == DateTime.Now.Month) || c.smonth == nextmonth))))
                        select new { c.catId, c.cycle, c.cycleWeek, c.id, c.isNormal, c.isTop, c.syear, c.smonth, c.sdate, c.shour, c.sminute, c.title, c.note, c.advance };
            List<ContentItem> list = (from c in query.ToList()
                                      select new ContentItem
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
                                          shour = c.shour,
                                          sminute = c.sminute,
                                          title = c.title,
                                          note = c.note,
                                          advance = c.advance
                                      }).ToList();
            ContentViewModel model = null;
            DateTime nowDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            TimerHelper timerHelper = new TimerHelper(nowDate);
            foreach (ContentItem item in list)
            {
                // Entries with a zero year, month or day are skipped entirely.
                if (item.syear != 0 && item.smonth != 0 && item.sdate != 0)
                {
                    // The reach-time calculator is chosen by the stored cycle.
                    switch (item.cycle)
                    {
                        case 0:
                            model = timerHelper.CaculateReachTimeNone(item);
                            break;
                        case 1:
                            model = timerHelper.CaculateReachTimeYearly(item);
                            break;
                        case 2:
                            model = timerHelper.CaculateReachTimeMonthly(item);
                            break;
                        case 3:
                            model = timerHelper.CaculateReachTimeWeekly(item);
                            break;
                        default:
                            // Only the cycles 0–3 are reminded; any other stored value is skipped.
                            continue;
                    }
                    AddSingleReminder(model, item.note, item.isNormal, item.shour, item.sminute);
                }
            }
        }
        /// <summary>
        /// Chooses ring times by the model's cycle. Cycle 3 and above uses the ringTimes already on
        /// the model. Lower cycles get one time from the reach date, moved earlier by advance
        /// seconds.
        /// </summary>
        public void AddSingleReminder(ContentViewModel viewModel, string content, int isNormal, int shour, int sminute)
        {
            CnNongLiManager cnlm = new CnNongLiManager();
            viewModel.content = content;
            if (viewModel.cycle >= 3)
            {
                AddReminders(viewModel);
            }
            else
            {
                DateTime rTime;
                if (isNormal == 0)
                {
                    int[] ngl = cnlm.nongliToGongli(viewModel.reachYear, viewModel.reachMonth, viewModel.reachDay, false);
                    rTime = new DateTime(ngl[0], ngl[1], ngl[2], shour, sminute, 0);
                }
                else
                {
                    rTime = new DateTime(viewModel.reachYear, viewModel.reachMonth, viewModel.reachDay, shour, sminute, 0);
                }
                // advance is in seconds: 09:00 with advance 3600 rings at 08:00.
                rTime = rTime.AddSeconds(-viewModel.advance);
                // One-off reminders (cycle 0) must be more than 6 seconds in the future or they
                // are dropped. Cycles 1 and 2 are kept even if the first time has passed, since
                // they recur.
                if ((viewModel.cycle == 0 && rTime > DateTime.Now.AddSeconds(6)) || viewModel.cycle > 0)
                {
                    viewModel.ringTimes = new List<DateTime>();
                    viewModel.ringTimes.Add(rTime);
                    AddReminders(viewModel);
                }
            }
        }
        #endregion 全部提醒
    }
}
