/*
 * Uploads one JPEG as a multipart/form-data POST that carries the user id and the image, then
 * passes the server's reply text to a caller-supplied delegate. SendPost starts a chain: the
 * request-stream callback writes the whole body and begins the response, and the response callback
 * reads the reply into Response. Each step calls the delegate if it fails, so the caller hears
 * back whether or not the upload worked. Compression is a separate helper that re-encodes a JPEG
 * smaller.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Net;
using System.Windows;
using System.IO;
using Microsoft.Phone;
using System.Windows.Media.Imaging;

namespace ECalendarClassLibrary.Service
{
    class UploadImgService
    {
        public delegate void Callback(string response);
        public string Response { get; private set; }
        private Callback callback;
        private string url;
        private Stream Image;
        private string uid;
        /// <summary>
        /// Each part opens with "--" plus this value, and the body closes with "--" plus this value
        /// plus "--".
        /// </summary>
        private string boundary = "----z1988w12l17";
        /// <summary>
        /// The image stream must stay open until the upload finishes, because it is read in the
        /// request-stream callback; it is closed there once read, so the file can be changed later.
        /// </summary>
        public UploadImgService(string uid, Stream image, Callback callback)
        {
            this.Image = image;
            this.uid = uid;
            // The uid goes into this query string and is also sent as the uid form field in the
            // body.
            url = "http://upload.example/upload?uid=" + uid + "&key=YOUR_UPLOAD_KEY";
            this.callback = callback;
        }
        public void SendPost()
        {
            HttpWebRequest wq = (HttpWebRequest)WebRequest.Create(this.url);
            wq.Method = "POST";
            wq.ContentType = "multipart/form-data; boundary=" + boundary;
            // Nothing is written here; GetReqeustStreamCallback writes the body and receives the
            // request as async state.
            wq.BeginGetRequestStream(new AsyncCallback(GetReqeustStreamCallback), wq);
        }
        private void GetReqeustStreamCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebRequest wq = (HttpWebRequest)asynchronousResult.AsyncState;
                Stream resultStream = wq.EndGetRequestStream(asynchronousResult);
                StringBuilder builder = new StringBuilder();
                builder.Append("--" + boundary);
                builder.Append("\r\n");
                builder.Append("Content-Disposition: form-data; name=\"uid\"\r\n\r\n");
                builder.Append(this.uid);
                builder.Append("\r\n");
                builder.Append("--" + boundary);
                builder.Append("\r\n");
                builder.Append("Content-Disposition: form-data; name=\"file\";filename=\"zwl.jpg\"");
                builder.Append("\r\n");
                builder.Append("Content-Type: image/jpeg\r\n\r\n");
                string headerTemplate = builder.ToString();
                byte[] headerBytes = Encoding.UTF8.GetBytes(headerTemplate);
                resultStream.Write(headerBytes, 0, headerBytes.Length);
                // StreamToBytes rewinds the image and returns an unfilled buffer of its full
                // length. The loop therefore reads from byte 0, an image usually fits in one Read,
                // and a Read that returns 0 ends the loop.
                byte[] buffer = StreamToBytes(this.Image);
                int bytesRead = 0;
                do
                {
                    bytesRead = this.Image.Read(buffer, 0, buffer.Length);
                    resultStream.Write(buffer, 0, bytesRead);
                } while (bytesRead != 0);

                StringBuilder trailer_builder = new StringBuilder();
                trailer_builder.Append("\r\n");
                trailer_builder.Append("--" + boundary + "--");
                trailer_builder.Append("\r\n");
                byte[] trailer = Encoding.UTF8.GetBytes(trailer_builder.ToString());
                resultStream.Write(trailer, 0, trailer.Length);
                resultStream.Close();
                // The response is requested only after the request stream is closed, so the whole
                // body has been written first.
                wq.BeginGetResponse(new AsyncCallback(GetResponseCallback), wq);
            }
            catch (Exception e)
            {
                // A request that can't be sent ends like one without an answer.
                Debug.WriteLine(e.Message);
                this.callback(this.Response);
            }
            finally
            {
                this.Image.Close();
            }
        }

        private void GetResponseCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)
                    asynchronousResult.AsyncState;
                HttpWebResponse resp = (HttpWebResponse)request.
                    EndGetResponse(asynchronousResult);
                Stream streamResponse = resp.GetResponseStream();
                StreamReader streamRead = new StreamReader(streamResponse);

                // If a call fails before this line, Response is still null and the delegate
                // receives null.
                this.Response = streamRead.ReadToEnd();

                streamResponse.Close();
                streamRead.Close();
                resp.Close();
                this.callback(this.Response);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                this.callback(this.Response);
            }
        }

        /// <summary>
        /// Copies nothing: it allocates a zero-filled array of stream.Length bytes and moves the
        /// position to the start so the caller can read into that array.
        /// </summary>
        public byte[] StreamToBytes(Stream stream)
        {
            byte[] bytes = new byte[stream.Length];
            stream.Seek(0, SeekOrigin.Begin);

            return bytes;
        }

        /// <summary>
        /// 对stream的指针有影响
        /// </summary>
        public Stream Compression(Stream source)
        {

            // Width, height and JPEG quality all use 80; a 1000x750 image is saved as 800x600 at
            // quality 80, and the int casts drop any fractional pixels.
            int percentage = 80;
            source.Seek(0, SeekOrigin.Begin);
            double scale = percentage / 100.0;
            {

                WriteableBitmap writeableBitmap = PictureDecoder.DecodeJpeg(source);


                double newwidth = writeableBitmap.PixelWidth * scale;
                double newheight = writeableBitmap.PixelHeight * scale;

                MemoryStream stream = new MemoryStream();

                writeableBitmap.SaveJpeg(stream, (int)newwidth, (int)newheight, 0,percentage);
                // The result is rewound so it can be read from the start.
                stream.Seek(0, SeekOrigin.Begin);

                return stream;
            }

            
        }
    }
}
