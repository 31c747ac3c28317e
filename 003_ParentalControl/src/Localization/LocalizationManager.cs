/*
 * The app's strings for the current culture, read from ParentalControl.Resources.Strings (en
 * neutral, pl-PL). Setting CurrentCulture raises PropertyChanged, so {Localize} bindings look
 * their strings up again. An unknown key gives null (the converter then tries its fallback key);
 * the bool says whether that miss is logged. A count picks the key's "_Zero" form for 0 and its
 * "_Plural" form for other counts than 1, where the resources hold them, and fills {0} with it.
 */
using System.ComponentModel;
using System.Globalization;
using Logger;
using ParentalControl.Resources;

namespace ParentalControl.Localization
{
    public class LocalizationManager : INotifyPropertyChanged
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();

        private CultureInfo _currentCulture = CultureInfo.CurrentUICulture;

        public event PropertyChangedEventHandler PropertyChanged;

        public CultureInfo CurrentCulture
        {
            get => _currentCulture;
            set
            {
                _currentCulture = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentCulture)));
            }
        }

        public string GetValue(string key) => GetValue(key, true);

        public string GetValue(string key, bool logMissing) => GetEntry(key, logMissing)?.Value;

        public string GetValue(string key, int count) => GetValue(key, count, true);

        public string GetValue(string key, int count, bool logMissing)
        {
            var entry = GetEntry(key, logMissing);
            if (entry == null)
            {
                return null;
            }
            var value = count == 0 ? entry.ZeroValue ?? entry.Value : count != 1 ? entry.PluralValue ?? entry.Value : entry.Value;
            return string.Format(_currentCulture, value, count);
        }

        private LocalizationEntry GetEntry(string key, bool logMissing)
        {
            var value = key == null ? null : Strings.ResourceManager.GetString(key, _currentCulture);
            if (value == null)
            {
                if (logMissing)
                {
                    Log.Instance.Debug("No string for key " + key);
                }
                return null;
            }
            return new LocalizationEntry(value, Strings.ResourceManager.GetString(key + "_Zero", _currentCulture),
                Strings.ResourceManager.GetString(key + "_Plural", _currentCulture));
        }
    }
}
