using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CapPerformer.Other;
using CapPerformer.Services;
using CapPerformer.ViewModels.Help;
using CapPerformer.ViewModels.Status;
using Ninject;
using Xunit;

namespace CapPerformer.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task KernelResolvesTheLocatorsViewModelsWithOneSettingsProvider()
        {
            var locator = ViewModelLocator.Instance;

            Assert.Same(locator.ConnectWithWebsiteViewModel, locator.ConnectWithWebsiteViewModel);
            Assert.Same(locator.ContainerViewModel, locator.ContainerViewModel);
            Assert.IsType<HelpViewModel>(locator.HelpViewModel);
            Assert.IsType<StatusViewModel>(locator.StatusViewModel);
            Assert.NotSame(locator.NewCatalogViewModel, locator.NewCatalogViewModel);

            // A screen reads what the kernel's one SettingsProvider holds.
            var address = "http://localhost:" + new Random().Next(1000, 9999) + "/";
            ViewModelLocator.Kernel.Get<SettingsProvider>().ConnectWebsiteAddress = address;
            await locator.ConnectWithWebsiteViewModel.Loaded();
            Assert.Equal(address, locator.ConnectWithWebsiteViewModel.WebsiteAddress);
        }

        [Fact]
        public void AFatalErrorReachesTheLogFile()
        {
            var message = "UNHANDLED GLOBAL EXCEPTION " + Guid.NewGuid();

            // As App.UnhandledExceptionHandler logs it.
            new Logger(typeof(AppDomain)).Fatal(message, new InvalidOperationException("broken"));
            NLog.LogManager.Flush();

            var logs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CapPerformer", "logs");
            Assert.Contains(Directory.GetFiles(logs).Select(File.ReadAllText), text => text.Contains(message) && text.Contains("broken"));
        }
    }
}
