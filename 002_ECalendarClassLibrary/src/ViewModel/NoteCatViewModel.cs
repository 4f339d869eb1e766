using System;
using System.Linq;
using System.ComponentModel;
using ECalendarClassLibrary.Helper;

namespace ECalendarClassLibrary.ViewModel
{
    /// <summary>
    /// One notebook in the notebook list. Only ImageUri raises PropertyChanged, because a web cover
    /// replaces the placeholder once it is downloaded.
    /// </summary>
    public class NoteCatViewModel : INotifyPropertyChanged
    {
        public int Id { get; set; }
        public string LabelName { get; set; }

        private string imageUri = "";
        public string ImageUri
        {
            get { return imageUri; }
            set
            {
                // A null is ignored, so the list can always test the value with StartsWith.
                if (value != null && value != imageUri)
                {
                    imageUri = value;
                    NotifyPropertyChanged("ImageUri");
                }
            }
        }

        /// <summary>
        /// Counted from the database on every read: the notes (lineType 1) of this notebook, less
        /// those deleted locally (flag 7). A notebook is only deleted while this is 0.
        /// </summary>
        public int NoteNum
        {
            get
            {
                return InstanceHelper.GetUserDataContext().Contents.Count(c => c.catId == Id && c.lineType == (int)ConstBase.ContentType.NOTE && c.flag != (int)ConstBase.SyncFlag.D);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
