/*
 * Drives the main window of a tool that finds round caps on a scanned image and files cropped
 * pictures of them into a folder collection. OpenFileWithScan loads a scan into imgOriginal.
 * FindCapsOnLoadedScan detects circles with OpenCV's Hough transform and sorts them. CropImage
 * cuts the current circle out of a padded copy, applies the user's nudges and rotation, resizes it
 * and hands it to the view, and SaveImage writes it and steps to the next circle. Separately,
 * LoadCatalogsData reads the collection folder one level at a time into five-slot lists and starts
 * a background thread that fills the image list of the catalog at CurrentLevel; SaveFileWithCap
 * joins both paths by writing into that catalog and registering the file through
 * AddToViewListWithImages.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CapPerformer.Extensions;
using CapPerformer.Models.MainWindow;
using CapPerformer.Models.Settings;
using CapPerformer.Other;
using CapPerformer.ViewModels.Common;
using CapPerformer.Views;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using GalaSoft.MvvmLight.CommandWpf;
using Microsoft.Win32;

namespace CapPerformer.ViewModels
{
    /// <summary>
    /// Holds both the scan-cropping state and the catalog browsing state. The commands built in
    /// PrepareCommands are its entry points from the view, and Properties.Settings.Default supplies
    /// the folders, extension lists and crop sizes.
    /// </summary>
    public class MainViewModel : BaseViewModel
    {
        private string _searchCapName;
        private CatalogModel _levelsCatalogsSelectedCatalogModel;
        private bool _updateSelectedCatalog = true;
        /// <summary>
        /// Index into the five-slot SelectedCatalogs and LevelsCatalogs; LoadCatalogsData sets it
        /// to the depth of the folder it last loaded, so it stays within 0 to 4 as long as folder
        /// depths do.
        /// </summary>
        private int _currentLevel;
        private ImageModel _selectedCapInFolder;
        private string _nameOfNewCap;

        private bool _isMainCatalogLoaded;
        private bool _isScanLoaded;

        /// <summary>
        /// Two view sources share one collection so each view keeps its own filter and sort: this
        /// one shows every image of the chosen catalog.
        /// </summary>
        private readonly CollectionViewSource _imagesInChosenCatalogSource;
        /// <summary>
        /// This source feeds the bottom preview strip and gets the name-prefix filter set in the
        /// constructor.
        /// </summary>
        private readonly CollectionViewSource _imagesInChosenCatalogTypedSource;
        private readonly ObservableCollection<ImageDetailsModel> _imagesInChosenCatalog = new ObservableCollection<ImageDetailsModel>();
        private ObservableCollection<CatalogModel> _catalogsInRightList;
        /// <summary>
        /// Slot i holds the subfolders shown for depth i; LoadCatalogsData fills slot level + 1
        /// with the children of the folder it loads, so slot 0 is never filled there.
        /// </summary>
        private ObservableCollection<ObservableCollection<CatalogModel>> _levelsCatalogs;
        private ObservableCollection<CatalogModel> _selectedCatalogs;

        private int _bottomPicturesPreviewHeight;

        /// <summary>
        /// Backing values of the two persisted crop settings; their setters write to the settings
        /// file and redo detection or cropping.
        /// </summary>
        private int _radiusOfCapturedImage;
        private int _sizeOfReadyImage;
        /// <summary>
        /// Manual nudges of the crop window in pixels and of the rotation in degrees, added to the
        /// detected circle in CropImage and reset to zero whenever another circle is shown or an
        /// image is saved.
        /// </summary>
        private int upDownMovement;
        private int leftRightMovement;
        private double rotateAngle;

        /// <summary>
        /// The loaded scan as read from disk; FindCapsOnLoadedScan derives the three images below
        /// from it.
        /// </summary>
        private Mat imgOriginal;
        /// <summary>
        /// imgResultBgr is the scan with the detected circles drawn on it, imgToSave the scan
        /// padded by 400 pixels of gray on every side, and imgResizedAndReady the last cropped and
        /// resized cap that SaveImage writes.
        /// </summary>
        private Image<Bgr, byte> imgResultBgr;
        private Image<Bgr, byte> imgToSave;
        private Image<Bgr, byte> imgResizedAndReady;
        private CircleF[] houghCircles;
        /// <summary>
        /// Zero-based position of the shown circle in houghCircles; CropImage only moves it within
        /// 0 to Length - 1.
        /// </summary>
        private int houghCirclesIterator;
        /// <summary>
        /// Replaced by a new source on each LoadCatalogsData call after the old one is cancelled,
        /// so only the latest background image load keeps running.
        /// </summary>
        private CancellationTokenSource loadCatalogCancellationToken = new CancellationTokenSource();

        /// <summary>
        /// Step sizes of the nudge commands: two pixels per move and one degree per rotation.
        /// </summary>
        private const int Drop = 2;
        private const double DropAngle = 1;

        public MainViewModel()
        {
            // Both flags start false, which disables every command whose CanExecute depends on
            // them until a scan or a catalog is loaded.
            IsScanLoaded = false;
            IsMainCatalogLoaded = false;

            // Going through the properties runs their setters; with no scan loaded,
            // FindCapsOnLoadedScan returns at once and CropImage does nothing because houghCircles
            // is still null, so only the settings write happens.
            RadiusOfCapturedImage = Properties.Settings.Default.radius_of_captured_image;
            SizeOfReadyImage = Properties.Settings.Default.size_of_ready_image;
            SearchCapName = string.Empty;
            BottomPicturesPreviewHeight = 0;

            _imagesInChosenCatalogSource = new CollectionViewSource { Source = _imagesInChosenCatalog };
            _imagesInChosenCatalogTypedSource = new CollectionViewSource { Source = _imagesInChosenCatalog };

            // Case-insensitive prefix match against the typed name; an empty name matches every
            // file because StartsWith("") is true. For example, typing "Co" keeps "cola.jpg" and
            // hides "fanta.jpg".
            ImagesInChosenCatalogTypedView.Filter = o => (o as ImageDetailsModel).FileName.ToLower().StartsWith(NameOfNewCap.ToLower());

            // Both views sort by file name, so batches added in any order by the parallel loader
            // still appear alphabetically.
            var sort = new SortDescription("FileName", ListSortDirection.Ascending);
            ImagesInChosenCatalogView.SortDescriptions.Add(sort);
            ImagesInChosenCatalogTypedView.SortDescriptions.Add(sort);

            // An empty argument makes LoadCatalogsData use the collection root from the settings,
            // so a configured collection is opened at start-up.
            if (Properties.Settings.Default.default_folder_with_collection != string.Empty)
            {
                LoadCatalogsData("");
            }
        }

        /// <summary>
        /// Runs when a view is registered and pushes the current cropped cap and annotated scan
        /// into it, so a view attached after work has started shows the same state; each image is
        /// sent only if it exists.
        /// </summary>
        protected sealed override async void CustomRegisterWindow(UserControl uc)
        {
            if (imgResizedAndReady != null)
            { await Context.UpdateImageOfCroppedCap(imgResizedAndReady.Copy()); }
            if (imgResultBgr != null)
            { await Context.UpdateScan(imgResultBgr); }
        }

        #region Commands & Command Properties

        public RelayCommand SearchInBrowserCommand { get; private set; }
        public RelayCommand SearchInBrowserByImageCommand { get; private set; }
        public RelayCommand ShowNextCapCommand { get; private set; }
        public RelayCommand ShowPreviousCapCommand { get; private set; }
        public RelayCommand CreateNewFolderCommand { get; private set; }
        public RelayCommand OpenFileWithScanCommand { get; private set; }
        public RelayCommand ConnectWithWebsiteCommand { get; private set; }
        public RelayCommand SaveFileWithCapCommand { get; private set; }
        public RelayCommand MoveCroppedCapLeftCommand { get; private set; }
        public RelayCommand MoveCroppedCapRightCommand { get; private set; }
        public RelayCommand MoveCroppedCapDownCommand { get; private set; }
        public RelayCommand MoveCroppedCapUpCommand { get; private set; }
        public RelayCommand StoopCroppedCapLeftCommand { get; private set; }
        public RelayCommand StoopCroppedCapRightCommand { get; private set; }
        public RelayCommand<object> FolderListSelectionChangedCommand { get; private set; }
        public RelayCommand<object> LevelsCatalogsSelectionChangedCommand { get; private set; }
        public RelayCommand<ListView> SizeOfMainListChangedCommand { get; private set; }
        public RelayCommand<object> SelectedCatalogForNewCapSelectionChangedCommand { get; private set; }
        public RelayCommand NewNameOfCapOnFocusCommand { get; private set; }
        public RelayCommand LoadFirstLevelCatalogsCommand { get; private set; }
        #endregion

        /// <summary>
        /// Builds every command once; the CanExecute lambdas read IsScanLoaded, IsMainCatalogLoaded
        /// and houghCircles, so those values decide which buttons are enabled.
        /// </summary>
        protected sealed override void PrepareCommands()
        {
            base.PrepareCommands();

            // Opens a browser window with the "mainSearch" mode and the typed search text; enabled
            // only while that text is non-empty.
            SearchInBrowserCommand = new RelayCommand(
                () =>
                {
                    new InternetBrowser(null, "mainSearch", SearchCapName).Show();
                },
                () =>
                {
                    return !string.IsNullOrEmpty(SearchCapName);
                });

            SearchInBrowserByImageCommand = new RelayCommand(
                () =>
                {
                    new InternetBrowser(null, "searchPictogram", string.Empty).Show();
                });

            ShowNextCapCommand = new RelayCommand(
                ShowNextImage,
                () =>
                {
                    return IsScanLoaded;
                });

            ShowPreviousCapCommand = new RelayCommand(
                ShowPreviousImage,
                () =>
                {
                    return IsScanLoaded;
                });

            // Shows the new-folder dialog starting from the relative path of the catalog last
            // loaded; only when the dialog returns true is the chosen path and list type passed to
            // AddNewCatalog.
            CreateNewFolderCommand = new RelayCommand(
                () =>
                {
                    NewCatalogView ncw = new NewCatalogView(LevelsCatalogsSelectedCatalogModel.DirRelativePath);
                    var res = ncw.ShowDialog();
                    if (res == true)
                    {
                        AddNewCatalog(ncw.Path, ncw.ListType);
                    }
                },
                () =>
                {
                    return IsMainCatalogLoaded;
                });

            OpenFileWithScanCommand = new RelayCommand(
                OpenFileWithScan);

            SaveFileWithCapCommand = new RelayCommand(SaveFileWithCap,
                () =>
                {
                    // With the confirm box enabled the name can be chosen in the save dialog, so
                    // an empty NameOfNewCap is allowed only in that mode.
                    return IsScanLoaded && (!string.IsNullOrEmpty(NameOfNewCap) || Properties.Settings.Default.display_confirm_box_before_save_photo);
                });

            ConnectWithWebsiteCommand = new RelayCommand(
                () =>
                {
                    ViewModelLocator.Instance.ChangeCurrentViewModel(ViewModelLocator.Instance.ConnectWithWebsiteViewModel);
                });

            // Pictures
            NewNameOfCapOnFocusCommand = new RelayCommand(() =>
            {
                SelectedCapInFolder = null;
            });
            SelectedCatalogForNewCapSelectionChangedCommand = new RelayCommand<object>(SelectedCatalogForNewCapSelectionChanged);

            FolderListSelectionChangedCommand = new RelayCommand<object>(FolderListSelectionChanged);
            LevelsCatalogsSelectionChangedCommand = new RelayCommand<object>(LevelsCatalogsSelectionChanged);
            // Reloads the folder tree from the collection root, resetting all five levels.
            LoadFirstLevelCatalogsCommand = new RelayCommand(() =>
            {
                LoadCatalogsData("");
            }, () => IsMainCatalogLoaded);

            // Adds to leftRightMovement, which CropImage adds to the window's X offset; moving the
            // window right shifts the cap left in the result. With Center.X 500 and radius 100 the
            // offset goes from 800 to 802. CropImage(0) recrops the same circle.
            MoveCroppedCapLeftCommand = new RelayCommand(() =>
            {
                leftRightMovement += Drop;
                CropImage(0);
            }, () =>
            {
                // All six nudge commands need a loaded catalog and at least one detected circle,
                // since CropImage indexes houghCircles.
                return IsMainCatalogLoaded && houghCircles != null && houghCircles.Any();
            });

            MoveCroppedCapRightCommand = new RelayCommand(() =>
            {
                leftRightMovement -= Drop;
                CropImage(0);
            }, () =>
            {
                return IsMainCatalogLoaded && houghCircles != null && houghCircles.Any();
            });

            // Subtracting moves the crop window up in image coordinates, so the cap appears lower
            // in the result.
            MoveCroppedCapDownCommand = new RelayCommand(() =>
            {
                upDownMovement -= Drop;
                CropImage(0);
            }, () =>
            {
                return IsMainCatalogLoaded && houghCircles != null && houghCircles.Any();
            });

            MoveCroppedCapUpCommand = new RelayCommand(() =>
            {
                upDownMovement += Drop;
                CropImage(0);
            }, () =>
            {
                return IsMainCatalogLoaded && houghCircles != null && houghCircles.Any();
            });

            // Rotate counts positive angles one way and negative the other; each press adds or
            // removes one degree, applied to the padded window before the final square is cut.
            StoopCroppedCapLeftCommand = new RelayCommand(() =>
            {
                rotateAngle -= DropAngle;
                CropImage(0);
            }, () =>
            {
                return IsMainCatalogLoaded && houghCircles != null && houghCircles.Any();
            });

            StoopCroppedCapRightCommand = new RelayCommand(() =>
            {
                rotateAngle += DropAngle;
                CropImage(0);
            }, () =>
            {
                return IsMainCatalogLoaded && houghCircles != null && houghCircles.Any();
            });
        }

        #region Properties

        public string SearchCapName
        {
            get { return _searchCapName; }
            set { Set(() => SearchCapName, ref _searchCapName, value); }
        }

        /// <summary>
        /// Catalog model of the folder that LoadCatalogsData last opened; the new-folder dialog
        /// starts from its relative path.
        /// </summary>
        public CatalogModel LevelsCatalogsSelectedCatalogModel
        {
            get
            {
                return _levelsCatalogsSelectedCatalogModel;
            }
            set
            {
                Set(() => LevelsCatalogsSelectedCatalogModel, ref _levelsCatalogsSelectedCatalogModel, value);
            }
        }

        public bool OnlyUpdateSelectedCatalog
        {
            get
            {
                return _updateSelectedCatalog;
            }
            set
            {
                Set(() => OnlyUpdateSelectedCatalog, ref _updateSelectedCatalog, value);
            }
        }

        public int CurrentLevel
        {
            get
            {
                return _currentLevel;
            }
            set
            {
                Set(() => CurrentLevel, ref _currentLevel, value);
            }
        }

        /// <summary>
        /// Selecting a cap from the image list sets this; a change to a non-null value also updates
        /// the current catalog's cap list.
        /// </summary>
        public ImageModel SelectedCapInFolder
        {
            get
            {
                return _selectedCapInFolder;
            }
            set
            {
                if (Set(() => SelectedCapInFolder, ref _selectedCapInFolder, value))
                {
                    if (value != null)
                    {
                        // Detached first, so repeated selections keep the handler attached once.
                        SelectedCatalogs[CurrentLevel].PropertyChanged -= CatalogModelPropertyChanged;
                        SelectedCatalogs[CurrentLevel].PropertyChanged += CatalogModelPropertyChanged;

                        // First throws when no entry of the current catalog has the same
                        // ControlSum, and the indexer result is null when no catalog is selected
                        // at this level; FolderListSelectionChanged catches and logs either case.
                        SelectedCatalogs[CurrentLevel].CapsInFolder.Replace(SelectedCatalogs[CurrentLevel].CapsInFolder.First(x => x.ControlSum == value.ControlSum), value);
                    }
                }
            }
        }

        public string NameOfNewCap
        {
            get
            {
                // Null is turned into an empty string on first read, so the preview filter can
                // call ToLower on it safely.
                return _nameOfNewCap ?? (_nameOfNewCap = string.Empty);
            }
            set
            {
                // The preview strip is refreshed only when the value really changes.
                if (Set(() => NameOfNewCap, ref _nameOfNewCap, value))
                {
                    UpdateBottomCapsPreview();
                }
            }
        }

        public bool IsMainCatalogLoaded
        {
            get
            {
                return _isMainCatalogLoaded;
            }
            set
            {
                Set(() => IsMainCatalogLoaded, ref _isMainCatalogLoaded, value);
            }
        }

        public bool IsScanLoaded
        {
            get
            {
                return _isScanLoaded;
            }
            set
            {
                Set(() => IsScanLoaded, ref _isScanLoaded, value);
            }
        }

        public ICollectionView ImagesInChosenCatalogView
        {
            get
            {
                return _imagesInChosenCatalogSource.View;
            }
        }

        public ICollectionView ImagesInChosenCatalogTypedView
        {
            get
            {
                return _imagesInChosenCatalogTypedSource.View;
            }
        }

        public string ImageCounterText
        {
            get
            {
                // Shows the one-based position and the total, e.g. iterator 0 of 5 circles gives 1
                // and 5; it is computed, so callers raise its change by hand after moving the
                // iterator.
                return houghCircles?.Length > 0 ? string.Format(Properties.Resources.ProcessingNumberOutOfNumberRecognizedCaps, houghCirclesIterator + 1, houghCircles.Length) : string.Empty;
            }
        }

        public ObservableCollection<CatalogModel> CatalogsInRightList
        {
            get { return _catalogsInRightList ?? (_catalogsInRightList = new ObservableCollection<CatalogModel>()); }
        }

        /// <summary>
        /// Filled with five null slots by LoadCatalogsData at level 0; indexing before that first
        /// load would be out of range.
        /// </summary>
        public ObservableCollection<ObservableCollection<CatalogModel>> LevelsCatalogs
        {
            get { return _levelsCatalogs ?? (_levelsCatalogs = new ObservableCollection<ObservableCollection<CatalogModel>>()); }
        }

        /// <summary>
        /// Five slots, one per depth, each holding the catalog chosen at that depth or null.
        /// </summary>
        public ObservableCollection<CatalogModel> SelectedCatalogs
        {
            get
            {
                return _selectedCatalogs ?? (_selectedCatalogs = new ObservableCollection<CatalogModel>());
            }
        }

        public int BottomPicturesPreviewHeight
        {
            get
            {
                return _bottomPicturesPreviewHeight;
            }
            set
            {
                Set(() => BottomPicturesPreviewHeight, ref _bottomPicturesPreviewHeight, value);
            }
        }

        public int RadiusOfCapturedImage
        {
            get
            {
                return _radiusOfCapturedImage;
            }
            set
            {
                // The radius also sets Hough's minimum circle distance and its radius range, so a
                // changed value is saved and detection runs again on the loaded scan.
                if (Set(() => RadiusOfCapturedImage, ref _radiusOfCapturedImage, value))
                {
                    Properties.Settings.Default.radius_of_captured_image = value;
                    Properties.Settings.Default.Save();

                    FindCapsOnLoadedScan();
                }
            }
        }

        public int SizeOfReadyImage
        {
            get
            {
                return _sizeOfReadyImage;
            }
            set
            {
                // The output size only affects the final resize, so a change just recrops the
                // current circle.
                if (Set(() => SizeOfReadyImage, ref _sizeOfReadyImage, value))
                {
                    Properties.Settings.Default.size_of_ready_image = value;
                    Properties.Settings.Default.Save();

                    CropImage(0);
                }
            }
        }
        #endregion

        #region Image Functions

        /// <summary>
        /// Function to load data from working directory about the images inside.
        /// </summary>
        /// <param name="parameters"></param>
        private void FillViewListWithImages(object parameters)
        {
            // Runs on the low-priority thread started by LoadCatalogsData; the argument must be a
            // FillViewListWithImagesParams, and a failed cast ends in the general catch below.
            try
            {
                FillViewListWithImagesParams p = (FillViewListWithImagesParams)parameters;
                var selectedDir = Properties.Settings.Default.default_folder_with_collection;
                if (string.IsNullOrEmpty(selectedDir))
                {
                    return;
                }

                // Invoke blocks until the UI thread has cleared the list, so no stale item from an
                // earlier catalog can arrive after new ones.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    _imagesInChosenCatalog.Clear();
                }));

                // At level 0 only a folder tree is shown and the slot can be empty, so nothing
                // more is loaded.
                if (SelectedCatalogs[CurrentLevel] == null)
                {
                    return;
                }

                // Entries of the setting are compared with the file extension without its dot and
                // in lower case, so they must be written like "jpg,png".
                var supportedExtensions = Properties.Settings.Default.available_extensions.Split(',').ToList();
                var files = Directory.GetFiles(selectedDir + "\\" + SelectedCatalogs[CurrentLevel].DirRelativePath).Where(s => supportedExtensions.Contains(Path.GetExtension(s).TrimStart('.').ToLower())).ToList();
                if (files.Any())
                {
                    // A long display time keeps the loading message up until the success message
                    // below replaces it.
                    StatusInfoViewModel.SetNewMessage(Properties.Resources.LoadingFilesFromFolder, new StatusLevelInfo(), 100000);
                }
                else
                {
                    StatusInfoViewModel.SetNewMessage(Properties.Resources.SelectedFolderDoesNotContainFiles, new StatusLevelWarning(), 5000);
                    return;
                }

                // The token is the one LoadCatalogsData created for this run; cancelling it stops
                // the loop when the user moves to another folder.
                ParallelOptions parOpts = new ParallelOptions
                {
                    CancellationToken = p.CancellationTokenSource.Token,
                    MaxDegreeOfParallelism = Environment.ProcessorCount
                };

                var buffer = new ConcurrentQueue<ImageDetailsModel>();
                object bufferLock = new object();
                // Each file is handled on a pool thread; files already known in CapsInFolder by
                // name are measured here, while unknown ones go to AddToViewListWithImages, which
                // also registers them in the catalog.
                Parallel.ForEach(files, parOpts, file =>
                {
                    parOpts.CancellationToken.ThrowIfCancellationRequested();

                    ImageDetailsModel imageDetailsModel = new ImageDetailsModel
                    {
                        Path = file,
                        FileNameWithoutExtension = Path.GetFileNameWithoutExtension(file),
                        FileName = Path.GetFileName(file),
                        Extension = Path.GetExtension(file),
                        IsEditing = false,
                        IsSelected = false,
                        ImageModel = SelectedCatalogs[CurrentLevel].CapsInFolder.ToList().Find(x => x.Name == Path.GetFileName(file))
                    };

                    if (imageDetailsModel.ImageModel == null)
                    {
                        // The item built above is dropped here; AddToViewListWithImages builds its
                        // own item on the UI thread and adds it to the list and to CapsInFolder.
                        AddToViewListWithImages(imageDetailsModel.Path);
                    }
                    else
                    {
                        // OnLoad decodes the whole image during EndInit, which gives the pixel
                        // size and releases the file afterwards.
                        BitmapImage image = new BitmapImage();
                        image.BeginInit();
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.UriSource = new Uri(file, UriKind.Absolute);
                        image.EndInit();

                        imageDetailsModel.Width = image.PixelWidth;
                        imageDetailsModel.Height = image.PixelHeight;
                        var info = new FileInfo(file);
                        imageDetailsModel.Size = Double.Parse(info.Length.ToString());

                        buffer.Enqueue(imageDetailsModel);

                        parOpts.CancellationToken.ThrowIfCancellationRequested();
                        // Items are passed to the UI in batches of more than 15 rather than one by
                        // one, which keeps dispatcher calls few while the list still fills
                        // gradually.
                        if (buffer.Count > 15)
                        {
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                            {
                                lock (bufferLock)
                                {
                                    // Starting at Count and stopping on the first failed dequeue
                                    // moves at most the items present when the loop began plus one
                                    // that arrives meanwhile; the lock keeps flushes from two
                                    // workers from interleaving.
                                    for (int i = buffer.Count; i >= 0; i--)
                                    {
                                        ImageDetailsModel result;
                                        if (!buffer.TryDequeue(out result))
                                        {
                                            break;
                                        }

                                        _imagesInChosenCatalog.Add(result);
                                    }
                                }
                            }));
                        }
                        parOpts.CancellationToken.ThrowIfCancellationRequested();
                    }
                });

                // Final flush after all workers finish, moving whatever stayed below the batch
                // threshold, e.g. the last 7 of 39 files.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    lock (bufferLock)
                    {
                        for (int i = buffer.Count; i >= 0; i--)
                        {
                            ImageDetailsModel result;
                            if (!buffer.TryDequeue(out result))
                            {
                                break;
                            }

                            _imagesInChosenCatalog.Add(result);
                        }
                    }
                }));

                StatusInfoViewModel.SetNewMessage(Properties.Resources.SuccessfullyLoadedPhotos, new StatusLevelOk(), 5000);
                GC.Collect();
            }
            catch (OperationCanceledException ex)
            {
                Logger.Debug(ex);
            }
            catch (Exception ex)
            {
                StatusInfoViewModel.SetNewMessage(Properties.Resources.ErrorWhileLoadingPhotosFromCatalog, new StatusLevelError(), 5000);
                Logger.Fatal(Properties.Resources.ErrorWhileLoadingPhotosFromCatalog + " :: ", ex);
            }
        }

        /// <summary>
        /// The registered view cast to MainView; the image updates below need it to be set.
        /// </summary>
        private MainView Context
        {
            get
            {
                return (MainView)BaseContext;
            }
        }

        /// <summary>
        /// Reapplies the prefix filter after each name change and shows the 150-pixel strip only
        /// while a name is typed.
        /// </summary>
        private void UpdateBottomCapsPreview()
        {
            ImagesInChosenCatalogTypedView.Refresh();

            if (string.IsNullOrEmpty(NameOfNewCap))
            {
                BottomPicturesPreviewHeight = 0;
            }
            else
            {
                BottomPicturesPreviewHeight = 150;
            }
        }

        /// <summary>
        /// To delete picture from loaded list and a folder.
        /// </summary>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public void DeleteFromViewListWithImages(string fullPath)
        {
            // Nothing happens unless the user answers Yes.
            if (MessageBox.Show(
                    string.Format(Properties.Resources.DoYouReallyWantToDelete, Path.GetFileName(fullPath)),
                    Properties.Resources.Warning, MessageBoxButton.YesNo,
                    MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            try
            {
                // The file is deleted before any list is touched, so a failed delete leaves the
                // lists unchanged and ends in the permission message below.
                File.Delete(fullPath);

                var itemForRemove = _imagesInChosenCatalog.FirstOrDefault(x => x.Path == fullPath);
                if (itemForRemove != null)
                    _imagesInChosenCatalog.Remove(itemForRemove);

                // DirectoryInfo(fullPath).Name gives the last path segment, i.e. the file name,
                // which is how caps are keyed in CapsInFolder.
                SelectedCatalogs[CurrentLevel].CapsInFolder.Remove(SelectedCatalogs[CurrentLevel].CapsInFolder.ToList().Find(x => x.Name == new DirectoryInfo(fullPath).Name));
                SelectedCatalogs[CurrentLevel].NumberInFolder--;
                StatusInfoViewModel.SetNewMessage(string.Format(Properties.Resources.SuccessfullyDeletedCap, fullPath), new StatusLevelOk(), 5000);

                _imagesInChosenCatalog.Remove(_imagesInChosenCatalog.FirstOrDefault(x => x.Path == fullPath));
            }
            catch (Exception ex)
            {
                StatusInfoViewModel.SetNewMessage(Properties.Resources.NotEnaughPermissionToDelete, new StatusLevelError(), 8000);
                Logger.Error(Properties.Resources.NotEnaughPermissionToDelete, ex);
            }
        }

        /// <summary>
        /// Queued on the UI thread with BeginInvoke, so it returns before the item is added. Used
        /// for files the loader finds without a model and after each save; it counts the file,
        /// computes its MD5, and inserts the new ImageModel into CapsInFolder in sorted position.
        /// </summary>
        public void AddToViewListWithImages(string fullPath)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                var newItem = new ImageDetailsModel
                {
                    Path = fullPath,
                    FileNameWithoutExtension = Path.GetFileNameWithoutExtension(fullPath),
                    FileName = Path.GetFileName(fullPath),
                    Extension = Path.GetExtension(fullPath),
                    IsEditing = false,
                    IsSelected = false
                };

                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(fullPath, UriKind.Absolute);
                image.EndInit();

                newItem.Width = image.PixelWidth;
                newItem.Height = image.PixelHeight;
                var info = new FileInfo(fullPath);
                newItem.Size = Double.Parse(info.Length.ToString());

                SelectedCatalogs[CurrentLevel].PropertyChanged += CatalogModelPropertyChanged;
                SelectedCatalogs[CurrentLevel].NumberInFolder++;

                string filename = Path.GetFileName(fullPath);
                // The MD5 of the file is passed with its name to the new ImageModel.
                string md5 = new FileInfo(fullPath).CreateMd5();
                ImageModel imageModel = new ImageModel(filename, md5);
                SelectedCatalogs[CurrentLevel].CapsInFolder.AddSorted(imageModel);
                newItem.ImageModel = imageModel;
                _imagesInChosenCatalog.Add(newItem);

                StatusInfoViewModel.SetNewMessage(Properties.Resources.SuccessfullySavedImage, new StatusLevelOk(), 5000);
            }));
        }

        /// <summary>
        /// Crop next Cap on Scan
        /// </summary>
        private void ShowNextImage()
        {
            // A new circle starts with no nudge or rotation, then CropImage(1) advances the
            // iterator if a later circle exists.
            upDownMovement = 0;
            leftRightMovement = 0;
            rotateAngle = 0;

            CropImage(1);
            RaisePropertyChanged(() => ImageCounterText);
        }

        /// <summary>
        /// Crop previous Cap on Scan
        /// </summary>
        private void ShowPreviousImage()
        {
            // Same as ShowNextImage but steps back; at the first circle the iterator stays at 0
            // and the same cap is recropped.
            upDownMovement = 0;
            leftRightMovement = 0;
            rotateAngle = 0;

            CropImage(-1);
            RaisePropertyChanged(() => ImageCounterText);
        }

        /// <summary>
        /// Creates croped Cap from Original Scan
        /// </summary>
        /// <param name="showNext">Parameter to choose Cap to be shown. It can be: -1, 0, 1. </param>
        private async void CropImage(int showNext)
        {
            // Does nothing until detection has found at least one circle. showNext 1 or -1 moves
            // the iterator only while it stays in range, and 0 recrops the current circle after a
            // nudge or a size change.
            if (houghCircles != null && houghCircles.Length > 0)
            {
                if (showNext == 1 && houghCirclesIterator < houghCircles.Length - 1)
                {
                    houghCirclesIterator++;
                }
                else if (showNext == -1 && houghCirclesIterator > 0)
                {
                    houghCirclesIterator--;
                }

                // Read straight from the settings, which the property setters keep equal to
                // RadiusOfCapturedImage and SizeOfReadyImage.
                int distanceFromCenterToBorder = Properties.Settings.Default.radius_of_captured_image;
                int sizeAfterResizing = Properties.Settings.Default.size_of_ready_image;

                // The +400 moves circle coordinates into the padded imgToSave. Example: centre
                // (1000, 700), radius 150, no nudge gives offsetX 1250 and offsetY 950.
                int offsetX = (int)houghCircles[houghCirclesIterator].Center.X - distanceFromCenterToBorder + leftRightMovement + 400;
                int offsetY = (int)houghCircles[houghCirclesIterator].Center.Y - distanceFromCenterToBorder + upDownMovement + 400;

                // The window is the cap square plus 200 pixels on each side; with the example it
                // spans 1050 to 1750 in X, centred on 1400, the circle's padded X. The margin
                // keeps gray padding, not cut corners, inside the square after rotation.
                imgToSave.ROI = new Rectangle(offsetX - 200, offsetY - 200, distanceFromCenterToBorder * 2 + 400, distanceFromCenterToBorder * 2 + 400);
                // Passing true keeps the rotated image at the window's size, so the fixed offsets
                // of the next step still point at the cap; uncovered corners fill with the same
                // gray as the padding.
                imgResizedAndReady = imgToSave.Rotate(rotateAngle, new Bgr(190, 190, 190), true);
                // Cuts the central 2r square back out, e.g. 300 by 300 for radius 150, i.e. the
                // circle's bounding box in the original plus nudges.
                imgResizedAndReady.ROI = new Rectangle(200, 200, distanceFromCenterToBorder * 2, distanceFromCenterToBorder * 2);
                imgResizedAndReady = imgResizedAndReady.Resize(sizeAfterResizing, sizeAfterResizing, Inter.Linear);

                // A copy goes to the view so the view holds its own image apart from
                // imgResizedAndReady.
                await Context.UpdateImageOfCroppedCap(imgResizedAndReady.Copy());
            }
        }

        /// <summary>
        /// To save image to disk.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        private void SaveImage(string path, string extension)
        {
            // The extension must match ".bmp" or ".png" exactly to pick those encoders; every
            // other value saves a JPEG with ".jpg" appended to the extension-less path.
            switch (extension)
            {
                case ".bmp":
                    using (Bitmap bitmap = imgResizedAndReady.ToBitmap()) bitmap.Save(path + ".bmp", ImageFormat.Bmp);
                    break;
                case ".png":
                    using (Bitmap bitmap = imgResizedAndReady.ToBitmap()) bitmap.Save(path + ".png", ImageFormat.Png);
                    break;
                default:
                    using (Bitmap bitmap = imgResizedAndReady.ToBitmap()) SaveJpeg(path + ".jpg", bitmap, 100);
                    break;
            }

            // After saving, the nudges reset and the next circle is cropped, so a scan can be
            // worked through by saving one cap after another.
            upDownMovement = 0;
            leftRightMovement = 0;
            rotateAngle = 0;

            CropImage(1);
            RaisePropertyChanged(() => ImageCounterText);
        }

        /// <summary>
        /// Function to open a scan in a new window and find all caps on it.
        /// </summary>
        private async void OpenFileWithScan()
        {
            // The filter comes from the save-extension setting, and the dialog opens in the folder
            // of the last scan.
            OpenFileDialog dlg = new OpenFileDialog
            {
                Filter = Properties.Settings.Default.available_extensions_save,
                InitialDirectory = Properties.Settings.Default.default_folder_with_scans
            };

            if (dlg.ShowDialog() == true)
            {
                // The chosen folder is saved so the next dialog starts there.
                Properties.Settings.Default.default_folder_with_scans = Path.GetDirectoryName(dlg.FileName);
                Properties.Settings.Default.Save();

                StatusInfoViewModel.SetNewMessage(string.Format(Properties.Resources.LoadingPhoto, dlg.FileName), new StatusLevelInfo(), 5000);
            }
            else
            {
                StatusInfoViewModel.SetNewMessage(Properties.Resources.CorrectPhotoNotChosen, new StatusLevelWarning(), 5000);
                return;
            }

            try
            {
                // Decoding runs on a pool thread so a large scan does not block the UI; the await
                // returns here on the UI thread.
                await Task.Run(() => imgOriginal = new Mat(dlg.FileName, LoadImageType.Color));

                IsScanLoaded = true;
                // A new scan starts at its first circle; detection below fills houghCircles.
                houghCirclesIterator = 0;

                StatusInfoViewModel.SetNewMessage(string.Format(Properties.Resources.LoadedPhoto, dlg.FileName), new StatusLevelOk(), 5000);
            }
            catch (Exception ex)
            {
                StatusInfoViewModel.SetNewMessage(string.Format(Properties.Resources.CorrectPhotoNotChosenErrorOccured, ex.InnerException), new StatusLevelError(), 5000);
                Logger.Error("#0001 ", ex);
                return;
            }

            // Reached when no exception occurred but the field is still null.
            if (imgOriginal == null)
            {
                StatusInfoViewModel.SetNewMessage(Properties.Resources.ErrorWhileLoadingPhoto, new StatusLevelError(), 5000);
                Logger.Error("#0002 imgOriginal = null");
                return;
            }

            GC.Collect();

            FindCapsOnLoadedScan();
        }

        /// <summary>
        /// Detects the caps, builds the annotated preview and the padded copy, sorts the circles
        /// and crops the current one. Also called when the radius changes, when it reuses the
        /// loaded scan.
        /// </summary>
        private async void FindCapsOnLoadedScan()
        {
            if (imgOriginal == null)
            {
                return;
            }

            // Single-channel 8-bit buffers the size of the scan for the gray, blurred and edge
            // stages.
            var imgGray = new Mat(imgOriginal.Size, DepthType.Cv8U, 1);
            var imgGrayAndBlurred = new Mat(imgOriginal.Size, DepthType.Cv8U, 1);
            var imgGrayBlurredAndCanny = new Mat(imgOriginal.Size, DepthType.Cv8U, 1);

            CvInvoke.CvtColor(imgOriginal, imgGray, ColorConversion.Bgr2Gray);
            CvInvoke.GaussianBlur(imgGray, imgGrayAndBlurred, new System.Drawing.Size(5, 5), 0.1, 0, BorderType.Reflect101);
            CvInvoke.Canny(imgGrayAndBlurred, imgGrayBlurredAndCanny, 100, 200, 3, false);

            // Runs on the blurred gray image; OpenCV's gradient method finds its own edges, with
            // 100 as the upper Canny threshold and 100 as the accumulator threshold. With radius
            // 100 circles must be at least 170 pixels apart and 50 to 150 pixels in radius.
            houghCircles = CvInvoke.HoughCircles(imgGrayAndBlurred, HoughType.Gradient, 1.5, Properties.Settings.Default.radius_of_captured_image * 1.7, 100, 100, Properties.Settings.Default.radius_of_captured_image / 2, (int)(Properties.Settings.Default.radius_of_captured_image * 1.5));
            imgResultBgr = imgOriginal.ToImage<Bgr, byte>();
            // The 400-pixel gray border on each side lets CropImage place its window around caps
            // near the scan's edge without leaving the image.
            imgToSave = new Image<Bgr, byte>(imgOriginal.Width + 800, imgOriginal.Height + 800);
            imgToSave.SetValue(new Bgr(190, 190, 190));
            // The ROI makes CopyTo write the scan into the centre of the padded image; it is then
            // reset to the full image so later ROIs in CropImage are relative to the padded
            // origin.
            imgToSave.ROI = new Rectangle(400, 400, imgOriginal.Width, imgOriginal.Height);
            imgOriginal.ToImage<Bgr, byte>().CopyTo(imgToSave);
            imgToSave.ROI = new Rectangle(0, 0, imgOriginal.Width + 800, imgOriginal.Height + 800);

            // Red outlines of thickness 2 mark each detection on the preview.
            foreach (CircleF circle in houghCircles)
            {
                imgResultBgr.Draw(circle, new Bgr(Color.Red), 2);
            }

            //Sorting
            int n = houghCircles.Length;

            // Bubble sort by 10·Y + X, which gives a rough top-to-bottom, left-to-right order. Y
            // weighs ten times more, but X can still win: (900, 100) has key 1900 and (100, 150)
            // key 1600, so the lower circle comes first. With no circles the loop runs once
            // without swapping.
            do
            {
                for (int i = 0; i < n - 1; ++i)
                {
                    if (10 * houghCircles[i].Center.Y + houghCircles[i].Center.X > 10 * houghCircles[i + 1].Center.Y + houghCircles[i + 1].Center.X)
                    {
                        CircleF temp = houghCircles[i];
                        houghCircles[i] = houghCircles[i + 1];
                        houghCircles[i + 1] = temp;
                    }
                }
                n--;
            }
            while (n > 1);
            //End of Sorting
            await Context.UpdateScan(imgResultBgr);

            // Crops the circle at the current iterator without moving it.
            CropImage(0);
        }

        /// <summary>
        /// Function to save created Cap to disk.
        /// </summary>
        private void SaveFileWithCap()
        {
            // With the confirm box on, the user picks the name, folder and format; otherwise the
            // cap is written straight into the catalog selected at the current level.
            if (Properties.Settings.Default.display_confirm_box_before_save_photo)
            {
                SaveFileDialog dlg = new SaveFileDialog
                {
                    Filter = Properties.Settings.Default.available_extensions_save,
                    FileName = NameOfNewCap
                };

                if (dlg.ShowDialog() == true)
                {
                    // SaveImage wants the path without extension and the extension separately; the
                    // dialog's full name is then registered in the image list.
                    SaveImage(Path.GetDirectoryName(dlg.FileName) + "\\" + Path.GetFileNameWithoutExtension(dlg.FileName), Path.GetExtension(dlg.FileName));
                    AddToViewListWithImages(dlg.FileName);
                }
                else
                {
                    StatusInfoViewModel.SetNewMessage(Properties.Resources.PhotoWasNotSaved, new StatusLevelNormal(), 5000);
                }
            }
            else
            {
                // Every condition must hold for the direct save: a loaded catalog tree, a selected
                // catalog at this level, and a typed name.
                if (IsMainCatalogLoaded && SelectedCatalogs[CurrentLevel] != null && SelectedCatalogs[CurrentLevel].ToString() != string.Empty &&
                    NameOfNewCap != string.Empty)
                {
                    string filePath = Path.Combine(Properties.Settings.Default.default_folder_with_collection, SelectedCatalogs[CurrentLevel].DirRelativePath, NameOfNewCap);
                    // An existing file is never overwritten here; the user is told and nothing
                    // changes.
                    if (!File.Exists(filePath + "." + Properties.Settings.Default.default_extension))
                    {
                        SaveImage(filePath, "." + Properties.Settings.Default.default_extension);
                        AddToViewListWithImages(filePath + "." + Properties.Settings.Default.default_extension);

                        // Clearing the name hides the preview strip through its setter, ready for
                        // the next cap.
                        NameOfNewCap = string.Empty;
                        SearchCapName = string.Empty;
                    }
                    else
                    {
                        MessageBox.Show(Properties.Resources.FileAlreadyExists);
                    }
                }
                else
                {
                    // Only the missing catalog and the empty name get a message.
                    if (SelectedCatalogs[CurrentLevel] == null)
                    {
                        MessageBox.Show(Properties.Resources.ChooseCorrectFolderNameRight);
                    }
                    else if (NameOfNewCap == string.Empty)
                    {
                        MessageBox.Show(Properties.Resources.ChooseCorrectNameRight);
                    }
                }
            }
        }

        /// <summary>
        /// Saves at the given quality, 100 from SaveImage; if no JPEG encoder is installed nothing
        /// is written and no error is raised.
        /// </summary>
        private void SaveJpeg(string path, Bitmap img, long quality)
        {
            var qualityParam = new EncoderParameter(Encoder.Quality, quality);
            ImageCodecInfo jpegCodec = GetEncoderInfo("image/jpeg");

            if (jpegCodec != null)
            {
                var encoderParams = new EncoderParameters(1);
                encoderParams.Param[0] = qualityParam;
                img.Save(path, jpegCodec, encoderParams);
            }
        }

        /// <summary>
        /// Linear search of the installed GDI+ encoders by MIME type; returns null when none
        /// matches.
        /// </summary>
        private ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            foreach (ImageCodecInfo encoder in ImageCodecInfo.GetImageEncoders())
            {
                if (encoder.MimeType == mimeType)
                {
                    return encoder;
                }
            }

            return null;
        }

        /// <summary>
        /// Add catalog (Folder)
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="level"></param>
        public void LoadCatalogsData(string sourcePath = "", int level = 0)
        {
            try
            {
                // A root load rebuilds both five-slot lists with nulls, which all later indexing
                // relies on.
                if (level == 0)
                {
                    LevelsCatalogs.Clear();
                    for (int i = 0; i < 5; i++)
                    {
                        LevelsCatalogs.Add(null);
                    }

                    SelectedCatalogs.Clear();
                    for (int i = 0; i < 5; i++)
                    {
                        SelectedCatalogs.Add(null);
                    }
                }

                // Slots below the new level are cleared so lists and selections of an earlier,
                // deeper branch disappear.
                for (int i = level + 1; i < 5; i++)
                {
                    LevelsCatalogs[i] = null;
                    SelectedCatalogs[i] = null;
                }

                var path = sourcePath == string.Empty ? Properties.Settings.Default.default_folder_with_collection : sourcePath;

                LevelsCatalogsSelectedCatalogModel = ExtensionMethods.LoadCatalogModel(new DirectoryInfo(path), false);
                var coll = new ObservableCollection<CatalogModel>();
                // Each subfolder's model is completed from its own meta file, whose name comes
                // from the settings.
                Directory.GetDirectories(path).ToList().ForEach(x =>
                    {
                        CatalogModel catalogModel = ExtensionMethods.LoadCatalogModel(new DirectoryInfo(x), false);
                        var pathMetaFile = Path.Combine(x, Properties.Settings.Default.name_of_meta_file_in_every_catalog);
                        ExtensionMethods.Deserialize(ref catalogModel, pathMetaFile);

                        coll.Add(catalogModel);
                    }
                    );
                // Slot 4 is the last, so children of a folder at depth 4 are read but not shown.
                if (level < 4)
                {
                    LevelsCatalogs[level + 1] = coll;
                }

                // Setting 0 first forces change notifications even when the level is already
                // current, so bindings to CurrentLevel refresh; at level 0 with 0 current no
                // notice is raised.
                CurrentLevel = 0;
                CurrentLevel = level;

                IsMainCatalogLoaded = true;

                // Cancel previous task if it is not completed yet.
                loadCatalogCancellationToken.Cancel();
                Thread threadFillViewListWithImages = new Thread(new ParameterizedThreadStart(FillViewListWithImages))
                {
                    Priority = ThreadPriority.Lowest
                };
                // The new token source is stored in the field as it is passed, so the next call
                // cancels this exact load. The thread runs at lowest priority to keep the UI
                // responsive.
                threadFillViewListWithImages.Start(new FillViewListWithImagesParams(_imagesInChosenCatalog, "ImagesInChosenCatalog", x => true, 999999, loadCatalogCancellationToken = new CancellationTokenSource()));
            }
            catch (DirectoryNotFoundException)
            {
                StatusInfoViewModel.SetNewMessage(Properties.Resources.RecentlyEditedFolderDoesNotExist, new StatusLevelError(), 80000);
            }
        }

        /// <summary>
        /// Add New Catalog => Folder
        /// </summary>
        /// <param name="fullPath"></param>
        /// <param name="listType"></param>
        /// <returns></returns>
        public void AddNewCatalog(string fullPath, string listType)
        {
            // Registers a folder made through the new-folder dialog: builds its model, tags its
            // list type, inserts it in its depth's list, and makes it the selection at the current
            // level.
            CatalogModel model = ExtensionMethods.LoadCatalogModel(new DirectoryInfo(fullPath), false);

            model.PropertyChanged += CatalogModelPropertyChanged;
            model.ListType = listType;

            // Depth is the count of backslash-separated parts of the relative path, so "a\b" gives
            // 2. Up to depth 4 it indexes the five-slot LevelsCatalogs, whose slot already holds a
            // list; a folder at depth 5 has no list shown.
            int catalogDeepness = model.DirRelativePath.Split('\\').Length;
            if (catalogDeepness < LevelsCatalogs.Count)
            {
                LevelsCatalogs[catalogDeepness].Add(model);
                // Sorting right after the add keeps the list in order, so the new folder shows at
                // its sorted place.
                LevelsCatalogs[catalogDeepness].Sort();
            }

            CatalogsInRightList.Sort();

            SelectedCatalogs[CurrentLevel] = model;
            SelectedCatalogs[CurrentLevel].PropertyChanged += CatalogModelPropertyChanged;
        }

        /// <summary>
        /// obj is the clicked ImageDetailsModel; its ImageModel becomes the selected cap, and
        /// exceptions from that setter are logged as "#003".
        /// </summary>
        private void FolderListSelectionChanged(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return;
                }

                ImageDetailsModel model = (ImageDetailsModel)obj;

                SelectedCapInFolder = model.ImageModel;
            }
            catch (Exception ex)
            {
                Logger.Error("#003", ex);
            }
        }

        /// <summary>
        /// Opening a folder loads its children one level deeper: "a\b" has depth 2, so its
        /// subfolders go into slot 3.
        /// </summary>
        private void LevelsCatalogsSelectionChanged(object obj)
        {
            if (obj == null)
            {
                return;
            }

            CatalogModel model = (CatalogModel)obj;
            int catalogDeepness = model.DirRelativePath.Split('\\').Length;
            // The selected cap is cleared before loading, because it belongs to the catalog being
            // left.
            SelectedCapInFolder = null;
            LoadCatalogsData(Path.Combine(Properties.Settings.Default.default_folder_with_collection, model.DirRelativePath), catalogDeepness);
        }

        /// <summary>
        /// Same as LevelsCatalogsSelectionChanged, but first records the chosen catalog as the
        /// selection at the current level, which the direct save path of SaveFileWithCap uses.
        /// </summary>
        private void SelectedCatalogForNewCapSelectionChanged(object obj)
        {
            if (obj == null)
            {
                return;
            }

            CatalogModel model = (CatalogModel)obj;
            int catalogDeepness = model.DirRelativePath.Split('\\').Length;
            SelectedCapInFolder = null;
            // The matching catalog for the current level is found by DirName before loading. The
            // result is null when no name matches, or at level 0, whose slot holds no list.
            SelectedCatalogs[CurrentLevel] = LevelsCatalogs[CurrentLevel]?.FirstOrDefault(x => x.DirName == model.DirName);
            LoadCatalogsData(Path.Combine(Properties.Settings.Default.default_folder_with_collection, model.DirRelativePath), catalogDeepness);
        }

        /// <summary>
        /// Called after a file rename; updates the cap model by its old name and the image list
        /// item by its old file name, each only if found.
        /// </summary>
        public void RenameCap(string oldValue, string newValue)
        {
            SelectedCatalogs[CurrentLevel].PropertyChanged += CatalogModelPropertyChanged;

            ImageModel itemForRename = SelectedCatalogs[CurrentLevel].CapsInFolder.ToList().Find(x => x.Name == oldValue);
            if (itemForRename != null)
            {
                itemForRename.Name = newValue;
            }

            ImageDetailsModel imageListItemForRename = _imagesInChosenCatalog.FirstOrDefault(x => x.FileName == oldValue);
            if (imageListItemForRename != null)
            {
                imageListItemForRename.FileName = newValue;
                // TrimEnd with the extension list and then with dots removes the extension, e.g.
                // "cola.jpg" becomes "cola" when "jpg" is listed.
                imageListItemForRename.FileNameWithoutExtension = newValue.TrimEnd(Properties.Settings.Default.available_extensions.Split(',').ToList()).TrimEnd(new[] { '.' });
                imageListItemForRename.Path = imageListItemForRename.Path.Replace(oldValue, newValue);
            }
        }
        #endregion
    }
}
