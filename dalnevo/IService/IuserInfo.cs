/*
 * Declares user lookups by Id, name, open id, and mail with password, a fit check, paging by name,
 * and insert, update and delete. Site.NewUser passes insert a password already hashed with
 * TextHelper.Html.MD5.
 */
using System.Collections.Generic;
using Model;

namespace IService
{
    public interface IuserInfo
    {
        userInfo getById(int Id);
        userInfo getByName(string userName);
        userInfo getByOpenId(string openId);
        userInfo getLoginUser(string userMail, string userPassword);
        int checkFit(string value, int isMail);
        IList<userInfo> getInId(string ids);
        IList<userInfo> getAll(int page, int pageSize, string userName);
        int getCount(string userName);
        int insert(userInfo o);
        int update(userInfo o);
        int del(int Id);
    }
}
