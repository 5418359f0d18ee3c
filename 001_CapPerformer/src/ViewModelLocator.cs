/*
 * Holds one lazily created shared object that registers view models and services in a static
 * Ninject kernel and exposes them as properties for bindings. The bindings are made in the private
 * constructor, so they exist only after Instance is first read. Most types are bound as
 * singletons, and repeated reads return the same object. NewCatalogViewModel is transient, so each
 * read creates a new one. CurrentViewModel tracks the displayed view model, and
 * ChangeCurrentViewModel swaps it, awaiting Unloaded on the old one before Loaded on the new one.
 */
using System.Threading.Tasks;
using CapPerformer.Services;
using CapPerformer.Services.Abstract;
using CapPerformer.ViewModels.About;
using CapPerformer.ViewModels.ConnectWithWebsite;
using CapPerformer.ViewModels.Help;
using CapPerformer.ViewModels.Common;
using CapPerformer.ViewModels.Main;
using CapPerformer.ViewModels.Settings;
using CapPerformer.ViewModels.Status;
using CapPerformer.ViewModels.ZoomedScan;
using CapPerformer.ViewModels.NewCatalog;
using GalaSoft.MvvmLight;
using Ninject;
using CapPerformer.ViewModels;

namespace CapPerformer
{
    /// <summary>
    ///     This class contains static references to all the view models in the
    ///     application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator : ObservableObject
    {
        /// <summary>
        /// Null until CurrentViewModel is first read or set.
        /// </summary>
        private BaseViewModel _currentViewModel;

        /// <summary>
        /// Created on the first read of Instance.
        /// </summary>
        private static ViewModelLocator instance;

        private ViewModelLocator()
        {
            Kernel.Bind<AboutViewModel>().ToSelf().InSingletonScope();
            Kernel.Bind<ConnectWithWebsiteViewModel>().ToSelf().InSingletonScope();
            Kernel.Bind<ContainerViewModel>().ToSelf().InSingletonScope();
            Kernel.Bind<HelpViewModel>().ToSelf().InSingletonScope();
            Kernel.Bind<MainViewModel>().ToSelf().InSingletonScope();
            Kernel.Bind<SettingsViewModel>().ToSelf().InSingletonScope();
            Kernel.Bind<StatusViewModel>().ToSelf().InSingletonScope();
            Kernel.Bind<ZoomedScanViewModel>().ToSelf().InSingletonScope();
            // No singleton scope, so every Get, and therefore every read of the
            // NewCatalogViewModel property, builds a new view model.
            Kernel.Bind<NewCatalogViewModel>().ToSelf(); 

            Kernel.Bind<SettingsProvider>().ToSelf().InSingletonScope();
            Kernel.Bind<IImageManipulationService>().To<ImageManipulationService>().InSingletonScope();
        }

        public ConnectWithWebsiteViewModel ConnectWithWebsiteViewModel => 
            Kernel.Get<ConnectWithWebsiteViewModel>();

        public ContainerViewModel ContainerViewModel =>
             Kernel.Get<ContainerViewModel>();

        public BaseViewModel CurrentViewModel
        {
            // The first read falls back to the singleton MainViewModel and caches it.
            get => _currentViewModel ?? (_currentViewModel = Instance.MainViewModel);
            // MvvmLight's Set raises PropertyChanged only when the value actually changes.
            set => Set(ref _currentViewModel, value);
        }

        public HelpViewModel HelpViewModel => 
            Kernel.Get<HelpViewModel>();

        /// <summary>
        /// The first read runs the constructor, which registers all the view-model and service
        /// bindings above.
        /// </summary>
        public static ViewModelLocator Instance => instance ?? (instance = new ViewModelLocator());

        public MainViewModel MainViewModel => 
            Kernel.Get<MainViewModel>();

        public NewCatalogViewModel NewCatalogViewModel =>
            Kernel.Get<NewCatalogViewModel>();

        public SettingsViewModel SettingsViewModel => 
            Kernel.Get<SettingsViewModel>();

        public StatusViewModel StatusViewModel =>
           Kernel.Get<StatusViewModel>();

        public ZoomedScanViewModel ZoomedScanViewModel =>
            Kernel.Get<ZoomedScanViewModel>();

        /// <summary>
        /// For example, switching from Main to Settings awaits Main's Unloaded, then assigns
        /// Settings, which notifies bindings, then awaits Settings' Loaded. Passing the current
        /// view model does nothing.
        /// </summary>
        public async Task ChangeCurrentViewModel(BaseViewModel nextViewModel)
        {
            if (CurrentViewModel == nextViewModel) return;
            if (CurrentViewModel != null)
            {
                await CurrentViewModel.Unloaded();
            }
            CurrentViewModel = nextViewModel;
            await CurrentViewModel.Loaded();
        }

        /// <summary>
        /// Static and created independently of Instance, so App can bind the dialog service into it
        /// without constructing the locator.
        /// </summary>
        public static StandardKernel Kernel { get; } = new StandardKernel();
    }
}
