/*
 * Describes one language choice by Uri, Label and Culture strings; the empty constructor leaves
 * all three null, to be set through the properties.
 */
namespace Repository.Model
{
    public class LanguageItem
    {
        public string Uri { get; set; }
        public string Label { get; set; }
        public string Culture { get; set; }

        public LanguageItem()
        {
            
        }

        public LanguageItem(string uri, string label, string culture)
        {
            Uri = uri;
            Label = label;
            Culture = culture;
        }
    }

}
