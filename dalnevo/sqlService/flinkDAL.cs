using Model;

namespace sqlService
{
    /// <summary>Friend links in the flink table.</summary>
    public class flinkDAL : TableDAL<flink>, IService.Iflink
    {
    }
}
