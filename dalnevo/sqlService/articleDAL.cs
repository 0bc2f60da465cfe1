/*
 * Queries and updates the article table through DbHelper. The list and count methods share the
 * WHERE fragments ListWhere and TagWhere, so a page of rows and its total are filtered the same
 * way. Order and Page append sorting and LIMIT/OFFSET paging. articleSummary holds a
 * comma-separated tag list, which getBytag, getTags and delTags read and rewrite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model;

namespace sqlService
{
    /// <summary>Articles (wallpapers) in the article table.</summary>
    public class articleDAL : IService.Iarticle
    {
        /// <summary>
        /// A category or author of 0 turns that filter off, while isShow must match exactly. The
        /// placeholders run category, isShow, author, minHits, an order that differs from the
        /// method signatures, so callers reorder their arguments.
        /// </summary>
        const string ListWhere = " WHERE (@p0=0 OR articleCategoryId=@p0) AND isShow=@p1 AND (@p2=0 OR articleAuthorId=@p2) AND Hits>=@p3";
        /// <summary>
        /// Wrapping both the tag list and the tag in commas matches only whole tags: ",red,sky,"
        /// contains ",sky," but not ",sk,".
        /// </summary>
        const string TagWhere = " WHERE ','||articleSummary||',' LIKE '%,'||@p0||',%' AND Hits>=@p1 AND isShow=@p2";

        /// <summary>
        /// Any value other than "hits" sorts newest first. With "hits", Id breaks ties between
        /// equal hit counts.
        /// </summary>
        static string Order(string order) { return order == "hits" ? " ORDER BY Hits DESC, Id DESC" : " ORDER BY Id DESC"; }
        /// <summary>
        /// Pages count from zero: page 2 with size 20 gives "LIMIT 20 OFFSET 40".
        /// </summary>
        static string Page(int page, int size) { return " LIMIT " + size + " OFFSET " + page * size; }

        public article getById(int Id) { return DbHelper.First<article>("SELECT * FROM article WHERE Id=@p0", Id); }
        public int insert(article o) { return DbHelper.Insert("article", o); }
        public int update(article o) { return DbHelper.Update("article", o); }
        public int del(int Id) { return DbHelper.Execute("DELETE FROM article WHERE Id=@p0", Id); }
        /// <summary>
        /// The increment is done inside SQL, so the count is never read into C# and written back.
        /// </summary>
        public void updateHits(int Id) { DbHelper.Execute("UPDATE article SET Hits=Hits+1 WHERE Id=@p0", Id); }

        public IList<article> getAll(int page, int pageSize, string title)
        {
            // An empty title gives LIKE '%%', which matches every article.
            return DbHelper.Query<article>("SELECT * FROM article WHERE articleTitle LIKE '%'||@p0||'%' ORDER BY Id DESC" + Page(page, pageSize), title);
        }

        public int getCount(string title)
        {
            return Convert.ToInt32(DbHelper.Scalar("SELECT COUNT(*) FROM article WHERE articleTitle LIKE '%'||@p0||'%'", title));
        }

        public IList<article> getPicList(int page, int pageSize, int categoryId, int minHits, int isShow, int authorId, string order)
        {
            // The arguments are reordered here to fit ListWhere's placeholder order.
            return DbHelper.Query<article>("SELECT * FROM article" + ListWhere + Order(order) + Page(page, pageSize), categoryId, isShow, authorId, minHits);
        }

        public IList<article> getTextList(int page, int pageSize, int categoryId, int minHits, int isShow, int authorId, string order)
        {
            // Runs the same query as getPicList.
            return getPicList(page, pageSize, categoryId, minHits, isShow, authorId, order);
        }

        public int getqCount(int categoryId, int isShow, int authorId, int minHits)
        {
            return Convert.ToInt32(DbHelper.Scalar("SELECT COUNT(*) FROM article" + ListWhere, categoryId, isShow, authorId, minHits));
        }

        public IList<article> getBytag(string tag, int page, int pageSize, int minHits, int isShow, string order)
        {
            return DbHelper.Query<article>("SELECT * FROM article" + TagWhere + Order(order) + Page(page, pageSize), tag, minHits, isShow);
        }

        public int getCountByTag(string tag, int minHits)
        {
            // Always counts shown articles only (isShow 1), whereas getBytag takes isShow as an
            // argument.
            return Convert.ToInt32(DbHelper.Scalar("SELECT COUNT(*) FROM article" + TagWhere, tag, minHits, 1));
        }

        public string getTags()
        {
            // Only articleSummary is selected, so the other fields of the mapped objects stay at
            // their defaults. The joined string can repeat a tag that several articles carry.
            return string.Join(",", DbHelper.Query<article>("SELECT articleSummary FROM article WHERE articleSummary<>'' ORDER BY Id DESC").Select(a => a.articleSummary));
        }

        public void delTags(string tag)
        {
            // For each article tagged with tag, removes that tag, ignoring case, and writes the
            // remaining list back, one UPDATE per article.
            foreach (article a in DbHelper.Query<article>("SELECT Id, articleSummary FROM article WHERE ','||articleSummary||',' LIKE '%,'||@p0||',%'", tag))
                DbHelper.Execute("UPDATE article SET articleSummary=@p0 WHERE Id=@p1",
                    string.Join(",", a.articleSummary.Split(',').Where(w => !string.Equals(w, tag, StringComparison.OrdinalIgnoreCase))), a.Id);
        }

        public article getMaxMin(int Id, int categoryId, int prev)
        {
            // prev 1 finds the next higher Id in the same category; any other value finds the next
            // lower one. When there is none, a default article comes back.
            return DbHelper.First<article>(prev == 1
                ? "SELECT * FROM article WHERE Id>@p0 AND articleCategoryId=@p1 AND isShow=1 ORDER BY Id ASC LIMIT 1"
                : "SELECT * FROM article WHERE Id<@p0 AND articleCategoryId=@p1 AND isShow=1 ORDER BY Id DESC LIMIT 1", Id, categoryId);
        }

        public IList<article> getxList(string p1, string p2, string p3, int len, int categoryId, int Id)
        {
            // Returns up to len shown articles in the same category, excluding Id itself, whose
            // titles contain any of the three words. An empty word matches every title.
            return DbHelper.Query<article>("SELECT * FROM article WHERE isShow=1 AND articleCategoryId=@p0 AND Id<>@p1 AND (articleTitle LIKE '%'||@p2||'%' OR articleTitle LIKE '%'||@p3||'%' OR articleTitle LIKE '%'||@p4||'%') ORDER BY Id DESC LIMIT " + len,
                categoryId, Id, p1, p2, p3);
        }

        public IList<article> getHotListOnDays(int count, int days, int x, int categoryId)
        {
            // The cutoff is compared as "yyyy-MM-dd HH:mm:ss" text, so it only works against
            // createTime values stored in that same format.
            return DbHelper.Query<article>("SELECT * FROM article WHERE isShow=1 AND (@p0=0 OR articleCategoryId=@p0) AND createTime>=@p1 ORDER BY Hits DESC, Id DESC LIMIT " + count,
                categoryId, DateTime.Now.AddDays(-days).ToString("yyyy-MM-dd HH:mm:ss"));
        }

        public IList<article> getListInAuthor(int count, string authorIds)
        {
            // DbHelper.Ids reduces authorIds to a list of integers before it goes into IN.
            return DbHelper.Query<article>("SELECT * FROM article WHERE articleAuthorId IN (" + DbHelper.Ids(authorIds) + ") ORDER BY Id DESC LIMIT " + count);
        }

        public int getHitCount(int userId)
        {
            // SUM over no rows is NULL, so IFNULL gives 0 for a user with no articles.
            return Convert.ToInt32(DbHelper.Scalar("SELECT IFNULL(SUM(Hits),0) FROM article WHERE articleAuthorId=@p0", userId));
        }

        public int getLikeCount(int userId)
        {
            // Totals the states column over the user's articles, with 0 when there are none.
            return Convert.ToInt32(DbHelper.Scalar("SELECT IFNULL(SUM(states),0) FROM article WHERE articleAuthorId=@p0", userId));
        }
    }
}
