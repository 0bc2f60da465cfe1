/*
 * Carries one siteInfo record: its Id and six strings, siteName, siteTitle, siteKeywords,
 * siteDesption, siteCopyRight and siteUrl.
 */
namespace Model
{
    public class siteInfo
    {
        public int Id { get; set; }
        public string siteName { get; set; }
        public string siteTitle { get; set; }
        public string siteKeywords { get; set; }
        public string siteDesption { get; set; }
        public string siteCopyRight { get; set; }
        public string siteUrl { get; set; }
    }
}
