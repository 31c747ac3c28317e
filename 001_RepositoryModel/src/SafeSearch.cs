/*
 * Holds an IsEnabled flag plus an Id that the constructor leaves at zero.
 */
namespace Repository.Model
{
    public class SafeSearch
    {
        public int Id { get; set; }
        public bool IsEnabled { get; set; }

        public SafeSearch(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }
    }


}
