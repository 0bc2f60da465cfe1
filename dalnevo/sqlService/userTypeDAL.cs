using Model;

namespace sqlService
{
    /// <summary>User types in the userType table.</summary>
    public class userTypeDAL : TableDAL<userType>, IService.IuserType
    {
    }
}
