/*
 * Checks the entered PIN before the main window opens. CheckPin hashes the SecureString password,
 * compares it with the hash fetched from the server, and on a match opens MainWindow and closes
 * every window bound to this view model. On a mismatch it shows the error, re-enables the confirm
 * button and announces the error to screen readers. ForgotPin asks the server for a new PIN and
 * shows a notice for two seconds when it succeeds.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using ParentalControl.Command;
using ParentalControl.Helpers;
using ParentalControl.Views;
using ParentalControl.Views.Base;
using RemoteServer.Core.Model;
using Logger;
using Repository.Model;

namespace ParentalControl.ViewModels
{
    public class PinViewModel : ViewModelBase
    {
        private Visibility _pinError = Visibility.Hidden;
        private Visibility _pinSentNewPin = Visibility.Hidden;
        private Visibility _spinner = Visibility.Hidden;
        private bool _confirmEnable;

        public Visibility PinError
        {
            get => _pinError;
            set
            {
                _pinError = value;
                RaisePropertyChangedEvent("PinError");
            }
        }

        public Visibility PinSentNewPin
        {
            get => _pinSentNewPin;
            set
            {
                _pinSentNewPin = value;
                RaisePropertyChangedEvent("PinSentNewPin");
            }
        }

        public Visibility Spinner
        {
            get => _spinner;
            set
            {
                _spinner = value;
                RaisePropertyChangedEvent("Spinner");
            }
        }

        public bool ConfirmEnable
        {
            get => _confirmEnable;
            set
            {
                _confirmEnable = value;
                RaisePropertyChangedEvent("ConfirmEnable");
            }
        }

        /// <summary>
        /// Converted to a plain string only for hashing; a null value makes the conversion throw,
        /// and CheckPin logs that exception.
        /// </summary>
        public SecureString Password { get; set; }

        /// <summary>
        /// Optional; when set, it is the element announced to screen readers after a wrong PIN.
        /// </summary>
        public TextBlock PinErrorTextBlock { get; set; }

        public PinViewModel()
        {
            ConfirmEnable = true;
        }

        public async Task CheckPin()
        {
            try
            {
                PinError = Visibility.Hidden;
                Spinner = Visibility.Visible;
                // The confirm button stays disabled until the outcome is known, which blocks a
                // second check while the request is pending.
                ConfirmEnable = false;
                Pin pin = await BackgroundService.SignalSender.Instance.GetPin();
                if (pin == null)
                {
                    return;
                }

                // Compares the hash string from HashGenerator with the stored pin_hash using
                // ordinary string equality, which is case-sensitive.
                if (HashGenerator.GetHash(SecureStringToString(Password)) == pin.pin_hash)
                {
                    Spinner = Visibility.Hidden;
                    // The main window opens before this window closes, so at least one window
                    // stays open throughout.
                    var mainWindow = new MainWindow("");
                    mainWindow.Show();
                    CloseWindow();
                }
                else
                {
                    PinError = Visibility.Visible;
                    ConfirmEnable = true;
                    Spinner = Visibility.Hidden;

                    if (PinErrorTextBlock != null)
                    {
                        var peer = UIElementAutomationPeer.FromElement(PinErrorTextBlock) ?? UIElementAutomationPeer.CreatePeerForElement(PinErrorTextBlock);
                        peer.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Instance.Fatal(e.StackTrace);
            }
        }

        public ICommand ConfirmCommand => new RelayCommand(Execute);

        /// <summary>
        /// async void adapts the RelayCommand delegate to the awaitable Confirm.
        /// </summary>
        private async void Execute(object o)
        {
            await Confirm();

        }

        private async Task Confirm()
        {
            await CheckPin();
        }

        private void CloseWindow()
        {
            foreach (Window window in System.Windows.Application.Current.Windows)
            {
                if (window.DataContext == this)
                {
                    window.Close();
                }
            }
        }

        /// <summary>
        /// Copies the secure content into unmanaged memory, reads it into a managed string, and
        /// zeroes and frees the unmanaged copy in finally, even if reading throws.
        /// </summary>
        private string SecureStringToString(SecureString value)
        {
            IntPtr valuePtr = IntPtr.Zero;
            try
            {
                valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(valuePtr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }

        public ICommand ForgotPinCommand => new RelayCommand(ExecuteForgotPin);

        private async void ExecuteForgotPin(object o)
        {
            await ForgotPin();
        }

        /// <summary>
        /// The spinner shows only during the request. A true result shows the "new PIN sent" notice
        /// for two seconds; a false result shows nothing.
        /// </summary>
        public async Task ForgotPin()
        {
            Spinner = Visibility.Visible;
            var result = await BackgroundService.SignalSender.Instance.ForgotPin();
            Spinner = Visibility.Hidden;

            if (result)
            {
                PinSentNewPin = Visibility.Visible;
                await Task.Delay(TimeSpan.FromSeconds(2));
                PinSentNewPin = Visibility.Hidden;
            }
        }
    }
}
