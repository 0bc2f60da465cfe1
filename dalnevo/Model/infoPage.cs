/*
 * Carries one infoPage record: an Id, pageTitle and pageContent.
 */
namespace Model
{
    public class infoPage
    {
        public int Id { get; set; }
        public string pageTitle { get; set; }
        public string pageContent { get; set; }
    }
}
