using System;
using System.Threading.Tasks;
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
    }
}
