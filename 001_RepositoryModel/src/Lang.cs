/*
 * Holds one SelectedLanguage string plus an Id that the constructor leaves at zero.
 */
namespace Repository.Model
{
    public class Lang
    {
        public int Id { get; set; }
        public string SelectedLanguage { get; set; }

        public Lang(string selectedLanguage)
        {
            SelectedLanguage = selectedLanguage;
        }
    }
}
