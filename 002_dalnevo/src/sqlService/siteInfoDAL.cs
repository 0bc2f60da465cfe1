using System.Collections.Generic;
using Model;

namespace sqlService
{
    /// <summary>Site settings in the siteInfo table.</summary>
    public class siteInfoDAL : IService.IsiteInfo
    {
        public siteInfo getById(int Id) { return DbHelper.First<siteInfo>("SELECT * FROM siteInfo WHERE Id=@p0", Id); }
        public IList<siteInfo> getAll() { return DbHelper.Query<siteInfo>("SELECT * FROM siteInfo ORDER BY Id"); }
        public int insert(siteInfo o) { return DbHelper.Insert("siteInfo", o); }
        public int update(siteInfo o) { return DbHelper.Update("siteInfo", o); }
    }
}
