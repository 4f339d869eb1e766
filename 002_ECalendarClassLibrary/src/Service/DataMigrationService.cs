/*
 * Copies a user's data from the old SQLite database SystemHelper.db into the LINQ to SQL user
 * database returned by InstanceHelper. The constructor opens the SQLite connection. BeginMigration
 * then runs festivals, notes with their note books, and saved city weather, in that order.
 * Destructor releases the connection afterwards. Each step reads all old rows into a list, builds
 * new ContentItem, CategoryItem or CityWeatherItem objects and submits each object on its own. A
 * step that throws is logged and recorded in noError without stopping the later steps, and rows
 * submitted before the failure stay in the database.
 */
using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.Model;
using ECalendarClassLibrary.Model.OldModels;
using EtouchFun;
using SQLiteClient;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace ECalendarClassLibrary.Service
{
    public class DataMigrationService
    {
        private SQLiteConnection db_systemdb;
        private UserDataContext context;
        /// <summary>
        /// Starts true and is only ever set to false, by the catch of any step; BeginMigration
        /// returns it.
        /// </summary>
        private bool noError = true;

        public DataMigrationService()
        {
            context = InstanceHelper.GetUserDataContext();
            db_systemdb = new SQLiteConnection("SystemHelper.db");
            // Stays open until Destructor or the finalizer disposes it, so every migration step
            // can reuse it.
            db_systemdb.Open();
        }

        /// <summary>
        /// 开始迁移
        /// 迁移内容有：
        /// 1节日，生日，纪念日，日程，代办
        /// 2记事，记事本
        /// 3城市与天气
        /// </summary>
        public bool BeginMigration()
        {
            // The three steps always run in this order whatever fails. The result is false if any
            // of them caught an exception, but it does not say which one.
            MigrationFestivals();
            MigrationNoteAndCat();
            MigrationMycities();
            return noError;
        }

        /// <summary>
        /// Copies every NoteFestSche row of userDataBase.db into Contents and adds a 未归档 category
        /// stamped with the current time in Java-style milliseconds. Both are committed in a single
        /// SubmitChanges.
        /// </summary>
        private void InitUserDB()
        {
            SQLiteConnection connection = new SQLiteConnection("userDataBase.db");
            connection.Open();
            SQLiteCommand cmd = connection.CreateCommand("select * from NoteFestSche");
            List<ContentItem> olds = cmd.ExecuteQuery<ContentItem>().ToList();
            context.Contents.InsertAllOnSubmit(olds);
            context.Categories.InsertOnSubmit(new CategoryItem
            {
                flag = 0,
                isSyn = 1,
                labelName = "未归档",
                time = EtouchTools.ConverDateTimeToJavaMilliSecond(DateTime.Now)
            });
            context.SubmitChanges();
        }

        /// <summary>
        /// 迁移节日：生日、纪念日、日程、代办、自定义
        /// </summary>
        private void MigrationFestivals()
        {
            try
            {
                // Only rows with type greater than 1 are read; the branch below maps 2 to
                // birthday, 3 to anniversary and every other type to countdown.
                SQLiteCommand cmd = db_systemdb.CreateCommand("select * from ecalendarFestival where type > 1");
                List<FestivalModel> olds = cmd.ExecuteQuery<FestivalModel>().ToList();
                ContentItem item = null;
                FestivalModel old = null;
                for (int i = 0; i < olds.Count; i++)
                {
                    old = olds[i];
                    item = new ContentItem();
                    // Every migrated festival gets sync flag A and the festival content type.
                    item.flag = (int)ConstBase.SyncFlag.A;
                    item.lineType = (int)ConstBase.ContentType.FESTIVAL;
                    item.title = old.festivalName;
                    item.note = old.festivalContent == null ? "" : old.festivalContent;
                    item.isRing = old.isRing ? 1 : 0;
                    // normalOrChina 1 marks a lunar date in the old row, so it becomes isNormal 0;
                    // any other value, including 0, gives isNormal 1.
                    item.isNormal = old.normalOrChina == 1 ? 0 : 1;
                    // The same old date fills both the s* and the n* fields; the old nyear to
                    // nminute values are not read.
                    item.syear = item.nyear = old.year;
                    item.smonth = item.nmonth = old.month;
                    item.sdate = item.ndate = old.date;
                    item.shour = item.nhour = old.hour;
                    item.sminute = item.nminute = old.minute;
                    // The timestamp is set to one year before now, in Java-style milliseconds, and
                    // is not taken from the old row.
                    item.time = EtouchTools.ConverDateTimeToJavaMilliSecond(DateTime.Now.AddYears(-1));
                    item.cycle = old.cycle;
                    if (old.type == 2)
                    {
                        item.catId = ConstBase.CatIdBirthday;
                    }
                    else if (old.type == 3)
                    {
                        item.catId = ConstBase.CatIdAnniversary;
                    }
                    else
                    {
                        item.catId = ConstBase.CatIdCountdown;
                    }
                    // Old cycle 3 keeps cycle 3 and gets a one-bit weekday mask from the start
                    // date, using the table in the comment below.
                    if (old.cycle == 3)
                    {
                        //  周日  weekday 标示1，1等于2^0
                        //  周一  weekday 标示64，64等于2^6
                        //  周二  weekday 标示32，32等于2^5
                        //  周三  weekday 标示16，16等于2^4
                        //  周四  weekday 标示8，8等于2^3
                        //  周五  weekday 标示4，4等于2^2
                        //  周六  weekday 标示2，2等于2^1
                        int weekday = (int)(new DateTime(old.year, old.month, old.date)).DayOfWeek;
                        // For a Wednesday, DayOfWeek is 3 and the mask is 2^(7-3) = 16. Sunday,
                        // DayOfWeek 0, is special-cased to 1 because 2^7 = 128 lies outside the
                        // seven-bit scheme. An invalid old date makes new DateTime throw, which
                        // ends the whole festival step.
                        item.cycleWeek = weekday == 0 ? 1 : Convert.ToInt32(Math.Pow(2, (7 - weekday)));
                    }
                    else if (old.cycle == 4)
                    {
                        // Old cycle 4 becomes the weekly cycle 3, with its days taken from the
                        // cycleweek text.
                        item.cycle = 3;
                        if (old.cycleweek == "每一天")
                        {
                            // 127 sets all seven day bits: 1+2+4+8+16+32+64.
                            item.cycleWeek = 127;
                        }
                        else
                        {
                            // Each piece is compared with ConstBase.WEEKDAYSINCH; the bit added
                            // per index follows the Sunday-to-Saturday table above. For example,
                            // pieces equal to entries 1 and 3 give 64 + 16 = 80, and a piece
                            // matching no entry adds nothing.
                            string[] weekdays = old.cycleweek.Split(',');
                            int tempValue = 0;
                            for (int i2 = 0; i2 < weekdays.Length - 1; i2++)
                            {
                                if (weekdays[i2].Equals(ConstBase.WEEKDAYSINCH[0]))
                                {
                                    tempValue += 1;
                                }
                                else if (weekdays[i2].Equals(ConstBase.WEEKDAYSINCH[1]))
                                {
                                    tempValue += 64;
                                }
                                else if (weekdays[i2].Equals(ConstBase.WEEKDAYSINCH[2]))
                                {
                                    tempValue += 32;
                                }
                                else if (weekdays[i2].Equals(ConstBase.WEEKDAYSINCH[3]))
                                {
                                    tempValue += 16;
                                }
                                else if (weekdays[i2].Equals(ConstBase.WEEKDAYSINCH[4]))
                                {
                                    tempValue += 8;
                                }
                                else if (weekdays[i2].Equals(ConstBase.WEEKDAYSINCH[5]))
                                {
                                    tempValue += 4;
                                }
                                else if (weekdays[i2].Equals(ConstBase.WEEKDAYSINCH[6]))
                                {
                                    tempValue += 2;
                                }
                            }
                            item.cycleWeek = tempValue;
                        }
                    }
                    // Submitting each item on its own means festivals saved before a failing row
                    // remain in the database.
                    context.Contents.InsertOnSubmit(item);
                    context.SubmitChanges();
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("迁移节日:" + e.Message);
                // The loop stops at the first row that throws; the note and city steps still run.
                noError = false;
            }
        }

        /// <summary>
        /// 迁移笔记、笔记本
        /// </summary>
        private void MigrationNoteAndCat()
        {
            try
            {
                // Both old tables are read fully into memory before any insert.
                SQLiteCommand cmd = db_systemdb.CreateCommand("select * from ecalendarNoteBookType");
                List<JiShiTypeVO> jishitypecats = cmd.ExecuteQuery<JiShiTypeVO>().ToList();

                cmd.CommandText = "select * from ecalendarNoteBook";
                List<EcalendarNoteVO> allnotes = cmd.ExecuteQuery<EcalendarNoteVO>().ToList();
                CategoryItem category = null;
                ContentItem item = null;
                List<EcalendarNoteVO> olds = null;
                foreach (JiShiTypeVO jishitypecat in jishitypecats)
                {
                    // The old type id is used only to pick this type's notes; it is not copied to
                    // the new category.
                    int temp_id = jishitypecat.id;
                    category = new CategoryItem();
                    category.flag = (int)ConstBase.SyncFlag.A;
                    category.labelName = jishitypecat.typeName;
                    category.time = EtouchTools.ConverDateTimeToJavaMilliSecond(DateTime.Now.AddYears(-1));
                    context.Categories.InsertOnSubmit(category);
                    // The category is submitted before its notes are built, so category.id is read
                    // after the insert has been written.
                    context.SubmitChanges();
                    // Notes with typeId 0 are handled after this loop; a typeId that matches no
                    // listed type is copied by neither pass.
                    olds = allnotes.Where(n => n.typeId == temp_id).ToList();
                    foreach (EcalendarNoteVO old in olds)
                    {
                        item = new ContentItem();
                        item.catId = category.id;
                        item.flag = (int)ConstBase.SyncFlag.A;
                        item.isNormal = 1;
                        item.lineType = (int)ConstBase.ContentType.NOTE;
                        // note keeps the first 15 characters of content and title keeps the full
                        // text; for example, a 20-character note is cut to its first 15. A null
                        // content throws here, and the catch ends the note step.
                        item.note = old.content.Length > 15 ? old.content.Substring(0, 15) : old.content;
                        item.sdate = old.day;
                        item.shour = old.hour;
                        item.sminute = old.minute;
                        item.smonth = old.month;
                        item.syear = old.year;
                        // old.time holds DateTime ticks, so new DateTime(old.time) rebuilds that
                        // moment before it is converted to Java-style milliseconds.
                        item.time = EtouchTools.ConverDateTimeToJavaMilliSecond(new DateTime(old.time));
                        item.title = old.content;
                        context.Contents.InsertOnSubmit(item);
                        context.SubmitChanges();
                    }
                }
                // Notes in the default group (typeId 0) go to category id 1.
                olds = allnotes.Where(n => n.typeId == 0).ToList();
                foreach (EcalendarNoteVO old in olds)
                {
                    item = new ContentItem();
                    item.catId = 1;
                    item.flag = (int)ConstBase.SyncFlag.A;
                    item.isNormal = 1;
                    item.lineType = (int)ConstBase.ContentType.NOTE;
                    item.note = old.content.Length > 15 ? old.content.Substring(0, 15) : old.content;
                    item.sdate = old.day;
                    item.shour = old.hour;
                    item.sminute = old.minute;
                    item.smonth = old.month;
                    item.syear = old.year;
                    item.time = EtouchTools.ConverDateTimeToJavaMilliSecond(new DateTime(old.time));
                    item.title = old.content;
                    context.Contents.InsertOnSubmit(item);
                    context.SubmitChanges();
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("迁移记事、记事本:" + e.Message);
                noError = false;
            }
        }

        /// <summary>
        /// 迁移城市天气
        /// </summary>
        private void MigrationMycities()
        {
            try
            {
                SQLiteCommand cmd = db_systemdb.CreateCommand("select * from MyCities");
                List<MyCityVO> mycities = cmd.ExecuteQuery<MyCityVO>().ToList();
                CityWeatherItem cityWeather = null;
                foreach (MyCityVO mc in mycities)
                {
                    cityWeather = new CityWeatherItem();
                    // For example, "30℃/22℃" gives TempH "30℃" and TempL "22℃", and pieces after
                    // the second are ignored. Fewer than two pieces leaves a bare ℃ for both.
                    string[] qiwens = mc.qiwen.Split('/');
                    if (qiwens.Count() >= 2)
                    {
                        cityWeather.TempH = qiwens[0];
                        cityWeather.TempL = qiwens[1];
                    }
                    else
                    {
                        cityWeather.TempH = "℃";
                        cityWeather.TempL = "℃";
                    }
                    cityWeather.CityKey = mc.cityKey;
                    cityWeather.CityName = mc.city;
                    cityWeather.TypeDay = mc.typeDay;
                    cityWeather.TypeNight = mc.typeNight;
                    // createTime is read as DateTime ticks, as the note time is.
                    cityWeather.UpdateTime = new DateTime(mc.createTime);
                    context.CityWeathers.InsertOnSubmit(cityWeather);
                    context.SubmitChanges();
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("迁移城市天气:" + e.Message);
                noError = false;
            }
        }

        /// <summary>
        /// Disposes the SQLite connection and clears the field, which leaves nothing for the
        /// finalizer to do. Because the field is then null, this is meant to be called once, after
        /// BeginMigration.
        /// </summary>
        public void Destructor()
        {
            db_systemdb.Dispose();
            db_systemdb = null;
        }

        /// <summary>
        /// Fallback that disposes the connection only when Destructor has not already done so.
        /// </summary>
        ~DataMigrationService()
        {
            if (db_systemdb != null)
            {
                db_systemdb.Dispose();
                db_systemdb = null;
            }
        }
    }
}
