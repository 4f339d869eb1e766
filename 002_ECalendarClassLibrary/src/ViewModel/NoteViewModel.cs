/*
 * Holds one note's fields for display binding. On every read, text properties swap carriage
 * returns for spaces and are cut to fixed lengths, and the start fields are formatted as a short
 * date and time. Only ImageUri and IsNotStart raise PropertyChanged. The other properties are
 * plain, so bound views do not see their later changes.
 */
using System;
using System.Linq;
using System.ComponentModel;
using Microsoft.Phone.Shell;

namespace ECalendarClassLibrary.ViewModel
{
    public class NoteViewModel : INotifyPropertyChanged
    {
        public int id { get; set; }
        public int isSyn { get; set; }
        /// <summary>
        /// The backing value starts empty and the setter ignores null, so the getter's Replace
        /// never runs on null.
        /// </summary>
        private string _note = "";
        public string note
        {
            get { 
                
                // Only the returned copy is changed; _note keeps the full text. For example, a
                // 20-character note returns its first 17 characters with no marker.
                string val = _note.Replace('\r', ' ');
                   
                if (val.Length > 17)
                {
                    return val.Substring(0, 17);
                }
                else
                {
                    return val;
                
                }
            }
            set {
                if (value != null)
                {
                    _note = value;
                }
            }
        }
        public string noteFull { get; set; }

        private string _title = "";
        public string title { 
            get{
                   string  val =_title.Replace('\r',' ');

                // A 40-character title returns 33 characters plus "...", 36 in all. A title of
                // exactly 33 characters is returned whole.
                if (val.Length > 33)
                {
                    return val.Substring(0, 33) + "...";
                }
                else
                {
                    return val;
                
                }
            }
            set {
                if (value != null)
                {
                    _title = value;
                }
            }
        }
        public long catId { get; set; }
        private string _labelName = "";
        public string labelName { 
            get{
                    string  val =_labelName.Replace('\r',' ');

                // A label is cut to 10 characters with no ellipsis.
                if (val.Length > 10)
                {
                    return val.Substring(0, 10);
                }
                else
                {
                    return val;

                }
            
            }
            set {
                if (value != null)
                {
                    _labelName = value;
                }
            }
        }
        public int syear { get; set; }
        public int smonth { get; set; }
        public int sdate { get; set; }
        public int shour { get; set; }
        public int sminute { get; set; }
        public string dateTimeShow
        {
            get { 
                
                // The year is checked against the clock on each read. With month 3, day 5, 9:07, a
                // note from the current year shows "03-05 09:07". Any other year shows the year
                // first, as in "Y-03-05 09:07".
                if(syear == DateTime.Now.Year)
                {
                    return string.Format("{0:D2}-{1:D2} {2:D2}:{3:D2}",
                            smonth, sdate,  shour, sminute);
                }
                else
                {
                return string.Format("{0}-{1:D2}-{2:D2} {3:D2}:{4:D2}",
                                syear, smonth, sdate, shour, sminute);
                }
            }
        }
        public string data { get; set; }

        private string imageUri = "";
        public string ImageUri
        {
            get { return imageUri; }
            set
            {
                if (value != null)
                {
                    // Null is ignored, and the event fires only when the value actually differs.
                    if (value != imageUri)
                    {
                        imageUri = value;
                        NotifyPropertyChanged("ImageUri");
                    }
                }
            }
        }

        private String isNotStart;
        public String IsNotStart
        {
            get
            {
                // This searches the live tiles on every read. A note counts as pinned when a
                // tile's uri ends with "DetailView.xaml?id=" followed by its id.
                ShellTile tileToFind = ShellTile.ActiveTiles.
                    FirstOrDefault(f => (f.NavigationUri.OriginalString.EndsWith("DetailView.xaml?id=" + id)));

                // The value is the string "True" when no tile is found, meaning the note is not
                // pinned, and "False" otherwise.
                string s = tileToFind == null ? "True" : "False";
                // The getter itself raises the change, and only when the tile state differs from
                // the cached value. Because isNotStart starts as null, the first read always
                // raises it if a handler is attached.
                if (isNotStart != s)
                {
                    isNotStart = s;
                    NotifyPropertyChanged("IsNotStart");
                }

                return isNotStart;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(String propertyName)
        {
            // Copying to a local keeps a handler removed after the null check from being called as
            // null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
