using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using CapPerformer.Other;
using GalaSoft.MvvmLight;

namespace CapPerformer.Models.Settings
{
    /// <summary>
    /// One folder of the collection, as kept in its info.cpi. A change to one of its caps, or to the
    /// list of caps, is raised as a change of CapsInFolder, so the folder's file is saved again.
    /// </summary>
    public class CatalogModel : ObservableObject, IComparable<CatalogModel>
    {
        private string _additionalAttribute1;
        private string _additionalAttribute2;
        private string _comment;
        private string _dirName;
        private string _dirRelativePath;
        private string _displayName;
        private string _flag;
        private string _listType;
        private uint _numberAdditional;
        private uint _numberInFolder;
        private uint _numberInSubFolders;

        public CatalogModel()
        {
            CapsInFolder.CollectionChanged += CapsInFolderChanged;
        }

        public CatalogModel(string dirRelativePath, string dirName, string displayName, uint numberInFolder,
            uint numberAdditional, string listType) : this()
        {
            _dirRelativePath = dirRelativePath;
            _dirName = dirName;
            _displayName = displayName;
            _numberInFolder = numberInFolder;
            _numberAdditional = numberAdditional;
            _listType = listType;
        }

        public string AdditionalAttribute1 { get => _additionalAttribute1; set => Set(ref _additionalAttribute1, value); }

        public string AdditionalAttribute2 { get => _additionalAttribute2; set => Set(ref _additionalAttribute2, value); }

        public ObservableCollection<ImageModel> CapsInFolder { get; } = new ObservableCollection<ImageModel>();

        public string Comment { get => _comment; set => Set(ref _comment, value); }

        public string DirName { get => _dirName; set => Set(ref _dirName, value); }

        public string DirRelativePath { get => _dirRelativePath; set => Set(ref _dirRelativePath, value); }

        public string DisplayName { get => _displayName; set => Set(ref _displayName, value); }

        public string Flag { get => _flag; set => Set(ref _flag, value); }

        /// <summary>
        /// 32 characters, as the website's menu entries require.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString("N");

        /// <summary>
        /// A ViewType name in snake case, e.g. "images_inside_parent".
        /// </summary>
        public string ListType { get => _listType; set => Set(ref _listType, value); }

        public uint NumberAdditional
        {
            get => _numberAdditional;
            set
            {
                if (Set(ref _numberAdditional, value)) RaiseNumberTotalChanged();
            }
        }

        public uint NumberInFolder
        {
            get => _numberInFolder;
            set
            {
                if (Set(ref _numberInFolder, value)) RaiseNumberTotalChanged();
            }
        }

        public uint NumberInSubFolders
        {
            get => _numberInSubFolders;
            set
            {
                if (Set(ref _numberInSubFolders, value)) RaiseNumberTotalChanged();
            }
        }

        /// <summary>
        /// Caps in this folder, additional ones and those in all sub-folders.
        /// </summary>
        public uint NumberTotal => NumberInFolder + NumberAdditional + NumberInSubFolders;

        public int CompareTo(CatalogModel other) => string.Compare(DirName, other?.DirName, StringComparison.OrdinalIgnoreCase);

        private void CapsInFolderChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (ImageModel cap in e.OldItems ?? new ImageModel[0]) cap.PropertyChanged -= CapPropertyChanged;
            foreach (ImageModel cap in e.NewItems ?? new ImageModel[0]) cap.PropertyChanged += CapPropertyChanged;
            RaisePropertyChanged(nameof(CapsInFolder));
        }

        private void CapPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(CapsInFolder));
        }

        /// <summary>
        /// Raised as calculated, so it does not save the info file a second time.
        /// </summary>
        private void RaiseNumberTotalChanged()
        {
            PropertyChangedHandler?.Invoke(this, new CustomPropertyChangedEventArgs(nameof(NumberTotal), true));
        }
    }
}
