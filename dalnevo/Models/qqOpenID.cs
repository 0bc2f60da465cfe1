/*
 * Holds one string, openid, with no validation attributes.
 */
namespace dalnevo.Models
{
    public class qqOpenID
    {
        public string openid { get; set; }
    }
}
