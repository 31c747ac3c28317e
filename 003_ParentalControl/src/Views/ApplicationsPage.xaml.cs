using System.Globalization;
using System.Threading;
using ParentalControl.ViewModels;
using RemoteServer.Core.Model;

namespace ParentalControl.Views
{
    /// <summary>
    /// Interaction logic for ApplicationsPage.xaml
    /// </summary>
    public partial class ApplicationsPage
    {
        public ApplicationsPage(Child child, string lang)
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(lang);
            DataContext = new ApplicationsViewModel(child);
            InitializeComponent();
        }
    }
}
