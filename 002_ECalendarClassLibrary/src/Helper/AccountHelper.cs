/*
 * Keeps the signed-in account's name, UID, access token and login platform in memory, and mirrors
 * them in the application settings store under the same keys. The one shared instance is made on
 * the first GetInstance call and loads the four values from settings. LoginSetAppSetting
 * overwrites both copies and saves. LogoutSetAppSetting blanks them and also resets the two sync
 * markers. The fields are public, so assigning one directly changes only the in-memory copy.
 */
using System.IO.IsolatedStorage;

namespace ECalendarClassLibrary.Helper
{
    public class AccountHelper
    {
        //单例，构造函数私有
        private static AccountHelper _AccountHelper=null;
        public static AccountHelper GetInstance()
        {
            if (_AccountHelper == null)
            {
                _AccountHelper = new AccountHelper();
            }
            return _AccountHelper;
        }

        public string UserName = "";
        public string UserUID = "";
        public string UserAcctk = "";
        public string UserSnsLogo = "";

        private AccountHelper() {
            // A missing key makes TryGetValue write null into the field, so before any login these
            // fields hold null, not the "" they were declared with.
            IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>("UserName", out UserName);
            IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>("UserUID", out UserUID);
            IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>("UserUIDACCTK", out UserAcctk);
            IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>("UserSnsLogo", out UserSnsLogo);
        }

        //登陆成功记录都APPSetting
        public void LoginSetAppSetting(string userName, string userUID, string userAcctk, ConstBase.SNSType type = ConstBase.SNSType.IXLARIO)
        {
            UserName = userName;
            UserUID = userUID;
            UserAcctk = userAcctk;
            // Stores the enum name, e.g. "QQ", not its number; the default IXLARIO marks a login
            // without a third-party platform.
            UserSnsLogo = type.ToString();

            IsolatedStorageSettings.ApplicationSettings["UserName"] = userName;
            IsolatedStorageSettings.ApplicationSettings["UserUID"] = userUID;
            IsolatedStorageSettings.ApplicationSettings["UserUIDACCTK"] = userAcctk;
            IsolatedStorageSettings.ApplicationSettings["UserSnsLogo"] = UserSnsLogo;
            // Save writes the changed settings to storage at once rather than leaving them only in
            // the in-memory dictionary.
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        //登出成功记录都APPSetting
        public void LogoutSetAppSetting()
        {
            UserName = "";
            UserUID = "";
            UserAcctk = "";
            UserSnsLogo = "";

            IsolatedStorageSettings.ApplicationSettings["UserName"] = "";
            IsolatedStorageSettings.ApplicationSettings["UserUID"] = "";
            IsolatedStorageSettings.ApplicationSettings["UserUIDACCTK"] = "";
            IsolatedStorageSettings.ApplicationSettings["UserSnsLogo"] = "";
            // Logout also clears the sync markers, which login never sets: LastSyncTX goes back to
            // 0 and LastSyncTime to a display text.
            IsolatedStorageSettings.ApplicationSettings["LastSyncTX"] = 0;
            IsolatedStorageSettings.ApplicationSettings["LastSyncTime"] = "还未进行同步";
            IsolatedStorageSettings.ApplicationSettings.Save();
        }
    }
}
