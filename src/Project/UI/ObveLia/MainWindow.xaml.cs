using System.Windows;

namespace Torritix.DCU
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: the user's data-collection consent
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Title = App.ApplicationInfo.Name;
            // Reads App.Current.ViewModelLocator, so the window must be built after OnStartup sets
            // it.
            DataContext = App.Current.ViewModelLocator.UserConsentViewModel;
        }
    }
}
