/*
 * Holds four settable values for one item, a name, a source string, a URI and a background brush,
 * with no logic of its own.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ECalendar.View.Home
{
    public class HomePageMoreViewModel
    {
        public string Name { get; set; }
        public string Source { get; set; }
        public Uri URI { get; set; }
        public SolidColorBrush BackColor { get; set; }
    }
}
