using System.Globalization;
using System.Threading;
using ParentalControl.ViewModels;
using RemoteServer.Core.Model;

namespace ParentalControl.Views
{
    /// <summary>
    /// Interaction logic for RequestsPage.xaml
    /// </summary>
    public partial class RequestsPage
    {
        public RequestsPage(MainWindow parentWindow, Child child, string lang)
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(lang);
            DataContext = new RequestsViewModel(child);
            InitializeComponent();
        }
    }
}
