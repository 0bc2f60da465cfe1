using Model;

namespace sqlService
{
    /// <summary>Site settings in the siteInfo table.</summary>
    public class siteInfoDAL : TableDAL<siteInfo>, IService.IsiteInfo
    {
    }
}
