/*
 * Carries one flink record: an Id, linkName and linkUrl.
 */
namespace Model
{
    public class flink
    {
        public int Id { get; set; }
        public string linkName { get; set; }
        public string linkUrl { get; set; }
    }
}
