// Stand-in for QQ's sign-in service (graph.qq.com), which these machines can't reach.
// It answers the four addresses the site uses, on 127.0.0.1: oauth2.0/authorize sends the browser
// back to redirect_uri with a code (the QQ number asked for, 10001 when none); oauth2.0/token turns
// the code into an access token; oauth2.0/me and user/get_user_info answer for that token; and
// figure/{number}.jpg serves a blank avatar.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace QqStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Start(args.Length > 0 ? args[0] : "http://127.0.0.1:8081/");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Listens on prefix (ends with "/") in the background.</summary>
        public static HttpListener Start(string prefix)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(delegate ()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); } catch { return; }
                    try { Answer(ctx, prefix); } catch { ctx.Response.StatusCode = 500; }
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Answer(HttpListenerContext ctx, string prefix)
        {
            string path = ctx.Request.Url.AbsolutePath.Trim('/');
            var q = ctx.Request.QueryString;
            string uin = (q["access_token"] ?? "").Replace("TOKEN", "");
            string text;
            if (path == "oauth2.0/authorize")
            {
                ctx.Response.Redirect(q["redirect_uri"] + "?code=" + (q["uin"] ?? "10001"));
                return;
            }
            else if (path == "oauth2.0/token" && !string.IsNullOrEmpty(q["code"]))
                text = "access_token=TOKEN" + q["code"] + "&expires_in=7776000&refresh_token=R" + q["code"];
            else if (path == "oauth2.0/me" && uin != "")
                text = "callback( {\"client_id\":\"" + q["client_id"] + "\",\"openid\":\"OPENID" + uin + "\"} );";
            else if (path == "user/get_user_info" && q["openid"] == "OPENID" + uin && uin != "")
                text = "{\"ret\":0,\"msg\":\"\",\"nickname\":\"QQ" + uin + "\",\"gender\":\"男\",\"figureurl_2\":\"" + prefix + "figure/" + uin + ".jpg\"}";
            else if (path.StartsWith("figure/"))
            {
                MemoryStream ms = new MemoryStream();
                using (Bitmap bmp = new Bitmap(100, 100))
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                    bmp.Save(ms, ImageFormat.Jpeg);
                }
                ctx.Response.ContentType = "image/jpeg";
                ctx.Response.OutputStream.Write(ms.ToArray(), 0, (int)ms.Length);
                return;
            }
            else
                text = "{\"ret\":-1,\"msg\":\"bad request\"}";
            byte[] b = Encoding.UTF8.GetBytes(text);
            ctx.Response.ContentType = "text/plain; charset=utf-8";
            ctx.Response.OutputStream.Write(b, 0, b.Length);
        }
    }
}
