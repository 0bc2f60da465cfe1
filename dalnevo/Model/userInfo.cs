/*
 * Carries one user as the IuserInfo store passes it, with userSex and userType as ints and the
 * other details as strings.
 */
namespace Model
{
    public class userInfo
    {
        public int Id { get; set; }
        public string userName { get; set; }
        public string userMail { get; set; }
        /// <summary>
        /// Holds the stored form of the password; Site.NewUser writes the lowercase hex MD5 from
        /// TextHelper.Html.MD5.
        /// </summary>
        public string userPassword { get; set; }
        public string userBrithday { get; set; }
        public int userSex { get; set; }
        public string userQM { get; set; }
        public string userQQ { get; set; }
        public string userTX { get; set; }
        public int userType { get; set; }
        public string userOpenId { get; set; }
    }
}
