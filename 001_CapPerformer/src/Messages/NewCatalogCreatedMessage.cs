namespace CapPerformer.Messages
{
    /// <summary>
    /// Sent when a new folder of the collection has been created, with its full path.
    /// </summary>
    public class NewCatalogCreatedMessage
    {
        public NewCatalogCreatedMessage(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }
}
