/*
 * Drives HttpService and MarketingService against the servers provided by the class fixture,
 * turning each callback-style request into a blocking call. The tests follow what the views do:
 * register or log in, store the returned uid and token, change the user database, then sync and
 * check both the local rows and the server's counts. User names get a random suffix, so tests
 * against the same server do not collide. The weather and theme tests check the parsers and the
 * paging of the theme list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Threading;
using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.Model;
using ECalendarClassLibrary.Service;
using ECalendarClassLibrary.ViewModel;
using Xunit;

namespace ECalendar.Tests
{
    public class ServiceTests : IClassFixture<StandInServers>
    {
        /// <summary>
        /// These bytes are written as a note photo and compared with what the server later serves.
        /// </summary>
        static readonly byte[] Photo = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 4, 5, 0xFF, 0xD9 };

        static HttpService.HttpCallBackEventArgs Call(Action<HttpService.HttpCallBack> request)
        {
            // result is set before done.Set, so it can be read once WaitOne returns true; after 30
            // seconds the test fails with "no answer" instead of hanging.
            HttpService.HttpCallBackEventArgs result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            request(e => { result = e; done.Set(); });
            Assert.True(done.WaitOne(30000), "no answer");
            return result;
        }

        // the bundled user database, placed as the first launch does
        static UserDataContext BundledDatabase()
        {
            new ISHelper().MoveReferenceFile(ConstBase.APPUSER_DBNAME);
            return InstanceHelper.GetUserDataContext();
        }

        static string NewName(string prefix)
        {
            // Eight hex characters of a new Guid make each user name unique across runs against
            // the same server.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        // what LoginView does with a successful reply
        static void LogIn(string name, string password)
        {
            HttpService.HttpCallBackEventArgs e = Call(cb => new HttpService().ZLogin(cb, name, password));
            Assert.True(e.IsSuccess, e.Message);
            // CustomParameter holds the parsed reply, whose uid and acctk are what
            // LoginSetAppSetting stores.
            JSONSyncZRegisterZlogin data = (JSONSyncZRegisterZlogin)e.CustomParameter;
            AccountHelper.GetInstance().LoginSetAppSetting(name, data.data.uid, data.data.acctk);
        }

        static void Register(string name, string password, string email = "")
        {
            // email defaults to empty, which the register call accepts.
            Assert.True(Call(cb => new HttpService().ZRegister(cb, name, password, email)).IsSuccess);
        }

        static JSONSyncUGCStatsData CloudCounts()
        {
            HttpService.HttpCallBackEventArgs e = Call(cb => new HttpService().QueryUGCStats(cb));
            Assert.True(e.IsSuccess, e.Message);
            return ((JSONSyncUGCStats)e.CustomParameter).data;
        }

        [Fact]
        public void RegisterThenLogInAndRefuseTakenNameOrWrongPassword()
        {
            TestPhone.Restart();
            string name = NewName("u");
            HttpService.HttpCallBackEventArgs registered = Call(cb => new HttpService().ZRegister(cb, name, "secret1", name + "@mail.example"));
            Assert.True(registered.IsSuccess, registered.Message);
            // The uid given at registration is kept to check that logging in returns the same
            // account.
            string uid = ((JSONSyncZRegisterZlogin)registered.CustomParameter).data.uid;

            Assert.Equal("已存在该用户，请重新注册~", Call(cb => new HttpService().ZRegister(cb, name, "other")).Message);
            // A new name with an email already in use is refused with the email message, so the
            // email is checked on its own, apart from the name.
            Assert.Equal("此邮箱已被占用，请更换邮箱后重试", Call(cb => new HttpService().ZRegister(cb, NewName("u"), "x", name + "@mail.example")).Message);

            HttpService.HttpCallBackEventArgs login = Call(cb => new HttpService().ZLogin(cb, name, "secret1"));
            Assert.True(login.IsSuccess);
            Assert.Equal(uid, ((JSONSyncZRegisterZlogin)login.CustomParameter).data.uid);
            Assert.Equal("用户名或密码错误！", Call(cb => new HttpService().ZLogin(cb, name, "wrong")).Message);
        }

        [Fact]
        public void ThirdPartyLoginKeepsOneAccountPerSignIn()
        {
            TestPhone.Restart();
            string openid = NewName("qq");
            // The same openid goes into both of its arguments on each call; logging in again with
            // a new token must return the same uid, not a second account.
            HttpService.HttpCallBackEventArgs first = Call(cb => new HttpService().OApiLogin(cb, ConstBase.SNSType.QQ, "token1", openid, openid));
            HttpService.HttpCallBackEventArgs again = Call(cb => new HttpService().OApiLogin(cb, ConstBase.SNSType.QQ, "token2", openid, openid));
            Assert.True(first.IsSuccess && again.IsSuccess);
            Assert.Equal(((JSONSyncZRegisterZlogin)first.CustomParameter).data.uid, ((JSONSyncZRegisterZlogin)again.CustomParameter).data.uid);
        }

        [Fact]
        public void PasswordResetGivesTheLinkThatSetsANewPassword()
        {
            TestPhone.Restart();
            string name = NewName("u");
            Register(name, "old", name + "@mail.example");
            // An email that differs from the registered one is refused with a message.
            Assert.Equal("邮箱地址与您注册时绑定的邮箱地址不相同", Call(cb => new HttpService().ZRequestResetPWD(cb, name, "x@mail.example")).Message);

            HttpService.HttpCallBackEventArgs e = Call(cb => new HttpService().ZRequestResetPWD(cb, name, name + "@mail.example"));
            Assert.True(e.IsSuccess);
            // LoginView opens this link in the WebView; the page sets the new password
            Assert.StartsWith("http://calendar-service.example/resetpwd?ticket=", e.Message);
            WebClient browser = new WebClient();
            browser.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            // Posting the form field pwd to the link sets the password, after which the login with
            // "new" succeeds.
            browser.UploadString(e.Message, "pwd=new");
            Assert.True(Call(cb => new HttpService().ZLogin(cb, name, "new")).IsSuccess);
        }

        [Fact]
        public void SyncUploadsAndAnotherPhoneOfTheAccountGetsItAll()
        {
            TestPhone.Restart();
            string name = NewName("u");
            Register(name, "pw");
            LogIn(name, "pw");
            UserDataContext db = BundledDatabase();
            CategoryItem notebook = new CategoryItem { labelName = "旅行", flag = 5 };
            db.Categories.InsertOnSubmit(notebook);
            db.SubmitChanges();
            ContentItem note = new ContentItem { lineType = 1, flag = 5, title = "海边", note = "看日出", catId = notebook.id, syear = 2026, smonth = 12, sdate = 13 };
            ContentItem birthday = new ContentItem { lineType = 2, flag = 5, title = "妈妈生日", catId = ConstBase.CatIdBirthday, syear = 1960, smonth = 3, sdate = 8 };
            ContentItem schedule = new ContentItem { lineType = 3, flag = 5, title = "开会", syear = 2026, smonth = 12, sdate = 15, shour = 9 };
            db.Contents.InsertAllOnSubmit(new[] { note, birthday, schedule });
            db.SubmitChanges();
            // The photo path holds the note id twice, so the note must be saved first to get its
            // id.
            string photo = "Shared/ShellContent/notes/img/" + note.id + "/" + note.id + ".jpg";
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.CreateDirectory("Shared/ShellContent/notes/img/" + note.id);
                using (Stream s = store.CreateFile(photo)) s.Write(Photo, 0, Photo.Length);
            }
            // data keeps the note's extra fields as JSON; the image path names the local file
            // written just above.
            note.data = new NoteData { image = photo, city = "北京" }.ObjectToJson();
            db.SubmitChanges();

            HttpService.HttpCallBackEventArgs synced = Call(cb => new HttpService().SyncContent(cb));
            Assert.True(synced.IsSuccess, synced.Message);
            // The pair is {3, 0} here and {0, 3} after the account switch: the three items went up
            // at first and the same three come back down later, with the notebook outside the
            // count.
            Assert.Equal(new[] { 3, 0 }, (int[])synced.CustomParameter);
            // Every row past the built-in ids gets isSyn 1 and a server id in sid.
            Assert.All(db.Contents.Where(c => c.id > 53), c => Assert.True(c.isSyn == 1 && c.sid > 0));
            Assert.True(notebook.sid > 0 && notebook.isSyn == 1);
            JSONSyncUGCStatsData counts = CloudCounts();
            // The server holds one item of each type: the note, the festival and the schedule.
            Assert.Equal(new[] { 1, 1, 1 }, new[] { counts.NOTE, counts.FESTIVAL, counts.EVENT });
            // the photo kept again under a name it already has
            ISHelper.ReNameFile(photo, "again");
            // Renaming twice to the same name must not throw; the test checks nothing else about
            // it.
            ISHelper.ReNameFile(photo, "again");

            // switch account as ManageView does, then log in again
            new HttpService().ZLogout();
            AccountHelper.GetInstance().LogoutSetAppSetting();
            // Deleting notebooks past 1 and contents past 53 leaves only the bundled data, so the
            // second sync has to bring everything back.
            db.Categories.DeleteAllOnSubmit(db.Categories.Where(c => c.id > 1).ToList());
            db.Contents.DeleteAllOnSubmit(db.Contents.Where(c => c.id > 53).ToList());
            db.SubmitChanges();
            LogIn(name, "pw");

            synced = Call(cb => new HttpService().SyncContent(cb));
            Assert.True(synced.IsSuccess, synced.Message);
            Assert.Equal(new[] { 0, 3 }, (int[])synced.CustomParameter);
            // The downloaded notebook gets a local id, and the note's catId points to that id.
            CategoryItem gotBook = db.Categories.Single(c => c.id > 1);
            Assert.Equal("旅行", gotBook.labelName);
            ContentItem gotNote = db.Contents.Single(c => c.lineType == 1 && c.id > 53);
            Assert.Equal(gotBook.id, gotNote.catId);
            Assert.Equal("看日出", gotNote.note);
            Assert.Equal("妈妈生日", db.Contents.Single(c => c.lineType == 2 && c.id > 53).title);
            Assert.Equal(9, db.Contents.Single(c => c.lineType == 3 && c.id > 53).shour);
            // After the round trip the image field holds a server URL in place of the local path.
            string url = gotNote.data.JsonToObject<NoteData>().image;
            Assert.StartsWith("http://upload.example/", url);
            byte[] served = new WebClient().DownloadData(url);
            // Only the first Photo.Length bytes are compared, so the served file may carry more
            // after them.
            Assert.Equal(Photo, served.Take(Photo.Length));
        }

        [Fact]
        public void NoteDeletedAndSyncedIsGoneFromTheServer()
        {
            TestPhone.Restart();
            string name = NewName("u");
            Register(name, "pw");
            LogIn(name, "pw");
            UserDataContext db = BundledDatabase();
            ContentItem note = new ContentItem { lineType = 1, flag = 5, title = "草稿", catId = 1 };
            db.Contents.InsertOnSubmit(note);
            db.SubmitChanges();
            Assert.True(Call(cb => new HttpService().SyncContent(cb)).IsSuccess);
            Assert.Equal(1, CloudCounts().NOTE);

            // Note/DetailView's delete of a synced note
            note.flag = 7;
            note.isSyn = 0;
            db.SubmitChanges();
            HttpService.HttpCallBackEventArgs synced = Call(cb => new HttpService().SyncContent(cb));
            Assert.True(synced.IsSuccess, synced.Message);
            Assert.Empty(db.Contents.Where(c => c.id == note.id));
            Assert.Equal(0, CloudCounts().NOTE);
        }

        [Fact]
        public void WeatherOfACityIsReadByEachParserAndStored()
        {
            TestPhone.Restart();
            // The key 101010100 is expected to come back as 北京.
            HttpService.HttpCallBackEventArgs e = Call(cb => new HttpService(false).RequestWeather(cb, "101010100"));
            Assert.True(e.IsSuccess, e.Message);
            // Today's label is the day number, 日 and the weekday name from WEEKDAYSINCH, in the
            // form the parsers write it.
            string today = DateTime.Today.Day + "日" + ConstBase.WEEKDAYSINCH[(int)DateTime.Today.DayOfWeek];
            XMLParser parser = new XMLParser();

            WeatherViewModel detail = parser.ParserWeatherXML(e.Message);
            Assert.Equal("北京", detail.city);
            // In the detail parse today is element 1 of six forecasts, while the home parse puts
            // today at element 0.
            Assert.Equal(today, detail.forecast[1].date);
            Assert.Equal(6, detail.forecast.Count);
            Assert.NotEmpty(detail.zhishus);
            WeatherViewModel home = parser.ParserWeatherXMLForHome(e.Message);
            Assert.Equal(today, home.forecast[0].date);
            WeatherViewModel tile = parser.ParserWeatherXMLForTile(e.Message);
            Assert.Equal(3, tile.forecast.Count);
            // The tile parse keeps three forecasts and an air index that must be positive.
            Assert.True(tile.enviroment.aqi > 0);

            UserDataContext db = BundledDatabase();
            CityWeatherItem city = new CityWeatherItem { CityKey = "101010100" };
            db.CityWeathers.InsertOnSubmit(city);
            // The item is attached to the context before it is filled; its values reach the
            // database only at SubmitChanges.
            city.InitCityWeatherItemFromWeatherViewModel(detail, false);
            city.WeatherXMLContent = e.Message;
            city.UpdateTime = DateTime.Now;
            db.SubmitChanges();
            CityWeatherItem stored = new UserDataContext(UserDataContext.DBConnectionString).CityWeathers.Single(c => c.CityKey == "101010100");
            Assert.Equal("北京", stored.CityName);
            Assert.Equal(home.forecast[0].day.type, stored.TypeDay);
            // TempH is stored as the detail model's display text of today's high.
            Assert.Equal(detail.TempDisplay(detail.forecast[1].high), stored.TempH);

            e = Call(cb => new HttpService(false).RequestWeather(cb, "999"));
            // For an unknown city key the tile parser returns null.
            Assert.Null(parser.ParserWeatherXMLForTile(e.Message));
        }

        [Fact]
        public void ThemeListIsPagedAndItsImagesAreServed()
        {
            TestPhone.Restart();
            HttpService.HttpCallBackEventArgs e = Call(cb => new MarketingService().QueryThemes(cb, 1));
            Assert.True(e.IsSuccess, e.Message);
            List<ThemeViewModel> themes = (List<ThemeViewModel>)e.CustomParameter;
            Assert.NotEmpty(themes);
            // No theme with themid up to 6 appears in the online list.
            Assert.DoesNotContain(themes, t => t.themid <= 6);
            byte[] background = new WebClient().DownloadData(themes[0].background);
            // The background URL is downloaded and its first two bytes are compared.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, background.Take(2));

            // Page 99 lies past the last page and gives this message instead of a list.
            Assert.Equal("网络上没有更多主题了..", Call(cb => new MarketingService().QueryThemes(cb, 99)).Message);
        }
    }
}
