/*
 * Code-behind for the zoomed-scan window: it loads its XAML layout and marks the window as a
 * dialog.
 */
using CapPerformer.DialogsInfrastructure;
using MahApps.Metro.Controls;

namespace CapPerformer.ViewModels.ZoomedScan
{
    /// <summary>
    /// Interaction logic for ZoomedScanView.xaml
    /// </summary>
    public partial class ZoomedScanView : MetroWindow, IDialog
    {
        public ZoomedScanView()
        {
            InitializeComponent();
        }
    }
}
