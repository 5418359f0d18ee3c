/*
 * Code-behind that loads the XAML and keeps any text box wired to its TextChanged handler scrolled
 * to its newest text.
 */
using CapPerformer.Properties;
using CapPerformer.Services;
using CapPerformer.ViewModels.Common;
using System.Windows.Controls;

namespace CapPerformer.ViewModels
{
    public partial class ConnectWithWebsiteView : UserControl
    {
        public ConnectWithWebsiteView()
        {
            InitializeComponent();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textbox = sender as TextBox;
            textbox?.ScrollToEnd();
        }
    }
}
