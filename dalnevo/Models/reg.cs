/*
 * Form input with four [Required] strings; validation fails when userAc, userNetName, userpwd or
 * yzm is null or empty.
 */
using System.ComponentModel.DataAnnotations;

namespace dalnevo.Models
{
    public class reg
    {
        [Required]
        public string userAc { get; set; }
        [Required]
        public string userNetName { get; set; }
        [Required]
        public string userpwd { get; set; }
        [Required]
        public string yzm { get; set; }
    }
}
