/*
 * Carries one article's fields between the Iarticle store and its callers. isShow, isTop, states
 * and Hits are ints and createTime is a string, unlike articleModel, which names the author and
 * uses bools.
 */
namespace Model
{
    public class article
    {
        public int Id { get; set; }
        public string articleTitle { get; set; }
        public string articleText { get; set; }
        public string articleSummary { get; set; }
        public int articleCategoryId { get; set; }
        public int articleAuthorId { get; set; }
        public string articleFrom { get; set; }
        public string articleThumbnails { get; set; }
        public string createTime { get; set; }
        public int isShow { get; set; }
        public int isTop { get; set; }
        public int states { get; set; }
        public int Hits { get; set; }
    }
}
