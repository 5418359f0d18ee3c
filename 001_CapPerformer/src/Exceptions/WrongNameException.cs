using System;

namespace CapPerformer.Exceptions
{
    /// <summary>
    /// A folder or file name breaks the naming rules; Path is that folder or file.
    /// </summary>
    internal class WrongNameException : Exception
    {
        public WrongNameException(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
