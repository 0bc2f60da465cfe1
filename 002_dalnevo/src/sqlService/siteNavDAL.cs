using System.Collections.Generic;
using Model;

namespace sqlService
{
    /// <summary>Navigation links in the siteNav table.</summary>
    public class siteNavDAL : IService.IsiteNav
    {
        public siteNav getById(int Id) { return DbHelper.First<siteNav>("SELECT * FROM siteNav WHERE Id=@p0", Id); }
        public IList<siteNav> getAll() { return DbHelper.Query<siteNav>("SELECT * FROM siteNav ORDER BY Id"); }
        public int insert(siteNav o) { return DbHelper.Insert("siteNav", o); }
        public int update(siteNav o) { return DbHelper.Update("siteNav", o); }
        public int del(int Id) { return DbHelper.Execute("DELETE FROM siteNav WHERE Id=@p0", Id); }
    }
}
