/*
 * Looks up, lists and changes members in the userInfo table through DbHelper. Single-row lookups
 * return a default userInfo when nothing matches.
 */
using System;
using System.Collections.Generic;
using Model;

namespace sqlService
{
    /// <summary>Members in the userInfo table.</summary>
    public class userInfoDAL : IService.IuserInfo
    {
        public userInfo getById(int Id) { return DbHelper.First<userInfo>("SELECT * FROM userInfo WHERE Id=@p0", Id); }
        public userInfo getByName(string userName) { return DbHelper.First<userInfo>("SELECT * FROM userInfo WHERE userName=@p0", userName); }
        /// <summary>
        /// DbHelper stores null values as "", so the userOpenId&lt;&gt;'' test stops an empty
        /// openId from matching members who have none.
        /// </summary>
        public userInfo getByOpenId(string openId) { return DbHelper.First<userInfo>("SELECT * FROM userInfo WHERE userOpenId=@p0 AND userOpenId<>''", openId); }

        public userInfo getLoginUser(string userMail, string userPassword)
        {
            // userMail<>'' likewise stops an empty mail from matching members without one. The
            // password is compared exactly as it is stored.
            return DbHelper.First<userInfo>("SELECT * FROM userInfo WHERE userMail=@p0 AND userPassword=@p1 AND userMail<>''", userMail, userPassword);
        }

        public int checkFit(string value, int isMail)
        {
            // An isMail of 1 checks userMail, and any other value checks userName. The result is
            // how many members already use the value, so 0 means it is free.
            return Convert.ToInt32(DbHelper.Scalar("SELECT COUNT(*) FROM userInfo WHERE " + (isMail == 1 ? "userMail" : "userName") + "=@p0", value));
        }

        /// <summary>
        /// DbHelper.Ids cleans the list; an empty or invalid list becomes IN (0).
        /// </summary>
        public IList<userInfo> getInId(string ids) { return DbHelper.Query<userInfo>("SELECT * FROM userInfo WHERE Id IN (" + DbHelper.Ids(ids) + ") ORDER BY Id DESC"); }

        public IList<userInfo> getAll(int page, int pageSize, string userName)
        {
            // Pages count from zero, and an empty userName lists every member.
            return DbHelper.Query<userInfo>("SELECT * FROM userInfo WHERE userName LIKE '%'||@p0||'%' ORDER BY Id DESC LIMIT " + pageSize + " OFFSET " + page * pageSize, userName);
        }

        public int getCount(string userName) { return Convert.ToInt32(DbHelper.Scalar("SELECT COUNT(*) FROM userInfo WHERE userName LIKE '%'||@p0||'%'", userName)); }
        public int insert(userInfo o) { return DbHelper.Insert("userInfo", o); }
        public int update(userInfo o) { return DbHelper.Update("userInfo", o); }
        public int del(int Id) { return DbHelper.Execute("DELETE FROM userInfo WHERE Id=@p0", Id); }
    }
}
