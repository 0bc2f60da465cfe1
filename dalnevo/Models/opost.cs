/*
 * Form input with four [Required] strings: c_Title, c_desption, c_keywords and c_Img. c_alldes is
 * optional and may be null.
 */
using System.ComponentModel.DataAnnotations;

namespace dalnevo.Models
{
    public class opost
    {
        [Required]
        public string c_Title { get; set; }
        [Required]
        public string c_desption { get; set; }
        [Required]
        public string c_keywords { get; set; }
        [Required]
        public string c_Img { get; set; }
        public string c_alldes { get; set; }
    }
}
