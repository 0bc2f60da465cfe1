using Model;

namespace sqlService
{
    /// <summary>Info pages in the infoPage table.</summary>
    public class infoPageDAL : TableDAL<infoPage>, IService.IinfoPage
    {
    }
}
