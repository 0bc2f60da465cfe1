/*
 * Carries one category: its Id, categoryName, the categoryEname that IarticleCategory.getByName
 * looks up, and categoryTitle, categoryKeyowrds and categoryDesption strings.
 */
namespace Model
{
    public class articleCategory
    {
        public int Id { get; set; }
        public string categoryName { get; set; }
        public string categoryEname { get; set; }
        public string categoryTitle { get; set; }
        public string categoryKeyowrds { get; set; }
        public string categoryDesption { get; set; }
    }
}
