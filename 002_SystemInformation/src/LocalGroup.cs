/*
 * Names and well-known SIDs of the built-in Users and Administrators local groups.
 */
namespace SystemInformation
{
    public class LocalGroup
    {
        public const string UsersGroup = "Users";
        public const string UsersGroupSid = "S-1-5-32-545";
        public const string AdminsGroup = "Administrators";
        public const string AdminsGroupSid = "S-1-5-32-544";
    }
}
