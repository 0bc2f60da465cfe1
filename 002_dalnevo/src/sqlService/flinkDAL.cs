using System.Collections.Generic;
using Model;

namespace sqlService
{
    /// <summary>Friend links in the flink table.</summary>
    public class flinkDAL : IService.Iflink
    {
        public flink getById(int Id) { return DbHelper.First<flink>("SELECT * FROM flink WHERE Id=@p0", Id); }
        public IList<flink> getAll() { return DbHelper.Query<flink>("SELECT * FROM flink ORDER BY Id"); }
        public int insert(flink o) { return DbHelper.Insert("flink", o); }
        public int update(flink o) { return DbHelper.Update("flink", o); }
        public int del(int Id) { return DbHelper.Execute("DELETE FROM flink WHERE Id=@p0", Id); }
    }
}
