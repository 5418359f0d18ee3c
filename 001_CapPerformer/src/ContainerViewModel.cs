using System.Threading.Tasks;
using AsyncAwaitBestPractices.MVVM;
using CapPerformer.ViewModels.About;
using CapPerformer.ViewModels.Common;
using GalaSoft.MvvmLight.CommandWpf;
using Ninject;

namespace CapPerformer
{
    /// <summary>
    /// The main window's menu: switches the current screen and opens the About window.
    /// </summary>
    public class ContainerViewModel : BaseViewModel
    {
        public ContainerViewModel()
        {
            ChangeCurrentViewModelCommand = new AsyncCommand<BaseViewModel>(
                viewModel => ViewModelLocator.Instance.ChangeCurrentViewModel(viewModel));
            OpenAboutCommand = new RelayCommand(OpenAbout);
        }

        public IAsyncCommand<BaseViewModel> ChangeCurrentViewModelCommand { get; }

        public RelayCommand OpenAboutCommand { get; }

        /// <summary>
        /// Loads the first screen, which the locator sets without loading it.
        /// </summary>
        public override async Task Loaded()
        {
            await base.Loaded();
            await ViewModelLocator.Instance.CurrentViewModel.Loaded();
        }

        private static void OpenAbout()
        {
            new AboutView { DataContext = ViewModelLocator.Kernel.Get<AboutViewModel>() }.ShowDialog();
        }
    }
}
