/*
 * Lets the user pick Polish or English, stores the choice through SignalSender when no language is
 * stored yet, and applies it to the UI culture and the localization manager. It then opens the
 * sign-in window and closes its own window.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using BackgroundService;
using ParentalControl.Command;
using ParentalControl.Localization;
using ParentalControl.Resources;
using ParentalControl.Views;
using ParentalControl.Views.Base;
using RemoteServer.Core.Model;

namespace ParentalControl.ViewModels
{    
    public class ChooseLanguageViewModel : ViewModelBase
    {
        private string _lang;
        private ObservableCollection<string> _languagesList;

        public string Lang
        {
            get => _lang ?? string.Empty;
            set
            {
                _lang = value;
                RaisePropertyChangedEvent(nameof(Lang));
            }
        }

        public ObservableCollection<string> Languages
        {
            get => _languagesList;
            set
            {
                _languagesList = value;
                RaisePropertyChangedEvent("Languages");
            }
        }

        public ChooseLanguageViewModel()
        {
            // Display names only; ChooseLanguage maps them to culture codes, so a new entry needs
            // a matching case there.
            _languagesList = new ObservableCollection<string> { "Polski", "English" };
            Lang = "Polski";
        }

        public ICommand ChooseLanguageCommand
        {
            get
            {
                return new RelayCommand(_ =>
                {
                    ChooseLanguage();
                }, null);
            }
        }

        private async void ChooseLanguage()
        {
            // When a language is already stored, the mapping and the culture change are skipped,
            // but the flow still moves on to sign-in.
            if (SignalSender.Instance.GetLang() == null)
            {
                string lang;
                switch (Lang)
                {
                    case "English":
                        lang = "en";
                        break;
                    // Any value other than "English", including the default "Polski", becomes
                    // "pl-PL".
                    default:
                        lang = "pl-PL";
                        break;
                }

                await SignalSender.Instance.AddLang(lang);

                // Affects only the thread running this method; LocalizationManager gets the
                // culture separately on the next line.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(lang);

                LocalizationManager.Instance.CurrentCulture = CultureInfo.GetCultureInfo(lang);
            }

            // The window is constructed every time but shown only when SignInWindow.IsClosed is
            // true.
            var login = new SignInWindow();

            if (SignInWindow.IsClosed)
            {
                login.Show();
            }

            CloseWindow();
        }

        private void CloseWindow()
        {
            // Closes each window whose DataContext is this view model, which is the window hosting
            // it.
            foreach (Window window in System.Windows.Application.Current.Windows)
            {
                if (window.DataContext == this)
                {
                    window.Close();
                }
            }
        }
    }
}
