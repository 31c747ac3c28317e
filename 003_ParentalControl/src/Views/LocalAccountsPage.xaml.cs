/*
 * Page that lists local accounts from LocalAccountsViewModel inside MainWindow, and hides the
 * window's Internet, Applications and Requests buttons until a profile is open. Clicking an
 * account linked to a child (ChildUuid set) looks the child up in the view model's static
 * ChildrenList and stores it in the static Child property. It then shows an InternetPage in
 * ProfileFrame with those buttons visible. An unlinked account opens SelectProfilePage instead,
 * with the buttons hidden.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ParentalControl.Localization;
using ParentalControl.ViewModels;
using SystemInformation;
using BackgroundService;
using Logger;
using RemoteServer.Core.Model;

namespace ParentalControl.Views
{
    /// <summary>
    /// Interaction logic for LocalAccountsPage.xaml
    /// </summary>
    public partial class LocalAccountsPage
    {
        private readonly MainWindow _parentWindow;
        private readonly LocalAccountsViewModel _viewModel;
        private readonly string _lang;

        /// <summary>
        /// Holds the child chosen most recently on any instance, and MainWindow reads it to build
        /// the child pages. It is null when no child's uuid matched.
        /// </summary>
        public static Child Child { get; private set; }

        public LocalAccountsPage(MainWindow parentWindow, string lang)
        {
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(lang);
            _lang = lang;

            _viewModel = new LocalAccountsViewModel();
            DataContext = _viewModel;
            InitializeComponent();

            _parentWindow = parentWindow;
            _parentWindow.InternetButton.Visibility = Visibility.Hidden;
            _parentWindow.ApplicationButton.Visibility = Visibility.Hidden;
            _parentWindow.RequestsButton.Visibility = Visibility.Hidden;
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            AccountsPanel.Visibility = Visibility.Hidden;
            // The clicked button's DataContext is cast to LocalAccount, so the button must be
            // bound to an account item.
            var btn = (Button) sender;
            var btnLocalAccount = (LocalAccount) btn.DataContext;

            if (!string.IsNullOrEmpty(btnLocalAccount.ChildUuid))
            {
                
                Child = ViewModels.LocalAccountsViewModel.ChildrenList.FirstOrDefault(ch => ch.uuid == btnLocalAccount.ChildUuid);

                var internetPage = new InternetPage(Child, _lang);
                ProfileFrame.Content = internetPage;
                ChangeMenuVisibility(true);
            }
            else
            {
                // SelectProfilePage gets the parent window, this page, AccountsPanel and the
                // clicked account.
                var selectProfilePage = new SelectProfilePage(_parentWindow, this, AccountsPanel, btnLocalAccount);
                ProfileFrame.Content = selectProfilePage;
                ChangeMenuVisibility(false);
            }

        }

        private void ChangeMenuVisibility(bool show)
        {
            if (show)
            {
                _parentWindow.InternetButton.Visibility = Visibility.Visible;
                _parentWindow.ApplicationButton.Visibility = Visibility.Visible;
                _parentWindow.RequestsButton.Visibility = Visibility.Visible;
            }
            else
            {
                _parentWindow.InternetButton.Visibility = Visibility.Hidden;
                _parentWindow.ApplicationButton.Visibility = Visibility.Hidden;
                _parentWindow.RequestsButton.Visibility = Visibility.Hidden;
            }
        }

        public void RefreshLocalAccountProfiles()
        {
            // Errors from the view model refresh are logged at debug level with only their stack
            // trace, and are not rethrown.
            try
            {
                _viewModel.RefreshLocalAccountProfiles();
            }
            catch (Exception ex)
            {
                Log.Instance.Debug(ex.StackTrace);
            }
        }
    }
}
