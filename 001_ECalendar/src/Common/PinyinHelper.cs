using System;
using System.Text;

namespace ECalendar.Common
{
    /// <summary>
    /// Pinyin initials of Chinese characters. The first level of GB2312 (the 3755 common characters)
    /// is ordered by pinyin, so the first character of each initial starts a range of codes.
    /// </summary>
    public static class PinyinHelper
    {
        private const string Initials = "abcdefghjklmnopqrstwxyz";
        // The first level-one character of each initial above, then the last level-one character.
        private const string Bounds = "啊芭擦搭蛾发噶哈击喀垃妈拿哦啪期然撒塌挖昔压匝座";
        private static readonly Encoding gb2312;
        private static readonly int[] boundCodes = new int[Bounds.Length];

        static PinyinHelper()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            gb2312 = Encoding.GetEncoding("gb2312");
            for (int i = 0; i < Bounds.Length; i++)
            {
                boundCodes[i] = GetCode(Bounds[i]);
            }
        }

        /// <summary>
        /// The text with each common Chinese character replaced by its pinyin initial ("张三" gives "zs");
        /// any other character stays as it is.
        /// </summary>
        public static string GetPinyin(string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return "";
            }
            StringBuilder pinyin = new StringBuilder();
            foreach (char c in text)
            {
                int code = GetCode(c);
                int i = Initials.Length - 1;
                while (i >= 0 && code < boundCodes[i])
                {
                    i--;
                }
                pinyin.Append(i >= 0 && code <= boundCodes[Initials.Length] ? Initials[i] : c);
            }
            return pinyin.ToString();
        }

        private static int GetCode(char c)
        {
            byte[] bytes = gb2312.GetBytes(c.ToString());
            return bytes.Length == 2 ? bytes[0] * 256 + bytes[1] : -1;
        }
    }
}
