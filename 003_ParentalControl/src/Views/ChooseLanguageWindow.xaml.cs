using ParentalControl.ViewModels;

namespace ParentalControl.Views
{
    /// <summary>
    /// Interaction logic for ChooseLanguageWindow.xaml: the first start's choice of language; the
    /// view model stores it and opens SignInWindow.
    /// </summary>
    public partial class ChooseLanguageWindow
    {
        public ChooseLanguageWindow()
        {
            InitializeComponent();
            DataContext = new ChooseLanguageViewModel();
        }
    }
}
