/*
 * Code-behind that scrolls the uploaded-files grid to its last row each time the view model
 * reports, through the default messenger, that the collection changed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CapPerformer.Messages;
using GalaSoft.MvvmLight.Messaging;

namespace CapPerformer.ViewModels.ConnectWithWebsite
{
    public partial class ConnectWithWebsiteView : UserControl
    {
        public ConnectWithWebsiteView()
        {
            InitializeComponent();
            Messenger.Default.Register<FilesUploadedCollectionChangedMessage>(this, FilesUploadedCollectionChanged);
        }

        private void FilesUploadedCollectionChanged(FilesUploadedCollectionChangedMessage msg)
        {
            if (FilesUploadedDataGrid.Items.Count == 0)
            {
                return;
            }

            // Relies on the grid's template putting a Decorator around its ScrollViewer; with any
            // other template the pattern fails and scrolling is skipped.
            var decorator = VisualTreeHelper.GetChild(FilesUploadedDataGrid, 0) as Decorator;
            if (decorator?.Child is ScrollViewer scrollViewer)
            {
                scrollViewer.ScrollToEnd();
            }
        }
    }
}
