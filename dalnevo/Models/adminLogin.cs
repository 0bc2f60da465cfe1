/*
 * Holds the three fields of an admin sign-in form; MVC model binding fills the properties, and the
 * Required attributes mark the model state invalid when any of them is missing or empty.
 */
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace dalnevo.Models
{
    public class adminLogin
    {
        private string _userAc;
        private string _userPwd;
        private string _userYZM;
        [Required]
        public string userAc
        {
            get { return _userAc; }
            set { _userAc = value; }
        }
         [Required]
        public string userPwd
        {
            get { return _userPwd; }
            set { _userPwd = value; }
        }
         [Required]
        public string userYZM
        {
            get { return _userYZM; }
            set { _userYZM = value; }
        }
    }
}
