/*
 * Wraps one Sid string, set by the constructor and writable afterwards.
 */
namespace Repository.Model
{
    public class CurrentUser
    {
        public string Sid { get; set; }

        public CurrentUser(string sid)
        {
            Sid = sid;
        }
    }


}
