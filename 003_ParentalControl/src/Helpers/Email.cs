/*
 * E-mail address check for the sign-up and forgot-password forms: a local part, "@" and a dotted
 * domain, with no spaces; for example "anna@example.com" passes and "anna@example" fails.
 */
using System.Text.RegularExpressions;

namespace ParentalControl.Helpers
{
    public static class Email
    {
        public static bool IsValid(string email)
        {
            return email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
