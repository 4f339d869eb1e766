/*
 * Maps one row of the LINQ to SQL table Contents to a bindable object. Its columns hold a title,
 * note, category id, ring settings, two sets of year, month, date, hour and minute values, advance
 * and cycle settings, free-form data strings and a time stamp. Every column property follows one
 * setter pattern: skip equal values, raise PropertyChanging, write the field, raise
 * PropertyChanged, which feeds DataContext change tracking and UI bindings. JsonIgnore marks the
 * columns left out when Newtonsoft.Json serializes the object. CommandText_Insert gives a
 * parameterized SQL insert for code that writes rows without the mapping.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;
using Newtonsoft.Json;

namespace ECalendarClassLibrary.Model
{
    /// <summary>
    /// The Table attribute maps to Contents, and TableName repeats the name for raw queries.
    /// </summary>
    [Table(Name = "Contents")]
    public class ContentItem : INotifyPropertyChanged, INotifyPropertyChanging
    {
        public static string TableName = "Contents";
        /// <summary>
        /// Each KEY_ string equals a column name, and KEY_markColor has no matching property in
        /// this class.
        /// </summary>
        public static string KEY_id = "id";
        public static string KEY_sid = "sid";
        public static string KEY_flag = "flag";
        public static string KEY_isSyn = "isSyn";
        public static string KEY_tx = "tx";
        public static string KEY_lineType = "lineType";
        public static string KEY_title = "title";
        public static string KEY_note = "note";
        public static string KEY_catId = "catId";
        public static string KEY_isRing = "isRing";
        public static string KEY_ring = "ring";
        public static string KEY_isNormal = "isNormal";
        public static string KEY_syear = "syear";
        public static string KEY_smonth = "smonth";
        public static string KEY_sdate = "sdate";
        public static string KEY_shour = "shour";
        public static string KEY_sminute = "sminute";
        public static string KEY_nyear = "nyear";
        public static string KEY_nmonth = "nmonth";
        public static string KEY_ndate = "ndate";
        public static string KEY_nhour = "nhour";
        public static string KEY_nminute = "nminute";
        public static string KEY_advance = "advance";
        public static string KEY_cycle = "cycle";
        public static string KEY_cycleWeek = "cycleWeek";
        public static string KEY_data = "data";
        public static string KEY_otherData = "otherData";
        public static string KEY_time = "time";
        public static string KEY_isTop = "isTop";
        public static string KEY_markColor = "markColor";

        public const string CommandText_Insert = 
@"
insert into [NoteFestSche]
(sid,flag,isSyn,tx,
 lineType,title,note,catId,isRing,
 ring,isNormal,syear,smonth,sdate,
 shour,sminute,nyear,nmonth,ndate,
 nhour,nminute,advance,cycle,cycleWeek,
 data,otherData,time,isTop,markColor)
values 
(@sid,@flag,@isSyn,@tx,
 @lineType,@title,@note,@catId,@isRing,
 @ring,@isNormal,@syear,@smonth,@sdate,
 @shour,@sminute,@nyear,@nmonth,@ndate,
 @nhour,@nminute,@advance,@cycle,@cycleWeek,
 @data,@otherData,@time,@isTop,@markColor)";


        /// <summary>
        /// Numeric fields start at 0 and string fields at "", so a fresh item has no nulls until a
        /// setter is given null, which every setter here accepts.
        /// </summary>
        private int _id;
        private long _sid;
        private int _flag;
        private int _isSyn;
        private long _tx;
        private int _lineType;
        private string _title = "";
        private string _note = "";
        private long _catId;
        private int _isRing;
        private string _ring = "";
        private int _isNormal;
        private int _syear;
        private int _smonth;
        private int _sdate;
        private int _shour;
        private int _sminute;
        private int _nyear;
        private int _nmonth;
        private int _ndate;
        private int _nhour;
        private int _nminute;
        private int _advance;
        private int _cycle;
        private int _cycleWeek;
        private string _data = "";
        private string _otherData = "";
        private long _time;
        private bool _isTop;

        /// <summary>
        /// id is excluded from JSON and generated by the database on insert, then read back through
        /// AutoSync.OnInsert, so before the row is submitted it stays 0.
        /// </summary>
        [JsonIgnore]
        [Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]
        public int id
        {
            get { return _id; }
            set
            {
                // Equal values return early, so re-assigning the same value raises no events.
                if (_id != value)
                {
                    NotifyPropertyChanging("id");
                    _id = value;
                    NotifyPropertyChanged("id");
                }
            }
        }

        /// <summary>
        /// sid, flag, isSyn, tx, lineType and isTop all carry JsonIgnore, so serialized output
        /// drops them while the database still stores them.
        /// </summary>
        [JsonIgnore]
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

        [JsonIgnore]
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

        [JsonIgnore]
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

        [JsonIgnore]
        [Column]
        public long tx
        {
            get { return _tx; }
            set
            {
                if (_tx != value)
                {
                    NotifyPropertyChanging("tx");
                    _tx = value;
                    NotifyPropertyChanged("tx");
                }
            }
        }

        [JsonIgnore]
        [Column]
        public int lineType
        {
            get { return _lineType; }
            set
            {
                if (_lineType != value)
                {
                    NotifyPropertyChanging("lineType");
                    _lineType = value;
                    NotifyPropertyChanged("lineType");
                }
            }
        }

        /// <summary>
        /// title is the first column that reaches JSON output. Like note, ring, data and otherData,
        /// it has no length or null check.
        /// </summary>
        [Column]
        public string title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    NotifyPropertyChanging("title");
                    _title = value;
                    NotifyPropertyChanged("title");
                }
            }
        }

        [Column]
        public string note
        {
            get { return _note; }
            set
            {
                if (_note != value)
                {
                    NotifyPropertyChanging("note");
                    _note = value;
                    NotifyPropertyChanged("note");
                }
            }
        }

        /// <summary>
        /// catId is stored as a long, and nothing here ties it to an existing row.
        /// </summary>
        [Column]
        public long catId
        {
            get { return _catId; }
            set
            {
                if (_catId != value)
                {
                    NotifyPropertyChanging("catId");
                    _catId = value;
                    NotifyPropertyChanged("catId");
                }
            }
        }

        /// <summary>
        /// isRing is an int rather than a bool, so any int is stored as given, and the ring string
        /// is set separately.
        /// </summary>
        [Column]
        public int isRing
        {
            get { return _isRing; }
            set
            {
                if (_isRing != value)
                {
                    NotifyPropertyChanging("isRing");
                    _isRing = value;
                    NotifyPropertyChanged("isRing");
                }
            }
        }

        [Column]
        public string ring
        {
            get { return _ring; }
            set
            {
                if (_ring != value)
                {
                    NotifyPropertyChanging("ring");
                    _ring = value;
                    NotifyPropertyChanged("ring");
                }
            }
        }

        /// <summary>
        /// isNormal is likewise an int, stored as given without interpretation.
        /// </summary>
        [Column]
        public int isNormal
        {
            get { return _isNormal; }
            set
            {
                if (_isNormal != value)
                {
                    NotifyPropertyChanging("isNormal");
                    _isNormal = value;
                    NotifyPropertyChanged("isNormal");
                }
            }
        }

        /// <summary>
        /// syear through sminute are independent ints with no range checks, so a setter stores
        /// smonth 13 or shour 25 as given, and nothing here checks that they form a real date.
        /// </summary>
        [Column]
        public int syear
        {
            get { return _syear; }
            set
            {
                if (_syear != value)
                {
                    NotifyPropertyChanging("syear");
                    _syear = value;
                    NotifyPropertyChanged("syear");
                }
            }
        }
        [Column]
        public int smonth
        {
            get { return _smonth; }
            set
            {
                if (_smonth != value)
                {
                    NotifyPropertyChanging("smonth");
                    _smonth = value;
                    NotifyPropertyChanged("smonth");
                }
            }
        }
        [Column]
        public int sdate
        {
            get { return _sdate; }
            set
            {
                if (_sdate != value)
                {
                    NotifyPropertyChanging("sdate");
                    _sdate = value;
                    NotifyPropertyChanged("sdate");
                }
            }
        }
        [Column]
        public int shour
        {
            get { return _shour; }
            set
            {
                if (_shour != value)
                {
                    NotifyPropertyChanging("shour");
                    _shour = value;
                    NotifyPropertyChanged("shour");
                }
            }
        }
        [Column]
        public int sminute
        {
            get { return _sminute; }
            set
            {
                if (_sminute != value)
                {
                    NotifyPropertyChanging("sminute");
                    _sminute = value;
                    NotifyPropertyChanged("sminute");
                }
            }
        }

        /// <summary>
        /// nyear through nminute form a second set with the same lack of checks. Setting one never
        /// updates the others, so each field raises only its own events.
        /// </summary>
        [Column]
        public int nyear
        {
            get { return _nyear; }
            set
            {
                if (_nyear != value)
                {
                    NotifyPropertyChanging("nyear");
                    _nyear = value;
                    NotifyPropertyChanged("nyear");
                }
            }
        }
        [Column]
        public int nmonth
        {
            get { return _nmonth; }
            set
            {
                if (_nmonth != value)
                {
                    NotifyPropertyChanging("nmonth");
                    _nmonth = value;
                    NotifyPropertyChanged("nmonth");
                }
            }
        }
        [Column]
        public int ndate
        {
            get { return _ndate; }
            set
            {
                if (_ndate != value)
                {
                    NotifyPropertyChanging("ndate");
                    _ndate = value;
                    NotifyPropertyChanged("ndate");
                }
            }
        }
        [Column]
        public int nhour
        {
            get { return _nhour; }
            set
            {
                if (_nhour != value)
                {
                    NotifyPropertyChanging("nhour");
                    _nhour = value;
                    NotifyPropertyChanged("nhour");
                }
            }
        }
        [Column]
        public int nminute
        {
            get { return _nminute; }
            set
            {
                if (_nminute != value)
                {
                    NotifyPropertyChanging("nminute");
                    _nminute = value;
                    NotifyPropertyChanged("nminute");
                }
            }
        }

        /// <summary>
        /// advance, cycle and cycleWeek are plain ints that this class stores without interpreting.
        /// </summary>
        [Column]
        public int advance
        {
            get { return _advance; }
            set
            {
                if (_advance != value)
                {
                    NotifyPropertyChanging("advance");
                    _advance = value;
                    NotifyPropertyChanged("advance");
                }
            }
        }

        [Column]
        public int cycle
        {
            get { return _cycle; }
            set
            {
                if (_cycle != value)
                {
                    NotifyPropertyChanging("cycle");
                    _cycle = value;
                    NotifyPropertyChanged("cycle");
                }
            }
        }

        [Column]
        public int cycleWeek
        {
            get { return _cycleWeek; }
            set
            {
                if (_cycleWeek != value)
                {
                    NotifyPropertyChanging("cycleWeek");
                    _cycleWeek = value;
                    NotifyPropertyChanged("cycleWeek");
                }
            }
        }

        /// <summary>
        /// data and otherData are free-form strings that the class never parses.
        /// </summary>
        [Column]
        public string data
        {
            get { return _data; }
            set
            {
                if (_data != value)
                {
                    NotifyPropertyChanging("data");
                    _data = value;
                    NotifyPropertyChanged("data");
                }
            }
        }

        [Column]
        public string otherData
        {
            get { return _otherData; }
            set
            {
                if (_otherData != value)
                {
                    NotifyPropertyChanging("otherData");
                    _otherData = value;
                    NotifyPropertyChanged("otherData");
                }
            }
        }

        /// <summary>
        /// time is a long with no unit enforced here.
        /// </summary>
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

        [JsonIgnore]
        [Column]
        public bool isTop
        {
            get { return _isTop; }
            set
            {
                if (_isTop != value)
                {
                    NotifyPropertyChanging("isTop");
                    _isTop = value;
                    NotifyPropertyChanged("isTop");
                }
            }
        }

        #region INotifyPropertyChanged
        /// <summary>
        /// The empty starting delegate means raising the event never needs a null check, even
        /// before any DataContext or binding subscribes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Called after the write, so handlers reading the property already get the new value.
        /// </summary>
        void NotifyPropertyChanged(String propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion I Notify property Changed 

        #region INotifyPropertyChanging
        public event PropertyChangingEventHandler PropertyChanging = delegate { };
        /// <summary>
        /// Must fire before the field is written so a tracker can record the old value, and every
        /// setter keeps that order.
        /// </summary>
        void NotifyPropertyChanging(String propertyName)
        {
            PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
        }
        #endregion INotifyPropertyChanging 

    }
}
