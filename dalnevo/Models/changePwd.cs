/*
 * Carries a password-change form with the old password and the new one entered twice. Each is
 * Required, so a blank field makes the model state invalid; no attribute here compares newpwd with
 * newpwd2.
 */
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace dalnevo.Models
{
    public class changePwd
    {
        private string _oldpwd;
        private string _newpwd;
        private string _newpwd2;
        [Required]
        public string oldpwd
        {
            get { return _oldpwd; }
            set { _oldpwd = value; }
        }
            [Required]
        public string newpwd
        {
            get { return _newpwd; }
            set { _newpwd = value; }
        }
            [Required]
        public string newpwd2
        {
            get { return _newpwd2; }
            set { _newpwd2 = value; }
        }
    }
}
