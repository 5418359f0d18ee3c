using System.Windows.Controls;

namespace CapPerformer.ViewModels.Help
{
    public partial class HelpView : UserControl
    {
        public HelpView()
        {
            InitializeComponent();
        }
    }
}
