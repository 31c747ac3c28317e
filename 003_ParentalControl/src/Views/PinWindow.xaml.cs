/*
 * Shows a PIN entry window whose language is taken from the background service before any controls
 * are built. A static IsOpened flag is set while an instance exists and cleared when it closes, so
 * other code can check it. Each password change copies the box's SecurePassword into the
 * PinViewModel and enables Confirm only when at least one character has been typed. Pressing Enter
 * asks the view model to check the PIN, but only while Confirm is enabled. Errors are shown
 * through the PinError text block that is handed to the view model.
 */
using ParentalControl.Localization;
using ParentalControl.ViewModels;
using Repository.Model;
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace ParentalControl.Views
{
    /// <summary>
    /// Interaction logic for PinWindow.xaml
    /// </summary>
    public partial class PinWindow : Window
    {
        private readonly PinViewModel _viewModel;
        private readonly Lang _selectedLang;
        public static bool IsOpened { get; private set; }

        public PinWindow()
        {
            // The culture is set before InitializeComponent so that anything localized in the XAML
            // loads in the chosen language; a null result keeps the current culture.
            _selectedLang = BackgroundService.SignalSender.Instance.GetLang();
            if (_selectedLang != null)
            {
                LocalizationManager.Instance.CurrentCulture = CultureInfo.GetCultureInfo(_selectedLang.SelectedLanguage);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(_selectedLang.SelectedLanguage);
            }

            IsOpened = true;
            InitializeComponent();
            _viewModel = new PinViewModel();
            DataContext = _viewModel;
            // PinError only exists after InitializeComponent, so this hand-over must come after
            // it.
            _viewModel.PinErrorTextBlock = PinError;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            IsOpened = false;
        }

        private async void PinBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // This mirrors the button's state, so Enter does nothing on an empty password.
            if (e.Key == Key.Return && Confirm.IsEnabled)
            {
                // Handle the Enter key here
                await _viewModel.CheckPin();
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The null checks cover any PasswordChanged raised before the constructor assigns
            // _viewModel, for example during InitializeComponent.
            if (_viewModel != null)
            {
                // Typing "12" gives a SecureString of length 2, which enables Confirm; clearing
                // the box gives 0 and disables it.
                _viewModel.Password = ((System.Windows.Controls.PasswordBox)sender).SecurePassword;
            }

            // Update the button state based on the ViewModel's condition
            if (_viewModel != null && _viewModel.Password.Length > 0)
            {
                Confirm.IsEnabled = true;
            }
            else
            {
                Confirm.IsEnabled = false;
            }
        }

    }
}
