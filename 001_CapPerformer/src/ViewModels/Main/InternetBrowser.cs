using System.Windows;
using System.Windows.Controls;
using CapPerformer.Extensions;
using CapPerformer.Services;
using Ninject;

namespace CapPerformer.ViewModels.Main
{
    /// <summary>
    /// The collection's website in a browser window. Once the page has loaded, the text goes into
    /// the element with the given id, or, when the text is empty, that element is clicked.
    /// </summary>
    public class InternetBrowser : Window
    {
        public InternetBrowser(string elementId, string text)
        {
            Title = ViewModelLocator.Kernel.Get<SettingsProvider>().ConnectWebsiteAddress;
            var browser = new WebBrowser();
            browser.LoadCompleted += (s, e) =>
            {
                if (string.IsNullOrEmpty(text))
                {
                    HTMLHelper.ClickButton(browser.Document, elementId);
                }
                else
                {
                    HTMLHelper.FillField(browser.Document, elementId, text);
                }
            };
            Content = browser;
            browser.Navigate(Title);
        }
    }
}
