/*
 * Shared, preallocated event argument instances for collection change notifications, so raising
 * these events reuses one static object instead of allocating each time.
 */
using System.Collections.Specialized;
using System.ComponentModel;

namespace CapPerformer.Other.ObservableRangeCollections {
    internal static class EventArgsCache {
        internal static readonly PropertyChangedEventArgs CountPropertyChanged =
            new("Count");

        /// <summary>
        /// "Item[]" is the conventional property name that signals the indexer's contents changed,
        /// as ObservableCollection uses it.
        /// </summary>
        internal static readonly PropertyChangedEventArgs IndexerPropertyChanged =
            new("Item[]");

        internal static readonly NotifyCollectionChangedEventArgs
            ResetCollectionChanged =
                new(NotifyCollectionChangedAction.Reset);
    }
}
