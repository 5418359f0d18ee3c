using System;

namespace CapPerformer.Exceptions
{
    /// <summary>
    /// A folder lies more than five levels below the collection root; Path is that folder.
    /// </summary>
    internal class TooManyNestedFoldersException : Exception
    {
        public TooManyNestedFoldersException(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
