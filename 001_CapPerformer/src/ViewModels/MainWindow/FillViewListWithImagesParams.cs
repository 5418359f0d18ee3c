/*
 * Groups the inputs for one fill of an image list into a single object: the target collection, its
 * name, a string predicate, a count and a cancellation source, all stored unchanged by the
 * constructor and settable afterwards.
 */
using CapPerformer.Models.MainWindow;
using System;
using System.Collections.ObjectModel;
using System.Threading;

namespace CapPerformer.ViewModels.MainWindow
{
    public class FillViewListWithImagesParams
    {
        public ObservableCollection<ImageDetailsModel> OutputList { get; set; }
        public String OutputListName { get; set; }
        public Func<String, Boolean> SearchedFileNames { get; set; }
        public Int32 NumberOfImagesToLoad { get; set; }
        /// <summary>
        /// Holds the source rather than only its token, so whoever receives these parameters can
        /// both request and observe cancellation.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource { get; set; }

        public FillViewListWithImagesParams(ObservableCollection<ImageDetailsModel> outputList, String outputListName,
            Func<String, Boolean> searchedFileNames, Int32 numberOfImagesToLoad, CancellationTokenSource cancellationTokenSource)
        {
            OutputList = outputList;
            OutputListName = outputListName;
            SearchedFileNames = searchedFileNames;
            NumberOfImagesToLoad = numberOfImagesToLoad;
            CancellationTokenSource = cancellationTokenSource;
        }
    }
}
