using System.Collections.ObjectModel;
using System.Collections.Specialized;
using CapPerformer.Other.ObservableRangeCollections;

namespace CapPerformer.Models.Common
{
    /// <summary>
    /// The folder chosen at each level. Replacing an item raises CollectionChanged with
    /// SelectedCatalogChangedEventArgs, which tell the level and the new folder.
    /// </summary>
    public class SelectedCatalogsCollection<T> : ObservableCollection<T>
    {
        protected override void SetItem(int index, T item)
        {
            CheckReentrancy();
            var oldItem = this[index];
            Items[index] = item;
            OnPropertyChanged(EventArgsCache.IndexerPropertyChanged);
            OnCollectionChanged(new SelectedCatalogChangedEventArgs(index, item, oldItem));
        }
    }

    public class SelectedCatalogChangedEventArgs : NotifyCollectionChangedEventArgs
    {
        public SelectedCatalogChangedEventArgs(int indexOfChanged, object newValue, object oldValue)
            : base(NotifyCollectionChangedAction.Replace, newValue, oldValue, indexOfChanged)
        {
            IndexOfChanged = indexOfChanged;
            NewValue = newValue;
        }

        public int IndexOfChanged { get; }

        public object NewValue { get; }
    }
}
