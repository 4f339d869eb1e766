// Stand-in for the marketing service (marketing.example/api/client): the paged theme list of "QueryThemes"
// in the XML that XMLParser.ParserThemeXML reads, and the theme images that list names (an icon and a
// 480x800 background for each theme, drawn from the theme's colours as JPEG).
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using SkiaSharp;

namespace Servers
{
    public static class MarketingService
    {
        public const string Host = "marketing.example";
        const int PageSize = 6;

        class Theme
        {
            public int Id;
            public string Title;
            public SKColor Top, Bottom;
        }

        static readonly Theme[] themes =
        {
            new Theme { Id = 101, Title = "碧海蓝天", Top = new SKColor(0x1e, 0x88, 0xe5), Bottom = new SKColor(0xb3, 0xe5, 0xfc) },
            new Theme { Id = 102, Title = "秋叶满山", Top = new SKColor(0xbf, 0x36, 0x0c), Bottom = new SKColor(0xff, 0xcc, 0x80) },
            new Theme { Id = 103, Title = "青青竹林", Top = new SKColor(0x1b, 0x5e, 0x20), Bottom = new SKColor(0xc5, 0xe1, 0xa5) },
            new Theme { Id = 104, Title = "紫藤花开", Top = new SKColor(0x4a, 0x14, 0x8c), Bottom = new SKColor(0xe1, 0xbe, 0xe7) },
            new Theme { Id = 105, Title = "雪落无声", Top = new SKColor(0x60, 0x7d, 0x8b), Bottom = new SKColor(0xf5, 0xf5, 0xf5) },
            new Theme { Id = 106, Title = "大漠孤烟", Top = new SKColor(0x8d, 0x6e, 0x63), Bottom = new SKColor(0xff, 0xe0, 0xb2) },
            new Theme { Id = 107, Title = "星河夜空", Top = new SKColor(0x0d, 0x10, 0x33), Bottom = new SKColor(0x3f, 0x51, 0xb5) },
            new Theme { Id = 108, Title = "桃红柳绿", Top = new SKColor(0xe9, 0x1e, 0x63), Bottom = new SKColor(0xa5, 0xd6, 0xa7) }
        };

        public static async Task Handle(HttpContext context)
        {
            string[] parts = context.Request.Path.Value.Trim('/').Split('/');
            if (parts.Length == 3 && parts[0] == "themes")
            {
                Theme theme = themes.FirstOrDefault(t => t.Id.ToString() == parts[1]);
                if (theme == null || (parts[2] != "icon.jpg" && parts[2] != "background.jpg"))
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                byte[] jpeg = Draw(theme, parts[2] == "icon.jpg" ? 160 : 480, parts[2] == "icon.jpg" ? 266 : 800);
                context.Response.ContentType = "image/jpeg";
                await context.Response.Body.WriteAsync(jpeg, 0, jpeg.Length);
                return;
            }
            IFormCollection form = await context.Request.ReadFormAsync();
            XElement reply;
            int page;
            if (form["rtp"] != "QueryThemes" || !int.TryParse(form["page"], out page))
            {
                reply = CalendarService.Reply(1002, "params-error");
            }
            else
            {
                int total = (themes.Length + PageSize - 1) / PageSize;
                XElement data = new XElement("data");
                foreach (Theme t in themes.Skip((page - 1) * PageSize).Take(PageSize))
                {
                    string root = "http://" + Host + "/themes/" + t.Id + "/";
                    data.Add(new XElement("theme", new XElement("themid", t.Id), new XElement("icon", root + "icon.jpg"),
                        new XElement("title", t.Title), new XElement("background", root + "background.jpg")));
                }
                reply = CalendarService.Reply(1000, "ok", data);
                reply.Element("head").Add(new XElement("page", page), new XElement("total", total));
            }
            context.Response.ContentType = "text/xml; charset=utf-8";
            await context.Response.WriteAsync(reply.ToString());
        }

        static byte[] Draw(Theme theme, int width, int height)
        {
            using (SKBitmap bitmap = new SKBitmap(width, height))
            using (SKCanvas canvas = new SKCanvas(bitmap))
            using (SKPaint paint = new SKPaint())
            {
                paint.Shader = SKShader.CreateLinearGradient(new SKPoint(0, 0), new SKPoint(0, height),
                    new[] { theme.Top, theme.Bottom }, SKShaderTileMode.Clamp);
                canvas.DrawRect(0, 0, width, height, paint);
                using (SKImage image = SKImage.FromBitmap(bitmap))
                using (SKData data = image.Encode(SKEncodedImageFormat.Jpeg, 85))
                {
                    return data.ToArray();
                }
            }
        }
    }
}
