using Model;

namespace sqlService
{
    /// <summary>Navigation links in the siteNav table.</summary>
    public class siteNavDAL : TableDAL<siteNav>, IService.IsiteNav
    {
    }
}
