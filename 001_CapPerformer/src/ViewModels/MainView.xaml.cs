/*
 * Handles in-place renaming of image files shown in a list view, plus deleting items and picking a
 * name from the list. Clicking the label of an already selected item clears the other selections,
 * switches that item to editing and stores its current name as a backup. It then focuses the
 * item's text box and captures the mouse. Return renames the file on disk and tells the view
 * model. Escape, or any loss of focus, ends editing and restores the displayed name from the
 * backup, which a successful rename has already updated. Delete key presses and mouse releases on
 * the list pass the selected item to the view model.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using CapPerformer.Messages;
using CapPerformer.Models.MainWindow;
using CapPerformer.Other;
using CapPerformer.ViewModels.Main;

using GalaSoft.MvvmLight.Messaging;

namespace CapPerformer.ViewModels
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : UserControl
    {
        public MainView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Resolved from DataContext on each access, and null whenever the DataContext is not a
        /// MainViewModel.
        /// </summary>
        private MainViewModel MainViewModel => DataContext as MainViewModel;

        private void _labelTextBlock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not TextBlock sndr) return;
            if (sndr.DataContext is not ImageDetailsModel imgModel) return;
            // Editing starts only when the clicked item is already selected; a click on an
            // unselected item passes on to normal list selection.
            if (imgModel.IsSelected is false) return;

            // Unselect all selected item in listView but the one that starts editing text.
            imgListFolder.SelectedItems.Clear();
            // Clearing the list selection can also unselect this item, so its flag is set again.
            imgModel.IsSelected = true;

            imgModel.IsEditing = true;
            // LostFocus restores the displayed name from this backup, and Return treats it as the
            // file's current name on disk.
            imgModel.BackupFileNameWithoutExtension = imgModel.FileNameWithoutExtension;
            var parent = VisualTreeHelper.GetParent(sndr);
            var child = CustomVisualTreeHelper.GetVisualChild<TextBox>(parent);
            if (child is not null)
                Dispatcher.BeginInvoke((ThreadStart)(() => child.Focus()));

            // Subtree capture keeps mouse input inside this control while editing; LostFocus
            // releases it.
            Mouse.Capture(this, CaptureMode.SubTree);
        }

        private void _labelTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                try
                {
                    if (sender is not TextBox textbox) return;
                    if (textbox.DataContext is not ImageDetailsModel imgModel) return;

                    // Build old and new full path To_Image_File
                    string parentDir = Path.GetDirectoryName(imgModel.Path);
                    string fileNameWOExtBackup = imgModel.BackupFileNameWithoutExtension;
                    string fileNameWOExt = textbox.Text;
                    var fileExtension = imgModel.Extension;
                    // Example: with Path C:\img\a.png, backup "a", typed text "b" and Extension
                    // ".png", oldPath is C:\img\a.png and newPath is C:\img\b.png.
                    string oldPath = Path.Combine(parentDir, fileNameWOExtBackup) + fileExtension;
                    string newPath = Path.Combine(parentDir, fileNameWOExt) + fileExtension;

                    // move to newPath only when such file doesn't exist
                    if (!File.Exists(newPath))
                    {
                        File.Move(oldPath, newPath);
                        // update current Image model
                        imgModel.BackupFileNameWithoutExtension = fileNameWOExt;
                        imgModel.FileName = fileNameWOExt + imgModel.Extension;
                        imgModel.Path = Path.GetDirectoryName(imgModel.Path) + "\\" + imgModel.FileName;
                        MainViewModel.RenameCap(fileNameWOExtBackup + imgModel.Extension, imgModel.FileName);
                        // Moving focus away raises LostFocus, which ends editing and copies the
                        // updated backup back into the displayed name.
                        textbox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                        Messenger.Default.Send(new OkMessage(Properties.Resources.FileNameChanged, 5000));
                    }
                    else
                    {
                        MessageBox.Show(Properties.Resources.FileAlreadyExists);
                        // Marking the key as handled keeps focus in the text box, so the user can
                        // type another name.
                        e.Handled = true;
                    }
                }
                catch(Exception) 
                {
                    // If File.Move throws, the model keeps its old values and the user sees only
                    // the error message.
                    e.Handled = true;
                    Messenger.Default.Send(new ErrorMessage(Properties.Resources.FileNameNotChanged, 5000));
                }
            }
            else if(e.Key == Key.Escape)
            {
                if (sender is not TextBox textbox) return;
                // Leaving the box discards the typed text, because LostFocus restores the backup.
                textbox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
            }

        }

        private void _labelTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is not TextBox textbox) return;
            if (textbox.DataContext is not ImageDetailsModel imgModel) return;

            imgModel.IsEditing = false;
            // After a successful rename the backup already holds the new name; otherwise this step
            // reverts the typed text.
            imgModel.FileNameWithoutExtension = imgModel.BackupFileNameWithoutExtension;
            ReleaseMouseCapture();
        }

        private void imgListFolder_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                var listView = sender as ListView;
                if (listView?.SelectedItem is not ImageDetailsModel selectedImage) return;
                // Only SelectedItem is passed, which is the first selected item when several are
                // selected.
                MainViewModel.DeleteFromViewListWithImages(selectedImage);
            }
        }
        private void imgListFolder_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Copies the selected item's name into NameOfNewCap on every left-button release over
            // the list.
            if (((ListView)sender).SelectedItem != null)
                MainViewModel.NameOfNewCap = ((ImageDetailsModel)((ListView)sender).SelectedItem).FileNameWithoutExtension;
        }
    }
}
