/*
 * Lists, counts, adds, deletes and approves article comments through DbHelper.
 */
using System;
using System.Collections.Generic;
using Model;

namespace sqlService
{
    /// <summary>Article comments in the comments table.</summary>
    public class commentsDAL : IService.Icomments
    {
        public IList<comments> getAll(int page, int pageSize, int articleId, int show)
        {
            // An articleId of 0 lists comments on every article. A show of 1 limits the list to
            // approved comments, and any other value returns all of them. Pages count from zero.
            return DbHelper.Query<comments>("SELECT * FROM comments WHERE (@p0=0 OR commentAId=@p0) AND (@p1<>1 OR commentShow=1) ORDER BY Id DESC LIMIT " + pageSize + " OFFSET " + page * pageSize, articleId, show);
        }

        /// <summary>
        /// Counts every comment, whatever its article or approval state.
        /// </summary>
        public int getCount() { return Convert.ToInt32(DbHelper.Scalar("SELECT COUNT(*) FROM comments")); }
        public int insert(comments o) { return DbHelper.Insert("comments", o); }
        public int del(int Id) { return DbHelper.Execute("DELETE FROM comments WHERE Id=@p0", Id); }
        /// <summary>
        /// Setting commentShow to 1 makes the comment appear in getAll calls that pass a show of 1.
        /// </summary>
        public int commentSH(int Id) { return DbHelper.Execute("UPDATE comments SET commentShow=1 WHERE Id=@p0", Id); }
    }
}
