/*
 * Drives the admin side of the site from outside. Nearly every test first signs in a type-1 user
 * through Admin, then calls Admin controller actions with query and form strings. Results are
 * checked three ways: in the returned action results, in rows read back through Site.Dal, or in
 * files written under Site.Root. The small helpers only unwrap results: Say gives content text, To
 * gives a redirect's action name, Of turns a list model into an array. Login posts to the Account
 * controller's admin login, so one string comparison covers both the refusal text and the success
 * redirect.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using dalnevo.Models;
using IService;
using Model;
using Xunit;
using H = TextHelper.Html;

namespace dalnevo.Tests
{
    public class AdminTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so every test works with its
        /// own Site object.
        /// </summary>
        private readonly Site site = new Site();

        /// <summary>
        /// Creates user boss with type 1, logs that id in with the role string siteadmin and
        /// returns the id. Panel actions called without such a login return HttpUnauthorizedResult.
        /// </summary>
        private int Admin() { int id = site.NewUser("boss", "pw", 1); site.LogIn(id, "siteadmin"); return id; }
        /// <summary>
        /// Runs an action of controller Admin through site.Run; a null form leaves the form
        /// argument null, and query defaults to empty.
        /// </summary>
        private ActionResult Run(string action, string query = "", string form = null) { return site.Run("Admin", action, query, form); }
        /// <summary>
        /// Posts only a form (empty query) and returns the response text, which is where the panel
        /// puts its success and refusal messages.
        /// </summary>
        private string Say(string action, string form) { return Site.Content(Run(action, "", form)); }
        /// <summary>
        /// The cast throws InvalidCastException when the result is not a redirect, so call it only
        /// where a redirect is expected.
        /// </summary>
        private static string To(ActionResult r) { return (string)((RedirectToRouteResult)r).RouteValues["action"]; }
        /// <summary>
        /// The model must be an IList&lt;T&gt;; ToArray lets assertions compare it by position.
        /// </summary>
        private static T[] Of<T>(ActionResult r) { return Site.Model<IList<T>>(r).ToArray(); }
        private static string Read(string path) { return File.ReadAllText(Site.Root + path); }

        /// <summary>
        /// The login account is who followed by a fixed mail domain, matching the mail that
        /// site.NewUser gives its users.
        /// </summary>
        private string Login(string who, string pwd, string code = null)
        {
            // When code is null a fresh captcha from site.Captcha is sent; passing an earlier
            // value replays a captcha that was already used.
            ActionResult r = site.Run("Account", "checkAdminLogin", "", "userAc=" + who + "@mail.test&userPwd=" + pwd + "&userYZM=" + (code ?? site.Captcha()));
            // Refusals come back as ContentResult text and success as a redirect, so the result is
            // either the message or the action name, for example ilynn.
            return r is ContentResult ? Site.Content(r) : To(r);
        }

        [Fact]
        public void OnlyAnAdminLogsInToThePanel()
        {
            site.NewUser("boss", "pw", 1);
            // Adds a second user type named 编辑; the next user is created with type 2, and the
            // refusal text below names that type.
            Site.Dal<IuserType>().insert(new userType { TypeName = "编辑" });
            site.NewUser("ed", "pw", 2);
            Assert.Contains("'编辑不允许登录", Login("ed", "pw"));
            // One captcha value is reused for two tries. The wrong-password try gets the
            // credential error, and the correct-password retry then gets the captcha error, so a
            // captcha value passes only once.
            string used = site.Captcha();
            Assert.Contains("用户名或密码错误", Login("boss", "bad", used));
            Assert.Contains("验证码错误", Login("boss", "pw", used));
            // A blank password is refused as incomplete input before credentials are checked.
            Assert.Contains("输入数据不完整", Login("boss", ""));
            // No admin has logged in yet, so the panel action refuses with HttpUnauthorizedResult.
            Assert.IsType<HttpUnauthorizedResult>(Run("ilynn"));
            // An admin with a long user name must log in too; the next line expects the redirect
            // to ilynn.
            site.NewUser("the-chief-of-the-wallpaper-site", "pw", 1);
            Assert.Equal("ilynn", Login("the-chief-of-the-wallpaper-site", "pw"));
            Assert.Equal("ilynn", Login("boss", "pw"));
            Assert.IsType<ViewResult>(Run("ilynn"));
            // getLoginName reports boss, the user of the last successful login.
            Assert.Equal("boss", Site.Data(site.Run("Account", "getLoginName"), "loginName"));
        }

        [Fact]
        public void AdminChangesOwnPassword()
        {
            int id = Admin();
            // Checks run in this order: a mismatched new password first, then a wrong old
            // password, then a missing field.
            Assert.Contains("两次新密码不一致", Say("exUpdatePwd", "oldpwd=pw&newpwd=a&newpwd2=b"));
            Assert.Contains("旧密码错误", Say("exUpdatePwd", "oldpwd=bad&newpwd=a&newpwd2=a"));
            Assert.Contains("数据不完整", Say("exUpdatePwd", "oldpwd=pw&newpwd=a"));
            Assert.Contains("成功", Say("exUpdatePwd", "oldpwd=pw&newpwd=a&newpwd2=a"));
            // After success the stored password equals H.MD5 of the new one, not the plain text.
            Assert.Equal(H.MD5("a"), Site.Dal<IuserInfo>().getById(id).userPassword);
        }

        [Fact]
        public void AdminManagesCategories()
        {
            Admin();
            // Adds categories c1, c2 and c3 with English names e1, e2 and e3, which become ids 1
            // to 3 here.
            for (int i = 1; i <= 3; i++) Run("exAddCategory", "", "categoryName=c" + i + "&categoryEname=e" + i);
            Assert.Equal("e1", Site.Model<articleCategory>(Run("editCategory", "Id=1")).categoryEname);
            // The form value is percent-encoded UTF-8 and reads back as 风 in the list below.
            Run("exEditCategory", "", "Id=1&categoryName=%E9%A3%8E&categoryEname=fj");
            // manageCategory lists newest first, so the renamed category 1 comes last.
            Assert.Equal(new[] { "c3", "c2", "风" }, Of<articleCategory>(Run("manageCategory")).Select(c => c.categoryName));
            Run("delCategory", "Id=3");
            // The list delete parses each comma-separated id. Here x fails and 1 and 2 are
            // removed, so the message counts one failure; with 3 already gone the table ends
            // empty.
            Assert.Contains("有1项删除失败", Site.Content(Run("delCategoryList", "Id=1,x,2")));
            Assert.Empty(Site.Dal<IarticleCategory>().getAll());
        }

        [Fact]
        public void AdminManagesArticles()
        {
            Admin();
            site.NewUser("ann", "pw");
            // Adds 13 articles. isShow is sent twice, true then false, and the edit form below
            // reads back true.
            for (int i = 0; i < 13; i++)
                Run("exAddArticle", "", "articleTitle=t" + i + "&articleAuthorName=ann&articleCategoryId=1&articleThumbnails=/a&isShow=true&isShow=false");
            // The title filter t1 matches t1, t10, t11 and t12, listed newest first.
            Assert.Equal(new[] { "t12", "t11", "t10", "t1" }, Of<article>(Run("manageArticle", "title=t1")).Select(x => x.articleTitle));
            // The pager link keeps the title filter in its query string.
            Assert.Contains("?title=t&page=1", (string)Site.Data(Run("articlePager", "title=t"), "pager"));
            articleModel m = Site.Model<articleModel>(Run("editArticle", "Id=2"));
            Assert.Equal(new object[] { "ann", true, 1 }, new object[] { m.articleAuthorName, m.isShow, m.articleCategoryId });
            // The update form omits author and isShow, so both come back as 0. isTop=true is
            // stored as 1.
            Run("exUpdateArticle", "", "Id=2&articleTitle=new&articleThumbnails=/b&isTop=true");
            article a = Site.Dal<Iarticle>().getById(2);
            Assert.Equal(new object[] { "new", 0, 0, 1 }, new object[] { a.articleTitle, a.articleAuthorId, a.isShow, a.isTop });
            Run("delArticle", "Id=1");
            Run("delArticleList", "Id=2,3");
            // 13 added minus 3 deleted leaves 10.
            Assert.Equal(10, Site.Dal<Iarticle>().getCount(""));
            Run("exAddArticle", "", "articleTitle=plain&articleText=no+image");
            // An article posted without articleThumbnails is stored with an empty string, not
            // null.
            Assert.Equal("", Site.Dal<Iarticle>().getAll(0, 1, "plain")[0].articleThumbnails);
        }

        [Fact]
        public void AdminManagesComments()
        {
            Admin();
            Icomments dal = Site.Dal<Icomments>();
            // Inserts 13 comments straight through the DAL; the manage page then shows 12, one
            // page's worth.
            for (int i = 0; i < 13; i++) dal.insert(new comments { commentText = "c" + i });
            Assert.Equal(12, Of<comments>(Run("manageComment")).Length);
            // A pager built for page=0 links to page=1.
            Assert.Contains("?page=1", (string)Site.Data(Run("commentsPager", "page=0"), "pager"));
            // commentSH changes comment 5. Afterwards the DAL list whose last argument is 1 holds
            // only that comment.
            Run("commentSH", "Id=5");
            Assert.Equal(5, dal.getAll(0, 20, 0, 1).Single().Id);
            Run("delComment", "Id=1");
            Run("delComments", "Id=2,3");
            // 13 inserted minus 3 deleted leaves 10.
            Assert.Equal(10, dal.getCount());
        }

        [Fact]
        public void AdminManagesUsers()
        {
            Admin();
            Run("exAddUser", "", "userName=amy&userMail=a@b&userPassword=p1&userSex=1");
            // With amy, the 11 users made here and the admin, there are 13 users.
            for (int i = 0; i < 11; i++) site.NewUser("u" + i, "pw");
            // Filtering on the name part am must match amy alone.
            int id = Of<userInfo>(Run("manageUser", "userName=am")).Single().Id;
            // An empty userName is still written into the pager link.
            Assert.Contains("?userName=&page=1", (string)Site.Data(Run("userPager", "userName="), "pager"));
            userInfo u = Site.Model<userInfo>(Run("editUser", "Id=" + id));
            // The password typed into the add form is stored as its H.MD5 hash.
            Assert.Equal(new object[] { H.MD5("p1"), 1 }, new object[] { u.userPassword, u.userSex });
            IuserInfo dal = Site.Dal<IuserInfo>();
            // An empty userPassword on update keeps the old hash instead of storing a blank.
            Run("exUpdateUser", "", "Id=" + id + "&userName=amy2&userPassword=");
            Assert.Equal(H.MD5("p1"), dal.getById(id).userPassword);
            Run("delUser", "Id=" + id);
            Run("delUserList", "Id=3,4");
            // 13 users minus the 3 deleted leaves 10.
            Assert.Equal(10, dal.getCount(""));
        }

        /// <summary>
        /// Runs a generic create, update, read and delete on the admin actions named with suffix e.
        /// id picks the row to edit and delete, and kept is the row count the manage list must
        /// still show.
        /// </summary>
        private void Crud(string e, string fields, int id, int kept)
        {
            // Adds the same row twice, so id and the id after it can both be deleted below.
            for (int i = 0; i < 2; i++) Run("exAdd" + e, "", fields);
            // Puts a 2 in front of every value. For example, pageTitle=t&pageContent=c becomes
            // pageTitle=2t&pageContent=2c with the Id pair placed first.
            string edit = "Id=" + id + "&" + fields.Replace("=", "=2");
            Run("exUpdate" + e, "", edit);
            object m = Site.Model<object>(Run("edit" + e, "Id=" + id));
            // Checks every pair of the update form, Id included, against the property of the same
            // name on the edit model, compared as strings.
            foreach (string[] kv in edit.Split('&').Select(x => x.Split('=')))
                Assert.Equal(kv[1], m.GetType().GetProperty(kv[0]).GetValue(m, null).ToString());
            Run("del" + e, "Id=" + id);
            // UserType gets no list delete here, so for it only the single row id is removed.
            if (e != "UserType") Run("del" + e + "List", "Id=" + (id + 1));
            Assert.Equal(kept, Site.Model<System.Collections.IList>(Run("manage" + e)).Count);
        }

        [Fact]
        public void AdminManagesPagesLinksNavsAndUserTypes()
        {
            Admin();
            // The kept counts include any rows that exist before the two added here.
            Crud("Page", "pageTitle=t&pageContent=c", 9, 5);
            Crud("Link", "linkName=n&linkUrl=/u", 1, 0);
            Crud("Nav", "navName=n&navUrl=/u", 1, 0);
            Crud("UserType", "TypeName=t", 2, 2);
        }

        [Fact]
        public void SiteSettingsNeedSixFieldsAndFeedHome()
        {
            Admin();
            string info = "siteName=n&siteTitle=t&siteKeywords=k&siteDesption=d&siteCopyRight=c&siteUrl=u";
            // Blanks one field at a time by setting it to a plus sign, which form decoding turns
            // into a space. Every such attempt must be refused.
            foreach (string f in info.Split('&'))
                Assert.Contains("请将信息填写完整", Say("updateSetSiteInfo", info.Replace(f, f.Split('=')[0] + "=+")));
            Assert.Contains("更新成功", Say("updateSetSiteInfo", info));
            Assert.Equal("n", Site.Model<siteInfo>(Run("setSiteInfo")).siteName);
            // Saved settings feed the home page: the title directly, and keywords and description
            // inside the strings checked next.
            ActionResult home = site.Run("Home", "Index");
            Assert.Equal("t", Site.Data(home, "Title"));
            Assert.Contains("\"k\"", (string)Site.Data(home, "keyWords"));
            Assert.Contains("\"d\"", (string)Site.Data(home, "KeyDesption"));
            Assert.Equal("c", Site.Data(site.Run("Home", "getFooter"), "foot"));
        }

        [Fact]
        public void SitemapAndRssAreWritten()
        {
            Admin();
            // The category English name fj becomes the first path part of the article links in the
            // sitemap.
            Site.Dal<IarticleCategory>().Insert(new articleCategory { categoryName = "风景", categoryEname = "fj" });
            Site.Dal<Iarticle>().insert(new article { articleTitle = "晚霞", articleFrom = "fj", isShow = 1, articleText = "x" });
            Assert.Contains("/sitemap/index.html", (string)Site.Data(Run("createSitemap"), "msg"));
            // Article 1 is linked as /fj/1.html, built from its articleFrom and its id.
            Assert.Contains("<a href=\"/fj/1.html\">晚霞</a>", Read("/sitemap/0.html"));
            Assert.Contains("/fj/1.html</loc>", Read("/sitemap/0.xml"));
            Assert.Contains("<a href=\"/fj/\">风景</a>", Read("/sitemap/index.html"));
            // The action name crateRss is used as it stands; its message names the feed file it
            // wrote.
            Assert.Contains("/Feed/Rss.xml", (string)Site.Data(Run("crateRss"), "msg"));
            Assert.Contains("<title>晚霞</title>", Read("/Feed/Rss.xml"));
        }

        [Fact]
        public void TagListDeletesTagsAndClearsCache()
        {
            Admin();
            // articleSummary holds comma-separated tags; sea appears in two rows but must be
            // listed once.
            Site.Dal<Iarticle>().insert(new article { articleSummary = "sky,sea" });
            Site.Dal<Iarticle>().insert(new article { articleSummary = "sea" });
            // Running getTags first fills HttpRuntime.Cache, including the tagsTime entry that
            // tagList shows as cacheTime.
            site.Run("Home", "getTags");
            ActionResult r = Run("tagList");
            Assert.Equal(HttpRuntime.Cache["tagsTime"], Site.Data(r, "cacheTime"));
            // Tags come back distinct and in alphabetical order.
            Assert.Equal(new[] { "sea", "sky" }, Of<tag>(r).Select(t => t.tagText));
            Run("delTag", "tag=sea");
            Assert.Equal(new[] { "sky" }, Of<tag>(Run("tagList")).Select(t => t.tagText));
            Run("clearCache");
            // After clearCache, tagList shows the placeholder text instead of a time.
            Assert.Equal("更新中...", Site.Data(Run("tagList"), "cacheTime"));
        }
    }
}
