/*
 * Declares four plain data classes with no behaviour, each pairing one numeric property with one
 * string name property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ECalendar.Common;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace ECalendar.View
{
    public class SinaUser
    {
        public long id { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// Unlike the other three classes, its numeric property is ret rather than a uid or id.
    /// </summary>
    public class QQUser
    {
        public int ret { get; set; }
        public string nickname { get; set; }
    }

    public class RenrenUser
    {
        public int uid { get; set; }
        public string name { get; set; }
    }

    public class BaiduUser
    {
        /// <summary>
        /// Unsigned, so this property cannot hold negative values.
        /// </summary>
        public uint uid { get; set; }
        public string uname { get; set; }
    }
}
