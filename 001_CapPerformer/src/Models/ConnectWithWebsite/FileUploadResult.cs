namespace CapPerformer.Models.ConnectWithWebsite
{
    /// <summary>
    /// One row of the uploaded caps' grid.
    /// </summary>
    public class FileUploadResult
    {
        public string Attributes { get; set; }

        public string Comment { get; set; }

        public string Operation { get; set; }

        public string Path { get; set; }
    }
}
