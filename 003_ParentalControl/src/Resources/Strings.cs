/*
 * The app's strings: Strings.resx (neutral, "en") and Strings.pl-PL.resx (satellite), read
 * through this ResourceManager by LocalizationManager.
 */
using System.Resources;

namespace ParentalControl.Resources
{
    public static class Strings
    {
        public static readonly ResourceManager ResourceManager =
            new ResourceManager("ParentalControl.Resources.Strings", typeof(Strings).Assembly);
    }
}
