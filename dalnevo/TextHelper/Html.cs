using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;

namespace TextHelper
{
    public static class Html
    {
        /// <summary>Trims, cuts to maxLength and removes HTML tags.</summary>
        public static string InputText(string text, int maxLength)
        {
            // A null input gives "".
            if (text == null) return "";
            text = text.Trim();
            // Cutting happens before tag removal, so the result can be shorter than maxLength.
            if (text.Length > maxLength) text = text.Substring(0, maxLength);
            // The "$" branch also strips a tag left open at the end, for example one cut in half
            // by the Substring above.
            return Regex.Replace(text, "<[^>]*(>|$)", "");
        }

        /// <summary>Reads a cookie that setCookie wrote; throws when there is no such cookie, or it was not sealed here under that name.</summary>
        public static string readCookie(string name)
        {
            // Throws NullReferenceException when the cookie is absent. Decrypt fails on a value
            // that was not sealed with this site's key.
            FormsAuthenticationTicket ticket = FormsAuthentication.Decrypt(HttpContext.Current.Request.Cookies[name].Value);
            // Rejects a value that was sealed for another cookie name and then copied under this
            // one.
            if (ticket.Name != name) throw new HttpException(400, name);
            return ticket.UserData;
        }

        /// <summary>Adds a cookie for the whole site, its value sealed with the site's machine key so that the browser can't change it.</summary>
        public static void setCookie(string name, string value)
        {
            // The cookie has no Expires, so the browser keeps it only for the session.
            HttpCookie cookie = new HttpCookie(name, FormsAuthentication.Encrypt(new FormsAuthenticationTicket(1, name, DateTime.Now, DateTime.Now, false, value)));
            // Path "/" makes the cookie readable by every page of the site.
            cookie.Path = "/";
            HttpContext.Current.Response.Cookies.Add(cookie);
        }

        /// <summary>Lowercase hex MD5 of the UTF-8 bytes.</summary>
        public static string MD5(string text)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                StringBuilder sb = new StringBuilder();
                // "x2" writes two lowercase hex digits per byte, 32 characters in all.
                foreach (byte b in hash) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// fPage, fPage2 and qPage all produce the same pager.
        /// </summary>
        public static string fPage(string url, int count, int pageSize, int page, string extra)
        {
            return pager(url, count, pageSize, page, extra);
        }

        public static string fPage2(string url, int count, int pageSize, int page, string extra)
        {
            return pager(url, count, pageSize, page, extra);
        }

        public static string qPage(string url, int count, int pageSize, int page, string extra)
        {
            return pager(url, count, pageSize, page, extra);
        }

        /// <summary>Pager HTML with 0-based links url + n + extra; "" for one page or none.</summary>
        private static string pager(string url, int count, int pageSize, int page, string extra)
        {
            // Ceiling division: 25 items at 10 per page give 3 pages. A pageSize of 0 throws
            // DivideByZeroException.
            int pages = (count + pageSize - 1) / pageSize;
            if (pages <= 1) return "";
            // Shows a window of up to 5 pages on each side of the current one. For example, page 7
            // of 20 (0-based) shows links 2 to 12, labelled 3 to 13.
            int start = Math.Max(0, page - 5), end = Math.Min(pages - 1, page + 5);
            StringBuilder sb = new StringBuilder("<div class=\"pager\">");
            if (page > 0) sb.Append(link(url, page - 1, extra, "上一页"));
            // The first-page link appears only when the window does not reach it. The "..."
            // appears only when pages lie between the two.
            if (start > 0) sb.Append(link(url, 0, extra, "1")).Append(start > 1 ? "<span>...</span>" : "");
            for (int n = start; n <= end; n++)
            {
                if (n == page) sb.Append("<span class=\"current\">" + (n + 1) + "</span>");
                else sb.Append(link(url, n, extra, (n + 1).ToString()));
            }
            // The same rule applies to the last page: "..." appears only when the window stops
            // more than one page short.
            if (end < pages - 1) sb.Append(end < pages - 2 ? "<span>...</span>" : "").Append(link(url, pages - 1, extra, pages.ToString()));
            if (page < pages - 1) sb.Append(link(url, page + 1, extra, "下一页"));
            return sb.Append("</div>").ToString();
        }

        private static string link(string url, int n, string extra, string text)
        {
            // Nothing is encoded. url, n and extra are joined as given: "/list_", 2 and ".html"
            // give "/list_2.html", labelled "3".
            return "<a href=\"" + url + n + extra + "\">" + text + "</a>";
        }

        /// <summary>A date folder such as "20261210/".</summary>
        public static string foldername()
        {
            return DateTime.Now.ToString("yyyyMMdd") + "/";
        }

        /// <summary>A unique file name without extension.</summary>
        public static string filename()
        {
            // A millisecond timestamp followed by 8 hex characters of a new Guid, so two calls in
            // the same millisecond still get different names.
            return DateTime.Now.ToString("yyyyMMddHHmmssfff") + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>Creates the folder part of a site path (folder or file path).</summary>
        public static void checkOrCreateFloder(string path)
        {
            // Keeps everything up to and including the last '/', so "/up/a/b.jpg" yields "/up/a/".
            string folder = path.Substring(0, path.LastIndexOf('/') + 1);
            Directory.CreateDirectory(HttpContext.Current.Server.MapPath(folder));
        }

        /// <summary>Downloads url to the site path.</summary>
        public static void saveImgByUrl(string url, string path)
        {
            using (WebClient wc = new WebClient())
            {
                wc.DownloadFile(url, HttpContext.Current.Server.MapPath(path));
            }
        }

        /// <summary>HTTP GET; the body as UTF-8 text.</summary>
        public static string getUrlResponseStr(string url)
        {
            using (WebClient wc = new WebClient())
            {
                // The body is decoded as UTF-8 whatever charset the response declares.
                return Encoding.UTF8.GetString(wc.DownloadData(url));
            }
        }

        /// <summary>Asks the image server to make a thumbnail of src; returns its answer.</summary>
        public static string imgServerCreateThumbnai(string src)
        {
            // src is URL-encoded so that '&' or '?' inside it cannot split the query. The
            // imgServer setting must end with '/'.
            return getUrlResponseStr(ConfigurationManager.AppSettings["imgServer"] + "getThumbnai.ashx?img=" + HttpUtility.UrlEncode(src));
        }

        /// <summary>Text of a template file of the site.</summary>
        public static string readTemplt(string path)
        {
            return File.ReadAllText(HttpContext.Current.Server.MapPath(path), Encoding.UTF8);
        }

        /// <summary>Writes text to a site path and says so.</summary>
        public static string outputHTML(string text, string path)
        {
            checkOrCreateFloder(path);
            // UTF8Encoding(false) writes the file without a byte order mark.
            File.WriteAllText(HttpContext.Current.Server.MapPath(path), text, new UTF8Encoding(false));
            return "生成成功：" + path;
        }

        /// <summary>The title encoded for HTML/XML output.</summary>
        public static string getTitleS(string title)
        {
            return HttpUtility.HtmlEncode(title);
        }

        /// <summary>The first 200 characters.</summary>
        public static string getLengthStr(string text)
        {
            // Throws on a null text.
            return text.Length > 200 ? text.Substring(0, 200) : text;
        }

        /// <summary>The text with HTML tags removed.</summary>
        public static string ParseTags(string html)
        {
            // Null gives "". Unlike InputText, only tags with a closing '>' are removed.
            return Regex.Replace(html ?? "", "<[^>]*>", "");
        }
    }
}
