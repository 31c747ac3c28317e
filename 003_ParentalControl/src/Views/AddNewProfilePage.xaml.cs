using System.Windows;
using ParentalControl.ViewModels;

namespace ParentalControl.Views
{
    /// <summary>
    /// Interaction logic for AddNewProfilePage.xaml
    /// </summary>
    public partial class AddNewProfilePage
    {
        private readonly SelectProfilePage _parentPage;

        public AddNewProfilePage(SelectProfilePage parentPage)
        {
            _parentPage = parentPage;
            InitializeComponent();
            DataContext = new AddNewProfileViewModel { BackButton = BackButton };
        }

        private void BackButton_OnClick(object sender, RoutedEventArgs e)
        {
            _parentPage.AddNewProfileFrame.Content = null;
            _parentPage.SelectProfilePanel.Visibility = Visibility.Visible;
            _parentPage.RefreshProfiles();
        }
    }
}
