using System;
using System.IO;

namespace CapPerformer.Other
{
    public static class Configuration
    {
        /// <summary>
        /// Where files are written before they replace their target.
        /// </summary>
        public static string CapPerformerInfoTempDir { get; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CapPerformer", "Temp");

        /// <summary>
        /// Extensions of the cap images, lower case and without the dot.
        /// </summary>
        public static string[] AvailableExtensions { get; } = { "jpg", "png", "bmp" };
    }
}
