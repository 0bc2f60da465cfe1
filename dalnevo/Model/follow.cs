/*
 * Carries one follow record per userId, with myFollow and followMe kept as strings.
 */
namespace Model
{
    public class follow
    {
        public int Id { get; set; }
        public int userId { get; set; }
        public string myFollow { get; set; }
        public string followMe { get; set; }
    }
}
