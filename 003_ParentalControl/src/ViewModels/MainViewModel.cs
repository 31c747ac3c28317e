/*
 * Handles logout from the main window. It applies the saved UI language, asks for confirmation,
 * removes each local user's child from this device, deletes all users and local users, then closes
 * this view model's windows and opens the sign-in window. When the window closes, the category
 * settings are refreshed.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ParentalControl.Command;
using ParentalControl.Localization;
using ParentalControl.Views;
using ParentalControl.Views.Base;
using Repository.Model;
using SystemInformation;

namespace ParentalControl.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        public ICommand LogOutCommand => new RelayCommand(async _ => await LogoutUser());

        private async Task LogoutUser()
        {
            // The culture is set before the message box so the prompt appears in the saved
            // language; a null result keeps the current culture.
            var lang = BackgroundService.SignalSender.Instance.GetLang();

            if (lang != null)
            {
                Thread.CurrentThread.CurrentUICulture =
                    new CultureInfo(lang.SelectedLanguage);
                LocalizationManager.Instance.CurrentCulture =
                    CultureInfo.GetCultureInfo(lang.SelectedLanguage);
            }

            if (MessageBox.Show(LocalizationManager.Instance.GetValue("LogoutMessage", true),
                LocalizationManager.Instance.GetValue("LogoutConfirm", true), MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                var childrenLocalUsers = BackgroundService.SignalSender.Instance.GetAllLocalUsers();
                // Each child is removed from this device, using the device uuid derived from its
                // local user's Sid, before all users and local users are deleted.
                foreach (LocalUser localUser in childrenLocalUsers)
                {
                    await BackgroundService.SignalSender.Instance.RemoveChildFromThisDevice(Device.GetDeviceUuid(localUser.Sid).ToString());
                }
                await BackgroundService.SignalSender.Instance.DeleteAllUsersAndLocalUsers();
                CloseThisAndOpenSignInWindow();
            }
        }

        private void CloseThisAndOpenSignInWindow()
        {
            // Closes every window whose DataContext is this instance, then opens a fresh sign-in
            // window.
            foreach (Window window in Application.Current.Windows)
            {
                if (window.DataContext == this)
                {
                    window.Close();
                }
            }
            SignInWindow signInWindow = new SignInWindow();
            signInWindow.Show();
        }

        /// <summary>
        /// async void returns at the first await, so the window closes without waiting for the
        /// refresh, and e is never cancelled.
        /// </summary>
        public async void OnWindowClosing(object sender, CancelEventArgs e)
        {   
            await BackgroundService.SignalSender.Instance.InitOrRefreshCatSettings();
        }
    }
}
