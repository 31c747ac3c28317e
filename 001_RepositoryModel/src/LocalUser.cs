/*
 * Links a Sid to a ChildUuid with an IsAtSchool flag that defaults to false; the empty constructor
 * leaves Id at zero and both strings null.
 */
namespace Repository.Model
{
    public class LocalUser
    {
        public int Id { get; set; }
        public string Sid { get; set; }
        public string ChildUuid { get; set; }
        public bool IsAtSchool { get; set; }

        public LocalUser() {}

        public LocalUser(string sid, string childUuid, bool isAtSchool = false)
        {
            Sid = sid;
            ChildUuid = childUuid;
            IsAtSchool = isAtSchool;
        }
    }
}
