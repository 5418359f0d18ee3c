/*
 * Builds a tree of update nodes, each with a year, month, cap count and nested sub-updates.
 */
using System.Collections.Generic;

namespace Common.Dtos
{
    public class UpdateTreeNodeDto
    {
        public string ButtonClass { get; set; }

        public int Month { get; set; }

        public int NumberOfCaps { get; set; }

        public IEnumerable<UpdateTreeNodeDto> SubUpdates { get; set; }

        public int Year { get; set; }
    }
}
