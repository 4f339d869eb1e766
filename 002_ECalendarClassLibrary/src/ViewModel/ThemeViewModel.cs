/*
 * Describes one selectable theme for binding. Its message, messBack and checkVisible properties
 * raise PropertyChanged on every non-empty assignment, and the rest are plain properties.
 * messVisible is computed from type.
 */
using System.ComponentModel;
using Microsoft.Phone.Shell;

namespace ECalendarClassLibrary.ViewModel
{
    public class ThemeViewModel : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        public int themid { get; set; }
        public bool isCurrent { get; set; }
        public string icon { get; set; }
        public string title { get; set; }
        public string background { get; set; }
        public int type { get; set; }

        public int download { get; set; }
        public string messVisible
        {
            get
            {
                // When type is 1 the result is "Visible"; any other value gives "Collapsed". Both
                // are the names of the visibility states.
                if (type == 1)
                    return "Visible";
                else
                    return "Collapsed"; 
            }
        }
        private string _message = "下载";
        public string message {
            get { return _message; }
            set {
                // Null or empty input is ignored, so message is never empty. Assigning the same
                // value still raises the event.
                if (!string.IsNullOrEmpty(value)) {
                    _message = value;
                    OnPropertyChanged("message");
                }
            }
        }

        private string _messBack = "Green";
        public string messBack
        {
            get { return _messBack; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _messBack = value;
                    OnPropertyChanged("messBack");
                }
            }
        }

        private string _checkVisible = "Collapsed";
        public string checkVisible
        {
            get { return _checkVisible; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _checkVisible = value;
                    OnPropertyChanged("checkVisible");
                }
            }
        }

        protected void OnPropertyChanged(string name)
        {
            // Reading the event into a local first avoids calling a handler that was removed
            // between the check and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

    }
}
