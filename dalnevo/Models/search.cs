/*
 * One [Required] field, kw; an empty kw fails model validation.
 */
using System.ComponentModel.DataAnnotations;

namespace dalnevo.Models
{
    public class search
    {
        [Required]
        public string kw { get; set; }
    }
}
