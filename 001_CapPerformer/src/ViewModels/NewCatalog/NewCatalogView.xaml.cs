/*
 * Code-behind for the new-catalog window: it loads its XAML layout and marks the window as a
 * dialog through the IDialog interface.
 */
using CapPerformer.DialogsInfrastructure;
using MahApps.Metro.Controls;

namespace CapPerformer.ViewModels.NewCatalog
{
    /// <summary>
    /// Interaction logic for NewCatalogView.xaml
    /// </summary>
    public partial class NewCatalogView : MetroWindow, IDialog
    {
        #region Public Constructors

        public NewCatalogView()
        {
            InitializeComponent();
        }
        #endregion Public Constructors
    }
}
