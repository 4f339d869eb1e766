/*
 * Stateless helpers for parsing, date lookups, time conversion and form checks. They parse a
 * leading integer out of display text and look a date up in a per-year table of days off and
 * make-up workdays. They compute floating festivals from a year and month, convert between
 * DateTime and Java epoch milliseconds, and tell day from night by the local clock. They also
 * validate account form fields and decode a Base64 reply text. The only shared state is the
 * read-only holiday table, so the methods can be called in any order. Each floating-festival
 * method takes the month being shown and returns -1 when its day falls in another month, so a
 * caller can compare the result directly with a day number.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace EtouchFun
{
    /// <summary>
    /// 工具：字符串取数、法定节假日与调休、母亲节等不固定日期的节日、Java毫秒时间、昼夜、账号输入检查、找回密码回复的解码
    /// </summary>
    public class EtouchTools
    {
        /// <summary>
        /// 国务院办公厅每年公布的放假安排，2010-2026年（其他年份既不算放假也不算上班）。
        /// 每年一串："|"前为放假日（MMdd，"-"连起同月或跨月的日子），"|"后为调休上班日。
        /// </summary>
        private static readonly string[] holidayInfo = new string[] {
            "0101-0103,0213-0219,0403-0405,0501-0503,0614-0616,0922-0924,1001-1007|0220,0221,0612,0613,0919,0925,0926,1009", //2010
            "0101-0103,0202-0208,0403-0405,0430-0502,0604-0606,0910-0912,1001-1007|0130,0212,0402,1008,1009,1231", //2011
            "0101-0103,0122-0128,0402-0404,0429-0501,0622-0624,0930-1007|0121,0129,0331,0401,0428,0929", //2012
            "0101-0103,0209-0215,0404-0406,0429-0501,0610-0612,0919-0921,1001-1007|0105,0106,0216,0217,0407,0427,0428,0608,0609,0922,0929,1012", //2013
            "0101,0131-0206,0405-0407,0501-0503,0531-0602,0906-0908,1001-1007|0126,0208,0504,0928,1011", //2014
            "0101-0103,0218-0224,0404-0406,0501-0503,0620-0622,0903-0905,0926-0927,1001-1007|0104,0215,0228,0906,1010", //2015
            "0101-0103,0207-0213,0402-0404,0430-0502,0609-0611,0915-0917,1001-1007,1231|0206,0214,0612,0918,1008,1009", //2016
            "0101-0102,0127-0202,0402-0404,0429-0501,0528-0530,1001-1008,1230-1231|0122,0204,0401,0527,0930", //2017
            "0101,0215-0221,0405-0407,0429-0501,0616-0618,0922-0924,1001-1007,1230-1231|0211,0224,0408,0428,0929,0930,1229", //2018
            "0101,0204-0210,0405-0407,0501-0504,0607-0609,0913-0915,1001-1007|0202,0203,0428,0505,0929,1012", //2019
            "0101,0124-0202,0404-0406,0501-0505,0625-0627,1001-1008|0119,0426,0509,0628,0927,1010", //2020
            "0101-0103,0211-0217,0403-0405,0501-0505,0612-0614,0919-0921,1001-1007|0207,0220,0425,0508,0918,0926,1009", //2021
            "0101-0103,0131-0206,0403-0405,0430-0504,0603-0605,0910-0912,1001-1007,1231|0129,0130,0402,0424,0507,1008,1009", //2022
            "0101-0102,0121-0127,0405,0429-0503,0622-0624,0929-1006,1230-1231|0128,0129,0423,0506,0625,1007,1008", //2023
            "0101,0210-0217,0404-0406,0501-0505,0608-0610,0915-0917,1001-1007|0204,0218,0407,0428,0511,0914,0929,1012", //2024
            "0101,0128-0204,0404-0406,0501-0505,0531-0602,1001-1008|0126,0208,0427,0928,1011", //2025
            "0101-0103,0215-0223,0404-0406,0501-0505,0619-0621,0925-0927,1001-1007|0104,0214,0228,0509,0920,1010" //2026
        };

        /// <summary>
        /// This is the year at index 0 of holidayInfo, so the last covered year is holidayFirstYear
        /// + holidayInfo.Length - 1. Appending one string for a new year extends coverage with no
        /// other change.
        /// </summary>
        private const int holidayFirstYear = 2010;

        /// <summary>
        /// 白天为6点到18点（含6点，不含18点）
        /// </summary>
        public static bool isDay()
        {
            // This reads the phone's local clock, so the answer follows the device's time zone
            // rather than any city's.
            int hour = DateTime.Now.Hour;
            return hour >= 6 && hour < 18;
        }

        /// <summary>
        /// 字符串中的第一个整数（可带负号），如"-3℃"为-3、"3-4级"为3；没有数字返回1000
        /// </summary>
        public int GetNumbersFromString(string str)
        {
            // A null input is treated as empty and yields 1000 instead of throwing. Only the first
            // match is taken, so in "3-4级" the "-4" is never reached.
            Match match = Regex.Match(str ?? "", @"-?\d+");
            if (!match.Success)
            {
                // 1000 marks "no number found", so callers must compare against it before using
                // the result as a value.
                return 1000;
            }
            // A digit run too long for Int32 makes Convert.ToInt32 throw OverflowException.
            return Convert.ToInt32(match.Value);
        }

        /// <summary>
        /// 法定节假日：1为调休上班，2为放假，0为都不是（含数据表以外的年份）
        /// </summary>
        public int CheckIsHolidayOrWorkday(int year, int month, int day)
        {
            // Years outside the table return 0 before any indexing, so holidayInfo is never read
            // past its ends.
            if (year < holidayFirstYear || year >= holidayFirstYear + holidayInfo.Length)
            {
                return 0;
            }
            // The date is encoded as an MMdd integer, e.g. October 3 becomes 1003. This matches
            // the table entries once Convert.ToInt32 drops their leading zeros ("0101" becomes
            // 101).
            int date = month * 100 + day;
            string[] parts = holidayInfo[year - holidayFirstYear].Split('|');
            // Workdays are checked before holidays, so a date found in both lists reports 1.
            foreach (string item in parts[1].Split(','))
            {
                if (Convert.ToInt32(item) == date)
                {
                    return 1;
                }
            }
            foreach (string item in parts[0].Split(','))
            {
                // A single day such as "0405" splits into one element, so range[0] and
                // range[Length-1] coincide and the test becomes equality. A range compares by
                // plain integer order: in 2023, "0929-1006" covers 1003 because 929 <= 1003 <=
                // 1006, so the result is 2.
                string[] range = item.Split('-');
                if (date >= Convert.ToInt32(range[0]) && date <= Convert.ToInt32(range[range.Length - 1]))
                {
                    return 2;
                }
            }
            return 0;
        }

        /// <summary>
        /// 母亲节（5月第二个星期日）在year年month月的日子，不在该月返回-1
        /// </summary>
        public int GetMotherDay(int year, int month)
        {
            // Example for 2024: May 1 is a Wednesday, so NthWeekday returns 12.
            return month == 5 ? NthWeekday(year, 5, DayOfWeek.Sunday, 2) : -1;
        }

        /// <summary>
        /// 父亲节（6月第三个星期日）在year年month月的日子，不在该月返回-1
        /// </summary>
        public int GetFatherDay(int year, int month)
        {
            return month == 6 ? NthWeekday(year, 6, DayOfWeek.Sunday, 3) : -1;
        }

        /// <summary>
        /// 感恩节（11月第四个星期四）在year年month月的日子，不在该月返回-1
        /// </summary>
        public int GetThanksgiving(int year, int month)
        {
            return month == 11 ? NthWeekday(year, 11, DayOfWeek.Thursday, 4) : -1;
        }

        /// <summary>
        /// 复活节（公历算法，春分月圆后的第一个星期日，在3月22日至4月25日间）在year年month月的日子，不在该月返回-1
        /// </summary>
        public int GetEasterDay(int year, int month)
        {
            // These are the integer steps of the Gregorian Easter computus. Every division
            // truncates, and the formula depends on that truncation.
            int a = year % 19;
            int b = year / 100;
            int c = year % 100;
            int d = b / 4;
            int e = b % 4;
            int f = (b + 8) / 25;
            int g = (b - f + 1) / 3;
            int h = (19 * a + b - d - g + 15) % 30;
            int i = c / 4;
            int k = c % 4;
            int l = (32 + 2 * e + 2 * i - h - k) % 7;
            int m = (a + 11 * h + 22 * l) / 451;
            // Trace for 2024: a=10, b=20, c=24, h=4, l=5 and m=0, so h+l-7m+114 is 123. The month
            // is 123/31 = 3 and the day is 123%31+1 = 31, i.e. March 31.
            int easterMonth = (h + l - 7 * m + 114) / 31;
            int easterDay = (h + l - 7 * m + 114) % 31 + 1;
            return easterMonth == month ? easterDay : -1;
        }

        /// <summary>
        /// This takes the offset from the month's first weekday to the wanted weekday (0 to 6),
        /// adds 1 to make it a day number, then adds n-1 whole weeks. The result is at most 7n, so
        /// the n values used here (2 to 4) always land inside the month.
        /// </summary>
        private static int NthWeekday(int year, int month, DayOfWeek dayOfWeek, int n)
        {
            int first = (int)new DateTime(year, month, 1).DayOfWeek;
            return ((int)dayOfWeek - first + 7) % 7 + 1 + (n - 1) * 7;
        }

        /// <summary>
        /// 时间转为Java的毫秒数（自1970-1-1 UTC起），未指明时区的时间按本地时间
        /// </summary>
        public static long ConverDateTimeToJavaMilliSecond(DateTime time)
        {
            // ToUniversalTime treats an Unspecified kind as local and leaves a Utc value
            // unchanged. The cast to long drops sub-millisecond fractions toward zero.
            return (long)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        /// <summary>
        /// Java的毫秒数转为本地时间
        /// </summary>
        public static DateTime ConvertJavaMiliSecondToDateTime(long milliSecond)
        {
            // This is the inverse of ConverDateTimeToJavaMilliSecond: a round trip loses only
            // sub-millisecond precision, and the result's Kind is Local.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliSecond).ToLocalTime();
        }

        /// <summary>
        /// 用户名检查：合格返回空串，否则返回提示
        /// </summary>
        public string CheckUserName(string name)
        {
            // IsNullOrEmpty runs first so Trim is never called on null. A name of only spaces
            // counts as missing.
            if (string.IsNullOrEmpty(name) || name.Trim() == "")
            {
                return "请输入用户名";
            }
            // The limit counts the untrimmed string in UTF-16 chars, so leading or trailing spaces
            // count toward the 20.
            if (name.Length > 20)
            {
                return "用户名不能超过20个字符";
            }
            return "";
        }

        /// <summary>
        /// 密码检查（6-16位）：合格返回空串，否则返回提示
        /// </summary>
        public string CheckPwd(string pwd)
        {
            if (string.IsNullOrEmpty(pwd))
            {
                return "请输入密码";
            }
            // Length is counted in UTF-16 chars, and both 6 and 16 are accepted.
            if (pwd.Length < 6 || pwd.Length > 16)
            {
                return "密码长度应为6-16位";
            }
            return "";
        }

        /// <summary>
        /// 两次输入的密码是否一致：一致返回空串，否则返回提示
        /// </summary>
        public string CheckPwd(string pwd, string confirm)
        {
            // This is plain string equality: two nulls count as matching and no length is checked.
            // Callers therefore also need the one-argument CheckPwd.
            return pwd == confirm ? "" : "两次输入的密码不一致";
        }

        /// <summary>
        /// 邮箱检查：allowEmpty为真时可不填（注册），为假时必填（找回密码）；合格返回空串，否则返回提示
        /// </summary>
        public string CheckMail(string mail, bool allowEmpty)
        {
            if (string.IsNullOrEmpty(mail))
            {
                return allowEmpty ? "" : "请输入邮箱";
            }
            if (!Regex.IsMatch(mail, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            {
                return "邮箱格式不正确";
            }
            return "";
        }

        /// <summary>
        /// 找回密码回复中sec的解码。编码：提示文字的UTF-8字节，末尾可补若干0字节（调用处去掉"\0"），再做Base64。
        /// 服务端的编码即其逆：Convert.ToBase64String(Encoding.UTF8.GetBytes(text))。
        /// </summary>
        public static string TicketSimpleDecode(string ticket)
        {
            // Convert.FromBase64String throws FormatException on malformed text and
            // ArgumentNullException on null. Trailing zero bytes decode to '\0' characters that
            // stay in the returned string.
            return Encoding.UTF8.GetString(Convert.FromBase64String(ticket));
        }
    }
}
