/*
 * Dialog view model that shows the original scan from the injected image service at a larger size.
 * The path and image stay null until Loaded runs. Loaded then reads both from the service, and the
 * bindings update through Set.
 */
using CapPerformer.DialogsInfrastructure;
using CapPerformer.Services.Abstract;
using CapPerformer.ViewModels.Common;
using System;
using System.Threading.Tasks;
using System.Windows.Media;

namespace CapPerformer.ViewModels.ZoomedScan
{
    public class ZoomedScanViewModel : BaseViewModel, IDialogRequestClose
    {
        #region Private Fields

        private readonly IImageManipulationService _scanService;
        private string _path;
        private ImageSource _scanSource;

        #endregion Private Fields

        #region Public Constructors

        public ZoomedScanViewModel(IImageManipulationService scanService)
        {
            _scanService = scanService;
        }

        #endregion Public Constructors

        public string Path
        {
            get => _path;
            set => Set(ref _path, value);
        }

        public ImageSource ScanSource
        {
            get => _scanSource;
            set => Set(ref _scanSource, value);
        }

        public override async Task Loaded()
        {
            // The base Loaded work finishes first, and only then is the scan read.
            await base.Loaded();

            Path = _scanService.OriginalPath;
            // A new image is requested from the service each time the dialog loads, so it reflects
            // the service's state at that moment.
            ScanSource = _scanService.OriginalImage();
        }

        #region Public Events

        public event EventHandler<DialogCloseRequestedEventArgs> CloseRequested;

        #endregion Public Events
    }
}
