using System.Collections.Specialized;

namespace CapPerformer.Messages
{
    /// <summary>
    /// Sent when the list of caps sent to the website changes.
    /// </summary>
    public class FilesUploadedCollectionChangedMessage
    {
        public FilesUploadedCollectionChangedMessage(NotifyCollectionChangedEventArgs args)
        {
            Args = args;
        }

        public NotifyCollectionChangedEventArgs Args { get; }
    }
}
