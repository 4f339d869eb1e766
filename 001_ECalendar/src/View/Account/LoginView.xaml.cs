/*
 * Runs the account page, a pivot with a login tab, a register tab and a reset-password tab, all
 * driven by one application bar button. Each action checks its fields with EtouchTools, where an
 * empty string means the input passed and any other string is shown as a toast. It then shows the
 * progress indicator and starts an HttpService request. The matching callback hides the indicator.
 * On success, login and register store the account through AccountHelper and go back, and reset
 * opens the WebView page. On failure, each callback shows the server message. Other handlers
 * manage the password hints and the social sign-in buttons, and page start and end are reported to
 * analytics.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.Service;
using ECalendarClassLibrary.ViewModel;
using EtouchFun;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using UmengSDK;
using System.Windows.Input;
using System;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;

namespace ECalendar.View.Account
{
    public partial class LoginView : PhoneApplicationPage
    {
        /// <summary>
        /// Created on the first toast and reused for every later toast.
        /// </summary>
        private ECalendar.Common.NotificationHelper nh;

        private EtouchTools tool = new EtouchTools();
        private AccountHelper ah = AccountHelper.GetInstance();
        /// <summary>
        /// Set just before a login or register request, so the callback stores the name that was
        /// sent, even if the text box changed while the request was running.
        /// </summary>
        private string currentUserName;

        public LoginView()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            UmengAnalytics.onPageStart("ECalendar.View.Account.LoginView");

            // The failure toast appears only on a forward navigation whose query string has a
            // "message" key; the key's value is never read. Coming back to the page shows nothing.
            if (e.NavigationMode != System.Windows.Navigation.NavigationMode.Back)
            {
                if (NavigationContext.QueryString.ContainsKey("message"))
                {
                    ToastNotification("登陆失败，请重新登陆");
                }
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            UmengAnalytics.onPageEnd("ECalendar.View.Account.LoginView");
        }
        
        private void ToastNotification(string message)
        {
            if (nh==null)
            {
                nh = new ECalendar.Common.NotificationHelper();
            }

            nh.CreateToast(message, "");
        }

        private void Login()
        {
            //检测合法
            string isNotOk = tool.CheckUserName(txt_name.Text);
            // The checks run in order and the first failure ends the method, so the user sees only
            // one message at a time.
            if (isNotOk != "")
            {
                ToastNotification(isNotOk);
                return;
            }
            isNotOk = tool.CheckPwd(txt_pass_pb.Password);
            if (isNotOk != "")
            {
                ToastNotification(isNotOk);
                return;
            }

            //构建登陆
            this.progress.Visibility = Visibility.Visible;

            // Each request uses a new service instance.
            HttpService service = new HttpService(true);
            currentUserName = txt_name.Text;
            service.ZLogin(LoginCallBack, currentUserName, txt_pass_pb.Password, "");
        }

        private void Regist()
        {
            //检测合法
            string isNotOk = tool.CheckUserName(txt_nameR.Text);
            if (isNotOk != "")
            {
                ToastNotification(isNotOk);
                return;
            }

            isNotOk = tool.CheckPwd(txt_pass_pbR.Password);
            if (isNotOk != "")
            {
                ToastNotification(isNotOk);
                return;
            }

            // This overload checks the password against its confirmation, after the password alone
            // has passed.
            isNotOk = tool.CheckPwd(txt_pass_pbR.Password, txt_passConfirm_pb.Password);
            if (isNotOk != "")
            {
                ToastNotification(isNotOk);
                return;
            }

            // Registration and reset call the mail check with different flags, true here and false
            // in GetPWD.
            isNotOk = tool.CheckMail(txt_mail.Text, true);
            if (isNotOk != "")
            {
                ToastNotification(isNotOk);
                return;
            }

            // If the agreement box is unchecked, registration stops with a message and no request
            // is sent.
            if (!cb_agree.IsChecked ?? false)
            {
                ToastNotification("注册前，请您先同意“中华万年历服务协议”");
                return;
            }

            //构建登陆
            this.progress.Visibility = Visibility.Visible;

            HttpService service = new HttpService(true);
            currentUserName = txt_nameR.Text;
            service.ZRegister(RegistCallBack, currentUserName, txt_pass_pbR.Password, txt_mail.Text);
        }

        private void GetPWD()
        {
            //检测合法
            string isNotOk = tool.CheckUserName(txt_nameG.Text);
            if (isNotOk != "")
            {
                ToastNotification(isNotOk);
                return;
            }

            isNotOk = tool.CheckMail(txt_mailG.Text, false);
            if (isNotOk != "")
            {
                ToastNotification(isNotOk);
                return;
            }

            //构建登陆
            this.progress.Visibility = Visibility.Visible;

            HttpService service = new HttpService(true);
            service.ZRequestResetPWD(GetPWDCallBack, txt_nameG.Text, txt_mailG.Text);
        }

        private void LoginCallBack(HttpService.HttpCallBackEventArgs e)
        {
            // The indicator is hidden before the result is checked, so it clears on both success
            // and failure.
            this.progress.Visibility = Visibility.Collapsed;

            if (e.IsSuccess)
            {
                ToastNotification("登陆成功!");
                //将用户名，uid,message存储到AppSetting，更新登陆方式
                JSONSyncZRegisterZlogin jsonObject = e.CustomParameter as JSONSyncZRegisterZlogin;

                // Stores the name, the uid and acctk from the reply, and the SNS type, which marks
                // an account login rather than a social one.
                ah.LoginSetAppSetting(currentUserName, jsonObject.data.uid, jsonObject.data.acctk, ConstBase.SNSType.IXLARIO);


                //跳回前一个页面获取，或更新数据
                if (NavigationService.CanGoBack)
                {
                    // Going back lets the earlier page reload with the new login. If there is no
                    // back entry, the page stays open.
                    NavigationService.GoBack();
                }
            }
            else
            {
                ToastNotification(e.Message);
            }
        }

        private void RegistCallBack(HttpService.HttpCallBackEventArgs e)
        {
            this.progress.Visibility = Visibility.Collapsed;

            if (e.IsSuccess)
            {
                ToastNotification("注册成功!");
                //拿到返回数据，并解析
                JSONSyncZRegisterZlogin jsonObject = e.CustomParameter as JSONSyncZRegisterZlogin;

                // A successful registration logs the user in at once, using the same reply shape
                // and storage as a login.
                ah.LoginSetAppSetting(currentUserName, jsonObject.data.uid, jsonObject.data.acctk, ConstBase.SNSType.IXLARIO);

                //跳回前一个页面获取，或更新数据
                if (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
            }
            else
            {
                ToastNotification(e.Message);
            }
        }

        private void GetPWDCallBack(HttpService.HttpCallBackEventArgs e)
        {
            this.progress.Visibility = Visibility.Collapsed;

            if (e.IsSuccess)
            {
                // On success the reply's Message is escaped and appended to the WebView address as
                // its "uri" parameter, so its own query parameters stay inside that value.
                this.NavigationService.Navigate(new Uri("/View/WebView.xaml?uri=" + Uri.EscapeDataString(e.Message), UriKind.Relative));
            }
            else
            {
                ToastNotification(e.Message);
            }
        }

        /// <summary>
        /// A hint overlay sits on the login password box. A tap hides the hint and focuses the box.
        /// </summary>
        private void Grid_Tap_3(object sender, GestureEventArgs e)
        {
            txt_pass_pb_hint.Visibility = Visibility.Collapsed;
            txt_pass_pb.Focus();
        }

        private void txt_pass_pb_LostFocus_1(object sender, RoutedEventArgs e)
        {
            // The hint comes back only if the box was left empty.
            if (txt_pass_pb.Password.Length == 0)
                txt_pass_pb_hint.Visibility = Visibility.Visible;
        }

        private void txt_pass_pb_GotFocus(object sender, RoutedEventArgs e)
        {
            // On focus the background is set from the app's AppFistlyTextForeground resource.
            txt_pass_pb.Background = Application.Current.Resources["AppFistlyTextForeground"] as SolidColorBrush;
        }

        /// <summary>
        /// Same hint pattern as the login password, applied to the register password box.
        /// </summary>
        private void Grid_Tap_1(object sender, GestureEventArgs e)
        {
            txt_pass_pbR_hint.Visibility = Visibility.Collapsed;
            txt_pass_pbR.Focus();
        }

        private void txt_pass_pbR_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (txt_pass_pbR.Password.Length == 0)
                txt_pass_pbR_hint.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same hint pattern, applied to the confirmation box.
        /// </summary>
        private void Grid_Tap_2(object sender, GestureEventArgs e)
        {
            txt_passConfirm_pb_hint.Visibility = Visibility.Collapsed;
            txt_passConfirm_pb.Focus();
        }

        private void txt_pass_pbR_GotFocus_1(object sender, RoutedEventArgs e)
        {
            txt_pass_pbR.Background = Application.Current.Resources["AppFistlyTextForeground"] as SolidColorBrush;
        }

        private void txt_passConfirm_pb_GotFocus_1(object sender, RoutedEventArgs e)
        {
            txt_passConfirm_pb.Background = Application.Current.Resources["AppFistlyTextForeground"] as SolidColorBrush;
        }

        private void txt_passConfirm_pb_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (txt_passConfirm_pb.Password.Length == 0)
                txt_passConfirm_pb_hint.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Opens the service agreement page in the phone browser, outside the app.
        /// </summary>
        private void HyperlinkButton_Tap_1(object sender, GestureEventArgs e)
        {
            WebBrowserTask wbt = new WebBrowserTask();
            wbt.Uri = new Uri("http://calendar.example/index/service.html");
            wbt.Show();
        }

        private void ApplicationBarIconButton_Click_1(object sender, System.EventArgs e)
        {
            // Focusing the page first takes focus out of any input box, which runs its LostFocus
            // handler before the action starts.
            this.Focus();

            // Index 0 is login and 1 is register. Any other index, which is the third tab, runs
            // the password reset.
            if (this.pivot.SelectedIndex == 0)
            {
                Login();
            }
            else if (this.pivot.SelectedIndex == 1)
            {
                Regist();
            }
            else
            {
                GetPWD();
            }
        }

        private void pivot_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // The first application bar button is expected to be an icon button. Its label follows
            // the selected tab.
            ApplicationBarIconButton btnOK = base.ApplicationBar.Buttons[0] as ApplicationBarIconButton;

            if (this.pivot.SelectedIndex == 0)
            {
                btnOK.Text = "登陆";
            }
            else if (this.pivot.SelectedIndex == 1)
            {
                btnOK.Text = "注册";
            }
            else
            {
                btnOK.Text = "找回";
            }
        }

        private void SinaOAuth_Tap(object sender, GestureEventArgs e)
        {
            // The static WebView flag is cleared before each social sign-in. The platform travels
            // in the query string as the name of the enum value.
            WebView.isGoBack = false;
            this.NavigationService.Navigate(new Uri("/View/WebView.xaml?platform=" + OpenHelper.OpenPlatform.Sina, UriKind.Relative));
        }
        private void TencentOAuth_Tap(object sender, GestureEventArgs e)
        {
            WebView.isGoBack = false;
            this.NavigationService.Navigate(new Uri("/View/WebView.xaml?platform=" + OpenHelper.OpenPlatform.Tencent, UriKind.Relative));
        }
        private void RenrenOAuth_Tap(object sender, GestureEventArgs e)
        {
            WebView.isGoBack = false;
            this.NavigationService.Navigate(new Uri("/View/WebView.xaml?platform=" + OpenHelper.OpenPlatform.Renren, UriKind.Relative));
        }
        private void BaiduOAuth_Tap(object sender, GestureEventArgs e)
        {
            WebView.isGoBack = false;
            this.NavigationService.Navigate(new Uri("/View/WebView.xaml?platform=" + OpenHelper.OpenPlatform.Baidu, UriKind.Relative));
        }
    }
}
