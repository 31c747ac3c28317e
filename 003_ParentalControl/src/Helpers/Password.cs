/*
 * Password rule of the sign-up form: at least 8 characters with at least one letter and one digit;
 * for example "secret12" passes and "secret" or "12345678" fail.
 */
using System.Linq;

namespace ParentalControl.Helpers
{
    public static class Password
    {
        public static bool IsValid(string password)
        {
            return password != null && password.Length >= 8 && password.Any(char.IsLetter) && password.Any(char.IsDigit);
        }
    }
}
