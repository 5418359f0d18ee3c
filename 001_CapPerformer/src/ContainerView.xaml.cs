using System.Windows;

namespace CapPerformer
{
    /// <summary>
    /// The main window: menu, current screen and status bar.
    /// </summary>
    public partial class ContainerView : Window
    {
        public ContainerView()
        {
            InitializeComponent();
        }

        private async void ContainerView_OnLoaded(object sender, RoutedEventArgs e)
        {
            await ViewModelLocator.Instance.ContainerViewModel.Loaded();
        }
    }
}
