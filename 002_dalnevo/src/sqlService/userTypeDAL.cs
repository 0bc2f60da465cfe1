using System.Collections.Generic;
using Model;

namespace sqlService
{
    /// <summary>User types in the userType table.</summary>
    public class userTypeDAL : IService.IuserType
    {
        public userType getById(int Id) { return DbHelper.First<userType>("SELECT * FROM userType WHERE Id=@p0", Id); }
        public IList<userType> getAll() { return DbHelper.Query<userType>("SELECT * FROM userType ORDER BY Id"); }
        public int insert(userType o) { return DbHelper.Insert("userType", o); }
        public int update(userType o) { return DbHelper.Update("userType", o); }
        public int del(int Id) { return DbHelper.Execute("DELETE FROM userType WHERE Id=@p0", Id); }
    }
}
