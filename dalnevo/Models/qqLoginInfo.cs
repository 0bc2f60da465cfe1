/*
 * Three plain strings, nickname, figureurl_2 and gender, with no validation attributes.
 */
namespace dalnevo.Models
{
    public class qqLoginInfo
    {
        public string nickname { get; set; }
        public string figureurl_2 { get; set; }
        public string gender { get; set; }
    }
}
