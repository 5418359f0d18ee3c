using System;
using System.Collections.Generic;

namespace CapPerformer.Exceptions
{
    /// <summary>
    /// Files with the same content in one folder; each group of Duplicates holds the names of one
    /// content.
    /// </summary>
    internal class DuplicatedCapsInFolderException : Exception
    {
        public DuplicatedCapsInFolderException(string path, IEnumerable<IEnumerable<string>> duplicates)
        {
            Path = path;
            Duplicates = duplicates;
        }

        public IEnumerable<IEnumerable<string>> Duplicates { get; }

        public string Path { get; }
    }
}
