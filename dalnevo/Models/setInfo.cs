/*
 * Carries a profile form with userMail, userBrithday, userSex and userQM, each marked Required, so
 * model binding flags a missing or blank string field as invalid.
 */
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace dalnevo.Models
{
    public  class setInfo
    {
        private string _userMail;
        private string _userBrithday;
        private int _userSex;
        private string _userQM;
         [Required]
        public string userMail
        {
            get { return _userMail; }
            set { _userMail = value; }
        }
            /// <summary>
            /// Kept as a string, so this class checks no date format.
            /// </summary>
            [Required]
        public string userBrithday
        {
            get { return _userBrithday; }
            set { _userBrithday = value; }
        }
        /// <summary>
        /// An int can't be null and defaults to 0, so Required never sees an empty value for this
        /// property.
        /// </summary>
        [Required]
        public int userSex
        {
            get { return _userSex; }
            set { _userSex = value; }
        }
         [Required]
        public string userQM
        {
            get { return _userQM; }
            set { _userQM = value; }
        }
    }
}
