/*
 * Covers member accounts: registration, login and logout, QQ login against a local HTTP listener,
 * profile and password changes, image uploads, a member's own page and following. Most Account
 * results are either script text read through Alert or redirects read through Go. QQ tests start a
 * listener on a fixed local port and stop it in finally so the next test can bind the same port.
 * Articles are inserted straight through the DAL with fixed hits and states so totals can be
 * checked.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;
using IService;
using Model;
using Xunit;

namespace dalnevo.Tests
{
    public class MemberTests
    {
        private readonly Site site = new Site();

        private string Text(string c, string a, string q = "") { return Site.Content(site.Run(c, a, q)); }

        private ActionResult Account(string a, string q = "", string form = null) { return site.Run("Account", a, q, form); }

        /// <summary>
        /// Returns the text between the first two single quotes; for example,
        /// &lt;script&gt;alert('x！');…&lt;/script&gt; gives x！.
        /// </summary>
        private static string Alert(ActionResult r) { return Site.Content(r).Split('\'')[1]; }

        private string Alert(string a, string form) { return Alert(Account(a, "", form)); }

        private static object Go(ActionResult r, string key) { return ((RedirectToRouteResult)r).RouteValues[key]; }

        private string Upload(string a, string file)
        {
            // Builds a multipart body by hand with boundary b and one part FileUpload1 whose
            // content begins with GIF89a; the boundary must match the content type passed next.
            byte[] body = Encoding.UTF8.GetBytes("--b\r\nContent-Disposition: form-data; name=\"FileUpload1\"; filename=\"" + file + "\"\r\n\r\nGIF89a\r\n--b--\r\n");
            return Alert(site.Run("Account", a, "", body, "multipart/form-data; boundary=b"));
        }

        private void Add(string title, int author, int isShow)
        {
            // Every row gets Hits 5 and states 2, which makes the totals in UserZone multiples of
            // those numbers.
            Site.Dal<Iarticle>().insert(new article { articleTitle = title, articleSummary = "", articleAuthorId = author, isShow = isShow, Hits = 5, states = 2 });
        }

        [Fact]
        public void RegisterLogsIn()
        {
            // A successful registration logs the user in and redirects to Set.
            Assert.Equal("Set", Go(Account("RegSubmit", "", "userAc=ann@x.test&userNetName=ann&userpwd=pw&yzm=" + site.Captcha()), "action"));
            Assert.Equal("ann", Site.Model<userInfo>(Account("sLogin")).userName);
            // checkUserMail answers 1 for a mail in use and 0 for an unknown one; checkUserNetName
            // answers 3 when called with no name.
            Assert.Equal(new[] { "1", "1", "0", "3" }, new[] { Text("Account", "checkUserMail", "userMail=ann@x.test"), Text("Account", "checkUserNetName", "userNetName=ann"),
                Text("Account", "checkUserMail", "userMail=b"), Text("Account", "checkUserNetName") });
        }

        [Fact]
        public void RegisterRefusals()
        {
            site.NewUser("ann", "pw");
            string c = site.Captcha();
            // A repeated mail or a repeated nickname is refused with the same message, checked
            // before the captcha.
            foreach (string t in new[] { "userAc=ann@mail.test&userNetName=new", "userAc=new@x.test&userNetName=ann" })
                Assert.Equal("重复注册的帐号或昵称！", Alert("RegSubmit", t + "&userpwd=pw&yzm=" + c));
            Assert.StartsWith("验证码输入错误", Alert("RegSubmit", "userAc=new@x.test&userNetName=new&userpwd=pw&yzm=X"));
            Assert.StartsWith("注册信息输入错误", Alert("RegSubmit", "userAc=new@x.test&userNetName=new&yzm=" + c));
            // None of the refused tries added a user or left anyone logged in.
            Assert.Equal(1, Site.Dal<IuserInfo>().getCount(""));
            Assert.Null(site.User);
        }

        [Fact]
        public void LogInAndOut()
        {
            int id = site.NewUser("ann", "pw");
            string c = site.Captcha();
            // Reuses one captcha: the wrong password consumes it, so the correct password then
            // fails on the captcha.
            Assert.Equal("用户名或密码错误！", Alert("checkUserLogin", "UserAc=ann@mail.test&userPassword=bad&yzm=" + c));
            Assert.Equal("验证码输入错误！", Alert("checkUserLogin", "UserAc=ann@mail.test&userPassword=pw&yzm=" + c));
            // A missing password is refused as an input error even though the captcha is already
            // spent.
            Assert.Equal("登录信息输入错误！", Alert("checkUserLogin", "UserAc=ann@mail.test&yzm=" + c));
            Assert.Equal("Set", Go(Account("checkUserLogin", "", "UserAc=ann@mail.test&userPassword=pw&yzm=" + site.Captcha()), "action"));
            Assert.Equal("member", Text("Account", "getUserSate"));
            Assert.Equal(id, Site.Model<userInfo>(Account("sLogin")).Id);
            System.Web.HttpContext ctx = System.Web.HttpContext.Current;
            // Parallel.For bodies run on pool threads where HttpContext.Current is null, so the
            // context is set in each body before 100 concurrent log writes.
            Parallel.For(0, 100, i => { System.Web.HttpContext.Current = ctx; Log.Txt.add("at once " + i); });
            Account("logout");
            Assert.Equal("0", Text("Account", "getUserSate"));
            // After logout, sLogin returns a model whose Id is 0.
            Assert.Equal(0, Site.Model<userInfo>(Account("sLogin")).Id);
        }

        [Fact]
        public void QqLogin()
        {
            var qq = QqStub.Program.Start("http://127.0.0.1:8091/");
            try
            {
                // The code sent here decides the answer: the asserts expect open id OPENID30003
                // and user name QQ30003.
                Assert.Equal("Set", Go(Account("qqLogin", "code=30003"), "action"));
                userInfo u = Site.Dal<IuserInfo>().getByOpenId("OPENID30003");
                Assert.Equal("QQ30003", u.userName);
                // The QQ head image is saved under /upload/userHead/ and must exist on disk.
                Assert.StartsWith("/upload/userHead/", u.userTX);
                Assert.True(File.Exists(Site.Root + u.userTX));
                Account("logout");
                // With the referrer set on the Login page visit, a later QQ login redirects to
                // Home.collect and carries the referrer as img.
                site.Referrer = "http://pics.test/a.jpg";
                Account("Login");
                ActionResult r = Account("qqLogin", "code=30003");
                Assert.Equal(new object[] { "collect", "Home", "http://pics.test/a.jpg" }, new[] { Go(r, "action"), Go(r, "controller"), Go(r, "img") });
                Assert.Equal(u.Id, Site.Model<userInfo>(Account("sLogin")).Id);
                // A second QQ login with the same code reuses the user rather than adding one.
                Assert.Equal(1, Site.Dal<IuserInfo>().getCount(""));
            }
            finally { qq.Stop(); }
        }

        [Fact]
        public void QqLoginReportsAnAnswerThatIsNotJson()
        {
            var web = new HttpListener();
            web.Prefixes.Add("http://127.0.0.1:8091/");
            web.Start();
            // Answers every request with an HTML page until Stop makes GetContext throw, which the
            // empty catch swallows to end the thread.
            new Thread(delegate ()
            {
                try { while (true) { var c = web.GetContext(); byte[] b = Encoding.UTF8.GetBytes("<html>busy</html>"); c.Response.OutputStream.Write(b, 0, b.Length); c.Response.Close(); } }
                catch { }
            }) { IsBackground = true }.Start();
            // The whole response must be one alert with a nonempty message and no quote in it,
            // followed by a jump back to Login.
            try { Assert.Matches("^<script>alert\\('QQ登陆失败,信息为[^']+！'\\);window.location.href='/Account/Login';</script>$", Site.Content(Account("qqLogin", "code=1"))); }
            finally { web.Stop(); }
        }

        [Fact]
        public void Profile()
        {
            int id = site.NewUser("ann", "pw");
            // Without a login, Set redirects to Login.
            Assert.Equal("Login", Go(Account("Set"), "action"));
            site.LogIn(id);
            // A user without a signature is shown a default text.
            Assert.Equal("这个家伙很懒，什么签名也没有......", Site.Model<userInfo>(Account("Set")).userQM);
            ActionResult form = site.Run("Account", "setInfoForm", child: true);
            Assert.Equal("ann@mail.test", Site.Model<dalnevo.Models.setInfo>(form).userMail);
            // An empty birthday counts as incomplete data.
            Assert.Equal("数据填写不完整！", Alert("upSetInfo", "userMail=a@x.test&userBrithday=&userSex=1&userQM=hi"));
            // A long mail address must be accepted and stored in full.
            string mail = "a-long-address-for-the-wallpapers-of-ann@mail.example.test";
            Assert.Equal("资料修改成功！", Alert("upSetInfo", "userMail=" + mail + "&userBrithday=1990&userSex=1&userQM=hi"));
            userInfo u = Site.Dal<IuserInfo>().getById(id);
            Assert.Equal(new object[] { mail, "1990", 1, "hi" }, new object[] { u.userMail, u.userBrithday, u.userSex, u.userQM });
        }

        [Fact]
        public void Password()
        {
            int id = site.NewUser("ann", "pw");
            site.LogIn(id);
            // Checks run in order: old password first, then whether the two new ones match.
            Assert.Equal("旧密码错误！", Alert("upSetPwd", "oldpwd=bad&newpwd=n1&newpwd2=n1"));
            Assert.Equal("两次输入新密码不一致！", Alert("upSetPwd", "oldpwd=pw&newpwd=n1&newpwd2=n2"));
            Assert.Equal("密码修改成功！", Alert("upSetPwd", "oldpwd=pw&newpwd=n1&newpwd2=n1"));
            // The stored password becomes the MD5 of the new one.
            Assert.Equal(TextHelper.Html.MD5("n1"), Site.Dal<IuserInfo>().getById(id).userPassword);
        }

        [Fact]
        public void AvatarAndBackground()
        {
            site.LogIn(site.NewUser("ann", "pw"));
            // Avatars accept only .jpg or .gif; the content is the same GIF bytes in every upload.
            Assert.Equal("只接受.jpg或.gif的头像图片！", Upload("upTx", "a.png"));
            Assert.Equal("头像上传成功！", Upload("upTx", "a.gif"));
            Assert.Equal("背景上传成功！", Upload("upBg", "b.jpg"));
            ActionResult set = Account("Set");
            string tx = Site.Model<userInfo>(set).userTX, bg = (string)Site.Data(set, "bg");
            // Both files must exist under Site.Root, and the avatar keeps the .gif extension of
            // the upload.
            Assert.True(tx.StartsWith("/upload/userHead/") && tx.EndsWith(".gif") && bg.EndsWith(".jpg") && File.Exists(Site.Root + tx) && File.Exists(Site.Root + bg));
        }

        [Fact]
        public void UserZone()
        {
            int id = site.NewUser("ann", "pw");
            // ann gets 13 shown articles and one pending article; another author's article must
            // not count.
            for (int i = 0; i < 13; i++) Add("w" + i, id, 1);
            Add("pending", id, 0);
            Add("other", 99, 1);
            // An unknown user id redirects to Index.
            Assert.Equal("Index", Go(Account("sUser", "Id=42"), "action"));
            Assert.Equal("ann", Site.Model<userInfo>(Account("sUser", "Id=" + id)).userName);
            // Page 1 holds only w0, so pages hold 12 and the list runs newest first.
            var list = Site.Model<IList<article>>(site.Run("Home", "getUserArticleList", "Id=" + id + "&page=1", child: true));
            Assert.Equal("w0", list.Single().articleTitle);
            Assert.Contains("/user/?Id=" + id + "&page=0", (string)Site.Data(site.Run("Home", "getUserAPager", "Id=" + id + "&page=1"), "pager"));
            // The article count leaves out the pending row: 13. Hits and likes include it: 14 × 5
            // = 70 and 14 × 2 = 28.
            Assert.Equal(new[] { "13", "70", "28" }, new[] { "getUserArticleCount", "getUserArticleHits", "getLikeCount" }.Select(a => Text("Home", a, "userId=" + id)));
        }

        [Fact]
        public void Follow()
        {
            int ann = site.NewUser("ann", "pw"), bob = site.NewUser("bob", "pw");
            Add("bob's", bob, 1);
            Add("mine", ann, 0);
            Add("x", 99, 1);
            string q = "followUserId=" + bob;
            // Without a login addFollow answers 0 and records nothing.
            Assert.Equal("0", Text("Home", "addFollow", q));
            site.LogIn(ann);
            Assert.Equal("0", Site.Data(site.Run("Home", "isFollow", q), "isFollow"));
            Assert.Equal("1", Text("Home", "addFollow", q));
            Assert.Equal("1", Site.Data(site.Run("Home", "isFollow", q), "isFollow"));
            Assert.Equal("1", Text("Home", "getFans", "Id=" + bob));
            Assert.Equal("bob", Site.Model<IList<userInfo>>(site.Run("Home", "getUserFollow")).Single().userName);
            var feed = Site.Model<IList<article>>(site.Run("Home", "getNewsList", child: true));
            // The feed shows bob's article and ann's own pending one, which gets a suffix and
            // comes first as the later insert.
            Assert.Equal(new[] { "mine (审核中)", "bob's" }, feed.Select(a => a.articleTitle));
            // The pending article's articleFrom points at its member preview page.
            Assert.Equal("/Article/show/" + feed[0].Id, feed[0].articleFrom);
            site.LogIn(bob);
            Assert.Equal("ann", Site.Model<IList<userInfo>>(site.Run("Home", "getUserFans")).Single().userName);
            site.LogIn(ann);
            Assert.Equal("1", Text("Home", "delFollow", q));
            // After unfollowing, both sides' follow lists are empty strings rather than null.
            Assert.Equal(new[] { "", "" }, new[] { Site.Dal<Ifollow>().getByUserId(ann).myFollow, Site.Dal<Ifollow>().getByUserId(bob).followMe });
            Assert.Equal("0", Text("Home", "getFans", "Id=" + bob));
        }
    }
}
