/*
 * Builds user items in the database, calls ReminderHelper.ResetReminders and reads back the
 * phone's scheduled reminders, checking their names, begin times, recurrence, titles and
 * navigation links. Names are built as "Z" + item id + "W" + a category part + "L" + an index, and
 * the tests find reminders by these names. The two tests that set "SystemReminders" to On also
 * delete the built-in festivals first, so only the items under test can become festival reminders.
 * The last test checks how contacts are grouped by the initial of their pinyin.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using ECalendar.Common;
using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.Model;
using EtouchFun;
using Microsoft.Phone.Scheduler;
using Xunit;

namespace ECalendar.Tests
{
    public class ReminderTests
    {
        /// <summary>
        /// Dates are taken relative to the day the tests run, so the items fall a fixed number of
        /// days ahead of it.
        /// </summary>
        static readonly DateTime today = DateTime.Today;

        /// <summary>Puts the items into the user database; without the built-in festivals, when those of the coming month would be reminded too.</summary>
        static void Store(bool withoutBuiltIns, params ContentItem[] items)
        {
            UserDataContext context = InstanceHelper.GetUserDataContext();
            if (withoutBuiltIns)
            {
                // Ids up to 53 are the bundled festivals; deleting them leaves only the items
                // passed in.
                context.Contents.DeleteAllOnSubmit(context.Contents.Where(c => c.id <= 53));
            }
            context.Contents.InsertAllOnSubmit(items);
            context.SubmitChanges();
        }

        static ContentItem Item(long catId, int isNormal, int cycle, int year, int month, int day, int hour, string title)
        {
            // lineType follows catId: 3 for 1000 and 2 for any other value; every item is created
            // with isRing 1.
            return new ContentItem { catId = catId, lineType = catId == 1000 ? 3 : 2, isRing = 1, isNormal = isNormal, cycle = cycle,
                syear = year, smonth = month, sdate = day, shour = hour, title = title };
        }

        static Dictionary<string, Reminder> Reminders()
        {
            // Reminders are keyed by name, so two reminders with one name would make ToDictionary
            // throw.
            return ScheduledActionService.GetActions<Reminder>().ToDictionary(r => r.Name);
        }

        [Fact]
        public void ResetRemindersRebuildsTheUsersReminders()
        {
            TestPhone.Restart();
            DateTime birthday = today.AddDays(10);
            int[] lunar = new CnNongLiManager().calGongliToNongli(birthday.Year, birthday.Month, birthday.Day);
            // If the date ten days ahead lies in a leap lunar month, thirty days are added so the
            // birthday falls in a plain month and the expected solar date is unambiguous.
            if (lunar[6] == 1)
            {
                // a leap month is counted as the plain month of that number
                birthday = birthday.AddDays(30);
                lunar = new CnNongLiManager().calGongliToNongli(birthday.Year, birthday.Month, birthday.Day);
            }
            DateTime anniversary = today.AddDays(12);
            DateTime weekStart = today.AddDays(3);
            DateTime lastYear = today.AddMonths(1).AddYears(-1);
            // The birth year is 30 lunar years back, which gives "30周岁" in the title; the reminder
            // is expected on the solar date of that lunar month and day at 9:00.
            ContentItem lunarBirthday = Item(1003, 0, 1, lunar[0] - 30, lunar[1], lunar[2], 9, "妈妈生日");
            ContentItem wedding = Item(1004, 1, 1, anniversary.Year - 5, anniversary.Month, anniversary.Day, 10, "结婚纪念日");
            // advance is in seconds: 86400 moves the wedding reminder one day earlier, and 300
            // moves the 8:30 meeting to 8:25.
            wedding.advance = 86400;
            ContentItem meeting = Item(1000, 1, 3, weekStart.Year, weekStart.Month, weekStart.Day, 8, "例会");
            meeting.sminute = 30;
            meeting.advance = 300;
            // 64 | 4 = 68, one bit per chosen weekday.
            meeting.cycleWeek = 64 | 4; // Monday and Friday
            // A one-time item on the 5th of next month a year ago is already past, and no reminder
            // is expected for it.
            ContentItem past = Item(1000, 1, 0, lastYear.Year, lastYear.Month, 5, 9, "去年的事");
            // a cycle the pages never store (4) gets no reminder and stops none of the others
            ContentItem unknownCycle = Item(1000, 1, 4, weekStart.Year, weekStart.Month, weekStart.Day, 7, "未知重复");
            // The built-ins stay here, yet none of them shows up among the expected names, since
            // "SystemReminders" is not set in this test.
            Store(false, unknownCycle, lunarBirthday, wedding, meeting, past);

            new ReminderHelper().ResetReminders();

            Dictionary<string, Reminder> reminders = Reminders();
            // The two weekly occurrences are found by walking the seven days from weekStart and
            // keeping Monday and Friday, each at 8:30 minus 5 minutes.
            List<DateTime> meetings = Enumerable.Range(0, 7).Select(i => weekStart.AddDays(i))
                .Where(d => d.DayOfWeek == DayOfWeek.Monday || d.DayOfWeek == DayOfWeek.Friday).Select(d => d.AddHours(8).AddMinutes(25)).ToList();
            // The meeting gets one reminder per chosen weekday, with index 0 and 1; the other
            // items use index 0.
            string b = "Z" + lunarBirthday.id + "W1003L0", w = "Z" + wedding.id + "W1004L0", m = "Z" + meeting.id + "W1000L";
            Assert.Equal(new[] { b, m + 0, m + 1, w }.OrderBy(n => n), reminders.Keys.OrderBy(n => n));
            Assert.Equal(birthday.AddHours(9), reminders[b].BeginTime);
            Assert.Equal(RecurrenceInterval.Yearly, reminders[b].RecurrenceType);
            Assert.Equal("妈妈生日  30周岁", reminders[b].Title);
            // Festival-type items open the festival detail page and catId 1000 items the schedule
            // detail page, each with the item id in the query.
            Assert.Equal(anniversary.AddDays(-1).AddHours(10), reminders[w].BeginTime);
            Assert.Equal("/View/Festival/DetailView.xaml?id=" + wedding.id, reminders[w].NavigationUri.OriginalString);
            Assert.Equal(meetings, new[] { reminders[m + 0].BeginTime, reminders[m + 1].BeginTime });
            Assert.Equal(RecurrenceInterval.Weekly, reminders[m + 0].RecurrenceType);
            Assert.Equal("/View/Schedule/DetailView.xaml?id=" + meeting.id, reminders[m + 0].NavigationUri.OriginalString);
        }

        [Fact]
        public void RemoveRemindersTakesOneItemOrTheUsersOnly()
        {
            TestPhone.Restart();
            IsolatedStorageSettings.ApplicationSettings["SystemReminders"] = "On";
            DateTime soon = today.AddDays(12);
            ContentItem festival = Item(999, 1, 1, 0, soon.Month, soon.Day, 8, "节日");
            ContentItem wedding = Item(1004, 1, 1, soon.Year - 5, soon.Month, soon.Day, 10, "结婚纪念日");
            ContentItem countdown = Item(1005, 1, 0, soon.Year, soon.Month, soon.Day, 10, "考试");
            Store(true, festival, wedding, countdown);
            ReminderHelper helper = new ReminderHelper();
            helper.ResetReminders();
            // The festival item with catId 999 is named with W99, not W999.
            string f = "Z" + festival.id + "W99L0", w = "Z" + wedding.id + "W1004L0", c = "Z" + countdown.id + "W1005L0";
            Assert.Contains(f, Reminders().Keys);
            Assert.Contains(w, Reminders().Keys);
            Assert.Contains(c, Reminders().Keys);
            // the user's own items are not reminded again as festivals
            Assert.Equal(new[] { f }, Reminders().Keys.Where(n => n.Contains("W99L")));

            // RemoveReminders with an item id removes every reminder of that item and leaves the
            // others in place.
            helper.RemoveReminders(wedding.id);
            Assert.DoesNotContain(Reminders().Keys, n => n.StartsWith("Z" + wedding.id + "W"));
            Assert.Contains(c, Reminders().Keys);
            Assert.Contains(f, Reminders().Keys);

            // -2 removes the user's reminders but keeps the festival ones, which are then the only
            // names left.
            helper.RemoveReminders(-2);
            Assert.Contains(f, Reminders().Keys);
            Assert.All(Reminders().Keys, n => Assert.Contains("W99L", n));
        }

        [Fact]
        public void FestivalRemindersIncludeTheFloatingFestivalsInTheirSeason()
        {
            TestPhone.Restart();
            IsolatedStorageSettings.ApplicationSettings["SystemReminders"] = "On";
            Store(true);

            new ReminderHelper().ResetReminders();

            // each floating festival is looked at in its own month and the month before (Easter from February)
            int year = today.Year;
            EtouchTools tools = new EtouchTools();
            // Easter is looked up in March first; a negative answer means it falls in April.
            int easter = tools.GetEasterDay(year, 3);
            var floating = new[]
            {
                Tuple.Create(-1, easter > 0 ? new DateTime(year, 3, easter) : new DateTime(year, 4, tools.GetEasterDay(year, 4)), new[] { 2, 3, 4 }),
                Tuple.Create(-2, new DateTime(year, 5, tools.GetMotherDay(year, 5)), new[] { 4, 5 }),
                Tuple.Create(-3, new DateTime(year, 6, tools.GetFatherDay(year, 6)), new[] { 5, 6 }),
                Tuple.Create(-4, new DateTime(year, 11, tools.GetThanksgiving(year, 11)), new[] { 10, 11 })
            };
            Dictionary<string, Reminder> reminders = Reminders();
            // A floating festival is expected only if this month is in its window and its date is
            // still ahead: on 20 April 2026 Easter (5 April) is past, while Mother's Day on 10 May
            // is in its April–May window, so only "Z-2W99L0" at 10:00 is expected.
            foreach (var festival in floating.Where(x => x.Item3.Contains(today.Month) && x.Item2 > today))
            {
                // The floating festivals use negative ids -1 to -4 in their names.
                Reminder reminder = reminders["Z" + festival.Item1 + "W99L0"];
                Assert.Equal(festival.Item2.AddHours(10), reminder.BeginTime);
                Assert.Equal(RecurrenceInterval.Yearly, reminder.RecurrenceType);
            }
            // The equal count shows no other reminder exists, because the built-ins were deleted.
            Assert.Equal(floating.Count(x => x.Item3.Contains(today.Month) && x.Item2 > today), reminders.Count);
        }

        [Fact]
        public void PeopleByFirstNamePutsNamesUnderTheirInitials()
        {
            TestPhone.Restart();
            List<Person> persons = new[] { "张三", "Tom", "李四", "赵六", "阿明", "110", "Иван" }
                .Select(n => new Person(n, default(DateTime), PinyinHelper.GetPinyin(n))).ToList();

            PeopleByFirstName groups = new PeopleByFirstName(persons);

            // The six keys checked below hold all seven names (two under "z"), so 22 of the 28
            // groups are empty and are still counted.
            Assert.Equal(28, groups.Count);
            Func<string, string> names = key => string.Join(",", groups.Single(g => g.Key == key).Select(p => p.DisplayName));
            // Within "z" the test expects 赵六 before 张三.
            Assert.Equal("赵六,张三", names("z"));
            Assert.Equal("李四", names("l"));
            Assert.Equal("阿明", names("a"));
            Assert.Equal("Tom", names("t"));
            // A name starting with a digit goes under "#", and a Cyrillic name under "🌐".
            Assert.Equal("110", names("#"));
            Assert.Equal("Иван", names("🌐"));
        }
    }
}
