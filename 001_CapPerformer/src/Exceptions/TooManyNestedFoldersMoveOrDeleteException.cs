using System;

namespace CapPerformer.Exceptions
{
    /// <summary>
    /// Adds no members; it only marks this case by its type.
    /// </summary>
    internal class TooManyNestedFoldersMoveOrDeleteException : Exception
    {
    }
}
