/*
 * Sends a password-reset request for the entered email. The address is first checked with
 * VerifyLogin, then ForgotPassword is called, and the visibility properties switch between a
 * loading state, a success message, an unknown-login error and a send error. On success SentLink
 * is set, the view waits three seconds, then closes its window and opens the sign-in window.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BackgroundService;
using ParentalControl.Command;
using ParentalControl.Resources;
using ParentalControl.Views;
using ParentalControl.Views.Base;
using RemoteServer.Core.Model;

namespace ParentalControl.ViewModels
{
    public class ForgotPasswordViewModel : ViewModelBase
    {
        private string _email;
        private bool _forgotButtonEnable;

        /// <summary>
        /// Becomes true only after the server accepts the reset request; nothing here sets it back.
        /// </summary>
        public bool SentLink { get; private set; } = false;

        #region ForgotPassword Properties

        private Visibility _forgotPasswordLoading = Visibility.Collapsed;

        public Visibility ForgotPasswordLoading
        {
            get => _forgotPasswordLoading;
            set
            {
                _forgotPasswordLoading = value;
                RaisePropertyChangedEvent("ForgotPasswordLoading");
            }
        }

        private Visibility _forgotPasswordPassed = Visibility.Collapsed;

        public Visibility ForgotPasswordPassed
        {
            get => _forgotPasswordPassed;
            set
            {
                _forgotPasswordPassed = value;
                RaisePropertyChangedEvent("ForgotPasswordPassed");
            }
        }

        private Visibility _forgotPasswordError = Visibility.Collapsed;

        public Visibility ForgotPasswordError
        {
            get => _forgotPasswordError;
            set
            {
                _forgotPasswordError = value;
                RaisePropertyChangedEvent("ForgotPasswordError");
            }
        }

        private Visibility _errorSend = Visibility.Collapsed;

        public Visibility ErrorSend
        {
            get => _errorSend;
            set
            {
                _errorSend = value;
                RaisePropertyChangedEvent("ErrorSend");
            }
        }

        public string Email
        {
            // A null value reads as an empty string, so the server calls below never receive null.
            get => _email ?? string.Empty;
            set
            {
                _email = value;
                RaisePropertyChangedEvent("Email");
            }
        }

        public bool ForgotButtonEnable
        {
            get => _forgotButtonEnable;
            set
            {
                _forgotButtonEnable = value;
                RaisePropertyChangedEvent("ForgotButtonEnable");
            }
        }

        #endregion

        public ICommand ForgotPasswordCommand
        {
            get { return new RelayCommand(async _ => await ForgotPassword(), null); }
        }

        private async Task ForgotPassword()
        {
            ForgotPasswordLoading = Visibility.Visible;

            // Only an address the server recognises goes on to the reset request; otherwise
            // ForgotPasswordError is shown.
            if (await SignalSender.Instance.VerifyLogin(Email))
            {
                if (await SignalSender.Instance.ForgotPassword(new Login(Email)))
                {
                    // Clears both error states left by earlier attempts before showing success.
                    ErrorSend = Visibility.Collapsed;
                    ForgotPasswordError = Visibility.Collapsed;
                    ForgotPasswordLoading = Visibility.Collapsed;
                    ForgotPasswordPassed = Visibility.Visible;
                    SentLink = true;

                    // Keeps the success message visible for three seconds before the window
                    // closes.
                    await Task.Delay(TimeSpan.FromMilliseconds(3000));

                    // Closes the window bound to this view model first, then opens a new sign-in
                    // window.
                    CloseWindow();
                    var login = new SignInWindow();
                    login.Show();
                }
                else
                {
                    // The reset request failed for a known address, so ErrorSend replaces any
                    // earlier unknown-login error.
                    ForgotPasswordError = Visibility.Collapsed;
                    ErrorSend = Visibility.Visible;
                }
            }
            else
            {
                ErrorSend = Visibility.Collapsed;
                ForgotPasswordError = Visibility.Visible;
            }

            // Runs on every path, including after the window has closed on success.
            ForgotPasswordLoading = Visibility.Collapsed;
        }

        private void CloseWindow()
        {
            // Matches windows by DataContext, so only the window bound to this instance closes.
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
