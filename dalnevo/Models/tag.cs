/*
 * Pairs a tag's display text with its link.
 */
namespace dalnevo.Models
{
    public class tag
    {
        public string tagText { get; set; }
        public string tagLink { get; set; }
    }
}
