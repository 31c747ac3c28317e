/*
 * Page shown inside a LocalAccountsPage's ProfileFrame to pick a profile for one local account. It
 * holds the main window, the parent page and the parent stack panel so it can change them
 * directly. Constructing it hides the main window's Internet, Application and Requests buttons.
 * Going back swaps the frame content for a hidden blank page, drops the journal entry, shows the
 * parent stack panel again and reloads the account profiles. RefreshProfiles reinitialises the
 * view model and hides its loading indicator.
 */
using ParentalControl.ViewModels;
using SystemInformation;
using System.Windows;
using System.Windows.Controls;

namespace ParentalControl.Views
{
    /// <summary>
    /// Interaction logic for SelectProfilePage.xaml
    /// </summary>
    public partial class SelectProfilePage : Page
    {
        private readonly MainWindow _parentWindow;
        private readonly StackPanel _parentStackPanel;
        private readonly LocalAccountsPage _parentPage;
        private readonly SelectProfileViewModel _viewModel;

        /// <summary>
        /// This constructor leaves every field null and never loads the XAML; the other members
        /// rely on the four-argument constructor.
        /// </summary>
        public SelectProfilePage()
        {
        }

        public SelectProfilePage(MainWindow parentWindow, LocalAccountsPage localAccountsPage, StackPanel parentStackPanel, LocalAccount localAccount)
        {
            _parentWindow = parentWindow;
            _parentStackPanel = parentStackPanel;
            _parentPage = localAccountsPage;
            // This can run before InitializeComponent because it only touches the parent window's
            // buttons.
            ChangeMenuVisibility(false);
            InitializeComponent();
            _viewModel = new SelectProfileViewModel(this, localAccount);
            DataContext = _viewModel;
            // BackButton is created by InitializeComponent, so the view model can only receive it
            // afterwards.
            _viewModel.BackButton = BackButton;
        }

        private void BackButton_OnClick(object sender, RoutedEventArgs e)
        {
            BlankPage blankPage = new BlankPage();

            Visibility = Visibility.Hidden;
            blankPage.Visibility = Visibility.Hidden;
            _parentPage.ProfileFrame.Content = blankPage;
            // Removing the back entry keeps the frame's journal from navigating back to this page.
            _parentPage.ProfileFrame.NavigationService?.RemoveBackEntry();
            _parentPage.ProfileFrame.NavigationService?.Refresh();
            _parentStackPanel.Visibility = Visibility.Visible;
            _parentPage.RefreshLocalAccountProfiles();
            // The menu buttons are left hidden after returning to the account list.
            ChangeMenuVisibility(false);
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

        /// <summary>
        /// As an async void method, callers cannot await it; Loading is collapsed only once
        /// Init(true) has finished.
        /// </summary>
        public async void RefreshProfiles()
        {
            await _viewModel.Init(true);
            _viewModel.Loading = Visibility.Collapsed;
        }
    }
}
