using System.Collections.Generic;
using Model;

namespace sqlService
{
    /// <summary>Info pages in the infoPage table.</summary>
    public class infoPageDAL : IService.IinfoPage
    {
        public infoPage getById(int Id) { return DbHelper.First<infoPage>("SELECT * FROM infoPage WHERE Id=@p0", Id); }
        public IList<infoPage> getAll() { return DbHelper.Query<infoPage>("SELECT * FROM infoPage ORDER BY Id"); }
        public int insert(infoPage o) { return DbHelper.Insert("infoPage", o); }
        public int update(infoPage o) { return DbHelper.Update("infoPage", o); }
        public int del(int Id) { return DbHelper.Execute("DELETE FROM infoPage WHERE Id=@p0", Id); }
    }
}
