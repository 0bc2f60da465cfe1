/*
 * Checks the order of home and category listings. List resolves a path with site.Route and passes
 * the route's query and qType to Home.Index. It then runs the getList child action with the
 * category id and list kind that Index left in its view data, and returns the titles in the order
 * shown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using IService;
using Model;
using Xunit;

namespace dalnevo.Tests
{
    public class BrowsingTests
    {
        private readonly Site site = new Site();

        /// <summary>
        /// Every row gets the same createTime, so the newest-first orders below follow insertion
        /// order.
        /// </summary>
        private int Add(string title, int categoryId, int hits, int isShow = 1)
        {
            return Site.Dal<Iarticle>().insert(new article { articleTitle = title, articleSummary = "", articleCategoryId = categoryId, Hits = hits, isShow = isShow, createTime = "2026-12-01 00:00:00" });
        }

        private string[] List(string path)
        {
            var route = site.Route(path);
            Assert.Equal("Index", route["action"]);
            // Index has to be a ViewResult; its view data supplies cId and qType, which the child
            // call needs.
            ActionResult index = site.Run("Home", "Index", "query=" + route["query"] + "&qType=" + route["qType"]);
            Assert.IsType<ViewResult>(index);
            ActionResult list = site.Run("Home", "getList", "Id=" + Site.Data(index, "cId") + "&page=0&qType=" + Site.Data(index, "qType"), child: true);
            return Site.Model<IList<article>>(list).Select(a => a.articleTitle).ToArray();
        }

        [Fact]
        public void HomeListsRecommendedHotAndNewInOrder()
        {
            int cid = Site.Dal<IarticleCategory>().Insert(new articleCategory { categoryName = "风景", categoryEname = "fengjing", categoryTitle = "风景壁纸" });
            Add("old-popular", 1, 900);
            Add("quiet", 1, 10);
            Add("new-liked", 1, 300);
            Add("pending", 1, 5000, isShow: 0);
            Add("elsewhere", 2, 1000);

            // Hidden pending is missing from every list. The hot lists sort by hits, for example
            // 1000, 900, 300, 10, and the new lists put the latest insert first.
            Assert.Equal(new[] { "elsewhere", "new-liked", "old-popular" }, List("/"));
            Assert.Equal(new[] { "elsewhere", "old-popular", "new-liked", "quiet" }, List("/hot/"));
            Assert.Equal(new[] { "elsewhere", "new-liked", "quiet", "old-popular" }, List("/new/"));
            // Under fengjing only category 1 rows appear; elsewhere belongs to category 2.
            Assert.Equal(new[] { "new-liked", "old-popular" }, List("/fengjing/"));
            Assert.Equal(new[] { "old-popular", "new-liked", "quiet" }, List("/fengjing/hot"));
            Assert.Equal(new[] { "new-liked", "quiet", "old-popular" }, List("/fengjing/new"));
            // A query with a trailing percent-encoded less-than sign and quote still yields a
            // plain hot link for the category, so the extra characters do not reach the link.
            Assert.Contains("href=\"/fengjing/hot\"", (string)Site.Data(site.Run("Home", "Index", "query=fengjing%3C+%22x"), "queryStr"));
        }

        [Fact]
        public void UnknownCategoryIsNotFound()
        {
            // A query naming no known category gives HttpNotFoundResult rather than an empty page.
            Assert.IsType<HttpNotFoundResult>(site.Run("Home", "Index", "query=nope"));
        }
    }
}
