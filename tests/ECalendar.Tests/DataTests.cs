/*
 * Checks that user data written through UserDataContext and account data written through
 * AccountHelper persist on the phone, each test starting from TestPhone.Restart. The assembly
 * attribute below turns off parallel runs for every test class in this assembly, so no two tests
 * reset or use the shared phone storage, settings and tiles at the same time.
 */
using System.IO.IsolatedStorage;
using System.Linq;
using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ECalendar.Tests
{
    public class DataTests
    {
        [Fact]
        public void UserDataIsKeptOnThePhone()
        {
            TestPhone.Restart();
            UserDataContext context = InstanceHelper.GetUserDataContext();
            Assert.True(context.DatabaseExists());

            CategoryItem notebook = new CategoryItem { labelName = "旅行", flag = 5 };
            context.Categories.InsertOnSubmit(notebook);
            // InsertOnSubmit only queues the row, and the query reads the database, which holds no
            // such row until SubmitChanges.
            Assert.DoesNotContain(context.Categories, c => c.labelName == "旅行");
            context.SubmitChanges();
            // The database assigns the id on submit and writes it back into the same object.
            Assert.True(notebook.id > 0);

            // A fresh context reads the row from storage, not from the first context's tracked
            // object.
            CategoryItem read = new UserDataContext(UserDataContext.DBConnectionString).Categories.Single(c => c.id == notebook.id);
            Assert.Equal("旅行", read.labelName);
            Assert.Equal(5, read.flag);

            // a change to a queried row is written by SubmitChanges too
            notebook.labelName = "出差";
            context.SubmitChanges();
            Assert.Equal("出差", new UserDataContext(UserDataContext.DBConnectionString).Categories.Single(c => c.id == notebook.id).labelName);

            context.Categories.DeleteOnSubmit(notebook);
            context.SubmitChanges();
            Assert.Empty(new UserDataContext(UserDataContext.DBConnectionString).Categories.Where(c => c.id == notebook.id));
        }

        [Fact]
        public void AccountIsKeptInSettings()
        {
            TestPhone.Restart();
            AccountHelper account = AccountHelper.GetInstance();
            account.LoginSetAppSetting("tester", "1001", "token", ConstBase.SNSType.QQ);
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            Assert.Equal("tester", settings["UserName"]);
            Assert.Equal("1001", settings["UserUID"]);
            Assert.Equal("token", settings["UserUIDACCTK"]);
            Assert.Equal("QQ", settings["UserSnsLogo"]);

            // Logout blanks the uid and the name, sets the sync counter back to 0, and puts back
            // the "not yet synced" text.
            account.LogoutSetAppSetting();
            Assert.Equal("", settings["UserUID"]);
            Assert.Equal("", account.UserName);
            Assert.Equal(0, settings["LastSyncTX"]);
            Assert.Equal("还未进行同步", settings["LastSyncTime"]);
        }
    }
}
