namespace CapPerformer.Other
{
    /// <summary>
    /// The user's options, kept by SettingsProvider in settings.xml.
    /// </summary>
    public class UserSettings
    {
        public string AdditionalAttribute1 { get; set; } = string.Empty;

        public string AdditionalAttribute2 { get; set; } = string.Empty;

        public string ConnectWebsiteAddress { get; set; } = string.Empty;

        public string ConnectWebsiteLogin { get; set; } = string.Empty;

        /// <summary>
        /// Extension of saved caps, without the dot.
        /// </summary>
        public string DefaultExtension { get; set; } = "jpg";

        public string DefaultFolderWithCollection { get; set; } = string.Empty;

        public string DefaultFolderWithScan { get; set; } = string.Empty;

        public string DefaultScanExtension { get; set; } = string.Empty;

        public double FilteredPicturesListViewHeight { get; set; } = 200;

        public int RadiusOfCapturedImage { get; set; } = 150;

        public bool ShowConfirmDialogBeforeDeleteCap { get; set; }

        public bool ShowConfirmDialogBeforeSaveCap { get; set; }

        public int SizeOfReadyImage { get; set; } = 300;
    }
}
