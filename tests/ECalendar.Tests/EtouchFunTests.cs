/*
 * Checks the calendar arithmetic of the EtouchFun library against fixed dates: solar-lunar
 * conversion both ways, the cyclical names of year and day, solar terms with the Shujiu and Sanfu
 * periods, floating Western festivals, the holiday table, almanac lookups, login field checks and
 * Java millisecond conversion. Each fact needs only a fresh instance or a static call, so the
 * tests share no state and can run in any order.
 */
using System;
using EtouchFun;
using Xunit;

namespace ECalendar.Tests
{
    public class EtouchFunTests
    {
        [Fact]
        public void SolarAndLunarDatesConvertBothWays()
        {
            CnNongLiManager cn = new CnNongLiManager();

            // 2026年春节：丙午马年正月初一
            int[] spring = cn.calGongliToNongli(2026, 2, 17);
            // calGongliToNongli returns an array in which elements 0, 1 and 2 are the lunar year,
            // month and day, elements 3 and 5 go to cyclicalm for the year and day names, and
            // element 6 is 1 inside a leap month.
            Assert.Equal(new[] { 2026, 1, 1, 0 }, new[] { spring[0], spring[1], spring[2], spring[6] });
            Assert.Equal("丙午", cn.cyclicalm(spring[3]));
            Assert.Equal("马", cn.AnimalsYear(spring[0]));
            Assert.Equal("壬戌", cn.cyclicalm(spring[5]));
            // nongliToGongli takes the leap flag as its last argument and returns year, month and
            // day.
            Assert.Equal(new[] { 2026, 2, 17 }, cn.nongliToGongli(2026, 1, 1, false));

            // 2023年闰二月初一，前一天是二月三十
            Assert.Equal(2, cn.leapMonth(2023));
            int[] leap = cn.calGongliToNongli(2023, 3, 22);
            Assert.Equal(new[] { 2023, 2, 1, 1 }, new[] { leap[0], leap[1], leap[2], leap[6] });
            // The day before carries flag 0, so the leap flag switches exactly at the month
            // boundary.
            Assert.Equal(0, cn.calGongliToNongli(2023, 3, 21)[6]);
            Assert.Equal(new[] { 2023, 3, 22 }, cn.nongliToGongli(2023, 2, 1, true));
            // Without the flag the same month and day pick the plain second month, 30 days earlier
            // than the leap one: 20 February to 22 March 2023 is 8 + 22 = 30 days.
            Assert.Equal(new[] { 2023, 2, 20 }, cn.nongliToGongli(2023, 2, 1, false));

            // 两端：公历1901-1-1是农历1900年冬月十一，农历2070年腊月三十是公历2071-1-30
            int[] first = cn.calGongliToNongli(1901, 1, 1);
            Assert.Equal(new[] { 1900, 11, 11 }, new[] { first[0], first[1], first[2] });
            // monthDays gives 30 for the last lunar month of 2070, so day 30 is a valid input
            // there.
            Assert.Equal(30, cn.monthDays(2070, 12));
            Assert.Equal(new[] { 2071, 1, 30 }, cn.nongliToGongli(2070, 12, 30, false));
            // lunarMonth and lunarDate are zero-based, so month 12 uses index 11 and day 30 uses
            // index 29.
            Assert.Equal("腊月三十", CnNongLiManager.lunarMonth[11] + CnNongLiManager.lunarDate[29]);
        }

        [Fact]
        public void SolarTermsAndShuJiuSanFuFallOnTheirDays()
        {
            CnJieQiManager february = new CnJieQiManager(2026, 2);
            // getJieQi takes a day of the month given to the constructor and returns an empty
            // string on days without a term.
            Assert.Equal("立春", february.getJieQi(4));
            Assert.Equal("", february.getJieQi(5));

            // 冬至起一九，只在第一天给出名字
            CnJieQiManager december = new CnJieQiManager(2025, 12);
            // getShuJiuOrShufu returns an array whose element 0 names a period only on its first
            // day and is empty on the days after it.
            Assert.Equal("一九", december.getShuJiuOrShufu(21)[0]);
            Assert.Equal("", december.getShuJiuOrShufu(22)[0]);

            // 2026年：初伏7月15日，中伏7月25日（二十天），末伏8月14日
            Assert.Equal("初伏", new CnJieQiManager(2026, 7).getShuJiuOrShufu(15)[0]);
            // Element 1 counts days inside the running period: 中伏 starts on 25 July, so 7 days in
            // July (25 to 31) plus 13 in August give 第20天 on 13 August, the day before 末伏.
            Assert.Equal("中伏第20天", new CnJieQiManager(2026, 8).getShuJiuOrShufu(13)[1]);
            Assert.Equal("末伏", new CnJieQiManager(2026, 8).getShuJiuOrShufu(14)[0]);
        }

        [Fact]
        public void FloatingFestivalsAnswerOnlyInTheirMonth()
        {
            EtouchTools tools = new EtouchTools();
            // Each floating-festival method takes a year and a month and returns the day only when
            // the festival falls in that month, and a negative number otherwise; Easter is 31
            // March in 2024 but 5 April in 2026.
            Assert.Equal(31, tools.GetEasterDay(2024, 3));
            Assert.True(tools.GetEasterDay(2024, 4) < 0);
            Assert.True(tools.GetEasterDay(2026, 3) < 0);
            Assert.Equal(5, tools.GetEasterDay(2026, 4));
            Assert.Equal(10, tools.GetMotherDay(2026, 5));
            Assert.True(tools.GetMotherDay(2026, 6) < 0);
            Assert.Equal(21, tools.GetFatherDay(2026, 6));
            Assert.Equal(26, tools.GetThanksgiving(2026, 11));
        }

        [Fact]
        public void HolidaysAndMakeUpWorkdaysComeFromTheNotices()
        {
            EtouchTools tools = new EtouchTools();
            // The return value is 2 for a holiday, 1 for a make-up working day (14 February 2026
            // is a Saturday) and 0 for an ordinary day such as Monday 2 March 2026.
            Assert.Equal(2, tools.CheckIsHolidayOrWorkday(2026, 2, 17));
            Assert.Equal(2, tools.CheckIsHolidayOrWorkday(2023, 10, 1)); // 跨月的一段9月29日至10月6日
            Assert.Equal(1, tools.CheckIsHolidayOrWorkday(2026, 2, 14));
            Assert.Equal(0, tools.CheckIsHolidayOrWorkday(2026, 3, 2));
            Assert.Equal(0, tools.CheckIsHolidayOrWorkday(2009, 10, 1)); // 表外的年份
        }

        [Fact]
        public void AlmanacReadsTheDayNumbers()
        {
            // 2025-12-21冬至，甲子日，子月（建）
            int[] day = new CnNongLiManager().calGongliToNongli(2025, 12, 21);
            // The almanac helpers are static and read the day's numbers straight from the
            // conversion array: getWuxing takes elements 4 and 5, getChong and getXingXiu only
            // element 5.
            Assert.Equal("海中金 建执位", HuangLiManager.getWuxing(day[4], day[5]));
            Assert.Equal("冲马(戊午)煞南", HuangLiManager.getChong(day[5]));
            Assert.Equal("虚日鼠", HuangLiManager.getXingXiu(day[5]));
        }

        [Fact]
        public void LoginChecksReturnEmptyOnlyWhenValid()
        {
            EtouchTools tools = new EtouchTools();
            // 注册（true）可不填邮箱，找回密码（false）必填
            Assert.Equal("", tools.CheckMail("", true));
            Assert.NotEqual("", tools.CheckMail("", false));
            Assert.NotEqual("", tools.CheckMail("user@", true));
            Assert.Equal("", tools.CheckMail("user@example.com", true));
            // A five-character password and a confirmation that differs from the password both get
            // a message.
            Assert.NotEqual("", tools.CheckPwd("12345"));
            Assert.NotEqual("", tools.CheckPwd("123456", "123457"));
        }

        [Fact]
        public void JavaMillisecondsAndNumbersInText()
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // One day after the Unix epoch in UTC is 24 × 3600 × 1000 = 86,400,000 ms.
            Assert.Equal(86400000L, EtouchTools.ConverDateTimeToJavaMilliSecond(epoch.AddDays(1)));
            DateTime now = new DateTime(2026, 5, 1, 8, 30, 15, DateTimeKind.Local);
            // The round trip from a local time gives back the same DateTime; the chosen time has
            // whole seconds, so no sub-millisecond part can be lost.
            Assert.Equal(now, EtouchTools.ConvertJavaMiliSecondToDateTime(EtouchTools.ConverDateTimeToJavaMilliSecond(now)));

            EtouchTools tools = new EtouchTools();
            // The minus sign before the digits is kept, and text with no digits gives 1000.
            Assert.Equal(-3, tools.GetNumbersFromString("低温 -3℃"));
            Assert.Equal(1000, tools.GetNumbersFromString("微风"));
        }
    }
}
