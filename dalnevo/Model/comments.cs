/*
 * Carries one comment as the Icomments store passes it. commentShow and commentType are ints, and
 * commentTime is a string.
 */
namespace Model
{
    public class comments
    {
        public int Id { get; set; }
        public int commentAId { get; set; }
        public string commentFrom { get; set; }
        public string commentIP { get; set; }
        public int commentShow { get; set; }
        public string commentText { get; set; }
        public string commentTime { get; set; }
        public int commentType { get; set; }
    }
}
