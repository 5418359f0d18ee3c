/*
 * Groups the menu entries and the cap total for one year and month.
 */
using System.Collections.Generic;

namespace Common.Dtos
{
    public class UpdateDto
    {
        public List<CollectionMenuEntryDto> MenuEntries { get; set; }

        public uint Month { get; set; }

        public uint TotalCaps { get; set; }

        public int Year { get; set; }
    }
}
