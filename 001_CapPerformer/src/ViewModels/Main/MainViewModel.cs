/*
 * Drives the main window: browsing a collection folder tree up to five levels deep, listing the
 * image files of the chosen folder, and loading a scan whose detected caps are cropped one at a
 * time and saved as new files in the collection. LoadCatalogsData resets or trims the per-level
 * lists, reads subfolders on a worker thread and at the same time starts LoadCatalogsImages.
 * LoadCatalogsImages cancels any earlier load and fills _imagesInChosenCatalog through
 * FillViewListWithImages, whose row additions are marshalled to the dispatcher. CurrentLevel
 * indexes both LevelsCatalogs and SelectedCatalogs, and every access of
 * SelectedCatalogs[CurrentLevel] needs the five slots that a level-0 LoadCatalogsData adds. The
 * scan side runs OpenFileWithScan, then detection, then CropImage(0), and later moves with
 * CropImage(1) or CropImage(-1).
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using AsyncAwaitBestPractices.MVVM;
using CapPerformer.DialogsInfrastructure;
using CapPerformer.Extensions;
using CapPerformer.Messages;
using CapPerformer.Models;
using CapPerformer.Models.MainWindow;
using CapPerformer.Models.Settings;
using CapPerformer.Other;
using CapPerformer.Services;
using CapPerformer.Services.Abstract;
using CapPerformer.ViewModels.Common;
using CapPerformer.ViewModels.NewCatalog;
using CapPerformer.ViewModels.ZoomedScan;
using Common.Utils;
using GalaSoft.MvvmLight.CommandWpf;
using Microsoft.Win32;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace CapPerformer.ViewModels.Main
{
    /// <summary>
    /// State of the main window, shared by the folder browser, the image list and the scan cropper;
    /// all cap image work is delegated to the injected image service.
    /// </summary>
    public class MainViewModel : BaseViewModel
    {
        private readonly IDialogService _dialogService;
        private readonly IImageManipulationService _scanService;
        /// <summary>
        /// Backing list of file rows for the chosen folder; both collection views below read from
        /// it, so adding, removing or clearing here updates both.
        /// </summary>
        private readonly ObservableCollection<ImageDetailsModel> _imagesInChosenCatalog =
            new ObservableCollection<ImageDetailsModel>();

        /// <summary>
        /// Set after the first Loaded, so later Loaded calls skip rebuilding the folder lists and
        /// only reload the image list that Unloaded cleared.
        /// </summary>
        private bool _isInitialized;
        private string _searchCapName;
        /// <summary>
        /// Model of the folder last opened through LoadCatalogsData; CreateNewFolder uses its
        /// relative path as the parent of a new folder.
        /// </summary>
        private CatalogModel _levelsCatalogsSelectedCatalogModel;
        /// <summary>
        /// Index into LevelsCatalogs and SelectedCatalogs; it must stay within 0 to 4, the five
        /// slots those lists get.
        /// </summary>
        private int _currentLevel;
        private ImageModel _selectedCapInFolder;
        private string _nameOfNewCap;

        // loading images from catalog is canceled when user chose another folder
        CancellationTokenSource _loadCatalogCancellationToken = new CancellationTokenSource();
        /// <summary>
        /// Read by CanSortCapsInFolder and checked at the start of SortCapsInCurrentFolder.
        /// </summary>
        private bool _isSorting;
        private bool _isMainCatalogLoaded;
        private bool _isScanLoaded;
        /// <summary>
        /// Two sources over the same list keep separate filter and sort settings: this one shows
        /// every file, the typed one only names starting with NameOfNewCap.
        /// </summary>
        private readonly CollectionViewSource _imagesInChosenCatalogSource;
        private readonly CollectionViewSource _imagesInChosenCatalogTypedSource;
        /// <summary>
        /// Height of the panel that previews files matching the typed name; 0 hides it.
        /// </summary>
        private GridLength _bottomPicturesPreviewHeight;
        private int _radiusOfCapturedImage;
        private int _sizeOfReadyImage;
        private readonly SettingsProvider _settings;
        private ImageSource _scanWithMarkedCapsAsImageSource;
        private ImageSource _imageResizedAndReadyAsImageSource;
        private bool _showHorizontalLines;

        public ObservableCollection<CatalogModel> CatalogsInRightList { get; } =
            new ObservableCollection<CatalogModel>();

        /// <summary>
        /// Five slots; slot i+1 receives the subfolders of the folder opened at depth i, and a slot
        /// is null until a folder at the level above is opened.
        /// </summary>
        public ObservableCollection<ObservableCollection<CatalogModel>> LevelsCatalogs { get; } =
            new ObservableCollection<ObservableCollection<CatalogModel>>();

        /// <summary>
        /// Five slots; slot i holds the folder chosen at depth i, and slot CurrentLevel decides
        /// which folder's files are listed and where a cap is saved without a dialog.
        /// </summary>
        public ObservableCollection<CatalogModel> SelectedCatalogs { get; } =
            new ObservableCollection<CatalogModel>();

        /// <summary>
        /// Sets up the two views, their shared sort and the typed-name filter, creates every
        /// command and subscribes to new-folder messages; no files are read until Loaded runs.
        /// </summary>
        public MainViewModel(IDialogService dialogService, IImageManipulationService scanService,
            SettingsProvider settings)
        {
            _dialogService = dialogService;
            _scanService = scanService;
            _settings = settings;

            _imagesInChosenCatalogSource = new CollectionViewSource { Source = _imagesInChosenCatalog };
            _imagesInChosenCatalogTypedSource = new CollectionViewSource { Source = _imagesInChosenCatalog };
            // An empty name hides every row; otherwise the match is a case-insensitive prefix,
            // e.g. "ab" keeps "Abc.jpg" but not "xab.jpg".
            ImagesInChosenCatalogTypedView.Filter = o => NameOfNewCap != string.Empty
                ? ((ImageDetailsModel) o).FileName
                .ToLower().StartsWith(NameOfNewCap.ToLower())
                : false;
            
            // The filtered view changes as typing narrows it, so the splitter's visibility is
            // recomputed on each change.
            ImagesInChosenCatalogTypedView.CollectionChanged += ImagesInChosenCatalogTypedView_CollectionChanged;
            // Both views sort ascending by file name, independent of the order in which rows are
            // added.
            var sortDescription = new SortDescription(nameof(ImageDetailsModel.FileName), ListSortDirection.Ascending);
            ImagesInChosenCatalogView.SortDescriptions.Add(sortDescription);
            ImagesInChosenCatalogTypedView.SortDescriptions.Add(sortDescription);

            OpenZoomedScanCommand = new RelayCommand(OpenZoomedScan);
            ConnectWithWebsiteCommand = new AsyncCommand(ConnectWithWebsite);
            CreateNewFolderCommand = new RelayCommand(CreateNewFolder, CanCreateNewFolder);
            FindCapsOnLoadedScanCommand = new AsyncCommand(FindCapsOnLoadedScan);
            FolderListSelectionChangedCommand = new RelayCommand<ImageDetailsModel>(FolderListSelectionChanged);
            LevelsCatalogsSelectionChangedCommand = new AsyncCommand<CatalogModel>(LevelsCatalogsSelectionChanged);
            LoadFirstLevelCatalogsCommand = new AsyncCommand(LoadFirstLevelCatalogs, _ => CanLoadFirstLevelCatalogs());
            // Focusing the new-name box clears the selected file in the folder list.
            NewNameOfCapOnFocusCommand = new RelayCommand(() => SelectedCapInFolder = null);
            OpenFileWithScanCommand = new AsyncCommand(OpenFileWithScan);
            SaveFileWithCapCommand = new RelayCommand(SaveFileWithCap, CanSaveFileWithCap);
            SearchInBrowserByImageCommand = new RelayCommand(SearchInBrowserByImage);

            SearchInBrowserCommand = new RelayCommand(SearchInBrowser, CanSearchInBrowser);
            SelectedCatalogForNewCapSelectionChangedCommand =
                new RelayCommand<CatalogModel>(SelectedCatalogForNewCapSelectionChanged);
            ShowNextCapCommand = new RelayCommand(ShowNextImage, CanShowNextCap);
            ShowPreviousCapCommand = new RelayCommand(ShowPreviousImage, CanShowPreviousCap);
            SortCapsInFolderCommand = new RelayCommand(SortCapsInCurrentFolder, CanSortCapsInFolder);

            MoveCroppedCapLeftCommand = new RelayCommand(MoveCapLeft, CanMoveCroppedCap);
            MoveCroppedCapRightCommand = new RelayCommand(MoveCapRight, CanMoveCroppedCap);
            MoveCroppedCapDownCommand = new RelayCommand(MoveCapDown, CanMoveCroppedCap);
            MoveCroppedCapUpCommand = new RelayCommand(MoveCapUp, CanMoveCroppedCap);
            StoopCroppedCapLeftCommand = new RelayCommand(StoopCapLeft, CanStoopCroppedCap);
            StoopCroppedCapRightCommand = new RelayCommand(StoopCapRight, CanStoopCroppedCap);

            ToggleShowHorizontalLinesCommand = new RelayCommand(() => ShowHorizontalLines = !ShowHorizontalLines);

            // Folders created elsewhere arrive here and are merged into the level lists by
            // AddNewCatalog.
            MessengerInstance.Register<NewCatalogCreatedMessage>(this, AddNewCatalog);
        }

        public GridLength BottomPicturesPreviewHeight
        {
            get => _bottomPicturesPreviewHeight;
            set
            {
                // Set reports true only on a real change; heights of 150 or less are not
                // persisted, so the 0 that UpdateBottomCapsPreview uses to collapse the panel
                // never overwrites the saved height it later restores.
                if (Set(ref _bottomPicturesPreviewHeight, value) && value.Value > 150)
                {
                    _settings.FilteredPicturesListViewHeight = value.Value;
                }
            }
        }

        public IAsyncCommand ConnectWithWebsiteCommand { get; }

        public RelayCommand CreateNewFolderCommand { get; }

        public int CurrentLevel
        {
            get => _currentLevel;
            set
            {
                Set(ref _currentLevel, value);
            }
        }

        public IAsyncCommand FindCapsOnLoadedScanCommand { get; }

        public RelayCommand<ImageDetailsModel> FolderListSelectionChangedCommand { get; }

        public string ImageCounterText
        {
            get
            {
                // CurrentCap counts from 0, so with CurrentCap 2 and FoundCircles 7 the format
                // receives 3 and 7; with no caps found the text is empty. CropImage raises the
                // change.
                if (_scanService.FoundCircles > 0)
                {
                    return string.Format(Properties.Resources.ProcessingNumberOutOfNumberRecognizedCaps,
                        _scanService.CurrentCap + 1,
                        _scanService.FoundCircles);
                }

                return string.Empty;
            }
        }

        public ImageSource ImageResizedAndReadyAsImageSource
        {
            get => _imageResizedAndReadyAsImageSource;
            set => Set(ref _imageResizedAndReadyAsImageSource, value);
        }

        public ICollectionView ImagesInChosenCatalogTypedView => _imagesInChosenCatalogTypedSource.View;

        public ICollectionView ImagesInChosenCatalogView => _imagesInChosenCatalogSource.View;

        /// <summary>
        /// Changing this re-queries the commands listed in RaiseCommands; other commands are not
        /// re-queried here.
        /// </summary>
        public bool IsMainCatalogLoaded
        {
            get => _isMainCatalogLoaded;
            set
            {
                if (Set(ref _isMainCatalogLoaded, value))
                {
                    RaiseCommands();
                }
            }
        }

        public bool IsScanLoaded
        {
            get => _isScanLoaded;
            set
            {
                if (Set(ref _isScanLoaded, value))
                {
                    RaiseCommands();
                }
            }
        }

        public bool IsSorting
        {
            get => _isSorting;
            set => Set(ref _isSorting, value);
        }

        public CatalogModel LevelsCatalogsSelectedCatalogModel
        {
            get => _levelsCatalogsSelectedCatalogModel;
            set => Set(ref _levelsCatalogsSelectedCatalogModel, value);
        }

        public IAsyncCommand<CatalogModel> LevelsCatalogsSelectionChangedCommand { get; }

        public IAsyncCommand LoadFirstLevelCatalogsCommand { get; }

        public RelayCommand MoveCroppedCapDownCommand { get; }

        public RelayCommand MoveCroppedCapLeftCommand { get; }

        public RelayCommand MoveCroppedCapRightCommand { get; }

        public RelayCommand MoveCroppedCapUpCommand { get; }

        public string NameOfNewCap
        {
            // Never returns null, so the filter and the validation can call string methods on it
            // directly.
            get => _nameOfNewCap ?? string.Empty;
            set
            {
                // The name is checked together with the default extension appended, e.g. "cap1"
                // with "jpg" is checked as "cap1.jpg".
                if (!NameValidator.ValidateFileName(value + "." + _settings.DefaultExtension))
                {
                    MessengerInstance.Send(new ErrorMessage(Properties.Resources.FolderOrFileNameMustConsistsOf));

                    // On an invalid name nothing is stored; raising the change anyway makes a
                    // bound text box read back the previous value.
                    RaisePropertyChanged();
                    return;
                }

                if (Set(ref _nameOfNewCap, value))
                {
                    // A changed name refilters the preview and shows or hides its panel.
                    UpdateBottomCapsPreview();
                }
            }
        }

        public RelayCommand NewNameOfCapOnFocusCommand { get; }

        public IAsyncCommand OpenFileWithScanCommand { get; }

        public RelayCommand OpenZoomedScanCommand { get; }

        public int RadiusOfCapturedImage
        {
            get => _radiusOfCapturedImage;
            set
            {
                // Only a real change is written to settings.
                if (Set(ref _radiusOfCapturedImage, value))
                {
                    _settings.RadiusOfCapturedImage = value;
                }
            }
        }

        public RelayCommand SaveFileWithCapCommand { get; }

        public ImageSource ScanWithMarkedCapsAsImageSource
        {
            get => _scanWithMarkedCapsAsImageSource;
            set => Set(ref _scanWithMarkedCapsAsImageSource, value);
        }

        public string SearchCapName
        {
            get => _searchCapName ?? string.Empty;
            set => Set(ref _searchCapName, value);
        }

        public RelayCommand SearchInBrowserByImageCommand { get; }

        public RelayCommand SearchInBrowserCommand { get; }

        public ImageModel SelectedCapInFolder
        {
            get => _selectedCapInFolder;
            set => Set(ref _selectedCapInFolder, value);
        }

        public RelayCommand<CatalogModel> SelectedCatalogForNewCapSelectionChangedCommand { get; }

        /// <summary>
        /// True while the typed-name view has any row;
        /// ImagesInChosenCatalogTypedView_CollectionChanged raises its change.
        /// </summary>
        public bool ShowListSplitter => !_imagesInChosenCatalogTypedSource.View.IsEmpty;

        public RelayCommand ShowNextCapCommand { get; }

        public RelayCommand ShowPreviousCapCommand { get; }

        public int SizeOfReadyImage
        {
            get => _sizeOfReadyImage;
            set
            {
                // A changed size is persisted and the current cap is re-cropped with offset 0, so
                // the preview shows the new size without moving to another cap.
                if (Set(ref _sizeOfReadyImage, value))
                {
                    _settings.SizeOfReadyImage = value;
                    CropImage(0);
                }
            }
        }

        public RelayCommand SortCapsInFolderCommand { get; }

        public RelayCommand StoopCroppedCapLeftCommand { get; }

        public RelayCommand StoopCroppedCapRightCommand { get; }

        public RelayCommand ToggleShowHorizontalLinesCommand { get; }

        public bool ShowHorizontalLines
        {
            get => _showHorizontalLines;
            set => Set(ref _showHorizontalLines, value); 
        }

        /// <summary>
        /// Registers a file that exists on disk as a cap of the folder at CurrentLevel: it builds
        /// the list row, increases the folder's count, builds an ImageModel from the file name and
        /// a hash of the file content, and adds the model in sorted position and the row to the
        /// list. It changes bound collections, so FillViewListWithImages calls it through the
        /// dispatcher.
        /// </summary>
        public void AddToViewListWithImages(string fullPath)
        {
            var imageDetailsModel = new ImageDetailsModel
            {
                Path = fullPath,
                FileNameWithoutExtension = Path.GetFileNameWithoutExtension(fullPath),
                FileName = Path.GetFileName(fullPath),
                Extension = Path.GetExtension(fullPath),
                IsEditing = false,
                IsSelected = false
            };
            // The count and CapsInFolder change together here; DeleteFromViewListWithImages
            // decreases both.
            SelectedCatalogs[CurrentLevel].NumberInFolder++;

            var name = Path.GetFileName(fullPath);
            // CreateMd5 reads the file, so the file must already be written when this runs.
            var md5 = new FileInfo(fullPath).CreateMd5();

            var newImage = new ImageModel(name, md5);
            SelectedCatalogs[CurrentLevel].CapsInFolder.AddSorted(newImage);
            imageDetailsModel.ImageModel = newImage;
            _imagesInChosenCatalog.Add(imageDetailsModel);
            MessengerInstance.Send(new OkMessage(Properties.Resources.SuccessfullySavedImage));
        }

        /// <summary>
        /// Removes a file row together with the file on disk and its ImageModel; null rows and rows
        /// without a path are ignored, and when confirmation is enabled any answer other than Yes
        /// keeps the file.
        /// </summary>
        public void DeleteFromViewListWithImages(
            ImageDetailsModel imageDetails)
        {
            if (imageDetails == null) return;

            string deletePath = imageDetails.Path;
            if (string.IsNullOrEmpty(deletePath)) return;

            if (_settings.ShowConfirmDialogBeforeDeleteCap)
            {
                if (MessageBox.Show(
                    string.Format(
                        Properties.Resources.DoYouReallyWantToDelete, Path.GetFileName(deletePath)),
                    Properties.Resources.Warning, MessageBoxButton.YesNo,
                    MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            try
            {
                // The file is deleted before any in-memory list changes, so a delete that throws
                // leaves the row, the model and the count untouched.
                File.Delete(deletePath);
                _imagesInChosenCatalog.Remove(imageDetails);
                var imageModelToDelete = SelectedCatalogs[CurrentLevel].CapsInFolder.First(x =>
                    x.Name ==
                    new DirectoryInfo(deletePath).Name);
                SelectedCatalogs[CurrentLevel].CapsInFolder.Remove(imageModelToDelete);
                SelectedCatalogs[CurrentLevel].NumberInFolder--;

                MessengerInstance.Send(new OkMessage(string.Format(Properties.Resources.SuccessfullyDeletedCap,
                    deletePath)));
            }
            catch (Exception ex)
            {
                MessengerInstance.Send(new ErrorMessage(Properties.Resources.NotEnaughPermissionToDelete, 8000));
                Logger.Error(Properties.Resources.NotEnaughPermissionToDelete, ex);
            }
        }

        /// <summary>
        /// Opens a folder: an empty sourcePath means the collection root, and level is the folder's
        /// depth. Level 0 rebuilds all five slots of both lists; a deeper level keeps slots up to
        /// level and clears the ones below. Subfolders are read on a worker thread while the file
        /// list loads for SelectedCatalogs[level].
        /// </summary>
        public async Task LoadCatalogsData(string sourcePath = "", int level = 0)
        {
            try
            {
                // Without a collection folder in settings nothing is built, and the lists keep
                // whatever they held.
                if (string.IsNullOrWhiteSpace(_settings.DefaultFolderWithCollection))
                {
                    return;
                }

                if (level == 0)
                {
                    // Handlers are detached before the lists are dropped, so discarded folder
                    // models stop calling CatalogModelPropertyChanged.
                    UnbindLevelsCatalogs();

                    for (var i = 0; i < 5; i++)
                    {
                        LevelsCatalogs.Add(null);
                    }

                    SelectedCatalogs.Clear();

                    for (var i = 0; i < 5; i++)
                    {
                        SelectedCatalogs.Add(null);
                    }
                }

                // Deeper levels are cleared, e.g. level 2 nulls slots 3 and 4 and keeps 0 to 2
                // with their handlers.
                for (var i = level + 1; i < 5; i++)
                {
                    UnbindLevelCatalogs(LevelsCatalogs[i]);
                    LevelsCatalogs[i] = null;
                    SelectedCatalogs[i] = null;
                }

                var usersMainCatalog = sourcePath == string.Empty
                    ? _settings.DefaultFolderWithCollection
                    : sourcePath;
                LevelsCatalogsSelectedCatalogModel = CatalogModelHelper.LoadCatalogModel(new DirectoryInfo(usersMainCatalog),
                    _settings.DefaultFolderWithCollection, false);

                var coll = new ObservableCollection<CatalogModel>();
                // The worker fills a new collection that nothing is bound to yet, so adding to it
                // off the UI thread is fine; it is published only after the await.
                Task temporaryTaskToWaitAfterLoadImages = Task.Run(() =>
                {
                    foreach (var dir in Directory.GetDirectories(usersMainCatalog))
                    {
                        var dirModel = CatalogModelHelper.LoadCatalogModel(new DirectoryInfo(dir), _settings.DefaultFolderWithCollection, false);
                        dirModel.PropertyChanged += CatalogModelPropertyChanged;
                        coll.Add(dirModel);
                    }
                });
                // Set returns true only on a change, so passing through 0 forces a change notice
                // when the level stays the same non-zero value; at level 0 with CurrentLevel
                // already 0 no notice is raised.
                CurrentLevel = 0;
                CurrentLevel = level;
                // Started before the subfolder task is awaited, so files and subfolders load
                // together; it reads SelectedCatalogs[CurrentLevel], which is why CurrentLevel is
                // set first.
                var loadImagesTask = LoadCatalogsImages();
                await temporaryTaskToWaitAfterLoadImages;
                // Slot 4 is the last, so subfolders of a folder at depth 4 are read but not shown.
                if (level < 4)
                {
                    LevelsCatalogs[level + 1] = coll;
                }

                await loadImagesTask;
                // Set after the first successful load; the change enables the folder commands
                // through RaiseCommands.
                IsMainCatalogLoaded = true;
            }
            catch (DirectoryNotFoundException)
            {
                MessengerInstance.Send(new ErrorMessage(Properties.Resources.RecentlyEditedFolderDoesNotExist,
                    80000));
            }
        }

        /// <summary>
        /// The first call builds the folder lists; every call reloads the file list, since Unloaded
        /// clears it. The two sizes are then read back from settings, and the size setter re-crops
        /// when the value differs.
        /// </summary>
        public override async Task Loaded()
        {
            await base.Loaded();

            if (!_isInitialized)
            {
                await LoadCatalogsData();
            }

            await LoadCatalogsImages();
            _isInitialized = true;

            SizeOfReadyImage = _settings.SizeOfReadyImage;
            RadiusOfCapturedImage = _settings.RadiusOfCapturedImage;
        }

        /// <summary>
        /// Keeps the folder's ImageModel and the list row in step after a file is renamed; both are
        /// found by the old full file name including extension, and either may be missing.
        /// </summary>
        public void RenameCap(string oldValue, string newValue)
        {
            var imageToRename = SelectedCatalogs[CurrentLevel].CapsInFolder.ToList()
                .Find(x => x.Name == oldValue);
            if (imageToRename != null) imageToRename.Name = newValue;

            var imageInListView = _imagesInChosenCatalog.FirstOrDefault(x => x.FileName == oldValue);
            if (imageInListView != null)
            {
                imageInListView.FileName = newValue;
                // A trailing known extension and then any trailing dots are stripped, e.g.
                // "cap2.jpg" ends as "cap2".
                imageInListView.FileNameWithoutExtension = newValue
                    .TrimEnd(Configuration.AvailableExtensions.ToList()).TrimEnd('.');
                // The path is updated by text replacement of the old name.
                imageInListView.Path = imageInListView.Path.Replace(oldValue, newValue);
            }
        }

        /// <summary>
        /// Clearing the rows means the next Loaded lists the folder's files again.
        /// </summary>
        public override async Task Unloaded()
        {
            await base.Unloaded();
            _imagesInChosenCatalog.Clear();
        }

        /// <summary>
        /// Loads the model of a newly created folder, adds it to the level list its depth selects,
        /// and makes it the chosen folder at the current level, so a cap saved without a dialog
        /// goes into it.
        /// </summary>
        private void AddNewCatalog(NewCatalogCreatedMessage message)
        {
            var catalogModel = CatalogModelHelper.LoadCatalogModel(new DirectoryInfo(message.FullPath),
                _settings.DefaultFolderWithCollection, false);
            catalogModel.PropertyChanged += CatalogModelPropertyChanged;
            // Depth is the number of backslash-separated segments of the relative path. For
            // example, "A\B" gives 2, so the new folder joins the list at index 2. A folder at
            // depth 5 has no list shown.
            var dirDeepLevel = catalogModel.DirRelativePath.Split('\\').Length;
            if (dirDeepLevel < LevelsCatalogs.Count)
            {
                LevelsCatalogs[dirDeepLevel].Add(catalogModel);
                LevelsCatalogs[dirDeepLevel].Sort();
            }
            CatalogsInRightList.Sort();
            SelectedCatalogs[CurrentLevel] = catalogModel;
        }

        private void CancelLoadingImagesInCatalog()
        {
            // A load still running holds the old token and stops at its next check; the new source
            // gives the next load an uncancelled token.
            _loadCatalogCancellationToken.Cancel();
            _loadCatalogCancellationToken = new CancellationTokenSource();
        }

        private bool CanCreateNewFolder()
        {
            return IsMainCatalogLoaded;
        }

        private bool CanLoadFirstLevelCatalogs()
        {
            return IsMainCatalogLoaded;
        }

        /// <summary>
        /// Moving the crop needs at least one detected cap on the scan.
        /// </summary>
        private bool CanMoveCroppedCap()
        {
            return IsMainCatalogLoaded && _scanService.FoundCircles > 0;
        }

        private bool CanSaveFileWithCap()
        {
            // With the save dialog enabled the file name is asked for there, so an empty
            // NameOfNewCap does not block saving.
            return IsScanLoaded && (!string.IsNullOrWhiteSpace(NameOfNewCap) || _settings.ShowConfirmDialogBeforeSaveCap);
        }

        private bool CanSearchInBrowser()
        {
            return !string.IsNullOrWhiteSpace(SearchCapName);
        }

        private bool CanShowNextCap()
        {
            return IsScanLoaded;
        }

        private bool CanShowPreviousCap()
        {
            return IsScanLoaded;
        }

        private bool CanSortCapsInFolder()
        {
            return !IsSorting;
        }

        private bool CanStoopCroppedCap()
        {
            return IsMainCatalogLoaded && _scanService.FoundCircles > 0;
        }

        private async Task ConnectWithWebsite()
        {
            await ViewModelLocator.Instance
                .ChangeCurrentViewModel(ViewModelLocator.Instance.ConnectWithWebsiteViewModel);
        }

        /// <summary>
        /// The new folder's parent is the folder last opened in the level lists, not the one chosen
        /// for saving.
        /// </summary>
        private void CreateNewFolder()
        {
            var viewModel = ViewModelLocator.Instance.NewCatalogViewModel;
            viewModel.RelativePath = LevelsCatalogsSelectedCatalogModel.DirRelativePath;
            _dialogService.ShowDialog(viewModel);
        }

        /// <summary>
        /// The service receives an offset: 0 re-crops the current cap, 1 moves to the next and -1
        /// to the previous; the counter text is refreshed because CurrentCap may change.
        /// </summary>
        private void CropImage(int showNext)
        {
            ImageResizedAndReadyAsImageSource = _scanService.CropImage(showNext);
            RaisePropertyChanged(nameof(ImageCounterText));
        }

        /// <summary>
        /// Runs on a worker thread in two passes. The first builds a row for each file and links it
        /// to the ImageModel with the same file name; a file with no model is added at once through
        /// AddToViewListWithImages on the dispatcher. The second adds the linked rows one by one at
        /// Background priority, so the window stays responsive during large loads.
        /// </summary>
        private void FillViewListWithImages(List<string> imageFiles, CancellationToken token)
        {
            var imageList = new ConcurrentQueue<ImageDetailsModel>();
            // The queue keeps this order, so rows arrive in sorted order; the views sort again on
            // their own.
            imageFiles.Sort();

            foreach (var file in imageFiles)
                try
                {
                    token.ThrowIfCancellationRequested();

                    var imageDetailsModel = new ImageDetailsModel
                    {
                        Path = file,
                        FileNameWithoutExtension = Path.GetFileNameWithoutExtension(file),
                        FileName = Path.GetFileName(file),
                        Extension = Path.GetExtension(file),
                        IsEditing = false,
                        IsSelected = false,
                        ImageModel = SelectedCatalogs[CurrentLevel].CapsInFolder.SingleOrDefault(x => x.Name == Path.GetFileName(file))
                    };

                    // A file that the folder's info.cpi does not list yet joins it and the list.
                    if (imageDetailsModel.ImageModel == null)
                    {
                        // Invoke waits, so the new model is in CapsInFolder before the next file
                        // is matched.
                        Application.Current.Dispatcher.Invoke(() => AddToViewListWithImages(imageDetailsModel.Path));
                        continue;
                    }

                    token.ThrowIfCancellationRequested();
                    imageList.Enqueue(imageDetailsModel);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is rethrown so the whole pass stops; LoadCatalogsImages ignores
                    // it. Any other per-file failure skips only that file.
                    throw;
                }
                catch (Exception)
                {
                }

            var continueDequeue = true;
            // Invoke waits for each addition, so a cancellation seen inside the lambda clears
            // continueDequeue before the loop checks it again.
            while (continueDequeue && imageList.TryDequeue(out var image))
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    try
                    {
                        token.ThrowIfCancellationRequested();
                        _imagesInChosenCatalog.Add(image);
                    }
                    catch (OperationCanceledException)
                    {
                        continueDequeue = false;
                    }
                }));
        }

        /// <summary>
        /// Runs detection again on the loaded scan, replaces the marked preview and shows the first
        /// cap.
        /// </summary>
        private async Task FindCapsOnLoadedScan()
        {
            ScanWithMarkedCapsAsImageSource = await _scanService.FindCapsOnLoadedScan();
            CropImage(0);
        }

        private void FolderListSelectionChanged(ImageDetailsModel model)
        {
            try
            {
                // A null model arrives when the list selection is cleared; the selected cap is
                // then left unchanged.
                if (model == null)
                {
                    return;
                }

                SelectedCapInFolder = model.ImageModel;
            }
            catch (Exception exception)
            {
                Logger.Error("FolderListSelectionChanged error", exception);
            }
        }

        private void ImagesInChosenCatalogTypedView_CollectionChanged(
            object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // ShowListSplitter is computed, so its change must be raised whenever the filtered
            // view changes.
            RaisePropertyChanged(nameof(ShowListSplitter));
        }

        /// <summary>
        /// A picked folder's depth is the number of backslash-separated parts of its relative path,
        /// e.g. "A\B" gives 2; LoadCatalogsData then opens it at that level and puts its subfolders
        /// in slot 3.
        /// </summary>
        private async Task LevelsCatalogsSelectionChanged(CatalogModel model)
        {
            if (model == null)
            {
                return;
            }

            var dirDeepLevel = model.DirRelativePath.Split('\\').Length;
            SelectedCapInFolder = null;

            await LoadCatalogsData(Path.Combine(_settings.DefaultFolderWithCollection, model.DirRelativePath), dirDeepLevel);
        }

        private async Task LoadCatalogsImages()
        {
            try
            {
                // The earlier load is cancelled before the list is cleared, so it cannot keep
                // adding old rows to the new list.
                CancelLoadingImagesInCatalog();
                var token = _loadCatalogCancellationToken.Token;

                var mainCatalog = _settings.DefaultFolderWithCollection;
                if (string.IsNullOrWhiteSpace(mainCatalog))
                {
                    return;
                }

                // The list is cleared even when no folder is chosen at this level, leaving it
                // empty.
                _imagesInChosenCatalog.Clear();
                if (SelectedCatalogs[CurrentLevel] == null)
                {
                    return;
                }

                var toLoadCatalog = Path.Combine(mainCatalog, SelectedCatalogs[CurrentLevel].DirRelativePath);
                // Extensions compare lower-case and without the dot, e.g. "Cap1.JPG" is kept when
                // "jpg" is in the list.
                var imageFiles = Directory.GetFiles(toLoadCatalog)
                    .Where(x => Configuration.AvailableExtensions.Contains(
                        Path.GetExtension(x).TrimStart('.').ToLower()))
                    .ToList();

                if (imageFiles.Any())
                {
                    MessengerInstance.Send(new InfoMessage(Properties.Resources.LoadingFilesFromFolder));
                }
                else
                {
                    MessengerInstance.Send(new NormalMessage(Properties.Resources.SelectedFolderDoesNotContainFiles));
                    return;
                }

                

                // If the token is already cancelled the task never starts and the await throws
                // OperationCanceledException, which the catch below ignores.
                await Task.Run(() => { FillViewListWithImages(imageFiles, token); }, token);

                MessengerInstance.Send(
                    new OkMessage($"{Properties.Resources.SuccessfullyLoadedPhotos} ({imageFiles.Count})"));
                // Runs a full garbage collection after every load.
                GC.Collect();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                MessengerInstance.Send(new ErrorMessage(Properties.Resources.ErrorWhileLoadingPhotosFromCatalog));
                Logger.Fatal("Error while loading photos from catalog", ex);
            }
        }

        private async Task LoadFirstLevelCatalogs()
        {
            await LoadCatalogsData();
        }

        private void MoveCapDown()
        {
            ImageResizedAndReadyAsImageSource = _scanService.MoveCapDown();
        }

        private void MoveCapLeft()
        {
            ImageResizedAndReadyAsImageSource = _scanService.MoveCapLeft();
        }

        private void MoveCapRight()
        {
            ImageResizedAndReadyAsImageSource = _scanService.MoveCapRight();
        }

        private void MoveCapUp()
        {
            ImageResizedAndReadyAsImageSource = _scanService.MoveCapUp();
        }

        private async Task OpenFileWithScan()
            {
            // OpenFileDialog filters alternate description and pattern separated by '|'. The
            // description-and-pattern pair holding the default scan extension, counted from 1, is
            // the dialog's starting filter.
            var extensions = "JPEG (*.jpg)| *.jpg;|" +
                             "Obraz PNG (*.png)| *.png;|" +
                             "BMP (*.bmp)| *.bmp;";
            // The split yields six entries, description then pattern; for a default of png the
            // first match is "Obraz PNG (*.png)" at index 2, and 2 / 2 + 1 gives filter 2. The
            // default scan extension must occur in one of the entries.
            var extensionsList = extensions.Split('|').ToList();
            var currentExtension =
                extensionsList.First(x => x.Contains(_settings.DefaultScanExtension));
            var filterIndex = extensionsList.IndexOf(currentExtension) / 2 + 1;

            var dlg = new OpenFileDialog
            {
                Filter = extensions,
                InitialDirectory = _settings.DefaultFolderWithScan,
                FilterIndex = filterIndex
            };
            if (dlg.ShowDialog() == true)
            {
                // The folder of the chosen scan becomes the dialog's starting folder next time.
                _settings.DefaultFolderWithScan = Path.GetDirectoryName(dlg.FileName);
                MessengerInstance.Send(new InfoMessage(string.Format(Properties.Resources.LoadingPhoto, dlg.FileName), 5000));
            }
            else
            {
                MessengerInstance.Send(
                    new WarningMessage(Properties.Resources.CorrectPhotoNotChosen));
                return;
            }

            try
            {
                // If loading fails, IsScanLoaded keeps its previous value and detection does not
                // run.
                await _scanService.LoadScan(dlg.FileName);
                IsScanLoaded = true;
                MessengerInstance.Send(new OkMessage(string.Format(
                    Properties.Resources.LoadedPhoto, dlg.FileName)));
            }
            catch (Exception exception)
            {
                MessengerInstance.Send(new ErrorMessage(
                    string.Format(Properties.Resources.CorrectPhotoNotChosenErrorOccured, exception.InnerException)));
                Logger.Error("Correct photo not chosen. Error occured", exception);
                return;
            }

            // Caps are detected straight after loading, and the first one is cropped for the
            // preview.
            ScanWithMarkedCapsAsImageSource = await _scanService.FindCapsOnLoadedScan();
            CropImage(0);
        }

        private void OpenZoomedScan()
        {
            var viewModel = ViewModelLocator.Instance.ZoomedScanViewModel;
            _dialogService.ShowDialog(viewModel);
        }

        /// <summary>
        /// Only these three commands are re-queried when the loaded flags change.
        /// </summary>
        private void RaiseCommands()
        {
            LoadFirstLevelCatalogsCommand.RaiseCanExecuteChanged();
            ShowNextCapCommand.RaiseCanExecuteChanged();
            ShowPreviousCapCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Saves the current crop in one of two ways. With the dialog enabled the user picks the
        /// file, which must lie under the collection folder; otherwise the path is built from the
        /// chosen folder and NameOfNewCap with the default extension, and an existing file is
        /// refused. Each successful save moves on to the next cap.
        /// </summary>
        private void SaveFileWithCap()
        {
            if (_settings.ShowConfirmDialogBeforeSaveCap)
            {
                var dlg = new SaveFileDialog()
                {
                    Filter = "JPEG (*.jpg)| *.jpg;|" +
                             "Obraz PNG (*.png)| *.png;|" +
                             "BMP (*.bmp)| *.bmp;",
                    FileName = NameOfNewCap
                };
                if (dlg.ShowDialog() == true)
                {
                    // The check is a substring test on the chosen path text.
                    if (!dlg.FileName.Contains(_settings.DefaultFolderWithCollection))
                    {
                        MessengerInstance.Send(new ErrorMessage(Properties.Resources
                            .CapMustBeSavedInsideFolderWithCollection));
                        return;
                    }

                    SaveImage(Path.Combine(Path.GetDirectoryName(dlg.FileName),
                        Path.GetFileNameWithoutExtension(dlg.FileName)), Path.GetExtension(dlg.FileName));
                    // Only a cap saved into the chosen folder joins its list and info.cpi; another
                    // folder takes it in when it is opened.
                    var folder = SelectedCatalogs[CurrentLevel];
                    if (folder != null && string.Equals(Path.GetDirectoryName(dlg.FileName),
                        Path.Combine(_settings.DefaultFolderWithCollection, folder.DirRelativePath), StringComparison.OrdinalIgnoreCase))
                    {
                        AddToViewListWithImages(dlg.FileName);
                    }
                    SearchCapName = string.Empty;
                }
                else
                {
                    MessengerInstance.Send(new NormalMessage(Properties.Resources.PhotoWasNotSaved));
                }
            }
            else
            {
                if (IsMainCatalogLoaded && SelectedCatalogs[CurrentLevel] != null &&
                    !string.IsNullOrWhiteSpace(NameOfNewCap))
                {
                    var extension = _settings.DefaultExtension;
                    // With collection "C:\Caps", folder "A\B" and name "cap1", the file becomes
                    // "C:\Caps\A\B\cap1" plus "." and the default extension.
                    var fullPath = Path.Combine(_settings.DefaultFolderWithCollection,
                        SelectedCatalogs[CurrentLevel].DirRelativePath,
                        NameOfNewCap);
                    if (!File.Exists(fullPath + "." + extension))
                    {
                        SaveImage(fullPath, "." + extension);
                        AddToViewListWithImages(fullPath + "." + extension);

                        // Clearing the name also empties the typed-name preview and collapses its
                        // panel.
                        NameOfNewCap = string.Empty;
                        SearchCapName = string.Empty;
                    }
                    else
                    {
                        MessengerInstance.Send(new ErrorMessage(Properties.Resources.FileAlreadyExists));
                    }
                }
                else
                {
                    // When the folder lists are not loaded but a folder and a name are present,
                    // neither branch applies and nothing is reported.
                    if (SelectedCatalogs[CurrentLevel] == null)
                    {
                        MessengerInstance.Send(new ErrorMessage(Properties.Resources.ChooseCorrectFolderNameRight));
                    }
                    else if (string.IsNullOrWhiteSpace(NameOfNewCap))
                    {
                        MessengerInstance.Send(new ErrorMessage(Properties.Resources.ChooseCorrectNameRight));
                    }
                }
            }
        }

        /// <summary>
        /// The service gets the path without extension and the extension with its leading dot;
        /// afterwards the next cap is cropped.
        /// </summary>
        private void SaveImage(string fullPath, string extension)
        {
            _scanService.SaveImage(fullPath, extension);
            CropImage(1);
        }

        private void SearchInBrowser()
        {
            var internetBrowser = new InternetBrowser("mainSearch", SearchCapName);
            internetBrowser.Show();
        }

        private static void SearchInBrowserByImage()
        {
            var internetBrowser = new InternetBrowser("searchPictogram", string.Empty);
            internetBrowser.Show();
        }

        /// <summary>
        /// The chosen model is replaced by the instance with the same DirName from the current
        /// level's list, or null when none matches; the file list is not reloaded here.
        /// </summary>
        private void SelectedCatalogForNewCapSelectionChanged(CatalogModel model)
        {
            if (model == null)
                return;
            SelectedCapInFolder = null;
            SelectedCatalogs[CurrentLevel] = LevelsCatalogs[CurrentLevel]
                .FirstOrDefault(x => x.DirName == model.DirName);
        }

        private void ShowNextImage()
        {
            CropImage(1);
        }

        private void ShowPreviousImage()
        {
            CropImage(-1);
        }

        /// <summary>
        /// Sorts the backing list in place and raises the view property so bindings read it again;
        /// IsSorting is cleared in finally, including after an error or an early return.
        /// </summary>
        private void SortCapsInCurrentFolder()
        {
            try
            {
                if (IsSorting)
                {
                    return;
                }

                if (SelectedCatalogs[CurrentLevel] == null || SelectedCatalogs[CurrentLevel].CapsInFolder == null)
                {
                    return;
                }

                IsSorting = true;
                MessengerInstance.Send(new InfoMessage(Properties.Resources.SortingWait));

                _imagesInChosenCatalog.Sort();
                RaisePropertyChanged(nameof(ImagesInChosenCatalogView));

                MessengerInstance.Send(new InfoMessage(Properties.Resources.SortingSuccessfull, 5000));
            }
            catch (Exception e)
            {
                MessengerInstance.Send(new WarningMessage(Properties.Resources.ErrorDuringSortingOccured));
                Logger.Error("Error during sorting occured", e);
            }
            finally
            {
                IsSorting = false;
            }
        }

        private void StoopCapLeft()
        {
            ImageResizedAndReadyAsImageSource = _scanService.StoopCapLeft();
        }

        private void StoopCapRight()
        {
            ImageResizedAndReadyAsImageSource = _scanService.StoopCapRight();
        }

        /// <summary>
        /// A null level slot has nothing to detach.
        /// </summary>
        private void UnbindLevelCatalogs(IEnumerable<CatalogModel> levelsCatalogs)
        {
            if (levelsCatalogs == null) return;

            foreach (var catalog in levelsCatalogs) catalog.PropertyChanged -= CatalogModelPropertyChanged;
        }

        private void UnbindLevelsCatalogs()
        {
            foreach (var levelsCatalog in LevelsCatalogs) UnbindLevelCatalogs(levelsCatalog);

            // The list is emptied after detaching, so LoadCatalogsData must add the five slots
            // again before any index is used.
            LevelsCatalogs.Clear();
        }

        /// <summary>
        /// Refilters the typed-name view; an empty or blank name collapses the panel to 0, and any
        /// other name opens it at the height saved in settings.
        /// </summary>
        private void UpdateBottomCapsPreview()
        {
            ImagesInChosenCatalogTypedView.Refresh();

            if (string.IsNullOrWhiteSpace(NameOfNewCap))
            {
                BottomPicturesPreviewHeight = new GridLength(0);
                return;
            }

            BottomPicturesPreviewHeight = new GridLength(_settings.FilteredPicturesListViewHeight);
        }
    }
}
