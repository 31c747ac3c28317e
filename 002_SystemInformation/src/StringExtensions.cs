namespace SystemInformation
{
    public static class StringExtensions
    {
        public static string Left(this string value, int length)
            => value.Length <= length ? value : value.Substring(0, length);

        public static string Right(this string value, int length)
            => value.Length <= length ? value : value.Substring(value.Length - length);
    }
}
