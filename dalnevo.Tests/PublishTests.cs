/*
 * Covers posting wallpapers by members: collecting a remote image, the publish form and post, the
 * thumbnail handler, the pending preview page and cropping. Img writes a blank PNG of a given size
 * under Site.Root and returns its site path, and SizeOf reads an image's size back. Post logs in a
 * new member and posts an article titled Snow with that image. Tests then check sizes, stored
 * fields and refusals.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using System.Web.Mvc;
using IService;
using Model;
using Xunit;

namespace dalnevo.Tests
{
    public class PublishTests
    {
        private readonly Site site = new Site();

        /// <summary>
        /// Creates the parent directories first, so any path below Site.Root can be used.
        /// </summary>
        private static string Img(string path, int w, int h)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Site.Root + path));
            using (Bitmap b = new Bitmap(w, h)) b.Save(Site.Root + path, ImageFormat.Png);
            return path;
        }

        private static Size SizeOf(string path)
        {
            // Disposing the image releases the file, which Image.FromFile keeps locked until then;
            // CropIsMadeOnce deletes a file after reading its size.
            using (Image i = Image.FromFile(Site.Root + path)) return i.Size;
        }

        /// <summary>
        /// Every call makes a new user named poster; the article is found again by its title Snow.
        /// </summary>
        private int Post(string img)
        {
            site.LogIn(site.NewUser("poster", "pw"));
            // The description uses a full-width comma; the stored summary comes back as a,b.
            ActionResult r = site.Run("Article", "rPost", "", "c_Title=Snow&c_desption=a，b&c_keywords=1&c_Img=" + HttpUtility.UrlEncode(img) + "&c_alldes=cold");
            Assert.Contains("文章发布成功", Site.Content(r));
            return Site.Dal<Iarticle>().getAll(0, 1, "Snow")[0].Id;
        }

        [Fact]
        public void CollectSavesTheImageAndOpensPublish()
        {
            string from = "img=" + HttpUtility.UrlEncode("http://127.0.0.1:8092/figure/1.jpg");
            // Collect and publish both refuse visitors: collect redirects to Login and pub answers
            // with a prompt.
            Assert.Equal("Login", ((RedirectToRouteResult)site.Run("Home", "collect", from)).RouteValues["action"]);
            Assert.Contains("请先登录", Site.Content(site.Run("Article", "pub", "img=/upload/a.jpg")));
            Site.Dal<IarticleCategory>().Insert(new articleCategory { categoryName = "风景" });
            site.LogIn(site.NewUser("m", "pw"));
            Img("/src/far.png", 640, 480);
            // A file URI pointing into the site root is refused with HttpNotFoundResult.
            Assert.IsType<HttpNotFoundResult>(site.Run("Home", "collect", "img=" + HttpUtility.UrlEncode(new Uri(Site.Root + "/src/far.png").AbsoluteUri)));
            var web = QqStub.Program.Start("http://127.0.0.1:8092/");
            try
            {
                var r = (RedirectToRouteResult)site.Run("Home", "collect", from);
                string img = (string)r.RouteValues["img"];
                Assert.Equal("pub", r.RouteValues["action"]);
                // The collected image is saved under a folder named after today's date as
                // yyyyMMdd.
                Assert.StartsWith("/upload/" + DateTime.Now.ToString("yyyyMMdd") + "/", img);
                Assert.Equal(new Size(100, 100), SizeOf(img));
                // An image URL ending in .aspx is still saved with a .jpg extension.
                Assert.EndsWith(".jpg", (string)((RedirectToRouteResult)site.Run("Home", "collect", "img=http://127.0.0.1:8092/figure/1.aspx")).RouteValues["img"]);

                ActionResult pub = site.Run("Article", "pub", "img=" + img);
                Assert.Equal(img, Site.Data(pub, "img"));
                Assert.Contains((List<SelectListItem>)Site.Data(pub, "type2"), i => i.Text == "风景");
                // The publish form turns an image that is not a site path into 0.
                Assert.Equal("0", Site.Data(site.Run("Article", "pub", "img=http://x/a.png"), "img"));
            }
            finally { web.Stop(); }
        }

        [Fact]
        public void PublishSavesPendingArticleWithThumbnail()
        {
            int id = Post(Img("/upload/t/p.png", 1000, 800));
            article a = Site.Dal<Iarticle>().getById(id);
            Assert.Equal(0, a.isShow);
            Assert.Equal("a,b", a.articleSummary);
            // The 1000 by 800 upload gives a 500 by 400 thumbnail, half each side.
            Assert.Equal(new Size(500, 400), SizeOf(a.articleThumbnails));
            // A quote in an image path is escaped as &quot; in both href and src.
            string content = Site.Content(site.Run("Article", "setContent", "pType=2&dess2=d$s,h,w$&imgs2=" + HttpUtility.UrlEncode("/a\"b.png$s,h,w$")));
            Assert.Contains("href=\"/a&quot;b.png\"", content);
            Assert.Contains("src=\"/a&quot;b.png\"", content);
            // With pType=0 and two images joined by the field markers, the content still includes
            // the second image.
            content = Site.Content(site.Run("Article", "setContent", "pType=0&dess2=a&imgs2=" + HttpUtility.UrlEncode("/a.png$s,h,w$/b.png$s,h,w$")));
            Assert.Contains("src=\"/b.png\"", content);
        }

        [Fact]
        public void PublishRefusesStrangersAndMissingImages()
        {
            // A visitor posting is redirected to Account Login.
            var r = (RedirectToRouteResult)site.Run("Article", "rPost", "", "c_Title=x");
            Assert.Equal("Account", r.RouteValues["controller"]);
            Assert.Equal("Login", r.RouteValues["action"]);
            int other = site.NewUser("other", "pw");
            site.LogIn(site.NewUser("p", "pw"));
            // Posting an image path that has no file is refused.
            Assert.Contains("出错", Site.Content(site.Run("Article", "rPost", "", "c_Title=Gone&c_desption=a&c_keywords=1&c_Img=/upload/none.png")));
            // The like call makes the site set a cookie whose name ends with the other user's id;
            // its value is tried as a user id next.
            site.Run("Home", "setSate", "Id=" + other);
            string img = Img("/upload/t/o.png", 10, 10);
            // Neither the bare id nor that cookie value works as the userId cookie; every forged
            // post is refused and nothing is saved.
            foreach (string forged in new[] { other.ToString(), site.cookies["127.0.0.1To" + other] })
            {
                site.cookies["userId"] = forged;
                Assert.Contains("出错", Site.Content(site.Run("Article", "rPost", "", "c_Title=Gone&c_desption=a&c_keywords=1&c_alldes=&c_Img=" + img)));
            }
            Assert.Empty(Site.Dal<Iarticle>().getAll(0, 9, "Gone"));
        }

        [Fact]
        public void PendingPageShowsArticleToMembersOnly()
        {
            // Showing the pending article to its author counts a visit, so hits rise by 1.
            int id = Post(Img("/upload/t/s.png", 300, 200));
            int hits = Site.Dal<Iarticle>().getById(id).Hits;
            Assert.Equal("Snow", Site.Model<article>(site.Run("Article", "show", "Id=" + id)).articleTitle);
            Assert.Equal(hits + 1, Site.Dal<Iarticle>().getById(id).Hits);
            Assert.IsType<HttpNotFoundResult>(site.Run("Article", "show", "Id=999"));
            // With no user, the preview page redirects to Login.
            site.User = null;
            Assert.Equal("Login", ((RedirectToRouteResult)site.Run("Article", "show", "Id=" + id)).RouteValues["action"]);
        }

        [Fact]
        public void HandlerThumbnailsUploadsOnly()
        {
            var h = new dalnevo.ashx.getThumbnai();
            // The handler answers with the new thumbnail's path; 400 by 100 becomes 200 by 50.
            string path = site.Handle(h, "/ashx/getThumbnai.ashx", "img=" + Img("/upload/t/h.png", 400, 100));
            Assert.Equal(new Size(200, 50), SizeOf(path));
            Img("/App_Data/h.png", 400, 100);
            // A path outside /upload, including one climbing out of it with .., gets back just
            // img.
            foreach (string bad in new[] { "/App_Data/h.png", "/upload/../App_Data/h.png" })
                Assert.Equal("img", site.Handle(h, "/ashx/getThumbnai.ashx", "img=" + bad));
        }

        [Fact]
        public void CropIsMadeOnce()
        {
            int id = Post(Img("/upload/t/c.png", 400, 300));
            ActionResult r = site.Run("Article", "imgCut", "Id=" + id + "&w=100&h=100");
            string rv = (string)Site.Data(r, "rv");
            // The crop is written next to the source with the size added to the name.
            Assert.Equal("/upload/t/c100x100.png", rv);
            Assert.Equal(new Size(100, 100), SizeOf(rv));
            // The source is deleted before the next call, so that call can only succeed by
            // returning the crop already on disk; w=0100 is read as 100.
            File.Delete(Site.Root + "/upload/t/c.png");
            Assert.Equal(rv, Site.Data(site.Run("Article", "imgCut", "Id=" + id + "&w=0100&h=100"), "rv"));
            // A width that is not a number, a zero width, and a height that would put a path into
            // the file name are each refused with HttpNotFoundResult.
            foreach (string bad in new[] { "w=x&h=1", "w=0&h=1", "w=1&h=%2F..%2F1" })
                Assert.IsType<HttpNotFoundResult>(site.Run("Article", "imgCut", "Id=" + id + "&" + bad));
            Assert.IsType<HttpNotFoundResult>(site.Run("Article", "imgCut", "Id=999&w=1&h=1"));
        }
    }
}
