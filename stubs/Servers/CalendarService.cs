// Stand-in for the calendar service (accounts and sync, the host of ConstBase.ApiBaseUrl): every "rtp"
// the phone's HttpService posts, answered in the XML that XMLParser reads. Accounts, tokens, notebooks
// and contents with their transaction numbers are kept in memory while the program runs, so that what one
// phone of an account uploads another phone of that account downloads. Third-party sign-in services are
// not rebuilt: OApiLogin trusts the token it is given.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    public static class CalendarService
    {
        public const string Host = "calendar-service.example";

        class Account
        {
            public string Uid, Name, Password, Email;
            public List<Category> Categories = new List<Category>();
            public Dictionary<long, Content> Contents = new Dictionary<long, Content>();
        }

        class Category
        {
            public long Id;
            public string Type, Name, Image;
        }

        class Content
        {
            public long Id, Tx;
            public string Type, CatId, Body, Act;
        }

        class Session
        {
            public string Uid;
            public HashSet<long> Reported = new HashSet<long>();
        }

        static readonly object sync = new object();
        static readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        static readonly Dictionary<string, string[]> tokens = new Dictionary<string, string[]>();
        static readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        static readonly Dictionary<string, string> resetTickets = new Dictionary<string, string>();
        static long lastUid = 10000, lastId, lastTx;

        public static async Task Handle(HttpContext context)
        {
            if (context.Request.Path == "/resetpwd")
            {
                await ResetPage(context);
                return;
            }
            IFormCollection form = await context.Request.ReadFormAsync();
            XElement reply;
            lock (sync)
            {
                reply = Answer(form);
            }
            context.Response.ContentType = "text/xml; charset=utf-8";
            await context.Response.WriteAsync(new XDocument(reply).ToString());
        }

        static XElement Answer(IFormCollection f)
        {
            string rtp = f["rtp"];
            switch (rtp)
            {
                case "ZRegister":
                    return Register(f["usr"], f["pwd"], f["email"], f["device"]);
                case "ZLogin":
                    {
                        Account a = accounts.Values.FirstOrDefault(x => x.Name == f["usr"] && x.Password == f["pwd"]);
                        return a == null ? Reply(1005, "usr-pwd-error") : LoggedIn(a, f["device"]);
                    }
                case "OApiLogin":
                    {
                        if (string.IsNullOrEmpty(f["loginToken"]) || string.IsNullOrEmpty(f["loginName"])) return Reply(1005, "oauth-error");
                        string name = f["snstype"] + ":" + f["loginName"];
                        Account a = accounts.Values.FirstOrDefault(x => x.Name == name) ?? NewAccount(name, null, null);
                        return LoggedIn(a, f["device"]);
                    }
                case "ZRequestResetPWD":
                    return RequestReset(f["usr"], f["email"]);
                case "ZLogout":
                    foreach (string t in tokens.Where(t => t.Value[0] == f["uid"] && t.Value[1] == f["device"]).Select(t => t.Key).ToList())
                        tokens.Remove(t);
                    return Reply(1000, "ok");
            }
            string[] owner;
            if (!tokens.TryGetValue((string)f["acctk"] ?? "", out owner) || owner[0] != f["uid"])
                return Reply(1004, "not-login");
            Account account = accounts[owner[0]];
            switch (rtp)
            {
                case "AddBulkCategoryV2":
                    return AddCategories(account, f["data"], f["full"] == "1");
                case "EditCategoryV2":
                    {
                        Category c = account.Categories.FirstOrDefault(x => x.Id.ToString() == f["catid"]);
                        if (c == null) return Reply(1002, "no-category");
                        c.Name = f["catname"];
                        c.Image = f["catimage"];
                        return Reply(1000, "ok");
                    }
                case "DeleteCategory":
                    account.Categories.RemoveAll(x => x.Id.ToString() == f["catid"]);
                    return Reply(1000, "ok");
                case "TSyncContent":
                    return Sync(account, f["token"], ToLong(f["stop_tx"]), f["data"]);
                case "QueryUGCStats":
                    {
                        XElement data = new XElement("data");
                        foreach (string type in new[] { "NOTE", "FESTIVAL", "EVENT", "TODO" })
                            data.Add(new XElement(type, account.Contents.Values.Count(c => c.Type == type && c.Act != "D")));
                        return Reply(1000, "ok", data);
                    }
            }
            return Reply(1001, "unknown-rtp");
        }

        static XElement Register(string name, string password, string email, string device)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password)) return Reply(1002, "params-error");
            if (accounts.Values.Any(x => x.Name == name)) return Reply(1005, "usr-exists");
            if (!string.IsNullOrEmpty(email) && accounts.Values.Any(x => x.Email == email)) return Reply(1005, "email-exists");
            return LoggedIn(NewAccount(name, password, email), device);
        }

        static Account NewAccount(string name, string password, string email)
        {
            Account a = new Account { Uid = (++lastUid).ToString(), Name = name, Password = password, Email = email };
            accounts[a.Uid] = a;
            return a;
        }

        static XElement LoggedIn(Account a, string device)
        {
            string acctk = Guid.NewGuid().ToString("N");
            tokens[acctk] = new[] { a.Uid, device };
            return Reply(1000, "ok", new XElement("data", new XElement("uid", a.Uid), new XElement("acctk", acctk), new XElement("device", device)));
        }

        // The reset link goes to the phone's browser, which opens the page below.
        static XElement RequestReset(string name, string email)
        {
            Account a = accounts.Values.FirstOrDefault(x => x.Name == name);
            if (a == null) return Reply(1005, "no-user");
            if (string.IsNullOrEmpty(a.Email)) return Reply(1005, "none-bind");
            if (a.Email != email) return Reply(1005, "email-error");
            string ticket = Guid.NewGuid().ToString("N");
            resetTickets[ticket] = a.Uid;
            string link = "http://" + Host + "/resetpwd?ticket=" + ticket;
            return Reply(1000, "ok", new XElement("data", new XElement("sec", TicketSimpleEncode(link))));
        }

        static async Task ResetPage(HttpContext context)
        {
            string ticket = context.Request.Query["ticket"];
            string password = context.Request.HasFormContentType ? (await context.Request.ReadFormAsync())["pwd"].ToString() : null;
            string page;
            lock (sync)
            {
                string uid;
                if (ticket == null || !resetTickets.TryGetValue(ticket, out uid))
                {
                    page = "<p>链接已失效</p>";
                }
                else if (!string.IsNullOrEmpty(password))
                {
                    accounts[uid].Password = password;
                    resetTickets.Remove(ticket);
                    page = "<p>密码已重置</p>";
                }
                else
                {
                    page = "<form method=\"post\"><input type=\"password\" name=\"pwd\"/><input type=\"submit\" value=\"重置密码\"/></form>";
                }
            }
            context.Response.ContentType = "text/html; charset=utf-8";
            await context.Response.WriteAsync("<html><body>" + page + "</body></html>");
        }

        static XElement AddCategories(Account account, string data, bool full)
        {
            XElement add = new XElement("add");
            foreach (JsonElement item in JsonDocument.Parse(string.IsNullOrEmpty(data) ? "[]" : data).RootElement.EnumerateArray())
            {
                Category c = new Category { Id = ++lastId, Type = Text(item, "ctype"), Name = Text(item, "catname"), Image = Text(item, "catimage") };
                account.Categories.Add(c);
                XElement cat = CategoryElement(c);
                cat.SetAttributeValue("uuid", Text(item, "uuid"));
                add.Add(cat);
            }
            XElement all = new XElement("full");
            if (full)
            {
                foreach (Category c in account.Categories) all.Add(CategoryElement(c));
            }
            return Reply(1000, "ok", new XElement("data", add, all));
        }

        static XElement CategoryElement(Category c)
        {
            return new XElement("cat", new XElement("ctype", c.Type), new XElement("catid", c.Id),
                new XElement("catname", c.Name), new XElement("catimage", c.Image));
        }

        /// <summary>
        /// One sync round: the uploads are applied, each given a new transaction number and answered
        /// without content (an add with its uuid); then every change of the account past the phone's
        /// stop_tx that this sync (token) has not yet reported is sent with its content. A round with
        /// nothing uploaded and nothing new gets empty lists, which ends the phone's sync.
        /// </summary>
        static XElement Sync(Account account, string token, long stopTx, string data)
        {
            Session session;
            if (string.IsNullOrEmpty(token) || !sessions.TryGetValue(token, out session) || session.Uid != account.Uid)
            {
                token = Guid.NewGuid().ToString("N");
                session = new Session { Uid = account.Uid };
                sessions[token] = session;
            }
            XElement synced = new XElement("synced");
            XElement error = new XElement("error");
            foreach (JsonElement item in JsonDocument.Parse(string.IsNullOrEmpty(data) ? "[]" : data).RootElement.EnumerateArray())
            {
                string action = Text(item, "action");
                Content c;
                if (action == "A")
                {
                    c = new Content { Id = ++lastId };
                    account.Contents[c.Id] = c;
                }
                else if (!account.Contents.TryGetValue(ToLong(Text(item, "contentId")), out c))
                {
                    error.Add(new XElement("e", new XAttribute("type", Text(item, "contentType") ?? ""),
                        new XAttribute("id", ToLong(Text(item, "contentId"))), new XAttribute("act", action ?? ""), new XAttribute("errorcode", "30")));
                    continue;
                }
                // an edit of a content deleted meanwhile is answered with the deletion
                if (c.Act != "D")
                {
                    c.Act = action;
                    c.Type = Text(item, "contentType");
                    c.CatId = Text(item, "catid");
                    c.Body = action == "D" ? null : Text(item, "content");
                    c.Tx = ++lastTx;
                }
                session.Reported.Add(c.Id);
                XElement con = ContentElement(c, false);
                if (action == "A") con.SetAttributeValue("uuid", Text(item, "uuid"));
                synced.Add(con);
            }
            foreach (Content c in account.Contents.Values.Where(x => x.Tx > stopTx && !session.Reported.Contains(x.Id)).OrderBy(x => x.Tx).ToList())
            {
                session.Reported.Add(c.Id);
                synced.Add(ContentElement(c, true));
            }
            return Reply(1000, "ok", new XElement("data", new XElement("token", token), synced, error));
        }

        static XElement ContentElement(Content c, bool withBody)
        {
            XElement con = new XElement("con", new XAttribute("type", c.Type ?? ""), new XAttribute("id", c.Id),
                new XAttribute("catid", c.CatId ?? "0"), new XAttribute("tx", c.Tx), new XAttribute("act", c.Act));
            if (withBody && c.Act != "D") con.Value = c.Body ?? "";
            return con;
        }

        internal static XElement Reply(int status, string desc, XElement data = null)
        {
            return new XElement("resp", new XElement("head", new XElement("status", status), new XElement("desc", desc)), data);
        }

        static string Text(JsonElement item, string name)
        {
            JsonElement value;
            if (!item.TryGetProperty(name, out value) || value.ValueKind == JsonValueKind.Null) return null;
            return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
        }

        static long ToLong(string s)
        {
            long v;
            return long.TryParse(s, out v) ? v : 0;
        }

        // The inverse of EtouchTools.TicketSimpleDecode, which the phone applies to "sec".
        static string TicketSimpleEncode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }
    }
}
