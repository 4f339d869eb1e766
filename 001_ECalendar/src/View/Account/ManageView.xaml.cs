/*
 * Account management page: it shows the last sync time, local and unsynced counts of notes,
 * festivals and events, and cloud counts fetched over HTTP when a uid is present. A manual sync
 * and a switch-account action both check the static CalendarView.isSync flag, which is shared with
 * the calendar page. After a successful sync, the page saves a timestamp to isolated storage
 * settings, reloads the counts and rebuilds reminders. Switching accounts logs out and wipes local
 * categories, contents, note tiles, image folders and reminders before opening the login page. A
 * "1004" reply in either callback clears the login settings and sends the user to the login page
 * with a message query value.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.Model;
using ECalendarClassLibrary.Service;
using ECalendarClassLibrary.ViewModel;
using Microsoft.Phone.Tasks;


namespace ECalendar.View.Account
{
    public partial class ManageView : PhoneApplicationPage
    {
        /// <summary>
        /// Account state shared through a singleton; the user name, uid and SNS logo are read from
        /// here throughout the page.
        /// </summary>
        private AccountHelper accountH = AccountHelper.GetInstance();
        /// <summary>
        /// Data context that backs both the count queries and the account-switch deletes.
        /// </summary>
        private UserDataContext context_user = InstanceHelper.GetUserDataContext();
        //记录请求的是同步功能，还是获取云端数据功能：true = 获取云端数据；false = 手动同步功能
        private bool isRequestUGC;
        public ManageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs each time the page is shown, so the counts refresh whenever the user comes back to
        /// it. The logo is replaced only when UserSnsLogo is non-empty and not IXLARIO, giving a
        /// path such as share_&lt;logo&gt;.png; otherwise the image keeps its XAML source.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            UmengSDK.UmengAnalytics.onPageStart("ECalendar.View.Account.ManageView");
            //设置头像
            if (!String.IsNullOrEmpty(accountH.UserSnsLogo) && accountH.UserSnsLogo != ConstBase.SNSType.IXLARIO.ToString())
            {
                img_SnsLogo.Source = new BitmapImage(new Uri("/Assets/img/common/share_" + accountH.UserSnsLogo + ".png", UriKind.Relative));
            }
            string mode;
            // Any non-empty mode value trims the back stack to one entry. RemoveBackEntry drops
            // the newest entry, so with three entries two are removed and Back reaches only the
            // oldest page.
            if (this.NavigationContext.QueryString.TryGetValue("mode", out mode) && !String.IsNullOrEmpty(mode))
            {
                while (NavigationService.BackStack.Count() > 1)
                {
                    NavigationService.RemoveBackEntry();
                }
            }
            // The cloud query only starts an asynchronous request, so the local counts are filled
            // right away while the cloud numbers arrive later in GetCloudCallBack.
            HandleSyncTime();
            HandleSyncData();
            InitDataNum();
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            UmengSDK.UmengAnalytics.onPageEnd("ECalendar.View.Account.ManageView");
        }

        /// <summary>
        /// 根据时间戳，处理数据显示
        /// </summary>
        private void HandleSyncTime()
        {
            // The stored value is the string written by SyncContentCallBack from
            // DateTime.Now.ToString().
            if (IsolatedStorageSettings.ApplicationSettings.Contains("LastSyncTime"))
            {
                txt_syncTime.Text = "上次同步时间：" + IsolatedStorageSettings.ApplicationSettings["LastSyncTime"].ToString();
            }
            else
            {
                txt_syncTime.Text = "还未进行同步";
            }
        }

        /// <summary>
        /// 获取一共有多少条记事和日程
        /// </summary>
        private void InitDataNum()
        {
            // Every query keeps only ids above PROSTART and skips rows flagged SyncFlag.D; the
            // unsynced queries also require isSyn == 0. Example: five notes above PROSTART, one
            // flagged D, and two of the other four with isSyn 0 give a local count of 4 and an
            // unsynced count of 2.
            int localNoteNum = context_user.Contents.Where(w => w.id > ConstBase.PROSTART && w.lineType == (int)ConstBase.ContentType.NOTE && w.flag != (int)ConstBase.SyncFlag.D).Count();
            int unSyNoteNum = context_user.Contents.Where(w => w.id > ConstBase.PROSTART && w.lineType == (int)ConstBase.ContentType.NOTE && w.isSyn == 0 && w.flag != (int)ConstBase.SyncFlag.D).Count();
            int localFestNum = context_user.Contents.Where(w => w.id > ConstBase.PROSTART && w.lineType == (int)ConstBase.ContentType.FESTIVAL && w.flag != (int)ConstBase.SyncFlag.D).Count();
            int unSyFestNum = context_user.Contents.Where(w => w.id > ConstBase.PROSTART && w.lineType == (int)ConstBase.ContentType.FESTIVAL && w.isSyn == 0 && w.flag != (int)ConstBase.SyncFlag.D).Count();
            int localSchNum = context_user.Contents.Where(w => w.id > ConstBase.PROSTART && w.lineType == (int)ConstBase.ContentType.EVENT && w.flag != (int)ConstBase.SyncFlag.D).Count();
            int unSySchNum = context_user.Contents.Where(w => w.id > ConstBase.PROSTART && w.lineType == (int)ConstBase.ContentType.EVENT && w.isSyn == 0 && w.flag != (int)ConstBase.SyncFlag.D).Count();
          
            txt_local_note.Text = localNoteNum.ToString();
            txt_local_fest.Text = localFestNum.ToString();
            txt_local_sche.Text = localSchNum.ToString();

            txt_unsy_note.Text = unSyNoteNum.ToString();
            txt_unsy_fest.Text = unSyFestNum.ToString();
            txt_unsy_sche.Text = unSySchNum.ToString();

        }


        /// <summary>
        /// 同步后刷新云端数据统计：登录后才查询，未登录时云端数保持为0
        /// </summary>
        private void HandleSyncData()
        {
            // Without a uid no request is made, so the cloud text blocks keep whatever they
            // already show.
            if (!String.IsNullOrEmpty(accountH.UserUID))
            {
                GetCloudData();
            }
        }

        #region  云端数据
        /// <summary>
        /// 访问网络，获取云端有多少条记事和日程
        /// </summary>
        private void GetCloudData()
        {
            // The progress bar stays visible until GetCloudCallBack hides it; isRequestUGC is true
            // while this request is outstanding.
            progress.Visibility = Visibility.Visible;
            HttpService service = new HttpService(true);
            isRequestUGC = true;
            service.QueryUGCStats(GetCloudCallBack);
        }


        /// <summary>
        ///查询云端数据统计
        /// </summary>
        /// <param name="e"></param>
        private void GetCloudCallBack(HttpService.HttpCallBackEventArgs e)
        {
            progress.Visibility = Visibility.Collapsed;
            isRequestUGC = false;
            // The "1004" check comes before IsSuccess, so that code always leads to logout and the
            // login page with message=ugc, whatever the success flag says.
            if (e.Message == "1004")
            {
                //数据失效了。需要清空数据，重新登录，做一次同步
                accountH.LogoutSetAppSetting();
                NavigationService.Navigate(new Uri("/View/Account/LoginView.xaml?message=ugc", UriKind.Relative));
            }
            else
            {
                if (e.IsSuccess)
                {
                    // The stats object comes from CustomParameter via an as-cast; the three cloud
                    // counts are written only when its data part is non-null.
                    JSONSyncUGCStats jsonsync = e.CustomParameter as JSONSyncUGCStats;
                    if (jsonsync.data != null)
                    {
                        txt_cloud_note.Text = jsonsync.data.NOTE.ToString();
                        txt_cloud_fest.Text = jsonsync.data.FESTIVAL.ToString();
                        txt_cloud_sche.Text = jsonsync.data.EVENT.ToString();
                    }
                }
                else
                {
                    // On failure the server message is shown in a toast and the cloud counts stay
                    // unchanged.
                    ECalendar.Common.NotificationHelper notificationhelper = new Common.NotificationHelper();
                    notificationhelper.CreateToast("获取云端数据统计失败：" + e.Message, "");
                }
            }
        }
        #endregion

        /// <summary>
        /// 点击超链接
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HyperlinkButton_Tap_1(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Opens the fixed site in the system browser.
            var task = new WebBrowserTask();
            task.Uri = new Uri("http://calendar.example");
            task.Show();
        }

        /// <summary>
        /// A user with no name is sent to log in. Otherwise a sync starts only when
        /// CalendarView.isSync is false, which keeps this page and the calendar page from running
        /// two syncs at once.
        /// </summary>
        private void Button_Tap_1(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (String.IsNullOrEmpty(accountH.UserName))
            {
                NavigationService.Navigate(new Uri("/View/Account/LoginView.xaml", UriKind.Relative));
            }
            else
            {
                if (!ECalendar.View.Home.CalendarView.isSync)
                {
                    UmengSDK.UmengAnalytics.onEvent("Manual_syn", "sync_from_manageView");

                    //同步
                    ECalendar.View.Home.CalendarView.isSync = true;
                    // isSync is set before the request starts and is reset in SyncContentCallBack.
                    progress.Visibility = Visibility.Visible;
                    HttpService service = new HttpService(true);
                    service.SyncContent(SyncContentCallBack);
                }
                else
                {
                    //提示用户，数据正在同步中
                    ECalendar.Common.NotificationHelper notificationhelper = new Common.NotificationHelper();
                    notificationhelper.CreateToast("当前正在同步数据，请稍后操作...", "");
                }
            }
        }

        #region 同步数据
        /// <summary>
        /// 同步结束，回调函数
        /// </summary>
        /// <param name="e"></param>
        private void SyncContentCallBack(HttpService.HttpCallBackEventArgs e)
        {
            // The flag is cleared first, whatever the outcome, so a later sync from either page is
            // allowed again.
            progress.Visibility = Visibility.Collapsed;
            ECalendar.View.Home.CalendarView.isSync = false;
            if (e.Message == "1004")
            {
                //数据失效了。需要清空数据，重新登录，做一次同步
                accountH.LogoutSetAppSetting();
                NavigationService.Navigate(new Uri("/View/Account/LoginView.xaml?message=sync", UriKind.Relative));
            }
            else
            {
                // The server message is toasted on success and on failure alike.
                ECalendar.Common.NotificationHelper notificationhelper = new Common.NotificationHelper();
                notificationhelper.CreateToast(e.Message, "");
                if (e.IsSuccess)
                {
                    //保存时间戳
                    string date = System.DateTime.Now.ToString();
                    txt_syncTime.Text = "上次同步时间：" + date;
                    IsolatedStorageSettings.ApplicationSettings["LastSyncTime"] = date;
                    // Save persists the setting immediately rather than waiting for the app to
                    // close.
                    IsolatedStorageSettings.ApplicationSettings.Save();
                    //同步完成，重新加载数据源
                    //更新日历
                    HandleSyncData();
                    InitDataNum();
                    //加载数据提醒
                    ECalendar.Common.ReminderHelper reminderhelper = new Common.ReminderHelper();
                    // RemoveReminders(-2) runs before AddRemindersExceptSys so the reminders are
                    // rebuilt from the freshly synced contents.
                    reminderhelper.RemoveReminders(-2);
                    reminderhelper.AddRemindersExceptSys();
                }
            }
        }
        #endregion


        /// <summary>
        /// 界面打开切换用户选项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void appbarmenu_changeUser_Click_1(object sender, EventArgs e)
        {
            // The switch is refused while a sync is running; pressing Cancel in the dialog leaves
            // everything as it was.
            if (!ECalendar.View.Home.CalendarView.isSync)
            {
                if (MessageBox.Show(accountH.UserName + "，您已经使用万年历账户登录中华万年历，切换账户将会删除现有账户下的本地记事和提醒数据，是否继续？", "警告", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    UmengSDK.UmengAnalytics.onEvent("Change_account", "Change_account");

                    progress.Visibility = Visibility.Visible;
                    // ZLogout reads the uid when it is called, so it runs before the local login
                    // settings are cleared. It is given no callback, so the local wipe below goes
                    // ahead without waiting for the server.
                    //注销
                    HttpService service = new HttpService(true);
                    service.ZLogout();
                    accountH.LogoutSetAppSetting();



                    //以下为删除本地数据
                    //删除Category
                    var categories = (from w in context_user.Categories where w.id > 1 select w).ToList<CategoryItem>();
                    context_user.Categories.DeleteAllOnSubmit(categories);
                    //删除记事和日程数据
                    var contents = (from w in context_user.Contents where w.id > ConstBase.PROSTART select w).ToList<ContentItem>();
                    context_user.Contents.DeleteAllOnSubmit(contents);
                    // A single SubmitChanges commits both the category and content deletions.
                    context_user.SubmitChanges();

                    //删除瓷片有关的数据
                    var tiles = ShellTile.ActiveTiles.Where(n => n.NavigationUri.OriginalString.Contains("View/Note")).ToList<ShellTile>();
                    if (tiles.Count > 0)
                    {
                        for (var i = 0; i < tiles.Count; i++)
                        {
                            if (tiles[i] != null)
                            {
                                tiles[i].Delete();
                            }
                        }
                    }
                    //删除图片(图片名称 = 记事或者记事本的id值，存储目录却分开在了两个shell里)
                    var isf = IsolatedStorageFile.GetUserStoreForApplication();
                    try
                    {
                        foreach (var model in categories)
                        {
                            string strPathName = "Shared/ShellContent/notebooks/img/" + model.id;
                            //先判断文件夹是否存在，如果存在，在删除该文件夹下的所有文件
                            if (isf.DirectoryExists(strPathName))
                            {
                                string[] files = isf.GetFileNames(strPathName + "/*");
                                for (int temp = 0; temp < files.Length; temp++)
                                {
                                    //将当前的目录的文件全部删了
                                    if (isf.FileExists(strPathName + "/" + files[temp]))
                                    {
                                        isf.DeleteFile(strPathName + "/" + files[temp]);
                                    }
                                }
                                isf.DeleteDirectory(strPathName);
                            }
                        }

                        foreach (var model in contents)
                        {
                            string strPathName = "Shared/ShellContent/notes/img/" + model.id;
                            //先判断文件夹是否存在，如果存在，在删除该文件夹下的所有文件
                            if (isf.DirectoryExists(strPathName))
                            {
                                string[] files = isf.GetFileNames(strPathName + "/*");
                                for (int temp = 0; temp < files.Length; temp++)
                                {
                                    //将当前的目录的文件全部删了
                                    if (isf.FileExists(strPathName + "/" + files[temp]))
                                    {
                                        isf.DeleteFile(strPathName + "/" + files[temp]);
                                    }
                                }
                                isf.DeleteDirectory(strPathName);
                            }
                        }
                    }
                    finally
                    {
                        // The store is disposed even if a delete throws. Such an exception still
                        // propagates, so the reminder removal and the navigation below do not run.
                        if (isf != null)
                        {
                            isf.Dispose();
                        }
                    }
                    //删除Reminder
                    Common.ReminderHelper reminderhelper = new Common.ReminderHelper();
                    // Reminders are removed with the same -2 argument used after a sync, but they
                    // are not re-added, since the data they came from is gone.
                    reminderhelper.RemoveReminders(-2);

                    progress.Visibility = Visibility.Collapsed;


                    // Plain login navigation, with no message query, after the local wipe.
                    NavigationService.Navigate(new Uri("/View/Account/LoginView.xaml", UriKind.Relative));
                }
            }
            else
            {
                //提示用户，数据正在同步中
                ECalendar.Common.NotificationHelper notificationhelper = new Common.NotificationHelper();
                notificationhelper.CreateToast("当前正在同步数据，请稍后操作...", "");
            }
        }


        #region 按钮工具栏

        /// <summary>
        /// Each state change toggles the bar between fully transparent and half opacity; any
        /// opacity other than 0 switches it to 0.
        /// </summary>
        private void ApplicationBar_StateChanged(object sender, Microsoft.Phone.Shell.ApplicationBarStateChangedEventArgs e)
        {
            if (ApplicationBar.Opacity == 0d)
            {
                ApplicationBar.Opacity = 0.5d;
            }
            else
            {
                ApplicationBar.Opacity = 0d;
            }
        }

        /// <summary>
        /// The icon button opens the login page directly, with no sync or logout.
        /// </summary>
        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/View/Account/LoginView.xaml", UriKind.Relative));
        }
        #endregion
    }
}
