using System.Windows.Controls;

namespace CapPerformer.ViewModels.Settings
{
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
