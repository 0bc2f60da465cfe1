/*
 * Login form input: UserAc, userPassword and yzm are each [Required], so model validation fails
 * when any of them is null or empty.
 */
using System.ComponentModel.DataAnnotations;

namespace dalnevo.Models
{
    public class Logon
    {
        [Required]
        public string UserAc { get; set; }
        [Required]
        public string userPassword { get; set; }
        [Required]
        public string yzm { get; set; }
    }
}
