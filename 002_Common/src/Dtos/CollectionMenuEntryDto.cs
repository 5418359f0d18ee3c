using System;
using System.Collections.Generic;
using Common.Enums;

namespace Common.Dtos
{
    public class CollectionMenuEntryDto
    {
        private string _id;

        /// <summary>
        ///     Can be used to set some additional information about scope like 1996 for collections or Gazetta in periodicum and
        ///     number is CollectionId
        /// </summary>
        public string AdditionalAttribute1 { get; set; }

        /// <summary>
        ///     Can be used to set some additional information about scope like 1996 for collections or Gazetta in periodicum and
        ///     number is additionalAttribute1
        /// </summary>
        public string AdditionalAttribute2 { get; set; }

        /// <summary>
        /// Starts as an empty list rather than null, as does ChildMenuEntries.
        /// </summary>
        public List<CollectionCapDto> Caps { get; set; } = new List<CollectionCapDto>();

        public List<CollectionMenuEntryDto> ChildMenuEntries { get; set; } = new List<CollectionMenuEntryDto>();

        public string Comment { get; set; }

        /// <summary>
        ///     Display name minimum 4 characters length
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        ///     Digit flag in order to get custom logic
        /// </summary>
        public string Flag { get; set; }

        /// <summary>
        ///     Must be exactly 32 characters long
        /// </summary>
        public string Id
        {
            // Returns null until a valid id has been assigned, because the setter is the only
            // check.
            get => _id;
            set
            {
                // Rejects null, empty and any length other than 32 by throwing ArgumentException,
                // leaving the earlier id in place.
                if (string.IsNullOrEmpty(value) || value.Length != 32)
                    throw new ArgumentException("Catalog id cannot be empty and must be of exactly 32 length");

                _id = value;
            }
        }

        public DateTime LastAddedDateTime { get; set; }

        /// <summary>
        ///     For regular collections it should be set to 1, for periodicals set to 2 etc, for custom could be not set at all
        /// </summary>
        public uint Level { get; set; }

        /// <summary>
        ///     Always should have 4 nodes length Consisting with :\1, :\2, :\3 paths only starting with :\
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Kept apart from Caps.Count, and nothing here keeps the two equal.
        /// </summary>
        public uint NumberOfCaps { get; set; }

        /// <summary>
        /// Parent and child links make the entry tree cyclic, so serializers walking both
        /// directions need cycle handling.
        /// </summary>
        public CollectionMenuEntryDto ParentMenuEntry { get; set; }

        public string ParentMenuEntryId { get; set; }

        public string Url { get; set; }

        public ViewType ViewType { get; set; }
    }
}
