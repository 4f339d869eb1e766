/*
 * Holds one row of the old ecalendarFestival table, filled by SQLiteCommand.ExecuteQuery in
 * DataMigrationService, as private fields behind get/set properties with no checks. The migration
 * copies year through minute into both date sets of the new item. It uses name, content, ring, the
 * lunar flag, type, cycle and cycleweek to fill the remaining fields. The constructor seeds only
 * festivalContent and reminderName; every other field starts at its type default.
 */
using System;

namespace ECalendarClassLibrary.Model.OldModels
{
    public class FestivalModel
    {
        private int _id;
        private int _sid;
        private int _flag;
        private int _isSyn;
        private string _festivalName;
        private string _festivalTitle;
        private string _festivalContent;
        private int _year;
        private int _month;
        private int _date;
        private int _hour;
        private int _minute;
        private int _nyear;
        private int _nmonth;
        private int _ndate;
        private int _nhour;
        private int _nminute;
        /// <summary>
        /// The migration reads 1 as a lunar date and maps it to isNormal 0; any other value maps to
        /// isNormal 1.
        /// </summary>
        private int _normalOrChina;//是否为农历
        /// <summary>
        /// The migration copies this as is except for 4, which becomes 3 with a weekday mask built
        /// from cycleweek. A value of 3 takes its single weekday from the start date.
        /// </summary>
        private int _cycle;
        /// <summary>
        /// Holds either the text 每一天, which the migration turns into all seven day bits, or day
        /// names separated by commas and matched against ConstBase.WEEKDAYSINCH.
        /// </summary>
        private string _cycleweek;
        /// <summary>
        /// Only rows with type above 1 are migrated: 2 becomes a birthday, 3 an anniversary, and
        /// any other value a countdown.
        /// </summary>
        private int _type;
        /// <summary>
        /// Copied to the new item as isRing 1 for true and 0 for false.
        /// </summary>
        private bool _isRing;
        private long _time;
        private string _reminderName;
        private int _isTop;

        public int id
        {
            set { _id = value; }
            get { return _id; }
        }

        public int sid
        {
            set { _sid = value; }
            get { return _sid; }
        }

        public int flag
        {
            set { _flag = value; }
            get { return _flag; }
        }

        public int isSyn
        {
            set { _isSyn = value; }
            get { return _isSyn; }
        }

        public string festivalName
        {
            set { _festivalName = value; }
            get { return _festivalName; }
        }

        public string festivalTitle
        {
            set { _festivalTitle = value; }
            get { return _festivalTitle; }
        }

        public string festivalContent
        {
            set { _festivalContent = value; }
            get { return _festivalContent; }
        }

        public int year
        {
            set { _year = value; }
            get { return _year; }
        }

        public int month
        {
            set { _month = value; }
            get { return _month; }
        }

        public int date
        {
            set { _date = value; }
            get { return _date; }
        }

        public int hour
        {
            set { _hour = value; }
            get { return _hour; }
        }

        public int minute
        {
            set { _minute = value; }
            get { return _minute; }
        }

        public int nyear
        {
            set { _nyear = value; }
            get { return _nyear; }
        }

        public int nmonth
        {
            set { _nmonth = value; }
            get { return _nmonth; }
        }

        public int ndate
        {
            set { _ndate = value; }
            get { return _ndate; }
        }

        public int nhour
        {
            set { _nhour = value; }
            get { return _nhour; }
        }

        public int nminute
        {
            set { _nminute = value; }
            get { return _nminute; }
        }

        public int normalOrChina
        {
            set { _normalOrChina = value; }
            get { return _normalOrChina; }
        }

        public int cycle
        {
            set { _cycle = value; }
            get { return _cycle; }
        }

        public string cycleweek
        {
            set { _cycleweek = value; }
            get { return _cycleweek; }
        }

        public int type
        {
            set { _type = value; }
            get { return _type; }
        }

        public bool isRing
        {
            set { _isRing = value; }
            get { return _isRing; }
        }

        public long time
        {
            set { _time = value; }
            get { return _time; }
        }

        public string reminderName
        {
            set { _reminderName = value; }
            get { return _reminderName; }
        }

        public int isTop
        {
            set { _isTop = value; }
            get { return _isTop; }
        }

        /// <summary>
        /// Seeds festivalContent with an empty string and reminderName with Guid.Empty in text
        /// form; any value assigned later through the properties replaces them.
        /// </summary>
        public FestivalModel()
        {
            _festivalContent = "";
            _reminderName = Guid.Empty.ToString();
        }
    }
}
