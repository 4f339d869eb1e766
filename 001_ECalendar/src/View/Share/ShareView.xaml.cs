/*
 * A page for sharing a text and an optional image, either through the SMS and e-mail compose tasks
 * or by posting to the Sina, Tencent and Renren open platforms. Query-string values and an
 * isolated-storage image fill the page on arrival. Each platform checkbox starts from the state of
 * its stored token, and checking one without a usable token opens WebView to authorise. Sharing
 * puts one SendOpenData per checked platform with a stored token into sendList, then posts them
 * one after another. Each HTTP completion marks the current item, advances sendIndex on the UI
 * thread and calls SendData again, which shows a summary toast after the last item.
 */
using Microsoft.Phone.Controls;
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using ECalendarClassLibrary.Helper;
using Microsoft.Phone.Shell;
using System.IO;
using System.IO.IsolatedStorage;
using ECalendar.Common;
using System.Text;
using System.Windows.Media;
using Microsoft.Phone.Tasks;

namespace ECalendar.View.Share
{
    public partial class ShareView : PhoneApplicationPage
    {
        /// <summary>
        /// Created on first use by ToastNotification; the SMS and e-mail handlers replace it with a
        /// new instance.
        /// </summary>
        private NotificationHelper notification;
        /// <summary>
        /// Isolated-storage path of the image to share. An empty value means text only: it picks
        /// the plain endpoints in AppBarOpenShare and makes SendData use SendDataContent.
        /// </summary>
        private string imgUrl;
        private BitmapImage shareImage;
        /// <summary>
        /// Holds the last result of OpenHelper.IsOpenTokenAvailable for Sina: 1 checks the box, -1
        /// opens WebView without a message, and any other value opens it with the re-authorise
        /// message. qqFlag and renrenFlag follow the same rule.
        /// </summary>
        private int sinaFlag;
        private int qqFlag;
        private int renrenFlag;
        /// <summary>
        /// True while the checkboxes are set from code, so the Checked handlers do not open
        /// WebView. CheckAllOpenAvalible and CheckSingleOpenAvalible set it back to false.
        /// </summary>
        private bool navigatedIn;
        /// <summary>
        /// Posts queued for the current share, in Sina, Tencent, Renren order. sendIndex points at
        /// the item being sent and is advanced only on the UI thread.
        /// </summary>
        private List<SendOpenData> sendList;
        private int sendIndex;
        /// <summary>
        /// Records which external page was last opened ("Sina", "Tencent", "Renren", "SMS" or
        /// "Email"). Only the three platform names make CheckSingleOpenAvalible refresh a checkbox.
        /// </summary>
        private string currentPlatform;

        public ShareView()
        {
            InitializeComponent();
        }

        #region OverRide

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Set before any IsChecked assignment below, because those assignments raise the
            // Checked handlers.
            navigatedIn = true;

            // Only a fresh arrival reads the query string. Coming back from WebView or a compose
            // task keeps the text and image as the user left them.
            if (e.NavigationMode == NavigationMode.New)
            {
                string content;
                if (this.NavigationContext.QueryString.TryGetValue("content", out content))
                {
                    this.txt_Content.Text = content;

                    if (this.NavigationContext.QueryString.ContainsKey("from"))
                    {
                        // With from=X the text gains a second line holding X between the fixed
                        // prefix and a closing '#'.
                        this.txt_Content.Text += "\r\n";
                        string from = this.NavigationContext.QueryString["from"];
                        this.txt_Content.Text += "来自：#中华万年历-" + from + "#";
                    }
                }

                if (this.NavigationContext.QueryString.TryGetValue("img", out imgUrl) && !string.IsNullOrEmpty(imgUrl))
                {
                    using (IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // A path that does not exist is cleared, so the share goes text-only and
                        // the back-key cleanup has nothing to delete.
                        if (storageFile.FileExists(imgUrl))
                        {
                            using (IsolatedStorageFileStream fileStream = storageFile.OpenFile(imgUrl, FileMode.Open))
                            {
                                shareImage = new BitmapImage();
                                shareImage.SetSource(fileStream);
                                this.img_Share.Source = shareImage;
                            }
                        }
                        else
                        {
                            imgUrl = string.Empty;
                        }
                    }
                }

                CheckAllOpenAvalible();
            }
            else if (e.NavigationMode == NavigationMode.Back)
            {
                // Back navigation comes from the WebView authorisation page or a compose task, so
                // only the platform recorded in currentPlatform is checked again.
                CheckSingleOpenAvalible();
            }

            // The preview popup is closed on every arrival, whatever the navigation mode.
            HidePopup();
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);

            // An open preview takes the back key: it is closed and the page stays.
            if (this.popup_Img.IsOpen)
            {
                HidePopup();
                e.Cancel = true;
            }
            else if (!string.IsNullOrEmpty(imgUrl) && imgUrl.StartsWith("Shared/ShellContent/screenshot"))
            {
                // An image whose path starts with the screenshot prefix is deleted when the page
                // is left. Any other image path is left in storage.
                using (IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (storageFile.FileExists(imgUrl))
                    {
                        storageFile.DeleteFile(imgUrl);
                    }
                }
            }
        }

        #endregion

        #region Send

        /// <summary>
        /// Posts sendData.Data, which is already URL-encoded, as the body of a form-urlencoded POST
        /// to sendData.Api. The request-stream and response callbacks run off the UI thread, so
        /// queue state is only changed through Dispatcher. The response is handled by SendCallBack.
        /// </summary>
        private void SendDataContent(SendOpenData sendData)
        {
            HttpWebRequest request = WebRequest.Create(new Uri(sendData.Api, UriKind.Absolute)) as HttpWebRequest;
            if (request == null)
            {
                return;
            }

            request.ContentType = "application/x-www-form-urlencoded";
            request.Method = "POST";
            // The request is passed as the async state, so the callback takes it back from
            // result.AsyncState.
            request.BeginGetRequestStream((result) =>
            {
                HttpWebRequest httpRequest = result.AsyncState as HttpWebRequest;

                try
                {
                    using (Stream postStrem = httpRequest.EndGetRequestStream(result))
                    {
                        StreamWriter writer = new StreamWriter(postStrem);
                        writer.Write(sendData.Data);
                        writer.Dispose();
                    }
                }
                catch
                {
                    // Same as a failed response: record this item as failed and go on with the queue.
                    this.Dispatcher.BeginInvoke(() =>
                    {
                        this.sendList[this.sendIndex].Success = false;
                        this.sendIndex++;
                        SendData();
                    });
                    return;
                }

                // The response is requested only after the body is written and the stream is
                // closed by the using block.
                httpRequest.BeginGetResponse(new AsyncCallback(SendCallBack), httpRequest);

            }, request);
        }

        /// <summary>
        /// Builds a multipart/form-data POST. Each pair of sendData.Data becomes a text part, and
        /// the image file follows as the last part. The request is sent the same way as in
        /// SendDataContent, and the response also goes to SendCallBack.
        /// </summary>
        private void SendDataPic(SendOpenData sendData)
        {
            HttpWebRequest request = WebRequest.Create(new Uri(sendData.Api, UriKind.Absolute)) as HttpWebRequest;
            if (request == null)
            {
                return;
            }

            request.Method = "POST";
            request.UserAgent = "ZHWNL";
            // Values are decoded here because the multipart parts carry raw text rather than form
            // encoding.
            Dictionary<string, string> postPara = ConvertToDictionary(sendData.Data);

            // The boundary ends in the hexadecimal clock ticks; a Ticks value of 255, for example,
            // would give the suffix "ff".
            string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            // This form starts with CRLF and goes between parts. boundarybytes1 has no leading
            // CRLF and opens the body.
            byte[] boundarybytes = System.Text.Encoding.UTF8.GetBytes("\r\n--" + boundary + "\r\n");
            byte[] boundarybytes1 = System.Text.Encoding.UTF8.GetBytes("--" + boundary + "\r\n");
            request.ContentType = "multipart/form-data;boundary=" + boundary;
            request.BeginGetRequestStream((result) =>
            {
                HttpWebRequest httpRequest = result.AsyncState as HttpWebRequest;
                
                try
                {
                    using (Stream postStrem = httpRequest.EndGetRequestStream(result))
                    {
                        // Writes all text parts and ends with a boundary, so the file part header
                        // can follow directly.
                        MultipartformBody(postPara, boundarybytes, boundarybytes1, postStrem, "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}");
                        string fileFormdataTemplate = string.Empty;
                        // Renren takes the image under the field name "upload"; Sina and Tencent
                        // take it as "pic". Both are labelled image/jpeg.
                        if (sendData.Platform == OpenHelper.OpenPlatform.Renren)
                        {
                            fileFormdataTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
                            fileFormdataTemplate = string.Format(fileFormdataTemplate, "upload", "myphoto.jpg", "image/jpeg");
                        }
                        else
                        {
                            fileFormdataTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
                            fileFormdataTemplate = string.Format(fileFormdataTemplate, "pic", "pic.jpg", "image/jpeg");
                        }

                        byte[] file = Encoding.UTF8.GetBytes(fileFormdataTemplate);
                        postStrem.Write(file, 0, file.Length);
                        using (IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication())
                        {
                            // If the file is gone, the part header is still written with an empty
                            // body, and the request is sent anyway.
                            if (storageFile.FileExists(sendData.ImageUrl))
                            {
                                using (IsolatedStorageFileStream fileStream = storageFile.OpenFile(sendData.ImageUrl, FileMode.Open))
                                {
                                    byte[] buffer = new byte[16384];
                                    int readLen;
                                    // The whole file is buffered in memory in 16 KB reads and then
                                    // written to the request in one call.
                                    using (MemoryStream mem = new MemoryStream())
                                    {
                                        while ((readLen = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                                        {
                                            mem.Write(buffer, 0, readLen);
                                        }
                                        byte[] contentBytes = mem.ToArray();
                                        postStrem.Write(contentBytes, 0, contentBytes.Length);
                                    }
                                }
                            }
                        }

                        // The closing delimiter is the boundary followed by "--", which ends the
                        // multipart body.
                        byte[] foot = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
                        postStrem.Write(foot, 0, foot.Length);
                        postStrem.Dispose();
                    }
                }
                catch
                {
                    // Same as a failed response: record this item as failed and go on with the queue.
                    this.Dispatcher.BeginInvoke(() =>
                    {
                        this.sendList[this.sendIndex].Success = false;
                        this.sendIndex++;
                        SendData();
                    });
                    return;
                }

                httpRequest.BeginGetResponse(new AsyncCallback(SendCallBack), httpRequest);

            }, request);
        }

        /// <summary>
        /// Drives the send queue. Every completion path raises sendIndex by one and calls this
        /// again on the UI thread, so items go out one at a time, in list order. Once the index
        /// passes the end, a result line for each queued item is collected, shown in one toast, and
        /// the progress bar and first app-bar button are restored.
        /// </summary>
        private void SendData()
        {
            if (this.sendIndex >= this.sendList.Count)
            {
                string msg = string.Empty;
                foreach (SendOpenData sendData in this.sendList)
                {
                    switch (sendData.Platform)
                    {
                        case OpenHelper.OpenPlatform.Sina:
                            // Each result line ends in a bare '\r', which separates the platforms
                            // in the toast text.
                            msg += sendData.Success ? "新浪发布：成功\r" : "新浪发布：失败\r";
                            break;
                        case OpenHelper.OpenPlatform.Tencent:
                            msg += sendData.Success ? "腾讯发布：成功\r" : "腾讯发布：失败\r";
                            break;
                        case OpenHelper.OpenPlatform.Renren:
                            msg += sendData.Success ? "人人发布：成功\r" : "人人发布：失败\r";
                            break;
                    }
                }

                Dispatcher.BeginInvoke(() =>
                    {
                        ToastNotification(msg);
                        this.progress.Visibility = Visibility.Collapsed;
                        (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = true;
                    });
                return;
            }
            // Every item carries the same imgUrl, so within one share either all items use
            // multipart or none do.
            if (string.IsNullOrEmpty(this.sendList[this.sendIndex].ImageUrl))
            {
                SendDataContent(this.sendList[this.sendIndex]);
            }
            else
            {
                SendDataPic(this.sendList[this.sendIndex]);
            }
        }

        #endregion

        #region Utilitymethod

        /// <summary>
        /// Splits "a=1&amp;b=2" into {a:1, b:2}. A piece without '=' is dropped. A value is cut at
        /// a second '=', so "k=x=y" gives {k:x}. A repeated key makes Add throw. Empty or null
        /// input returns null. Values are URL-decoded, because the multipart body carries them as
        /// plain text.
        /// </summary>
        private static Dictionary<string, string> ConvertToDictionary(string data)
        {
            Dictionary<string, string> result = null;
            if (!string.IsNullOrEmpty(data))
            {
                result = new Dictionary<string, string>();
                string[] queryPair = data.Split('&');

                foreach (string query in queryPair)
                {
                    string[] pair = query.Split('=');

                    if (pair.Length > 1)
                    {
                        result.Add(pair[0], HttpUtility.UrlDecode(pair[1]));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Writes one form-data part per key of qs, using formdataTemplate with {0} as the key and
        /// {1} as the value. For {a:1, b:2} the stream gets "--B\r\n", part a, "\r\n--B\r\n", part
        /// b, "\r\n--B\r\n", where B is the boundary. The trailing boundary opens the part the
        /// caller writes next.
        /// </summary>
        private static void MultipartformBody(Dictionary<string, string> qs, byte[] boundarybytes, byte[] boundarybytes1, Stream requestStream, string formdataTemplate)
        {
            bool firstPara = true;
            foreach (string key in qs.Keys)
            {
                if (firstPara)
                {
                    requestStream.Write(boundarybytes1, 0, boundarybytes1.Length);
                    firstPara = false;
                }
                else
                {
                    requestStream.Write(boundarybytes, 0, boundarybytes.Length);
                }
                string formItem = string.Format(formdataTemplate, key, qs[key]);
                byte[] formItemBytes = System.Text.Encoding.UTF8.GetBytes(formItem);
                requestStream.Write(formItemBytes, 0, formItemBytes.Length);
            }

            requestStream.Write(boundarybytes, 0, boundarybytes.Length);
        }

        /// <summary>
        /// Reads the token state of all three platforms and sets each checkbox from it. Because
        /// navigatedIn is still true, the Checked handlers ignore these assignments.
        /// </summary>
        private void CheckAllOpenAvalible()
        {
            sinaFlag = OpenHelper.IsOpenTokenAvailable(OpenHelper.OpenPlatform.Sina);
            this.cb_Sina.IsChecked = sinaFlag == 1 ? true : false;
            qqFlag = OpenHelper.IsOpenTokenAvailable(OpenHelper.OpenPlatform.Tencent);
            this.cb_QQ.IsChecked = qqFlag == 1 ? true : false;
            renrenFlag = OpenHelper.IsOpenTokenAvailable(OpenHelper.OpenPlatform.Renren);
            this.cb_Renren.IsChecked = renrenFlag == 1 ? true : false;

            this.navigatedIn = false;
        }

        /// <summary>
        /// Refreshes only the platform whose authorisation page was opened last. "SMS", "Email" and
        /// an empty value match no branch, so those return trips change no checkbox.
        /// </summary>
        private void CheckSingleOpenAvalible()
        {
            if (!string.IsNullOrEmpty(this.currentPlatform))
            {
                if (this.currentPlatform == "Sina")
                {
                    sinaFlag = OpenHelper.IsOpenTokenAvailable(OpenHelper.OpenPlatform.Sina);
                    this.cb_Sina.IsChecked = sinaFlag == 1 ? true : false;
                }
                else if (this.currentPlatform == "Tencent")
                {
                    qqFlag = OpenHelper.IsOpenTokenAvailable(OpenHelper.OpenPlatform.Tencent);
                    this.cb_QQ.IsChecked = qqFlag == 1 ? true : false;
                }
                else if (this.currentPlatform == "Renren")
                {
                    renrenFlag = OpenHelper.IsOpenTokenAvailable(OpenHelper.OpenPlatform.Renren);
                    this.cb_Renren.IsChecked = renrenFlag == 1 ? true : false;
                }
            }

            this.navigatedIn = false;
        }

        /// <summary>
        /// Closes the picture preview.
        /// </summary>
        private void HidePopup()
        {
            this.popup_Img.IsOpen = false;
        }

        private void ToastNotification(string content)
        {
            if (this.notification == null)
            {
                this.notification = new NotificationHelper();
            }

            this.notification.CreateToast(content, string.Empty);
        }

        #endregion

        #region CallBack

        /// <summary>
        /// Reads the whole response body and decides success by text search. Sina and Renren count
        /// as sent when the body has no "error_code". Tencent counts as sent only when the body
        /// contains "\"ret\":0,". The verdict, the index increment and the next SendData call are
        /// all done on the UI thread. An exception, including the WebException EndGetResponse
        /// raises for an error status, marks the item as failed.
        /// </summary>
        private void SendCallBack(IAsyncResult result)
        {
            try
            {
                HttpWebRequest httpRequest = result.AsyncState as HttpWebRequest;
                HttpWebResponse response = httpRequest.EndGetResponse(result) as HttpWebResponse;
                using (Stream responseStream = response.GetResponseStream())
                {
                    StreamReader sReader = new StreamReader(responseStream);
                    // sendIndex is read here off the UI thread. This is sound only because no
                    // other item is in flight until this one advances the index.
                    if (this.sendList[this.sendIndex].Platform == OpenHelper.OpenPlatform.Sina)
                    {
                        string strCallBack = sReader.ReadToEnd();
                        sReader.Dispose();
                        this.Dispatcher.BeginInvoke(() =>
                        {
                            if (!strCallBack.Contains("error_code"))
                            {
                                this.sendList[this.sendIndex].Success = true;
                            }
                            else
                            {
                                this.sendList[this.sendIndex].Success = false;
                            }

                            this.sendIndex++;
                            SendData();
                        });
                    }
                    else if (this.sendList[this.sendIndex].Platform == OpenHelper.OpenPlatform.Tencent)
                    {
                        string strCallBack = sReader.ReadToEnd();
                        sReader.Dispose();
                        this.Dispatcher.BeginInvoke(() =>
                        {
                            if (strCallBack.Contains("\"ret\":0,"))
                            {
                                this.sendList[this.sendIndex].Success = true;
                            }
                            else
                            {
                                this.sendList[this.sendIndex].Success = false;
                            }

                            this.sendIndex++;
                            SendData();
                        });
                    }
                    else if (this.sendList[this.sendIndex].Platform == OpenHelper.OpenPlatform.Renren)
                    {
                        string strCallBack = sReader.ReadToEnd();
                        sReader.Dispose();
                        this.Dispatcher.BeginInvoke(() =>
                        {
                            if (!strCallBack.Contains("error_code"))
                            {
                                this.sendList[this.sendIndex].Success = true;
                            }
                            else
                            {
                                this.sendList[this.sendIndex].Success = false;
                            }

                            this.sendIndex++;
                            SendData();
                        });
                    }
                }
            }
            catch
            {
                this.Dispatcher.BeginInvoke(() =>
                        {
                            this.sendList[this.sendIndex].Success = false;
                            this.sendIndex++;
                            SendData();
                        });
            }
        }

        #endregion

        #region Click

        /// <summary>
        /// Empty text shows a toast and stops. Otherwise the compose task opens with the text.
        /// currentPlatform is set to a value that makes the return visit refresh no checkbox.
        /// </summary>
        private void AppBarSMS_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this.txt_Content.Text))
            {
                this.notification = new NotificationHelper();
                this.notification.CreateToast("分享内容不能为空！", string.Empty);
                return;
            }
            this.currentPlatform = "SMS";
            SmsComposeTask sms = new SmsComposeTask();
            sms.Body = this.txt_Content.Text;
            sms.Show();
        }

        private void AppBarEmail_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this.txt_Content.Text))
            {
                this.notification = new NotificationHelper();
                this.notification.CreateToast("分享内容不能为空！", string.Empty);
                return;
            }
            // The e-mail is sent with a fixed subject and the shared text as its body.
            this.currentPlatform = "Email";
            EmailComposeTask email = new EmailComposeTask();
            email.Subject = "中华万年历";
            email.Body = this.txt_Content.Text;
            email.Show();
        }

        private void txt_Content_GotFocus(object sender, RoutedEventArgs e)
        {
            // The text box background turns transparent when it gets focus.
            this.txt_Content.Background = new SolidColorBrush(Colors.Transparent);
        }

        private void popup_Img_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            HidePopup();
        }

        /// <summary>
        /// Only the reference is cleared; the stored file stays. With imgUrl empty, the next share
        /// uses text-only endpoints and the back key deletes nothing.
        /// </summary>
        private void AppBarDelImg_Click(object sender, EventArgs e)
        {
            HidePopup();
            this.img_Share.Source = null;
            imgUrl = string.Empty;
        }

        /// <summary>
        /// Runs when the user checks the box. Without a usable token it opens WebView to authorise,
        /// and records "Sina" so that the return visit rechecks this platform only. Unchecking
        /// raises no handler, so nothing runs when the box is cleared.
        /// </summary>
        private void cb_Sina_Checked(object sender, RoutedEventArgs e)
        {
            if (navigatedIn) return;

            if (sinaFlag != 1)
            {
                // Static flag set on WebView before navigating there. Its effect lies in WebView.
                WebView.isGoBack = true;
                string url = string.Empty;
                // -1 opens WebView with only the platform; any other value other than 1 also
                // passes the re-authorise message.
                if (sinaFlag == -1)
                {
                    url = string.Format("/View/WebView.xaml?platform={0}", OpenHelper.OpenPlatform.Sina);
                }
                else
                {
                    string message = "授权过期，重新授权！";
                    url = string.Format("/View/WebView.xaml?platform={0}&message={1}", OpenHelper.OpenPlatform.Sina, message);
                }
                this.currentPlatform = "Sina";

                this.NavigationService.Navigate(new Uri(url, UriKind.Relative));
            }
        }

        /// <summary>
        /// Same flow as cb_Sina_Checked, for Tencent, using qqFlag.
        /// </summary>
        private void cb_QQ_Checked(object sender, RoutedEventArgs e)
        {
            if (navigatedIn) return;

            if (qqFlag != 1)
            {
                WebView.isGoBack = true;
                string url = string.Empty;
                if (qqFlag == -1)
                {
                    url = string.Format("/View/WebView.xaml?platform={0}", OpenHelper.OpenPlatform.Tencent);
                }
                else
                {
                    string message = "授权过期，重新授权！";
                    url = string.Format("/View/WebView.xaml?platform={0}&message={1}", OpenHelper.OpenPlatform.Tencent, message);
                }
                this.currentPlatform = "Tencent";

                this.NavigationService.Navigate(new Uri(url, UriKind.Relative));
            }
        }

        /// <summary>
        /// Same flow as cb_Sina_Checked, for Renren, using renrenFlag.
        /// </summary>
        private void cb_Renren_Checked(object sender, RoutedEventArgs e)
        {
            if (navigatedIn) return;

            if (renrenFlag != 1)
            {
                WebView.isGoBack = true;
                string url = string.Empty;
                if (renrenFlag == -1)
                {
                    url = string.Format("/View/WebView.xaml?platform={0}", OpenHelper.OpenPlatform.Renren);
                }
                else
                {
                    string message = "授权过期，重新授权！";
                    url = string.Format("/View/WebView.xaml?platform={0}&message={1}", OpenHelper.OpenPlatform.Renren, message);
                }
                this.currentPlatform = "Renren";

                this.NavigationService.Navigate(new Uri(url, UriKind.Relative));
            }
        }

        /// <summary>
        /// Checks the input, queues one post per checked platform that has a stored token, and
        /// starts SendData. A checked platform with no token in IsolatedStorageSettings is skipped
        /// without notice. If none is left, nothing is sent and no toast is shown.
        /// </summary>
        private void AppBarOpenShare_Click(object sender, EventArgs e)
        {
            if (this.cb_Sina.IsChecked == false && this.cb_QQ.IsChecked == false && this.cb_Renren.IsChecked == false)
            {
                ToastNotification("请选择要分享到的开放平台！");
                return;
            }

            // The 140-character limit applies to the box text only; the suffix added to Sina and
            // Tencent posts is not counted.
            if (this.txt_Content.Text.Length > 140)
            {
                ToastNotification("分享内容太长！");
                return;
            }

            // A new list and index are built per share. The first app-bar button is disabled below
            // until the last result comes in.
            this.sendList = new List<SendOpenData>();
            this.sendIndex = 0;
            if (this.cb_Sina.IsChecked == true)
            {
                string sinaToken = string.Empty;
                if (IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>("SinaToken", out sinaToken))
                {
                    // The endpoint follows whether an image is attached: Sina uses upload.json
                    // with an image, update.json without.
                    string sinaApi = string.IsNullOrEmpty(this.imgUrl) ? "https://api.weibo.com/2/statuses/update.json" : "https://upload.api.weibo.com/2/statuses/upload.json";
                    // The text is URL-encoded so that an '&' or '=' typed by the user, such as '&'
                    // becoming "%26", cannot split pairs in the payload or in ConvertToDictionary.
                    string sinaData = string.Format("access_token={0}&status={1}",
                        sinaToken, HttpUtility.UrlEncode(this.txt_Content.Text + " @中华万年历"));
                    this.sendList.Add(new SendOpenData()
                    {
                        Api = sinaApi,
                        Data = sinaData,
                        ImageUrl = this.imgUrl,
                        Platform = OpenHelper.OpenPlatform.Sina
                    });
                }
            }
            if (this.cb_QQ.IsChecked == true)
            {
                string tencentToken = string.Empty;
                if (IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>("TencentToken", out tencentToken))
                {
                    string tencentAppKey = "YOUR_TENCENT_APP_ID";
                    string tencentOpenId = string.Empty;
                    // If no open id is stored, TryGetValue leaves the value null and string.Format
                    // writes it as an empty openid.
                    IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>("TencentOpenId", out tencentOpenId);
                    // Tencent posts to add_pic_t with an image and to add_t without.
                    string tencentApi = string.IsNullOrEmpty(this.imgUrl) ? "https://graph.qq.com/t/add_t" : "https://graph.qq.com/t/add_pic_t";
                    string tencentData = string.Format("oauth_consumer_key={0}&access_token={1}&openid={2}&format=json&content={3}",
                    tencentAppKey, tencentToken, tencentOpenId, HttpUtility.UrlEncode(this.txt_Content.Text + " @中华万年历"));
                    this.sendList.Add(new SendOpenData()
                    {
                        Api = tencentApi,
                        Data = tencentData,
                        ImageUrl = this.imgUrl,
                        Platform = OpenHelper.OpenPlatform.Tencent
                    });
                }
            }
            if (this.cb_Renren.IsChecked == true)
            {
                string renrenToken = string.Empty;
                if (IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>("RenrenToken", out renrenToken))
                {
                    string renrenApi = "https://api.renren.com/restserver.do";
                    // Renren uses one endpoint but a different method. Without an image it calls
                    // feed.publishFeed with the text as message. With an image it calls
                    // photos.upload with the text as caption.
                    string renrenData = string.IsNullOrEmpty(this.imgUrl) ?
                        string.Format("v={0}&access_token={1}&format={2}&method={3}&name={4}&description={5}&url={6}&message={7}",
                        "1.0", renrenToken, "JSON", "feed.publishFeed", "中华万年历", "来自中华万年历WP7", "http://www.calendarapp.example", HttpUtility.UrlEncode(this.txt_Content.Text))
                        : string.Format("v={0}&access_token={1}&format={2}&method={3}&caption={4}",
                        "1.0", renrenToken, "JSON", "photos.upload", HttpUtility.UrlEncode(this.txt_Content.Text));
                    this.sendList.Add(new SendOpenData()
                    {
                        Api = renrenApi,
                        Data = renrenData,
                        ImageUrl = this.imgUrl,
                        Platform = OpenHelper.OpenPlatform.Renren
                    });
                }
            }

            // Progress is shown, and the send started, only when at least one platform had a
            // stored token.
            if (sendList.Count > 0)
            {
                this.progress.Visibility = Visibility.Visible;
                (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = false;
                SendData();
            }
        }

        #endregion
    }

    /// <summary>
    /// One queued post: the endpoint, the URL-encoded form payload, the image path (empty for text
    /// only) and the platform. Success is filled in by the send callbacks and read when the summary
    /// is built.
    /// </summary>
    public class SendOpenData
    {
        public string Api { get; set; }
        public string Data { get; set; }
        public string ImageUrl { get; set; }
        public OpenHelper.OpenPlatform Platform { get; set; }
        public bool Success { get; set; }
    }
}
