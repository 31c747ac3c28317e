/*
 * Sign-in window that cannot be closed from its system menu and closes itself when minimized. On
 * construction it watches network address changes and probes a fixed web address in the
 * background, keeping the main panel disabled while offline and showing the offline notice once
 * per outage. If the background service's server does not answer, it shows a port-blocked message
 * and leaves the panel disabled. If no language is stored and the internet is reachable, it opens
 * the language chooser and closes itself. Otherwise it applies the stored language, binds a
 * SignInViewModel and closes at once if the user is already logged in. It also builds the modal
 * dialog that shows a generated social media PIN.
 */
using Logger;
using ParentalControl.Localization;
using ParentalControl.ViewModels;
using BackgroundService;
using Repository.Model;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Navigation;
using WindowState = System.Windows.WindowState;

namespace ParentalControl.Views
{
    /// <summary>
    /// Interaction logic for SignInWindow.xaml
    /// </summary>
    public partial class SignInWindow : Window
    {
        public static bool IsOpened { get; private set; }
        /// <summary>
        /// Set to true on close and not reset here, so it stays true once any instance has closed.
        /// </summary>
        public static bool IsClosed { get; set; }
        /// <summary>
        /// Keeps the offline message from repeating; a successful probe resets it so the next
        /// outage shows it again.
        /// </summary>
        private bool _showed;

        /// <summary>
        /// Win32 values used with EnableMenuItem: the Close command, lookup by command id, and the
        /// grayed state.
        /// </summary>
        private const uint SC_CLOSE = 0xF060;
        private const uint MF_BYCOMMAND = 0x00000000;
        private const uint MF_GRAYED = 0x00000001;

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        /// <summary>
        /// The window handle only exists once the source is initialized, which is why the system
        /// menu is changed here rather than in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            IntPtr hMenu = GetSystemMenu(new WindowInteropHelper(this).Handle, false);
            if (hMenu != IntPtr.Zero)
            {
                // Graying the Close item of the system menu also disables the title bar's close
                // button.
                EnableMenuItem(hMenu, SC_CLOSE, MF_GRAYED);
            }
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            switch (WindowState)
            {
                case WindowState.Minimized:
                    // Minimizing is treated as closing, so OnClosed then clears the flags and
                    // unsubscribes.
                    Close();
                    break;
            }
        }

        public SignInWindow()
        {
            IsOpened = true;
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(AddressChangedCallback);
            // The first probe runs on the thread pool so the constructor does not wait for the web
            // request; EnableOpenedWindow's null check covers the panel not existing yet.
            Task.Run(()=>AddressChangedCallback(null, EventArgs.Empty));
            if (!SignalSender.Instance.IsServerAlive())
            {
                // InitializeComponent runs on this path too, so the panel exists and can be
                // disabled; the window stays open but unusable.
                SignInViewModel viewModel = new SignInViewModel(this);
                DataContext = viewModel;
                InitializeComponent();
                MessageBox.Show(LocalizationManager.Instance.GetValue("PortBlocked", true), "mOchrona", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                EnableOpenedWindow(false);
                return;
            }

            var lang = SignalSender.Instance.GetLang();
            // With no stored language and no connection, this falls through and signs in under the
            // default culture.
            if (lang == null && CheckInternetConnectionResult())
            {
                var chooseLanguageWindow = new ChooseLanguageWindow();
                chooseLanguageWindow.Show();
                Close();
                return;
            }

            if (lang != null)
            {
                LocalizationManager.Instance.CurrentCulture = CultureInfo.GetCultureInfo(lang.SelectedLanguage);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(lang.SelectedLanguage);
            }

            var vM = new SignInViewModel(this);
            DataContext = vM;
            InitializeComponent();
            vM.LoginTextBlock = LogonError;
            // LogonError must exist before it is handed over, so this follows InitializeComponent.
            if (vM.IsLogged)
            {
                Close();
            }
        }

        private void AddressChangedCallback(object sender, EventArgs e)
        {
            CheckInternetConnection();
        }

        private void CheckInternetConnection()
        {
            try
            {
                // The panel is disabled while the request is pending, so sign-in is blocked until
                // the probe succeeds.
                EnableOpenedWindow(false);
                using (WebClient client = new WebClient())
                {
                    client.DownloadString("http://www.microsoft.com");
                }
                EnableOpenedWindow(true);
                _showed = false;
            }
            catch (Exception)
            {
                EnableOpenedWindow(false);
                // The message appears only while a window is open and only once until a probe
                // succeeds again.
                if (!_showed && IsOpened)
                {
                    _showed = true;
                    MessageBox.Show(LocalizationManager.Instance.GetValue("NoInternetAccess", true), "mOchrona", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }

        /// <summary>
        /// Synchronous check used only by the constructor; it blocks until the request ends and
        /// leaves the panel alone, logging the failure reason.
        /// </summary>
        private bool CheckInternetConnectionResult()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadString("http://www.microsoft.com");
                }
            }
            catch (Exception e)
            {
                Log.Instance.Debug(e.Message);
                return false;
            }

            return true;
        }

        private void EnableOpenedWindow(bool enable)
        {
            // Invoke marshals onto the UI thread because probes run on background threads, and it
            // waits until the change is applied.
            Dispatcher.Invoke(() =>
            {
                if (MainStackPanel != null)
                {
                    MainStackPanel.IsEnabled = enable;
                }
            });
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            IsClosed = true;
            IsOpened = false;
            // The static NetworkChange event would otherwise keep calling into this closed window
            // and keep it alive.
            NetworkChange.NetworkAddressChanged -= AddressChangedCallback;
        }

        private void Hyperlink_RequestNavigatePolicy(object sender, RequestNavigateEventArgs e)
        {
            // The target comes from the localized "Policy" string rather than the hyperlink's own
            // address; shell execute opens it with the default handler.
            Process.Start(new ProcessStartInfo(LocalizationManager.Instance.GetValue("Policy", true)) { UseShellExecute = true });
            // Marking the event handled stops the hyperlink's own navigation.
            e.Handled = true;
        }

        private void Hyperlink_RequestNavigateTerms(object sender, RequestNavigateEventArgs e)
        {
            // The same pattern as the policy link, using the localized "Terms" string as the
            // target.
            Process.Start(new ProcessStartInfo(LocalizationManager.Instance.GetValue("Terms", true)) { UseShellExecute = true });
            e.Handled = true;
        }

        /// <summary>
        /// Builds a modal dialog in code with the social media type in its header and the PIN in a
        /// read-only box so it can be copied. It returns true only when OK is clicked; closing the
        /// dialog otherwise leaves DialogResult null, which becomes false.
        /// </summary>
        public bool ShowPinDialog(string pin, string socialMediaType)
        {
            var dialog = new Window()
            {
                Width = 400,
                Height = 600,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
            };

            var stackPanel = new System.Windows.Controls.StackPanel();

            var textBlock1 = new System.Windows.Controls.TextBlock()
            {
                Text = LocalizationManager.Instance.GetValue("SocialMediaLoginHeader", true) + " " + socialMediaType,
                TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 10, 0, 20),
                FontWeight = FontWeights.Bold,
                FontSize = 16,
                HorizontalAlignment = HorizontalAlignment.Center,
                TextAlignment = TextAlignment.Center
            };
            var textBlock2 = new System.Windows.Controls.TextBlock()
            {
                Text = LocalizationManager.Instance.GetValue("SocialMediaPinGenerated", true),
                TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 10, 0, 20),
                HorizontalAlignment = HorizontalAlignment.Center,
                TextAlignment = TextAlignment.Center
            };

            var textBlock3 = new System.Windows.Controls.TextBlock()
            {
                Text = LocalizationManager.Instance.GetValue("SocialMediaRemember", true),
                TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 10, 0, 20),
                FontWeight = FontWeights.Medium,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            var textBox = new System.Windows.Controls.TextBox()
            {
                IsReadOnly = true,
                Text = pin,
                Width = 220,
                TextAlignment = TextAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };

            // The "as" cast yields null if the Accent resource is missing or is not a
            // SolidColorBrush.
            var button = new System.Windows.Controls.Button()
            {
                Content = "OK",
                Width = 220,
                Margin = new Thickness(0, 172, 0, 0),
                Background = Application.Current.Resources["Accent"] as System.Windows.Media.SolidColorBrush,
                Foreground = System.Windows.Media.Brushes.White
            };


            stackPanel.Children.Add(textBlock1);
            stackPanel.Children.Add(textBlock2);
            stackPanel.Children.Add(textBlock3);
            stackPanel.Children.Add(textBox);
            stackPanel.VerticalAlignment = VerticalAlignment.Center;
            stackPanel.Margin = new Thickness(50);

            // Setting DialogResult on a window shown with ShowDialog also closes it.
            button.Click += (s, e) => { dialog.DialogResult = true; };
            stackPanel.Children.Add(button);

            dialog.Content = stackPanel;

            dialog.ShowDialog();
            return dialog.DialogResult ?? false;
        }
    }
}
