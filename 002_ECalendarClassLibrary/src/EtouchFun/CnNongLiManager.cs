/*
 * Converts between Gregorian and lunar dates by counting days from baseDate and reading month
 * lengths from lunarInfo. calGongliToNongli subtracts whole lunar years, then months, from that
 * count until the rest falls inside one month. nongliToGongli adds the same lengths back and moves
 * baseDate forward. Both rely on leapMonth, monthDays, leapDays and yearDays reading one table, so
 * lunar years outside 1900–2070 index past it.
 */
using System;

namespace EtouchFun
{
    /// <summary>
    /// 农历：公历与农历互转（农历1900年正月初一即公历1900-1-31起，至农历2070年止），闰月、月大小、干支、生肖。
    /// 干支数：天干为数%10，地支为数%12（0为甲子）。年干支数=农历年-1864；月干支数以节令换月，
    /// 按公历1900年1月小寒前为12（丙子）逐月加一；日干支数=距1900-1-31的天数+40（该日甲辰）。
    /// 月、日干支数不取60的余数，一直递增，可用于星宿等更长的周期。
    /// </summary>
    public class CnNongLiManager
    {
        /// <summary>
        /// 农历年信息，1900-2070年。低4位为闰月月份（0为无闰月）；第15至4位依次为正月至腊月，1为大月（30天）、
        /// 0为小月（29天）；第16位为闰月的大小。
        /// </summary>
        private static readonly int[] lunarInfo = new int[] {
            0x04bd8,0x04ae0,0x0a570,0x054d5,0x0d260,0x0d950,0x16554,0x056a0,0x09ad0,0x055d2, //1900-1909
            0x04ae0,0x0a5b6,0x0a4d0,0x0d250,0x1d255,0x0b540,0x0d6a0,0x0ada2,0x095b0,0x14977, //1910-1919
            0x04970,0x0a4b0,0x0b4b5,0x06a50,0x06d40,0x1ab54,0x02b60,0x09570,0x052f2,0x04970, //1920-1929
            0x06566,0x0d4a0,0x0ea50,0x16a95,0x05ad0,0x02b60,0x186e3,0x092e0,0x1c8d7,0x0c950, //1930-1939
            0x0d4a0,0x1d8a6,0x0b550,0x056a0,0x1a5b4,0x025d0,0x092d0,0x0d2b2,0x0a950,0x0b557, //1940-1949
            0x06ca0,0x0b550,0x15355,0x04da0,0x0a5b0,0x14573,0x052b0,0x0a9a8,0x0e950,0x06aa0, //1950-1959
            0x0aea6,0x0ab50,0x04b60,0x0aae4,0x0a570,0x05260,0x0f263,0x0d950,0x05b57,0x056a0, //1960-1969
            0x096d0,0x04dd5,0x04ad0,0x0a4d0,0x0d4d4,0x0d250,0x0d558,0x0b540,0x0b6a0,0x195a6, //1970-1979
            0x095b0,0x049b0,0x0a974,0x0a4b0,0x0b27a,0x06a50,0x06d40,0x0af46,0x0ab60,0x09570, //1980-1989
            0x04af5,0x04970,0x064b0,0x074a3,0x0ea50,0x06b58,0x05ac0,0x0ab60,0x096d5,0x092e0, //1990-1999
            0x0c960,0x0d954,0x0d4a0,0x0da50,0x07552,0x056a0,0x0abb7,0x025d0,0x092d0,0x0cab5, //2000-2009
            0x0a950,0x0b4a0,0x0baa4,0x0ad50,0x055d9,0x04ba0,0x0a5b0,0x15176,0x052b0,0x0a930, //2010-2019
            0x07954,0x06aa0,0x0ad50,0x05b52,0x04b60,0x0a6e6,0x0a4e0,0x0d260,0x0ea65,0x0d530, //2020-2029
            0x05aa0,0x076a3,0x096d0,0x04afb,0x04ad0,0x0a4d0,0x1d0b6,0x0d250,0x0d520,0x0dd45, //2030-2039
            0x0b5a0,0x056d0,0x055b2,0x049b0,0x0a577,0x0a4b0,0x0aa50,0x1b255,0x06d20,0x0ada0, //2040-2049
            0x14b63,0x09370,0x049f8,0x04970,0x064b0,0x168a6,0x0ea50,0x06b20,0x1a6c4,0x0aae0, //2050-2059
            0x092e0,0x0d2e3,0x0c960,0x0d557,0x0d4a0,0x0da50,0x05d55,0x056a0,0x0a6d0,0x055d4, //2060-2069
            0x052d0 //2070
        };

        /// <summary>
        /// Day offset 0 for both conversions: 1900-01-31 is lunar 1900, month 1, day 1.
        /// </summary>
        private static readonly DateTime baseDate = new DateTime(1900, 1, 31);

        public static string[] lunarMonth = new string[] { "正月", "二月", "三月", "四月", "五月", "六月", "七月", "八月", "九月", "十月", "冬月", "腊月" };

        public static string[] lunarDate = new string[] { "初一", "初二", "初三", "初四", "初五", "初六", "初七", "初八", "初九", "初十",
            "十一", "十二", "十三", "十四", "十五", "十六", "十七", "十八", "十九", "二十",
            "廿一", "廿二", "廿三", "廿四", "廿五", "廿六", "廿七", "廿八", "廿九", "三十" };

        internal static readonly string[] Gan = new string[] { "甲", "乙", "丙", "丁", "戊", "己", "庚", "辛", "壬", "癸" };
        internal static readonly string[] Zhi = new string[] { "子", "丑", "寅", "卯", "辰", "巳", "午", "未", "申", "酉", "戌", "亥" };
        internal static readonly string[] Animals = new string[] { "鼠", "牛", "虎", "兔", "龙", "蛇", "马", "羊", "猴", "鸡", "狗", "猪" };

        /// <summary>
        /// 农历y年闰哪个月，没有闰月返回0
        /// </summary>
        public int leapMonth(int y)
        {
            return lunarInfo[y - 1900] & 0xf;
        }

        /// <summary>
        /// 农历y年m月（非闰月）的天数
        /// </summary>
        public int monthDays(int y, int m)
        {
            // 0x10000 >> m picks bit 16 - m: month 1 tests 0x8000 and month 12 tests 0x10, so the
            // low four leap bits are never read here.
            return (lunarInfo[y - 1900] & (0x10000 >> m)) != 0 ? 30 : 29;
        }

        private int leapDays(int y)
        {
            if (leapMonth(y) == 0)
            {
                return 0;
            }
            // Bit 16 sits above all twelve month bits and gives the leap month's length.
            return (lunarInfo[y - 1900] & 0x10000) != 0 ? 30 : 29;
        }

        private int yearDays(int y)
        {
            // Twelve months plus the leap month, if any; with no leap month and six big months
            // this is 6 × 30 + 6 × 29 = 354.
            int sum = leapDays(y);
            for (int m = 1; m <= 12; m++)
            {
                sum += monthDays(y, m);
            }
            return sum;
        }

        /// <summary>
        /// 公历转农历。返回：[0]农历年 [1]农历月(1-12) [2]农历日(1-30) [3]年干支数 [4]月干支数 [5]日干支数 [6]是否闰月(1为闰月)
        /// </summary>
        public int[] calGongliToNongli(int y, int m, int d)
        {
            int offset = (new DateTime(y, m, d) - baseDate).Days;
            int[] result = new int[7];
            // 1900-01-31 has offset 0 and number 40, which cyclicalm shows as 甲辰 (40 % 10 = 0, 40
            // % 12 = 4).
            result[5] = offset + 40;
            int firstNode = CnJieQiManager.TermDay(y, (m - 1) * 2);
            // The month number steps up on the day of the month's first solar term, not on the
            // 1st: before that day in January 1900 it is 0 + 1 + 11 = 12, and from it on 13.
            result[4] = (y - 1900) * 12 + m + 11 + (d >= firstNode ? 1 : 0);

            int year = 1900;
            while (offset >= yearDays(year))
            {
                offset -= yearDays(year);
                year++;
            }
            int leap = leapMonth(year);
            int month = 1;
            bool isLeap = false;
            while (true)
            {
                int days = isLeap ? leapDays(year) : monthDays(year, month);
                if (offset < days)
                {
                    break;
                }
                offset -= days;
                // A leap month follows the ordinary month of the same number: after month leap the
                // loop stays on that number with isLeap set, and only moves on after the leap
                // copy.
                if (!isLeap && month == leap)
                {
                    isLeap = true;
                }
                else
                {
                    isLeap = false;
                    month++;
                }
            }
            result[0] = year;
            result[1] = month;
            // offset counts from 0, so offset 0 is day 1 (初一).
            result[2] = offset + 1;
            // Uses the lunar year, so a date before the lunar new year gets the previous year's
            // number; 1984 gives 120, that is 甲子.
            result[3] = year - 1864;
            result[6] = isLeap ? 1 : 0;
            return result;
        }

        /// <summary>
        /// 农历转公历。isLeap为真且该月是闰月时取闰月。返回：[0]年 [1]月 [2]日
        /// </summary>
        public int[] nongliToGongli(int y, int m, int d, bool isLeap)
        {
            int offset = 0;
            for (int i = 1900; i < y; i++)
            {
                offset += yearDays(i);
            }
            int leap = leapMonth(y);
            for (int i = 1; i < m; i++)
            {
                offset += monthDays(y, i);
                // The leap month lies between months leap and leap + 1, so it is counted once m is
                // past it.
                if (i == leap)
                {
                    offset += leapDays(y);
                }
            }
            // For the leap copy of month m, the ordinary month m comes first and is skipped over
            // as well.
            if (isLeap && m == leap)
            {
                offset += monthDays(y, m);
            }
            DateTime date = baseDate.AddDays(offset + d - 1);
            return new int[] { date.Year, date.Month, date.Day };
        }

        /// <summary>
        /// 干支数对应的干支名，如0为甲子
        /// </summary>
        public string cyclicalm(int num)
        {
            // num must not be negative: C# % keeps the sign, and a negative remainder would index
            // outside Gan and Zhi.
            return Gan[num % 10] + Zhi[num % 12];
        }

        /// <summary>
        /// 农历年的生肖
        /// </summary>
        public string AnimalsYear(int y)
        {
            // Year 4 maps to 鼠, so 1984 gives 1980 % 12 = 0, 鼠.
            return Animals[(y - 4) % 12];
        }
    }
}
