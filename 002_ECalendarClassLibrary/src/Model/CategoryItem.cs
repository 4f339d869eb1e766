/*
 * Maps one row of the LINQ to SQL table Categories to a bindable object with seven columns: an
 * identity key, sid, flag, isSyn, labelName, image and time. Every column property uses the same
 * setter pattern. It compares against its backing field, raises PropertyChanging before the write
 * and PropertyChanged after it, which lets a DataContext track edits and lets bound views refresh.
 * Static KEY_ strings repeat the column names for code that builds queries or reads values by
 * name.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;

namespace ECalendarClassLibrary.Model
{
    /// <summary>
    /// The Table attribute binds the class to the Categories table, and TableName holds the same
    /// text as a plain string.
    /// </summary>
    [Table(Name = "Categories")]
    public class CategoryItem : INotifyPropertyChanged,INotifyPropertyChanging
    {
        public static string TableName = "Categories";
        /// <summary>
        /// Each KEY_ value equals the name of the matching mapped property, so renaming a property
        /// without its key string leaves the two out of step.
        /// </summary>
        public static string KEY_id = "id";
        public static string KEY_sid = "sid";
        public static string KEY_flag = "flag";
        public static string KEY_isSyn = "isSyn";
        public static string KEY_labelName = "labelName";
        public static string KEY_image = "image";
        public static string KEY_time = "time";

        private int _id;
        private long _sid;
        private int _flag;
        private int _isSyn;
        /// <summary>
        /// name
        /// </summary>
        private string _labelName = "";
        /// <summary>
        /// labelName and image start as empty strings rather than null, so a new item reads ""
        /// until assigned, though their setters still accept null.
        /// </summary>
        private string _image = "";
        private long _time;

        /// <summary>
        /// The database generates id on insert and AutoSync.OnInsert copies it back to the object
        /// afterwards, so before the row is submitted the value stays 0.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]
        public int id
        {
            get { return _id; }
            set
            {
                // Equal values return without events, so assigning the same id twice raises
                // nothing.
                if (_id != value)
                {
                    NotifyPropertyChanging("id");
                    _id = value;
                    NotifyPropertyChanged("id");
                }
            }
        }


        [Column]
        public long sid
        {
            get { return _sid; }
            set
            {
                if (_sid != value)
                {
                    NotifyPropertyChanging("sid");
                    _sid = value;
                    NotifyPropertyChanged("sid");
                }
            }
        }
        [Column]
        public int flag
        {
            get { return _flag; }
            set
            {
                if (_flag != value)
                {
                    NotifyPropertyChanging("flag");
                    _flag = value;
                    NotifyPropertyChanged("flag");
                }
            }
        }
        [Column]
        public int isSyn
        {
            get { return _isSyn; }
            set
            {
                if (_isSyn != value)
                {
                    NotifyPropertyChanging("isSyn");
                    _isSyn = value;
                    NotifyPropertyChanged("isSyn");
                }
            }
        }

        [Column]
        public string labelName
        {
            get { return _labelName; }
            set
            {
                if (_labelName != value)
                {
                    NotifyPropertyChanging("labelName");
                    _labelName = value;
                    NotifyPropertyChanged("labelName");
                }
            }
        }

        [Column]
        public string image
        {
            get { return _image; }
            set
            {
                if (_image != value)
                {
                    NotifyPropertyChanging("image");
                    _image = value;
                    NotifyPropertyChanged("image");
                }
            }
        }

        [Column]
        public long time
        {
            get { return _time; }
            set
            {
                if (_time != value)
                {
                    NotifyPropertyChanging("time");
                    _time = value;
                    NotifyPropertyChanged("time");
                }
            }
        }
        #region INotifyPropertyChanged
        /// <summary>
        /// Starting each event with an empty delegate keeps the invoke in NotifyPropertyChanged
        /// from hitting null when nobody has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        void NotifyPropertyChanged(String propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion I Notify property Changed 

        #region INotifyPropertyChanging
        public event PropertyChangingEventHandler PropertyChanging = delegate { };
        /// <summary>
        /// Must run before the backing field changes, as every setter here does, so listeners still
        /// see the old value.
        /// </summary>
        void NotifyPropertyChanging(String propertyName)
        {
            PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
        }
        #endregion INotifyPropertyChanging 

    }
}
