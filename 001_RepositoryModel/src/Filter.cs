/*
 * Holds an on/off flag plus an Id that the constructor leaves at zero.
 */
namespace Repository.Model
{
    public class Filter
    {
        public int Id { get; set; }
        public bool IsEnabled { get; set; }

        public Filter(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }
    }


}
