/*
 * Backs the settings page, which holds the filter on/off switch and the language choice. The
 * constructor reads both stored values. SaveSettings writes each one back, creating the record if
 * it is missing and updating it otherwise, and then switches the UI culture. The language is shown
 * as "Polski" or "English" and stored as "pl-PL" or "en".
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BackgroundService;
using ParentalControl.Command;
using ParentalControl.Localization;
using ParentalControl.Views;
using ParentalControl.Views.Base;
using Repository.Model;

namespace ParentalControl.ViewModels
{
    public class SettingsViewModel : ViewModelBase
    {
        private readonly MainWindow _parentWindow;
        private bool _protectionEnableDisable;
        private ObservableCollection<string> _languagesList;
        private string _lang;
        private Visibility _loading = Visibility.Collapsed;
        private Visibility _verifyData = Visibility.Collapsed;
        private Visibility _correctChange = Visibility.Collapsed;
        private Visibility _verifyPasswordError = Visibility.Collapsed;

        public bool ProtectionEnableDisable
        {
            get { return _protectionEnableDisable; }
            set
            {
                _protectionEnableDisable = value;
                RaisePropertyChangedEvent("ProtectionEnableDisable");
            }
        }

        public ObservableCollection<string> Languages
        {
            get { return _languagesList; }
            set
            {
                _languagesList = value;
                RaisePropertyChangedEvent("Languages");
            }
        }

        public string Lang
        {
            // Returns an empty string instead of null, so the "English" comparison in SaveSettings
            // always has a string.
            get { return _lang ?? string.Empty; }
            set
            {
                _lang = value;
                RaisePropertyChangedEvent("Lang");
            }
        }

        public Visibility Loading
        {
            get { return _loading; }
            set
            {
                _loading = value;
                RaisePropertyChangedEvent("Loading");
            }
        }

        public Visibility VerifyData
        {
            get { return _verifyData; }
            set
            {
                _verifyData = value;
                RaisePropertyChangedEvent("VerifyData");
            }
        }

        public Visibility CorrectChange
        {
            get { return _correctChange; }
            set
            {
                _correctChange = value;
                RaisePropertyChangedEvent("CorrectChange");
            }
        }

        public Visibility VerifyPasswordError
        {
            get { return _verifyPasswordError; }
            set
            {
                _verifyPasswordError = value;
                RaisePropertyChangedEvent("VerifyPasswordError");
            }
        }
        public ICommand SaveSettingsCommand
        {
            get { return new RelayCommand(Execute, null); }
        }

        public SettingsViewModel(MainWindow parentWindow)
        {
            _parentWindow = parentWindow;
            // With no stored filter the switch stays off, the bool default.
            var filter = SignalSender.Instance.GetFilter();
            if (filter != null)
            {
                ProtectionEnableDisable = filter.IsEnabled;
            }

            var language = SignalSender.Instance.GetLang();
            // Assigned to the field directly, with no change notification, because bindings read
            // it only after construction.
            _languagesList = new ObservableCollection<string>
            {
                "Polski",
                "English"
            };
            // Only a stored "en" shows English; any other code, or no stored language, shows
            // "Polski".
            Lang = language?.SelectedLanguage == "en" ? "English" : "Polski" ;
        }

        private async void Execute(object a)
        {
            await SaveSettings();
        }

        private async Task SaveSettings()
        {
            // The filter is read again at save time, so the add-or-update choice reflects the
            // current store and not the state at construction.
            var filter = SignalSender.Instance.GetFilter();
            var protectionIsChecked = ProtectionEnableDisable;
            if (filter == null)
            {
                await SignalSender.Instance.AddFilter(protectionIsChecked);
            }
            else
            {
                filter.IsEnabled = protectionIsChecked;
                await SignalSender.Instance.UpdateFilter(filter);
            }
            // The filter is applied whether it was just added or updated.
            SignalSender.Instance.EnableFilter(protectionIsChecked);
            
            var language = SignalSender.Instance.GetLang();
            var languageText = Lang;
            // Maps the display name back to a culture code: "English" gives "en", and anything
            // else, including an empty Lang, gives "pl-PL".
            var lang = "pl-PL";
            if (languageText == "English")
            {
                lang = "en";
            }
            if (language == null)
            {
                await SignalSender.Instance.AddLang(lang);
            }
            else
            {
                language.SelectedLanguage = lang;
                await SignalSender.Instance.UpdateLang(language);
            }
            // Switches the localization manager and the current thread's UI culture; other threads
            // keep their own culture.
            LocalizationManager.Instance.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo(lang);
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(lang);
        }
    }
}
