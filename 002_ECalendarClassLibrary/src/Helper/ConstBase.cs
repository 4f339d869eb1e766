/*
 * Gathers the library's shared constants: database file names, isolated-storage folders,
 * application-settings keys, server and open-platform endpoints, reminder and response enums, and
 * label arrays that line up with some of those enums. ResponseMessageCN is the only method; it
 * turns a server response code into Chinese text. Several values here are also written out as
 * literals elsewhere, such as the settings keys in AccountHelper and the version string in
 * InitializeHelper. Changing a constant alone therefore does not change those uses.
 */
namespace ECalendarClassLibrary.Helper
{
    public class ConstBase
    {
        #region app配置文件
        //数据库文件名：本地日历、本地应用
        public const string ETOUCH_DBNAME = "etouch_ecalendar.sdf";
        /// <summary>
        /// These names are relative to the isolated-storage root; MoveReferenceFile copies the
        /// bundled file of the same name from Assets/db when it is absent.
        /// </summary>
        public const string APPUSER_DBNAME = "userDB.sdf";
        /// <summary>
        /// Used only during upgrade: InitializeHelper deletes this file after DataMigrationService
        /// reports a successful migration.
        /// </summary>
        public const string APPUSER_OLDDBNAME = "SystemHelper.db";
        //特殊文件名：5.0应用主题保存名
        public const string APPUSER_THEMEDBNAME = "userTheme.txt";

        //应用频道号
        public const string Channel = "bbsetouch";
        //项目名称
        public const string PROJECTNAME = "ECalendar";
        //应用版本号：这个不能随便改的啊
        public const string PROJECTVERSION = "V3.2.1.0";
        //隔离存储路径
        public const string PATHCUSTOMSKIN = "Shared/ShellContent/skins/custom";
        public const string PATHDOWNLOADSKIN = "Shared/ShellContent/skins/download";
        /// <summary>
        /// Tile images live under Shared/ShellContent, the isolated-storage folder from which
        /// Windows Phone live tiles can load local images.
        /// </summary>
        public const string PATHTILEIMAGE = "Shared/ShellContent/tiles";
        public const string PATHNOTEIMG = "Shared/ShellContent/notes/img";
        public const string PATHNOTEBOOKIMG = "Shared/ShellContent/notebooks/img";
        public const string PATHMYDAYIMG = "Shared/ShellContent/marketing/myday/img";
        public const string PATHAD4COR = "Shareed/ShellContent/ad4cor/img";
        //平台一些秘钥：应该在这里
        public const string LOCATIONAPIKEY = "YOUR_LOCATION_API_KEY";
        //笔记分类封面图片
        public const string CATEGORYCOVER = "/ECalendar;component/Assets/img/note/category_cover.png";
        //TitleTile背景图片
        public const string TILEBACKGROUND = "Shared/ShellContent/tiles/tileBackground.jpg";
        //APPSETTING配置
        public const string APPSETTINGKEY_INITV2 = "Initialization";
        /// <summary>
        /// IsFirstLaunch reads and writes this key as the literal "AppVersion", while
        /// InitAppSetting uses the constants for city, GPS switch, first day of week and exit
        /// confirm.
        /// </summary>
        public const string APPSETTINGKEY_APPVERSION = "AppVersion";
        public const string APPSETTINGKEY_LASTUPDATETILEURI = "LastUpdateTileURI";
        public const string APPSETTINGKEY_CURRENTCITYKEY = "CurrentCity";
        public const string APPSETTINGKEY_APPTHEME = "AppTheme";
        public const string APPSETTINGKEY_APPTHEMEOPACITY = "AppThemeOpacity";
        /// <summary>
        /// AccountHelper reads and writes these four account keys through literals with the same
        /// text, and its logout also writes LastSyncTX and LastSyncTime by literal.
        /// </summary>
        public const string APPSETTINGKEY_USERNAME = "UserName";
        public const string APPSETTINGKEY_DEVICEID = "DeviceID";
        public const string APPSETTINGKEY_USERUID = "UserUID";
        public const string APPSETTINGKEY_USERACCTK = "UserUIDACCTK";
        public const string APPSETTINGKEY_USERSNSLOGO = "UserSnsLogo";
        public const string APPSETTINGKEY_LASTSYNCTX = "LastSyncTX";
        public const string APPSETTINGKEY_LASTSYNCTIME = "LastSyncTime";
        public const string APPSETTINGKEY_FIRSTDAYOFWEEK = "FirstDayOfWeek";
        public const string APPSETTINGKEY_GPSLOCATESWITCH = "GPSLocateSwitch";
        public const string APPSETTINGKEY_EXITCONFIRM = "ExitConfirm";
        public const string APPSETTINGKEY_REFRESHWEATHER = "AutoRefreshWeather";
        public const string APPSETTINGKEY_SYSTEMR = "SystemReminders";
        //Tile参数名称
        public const string APPSETTINGKEY_CATEGORYID = "CategoryId";
        public const string APPSETTINGKEY_STARTTIME = "StartTime";
        #endregion

        #region 服务器地址
        //天气服务器地址
        public const string WEATHERSERVICEURL = "http://deals-site.example:901/Ecalender/WeatherApi";
        //正式API地址
        public const string ApiBaseUrl = "http://calendar-service.example/client";
        //营销广告API
        public const string MARKETINGURL = "http://marketing.vendor-site.example/api/client";
        public const string UPLOADFILEURL = "http://upload.calendar-service.example/upload?";
        public const string AD4CORPORATION = "http://cdn.deals-site.example/Ecalender/ad/partner/softs_win.xml";
        #endregion

        #region 微博第三方提取
        //平台分类
        public const string UserPlatform = "WIN7PHONE";

        //新浪微博APPKEY与APPSECRET
        public const string SinaAppKey = "YOUR_SINA_APP_KEY";
        public const string SinaAppSecret = "YOUR_SINA_APP_SECRET";
        /// <summary>
        /// Each platform's redirect URI points to this service's own callback path; in OAuth 2.0
        /// the value sent with an authorize request has to match the one registered with the
        /// platform.
        /// </summary>
        public const string SinaRedirectUri = "http://calendar-service.example/oauth/sinawb_callback";
        public const string SinaOAuthUrl = "https://api.weibo.com/oauth2/authorize";
        //注销用户API
        public const string SinaLogoffAPI = "https://api.weibo.com/2/account/end_session.json";
        //微博发送map
        public const string SinaStatusAPI = "https://api.weibo.com/2/statuses/update.json";
        public const string SinaStatusPicAPI = "https://upload.api.weibo.com/2/statuses/upload.json";
        //获取用户微博map
        public const string SinaUserInfoAPI = "https://api.weibo.com/2/users/show.json";

        //腾讯Open平台APPKEY与APPSECRET
        public const string TencentAppKey = "YOUR_TENCENT_APP_KEY";
        public const string TencentAppSecret = "YOUR_TENCENT_APP_SECRET";
        public const string TencentRedirectUri = "http://calendar-service.example/oauth/qq_callback";
        public const string TencentOAuthUrl = "https://graph.qq.com/oauth2.0/authorize";
        //获取openID
        public const string TencentOpenIDAPI = "https://graph.qq.com/oauth2.0/me";
        //发送微博一般和图片信息map
        public const string TencentStatusAPI = "https://graph.qq.com/t/add_t";
        public const string TencentStatusPicAPI = "https://graph.qq.com/t/add_pic_t";
        //获取用户信息
        public const string TencentUserInfoAPI = "https://graph.qq.com/user/get_user_info";

        //人人API的一些参数
        public const string RenrenAppID = "YOUR_RENREN_APP_ID";
        public const string RenrenAPIKey = "YOUR_RENREN_API_KEY";
        public const string RenrenSecretKey = "YOUR_RENREN_SECRET_KEY";
        public const string RenrenRedirectUri = "http://calendar-service.example/oauth/renren_callback";
        public const string RenRenOAuthUrl = "https://graph.renren.com/oauth/authorize";
        //API在方法里置顶，人人API自己判断格式
        public const string RenRenAPI = "https://api.renren.com/restserver.do";

        //百度API的一些参数：官方说明OAuth2.0"Based on client-side serverflow",scope="basic netdisk"
        public const string BaiduAppID = "YOUR_BAIDU_APP_ID";
        public const string BaiduAPIKey = "YOUR_BAIDU_API_KEY";
        public const string BaiduSecretKey = "YOUR_BAIDU_SECRET_KEY";
        public const string BaiduRedirectUri = "http://calendar-service.example/oauth/baidu_callback";
        public const string BaiduOAuthUrl = "https://openapi.baidu.com/oauth/2.0/authorize";
        //获取Baidu用户信息API
        public const string BaiduAPIgetLoggedInUser = "https://openapi.baidu.com/rest/2.0/passport/users/getLoggedInUser";
        #endregion

        #region 业务类型
        //内置节日数据的最大id，用户数据从其后开始
        public const int PROSTART = 53;
        //生日、纪念日、倒数日的分类id
        public const long CatIdBirthday = 1003;
        public const long CatIdAnniversary = 1004;
        public const long CatIdCountdown = 1005;
        //备忘录详情页定义的变量并传至备忘录编辑页
        public enum ContentType
        {
            NOTE = 1,
            FESTIVAL = 2,
            EVENT = 3
        }
        //定时日程提前提醒时间秒数定义
        public enum RemindeAdvanceAB
        {
            /// <summary>
            /// Values are lead times in seconds: 提前1天 is 60*60*24 = 86400, and 提前1个月 counts 30
            /// days, 2592000. -1 means no reminder and 0 means on the day itself.
            /// </summary>
            不提醒 = -1,
            当天提醒 = 0,
            提前1天 = 60 * 60 * 24,//秒
            提前2天 = 60 * 60 * 24 * 2,
            提前3天 = 60 * 60 * 24 * 3,
            提前7天 = 60 * 60 * 24 * 7,
            提前半个月 = 60 * 60 * 24 * 15,
            提前1个月 = 60 * 60 * 24 * 30
        }
        //日程提前提醒时间秒数定义
        public enum RemindeAdvanceC
        {
            /// <summary>
            /// Same seconds scheme as RemindeAdvanceAB, but with minute and hour steps, e.g. 提前30分钟
            /// = 1800; 0 means at the exact time.
            /// </summary>
            不提醒 = -1,
            正点提醒 = 0,
            提前5分钟 = 60 * 5,
            提前10分钟 = 60 * 10,
            提前30分钟 = 60 * 30,
            提前1小时 = 60 * 60,
            提前1天 = 60 * 60 * 24,
            提前3天 = 60 * 60 * 24 * 3
        }
        //Cell数据同步时的业务类型
        public enum SyncFlag
        {
            A = 5,
            E = 6,
            D = 7
        }
        //服务器返回的接口代码
        public enum ResponseType
        {
            /// <summary>
            /// These are the codes the server returns; ResponseMessageCN maps 1001 to 1010 to text.
            /// </summary>
            OK = 1000,
            RequestTypeError = 1001,
            ParametersError = 1002,
            DatabaseError = 1003,
            NotLogin = 1004,
            AccessForbidden = 1005,
            UnknowError = 1006,
            ServerError = 1007,
            ServerBusyTryLater = 1008,
            OauthError = 1009,
            DataRepeat = 1010
        }
        #endregion

        #region 业务基本数据元
        public static string ResponseMessageCN(int type)
        {
            // Switches on the raw int. 1000 (OK) has no case of its own, so it and any unknown
            // code get the default 未知错误 text, the same as UnknowError.
            switch (type)
            {
                case (int)ResponseType.RequestTypeError:
                    return "请求类型有误";
                case (int)ResponseType.ParametersError:
                    return "参数错误";
                case (int)ResponseType.DatabaseError:
                    return "数据库错误";
                case (int)ResponseType.NotLogin:
                    return "还未登陆";
                case (int)ResponseType.AccessForbidden:
                    return "访问失败";
                case (int)ResponseType.UnknowError:
                    return "未知错误";
                case (int)ResponseType.ServerError:
                    return "服务器错误";
                case (int)ResponseType.ServerBusyTryLater:
                    return "服务器正忙，稍后重试";
                case (int)ResponseType.OauthError:
                    return "Oauth错误";
                case (int)ResponseType.DataRepeat:
                    return "数据重复";
                default:
                    return "未知错误";
            }
            

        }
        //后台任务名——青微项目
        public static string PERIODICTASKNAME_MAINAPP = "PeriodicTaskMainApp";
        //日期定义集合
        public static string[] WEEKDAYSINCH = new string[] { "星期日", "星期一", "星期二", "星期三", "星期四", "星期五", "星期六" };
        public static string[] WEEKDAYSCYCLE = new string[] { "周一", "周二", "周三", "周四", "周五", "周六", "周日" };
        //定时日程重复设置枚举
        public static string[] GLCYCLESOURCE = new string[] { "不重复", "按年重复", "按月重复", "按周重复", "按日重复" };
        //业务提前提醒时间设置字符串枚举
        public static string[] REMINDESOURCEBA = new string[] { "不提醒", "当天提醒", "提前1天", "提前2天", "提前3天", "提前7天", "提前半个月", "提前1个月" };
        public static string[] REMINDESOURCECS = new string[] { "不提醒", "正点提醒", "提前5分钟", "提前10分钟", "提前30分钟", "提前1小时", "提前1天", "提前3天" };
        //账户登陆方式
        public enum SNSType
        {
            /// <summary>
            /// LoginSetAppSetting persists a member's name as text, so renaming a member changes
            /// what gets stored, and names saved earlier would no longer match.
            /// </summary>
            SINA_WB = 0,
            QQ = 1,
            RENREN = 2,
            BAIDU = 3,
            IXLARIO = 4
        }
        #endregion

    }
}
