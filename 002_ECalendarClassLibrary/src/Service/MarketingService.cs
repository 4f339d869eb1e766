/*
 * Sends marketing requests (theme list, Myday ads, festival pushes and a password-mail request) as
 * asynchronous posts through PostClient. Each request starts from a shared set of base parameters
 * and names its own request type under "rtp". The public request methods first check the network;
 * when it is down they report the failure message through the caller's HttpCallBack straight away,
 * and otherwise they report from the completion handler. Responses are parsed with XMLParser and
 * checked against ResponseType.OK before success is flagged. The device id sits in a static field
 * that all instances share.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Collections.Generic;
using static ECalendarClassLibrary.Service.HttpService;
using WindowsPhonePostClient;
using ECalendarClassLibrary.ViewModel;
using Renci.SshNet.Security.Cryptography.Ciphers;
using Renci.SshNet.Security.Cryptography.Ciphers.Paddings;
using Renci.SshNet.Security.Cryptography.Ciphers.Modes;
using System.Text;

namespace ECalendarClassLibrary.Service
{
    public class MarketingService
    {
        private string EPID = "YOUR_EPID";

        /// <summary>
        /// Static, so the first instance created looks the id up and every later instance and
        /// request reuses it.
        /// </summary>
        private static string DeviceID;

        /// <summary>
        /// Single message handed to callers for every failure: no network, a transport error or a
        /// non-OK status.
        /// </summary>
        private string RequestWrong = "网络获取失败，您现在看到的是本地已下载的主题";

        public MarketingService()
        {
            if (string.IsNullOrEmpty(DeviceID))
            {
                DeviceID = Helper.Tools.GetDeviceUniqueId();
            }

        }

        // Marketting相关接口的基本参数
        private Dictionary<string, object> MarketingBaseParametersCreator()
        {
            Helper.AccountHelper accountHelper = Helper.AccountHelper.GetInstance();
            // A new dictionary is built on every call, so each request can Add its own keys.
            // Dictionary.Add throws on a duplicate key, so callers must not add uid, devid, didtp,
            // epid, pkg or vercode again.
            Dictionary<string, object> baseParameters = new Dictionary<string, object>();
            // A null or empty account UID is sent as "-1", so a user with no UID posts uid=-1.
            baseParameters.Add("uid", string.IsNullOrEmpty(accountHelper.UserUID) ? "-1" : accountHelper.UserUID);
            baseParameters.Add("devid", DeviceID);
            // didtp carries the same device id as devid.
            baseParameters.Add("didtp", DeviceID);
            baseParameters.Add("epid", EPID);
            //获取客户端信息
            baseParameters.Add("pkg", "ECalendar_WP7_V3.2.1.0_bbsetouch");
            baseParameters.Add("vercode", "V3.2.1.0");

            return baseParameters;
        }

        // 拉取主题列表
        public void QueryThemes(HttpCallBack callBack, int page = 1)
        {
            // One args object is shared by the offline branch and the completion closure; only the
            // fields set on the path taken reach the caller.
            HttpCallBackEventArgs callEvent = new HttpCallBackEventArgs();
            if (!Helper.Tools.CheckNetworkAvailable())
            {
                callEvent.Message = RequestWrong;
                callBack.Invoke(callEvent);
                return;
            }
            Dictionary<string, object> themeParameters = MarketingBaseParametersCreator();
            themeParameters.Add("dev", "winphone");
            themeParameters.Add("rtp", "QueryThemes");
            themeParameters.Add("page", page);

            PostClient client = new PostClient(themeParameters);
            client.DownloadStringCompleted += new PostClient.DownloadStringCompletedHandler((object sender, DownloadStringCompletedEventArgs e) =>
                {
                    if (e.Error == null)
                    {
                        Helper.XMLParser parser = new ECalendarClassLibrary.Helper.XMLParser();
                        ThemeResponseViewModel themeResponseList = parser.ParserThemeXML(e.Result);
                        if (themeResponseList.status == (int)Helper.ConstBase.ResponseType.OK)
                        {
                            // Success needs an OK status, a page no greater than pageTotal and a
                            // non-empty list. With pageTotal 3, asking for page 4 gives the
                            // no-more-themes message and leaves IsSuccess unset, while page 3 with
                            // 10 themes passes that list in CustomParameter.
                            if (page > themeResponseList.pageTotal)
                            {
                                callEvent.Message = "网络上没有更多主题了..";
                            }
                            else if (themeResponseList.themes.Count == 0)
                            {
                                callEvent.Message = "网络上没有更多主题了..";
                            }
                            else
                            {
                                callEvent.IsSuccess = true;
                                callEvent.CustomParameter = themeResponseList.themes;
                            }
                        }
                        else
                        {
                            callEvent.Message = RequestWrong;
                        }
                    }
                    else
                    {
                        callEvent.Message = RequestWrong;
                    }
                    callBack.Invoke(callEvent);
                });
            client.DownloadStringAsync(new Uri("http://marketing.example/api/client", UriKind.Absolute));

        }


        // 拉取Myday广告推送相关接口的信息
        public void Ad4Myday(HttpCallBack callBack)
        {
            HttpCallBackEventArgs callEvent = new HttpCallBackEventArgs();
            if (!Helper.Tools.CheckNetworkAvailable())
            {
                callEvent.Message = RequestWrong;
                callBack.Invoke(callEvent);
                return;
            }

            Dictionary<string, object> Ad4MydayParameters = MarketingBaseParametersCreator();
            // This request reports the device as android_phone, while QueryThemes sends winphone.
            Ad4MydayParameters.Add("dev", "android_phone");
            Ad4MydayParameters.Add("rtp", "Ad4Myday");

            PostClient client = new PostClient(Ad4MydayParameters);
            client.DownloadStringCompleted += new PostClient.DownloadStringCompletedHandler((object sender, DownloadStringCompletedEventArgs e) =>
                {
                    if (e.Error == null)
                    {
                        Helper.XMLParser parser = new ECalendarClassLibrary.Helper.XMLParser();
                        Ad4MydayViewModel responseMydayList = parser.ParserAd4MydayXML(e.Result);

                        if (responseMydayList.status == (int)Helper.ConstBase.ResponseType.OK)
                        {
                            callEvent.IsSuccess = true;
                            // On success, Message holds the raw response body and CustomParameter
                            // holds the parsed stories.
                            callEvent.Message = e.Result;
                            callEvent.CustomParameter = responseMydayList.stories;
                        }
                        else
                        {
                            callEvent.Message = RequestWrong;
                        }

                    }
                    else
                    {
                        callEvent.Message = RequestWrong;
                    }
                    callBack.Invoke(callEvent);
                });
            client.DownloadStringAsync(new Uri("http://marketing.example/api/client", UriKind.Absolute));
        }

        // 主题对应的节日推送的接口
        public void Ad4Festival(HttpCallBack callBack, int type, string festival, long fireTime, string title = "", long content_id = -1, string resolution = "480x800")
        {
            HttpCallBackEventArgs callEvent = new HttpCallBackEventArgs();
            if (!Helper.Tools.CheckNetworkAvailable())
            {
                callEvent.Message = RequestWrong;
                callBack.Invoke(callEvent);
                return;
            }
            Dictionary<string, object> Ad4FestivalParameters = MarketingBaseParametersCreator();
            Ad4FestivalParameters.Add("dev", "android_phone");
            Ad4FestivalParameters.Add("rtp", "Ad4Festival");

            // The optional title, content_id and resolution default to "", -1 and "480x800", and
            // all of them are sent every time.
            Ad4FestivalParameters.Add("type", type);
            Ad4FestivalParameters.Add("festival", festival);
            Ad4FestivalParameters.Add("title", title);
            Ad4FestivalParameters.Add("content_id", content_id);

            Ad4FestivalParameters.Add("fire_time", fireTime);
            Ad4FestivalParameters.Add("resolution", resolution);

            PostClient client = new PostClient(Ad4FestivalParameters);
            client.DownloadStringCompleted += new PostClient.DownloadStringCompletedHandler((object sender, DownloadStringCompletedEventArgs e) =>
            {
                // The body is not parsed and IsSuccess is set on no path; a transport error only
                // adds the failure message.
                if (e.Error != null)
                {
                    callEvent.Message = RequestWrong;
                }
                callBack.Invoke(callEvent);
            });
            client.DownloadStringAsync(new Uri("http://marketing.example/api/client", UriKind.Absolute));
        }

        /// <summary>
        /// Encrypts a fixed text with Triple DES in CBC mode with PKCS7 padding and writes the
        /// Base64 result to debug output. It then posts a mail request whose content and address
        /// are fixed values, and the reply is only logged.
        /// </summary>
        public void FindPWDEmail()
        {
            string key = "YOUR_3DES_KEY_24_BYTES__";
            string text = "12345678";
            byte[] keyArray = UTF8Encoding.UTF8.GetBytes(key);
            byte[] IV = UTF8Encoding.UTF8.GetBytes("123ABC4D");
            byte[] toEncryptArray = System.Text.UTF8Encoding.UTF8.GetBytes(text);
            var mode = new CbcCipherMode(IV);
            var padding = new PKCS7Padding();
            var cipher = new TripleDesCipher(keyArray, mode, padding);
            // The output buffer has the input's length; the 8 UTF-8 bytes of the text fill exactly
            // one 8-byte Triple DES block.
            byte[] resultArray = new byte[toEncryptArray.Length];
            try
            {
                cipher.EncryptBlock(toEncryptArray, 0, toEncryptArray.Length, resultArray, 0);
            }
            catch (Exception error)
            {
                // A failed encryption is only logged, and the buffer, still zero-filled, is
                // Base64-encoded anyway.
                System.Diagnostics.Debug.WriteLine(error.Message);
            }
            text = Convert.ToBase64String(resultArray);
            System.Diagnostics.Debug.WriteLine(text);
            // This request builds its own dictionary rather than using the base parameters, so no
            // uid, device or client fields are sent.
            Dictionary<string, object> FindPWDEmailParameters = new Dictionary<string, object>();
            FindPWDEmailParameters.Add("rtp", "ECSendMail");
            FindPWDEmailParameters.Add("type", "1");
            FindPWDEmailParameters.Add("content", "A6BCA1AD7E8430C3");
            FindPWDEmailParameters.Add("address", "someone@mail.example");
            PostClient client = new PostClient(FindPWDEmailParameters);
            client.DownloadStringCompleted += new PostClient.DownloadStringCompletedHandler((object sender, DownloadStringCompletedEventArgs e) =>
            {
                if (e.Error == null)
                    Debug.WriteLine(e.Result);
            });
            client.DownloadStringAsync(new Uri("http://marketing.example/api/find_pwd_email", UriKind.Absolute));
        }


        /// <summary>
        /// Maps each char to one byte. Values up to 0x7F are kept and all others become '?', so
        /// "aé" gives 0x61, 0x3F. The array length equals the char count, so a surrogate pair
        /// becomes two '?'.
        /// </summary>
        public static byte[] StringToAscii(string s)
        {
            byte[] retval = new byte[s.Length];
            for (int ix = 0; ix < s.Length; ++ix)
            {
                char ch = s[ix];
                if (ch <= 0x7f)
                    retval[ix] = (byte)ch;
                else
                    retval[ix] = (byte)'?';
            }
            return retval;
        }
    }
}
