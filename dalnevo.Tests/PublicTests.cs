/*
 * Checks public pages for visitors and members: tag lists and their pager links, search, the
 * wallpaper page with its side lists, comments, likes, recommendation by staff and the fixed info
 * pages. Add inserts shown articles straight through the DAL with the current time, so order tests
 * depend on insert order and hits. Titles reads the titles of a list model in the order shown.
 * Many calls pass characters such as quotes and less-than signs to check how links and attributes
 * encode them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using IService;
using Model;
using Xunit;

namespace dalnevo.Tests
{
    public class PublicTests
    {
        private readonly Site site = new Site();

        private static int Add(string title, string tags, int hits = 0, int isShow = 1, int cat = 1, int author = 0)
        {
            return Site.Dal<Iarticle>().insert(new article { articleTitle = title, articleSummary = tags, Hits = hits, isShow = isShow, articleCategoryId = cat, articleAuthorId = author, createTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
        }

        private static string[] Titles(ActionResult r)
        {
            return Site.Model<IList<article>>(r).Select(a => a.articleTitle).ToArray();
        }

        [Fact]
        public void TagListsKeepToTheTagAndShownOnes()
        {
            // Tags are matched whole: seaside must not match sea, and the hidden row d must not
            // appear.
            Add("a", "sky,sea", 500);
            Add("b", "sea", 50);
            Add("c", "seaside", 900);
            Add("d", "sea", 900, isShow: 0);
            var route = site.Route("/tag/sea/hot/page/1");
            Assert.Equal("getListBytag", route["action"]);
            // The hot segment of a tag path maps to qType 2.
            Assert.Equal(2, route["qType"]);
            Assert.Equal(new[] { "a" }, Titles(site.Run("Home", "getListBytag", "tag=sea")));
            // With qType=2 the list sorts by hits, 500 then 50. With qType=0 the newer b comes
            // first.
            Assert.Equal(new[] { "a", "b" }, Titles(site.Run("Home", "getListBytag", "tag=sea&qType=2")));
            Assert.Equal(new[] { "b", "a" }, Titles(site.Run("Home", "getListBytag", "tag=sea&qType=0")));
            Assert.Empty(Titles(site.Run("Home", "getListBytag", "tag=sea&qType=0&page=1")));
        }

        [Fact]
        public void TagPagerLinksStayInTheListKind()
        {
            // 21 rows fill more than one page, so the hot pager links to page 1 under the same
            // list kind.
            for (int i = 0; i < 21; i++) Add("p" + i, "sea");
            string pager = (string)Site.Data(site.Run("Home", "pagerTag", "tag=sea&qType=2&page=0"), "pager");
            Assert.Contains("href=\"/tag/sea/hot/page/1\"", pager);
            // With qType=1 the pager is an empty string.
            Assert.Equal("", Site.Data(site.Run("Home", "pagerTag", "tag=sea&qType=1&page=0"), "pager"));
            for (int i = 0; i < 21; i++) Add("q" + i, "a\"b");
            // A quote in the tag is percent-encoded in both the pager link and the list-kind link.
            Assert.Contains("href=\"/tag/a%22b/new/page/1\"", (string)Site.Data(site.Run("Home", "pagerTag", "tag=a%22b&qType=0&page=0"), "pager"));
            Assert.Contains("href=\"/tag/a%22b/hot\"", (string)Site.Data(site.Run("Home", "getListBytag", "tag=a%22b"), "queryStr"));
        }

        [Fact]
        public void SearchFindsTitlesAndRefusesAnEmptyWord()
        {
            Add("blue sea", "");
            Add("red sky", "");
            Assert.Equal(new[] { "blue sea" }, Titles(site.Run("Home", "search", "kw=sea")));
            Assert.Equal(new[] { "red sky" }, Titles(site.Run("Article", "rSearch", "kw=sky")));
            Assert.Contains("alert(", Site.Content(site.Run("Article", "rSearch", "kw=")));
            for (int i = 0; i < 20; i++) Add("sea " + i, "");
            // The keyword is URL-encoded again in the pager link: a space becomes a plus sign, and
            // the less-than sign and quote become percent codes.
            Assert.Contains("href=\"/search?kw=sea%3c+%22x&page=1\"", (string)Site.Data(site.Run("Home", "pagerKw", "page=0&kw=sea%3C+%22x"), "pager"));
        }

        [Fact]
        public void WallpaperPageCountsTheVisitAndLinksAround()
        {
            int cid = Site.Dal<IarticleCategory>().Insert(new articleCategory { categoryName = "风景", categoryEname = "fengjing" });
            int author = site.NewUser("ann", "pw");
            int older = Add("older", "", cat: cid);
            int id = Add("this", "sky,sea,a\"b", 7, cat: cid, author: author);
            int newer = Add("newer", "", cat: cid);
            // A category name, an id and .html route to getArticleById with that id.
            var route = site.Route("/fengjing/" + id + ".html");
            Assert.Equal("getArticleById", route["action"]);
            Assert.Equal(id.ToString(), route["Id"]);

            ActionResult page = site.Run("Home", "getArticleById", "Id=" + id);
            // Opening the page counts one visit: hits go from 7 to 8.
            Assert.Equal(8, Site.Dal<Iarticle>().getById(id).Hits);
            Assert.Contains("href=\"/tag/sky\"", (string)Site.Data(page, "tagLink"));
            // A tag with a quote is percent-encoded in href and HTML-escaped in the link text.
            Assert.Contains("href=\"/tag/a%22b\">#a&quot;b<", (string)Site.Data(page, "tagLink"));
            Assert.Contains("href=\"/fengjing\"", (string)Site.Data(page, "category"));
            Assert.Equal("ann", Site.Model<userInfo>(site.Run("Home", "showUser", "Id=" + author)).userName);
            string sx = (string)Site.Data(site.Run("Home", "getSX", "Id=" + id + "&categoryId=" + cid, child: true), "C");
            // getSX links both neighbours in the category, each under /bizhi/.
            Assert.Contains("/bizhi/" + newer + "\"", sx);
            Assert.Contains("/bizhi/" + older + "\"", sx);
            string q = "Id=" + id + "&categoryId=" + cid;
            // Related articles leave out the current one.
            Assert.Equal(new[] { "newer", "older" }, Titles(site.Run("Home", "relatedRecommend", q + "&articleTitle=x", child: true)));
            // The category hot list includes the current article, first with 7 hits ahead of the
            // two with 0.
            Assert.Equal(new[] { "this", "newer", "older" }, Titles(site.Run("Home", "showArticleHot", q, child: true)));
            // len limits the list; with len=2 only two titles return.
            Assert.Equal(new[] { "this", "newer" }, Titles(site.Run("Home", "getCategoryHot", q + "&len=2")));
            Assert.Equal(new[] { "newer", "older" }, Titles(site.Run("Home", "getCategoryNew", q + "&len=6")));
        }

        [Fact]
        public void MembersCommentAndLinksWaitForApproval()
        {
            int id = Add("this", "");
            string to = "&articeId=" + id + "&urlAddress=/bizhi/" + id;
            // An anonymous comment is refused with 0.
            Assert.Equal("0", Site.Content(site.Run("Home", "addComment", form: "pContent=nice" + to)));
            site.LogIn(site.NewUser("ann", "pw"));
            // Content that is only a space after decoding is refused even for a member.
            Assert.Equal("0", Site.Content(site.Run("Home", "addComment", form: "pContent=+" + to)));
            Assert.Equal("1", Site.Content(site.Run("Home", "addComment", form: "pContent=nice" + to)));
            // A comment naming a domain is accepted with 1 but kept out of the public list below,
            // though both comments are stored for the article.
            Assert.Equal("1", Site.Content(site.Run("Home", "addComment", form: "pContent=see+spam.com" + to)));
            string list = Site.Content(site.Run("Home", "getCommentsList", "Id=" + id));
            Assert.Contains("nice", list);
            Assert.DoesNotContain("spam", list);
            Assert.Equal(2, Site.Dal<Icomments>().getAll(0, 10, id, 0).Count);
        }

        [Fact]
        public void OneLikePerVisitorAndWallpaper()
        {
            int id = Add("this", "");
            int other = Add("other", "");
            Assert.Equal("1", Site.Content(site.Run("Home", "setSate", "Id=" + id)));
            // A second like of the same wallpaper answers -1 and does not change states; a
            // different wallpaper can still be liked.
            Assert.Equal("-1", Site.Content(site.Run("Home", "setSate", "Id=" + id)));
            Assert.Equal("1", Site.Content(site.Run("Home", "setSate", "Id=" + other)));
            Assert.Equal(1, Site.Dal<Iarticle>().getById(id).states);
        }

        [Fact]
        public void OnlyStaffTypesRecommend()
        {
            int id = Add("this", "", 5);
            // Adds a user type besides 1 to show that only type 1 gets the manage flag and can
            // recommend.
            int vip = Site.Dal<IuserType>().insert(new userType { TypeName = "VIP会员" });
            Func<string> tui = () => Site.Content(site.Run("Home", "tui", "Id=" + id));
            Func<object> manage = () => Site.Data(site.Run("Home", "getList", "Id=0&page=0&qType=0", child: true), "isManage");
            Assert.Equal("0", tui());
            site.LogIn(site.NewUser("ann", "pw"));
            Assert.Equal("0", tui());
            site.LogIn(site.NewUser("vip", "pw", vip));
            Assert.Equal(0, manage());
            Assert.Equal("0", tui());
            site.LogIn(site.NewUser("boss", "pw", 1));
            Assert.Equal(1, manage());
            Assert.Equal("1", tui());
            // One recommendation adds 300 hits: 5 becomes 305.
            Assert.Equal(305, Site.Dal<Iarticle>().getById(id).Hits);
        }

        [Fact]
        public void InfoPagesLoadTheirRows()
        {
            // Rewrites info page 5 so the contact page's content can be checked.
            Site.Dal<IinfoPage>().update(new infoPage { Id = 5, pageTitle = "联系我们", pageContent = "<b>mail</b>" });
            string[] actions = { "about", "contact", "copyright", "pubpic", "tool" };
            // The five About actions load info pages 4 to 8 in this order.
            for (int i = 0; i < actions.Length; i++)
                Assert.Equal(4 + i, Site.Model<infoPage>(site.Run("About", actions[i])).Id);
            Assert.Equal("<b>mail</b>", Site.Model<infoPage>(site.Run("About", "contact")).pageContent);
        }
    }
}
