/*
 * Page for a child's internet settings. It sets the thread's UI culture from lang and binds an
 * InternetViewModel before loading its XAML, and the Left and Right arrow keys move the Internet
 * list's selection one step, clamped at both ends.
 */
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ParentalControl.ViewModels;
using RemoteServer.Core.Model;

namespace ParentalControl.Views
{
    public partial class InternetPage
    {
        public InternetPage(Child child, string lang)
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(lang);
            var viewModel = new InternetViewModel(child);
            DataContext = viewModel;

            InitializeComponent();
        }

        private void UIElement_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left)
            {
                var index = Internet.SelectedIndex;
                // Left from index 0, or from -1 when nothing is selected, lands on 0, and Right on
                // the last item stays there, so the selection never wraps.
                if ((index - 1) < 0)
                {
                    Internet.SelectedIndex = 0;
                }
                else
                {
                    Internet.SelectedIndex = index - 1;
                }

                // Marking the key handled stops the arrow keys from doing their default
                // navigation.
                e.Handled = true;
            }
            else if (e.Key == Key.Right)
            {
                var index = Internet.SelectedIndex;
                if ((index + 1) >= Internet.Items.Count)
                {
                    Internet.SelectedIndex = Internet.Items.Count - 1;
                }
                else
                {
                    Internet.SelectedIndex = index + 1;
                }

                e.Handled = true;
            }
        }
    }
}
