/*
 * Sets the current thread's UI culture from the given language code, then binds a
 * SettingsViewModel tied to the main window before loading the XAML.
 */
using ParentalControl.ViewModels;
using System.Globalization;
using System.Threading;
using System.Windows.Controls;

namespace ParentalControl.Views
{
    /// <summary>
    /// Interaction logic for SettingsPage.xaml
    /// </summary>
    public partial class SettingsPage : Page
    {
        public SettingsPage(MainWindow parentWindow, string lang)
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(lang);
            var viewModel = new SettingsViewModel(parentWindow);
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
