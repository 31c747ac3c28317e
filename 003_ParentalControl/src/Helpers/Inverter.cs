/*
 * Negates a flag; the sign-in view model sets NotLoading through it.
 */
namespace ParentalControl.Helpers
{
    public static class Inverter
    {
        public static bool Invert(bool value) => !value;
    }
}
