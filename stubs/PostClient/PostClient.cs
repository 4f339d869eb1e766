// Stand-in for WindowsPhonePostClient.PostClient, the third-party form POST client of Windows Phone (not
// served): posts the constructor's fields as an url-encoded form to the address given and raises
// DownloadStringCompleted on the UI thread (Deployment.Current.Dispatcher), as the phone's client does.
// It goes through WebRequest, so it follows WebRequest.DefaultWebProxy like the product's own calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;

namespace WindowsPhonePostClient
{
    public class PostClient
    {
        public delegate void DownloadStringCompletedHandler(object sender, DownloadStringCompletedEventArgs e);

        public event DownloadStringCompletedHandler DownloadStringCompleted;

        private string form;

        public PostClient(Dictionary<string, object> parameters)
        {
            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string, object> p in parameters)
            {
                if (builder.Length > 0) builder.Append('&');
                builder.Append(Uri.EscapeDataString(p.Key)).Append('=');
                builder.Append(Uri.EscapeDataString(p.Value == null ? "" : p.Value.ToString()));
            }
            form = builder.ToString();
        }

        public void DownloadStringAsync(Uri address)
        {
            FormClient client = new FormClient(form);
            client.Encoding = Encoding.UTF8;
            client.DownloadStringCompleted += (sender, e) =>
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    DownloadStringCompletedHandler handler = DownloadStringCompleted;
                    if (handler != null) handler(this, e);
                });
            };
            client.DownloadStringAsync(address);
        }

        // WebClient's download, sent as a POST carrying the form.
        private class FormClient : WebClient
        {
            private string form;

            public FormClient(string form)
            {
                this.form = form;
            }

            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest request = base.GetWebRequest(address);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] body = Encoding.UTF8.GetBytes(form);
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                return request;
            }
        }
    }
}
