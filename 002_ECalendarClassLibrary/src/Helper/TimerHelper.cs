/*
 * Computes when one-off or recurring calendar items next fall relative to a fixed start day, and
 * which days of that start day's month each item occupies. The constructor fixes currentDate and
 * that day's lunar year, month and day. CaculateReachTime dispatches on cycle to the one-off,
 * yearly, monthly or weekly calculation. Each of these ends in CreateModel, which fills a
 * ContentViewModel with the reach date, days remaining and a description. HandelOneMonthEvents
 * instead tests every stored item against every day of the month, using the cached monthNongli
 * list. Item days are clamped to the month's length, and lunar dates are converted to solar
 * through CnNongLiManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EtouchFun;
using ECalendarClassLibrary.Model;
using ECalendarClassLibrary.ViewModel;

namespace ECalendarClassLibrary.Helper
{
    /// <summary>
    /// 以给定的一天为起点，计算节日、生日、纪念日、倒数日和日程下一次到达的时间，
    /// 以及这一天所在月份每天的农历和事件。
    /// isNormal为1时日期是公历，为0时是农历（按非闰月计算）；cycle 0不重复 1每年 2每月 3每周。
    /// </summary>
    public class TimerHelper
    {
        public CnNongLiManager cnlm = new CnNongLiManager();
        //起点这一天的农历月、日
        public int nmonth;
        public int nday;

        private int nyear;
        private DateTime currentDate;
        /// <summary>
        /// InitMonthNongli fills this list on first use and HandelOneMonthEvents reuses it; it is
        /// indexed by day number minus 1.
        /// </summary>
        private List<int[]> monthNongli;

        public TimerHelper(DateTime day)
        {
            // Dropping the time of day lets reach dates, which are at midnight, be compared with <
            // and subtracted into whole days.
            currentDate = day.Date;
            int[] ngl = cnlm.calGongliToNongli(day.Year, day.Month, day.Day);
            nyear = ngl[0];
            nmonth = ngl[1];
            nday = ngl[2];
        }

        /// <summary>
        /// 起点所在月份每一天的农历（calGongliToNongli的结果），下标0为1号
        /// </summary>
        public List<int[]> InitMonthNongli()
        {
            monthNongli = new List<int[]>();
            int days = DateTime.DaysInMonth(currentDate.Year, currentDate.Month);
            for (int d = 1; d <= days; d++)
            {
                monthNongli.Add(cnlm.calGongliToNongli(currentDate.Year, currentDate.Month, d));
            }
            return monthNongli;
        }

        public List<ContentViewModel> CaculateReachTimes(List<ContentItem> items)
        {
            return items.Select(i => CaculateReachTime(i)).ToList();
        }

        public ContentViewModel CaculateReachTime(ContentItem item)
        {
            // Any cycle value other than 1, 2 or 3 is treated as non-repeating.
            switch (item.cycle)
            {
                case 1:
                    return CaculateReachTimeYearly(item);
                case 2:
                    return CaculateReachTimeMonthly(item);
                case 3:
                    return CaculateReachTimeWeekly(item);
                default:
                    return CaculateReachTimeNone(item);
            }
        }

        /// <summary>
        /// 不重复：就是事项自己的日期，已过时剩余天数为负
        /// </summary>
        public ContentViewModel CaculateReachTimeNone(ContentItem item)
        {
            return CreateModel(item, DateIn(item, item.syear, item.smonth));
        }

        public ContentViewModel CaculateReachTimeYearly(ContentItem item)
        {
            // Taking the later of the current year and the start year means an item beginning in a
            // future year is first reached in that year; lunar items use the lunar year. Example:
            // today is 2024-06-10 and a solar item falls on March 8 from 2000. 2024-03-08 is
            // already past, so the result is 2025-03-08.
            int year = Math.Max(item.isNormal == 0 ? nyear : currentDate.Year, item.syear);
            DateTime reach = DateIn(item, year, item.smonth);
            if (reach < currentDate)
            {
                reach = DateIn(item, year + 1, item.smonth);
            }
            return CreateModel(item, reach);
        }

        public ContentViewModel CaculateReachTimeMonthly(ContentItem item)
        {
            int year = item.isNormal == 0 ? nyear : currentDate.Year;
            int month = item.isNormal == 0 ? nmonth : currentDate.Month;
            // Months are compared as year*12+month to pick the later of the current month and the
            // item's start month. For example, 2025*12+3 exceeds 2024*12+6, so the first reach is
            // in March 2025.
            if (item.syear * 12 + item.smonth > year * 12 + month)
            {
                year = item.syear;
                month = item.smonth;
            }
            DateTime reach = DateIn(item, year, month);
            if (reach < currentDate)
            {
                // When the date is past, the month advances by one, with December wrapping to
                // January of the next year.
                reach = month == 12 ? DateIn(item, year + 1, 1) : DateIn(item, year, month + 1);
            }
            return CreateModel(item, reach);
        }

        /// <summary>
        /// 每周：cycleWeek为周一64、周二32…周六2、周日1的位组合，为0时取开始日期那天。
        /// ringTimes为每个选中的星期下一次的提醒时间（已减去提前量advance秒，早于现在的顺延一周）。
        /// </summary>
        public ContentViewModel CaculateReachTimeWeekly(ContentItem item)
        {
            DateTime start = StartOf(item);
            DateTime from = start > currentDate ? start : currentDate;
            // With no weekday bits set, the start date's weekday alone is used as the mask.
            int mask = item.cycleWeek != 0 ? item.cycleWeek : WeekBit(start.DayOfWeek);
            List<DateTime> ringTimes = new List<DateTime>();
            DateTime reach = DateTime.MaxValue;
            // Seven consecutive days visit every weekday exactly once. Each selected weekday adds
            // one ring time, and reach ends as the earliest selected day from "from" onward.
            for (int i = 0; i < 7; i++)
            {
                DateTime day = from.AddDays(i);
                if ((mask & WeekBit(day.DayOfWeek)) != 0)
                {
                    if (day < reach) reach = day;
                    // The ring time is the day at midnight plus hour and minute, minus advance
                    // seconds. It is checked against the real clock, not currentDate, and one
                    // already passed moves a week ahead. Example: Monday 08:00 with advance 600
                    // rings Monday at 07:50.
                    DateTime ring = day.AddHours(item.shour).AddMinutes(item.sminute).AddSeconds(-item.advance);
                    if (ring <= DateTime.Now) ring = ring.AddDays(7);
                    ringTimes.Add(ring);
                }
            }
            ContentViewModel model = CreateModel(item, reach);
            model.ringTimes = ringTimes;
            return model;
        }

        /// <summary>
        /// 起点所在月份的事件：lineType不小于参数的事项（1全部，2节日和日程，3只有日程），每次出现一条。
        /// leftDaysCompare为这天的日期（几号），cycleDisplay为两位的日期（日程列表的分组键）。
        /// </summary>
        public List<ContentViewModel> HandelOneMonthEvents(int lineType)
        {
            if (monthNongli == null) InitMonthNongli();
            // Rows flagged D are excluded. The lineType >= argument test is what lets 1 mean
            // everything and 3 mean events only.
            List<ContentItem> items = InstanceHelper.GetUserDataContext().Contents
                .Where(c => c.lineType >= lineType && c.flag != (int)ConstBase.SyncFlag.D).ToList();
            List<ContentViewModel> list = new List<ContentViewModel>();
            foreach (ContentItem item in items)
            {
                DateTime start = StartOf(item);
                // Work grows with items times days. One item can yield several rows, e.g. a weekly
                // item four or five times in a month.
                for (int d = 1; d <= monthNongli.Count; d++)
                {
                    DateTime day = new DateTime(currentDate.Year, currentDate.Month, d);
                    if (OccursOn(item, day, monthNongli[d - 1], start))
                    {
                        ContentViewModel model = CreateModel(item, day);
                        // This overwrites the days-until value from CreateModel with the day
                        // number, which TileHelper matches against the date it shows.
                        model.leftDaysCompare = d;
                        model.cycleDisplay = d.ToString("00");
                        list.Add(model);
                    }
                }
            }
            return list;
        }

        private bool OccursOn(ContentItem item, DateTime day, int[] nongli, DateTime start)
        {
            bool lunar = item.isNormal == 0;
            // Nothing appears before the item's start date, and non-repeating items appear only on
            // that date.
            if (day < start) return false;
            if (item.cycle == 0) return day == start;
            switch (item.cycle)
            {
                case 1:
                    // Lunar matches skip leap months (nongli[6] nonzero) and compare against the
                    // clamped day, so an item set on the 30th shows on the 29th in a 29-day month.
                    // Solar yearly items clamp the same way: February 29 shows on February 28 in
                    // common years.
                    return lunar ? nongli[6] == 0 && nongli[1] == item.smonth && nongli[2] == DayIn(item, nongli[0], nongli[1])
                                 : day.Month == item.smonth && day.Day == DayIn(item, day.Year, day.Month);
                case 2:
                    return lunar ? nongli[6] == 0 && nongli[2] == DayIn(item, nongli[0], nongli[1])
                                 : day.Day == DayIn(item, day.Year, day.Month);
                case 3:
                    // This uses the same mask rule as CaculateReachTimeWeekly, so the month grid
                    // and the next-reach date agree.
                    return ((item.cycleWeek != 0 ? item.cycleWeek : WeekBit(start.DayOfWeek)) & WeekBit(day.DayOfWeek)) != 0;
            }
            return false;
        }

        private ContentViewModel CreateModel(ContentItem item, DateTime reach)
        {
            // leftDaysCompare is the whole-day distance from currentDate, negative when reach is
            // past. Both dates are at midnight, so Days is exact.
            ContentViewModel model = new ContentViewModel()
            {
                id = item.id,
                catId = item.catId,
                cycle = item.cycle,
                lineType = item.lineType,
                advance = item.advance,
                title = item.title,
                content = item.note,
                isTop = item.isTop,
                isRing = item.isRing,
                time = item.time,
                reachHour = item.shour,
                reachMinute = item.sminute,
                leftDaysCompare = (reach - currentDate).Days,
                cycleDisplay = Tools.GetCycleName(item.cycle, item.isNormal == 0, item.cycleWeek)
            };
            // Only event items carry JSON data with a colour; a null parse result leaves MarkColor
            // unset.
            if (item.lineType == (int)ConstBase.ContentType.EVENT)
            {
                ScheduleData schedule = Tools.JsonToObject<ScheduleData>(item.data);
                if (schedule != null) model.MarkColor = schedule.color;
            }
            if (item.isNormal == 0)
            {
                // Lunar items convert reach back to lunar, so the year, month, day and display
                // text stay in the item's own calendar.
                int[] ngl = cnlm.calGongliToNongli(reach.Year, reach.Month, reach.Day);
                model.reachYear = ngl[0];
                model.reachMonth = ngl[1];
                model.reachDay = ngl[2];
                model.reachtimeDisplay = string.Format("{0}年{1}{2}", ngl[0], CnNongLiManager.lunarMonth[ngl[1] - 1], CnNongLiManager.lunarDate[ngl[2] - 1]);
            }
            else
            {
                model.reachYear = reach.Year;
                model.reachMonth = reach.Month;
                model.reachDay = reach.Day;
                model.reachtimeDisplay = reach.ToString("yyyy年MM月dd日");
            }
            // The year gap is counted in the same calendar as syear. Example: a birthday with
            // syear 1990 reached in 2025 is described as "35周岁".
            model.jiangeYears = model.reachYear - item.syear;
            if (item.catId == ConstBase.CatIdBirthday)
                model.description = model.jiangeYears + "周岁";
            else if (item.catId == ConstBase.CatIdAnniversary)
                model.description = model.jiangeYears + "周年";
            else
                model.description = model.cycleDisplay;
            return model;
        }

        /// <summary>
        /// 事项在某（公历或农历）年月的日子对应的公历日期，日子超出该月天数时取该月最后一天
        /// </summary>
        private DateTime DateIn(ContentItem item, int year, int month)
        {
            int day = DayIn(item, year, month);
            if (item.isNormal == 0)
            {
                // This passes false as the fourth argument, the non-leap handling the class
                // summary describes.
                int[] gl = cnlm.nongliToGongli(year, month, day, false);
                return new DateTime(gl[0], gl[1], gl[2]);
            }
            return new DateTime(year, month, day);
        }

        private int DayIn(ContentItem item, int year, int month)
        {
            int days = item.isNormal == 0 ? cnlm.monthDays(year, month) : DateTime.DaysInMonth(year, month);
            // Clamping examples: sdate 31 in solar February 2023 gives 28, and in a 29-day lunar
            // month it gives 29.
            return Math.Min(item.sdate, days);
        }

        //事项的开始日期；没有年份的（内置节日）不限开始
        private DateTime StartOf(ContentItem item)
        {
            return item.syear < 1901 ? DateTime.MinValue : DateIn(item, item.syear, item.smonth);
        }

        private static int WeekBit(DayOfWeek dow)
        {
            // Sunday maps to 1, and Monday to Saturday (DayOfWeek 1 to 6) map to 1<<6 down to
            // 1<<1, i.e. 64 down to 2, matching the cycleWeek layout.
            return dow == DayOfWeek.Sunday ? 1 : 1 << (7 - (int)dow);
        }
    }
}
