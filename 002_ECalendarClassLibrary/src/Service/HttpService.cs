/*
 * Wraps the calendar app's calls to its web API. The weather request goes over HttpWebRequest and
 * gets a gzip-compressed reply. Account and sync calls send form parameters through PostClient to
 * ConstBase.ApiBaseUrl, parse the XML reply with XMLParser and report through an HttpCallBack
 * carrying HttpCallBackEventArgs. Sync is a chain of asynchronous steps that share instance
 * fields: SyncContent walks the categories needing sync one at a time and sends the new ones in
 * one bulk request. It then collects changed contents, uploading any local images first, and
 * repeats TSyncContent exchanges until nothing is left to upload or download. Each step that waits
 * on the network returns and resumes from its completion handler, so one instance should run only
 * one sync at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Text;
using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.Model;
using ECalendarClassLibrary.ViewModel;
using EtouchFun;
using ICSharpCode.SharpZipLib.GZip;
using Newtonsoft.Json;
using WindowsPhonePostClient;
using System.Reflection;
using System.Linq;
using System.Windows;

namespace ECalendarClassLibrary.Service
{
    public class HttpService
    {

        /// <summary>
        /// Shared by every instance and sent as the device parameter of each API call; stays null
        /// until a constructor reads a stored DeviceID.
        /// </summary>
        public static string CurrentDevice = null;
        /// <summary>
        /// Guard against overlapping weather requests; set on entry and cleared on every exit path
        /// before the callback runs.
        /// </summary>
        bool isRequestWeather = false;
        /// <summary>
        /// Created by SyncContent and used by every later sync step, so those steps rely on
        /// SyncContent having run first.
        /// </summary>
        private UserDataService uds;
        /// <summary>
        /// Holds the PostClient of the current category or content sync step; each new step
        /// replaces it.
        /// </summary>
        private PostClient proxy;
        /// <summary>
        /// Callback given to SyncContent; the ends of the sync chain, success or failure, report
        /// through it.
        /// </summary>
        private HttpCallBack SyncCallBack;
        /// <summary>
        /// One result object for the whole sync run; the steps set Message and IsSuccess on it
        /// before SyncCallBack is invoked.
        /// </summary>
        private HttpCallBackEventArgs args;
        /// <summary>
        /// Categories returned by GetNeedSyncCatsList, walked in order by SyncCat_Run.
        /// </summary>
        List<CategoryItem> list_needSyncCat;
        /// <summary>
        /// New categories (flag A) gathered for the single AddBulkCategory request.
        /// </summary>
        List<JSONSyncCatItem> list_syncCat;
        /// <summary>
        /// Position in list_needSyncCat during the category phase and in list_needSyncContent
        /// during the content phase; reset to 0 at the start of each phase.
        /// </summary>
        int index_needSyncContent;
        /// <summary>
        /// JSON array of the pending content changes for the next TSyncContent request; "[]" means
        /// nothing is left to upload.
        /// </summary>
        string syncContent;

        private string NetworkUnavailable = "网络异常，请检查您的网络连接";
        private string RequestWrong = "网络请求错误，请检查您的网络连接或稍后重试";

        /// <summary>
        /// Source of the UserUID and UserAcctk added to every authenticated request.
        /// </summary>
        private AccountHelper ah = AccountHelper.GetInstance();
        /// <summary>
        /// Server token from the last TSyncContent reply, sent back with the next exchange; empty
        /// on the first exchange of an instance.
        /// </summary>
        private string token = "";
        /// <summary>
        /// Lowest tx among the last reply's synced items, sent as start_tx on the following
        /// exchange; 0 is sent as an empty string.
        /// </summary>
        private long start_tx;
        /// <summary>
        /// Last saved sync position, read from the LastSyncTX setting before the content phase.
        /// </summary>
        private long stop_tx;
        /// <summary>
        /// Highest tx seen in any synced item; at the end of the run, success or failure, it is
        /// written to LastSyncTX if it is greater than stop_tx.
        /// </summary>
        private long temp_stop_tx;
        /// <summary>
        /// Running counts of items confirmed as uploaded and applied as downloaded, reported in the
        /// final message and in CustomParameter.
        /// </summary>
        private int uploadNum;
        private int downloadNum;
        /// <summary>
        /// uploadEnd is set when the content list sent was empty, downloadEnd when the reply held
        /// no synced or error entries; the run ends successfully only when both hold.
        /// </summary>
        private bool uploadEnd;
        private bool downloadEnd;
        /// <summary>
        /// Parsed reply of the latest TSyncContent exchange; null when the reply was empty or
        /// failed to parse.
        /// </summary>
        private JSONSyncBackContent backContent;
        private List<JSONSyncDataCotent> list_syncContent;
        List<ContentItem> list_needSyncContent;
        NoteData noteData;

        /// <summary>
        /// With createDevice false, or when CurrentDevice is already set, the constructor does
        /// nothing.
        /// </summary>
        public HttpService(bool createDevice = true)
        {
            if (createDevice && string.IsNullOrEmpty(CurrentDevice))
            {
                // TryGetValue leaves CurrentDevice null when no DeviceID is stored.
                IsolatedStorageSettings.ApplicationSettings.TryGetValue("DeviceID", out CurrentDevice);
                if (string.IsNullOrEmpty(CurrentDevice))
                {
                    // Creating a device id is left to Tools.CreateDeviceNum; CurrentDevice is not
                    // assigned on this line.
                    Tools.CreateDeviceNum();
                }
            }
        }

        /// <summary>
        /// Posts the city key to the weather endpoint and passes the decompressed reply text as
        /// Message. While a request is in flight, further calls return at once and their callback
        /// is never invoked. Apart from the early failures, the callback runs from the web
        /// request's completion handler rather than on the calling thread.
        /// </summary>
        public void RequestWeather(HttpCallBack callBack, string cityKey)
        {
            if (isRequestWeather) return;
            isRequestWeather = true;
            HttpCallBackEventArgs args = new HttpCallBackEventArgs();
            ECalendarClassLibrary.Model.UserDataContext userData = InstanceHelper.GetUserDataContext();

            // When offline, failure is reported synchronously and the guard is cleared, so a later
            // call can proceed.
            if (!Tools.CheckNetworkAvailable())
            {
                args.IsSuccess = false;
                isRequestWeather = false;
                args.Message = NetworkUnavailable;
                callBack.Invoke(args);
                return;
            }
            HttpWebRequest request = WebRequest.Create(new Uri("http://weather.example:901/Ecalender/WeatherApi")) as HttpWebRequest;

            // A null request reaches the callback with IsSuccess false and no Message.
            if (request == null)
            {
                isRequestWeather = false;
                callBack.Invoke(args);
                return;
            }
            request.Accept = "*/*";
            request.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1)";
            request.ContentType = "application/x-www-form-urlencoded;charset=gb2312";
            request.Method = "POST";
            // The request object travels as AsyncState, so each stage can finish the call that the
            // previous stage started.
            request.BeginGetRequestStream(result =>
            {
                HttpWebRequest req = result.AsyncState as HttpWebRequest;
                try
                {
                    using (Stream stream = req.EndGetRequestStream(result))
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        // The body is a single form field, flushed to the request stream when the
                        // writer is disposed.
                        writer.Write("citykey=" + cityKey);
                    }
                }
                catch
                {
                    // A failure while writing the body reports failure and skips the response
                    // stage entirely.
                    args.Message = "获取天气失败，请重试！";
                    isRequestWeather = false;
                    callBack.Invoke(args);
                    return;
                }
                //开始Post请求
                req.BeginGetResponse(result1 =>
                {
                    try
                    {
                        var httprep = req.EndGetResponse(result1) as HttpWebResponse;

                        // The response body is gzip-compressed; GZipInputStream unpacks it as it
                        // is read.
                        using (Stream raw_stream = httprep.GetResponseStream())
                        using (Stream stream = new GZipInputStream(raw_stream))
                        {
                            // Reads in 16 KB chunks until Read returns 0, collecting the whole
                            // decompressed body in memory.
                            byte[] buffer = new byte[16 * 1024];
                            using (MemoryStream ms = new MemoryStream())
                            {
                                int read;
                                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    ms.Write(buffer, 0, read);
                                }
                                byte[] result_ = ms.ToArray();
                                // An empty body leaves IsSuccess false and Message null.
                                if (result_ != null && result_.Length > 0)
                                {
                                    args.IsSuccess = true;
                                    args.Message = Encoding.UTF8.GetString(result_, 0, result_.Length);
                                }/*if*/
                            }/*using*/
                        }/*using*/
                    }
                    catch
                    {
                        // Any failure in the response, the decompression or the decoding becomes
                        // the same generic failure message.
                        args.IsSuccess = false;
                        args.Message = "获取天气失败，请重试！";
                    }
                    // The guard is cleared before the callback, so the callback itself may start a
                    // new weather request.
                    isRequestWeather = false;
                    callBack.Invoke(args);
                }, req);
            }, request);
        }

        /// <summary>
        /// Registers an account; on success CustomParameter holds the parsed
        /// JSONSyncZRegisterZlogin.
        /// </summary>
        public void ZRegister(HttpCallBack callBack, string userName, string passWord, string email = "")
        {
            HttpCallBackEventArgs args = new HttpCallBackEventArgs();

            if (!Tools.CheckNetworkAvailable())
            {
                args.Message = NetworkUnavailable;
                callBack.Invoke(args);
                return;
            }

            Dictionary<string, object> ps = new Dictionary<string, object>();
            ps.Add("rtp", "ZRegister");
            ps.Add("usr", userName);
            ps.Add("pwd", passWord);
            ps.Add("up", "WIN7PHONE");
            // The email parameter is sent only when one is given.
            if (!string.IsNullOrEmpty(email))
            {
                ps.Add("email", email);
            }
            ps.Add("device", CurrentDevice);

            PostClient proxy = new PostClient(ps);
            proxy.DownloadStringCompleted += (sender, e) =>
            {
                if (e.Error == null)
                {
                    XMLParser xp = new XMLParser();
                    JSONSyncZRegisterZlogin s = xp.ParserRegisterLoginXML(e.Result);
                    // AccessForbidden has two causes, told apart by desc: "usr-exists" gets the
                    // user-exists message, and any other desc gets the email-in-use message.
                    if (s.status == (int)ConstBase.ResponseType.AccessForbidden)
                    {
                        if (s.desc == "usr-exists")
                        {
                            args.Message = "已存在该用户，请重新注册~";
                        }
                        else
                        {
                            args.Message = "此邮箱已被占用，请更换邮箱后重试";
                        }
                    }
                    else if (s.status == (int)ConstBase.ResponseType.OK)
                    {
                        args.IsSuccess = true;
                        args.CustomParameter = s;
                    }
                    else
                    {
                        // Other statuses get the registration failure prefix followed by the text
                        // from ResponseMessageCN.
                        args.Message = "注册失败，" + ConstBase.ResponseMessageCN(s.status);
                    }
                }
                else
                {
                    args.Message = "注册失败，" + RequestWrong;
                }
                callBack.Invoke(args);
            };

            proxy.DownloadStringAsync(new Uri(ConstBase.ApiBaseUrl));
        }

        /// <summary>
        /// Same flow as ZRegister but sends no email; AccessForbidden is reported as a wrong user
        /// name or password, and success puts the parsed reply in CustomParameter.
        /// </summary>
        public void ZLogin(HttpCallBack callBack, string userName, string passWord, string email = "")
        {
            HttpCallBackEventArgs args = new HttpCallBackEventArgs();

            if (!Tools.CheckNetworkAvailable())
            {
                args.Message = NetworkUnavailable;
                callBack.Invoke(args);
                return;
            }

            Dictionary<string, object> ps = new Dictionary<string, object>();
            ps.Add("rtp", "ZLogin");
            ps.Add("usr", userName);
            ps.Add("pwd", passWord);
            ps.Add("up", "WIN7PHONE");
            ps.Add("device", CurrentDevice);

            PostClient proxy = new PostClient(ps);
            proxy.DownloadStringCompleted += (sender, e) =>
            {
                if (e.Error == null)
                {
                    XMLParser xp = new XMLParser();
                    JSONSyncZRegisterZlogin s = xp.ParserRegisterLoginXML(e.Result);
                    if (s.status == (int)ConstBase.ResponseType.AccessForbidden)
                    {
                        args.Message = "用户名或密码错误！";
                    }
                    else if (s.status == (int)ConstBase.ResponseType.OK)
                    {
                        args.IsSuccess = true;
                        args.CustomParameter = s;
                        System.Diagnostics.Debug.WriteLine("UID:" + s.data.uid);
                    }
                    else
                    {
                        args.Message = ConstBase.ResponseMessageCN(s.status);
                    }
                }
                else
                {
                    args.Message = RequestWrong;
                }
                callBack.Invoke(args);
            };

            proxy.DownloadStringAsync(new Uri(ConstBase.ApiBaseUrl));
        }

        /// <summary>
        /// Logs in with a token from an external SNS account. Only OK and AccessForbidden set a
        /// result; any other status reaches the callback with IsSuccess false and no Message.
        /// </summary>
        public void OApiLogin(HttpCallBack callBack, ConstBase.SNSType snstype, string loginToken, string loginName, string otherVerify)
        {
            HttpCallBackEventArgs args = new HttpCallBackEventArgs();

            if (!Tools.CheckNetworkAvailable())
            {
                args.Message = NetworkUnavailable;
                callBack.Invoke(args);
                return;
            }

            Dictionary<string, object> ps = new Dictionary<string, object>();
            ps.Add("rtp", "OApiLogin");
            // snstype is stored as the enum value; how it is written into the form is left to
            // PostClient.
            ps.Add("snstype", snstype);
            ps.Add("loginToken", loginToken);
            ps.Add("loginName", loginName);
            ps.Add("otherVerify", otherVerify);
            ps.Add("up", "WIN7PHONE");
            ps.Add("device", CurrentDevice);
            PostClient proxy = new PostClient(ps);
            proxy.DownloadStringCompleted += (sender, e) =>
            {
                if (e.Error == null)
                {
                    XMLParser xp = new XMLParser();
                    JSONSyncZRegisterZlogin s = xp.ParserRegisterLoginXML(e.Result);
                    if (s.status == (int)ConstBase.ResponseType.AccessForbidden)
                    {
                        args.Message = "授权出错！";
                    }
                    else if (s.status == (int)ConstBase.ResponseType.OK)
                    {
                        args.IsSuccess = true;
                        args.CustomParameter = s;
                        System.Diagnostics.Debug.WriteLine("UID:" + s.data.uid);
                    }
                }
                else
                {
                    args.Message = RequestWrong;
                }
                callBack.Invoke(args);
            };

            proxy.DownloadStringAsync(new Uri(ConstBase.ApiBaseUrl));
        }

        /// <summary>
        /// Fire-and-forget logout: no completion handler is attached, and nothing is sent when
        /// offline.
        /// </summary>
        public void ZLogout()
        {
            if (!Tools.CheckNetworkAvailable())
            {
                return;
            }
            Dictionary<string, object> ps = new Dictionary<string, object>();
            ps.Add("rtp", "ZLogout");
            ps.Add("uid", ah.UserUID);
            ps.Add("up", "WIN7PHONE");
            ps.Add("device", CurrentDevice);
            PostClient proxy = new PostClient(ps);

            proxy.DownloadStringAsync(new Uri(ConstBase.ApiBaseUrl));
        }

        /// <summary>
        /// Builds, without sending, the parameters for adding many categories; the whole list goes
        /// as one JSON string in data.
        /// </summary>
        public Dictionary<string, object> AddBulkCategory(List<JSONSyncCatItem> list, int full = 1)
        {
            Dictionary<string, object> ps = new Dictionary<string, object>();
            ps.Add("rtp", "AddBulkCategoryV2");
            ps.Add("uid", ah.UserUID);
            ps.Add("acctk", ah.UserAcctk);
            ps.Add("data", JsonConvert.SerializeObject(list));
            ps.Add("up", "WIN7PHONE");
            ps.Add("device", CurrentDevice);
            // SyncCat_Run calls this with the default full value of 1.
            ps.Add("full", full);
            return ps;
        }

        /// <summary>
        /// Builds, without sending, the parameters for changing the name and image of one server
        /// category, identified by its server id sid.
        /// </summary>
        public Dictionary<string, object> EditCategoryV2(ConstBase.ContentType ctype, long sid, string name, string catimage)
        {
            System.Diagnostics.Debug.WriteLine("Edit Cat---name:" + name);
            Dictionary<string, object> ps = new Dictionary<string, object>();
            ps.Add("rtp", "EditCategoryV2");
            ps.Add("uid", ah.UserUID);
            ps.Add("acctk", ah.UserAcctk);
            ps.Add("ctype", ctype.ToString());
            ps.Add("catid", sid);
            ps.Add("catname", name);
            ps.Add("catimage", catimage);
            ps.Add("up", "WIN7PHONE");
            ps.Add("device", CurrentDevice);
            return ps;
        }

        /// <summary>
        /// Builds, without sending, the parameters for deleting one server category by sid.
        /// </summary>
        public Dictionary<string, object> DeleteCategory(ConstBase.ContentType ctype, long sid)
        {
            System.Diagnostics.Debug.WriteLine("Delete Cat---sid:" + sid);
            Dictionary<string, object> ps = new Dictionary<string, object>();
            ps.Add("rtp", "DeleteCategory");
            ps.Add("uid", ah.UserUID);
            ps.Add("acctk", ah.UserAcctk);
            ps.Add("ctype", ctype.ToString());
            ps.Add("catid", sid);
            ps.Add("up", "WIN7PHONE");
            ps.Add("device", CurrentDevice);
            return ps;
        }

        /// <summary>
        /// Builds the parameters of one content sync exchange from the position, token and
        /// serialized changes passed in.
        /// </summary>
        public Dictionary<string, object> TSyncContent(long start_tx, long stop_tx, string token, string data)
        {
            // The executing assembly's version goes into the client field as "wp;", then the
            // version, a semicolon and ConstBase.Channel.
            Version version = new AssemblyName(Assembly.GetExecutingAssembly().FullName).Version;
            Dictionary<string, object> ps = new Dictionary<string, object>();
            ps.Add("rtp", "TSyncContent");
            ps.Add("uid", ah.UserUID);
            ps.Add("acctk", ah.UserAcctk);
            // A start_tx of 0 is sent as an empty string; any other value goes as its decimal
            // text, e.g. 105 becomes "105".
            ps.Add("start_tx", start_tx == 0 ? "" : start_tx.ToString());
            ps.Add("stop_tx", stop_tx);
            ps.Add("token", token);
            ps.Add("client", string.Format("wp;{0};{1}", version.ToString(), ConstBase.Channel));
            ps.Add("data", data);
            ps.Add("up", "WIN7PHONE");
            ps.Add("device", CurrentDevice);
            return ps;
        }

        /// <summary>
        /// On OK, Message carries s.data.sec decoded by TicketSimpleDecode with NUL characters
        /// removed, not a status text.
        /// </summary>
        public void ZRequestResetPWD(HttpCallBack callBack, string userName, string email)
        {
            HttpCallBackEventArgs args = new HttpCallBackEventArgs();
            if (!Tools.CheckNetworkAvailable())
            {
                args.Message = NetworkUnavailable;
                callBack.Invoke(args);
                return;
            }

            Dictionary<string, object> ps = new Dictionary<string, object>();
            ps.Add("rtp", "ZRequestResetPWD");
            ps.Add("usr", userName);
            ps.Add("email", email);
            ps.Add("up", "WIN7PHONE");
            ps.Add("device", CurrentDevice);
            PostClient proxy = new PostClient(ps);
            proxy.DownloadStringCompleted += (sender, e) =>
            {
                if (e.Error == null)
                {
                    XMLParser xp = new XMLParser();
                    JSONSyncResetPWD s = xp.ParserResetPWDXML(e.Result);
                    // AccessForbidden desc values: "no-user" and "none-bind" each get their own
                    // message, and any other desc is reported as an email mismatch.
                    if (s.status == (int)ConstBase.ResponseType.AccessForbidden)
                    {
                        if (s.desc == "no-user")
                        {
                            args.Message = "该用户名不存在";
                        }
                        else if (s.desc == "none-bind")
                        {
                            args.Message = "该用户名未绑定邮箱";
                        }
                        else
                        {
                            args.Message = "邮箱地址与您注册时绑定的邮箱地址不相同";
                        }
                    }
                    else if (s.status == (int)ConstBase.ResponseType.OK)
                    {
                        args.IsSuccess = true;
                        args.Message = EtouchTools.TicketSimpleDecode(s.data.sec).Replace("\0", "");
                    }
                    else
                    {
                        args.Message = ConstBase.ResponseMessageCN(s.status);
                    }
                }
                else
                {
                    args.Message = RequestWrong;
                }
                callBack.Invoke(args);
            };

            proxy.DownloadStringAsync(new Uri(ConstBase.ApiBaseUrl));
        }

        public void QueryUGCStats(HttpCallBack callBack)
        {
            HttpCallBackEventArgs args = new HttpCallBackEventArgs();
            // CustomParameter starts as an empty JSONSyncUGCStats, so even a failed call hands the
            // callback a non-null stats object.
            args.CustomParameter = new JSONSyncUGCStats();
            if (!Tools.CheckNetworkAvailable())
            {
                args.Message = NetworkUnavailable;
                callBack.Invoke(args);
                return;
            }
            Dictionary<string, object> ps = new Dictionary<string, object>();
            ps.Add("rtp", "QueryUGCStats");
            ps.Add("uid", ah.UserUID);
            ps.Add("acctk", ah.UserAcctk);
            ps.Add("up", "WIN7PHONE");
            ps.Add("device", CurrentDevice);
            PostClient proxy = new PostClient(ps);
            proxy.DownloadStringCompleted += (sender, e) =>
            {
                if (e.Error == null)
                {
                    XMLParser xp = new XMLParser();
                    JSONSyncUGCStats s = xp.ParserUGCXML(e.Result);
                    if (s.status == (int)ConstBase.ResponseType.OK)
                    {
                        args.IsSuccess = true;
                        args.CustomParameter = s;
                    }
                    else if (s.status == (int)ConstBase.ResponseType.NotLogin)
                    {
                        // NotLogin is reported as the literal "1004" instead of a text from
                        // ResponseMessageCN.
                        args.Message = "1004";
                    }
                    else
                    {
                        args.Message = ConstBase.ResponseMessageCN(s.status);
                    }
                }
                else
                {
                    args.Message = RequestWrong;
                }
                callBack.Invoke(args);
            };

            proxy.DownloadStringAsync(new Uri(ConstBase.ApiBaseUrl));
        }

        /// <summary>
        /// Entry point of a full sync run. The steps continue asynchronously after this returns and
        /// report through SyncCallBack when the run ends.
        /// </summary>
        public void SyncContent(HttpCallBack callBack)
        {
            if (!Tools.CheckNetworkAvailable())
            {
                // When offline, the result goes at once to the given callback; SyncCallBack and
                // the other sync fields keep their earlier values.
                args = new HttpCallBackEventArgs();
                args.Message = NetworkUnavailable;
                callBack.Invoke(args);
                return;
            }
            uds = new UserDataService();
            args = new HttpCallBackEventArgs();
            // Preset to an empty stats object; a successful run replaces it with the two counts.
            args.CustomParameter = new JSONSyncUGCStats();
            SyncCallBack = callBack;

            list_needSyncCat = uds.GetNeedSyncCatsList();
            list_syncCat = new List<JSONSyncCatItem>();
            // The index starts at 0 for the category phase.
            index_needSyncContent = 0;
            SyncCat_Run();
        }

        /// <summary>
        /// Walks list_needSyncCat from index_needSyncContent. Items handled synchronously advance
        /// the index inside the loop. A step that waits on the network returns instead, and its
        /// completion handler advances the index and calls SyncCat_Run again, so only one request
        /// of this phase is in flight. Once the end is reached, the collected new categories go up
        /// in one bulk request.
        /// </summary>
        void SyncCat_Run()
        {
            while (index_needSyncContent < list_needSyncCat.Count)
            {
                CategoryItem item = list_needSyncCat[index_needSyncContent];
                switch (item.flag)
                {
                    // Flag A marks a new category; it is added to the bulk list instead of being
                    // sent alone.
                    case (int)ConstBase.SyncFlag.A:
                        // Image paths starting with "Shared" are local files; they are uploaded
                        // first, so the bulk entry can carry the returned URL.
                        if (!string.IsNullOrEmpty(item.image) && item.image.StartsWith("Shared"))
                        {
                            var file = ISHelper.GetBitmapStream(item.image);
                            if (file != null)
                            {
                                // Whether the upload succeeds or not, the item is still queued and
                                // the walk resumes; on failure item.image keeps the local path.
                                UploadImgService.Callback callback = delegate(string response)
                                {
                                    if (!string.IsNullOrEmpty(response))
                                    {
                                        JSONUploadImg uploadImgRES = null;
                                        try
                                        {
                                            uploadImgRES = Tools.JsonToObject<JSONUploadImg>(response);
                                        }
                                        catch
                                        { }
                                        if (uploadImgRES != null)
                                        {
                                            // The local file is renamed to the URL's last segment
                                            // up to its first dot, e.g. ".../ab12.jpg" gives
                                            // "ab12".
                                            var name = uploadImgRES.url.Substring(uploadImgRES.url.LastIndexOf('/') + 1).Split('.')[0];
                                            ISHelper.ReNameFile(item.image, name);
                                            item.image = uploadImgRES.url;
                                        }
                                    }
                                    AddItemToSyncCatList(item);
                                    index_needSyncContent++;
                                    SyncCat_Run();
                                };
                                UploadImgService service = new UploadImgService(ah.UserUID, file, callback);
                                service.SendPost();
                                return;
                            }
                        }
                        // With no local image or no file stream, the item is queued as is and the
                        // loop advances the index.
                        AddItemToSyncCatList(item);
                        break;
                    // Flag E marks an edited category, sent alone through SyncSingleCat, whose
                    // handler advances the index and resumes the walk.
                    case (int)ConstBase.SyncFlag.E:
                        if (!string.IsNullOrEmpty(item.image) && item.image.StartsWith("Shared"))
                        {
                            var file = ISHelper.GetBitmapStream(item.image);
                            if (file != null)
                            {
                                UploadImgService.Callback callback = delegate(string response)
                                {
                                    if (!string.IsNullOrEmpty(response))
                                    {
                                        JSONUploadImg uploadImgRES = null;
                                        try
                                        {
                                            uploadImgRES = Tools.JsonToObject<JSONUploadImg>(response);
                                        }
                                        catch
                                        { }
                                        if (uploadImgRES != null)
                                        {
                                            var name = uploadImgRES.url.Substring(uploadImgRES.url.LastIndexOf('/') + 1).Split('.')[0];
                                            ISHelper.ReNameFile(item.image, name);
                                            item.image = uploadImgRES.url;
                                        }
                                    }
                                    SyncSingleCat(item);

                                };
                                UploadImgService service = new UploadImgService(ah.UserUID, file, callback);
                                service.SendPost();
                                return;
                            }
                        }
                        // The return after this call is needed even without an upload, because
                        // SyncSingleCat resumes the walk from its own completion handler.
                        SyncSingleCat(item);

                        return;

                    // Every other flag is treated as a deletion of the server category sid.
                    default:
                        var request = DeleteCategory(ConstBase.ContentType.NOTE, item.sid);
                        proxy = new PostClient(request);
                        proxy.DownloadStringCompleted += (sender, e) =>
                        {
                            System.Diagnostics.Debug.WriteLine("同步删除记事本" + item.id + ":" + e.Result);
                            // The local category is removed only when the reply text contains
                            // "1000"; either way the walk moves on.
                            if (e.Error == null && e.Result.Contains("1000"))
                            {
                                UserDataService uds = new UserDataService();
                                uds.DeleteCategoryBySid(item.sid);
                            }
                            index_needSyncContent++;
                            SyncCat_Run();
                        };
                        proxy.DownloadStringAsync(new Uri(ConstBase.ApiBaseUrl));
                        return;
                }
                index_needSyncContent++;
            }
            // Reached after the last category; the bulk request is sent even when list_syncCat is
            // empty.
            if (index_needSyncContent == list_needSyncCat.Count)
            {
                var dic = AddBulkCategory(list_syncCat);
                proxy = new PostClient(dic);
                proxy.DownloadStringCompleted += (sender, e) =>
                {
                    if (e.Error == null)
                    {
                        System.Diagnostics.Debug.WriteLine("批量添加分类返回数据" + e.Result);
                        JSONSyncBackCat s = null;
                        try
                        {
                            if (!string.IsNullOrEmpty(e.Result))
                            {
                                s = new XMLParser().ParserCatXML(e.Result);
                            }
                        }
                        catch
                        { }

                        // On OK, local rows are updated from the add entries by id and from the
                        // full entries by sid, then the content phase starts.
                        if (s != null && s.status == (int)ConstBase.ResponseType.OK)
                        {
                            if (s.data.data.add.Count != 0)
                                uds.UpdateCategoryByID(s.data.data.add);
                            if (s.data.data.full.Count != 0)
                                uds.UpdateCategoryBySid(s.data.data.full);

                            SyncContent();
                        }
                        else
                        {
                            // A parsed non-OK status stops the run, with NotLogin reported as the
                            // literal "1004" and other statuses through ResponseMessageCN; an
                            // unparsable reply uses ResponseMessageCN(-1).
                            if (s != null)
                            {
                                if (s.status == (int)ConstBase.ResponseType.NotLogin)
                                    args.Message = "1004";
                                else
                                    args.Message = ConstBase.ResponseMessageCN(s.status);
                                SyncCallBack.Invoke(args);
                            }
                            else
                            {
                                args.Message = ConstBase.ResponseMessageCN(-1);
                                SyncCallBack.Invoke(args);
                            }
                        }
                    }
                    else
                    {
                        args.Message = RequestWrong;
                        SyncCallBack.Invoke(args);
                    }
                };
                proxy.DownloadStringAsync(new Uri(ConstBase.ApiBaseUrl));
            }
        }

        /// <summary>
        /// Maps a category to its bulk-add entry, sending the local id as uuid and always NOTE as
        /// the content type.
        /// </summary>
        void AddItemToSyncCatList(CategoryItem item)
        {
            list_syncCat.Add(new JSONSyncCatItem
            {
                catname = item.labelName,
                ctype = ConstBase.ContentType.NOTE.ToString(),
                catimage = item.image,
                uuid = item.id.ToString()
            });
        }

        /// <summary>
        /// Sends one category edit; a reply containing "1000" updates the local category by sid.
        /// The index advances even on errors, so one failed edit does not stop the run.
        /// </summary>
        private void SyncSingleCat(CategoryItem item)
        {
            var request = EditCategoryV2(ConstBase.ContentType.NOTE, item.sid, item.labelName, item.image);
            PostClient proxy = new PostClient(request);
            proxy.DownloadStringCompleted += (sender, e) =>
            {
                if (e.Error == null)
                {
                    System.Diagnostics.Debug.WriteLine("同步edit记事本" + item.id + ":" + e.Result);
                    if (e.Result.Contains("1000"))
                    {
                        UserDataService uds = new UserDataService();
                        uds.UpdateCategoryBySid(item.sid);
                    }
                }
                index_needSyncContent++;
                SyncCat_Run();
            };
            proxy.DownloadStringAsync(new Uri(ConstBase.ApiBaseUrl));
        }

        /// <summary>
        /// Loads the last saved sync position into stop_tx, creating the setting as 0 on first use,
        /// then starts the content phase.
        /// </summary>
        void SyncContent()
        {
            if (IsolatedStorageSettings.ApplicationSettings.Contains("LastSyncTX"))
            {
                stop_tx = Convert.ToInt64(IsolatedStorageSettings.ApplicationSettings["LastSyncTX"]);
            }
            else
            {
                IsolatedStorageSettings.ApplicationSettings["LastSyncTX"] = 0;
            }
            GetSyncContent();
        }
        /// <summary>
        /// 获取需要同步的记事
        /// </summary>
        void GetSyncContent()
        {
            // Also called after each TSyncContent exchange that does not end the run, so the
            // pending list is read fresh from storage each round.
            list_needSyncContent = uds.GetNeedSyncContentsList();
            list_syncContent = new List<JSONSyncDataCotent>();
            index_needSyncContent = 0;
            GetSyncContent_Run();
        }
        /// <summary>
        /// Builds list_syncContent from list_needSyncContent with the same resumable walk as
        /// SyncCat_Run. A note whose data holds a local image pauses the loop for an upload, and
        /// the upload callback resumes it; every other item is converted inside the loop.
        /// </summary>
        void GetSyncContent_Run()
        {
            while (index_needSyncContent < list_needSyncContent.Count)
            {
                var item = list_needSyncContent[index_needSyncContent];
                if (item.lineType == (int)ConstBase.ContentType.NOTE)
                {
                    // csid keeps this fallback value when no local category has the note's catId.
                    long csid = -74533;
                    CategoryItem csItem = null;
                    UserDataContext userData = InstanceHelper.GetUserDataContext();
                    // The note's local catId is replaced in the request by the matching category's
                    // sid.
                    csItem = userData.Categories.FirstOrDefault<CategoryItem>(f => f.id == item.catId);
                    if (csItem != null)
                        csid = csItem.sid;
                    // Building a new ContentItem leaves the entry in list_needSyncContent
                    // untouched; isNormal is forced to 1 and lineType to NOTE.
                    item = new ContentItem()
                    {
                        catId = csid,
                        data = item.data,
                        flag = item.flag,
                        id = item.id,
                        isNormal = 1,
                        lineType = (int)ConstBase.ContentType.NOTE,
                        note = item.note,
                        otherData = item.otherData,
                        sdate = item.sdate,
                        shour = item.shour,
                        sid = item.sid,
                        sminute = item.sminute,
                        smonth = item.smonth,
                        syear = item.syear,
                        time = item.time,
                        title = item.title,
                        tx = item.tx
                    };
                    if (!string.IsNullOrEmpty(item.data))
                    {
                        try
                        {
                            // noteData is an instance field; data that fails to parse leaves it
                            // null, so no earlier item's image is taken for this one.
                            noteData = Tools.JsonToObject<NoteData>(item.data);
                        }
                        catch
                        {
                            noteData = null;
                        }
                        // Only note data whose image path starts with "Shared" and opens as a
                        // stream triggers an upload.
                        if (noteData != null && !string.IsNullOrEmpty(noteData.image) && noteData.image.StartsWith("Shared"))
                        {
                            var file = ISHelper.GetBitmapStream(noteData.image);
                            if (file != null)
                            {
                                UploadImgService.Callback callback = delegate(string response)
                                {
                                    if (!string.IsNullOrEmpty(response))
                                    {
                                        JSONUploadImg uploadImgRES = null;
                                        try
                                        {
                                            uploadImgRES = Tools.JsonToObject<JSONUploadImg>(response);
                                        }
                                        catch
                                        { }
                                        if (uploadImgRES != null)
                                        {
                                            var name = uploadImgRES.url.Substring(uploadImgRES.url.LastIndexOf('/') + 1).Split('.')[0];
                                            ISHelper.ReNameFile(noteData.image, name);
                                            noteData.image = uploadImgRES.url;
                                            // After a successful upload the note data is
                                            // serialized again, so the request carries the URL
                                            // instead of the local path.
                                            item.data = Tools.ObjectToJson<NoteData>(noteData);
                                        }
                                    }
                                    // The item is added whether or not the upload worked, then the
                                    // walk continues with the next index.
                                    list_syncContent.Add(JSONSyncDataCotentCreator(item));
                                    index_needSyncContent++;
                                    GetSyncContent_Run();
                                };
                                UploadImgService service = new UploadImgService(ah.UserUID, file, callback);
                                service.SendPost();
                                return;
                            }
                        }
                    }
                }
                list_syncContent.Add(JSONSyncDataCotentCreator(item));
                index_needSyncContent++;
            }
            // After the last item the list is serialized; an empty list becomes "[]", which
            // SyncContentRun treats as nothing left to upload.
            if (index_needSyncContent == list_needSyncContent.Count)
            {
                syncContent = JsonConvert.SerializeObject(list_syncContent);
                SyncContentRun();
            }
        }
        /// <summary>
        /// Items with flag A go up as action A. They carry the local id as uuid and have no server
        /// id or tx. All other flags are sent under their own name, with the server id and tx.
        /// </summary>
        JSONSyncDataCotent JSONSyncDataCotentCreator(ContentItem item)
        {
            // content carries the whole ContentItem as JSON; for notes, catid is the category sid
            // set by GetSyncContent_Run.
            if (item.flag == (int)ConstBase.SyncFlag.A)
            {
                return new JSONSyncDataCotent
                {
                    action = ConstBase.SyncFlag.A.ToString(),
                    content = JsonConvert.SerializeObject(item),
                    contentType = Enum.GetName(typeof(ConstBase.ContentType), item.lineType),
                    uuid = item.id.ToString(),
                    catid = item.catId.ToString()
                };
            }
            else
            {
                return new JSONSyncDataCotent
                {
                    action = Enum.GetName(typeof(ConstBase.SyncFlag), item.flag),
                    content = JsonConvert.SerializeObject(item),
                    contentId = item.sid.ToString(),
                    contentType = Enum.GetName(typeof(ConstBase.ContentType), item.lineType),
                    tx = item.tx.ToString(),
                    catid = item.catId.ToString()
                };
            }
        }

        /// <summary>
        /// Sends one TSyncContent exchange and applies its reply. A successful exchange ends the
        /// run when the upload list was empty and the reply had nothing more. Otherwise it starts
        /// another round through GetSyncContent with the new token and start_tx.
        /// </summary>
        void SyncContentRun()
        {
            try
            {
                System.Diagnostics.Debug.WriteLine(string.Format("star_{0}/stop_{1}\n上传数据：{2}", start_tx, stop_tx, syncContent));
                // Uploading is finished when the serialized list is "[]".
                uploadEnd = syncContent == "[]";
                downloadEnd = false;
                proxy = new PostClient(TSyncContent(start_tx, stop_tx, token, syncContent));
                proxy.DownloadStringCompleted += (sender, e) =>
                {
                    if (e.Error == null)
                    {
                        System.Diagnostics.Debug.WriteLine(string.Format("star_{0}/stop_{1}\n下载数据：{2}", start_tx, stop_tx, e.Result));
                        backContent = null;
                        try
                        {
                            if (!string.IsNullOrEmpty(e.Result))
                            {
                                backContent = new XMLParser().ParserSyncXML(e.Result);
                            }
                        }
                        catch
                        {
                            backContent = null;
                        }
                        // Only a parsed OK reply counts as success; a failed parse or any other
                        // status gives the sync-failed message.
                        if (backContent != null && backContent.status == (int)ConstBase.ResponseType.OK)
                        {
                            args.IsSuccess = true;
                            // No data, or empty synced and error lists, means the server has
                            // nothing more to send.
                            if (backContent == null || backContent.data == null
                                || (backContent.data.synced == null || backContent.data.synced.Count == 0)
                                    && (backContent.data.error == null || backContent.data.error.Count == 0))
                            {
                                downloadEnd = true;
                            }
                            if (!downloadEnd)
                            {
                                // The token is kept for the next exchange only while data is still
                                // coming.
                                token = backContent.data.token;
                                foreach (var er in backContent.data.error)
                                {
                                    // Error entries with errorcode "40" delete the local category
                                    // whose sid is the entry id.
                                    if (er.errorcode == "40")
                                    {
                                        uds.DeleteCategoryBySid(er.id);
                                    }
                                }
                                if (backContent.data.synced != null && backContent.data.synced.Count > 0)
                                {
                                    // Worked example: synced tx values 105, 110 and 120 raise
                                    // temp_stop_tx to 120 if it was lower, and set start_tx to 105
                                    // for the next exchange.
                                    var arrTX = backContent.data.synced.Where(w => w != null);
                                    if (arrTX.Count() > 0)
                                    {
                                        var temp_tx = arrTX.Max(m => m.tx);
                                        if (temp_tx > temp_stop_tx)
                                        {
                                            temp_stop_tx = temp_tx;
                                        }
                                    }
                                    if (arrTX.Count() > 0)
                                    {
                                        start_tx = arrTX.Min(m => m.tx);
                                    }
                                    foreach (var item in arrTX)
                                    {
                                        // An empty uuid means the entry refers to content by
                                        // server id: act D deletes it locally, an entry without
                                        // content only updates its tx, and one with content is
                                        // written locally.
                                        if (string.IsNullOrEmpty(item.uuid))
                                        {
                                            if (item.act != ConstBase.SyncFlag.D.ToString())
                                            {
                                                if (string.IsNullOrEmpty(item.content))
                                                {
                                                    // Counted as an upload only when the local update
                                                    // reports success.
                                                    if (uds.UpdateContentBySid(item.id, item.tx))
                                                        uploadNum++;
                                                }
                                                else
                                                {
                                                    ContentItem conItem = null;
                                                    try
                                                    {
                                                        conItem = Tools.JsonToObject<ContentItem>(item.content);
                                                    }
                                                    catch
                                                    { }
                                                    if (conItem != null)
                                                    {
                                                        conItem.sid = item.id;
                                                        // act and type are parsed case-insensitively into
                                                        // the local flag and line type.
                                                        conItem.flag = (int)Enum.Parse(typeof(ConstBase.SyncFlag), item.act, true);
                                                        conItem.lineType = (int)Enum.Parse(typeof(ConstBase.ContentType), item.type, true);
                                                        conItem.tx = item.tx;
                                                        if (conItem.lineType == (int)ConstBase.ContentType.NOTE)
                                                        {
                                                            // For notes the server category id is mapped to a
                                                            // local category id; other types keep catid as
                                                            // given.
                                                            conItem.catId = uds.GetCategoryBySid(Convert.ToInt64(item.catid));
                                                        }
                                                        else
                                                        {
                                                            conItem.catId = Convert.ToInt32(item.catid);
                                                        }
                                                        // isSyn is set to 1 on the stored item, and only a
                                                        // successful write counts as a download.
                                                        conItem.isSyn = 1;
                                                        if (uds.UpdateContentsBySid(conItem))
                                                        {
                                                            downloadNum++;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                uds.DeleteContentBySid(item.id);
                                            }
                                        }
                                        else
                                        {
                                            // A uuid echoes the local id of content sent with flag
                                            // A; the local row gets its server id and tx, and a
                                            // successful update counts as an upload.
                                            if (uds.UpdateContentById(Convert.ToInt32(item.uuid), item.id, item.tx))
                                            {
                                                uploadNum++;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            args.IsSuccess = false;
                            args.Message = "同步失败";
                        }
                    }
                    else
                    {
                        args.IsSuccess = false;
                        args.Message = RequestWrong;
                    }
                    if (args.IsSuccess)
                    {
                        // With both sides finished, the highest tx seen is saved as LastSyncTX
                        // when it is beyond the starting point, and the counts are reported.
                        if (uploadEnd && downloadEnd)
                        {
                            if (temp_stop_tx > stop_tx)
                            {
                                IsolatedStorageSettings.ApplicationSettings["LastSyncTX"] = temp_stop_tx;
                                IsolatedStorageSettings.ApplicationSettings.Save();
                            }
                            args.Message = string.Format("同步成功，上传{0}条，下载{1}条", uploadNum, downloadNum);
                            // CustomParameter becomes the array {uploadNum, downloadNum}, e.g. {3,
                            // 5} after three uploads and five downloads.
                            args.CustomParameter = new int[] { uploadNum, downloadNum };
                            System.Diagnostics.Debug.WriteLine(string.Format("同步成功，上传{0}条，下载{1}条", uploadNum, downloadNum));
                            SyncCallBack.Invoke(args);
                        }
                        else
                        {
                            // Another round re-reads the contents still needing sync and sends
                            // them with the new token and start_tx.
                            GetSyncContent();
                        }
                    }
                    else
                    {
                        // On failure the progress already applied is kept: LastSyncTX moves
                        // forward to temp_stop_tx, and the counts so far are appended to the
                        // message.
                        if (temp_stop_tx > stop_tx)
                        {
                            IsolatedStorageSettings.ApplicationSettings["LastSyncTX"] = temp_stop_tx;
                            IsolatedStorageSettings.ApplicationSettings.Save();
                        }
                        args.Message += string.Format("，上传{0}条，下载{1}条", uploadNum, downloadNum);
                        System.Diagnostics.Debug.WriteLine(string.Format("同步失败，上传{0}条，下载{1}条", uploadNum, downloadNum));
                        SyncCallBack.Invoke(args);
                    }

                };
                proxy.DownloadStringAsync(new Uri(ConstBase.ApiBaseUrl));
            }
            catch (Exception e)
            {
                // Exceptions while building or starting the request only go to debug output;
                // SyncCallBack is not invoked for them.
                System.Diagnostics.Debug.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Signature of every result callback in this class.
        /// </summary>
        public delegate void HttpCallBack(HttpCallBackEventArgs e);
        /// <summary>
        /// Result passed to callbacks. IsSuccess stays false unless the call succeeds, and Message
        /// holds an error text, a payload such as the weather reply, or a status code string.
        /// CustomParameter holds a parsed reply or the sync counts.
        /// </summary>
        public class HttpCallBackEventArgs
        {
            public bool IsSuccess;
            public string Message;
            public object CustomParameter;
        }
    }
}
