/*
 * Holds one cap record: image, file name, path, checksum, added time and the owning menu entry,
 * both as an object and as an id.
 */
using System;
using Common.Enums;

namespace Common.Dtos
{
    public class CollectionCapDto
    {
        public DateTime AddedDateTime { get; set; }

        /// <summary>
        /// A flags value, so several cap traits can be combined.
        /// </summary>
        public CapAttribute Attribute { get; set; }

        /// <summary>
        ///     Md5 hash
        /// </summary>
        public string CheckSum { get; set; }

        public CollectionMenuEntryDto CollectionMenuEntry { get; set; }

        public string CollectionMenuEntryId { get; set; }

        public string Comment { get; set; }

        public string FileName { get; set; }

        public string ImageEncoded { get; set; }

        public string Path { get; set; }
    }
}
