using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.Model;
using ECalendarClassLibrary.Model.OldModels;
using ECalendarClassLibrary.Service;
using EtouchFun;
using Microsoft.Data.Sqlite;
using Xunit;

namespace ECalendar.Tests
{
    public class InitializeTests
    {
        [Fact]
        public void FirstLaunchPlacesDatabasesAndSeedsSettings()
        {
            TestPhone.Restart();
            // IsFirstLaunch returns 1 for a new install (and for the pre-V3 migration below), 2
            // for an upgrade from an older V3 version and 0 when the stored version is already
            // current.
            Assert.Equal(1, new InitializeHelper().IsFirstLaunch());

            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                Assert.True(store.FileExists(ConstBase.APPUSER_DBNAME));
                Assert.True(store.FileExists(ConstBase.ETOUCH_DBNAME));
            }
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            Assert.Equal("V3.2.1.0", settings[ConstBase.APPSETTINGKEY_APPVERSION]);
            Assert.Equal("On", settings[ConstBase.APPSETTINGKEY_GPSLOCATESWITCH]);
            Assert.Equal("Sunday", settings[ConstBase.APPSETTINGKEY_FIRSTDAYOFWEEK]);
            Assert.Equal("On", settings[ConstBase.APPSETTINGKEY_EXITCONFIRM]);
            // The device id is only checked to be non-empty; its value is not fixed.
            Assert.False(string.IsNullOrEmpty(settings[ConstBase.APPSETTINGKEY_DEVICEID] as string));

            // the bundled user database: the built-in festivals 1-53 (1 is the lunar new year) and notebook 1
            UserDataContext context = InstanceHelper.GetUserDataContext();
            ContentItem newYear = context.Contents.Single(c => c.id == 1);
            // catId comes back as a long, so the expected value is written 999L; object arrays are
            // compared element by element as boxed values, and a boxed int 999 would not equal a
            // boxed long.
            Assert.Equal(new object[] { "春节", 999L, 0, 1, 1 }, new object[] { newYear.title, newYear.catId, newYear.isNormal, newYear.smonth, newYear.sdate });
            // The bundled festivals carry catId 999 or 998, and their ids must come back as
            // exactly 1 to PROSTART with no gap.
            Assert.Equal(Enumerable.Range(1, ConstBase.PROSTART), context.Contents.Where(c => c.catId == 999 || c.catId == 998).Select(c => c.id));
            // Single also proves that exactly one notebook exists.
            Assert.Equal(1, context.Categories.Single().id);

            // the next launch finds the current version and does nothing
            Assert.Equal(0, new InitializeHelper().IsFirstLaunch());
        }

        [Fact]
        public void UpgradeFromV3200KeepsTheUsersData()
        {
            TestPhone.Restart();
            new ISHelper().MoveReferenceFile(ConstBase.APPUSER_DBNAME);
            UserDataContext context = InstanceHelper.GetUserDataContext();
            ContentItem note = new ContentItem { lineType = 1, flag = 5, catId = 1, note = "周会", title = "周会纪要", data = "" };
            context.Contents.InsertOnSubmit(note);
            context.SubmitChanges();
            // The first user row gets id PROSTART + 1, so the bundled database's id counter
            // already stands past the built-in festivals.
            Assert.Equal(ConstBase.PROSTART + 1, note.id);
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            // An older version string and a non-default exit-confirm value let the test tell an
            // upgrade from a fresh seeding, since the first-launch path sets exit confirm to On.
            settings[ConstBase.APPSETTINGKEY_APPVERSION] = "V3.2.0.0";
            settings[ConstBase.APPSETTINGKEY_EXITCONFIRM] = "Off";
            settings.Save();

            // Return 2: the upgrade writes the current version but keeps the user's Off setting.
            Assert.Equal(2, new InitializeHelper().IsFirstLaunch());
            Assert.Equal("V3.2.1.0", settings[ConstBase.APPSETTINGKEY_APPVERSION]);
            Assert.Equal("Off", settings[ConstBase.APPSETTINGKEY_EXITCONFIRM]);
            // A new context is opened so the title is read from the file, not from objects the
            // earlier context already holds.
            Assert.Equal("周会纪要", new UserDataContext(UserDataContext.DBConnectionString).Contents.Single(c => c.id == note.id).title);
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                Assert.True(store.FileExists(ConstBase.ETOUCH_DBNAME));
            }
        }

        [Fact]
        public void PreV3InstallIsMigrated()
        {
            TestPhone.Restart();
            // The old tables store times as ticks, which the migration turns into Java
            // milliseconds for notes and a DateTime for cities.
            long noteTicks = new DateTime(2012, 5, 14, 9, 30, 0).Ticks;
            long cityTicks = new DateTime(2012, 5, 20, 8, 0, 0).Ticks;
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            // Pooling=False makes disposing the connection close the file, so it can be copied and
            // deleted right after.
            using (SqliteConnection old = new SqliteConnection("Data Source=" + file + ";Pooling=False"))
            {
                old.Open();
                // The old schema links notes to notebooks through typeId and keeps a city's
                // temperatures as one "high/low" text.
                Execute(old, "create table ecalendarFestival (id integer primary key, festivalName text, festivalContent text, year integer, month integer, date integer, hour integer, minute integer, normalOrChina integer, cycle integer, type integer, isRing integer)");
                Execute(old, "insert into ecalendarFestival (festivalName, year, month, date, hour, minute, normalOrChina, cycle, type, isRing) values ($0, $1, $2, $3, $4, $5, $6, $7, $8, $9)", "妈妈生日", 1960, 3, 8, 9, 0, 0, 1, 2, 1);
                Execute(old, "create table ecalendarNoteBookType (id integer primary key, typeName text)");
                Execute(old, "insert into ecalendarNoteBookType (id, typeName) values ($0, $1)", 1, "工作");
                Execute(old, "create table ecalendarNoteBook (id integer primary key, content text, typeId integer, year integer, month integer, day integer, hour integer, minute integer, time integer)");
                Execute(old, "insert into ecalendarNoteBook (content, typeId, year, month, day, hour, minute, time) values ($0, $1, $2, $3, $4, $5, $6, $7)", "周一交季度报告", 1, 2012, 5, 14, 9, 30, noteTicks);
                Execute(old, "insert into ecalendarNoteBook (content, typeId, year, month, day, hour, minute, time) values ($0, $1, $2, $3, $4, $5, $6, $7)", "买牛奶", 0, 2012, 5, 15, 18, 0, noteTicks);
                Execute(old, "create table MyCities (city text, cityKey text, qiwen text, typeDay text, typeNight text, createTime integer)");
                Execute(old, "insert into MyCities (city, cityKey, qiwen, typeDay, typeNight, createTime) values ($0, $1, $2, $3, $4, $5)", "广州", "101280101", "32/24", "多云", "阵雨", cityTicks);
            }
            // The old file goes into isolated storage under APPUSER_OLDDBNAME, the name the
            // migration reads.
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream source = File.OpenRead(file))
            using (Stream target = store.CreateFile(ConstBase.APPUSER_OLDDBNAME))
            {
                source.CopyTo(target);
            }
            File.Delete(file);
            // The current city is stored as a CityVO object here; after the migration the same
            // setting holds a string array of key and name.
            IsolatedStorageSettings.ApplicationSettings[ConstBase.APPSETTINGKEY_CURRENTCITYKEY] = new CityVO { cityKey = "101280101", cityName = "广州" };

            Assert.Equal(1, new InitializeHelper().IsFirstLaunch());

            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // The old database file is removed once its rows are carried over.
                Assert.False(store.FileExists(ConstBase.APPUSER_OLDDBNAME));
            }
            Assert.Equal(new[] { "101280101", "广州" }, IsolatedStorageSettings.ApplicationSettings[ConstBase.APPSETTINGKEY_CURRENTCITYKEY]);
            UserDataContext context = new UserDataContext(UserDataContext.DBConnectionString);
            ContentItem birthday = context.Contents.Single(c => c.title == "妈妈生日");
            // The festival row maps to catId 1003, lineType 2 and isNormal 1 (the old
            // normalOrChina was 0), with year, month and day copied into syear, smonth and sdate.
            Assert.Equal(new object[] { 1003L, 2, 1, 1960, 3, 8 }, new object[] { birthday.catId, birthday.lineType, birthday.isNormal, birthday.syear, birthday.smonth, birthday.sdate });
            CategoryItem work = context.Categories.Single(c => c.labelName == "工作");
            ContentItem report = context.Contents.Single(c => c.title == "周一交季度报告");
            // The notebook is recreated by name and the note points at its new id, whatever value
            // that id takes.
            Assert.Equal(work.id, report.catId);
            Assert.Equal(EtouchTools.ConverDateTimeToJavaMilliSecond(new DateTime(noteTicks)), report.time);
            // a note that had no notebook goes to notebook 1
            Assert.Equal(1, context.Contents.Single(c => c.title == "买牛奶").catId);
            CityWeatherItem city = context.CityWeathers.Single();
            // "32/24" is split into TempH "32" and TempL "24", and the createTime ticks become
            // UpdateTime.
            Assert.Equal(new object[] { "101280101", "广州", "32", "24", new DateTime(cityTicks) }, new object[] { city.CityKey, city.CityName, city.TempH, city.TempL, city.UpdateTime });
        }

        [Fact]
        public void CitiesAreFoundByProvinceDistrictAndName()
        {
            TestPhone.Restart();
            new InitializeHelper().IsFirstLaunch();
            // The lookups need the reference data placed by IsFirstLaunch; they go province to
            // district to city by parent id.
            FenbedorDataService service = new FenbedorDataService();

            Assert.Equal("北京", service.GetHotCityList().First().cityName);
            FenbedorProvince guangdong = service.GetProvinceList().Single(p => p.ProvName == "广东");
            List<FenbedorDistrict> districts = service.GetDistrictList(guangdong.id);
            // Districts and cities come back in a fixed order, which the sequence comparison
            // checks.
            Assert.Equal(new[] { "广州", "深圳", "珠海" }, districts.Select(d => d.districtName));
            List<FenbedorCity> cities = service.GetCityList(districts[0].id);
            Assert.Equal(new[] { "广州", "番禺", "从化", "增城", "花都" }, cities.Select(c => c.cityName));
            Assert.Equal("101280102", cities[1].cityKey);
            Assert.Equal("101280601", service.GetCityItemByName("深圳").cityKey);

            // located by GPS: the geocoder's reply names the city, looked up without its "市"
            LocationCity located = new XMLParser().ParserLocationXML("<GeocoderSearchResponse><status>OK</status><result><addressComponent><province>广东省</province><city>深圳市</city><district>南山区</district></addressComponent></result></GeocoderSearchResponse>");
            // Split('市')[0] drops the suffix, turning 深圳市 into 深圳, the name the city table holds.
            Assert.Equal("101280601", service.GetCityItemByName(located.city.Split('市')[0]).cityKey);
            // A reply without a result element gives null rather than a partly filled
            // LocationCity.
            Assert.Null(new XMLParser().ParserLocationXML("<GeocoderSearchResponse><status>OK</status></GeocoderSearchResponse>"));
        }

        [Fact]
        public void DreamDictionaryHasThreeLevels()
        {
            TestPhone.Restart();
            new InitializeHelper().IsFirstLaunch();
            FenbedorDataService service = new FenbedorDataService();

            // as JiemengView opens: level 1 under 0, level 2 under item 1, level 3 under item 2
            Assert.Contains(service.GetDreamList(1, 0), d => d.id == 1);
            Assert.Contains(service.GetDreamList(2, 1), d => d.id == 2);
            // Assert.All passes on an empty list, so the NotEmpty check after it is what proves
            // level 3 has rows.
            Assert.All(service.GetDreamList(3, 2), d => Assert.StartsWith("梦见", d.name));
            Assert.NotEmpty(service.GetDreamList(3, 2));
        }

        [Fact]
        public void AlmanacRowOfADayIsFound()
        {
            TestPhone.Restart();
            new InitializeHelper().IsFirstLaunch();

            // 2013-02-10, a 丁未 day in the 甲寅 month; keys computed as HuangliView does
            int[] ltoday = new CnNongLiManager().calGongliToNongli(2013, 2, 10);
            // These are the same elements that getChong and getWuxing read in the EtouchFun tests.
            int gzday = ltoday[5];
            int hour = ltoday[4];
            // C# % keeps the sign of the dividend, so the final "+ 12) % 12" lifts a negative
            // remainder into 0..11; for gzday 0 and hour 13, (13 - 2) % 12 = 11, 0 - 11 = -11, -11
            // % 12 = -11, and (-11 + 12) % 12 = 1.
            int jx = ((gzday - (hour - 2) % 12) % 12 + 12) % 12;
            // FirstOrDefault yields null when no row matches both keys, which the NotNull check
            // then reports.
            FenbedorHuangli row = InstanceHelper.GetFenbedorDataContext().FenbedorHuanglis.Where(w => w.jx == jx && w.gz == gzday % 60).FirstOrDefault();

            Assert.NotNull(row);
            Assert.Equal("祭祀 祈福 求嗣 捕捉 纳财", row.yi);
            Assert.Equal("开市 出行 移徙 入宅", row.ji);
        }

        /// <summary>
        /// Binds values[i] to the parameter named $i, so each SQL string refers to its values as
        /// $0, $1 and so on in argument order.
        /// </summary>
        static void Execute(SqliteConnection connection, string sql, params object[] values)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("$" + i, values[i]);
                }
                command.ExecuteNonQuery();
            }
        }
    }
}
