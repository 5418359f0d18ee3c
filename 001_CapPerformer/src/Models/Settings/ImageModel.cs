using System;
using GalaSoft.MvvmLight;

namespace CapPerformer.Models.Settings
{
    /// <summary>
    /// One cap image of a folder, as kept in the folder's info.cpi: file name, MD5, comment and
    /// attributes. Ordered by file name.
    /// </summary>
    public class ImageModel : ObservableObject, IComparable<ImageModel>
    {
        private string _comment;
        private string _controlSum;
        private bool _isCork;
        private bool _isLargerThanNormal;
        private bool _isUnbottled;
        private string _name;

        public ImageModel()
        {
        }

        public ImageModel(string name, string controlSum)
        {
            _name = name;
            _controlSum = controlSum;
        }

        public string Comment { get => _comment; set => Set(ref _comment, value); }

        public string ControlSum { get => _controlSum; set => Set(ref _controlSum, value); }

        public bool IsCork { get => _isCork; set => Set(ref _isCork, value); }

        public bool IsLargerThanNormal { get => _isLargerThanNormal; set => Set(ref _isLargerThanNormal, value); }

        public bool IsUnbottled { get => _isUnbottled; set => Set(ref _isUnbottled, value); }

        public string Name { get => _name; set => Set(ref _name, value); }

        public int CompareTo(ImageModel other) => string.Compare(Name, other?.Name, StringComparison.OrdinalIgnoreCase);
    }
}
