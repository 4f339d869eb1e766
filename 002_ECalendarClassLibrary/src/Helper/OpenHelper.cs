/*
 * Checks whether a saved open-platform token is usable. It returns -1 for no token, 0 for a token
 * with no expiry or a past one, and 1 for a token whose expiry is still ahead. Keys are the enum
 * name plus a suffix, e.g. "SinaToken" and "SinaExpiresDate".
 */
using System;
using System.IO.IsolatedStorage;

namespace ECalendarClassLibrary.Helper
{
    public class OpenHelper
    {
        public static int IsOpenTokenAvailable(OpenPlatform plat)
        {
            var tokenKey = plat.ToString() + "Token";
            var dateKey = plat.ToString() + "ExpiresDate";
            string tk;
            if (IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>(tokenKey, out tk) && !String.IsNullOrEmpty(tk))
            {
                string date;
                if (IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>(dateKey, out date) && !String.IsNullOrEmpty(date))
                {
                    // A plain string comparison works because both sides use the zero-padded
                    // yyyy-MM-dd-HH-mm form; an expiry equal to the current minute counts as
                    // expired.
                    return (date.CompareTo(DateTime.Now.ToString("yyyy-MM-dd-HH-mm")) > 0) ? 1 : 0;
                }
                else 
                    return 0;
            }
            return -1;
        }

        public enum OpenPlatform
        {
            Sina = 0,
            Tencent = 1,
            Renren = 2,
            Baidu = 3
        }
    }
}
