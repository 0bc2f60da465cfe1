/*
 * Carries one userType record: an Id and TypeName.
 */
namespace Model
{
    public class userType
    {
        public int Id { get; set; }
        public string TypeName { get; set; }
    }
}
