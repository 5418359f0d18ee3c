using System;
using CapPerformer.Models.Settings;
using GalaSoft.MvvmLight;

namespace CapPerformer.Models.MainWindow
{
    /// <summary>
    /// One image file as listed on the main screen, with its state in the list (selected, being
    /// renamed). Ordered by file name.
    /// </summary>
    public class ImageDetailsModel : ObservableObject, IComparable<ImageDetailsModel>
    {
        private string _backupFileNameWithoutExtension;
        private string _extension;
        private string _fileName;
        private string _fileNameWithoutExtension;
        private ImageModel _imageModel;
        private bool _isEditing;
        private bool _isSelected;
        private string _path;

        public string BackupFileNameWithoutExtension { get => _backupFileNameWithoutExtension; set => Set(ref _backupFileNameWithoutExtension, value); }

        public string Extension { get => _extension; set => Set(ref _extension, value); }

        public string FileName { get => _fileName; set => Set(ref _fileName, value); }

        public string FileNameWithoutExtension { get => _fileNameWithoutExtension; set => Set(ref _fileNameWithoutExtension, value); }

        public ImageModel ImageModel { get => _imageModel; set => Set(ref _imageModel, value); }

        public bool IsEditing { get => _isEditing; set => Set(ref _isEditing, value); }

        public bool IsSelected { get => _isSelected; set => Set(ref _isSelected, value); }

        public string Path { get => _path; set => Set(ref _path, value); }

        public int CompareTo(ImageDetailsModel other) => string.Compare(FileName, other?.FileName, StringComparison.OrdinalIgnoreCase);
    }
}
