// Stand-in for the image upload service (upload.example/upload?uid=..&key=..): stores the JPEG posted as
// the multipart "file" field, answers the JSON that JSONUploadImg reads with the image's address, and
// serves the stored image back from that address while the program runs.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    public static class UploadService
    {
        public const string Host = "upload.example";

        static readonly ConcurrentDictionary<string, byte[]> images = new ConcurrentDictionary<string, byte[]>();

        public static async Task Handle(HttpContext context)
        {
            if (context.Request.Method == "GET" && context.Request.Path.StartsWithSegments("/img"))
            {
                byte[] image;
                if (!images.TryGetValue(context.Request.Path.Value.Substring("/img/".Length), out image))
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                context.Response.ContentType = "image/jpeg";
                await context.Response.Body.WriteAsync(image, 0, image.Length);
                return;
            }
            string json;
            IFormFile file = context.Request.Path == "/upload" && context.Request.HasFormContentType
                ? (await context.Request.ReadFormAsync()).Files.GetFile("file") : null;
            if (file == null || string.IsNullOrEmpty(context.Request.Query["uid"]))
            {
                json = "{\"status\":1002,\"desc\":\"no file\"}";
            }
            else
            {
                MemoryStream copy = new MemoryStream();
                await file.CopyToAsync(copy);
                string name = Guid.NewGuid().ToString("N") + ".jpg";
                images[name] = copy.ToArray();
                json = "{\"status\":1000,\"desc\":\"ok\",\"url\":\"http://" + Host + "/img/" + name + "\"}";
            }
            context.Response.ContentType = "application/json; charset=utf-8";
            await context.Response.WriteAsync(json);
        }
    }
}
