/*
 * Checks TimerHelper's next-occurrence arithmetic against fixed "today" dates: lunar birthdays on
 * either side of the lunar new year, a solar festival rolling into next year, a weekly schedule
 * with a lead time, and one month built from rows stored in the user database. Each test builds
 * TimerHelper with a date, passes ContentItem rows directly or through the data context, and
 * checks the ContentViewModel fields that come back. The month test calls TestPhone.Restart first,
 * so its inserts land in an empty store through a newly created context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.Model;
using ECalendarClassLibrary.ViewModel;
using EtouchFun;
using Xunit;

namespace ECalendar.Tests
{
    public class TimerHelperTests
    {
        [Fact]
        public void LunarBirthdayCountsInLunarYearsAcrossTheNewYear()
        {
            // 2026-01-20 is in the twelfth lunar month of 2025; the lunar new year is 2026-02-17
            DateTime today = new DateTime(2026, 1, 20);
            TimerHelper th = new TimerHelper(today);
            // Both rows are lunar birthdays born in 1990. Lunar 12-20 is still ahead in lunar
            // 2025, while lunar 1-5 has already passed, so the two fall on opposite sides of the
            // new year.
            List<ContentViewModel> list = th.CaculateReachTimes(new List<ContentItem>
            {
                new ContentItem { id = 60, catId = 1003, cycle = 1, isNormal = 0, syear = 1990, smonth = 12, sdate = 20 },
                new ContentItem { id = 61, catId = 1003, cycle = 1, isNormal = 0, syear = 1990, smonth = 1, sdate = 5 }
            });

            // still ahead in lunar 2025: before the new year, 35 years old
            ContentViewModel late = list[0];
            Assert.Equal(new[] { 2025, 12, 20 }, new[] { late.reachYear, late.reachMonth, late.reachDay });
            Assert.Equal(35, late.jiangeYears);
            // The expected solar day comes from the same CnNongLiManager conversion rather than a
            // hard-coded date; it returns year, month and day as an int array.
            int[] solar = new CnNongLiManager().nongliToGongli(2025, 12, 20, false);
            DateTime lateDay = new DateTime(solar[0], solar[1], solar[2]);
            Assert.True(lateDay > today && lateDay < new DateTime(2026, 2, 17));
            // leftDaysCompare is the count of whole days from today to the next occurrence.
            Assert.Equal((lateDay - today).Days, late.leftDaysCompare);

            // lunar 2025-1-5 is past: next is lunar 2026-1-5 = 2026-02-21, 36 years old
            ContentViewModel early = list[1];
            Assert.Equal(new[] { 2026, 1, 5 }, new[] { early.reachYear, early.reachMonth, early.reachDay });
            // Age is counted in lunar years: 2026 - 1990 = 36, against 2025 - 1990 = 35 for the
            // earlier row.
            Assert.Equal(36, early.jiangeYears);
            // From 2026-01-20 to 2026-02-21 is 11 days to the end of January plus 21, which makes
            // 32.
            Assert.Equal(32, early.leftDaysCompare);
            Assert.Equal("36周岁", early.description);
        }

        [Fact]
        public void SolarFestivalPastThisYearComesNextYear()
        {
            TimerHelper th = new TimerHelper(new DateTime(2026, 12, 13));
            ContentViewModel vm = th.CaculateReachTime(new ContentItem { id = 10, catId = 999, cycle = 1, isNormal = 1, smonth = 10, sdate = 1, shour = 10 });

            Assert.Equal(new[] { 2027, 10, 1 }, new[] { vm.reachYear, vm.reachMonth, vm.reachDay });
            // From 2026-12-13 there are 19 days to 2027-01-01, then 273 more to October 1, which
            // makes 292.
            Assert.Equal(292, vm.leftDaysCompare);
            Assert.Equal("2027年10月01日", vm.reachtimeDisplay);
            Assert.Equal(10, vm.reachHour);
        }

        [Fact]
        public void WeeklyScheduleRingsOnEachChosenWeekdayBeforeTheLeadTime()
        {
            // 2030-06-03 is a Monday; the schedule repeats on Monday (64) and Wednesday (16)
            TimerHelper th = new TimerHelper(new DateTime(2030, 6, 3));
            // advance is in seconds, so 30 * 60 moves each 09:00 start to an 08:30 ring.
            ContentItem item = new ContentItem { id = 70, catId = 1000, lineType = 3, cycle = 3, cycleWeek = 64 + 16, isNormal = 1,
                syear = 2030, smonth = 5, sdate = 1, shour = 9, sminute = 0, advance = 30 * 60 };
            ContentViewModel vm = th.CaculateReachTime(item);

            // Ring times cover the chosen weekdays of the coming week, starting from today's
            // Monday.
            Assert.Equal(new[] { new DateTime(2030, 6, 3, 8, 30, 0), new DateTime(2030, 6, 5, 8, 30, 0) }, vm.ringTimes);
            // This is 0 because today is itself one of the chosen weekdays.
            Assert.Equal(0, vm.leftDaysCompare);
            Assert.Equal(1800, vm.advance);
            Assert.Equal("周一,周三", vm.cycleDisplay);
        }

        [Fact]
        public void OneMonthHoldsFestivalBirthdayAndEachScheduleDay()
        {
            TestPhone.Restart();
            UserDataContext context = InstanceHelper.GetUserDataContext();
            context.Contents.InsertOnSubmit(new ContentItem { lineType = 2, catId = 999, title = "校庆", cycle = 1, isNormal = 1, smonth = 10, sdate = 1 });
            context.Contents.InsertOnSubmit(new ContentItem { lineType = 2, catId = 1003, title = "妈妈", cycle = 1, isNormal = 0, syear = 1960, smonth = 9, sdate = 9 });
            // cycleWeek 4 selects the Fridays, so the expected days 2, 9, 16, 23 and 30 are
            // October 2026's Fridays.
            context.Contents.InsertOnSubmit(new ContentItem { lineType = 3, catId = 1000, title = "周会", cycle = 3, cycleWeek = 4, isNormal = 1, syear = 2026, smonth = 1, sdate = 2, shour = 9, data = "{\"color\":\"#51b749\"}" });
            context.Contents.InsertOnSubmit(new ContentItem { lineType = 3, catId = 1000, title = "已删", cycle = 0, isNormal = 1, syear = 2026, smonth = 10, sdate = 5, flag = 7 });
            context.Contents.InsertOnSubmit(new ContentItem { lineType = 1, catId = 1, title = "笔记", isNormal = 1, syear = 2026, smonth = 10, sdate = 6 });
            context.SubmitChanges();

            TimerHelper th = new TimerHelper(new DateTime(2026, 10, 1));
            // October has 31 days.
            Assert.Equal(31, th.InitMonthNongli().Count);
            // the bundled festivals come too; only the rows added here are checked
            string[] added = { "校庆", "妈妈", "周会", "已删", "笔记" };
            // With mode 2, the expected list below leaves out both the note and the flagged "已删"
            // row.
            List<ContentViewModel> all = th.HandelOneMonthEvents(2).Where(v => added.Contains(v.title)).ToList();

            int[] birthday = new CnNongLiManager().nongliToGongli(2026, 9, 9, false);
            // Lunar 9-9 of 2026 falls in October, which is why the birthday belongs to this month.
            Assert.Equal(10, birthday[1]);
            string[] expected = { "01 校庆", "02 周会", "09 周会", "16 周会", birthday[2].ToString("00") + " 妈妈", "23 周会", "30 周会" };
            // Sorting both sides makes the check ignore the order of the results; cycleDisplay
            // holds the two-digit day.
            Assert.Equal(expected.OrderBy(s => s), all.Select(v => v.cycleDisplay + " " + v.title).OrderBy(s => s));
            // leftDaysCompare is the day of the month, as CalendarView and OneDayView read it
            Assert.All(all, v => Assert.Equal(int.Parse(v.cycleDisplay), v.leftDaysCompare));
            // the schedule's bar takes its stored colour
            Assert.All(all.Where(v => v.title == "周会"), v => Assert.Equal("#51b749", v.MarkColor));
            // 2026 - 1960 = 66.
            Assert.Equal(66, all.Single(v => v.catId == 1003).jiangeYears);

            // 1 takes the notes too, 3 the schedules only
            Assert.Contains(th.HandelOneMonthEvents(1), v => v.title == "笔记" && v.leftDaysCompare == 6);
            // The five matches are the five Friday schedule rows; the festival and the birthday
            // are left out.
            Assert.Equal(5, th.HandelOneMonthEvents(3).Count(v => added.Contains(v.title)));
        }
    }
}
