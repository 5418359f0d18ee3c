using System;
using System.Diagnostics;
using System.Reflection;
using CapPerformer.ViewModels.Common;
using GalaSoft.MvvmLight.Command;
using JetBrains.Annotations;

namespace CapPerformer.ViewModels.About
{
    public class AboutViewModel : BaseViewModel
    {
        public AboutViewModel()
        {
            OpenHyperlinkCommand = new RelayCommand<string>(OpenHyperlink);
        }

        public string ApplicationVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// The end year comes from the current clock.
        /// </summary>
        public string CopyrightInformation => $"© Example Author 2015-{DateTime.Now.Year}";

        [NotNull]
        public RelayCommand<string> OpenHyperlinkCommand { get; }

        private void OpenHyperlink(string hyperlink)
        {
            // The string goes straight to the shell, which opens it with its default handler.
            Process.Start(hyperlink);
        }
    }
}
