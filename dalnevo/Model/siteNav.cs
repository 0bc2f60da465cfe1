/*
 * Carries one siteNav record: an Id, navName and navUrl.
 */
namespace Model
{
    public class siteNav
    {
        public int Id { get; set; }
        public string navName { get; set; }
        public string navUrl { get; set; }
    }
}
