/*
 * Carries a single IsAtSchool flag, given to the constructor and writable later.
 */
namespace Repository.Model
{
    public class DeviceAtSchoolStatus
    {
        public bool IsAtSchool { get; set; }

        public DeviceAtSchoolStatus(bool isAtSchool)
        {
            IsAtSchool = isAtSchool;
        }
    }
}
