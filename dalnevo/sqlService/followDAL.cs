using Model;

namespace sqlService
{
    /// <summary>Follow lists in the follow table, one row per user.</summary>
    public class followDAL : IService.Ifollow
    {
        /// <summary>
        /// Looks up by the owning userId, not by the row's own Id.
        /// </summary>
        public follow getByUserId(int userId) { return DbHelper.First<follow>("SELECT * FROM follow WHERE userId=@p0", userId); }
        public int insert(follow o) { return DbHelper.Insert("follow", o); }
        public int update(follow o) { return DbHelper.Update("follow", o); }
    }
}
