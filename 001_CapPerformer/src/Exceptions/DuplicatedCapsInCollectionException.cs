using System;
using System.Collections.Generic;

namespace CapPerformer.Exceptions
{
    /// <summary>
    /// Caps with the same content in different folders of the collection; Duplicates holds their
    /// relative paths.
    /// </summary>
    internal class DuplicatedCapsInCollectionException : Exception
    {
        public DuplicatedCapsInCollectionException(IEnumerable<string> duplicates)
        {
            Duplicates = duplicates;
        }

        public IEnumerable<string> Duplicates { get; }
    }
}
