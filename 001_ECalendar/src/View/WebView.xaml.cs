/*
 * Runs a browser-based OAuth 2.0 implicit-grant sign-in for the Sina, Tencent, Renren and Baidu
 * platform values, and can also show a plain page or a toast, depending on the query string.
 * OnNavigatedTo opens the platform's authorize page in the embedded browser. webBrowser_Navigating
 * catches the redirect to the app's callback host, cancels it and pulls the access token out with
 * GetToken. It then hands the token to one per-platform method, which stores the expiry, fetches
 * the user's name and id with asynchronous HttpWebRequest calls, and then either goes back or logs
 * in to the app's own service through HttpService.OApiLogin. Results are kept in
 * IsolatedStorageSettings under platform-prefixed keys, and every navigation from a web callback
 * is marshalled through Dispatcher.BeginInvoke.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;
using System.Net;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Windows.Threading;
using Microsoft.Phone.Tasks;
using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.ViewModel;
using ECalendarClassLibrary.Service;
using ECalendar.Common;
using System.Device.Location;

namespace ECalendar.View
{
    /// <summary>
    /// WebView用于QQ、Renren、Sina的WebOAuth2.0
    /// </summary>
    public partial class WebView : PhoneApplicationPage
    {
        /// <summary>
        /// Value of the "platform" query parameter. It picks the authorize URL, the token parsing
        /// quirks in GetToken, the settings keys and the per-platform handler, and OnNavigatedFrom
        /// reads it again.
        /// </summary>
        private string platform;
        /// <summary>
        /// Filled from AccountHelper.GetInstance() only after OApiLogin succeeds, and then used to
        /// record the app login.
        /// </summary>
        private AccountHelper ah;
        /// <summary>
        /// Out target for the stored Sina token read in OnNavigatedFrom; the per-platform handlers
        /// take their token as a parameter instead.
        /// </summary>
        private string token;
        /// <summary>
        /// Static, so it keeps its value across page instances. When true, each handler stops after
        /// saving the user's name and id and goes back, skipping the app-service login and the jump
        /// to account management.
        /// </summary>
        public static bool isGoBack = false;

        public WebView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets up the page from the query string, which can carry a plain "uri", a "platform" to
        /// authorize, or a "message" to toast. More than one can be present, and each is handled
        /// independently.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Only a fresh navigation starts loading; coming back to this page (for example from
            // the account manager) must not restart the OAuth flow.
            if (e.NavigationMode == NavigationMode.New)
            {
                // Plain viewing mode: loads the given absolute URI with only the Navigated handler
                // attached, so no token interception happens.
                if (NavigationContext.QueryString.ContainsKey("uri"))
                {
                    progress.Visibility = Visibility.Visible;
                    String uri = NavigationContext.QueryString["uri"];
                    webBrowser.Navigated += new EventHandler<NavigationEventArgs>(webBrowser_Navigated);
                    webBrowser.Navigate(new Uri(uri, UriKind.Absolute));
                }
                // OAuth mode. Navigating must be hooked before Navigate so the redirect to the
                // callback host can be cancelled and parsed.
                if (NavigationContext.QueryString.TryGetValue("platform", out platform))
                {
                    webBrowser.Navigating += new EventHandler<NavigatingEventArgs>(webBrowser_Navigating);
                    progress.Visibility = Visibility.Visible;
                    webBrowser.Navigated += new EventHandler<NavigationEventArgs>(webBrowser_Navigated);
                    // Each case asks for response_type=token, so the provider returns the token in
                    // the redirect URL itself rather than as a code to exchange. Renren and Baidu
                    // also request extra scopes.
                    string uri = String.Empty;
                    switch (platform)
                    {
                        case "Sina":
                            uri = String.Format("https://api.weibo.com/oauth2/authorize?client_id={0}&response_type=token&redirect_uri={1}", "YOUR_SINA_CLIENT_ID", "http://calendar-app.example/oauth/sinawb_callback");
                            break;
                        case "Tencent":
                            uri = String.Format("https://graph.qq.com/oauth2.0/authorize?client_id={0}&response_type=token&redirect_uri={1}", "YOUR_TENCENT_CLIENT_ID", "http://calendar-app.example/oauth/qq_callback");
                            break;
                        case "Renren":
                            uri = String.Format("https://graph.renren.com/oauth/authorize?client_id={0}&redirect_uri={1}&response_type=token&scope=publish_feed photo_upload", "YOUR_RENREN_API_KEY", "http://calendar-app.example/oauth/renren_callback");
                            break;
                        case "Baidu":
                            uri = String.Format("https://openapi.baidu.com/oauth/2.0/authorize?client_id={0}&response_type=token&display=mobile&redirect_uri={1}&scope={2}", "YOUR_BAIDU_APP_KEY", "http://calendar-app.example/oauth/baidu_callback", "basic,super_msg");
                            break;
                        default:
                            break;
                    }
                    // An unmatched platform leaves uri empty, which the Uri constructor does not
                    // accept as an absolute URI.
                    webBrowser.Navigate(new Uri(uri, UriKind.Absolute));
                }
                // Only raises a toast with the given text; it does not touch the browser.
                if (NavigationContext.QueryString.ContainsKey("message"))
                {
                    NotificationHelper nHelper = new NotificationHelper();
                    nHelper.CreateToast(NavigationContext.QueryString["message"], "");                
                }
            }
        }

        /// <summary>
        /// On leaving the page, the Sina web session is ended if a Sina token has been saved. This
        /// runs whenever the page is navigated away from, including the forward move to account
        /// management after a successful login.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            if (!string.IsNullOrEmpty(platform))
            {
                switch (platform)
                {
                    case "Sina":
                        if (IsolatedStorageSettings.ApplicationSettings.TryGetValue("SinaToken", out token))
                        {
                            // Sends the stored token to Sina's end_session endpoint through the
                            // browser so the provider's web login cookie does not persist into the
                            // next authorization.
                            webBrowser.Navigate(new Uri("https://api.weibo.com/2/account/end_session.json?access_token=" + token, UriKind.Absolute));
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        #region WebView事件

        /// <summary>
        /// Cuts the access token out of a callback URL; returns an empty string when there is no
        /// "access_token=". Trace: if "access_token=" begins at index 20 and the next "&amp;" is at
        /// 36, the length is 36 − 20 − 13 = 3, so the three characters after the marker are
        /// returned.
        /// </summary>
        private string GetToken(string url)
        {
            string tmpToken = String.Empty;
            if (url.Contains("access_token="))
            {
                int pra_Start = url.IndexOf("access_token=");
                // The end is the first "&" anywhere in the URL, which only works when the token is
                // followed by another parameter and no "&" comes before it.
                int pra_End = url.IndexOf("&");
                // For Baidu, the token is taken to run up to the "&session_secret" parameter
                // instead of the first ampersand.
                if (platform == "Baidu")
                {
                    pra_End = url.IndexOf("&session_secret");
                }
                if (pra_Start >= 0)
                {
                    // Start skips past the 13-character marker; length is the distance to the end
                    // marker minus that marker length.
                    tmpToken = url.Substring(pra_Start + "access_token=".Length, pra_End - pra_Start - "access_token=".Length);
                }
                // Renren's token is URL-decoded before it is stored and used.
                if (platform == "Renren")
                {
                    tmpToken = HttpUtility.UrlDecode(tmpToken);
                }
            }
            return tmpToken;
        }

        /// <summary>
        /// Finishes Sina sign-in. It saves the uid and the expiry parsed from the callback URL,
        /// then fetches the user profile with the token and uid. On success it stores the screen
        /// name and either goes back or logs in to the app service.
        /// </summary>
        private void SinaOAuth(string token, string url)
        {
            string uid = String.Empty;
            int pra_Start = url.IndexOf("uid=");
            if (pra_Start >= 0)
            {
                // Reads exactly ten characters after "uid=" as the Sina user id.
                uid = url.Substring(pra_Start + "uid=".Length, 10);
                IsolatedStorageSettings.ApplicationSettings["SinaUId"] = uid;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
            pra_Start = url.IndexOf("expires_in=");
            int pra_End = url.IndexOf("&uid");
            // The expiry is parsed only when "expires_in=" comes before "&uid". Otherwise no
            // expiry is stored, but the profile request still runs.
            if (pra_Start >= 0 && pra_Start < pra_End)
            {
                string ExpiresIn = url.Substring(pra_Start + "expires_in=".Length, pra_End - pra_Start - "expires_in=".Length);
                // The expiry is stored as local now plus the lifetime in seconds, formatted as
                // text. For example, 3600 seconds at 10:15 gives an hour-minute tail of "11-15".
                IsolatedStorageSettings.ApplicationSettings["SinaExpiresDate"] = DateTime.Now.AddSeconds(Convert.ToInt32(ExpiresIn)).ToString("yyyy-MM-dd-HH-mm");
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
            String uri = String.Format("https://api.weibo.com/2/users/show.json?access_token={0}&uid={1}", token, uid);
            // Create the request object.
            HttpWebRequest request = WebRequest.Create(new Uri(uri, UriKind.Absolute)) as HttpWebRequest;
            request.Method = "GET";
            // The callback runs on a background thread, so every UI or navigation action inside is
            // posted to Dispatcher.BeginInvoke. The request object comes back through AsyncState.
            request.BeginGetResponse(new AsyncCallback(result =>
            {
                try
                {
                    HttpWebRequest req = result.AsyncState as HttpWebRequest;
                    HttpWebResponse response = req.EndGetResponse(result) as HttpWebResponse;
                    using (Stream s = response.GetResponseStream())
                    {
                        StreamReader streamReader = new StreamReader(s);
                        string str = streamReader.ReadToEnd();
                        streamReader.Dispose();
                        // The response is treated as an error if "error_code" appears anywhere in
                        // its text.
                        if (!str.Contains("error_code"))
                        {
                            SinaUser user = Tools.JsonToObject<SinaUser>(str);
                            IsolatedStorageSettings.ApplicationSettings["SinaUserName"] = user.name;
                            IsolatedStorageSettings.ApplicationSettings.Save();
                            if (isGoBack)
                            {
                                Dispatcher.BeginInvoke(() =>
                                {
                                    NavigationService.GoBack();
                                });
                            }
                            else
                            {
                                // Exchanges the Sina token and uid for an app-service login; the
                                // last argument is empty for Sina.
                                HttpService svc = new HttpService(true);
                                svc.OApiLogin(dmLogin =>
                                {
                                    if (dmLogin.IsSuccess)
                                    {
                                        // On success CustomParameter carries the service's uid and
                                        // acctk, which are recorded with the Sina display name and
                                        // SNS type.
                                        JSONSyncZRegisterZlogin data = dmLogin.CustomParameter as JSONSyncZRegisterZlogin;
                                        ah = AccountHelper.GetInstance();
                                        ah.LoginSetAppSetting(user.name, data.data.uid, data.data.acctk, ConstBase.SNSType.SINA_WB);
                                        Dispatcher.BeginInvoke(() =>
                                        {
                                            //定向到第三方账户管理
                                            NavigationService.Navigate(new Uri("/View/Account/ManageView.xaml?mode=sns", UriKind.Relative));
                                        });
                                    }
                                    else
                                    {
                                        // A failed app-service login just returns to the previous
                                        // page without a message.
                                        Dispatcher.BeginInvoke(() =>
                                        {
                                            NavigationService.GoBack();
                                        });
                                    }
                                }, ConstBase.SNSType.SINA_WB, token, uid, "");
                            }
                        }
                        else
                        {
                            Dispatcher.BeginInvoke(() =>
                            {
                                NavigationService.GoBack();
                            });
                        }
                    }
                }
                catch
                {
                    // Any exception in the response handling, such as a network error or a bad
                    // JSON body, returns to the previous page.
                    Dispatcher.BeginInvoke(() =>
                    {
                        NavigationService.GoBack();
                    });
                }
            }), request);
        }

        /// <summary>
        /// Finishes Tencent sign-in in two requests. The first call returns the openid for the
        /// token. The second call uses token, openid and the client id as oauth_consumer_key to
        /// read the nickname, and then the method goes back or logs in to the app service as for
        /// Sina.
        /// </summary>
        private void TencentOAuth(string token, string url)
        {
            int pra_Start = url.IndexOf("expires_in=");
            // Takes everything after "expires_in=" to the end of the URL, so expires_in must be
            // the last parameter for Convert.ToInt32 to succeed.
            string ExpiresIn = url.Substring(pra_Start + "expires_in=".Length);
            IsolatedStorageSettings.ApplicationSettings["TencentExpiresDate"] = DateTime.Now.AddSeconds(Convert.ToInt32(ExpiresIn)).ToString("yyyy-MM-dd-HH-mm");
            IsolatedStorageSettings.ApplicationSettings.Save();
            String uri = String.Format("https://graph.qq.com/oauth2.0/me?access_token={0}", token);
            // Create the request object.
            HttpWebRequest request = WebRequest.Create(new Uri(uri, UriKind.Absolute)) as HttpWebRequest;
            request.Method = "GET";
            request.BeginGetResponse(new AsyncCallback(result =>
            {
                try
                {
                    HttpWebRequest req = result.AsyncState as HttpWebRequest;
                    HttpWebResponse response = req.EndGetResponse(result) as HttpWebResponse;
                    using (Stream s = response.GetResponseStream())
                    {
                        StreamReader streamReader = new StreamReader(s);
                        string str = streamReader.ReadToEnd();
                        streamReader.Dispose();
                        // Any occurrence of "code" in the first response counts as an error and
                        // sends the user back.
                        if (!str.Contains("code"))
                        {
                            pra_Start = str.IndexOf("openid");
                            int pra_End = str.IndexOf("}");
                            if (pra_Start >= 0 && pra_End > pra_Start)
                            {
                                // Skips the 3 characters between the key and the value and drops
                                // the closing quote. Trace on ..."openid":"ABC"} with "openid" at
                                // p and "}" at p+13: the start is p+9 and the length is 13 − 10 =
                                // 3, giving ABC. This assumes no spaces around the colon.
                                string openid = str.Substring(pra_Start + "openid".Length + 3, pra_End - pra_Start - "openid".Length - 4);
                                IsolatedStorageSettings.ApplicationSettings["TencentOpenId"] = openid;
                                IsolatedStorageSettings.ApplicationSettings.Save();
                                // Second request: reuses the outer uri and request variables for
                                // the user-info call that needs the openid.
                                uri = String.Format("https://graph.qq.com/user/get_user_info?format=json&oauth_consumer_key={2}&access_token={0}&openid={1}", token, openid, "YOUR_TENCENT_CLIENT_ID");
                                request = WebRequest.Create(new Uri(uri, UriKind.Absolute)) as HttpWebRequest;
                                request.Method = "GET";
                                request.BeginGetResponse(new AsyncCallback(result1 =>
                                {
                                    try
                                    {
                                        HttpWebRequest req1 = result1.AsyncState as HttpWebRequest;
                                        HttpWebResponse response1 = req1.EndGetResponse(result1) as HttpWebResponse;
                                        using (Stream s1 = response1.GetResponseStream())
                                        {
                                            StreamReader streamReader1 = new StreamReader(s1);
                                            str = streamReader1.ReadToEnd();
                                            streamReader1.Dispose();
                                            // ret == 0 from the user-info response is the success
                                            // test; a null or nonzero result goes back.
                                            QQUser user = Tools.JsonToObject<QQUser>(str);
                                            //获得昵称
                                            if (user != null && user.ret == 0)
                                            {
                                                IsolatedStorageSettings.ApplicationSettings["TencentUserName"] = user.nickname;
                                                IsolatedStorageSettings.ApplicationSettings.Save();
                                                if (isGoBack)
                                                {
                                                    Dispatcher.BeginInvoke(() =>
                                                    {
                                                        NavigationService.GoBack();
                                                    });
                                                }
                                                else
                                                {
                                                    HttpService svc = new HttpService(true);
                                                    // For Tencent, the openid is passed both as the user
                                                    // id and as the extra last argument of OApiLogin.
                                                    svc.OApiLogin(dmLogin =>
                                                    {
                                                        if (dmLogin.IsSuccess)
                                                        {
                                                            JSONSyncZRegisterZlogin data = dmLogin.CustomParameter as JSONSyncZRegisterZlogin;
                                                            ah = AccountHelper.GetInstance();
                                                            ah.LoginSetAppSetting(user.nickname, data.data.uid, data.data.acctk, ConstBase.SNSType.QQ);
                                                            Dispatcher.BeginInvoke(() =>
                                                            {
                                                                //定向到第三方账户管理
                                                                NavigationService.Navigate(new Uri("/View/Account/ManageView.xaml?mode=sns", UriKind.Relative));
                                                            });
                                                        }
                                                        else
                                                        {
                                                            Dispatcher.BeginInvoke(() =>
                                                            {
                                                                NavigationService.GoBack();
                                                            });
                                                        }
                                                    }, ConstBase.SNSType.QQ, token, openid, openid);
                                                }
                                            }
                                            else
                                            {
                                                // Reached when the user-info JSON parses to null or
                                                // reports a nonzero ret.
                                                Dispatcher.BeginInvoke(() =>
                                                {
                                                    NavigationService.GoBack();
                                                });
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        // An exception in the second request goes back silently.
                                        Dispatcher.BeginInvoke(() =>
                                        {
                                            NavigationService.GoBack();
                                        });
                                    }
                                }), request);
                            }
                        }
                        else
                        {
                            Dispatcher.BeginInvoke(() =>
                            {
                                NavigationService.GoBack();
                            });
                        }
                    }
                }
                catch
                {
                    // Only this outer Tencent failure shows an "authorization failed" message box
                    // before going back.
                    Dispatcher.BeginInvoke(() =>
                    {
                        MessageBox.Show("授权失败！");
                        NavigationService.GoBack();
                    });
                }
            }), request);
        }

        /// <summary>
        /// Finishes Renren sign-in with a form POST to the REST server calling users.getInfo. It
        /// stores the name and uid, then goes back or logs in to the app service.
        /// </summary>
        private void RenrenOAuth(string token, string url)
        {
            //设置过期时间
            int pra_Start = url.IndexOf("expires_in=");
            // The expiry runs from "expires_in=" up to "&scope=", so the callback must list
            // expires_in before scope.
            int pra_End = url.IndexOf("&scope=");
            string ExpiresIn = url.Substring(pra_Start + "expires_in=".Length, pra_End - pra_Start - "expires_in=".Length);
            IsolatedStorageSettings.ApplicationSettings["RenrenExpiresDate"] = DateTime.Now.AddSeconds(Convert.ToInt32(ExpiresIn)).ToString("yyyy-MM-dd-HH-mm");
            IsolatedStorageSettings.ApplicationSettings.Save();
            String uri = "https://api.renren.com/restserver.do";
            // Create the request object.
            HttpWebRequest request = WebRequest.Create(new Uri(uri, UriKind.Absolute)) as HttpWebRequest;
            // Form body for the users.getInfo call, with version 1.0, JSON format and the token.
            string data = String.Format("v={0}&access_token={1}&format={2}&method={3}", "1.0", token, "JSON", "users.getInfo");
            request.ContentType = "application/x-www-form-urlencoded";
            request.Method = "POST";
            // POST needs two async steps: the body is written to the request stream first, and
            // only after that stream is closed is the response requested on the same request.
            request.BeginGetRequestStream(new AsyncCallback(delegate(IAsyncResult result)
            {
                HttpWebRequest req = result.AsyncState as HttpWebRequest;
                try
                {
                    // Disposing the writer before the using block ends flushes the body into the
                    // request stream before it is closed.
                    using (Stream s = req.EndGetRequestStream(result))
                    {
                        StreamWriter streamWriter = new StreamWriter(s);
                        streamWriter.Write(data);
                        streamWriter.Dispose();
                    }
                }
                catch
                {
                    // If the body cannot be written, the response is never requested; return stops
                    // this callback after going back.
                    Dispatcher.BeginInvoke(() =>
                    {
                        NavigationService.GoBack();
                    });
                    return;
                }
                // Chained from inside the request-stream callback, so it always starts after the
                // body is complete.
                req.BeginGetResponse(new AsyncCallback(result1 =>
                {
                    try
                    {
                        HttpWebRequest req1 = result1.AsyncState as HttpWebRequest;
                        HttpWebResponse response1 = req1.EndGetResponse(result1) as HttpWebResponse;
                        using (Stream s1 = response1.GetResponseStream())
                        {
                            StreamReader streamReader1 = new StreamReader(s1);
                            string str = streamReader1.ReadToEnd();
                            streamReader1.Dispose();
                            if (!str.Contains("error_code"))
                            {
                                // Drops the first and last characters so that a single-element
                                // JSON array such as [{...}] becomes the bare object that
                                // JsonToObject<RenrenUser> reads.
                                str = str.Substring(1, str.Length - 2);
                                //获得昵称和ID
                                RenrenUser user = Tools.JsonToObject<RenrenUser>(str);
                                IsolatedStorageSettings.ApplicationSettings["RenrenUserName"] = user.name;
                                // The uid is stored as it comes from RenrenUser and is turned to
                                // text only for OApiLogin.
                                IsolatedStorageSettings.ApplicationSettings["RenrenUId"] = user.uid;
                                IsolatedStorageSettings.ApplicationSettings.Save();
                                if (isGoBack)
                                {
                                    Dispatcher.BeginInvoke(() =>
                                    {
                                        NavigationService.GoBack();
                                    });
                                }
                                else
                                {
                                    HttpService svc = new HttpService(true);
                                    svc.OApiLogin(dmLogin =>
                                    {
                                        if (dmLogin.IsSuccess)
                                        {
                                            JSONSyncZRegisterZlogin loginData = dmLogin.CustomParameter as JSONSyncZRegisterZlogin;
                                            ah = AccountHelper.GetInstance();
                                            ah.LoginSetAppSetting(user.name, loginData.data.uid, loginData.data.acctk, ConstBase.SNSType.RENREN);
                                            Dispatcher.BeginInvoke(() =>
                                            {
                                                //定向到第三方账户管理
                                                NavigationService.Navigate(new Uri("/View/Account/ManageView.xaml?mode=sns", UriKind.Relative));
                                            });
                                        }
                                        else
                                        {
                                            Dispatcher.BeginInvoke(() =>
                                            {
                                                NavigationService.GoBack();
                                            });
                                        }
                                    }, ConstBase.SNSType.RENREN, token, user.uid.ToString(), "");
                                }
                            }
                            else
                            {
                                Dispatcher.BeginInvoke(() =>
                                {
                                    NavigationService.GoBack();
                                });
                            }
                        }
                    }
                    catch
                    {
                        Dispatcher.BeginInvoke(() =>
                        {
                            NavigationService.GoBack();
                        });
                    }
                }), req);
            }), request);
        }

        /// <summary>
        /// Finishes Baidu sign-in with a form POST to the getLoggedInUser endpoint. It stores the
        /// user name and uid, then goes back or logs in to the app service, following the same
        /// two-step POST pattern as Renren.
        /// </summary>
        private void BaiduOAuth(string token, string url)
        {
            //设置过期时间
            int pra_Start = url.IndexOf("expires_in=");
            // Here expires_in is expected before access_token in the callback, so the lifetime
            // ends at "&access_token".
            int pra_End = url.IndexOf("&access_token");
            string ExpiresIn = url.Substring(pra_Start + "expires_in=".Length, pra_End - pra_Start - "expires_in=".Length);
            IsolatedStorageSettings.ApplicationSettings["BaiduExpiresDate"] = DateTime.Now.AddSeconds(Convert.ToInt32(ExpiresIn)).ToString("yyyy-MM-dd-HH-mm");
            IsolatedStorageSettings.ApplicationSettings.Save();
            String uri = "https://openapi.baidu.com/rest/2.0/passport/users/getLoggedInUser";
            // Create the request object.
            HttpWebRequest request = WebRequest.Create(new Uri(uri, UriKind.Absolute)) as HttpWebRequest;
            // The only form field is the token.
            string data = String.Format("access_token={0}", token);
            request.ContentType = "application/x-www-form-urlencoded";
            request.Method = "POST";
            // Writes the body first; the response is requested only after a successful write, and
            // a failed write goes back and returns.
            request.BeginGetRequestStream(new AsyncCallback(delegate(IAsyncResult result)
            {
                HttpWebRequest req = result.AsyncState as HttpWebRequest;
                try
                {
                    using (Stream s = req.EndGetRequestStream(result))
                    {
                        StreamWriter streamWriter = new StreamWriter(s);
                        streamWriter.Write(data);
                        streamWriter.Dispose();
                    }
                }
                catch
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        NavigationService.GoBack();
                    });
                    return;
                }
                req.BeginGetResponse(new AsyncCallback(result1 =>
                {
                    try
                    {
                        HttpWebRequest req1 = result1.AsyncState as HttpWebRequest;
                        HttpWebResponse response1 = req1.EndGetResponse(result1) as HttpWebResponse;
                        using (Stream s1 = response1.GetResponseStream())
                        {
                            StreamReader streamReader1 = new StreamReader(s1);
                            string str = streamReader1.ReadToEnd();
                            streamReader1.Dispose();
                            // As for Sina and Renren, "error_code" anywhere in the body marks
                            // failure.
                            if (!str.Contains("error_code"))
                            {
                                //获得昵称和ID
                                BaiduUser user = Tools.JsonToObject<BaiduUser>(str);
                                IsolatedStorageSettings.ApplicationSettings["BaiduUserName"] = user.uname;
                                // Saves the Baidu display name from uname together with the uid.
                                IsolatedStorageSettings.ApplicationSettings["BaiduUId"] = user.uid;
                                IsolatedStorageSettings.ApplicationSettings.Save();
                                if (isGoBack)
                                {
                                    Dispatcher.BeginInvoke(() =>
                                    {
                                        NavigationService.GoBack();
                                    });
                                }
                                else
                                {
                                    HttpService svc = new HttpService(true);
                                    // Baidu login to the app service passes the uid as text and an
                                    // empty extra argument.
                                    svc.OApiLogin(dmLogin =>
                                    {
                                        if (dmLogin.IsSuccess)
                                        {
                                            JSONSyncZRegisterZlogin loginData = dmLogin.CustomParameter as JSONSyncZRegisterZlogin;
                                            ah = AccountHelper.GetInstance();
                                            ah.LoginSetAppSetting(user.uname, loginData.data.uid, loginData.data.acctk, ConstBase.SNSType.BAIDU);
                                            Dispatcher.BeginInvoke(() =>
                                            {
                                                //定向到第三方账户管理
                                                NavigationService.Navigate(new Uri("/View/Account/ManageView.xaml?mode=sns", UriKind.Relative));
                                            });
                                        }
                                        else
                                        {
                                            Dispatcher.BeginInvoke(() =>
                                            {
                                                NavigationService.GoBack();
                                            });
                                        }
                                    }, ConstBase.SNSType.BAIDU, token, user.uid.ToString(), "");
                                }
                            }
                            else
                            {
                                Dispatcher.BeginInvoke(() =>
                                {
                                    NavigationService.GoBack();
                                });
                            }
                        }
                    }
                    catch
                    {
                        Dispatcher.BeginInvoke(() =>
                        {
                            NavigationService.GoBack();
                        });
                    }
                }), req);
            }), request);
        }

        /// <summary>
        /// Watches every browser navigation and takes over only when the target starts with the
        /// app's callback prefix. All other pages, including the provider's login pages, load
        /// normally.
        /// </summary>
        private void webBrowser_Navigating(object sender, NavigatingEventArgs e)
        {
            string uri = e.Uri.AbsoluteUri;
            if (uri.StartsWith("http://calendar-app.example/"))
            {
                webBrowser.Visibility = Visibility.Collapsed;
                // Cancelling keeps the browser from loading the callback URL; hiding it keeps the
                // provider page off screen while the async follow-up requests run.
                e.Cancel = true;
                // The provider signals a denied or failed authorization with error_uri, so the
                // page goes straight back.
                if (uri.Contains("error_uri"))
                {
                    NavigationService.GoBack();
                    return;
                }
                // This handler runs on the UI thread, so unlike the async callbacks it can call
                // NavigationService directly.
                string tmpToken = GetToken(uri);
                if (!String.IsNullOrEmpty(tmpToken))
                {
                    switch (platform)
                    {
                        case "Sina":
                            // Each case saves the raw token under its own platform key before
                            // starting the follow-up requests. For Sina, OnNavigatedFrom later
                            // reads that key to end the session.
                            IsolatedStorageSettings.ApplicationSettings["SinaToken"] = tmpToken;
                            IsolatedStorageSettings.ApplicationSettings.Save();
                            SinaOAuth(tmpToken, uri);
                            break;
                        case "Tencent":
                            IsolatedStorageSettings.ApplicationSettings["TencentToken"] = tmpToken;
                            IsolatedStorageSettings.ApplicationSettings.Save();
                            TencentOAuth(tmpToken, uri);
                            break;
                        case "Renren":
                            IsolatedStorageSettings.ApplicationSettings["RenrenToken"] = tmpToken;
                            IsolatedStorageSettings.ApplicationSettings.Save();
                            RenrenOAuth(tmpToken, uri);
                            break;
                        case "Baidu":
                            IsolatedStorageSettings.ApplicationSettings["BaiduToken"] = tmpToken;
                            IsolatedStorageSettings.ApplicationSettings.Save();
                            BaiduOAuth(tmpToken, uri);
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // A callback URL with no token returns to the previous page.
                    NavigationService.GoBack();
                }
            }
        }

        /// <summary>
        /// Hides the loading indicator once any page has finished loading, in both plain-URI mode
        /// and OAuth mode.
        /// </summary>
        private void webBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            progress.Visibility = Visibility.Collapsed;
        }

        #endregion

    }
}
