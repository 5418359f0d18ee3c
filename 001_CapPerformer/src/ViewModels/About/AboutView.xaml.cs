/*
 * Code-behind for a MahApps Metro window that only loads its XAML.
 */
using MahApps.Metro.Controls;

namespace CapPerformer.ViewModels.About
{
    public partial class AboutView : MetroWindow
    {
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
