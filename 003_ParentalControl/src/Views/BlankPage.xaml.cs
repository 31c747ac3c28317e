namespace ParentalControl.Views
{
    /// <summary>
    /// Interaction logic for BlankPage.xaml
    /// </summary>
    public partial class BlankPage
    {
        public BlankPage()
        {
            InitializeComponent();
        }
    }
}
