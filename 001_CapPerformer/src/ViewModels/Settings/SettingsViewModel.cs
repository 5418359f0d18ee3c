/*
 * Backs the settings screen. Simple options pass straight through to the shared SettingsProvider,
 * and a five-level folder browser lets the user walk the collection on disk. SelectedCatalogs
 * holds the pick at each level, with slot 0 as the root, and LevelsCatalogs holds the subfolders
 * listed at levels 1 to 4. A pick at level i goes through SelectedCatalogsChanged to
 * RefreshLevel(i + 1), which lists the folders under the path formed by the picks above it.
 * Changing or refreshing the root rebuilds the browser from level 0 and asks the main view model
 * to reload its catalog data, and leaving the screen saves the settings and does the same.
 */
using CapPerformer.Messages;
using CapPerformer.Models.Common;
using CapPerformer.Models.Settings;
using CapPerformer.Other;
using CapPerformer.Properties;
using CapPerformer.Services;
using CapPerformer.ViewModels.Common;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Threading;

namespace CapPerformer.ViewModels.Settings
{
    public class SettingsViewModel : BaseViewModel
    {
        private string _defaultExtension;
        private bool _isRefreshing;
        private CatalogModel _lastSelected;
        private string _level0_SourceFolder;
        private readonly SettingsProvider _settings;

        public SettingsViewModel(SettingsProvider settings)
        {
            _settings = settings;
            DefaultExtension = _settings.DefaultExtension;
            Level0_SourceFolder = _settings.DefaultFolderWithCollection;

            // Slot 0 is null so that LevelsCatalogs and SelectedCatalogs share indexes: the root
            // is a single pick with no list, and levels 1 to 4 each get a list.
            LevelsCatalogs.Add(null);
            for (int i = 0; i < 4; i++)
            {
                LevelsCatalogs.Add(new ObservableCollection<CatalogModel>());
            }
            // Five slots, the root plus four levels; RefreshLevel and the change handler index
            // them directly, so they must exist before any refresh.
            for (int i = 0; i < 5; i++)
            {
                SelectedCatalogs.Add(null);
            }

            // Attached before LoadRootCatalog, so setting the root slot there already reaches
            // SelectedCatalogsChanged.
            SelectedCatalogs.CollectionChanged += SelectedCatalogsChanged;
            LoadRootCatalog();

            ChangeRootFolderCommand = new RelayCommand<object>(ChangeRootFolder);
            RefreshAllCatalogsDataCommand = new RelayCommand(RefreshAllCatalogsData, () => !string.IsNullOrEmpty(Level0_SourceFolder));

            RefreshLevel(0);
        }

        public string AdditionalAttribute1 { get => _settings.AdditionalAttribute1; set => _settings.AdditionalAttribute1 = value; }

        public string AdditionalAttribute2 { get => _settings.AdditionalAttribute2; set => _settings.AdditionalAttribute2 = value; }

        public RelayCommand<object> ChangeRootFolderCommand { get; }

        public string DefaultExtension
        {
            get => _defaultExtension;
            set
            {
                // The setting is written only when Set reports a real change.
                if (Set(() => DefaultExtension, ref _defaultExtension, value)) _settings.DefaultExtension = value;
            }
        }

        public bool IsRefreshing { get => _isRefreshing; set => Set(() => IsRefreshing, ref _isRefreshing, value); }

        public CatalogModel LastSelected { get => _lastSelected; set => Set(() => LastSelected, ref _lastSelected, value); }

        public string Level0_SourceFolder { get => _level0_SourceFolder; set => Set(() => Level0_SourceFolder, ref _level0_SourceFolder, value); }

        public List<ObservableCollection<CatalogModel>> LevelsCatalogs { get; } = new List<ObservableCollection<CatalogModel>>();

        public RelayCommand RefreshAllCatalogsDataCommand { get; }

        public SelectedCatalogsCollection<CatalogModel> SelectedCatalogs { get; } = new SelectedCatalogsCollection<CatalogModel>();

        public bool ShowConfirmDialogBeforeDeleteCap { get => _settings.ShowConfirmDialogBeforeDeleteCap; set => _settings.ShowConfirmDialogBeforeDeleteCap = value; }

        public bool ShowConfirmDialogBeforeSaveCap { get => _settings.ShowConfirmDialogBeforeSaveCap; set => _settings.ShowConfirmDialogBeforeSaveCap = value; }

        public void RefreshLevel(int level)
        {
            try
            {
                var currentLevelPath = Level0_SourceFolder;
                // A null root counts as missing, since Directory.Exists gives false for null, and
                // ends in the error message below; an empty root only asks the user to choose a
                // folder.
                if (currentLevelPath != string.Empty && !Directory.Exists(currentLevelPath))
                {
                    throw new DirectoryNotFoundException(currentLevelPath);
                }
                else if (currentLevelPath == string.Empty)
                {
                    MessengerInstance.Send(new InfoMessage(Resources.ChooseFolderWithCollection, 5000));
                    return;
                }
                if (level == 0)
                {
                    // Level 0 re-reads the root from the settings and relists level 1. The
                    // notifications make bindings to the indexed collections update, because their
                    // contents changed while the get-only properties themselves stayed the same.
                    Level0_SourceFolder = _settings.DefaultFolderWithCollection;
                    RefreshLevel(1);
                    Dispatcher.CurrentDispatcher.Invoke(() =>
                    {
                        RaisePropertyChanged("SelectedCatalogs");
                        RaisePropertyChanged("SelectedCatalogs[0]");
                        RaisePropertyChanged("LevelsCatalogs");
                        RaisePropertyChanged("LevelsCatalogs[0]");
                    });
                    return;
                }
                // Builds the path from the picks above this level: for level 3 with root C:\Caps,
                // pick A at 1 and pick B at 2, it gives C:\Caps\A\B.
                for (int i = 1; i < level; i++)
                {
                    currentLevelPath = currentLevelPath + "\\" + SelectedCatalogs[i].DirName;
                }
                // This level and every deeper one are emptied first, so a refresh never duplicates
                // entries and the lists below a new pick don't keep folders of the old one.
                if (level <= 4)
                {
                    for (int i = level; i <= 4; i++)
                    {
                        LevelsCatalogs[i].Clear();
                    }
                }
                var info = new DirectoryInfo(currentLevelPath);
                // Only the direct subfolders of the path are listed, one entry each at this level.
                info.GetDirectories().ToList().ForEach(x =>
                {
                    var catalogModel = CatalogModelHelper.LoadCatalogModel(x, _settings.DefaultFolderWithCollection);
                    LevelsCatalogs[level].Add(catalogModel);
                });
            }
            catch (DirectoryNotFoundException)
            {
                // Raised both by the root check above and by GetDirectories when the built path no
                // longer exists.
                MessengerInstance.Send(new ErrorMessage(Resources.LastSelectedFolderNotFoundChooseNew, 8000));
            }
        }

        /// <summary>
        /// The main screen may have changed the folders since they were read, so the root (and
        /// through it level 1) is read from disk again.
        /// </summary>
        public override async Task Loaded()
        {
            await base.Loaded();
            LoadRootCatalog();
        }

        /// <summary>
        /// The main screen reloads its catalogs, so its next save does not write its older copy
        /// over what was changed here.
        /// </summary>
        public override async Task Unloaded()
        {
            await base.Unloaded();
            _settings.Save();
            await ViewModelLocator.Instance.MainViewModel.LoadCatalogsData();
        }

        private void ChangeRootFolder(object parameter)
        {
            // No parameter opens a folder picker, and "default" rebuilds the browser from the
            // saved root; any other string skips both and only reloads the main data.
            if (parameter == null)
            {
                using (var folderBrowser = new FolderBrowserDialog())
                {
                    folderBrowser.SelectedPath = _settings.DefaultFolderWithCollection;
                    folderBrowser.Description = Resources.ChooseFolderWithCollection;
                    if (folderBrowser.ShowDialog() != DialogResult.OK)
                    {
                        // Cancelling returns before the main view model is reloaded.
                        return;
                    }
                    // The new root is saved at once, before the browser is rebuilt from it.
                    _settings.DefaultFolderWithCollection = folderBrowser.SelectedPath;
                    _settings.Save();
                    Level0_SourceFolder = folderBrowser.SelectedPath;
                    SelectedCatalogs[0] = CatalogModelHelper.LoadCatalogModel(new DirectoryInfo(folderBrowser.SelectedPath), _settings.DefaultFolderWithCollection);
                    RefreshLevel(0);
                    MessengerInstance.Send(new OkMessage(Resources.SuccessfullyLoadedFolderWithCollection, 5000));
                }
            }
            else if ((string)parameter == "default")
            {
                // Clearing first makes the next assignment raise a change even when the saved root
                // equals the current one; the null slot reloads nothing, since
                // SelectedCatalogsChanged ignores null.
                Level0_SourceFolder = null;
                SelectedCatalogs[0] = null;
                Level0_SourceFolder = _settings.DefaultFolderWithCollection;
                SelectedCatalogs[0] = CatalogModelHelper.LoadCatalogModel(new DirectoryInfo(Level0_SourceFolder), _settings.DefaultFolderWithCollection);
                RefreshLevel(0);
                MessengerInstance.Send(new OkMessage(Resources.SuccessfullyLoadedFolderWithCollection, 5000));
            }
            // The returned task is not awaited, so this method returns before the main view
            // model's catalogs finish loading.
            ViewModelLocator.Instance.MainViewModel.LoadCatalogsData();
        }

        private async void RefreshAllCatalogsData()
        {
            try
            {
                IsRefreshing = true;
                var sourceFolder = Level0_SourceFolder;
                // Same root checks as RefreshLevel, except that an empty root ends quietly; the
                // finally block still clears IsRefreshing on this and every other exit.
                if (sourceFolder != string.Empty && !Directory.Exists(sourceFolder))
                {
                    throw new DirectoryNotFoundException(sourceFolder);
                }
                else if (sourceFolder == string.Empty)
                {
                    return;
                }

                MessengerInstance.Send(new InfoMessage(Resources.RefreshingCatalogsDataPleaseWait));
                // The recursive pass over the whole tree runs on the thread pool to keep the
                // screen responsive; it uses the root copied into the local at the start, even if
                // the property changes meanwhile.
                await Task.Run(() => CatalogModelHelper.RefreshDataRecursively(sourceFolder, sourceFolder));
                // Rebuilds the browser from the saved root so the refreshed data is shown.
                ChangeRootFolder("default");
                MessengerInstance.Send(new OkMessage(Resources.SuccessfullyRefreshedInformation, 5000));
            }
            catch (DirectoryNotFoundException)
            {
                MessengerInstance.Send(new ErrorMessage(Resources.LastSelectedFolderNotFoundChooseNew, 8000));
            }
            catch (Exception ex)
            {
                MessengerInstance.Send(new ErrorMessage(Resources.UnexpectedErrorWhileRefreshing, 8000));
                // Only unexpected errors are logged; a missing folder is reported to the user
                // alone.
                Logger.Error("Unexpected error while refreshing", ex);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        private void LoadRootCatalog()
        {
            string path = _settings.DefaultFolderWithCollection;
            // With no saved root, or a saved root missing on disk, slot 0 keeps its current value.
            if (path != null && Directory.Exists(path))
            {
                SelectedCatalogs[0] = CatalogModelHelper.LoadCatalogModel(new DirectoryInfo(path), _settings.DefaultFolderWithCollection);
            }
        }

        private void SelectedCatalogsChanged(object sender, EventArgs e)
        {
            // The arguments must be SelectedCatalogChangedEventArgs; IndexOfChanged is the level
            // of the slot that changed.
            var index = (e as SelectedCatalogChangedEventArgs).IndexOfChanged;
            // Clearing a slot reloads nothing. A new pick becomes LastSelected and refills the
            // level below it; level 4 has no level below.
            if ((e as SelectedCatalogChangedEventArgs).NewValue != null)
            {
                LastSelected = SelectedCatalogs[index];
                LastSelected.PropertyChanged += CatalogModelPropertyChanged;
                // LevelsCatalogs has five entries, so picks at levels 0 to 3 refill the next level
                // and a pick at level 4 refills nothing.
                if (index + 1 < LevelsCatalogs.Count)
                {
                    RefreshLevel(index + 1);
                }
            }
        }
    }
}
