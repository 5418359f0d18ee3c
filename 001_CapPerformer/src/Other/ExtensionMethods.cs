/*
 * Keeps a per-folder XML index file, info.cpi, that lists the images in a folder tree with their
 * MD5 hashes, and supplies the file and string helpers it uses. LoadCatalogModel either builds a
 * new index from the folder's supported files or reads the stored one and, when asked to refresh,
 * reconciles it with the files now on disk. RefreshDataRecursively calls it on each folder
 * depth-first and adds the subfolder media counts back into each index. Every index read and write
 * goes through Serialize and Deserialize, which share one lock.
 */
using CapPerformer.Extensions;
using CapPerformer.Models;
using CapPerformer.Models.Settings;
using Common.Utils;
using Ninject;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Xml;

namespace CapPerformer.Other
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Shared by Serialize and Deserialize, so that XML reads and writes started from different
        /// threads of this process never overlap on a file.
        /// </summary>
        private static readonly object FileLock = new object();
        
        /// <summary>
        ///     I saw implementation of this method to calculate control sum of file here:
        ///     https://stackoverflow.com/questions/10520048/calculate-md5-checksum-for-a-file with /// some few small
        ///     modifications
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string CreateMd5(this FileInfo value)
        {
            // The 16-byte hash becomes 32 lowercase hex characters: BitConverter gives "AB-CD-..."
            // and the dashes are removed before lowercasing.
            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(value.FullName))
                {
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty)
                        .ToLower();
                }
            }
        }

        /// <summary>
        ///     Older deserialization method.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <param name="path"></param>
        public static void Deserialize<T>(ref T value, string path)
        {
            // Takes the same lock as Serialize, so a file is never read while this process is
            // writing it.
            lock (FileLock)
            {
                try
                {
                    var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
                    using (TextReader reader = new StreamReader(path))
                    {
                        // Replaces the caller's variable through ref; LoadCatalogModel relies on
                        // this to swap its empty catalog for the stored one.
                        value = (T)serializer.Deserialize(reader);
                        return;
                    }
                }
                catch (Exception e)
                {
                    // The message shows the value as it was before the read, because assignment
                    // happens only on success.
                    throw new Exception($"Deserializer error occurred for {value}, {path}", e);
                }
            }
        }

        /// <summary>
        /// Example: "C:\Caps\Beer" against "C:\Caps" becomes folder "C:\Caps\", relative URI
        /// "Beer", result "Beer". Unescaping turns escapes such as %20 back into spaces.
        /// </summary>
        public static string GetRelativePath(this string filespec, string folder)
        {
            // Only exact string equality returns empty; "C:\Caps" against "C:\Caps\" still goes
            // through the URI path.
            if (filespec == folder)
                return string.Empty;

            Uri pathUri = new Uri(filespec);
            // Folders must end in a slash
            if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                folder += Path.DirectorySeparatorChar;
            }
            Uri folderUri = new Uri(folder);
            return Uri.UnescapeDataString(folderUri.MakeRelativeUri(pathUri).ToString().Replace('/', Path.DirectorySeparatorChar));
        }

        // this implementation assumes that user did not messed with file structure in folder
        public static CatalogModel LoadCatalogModel(DirectoryInfo directory, string defaultFolderWithCollection,
            bool refreshData = false, uint level = 0)
        {
            CatalogModel catalog = new CatalogModel();
            var availableExtensions = Configuration.AvailableExtensions;
            // Also the path that RefreshDataRecursively rebuilds from the collection root and
            // DirRelativePath when it saves.
            string infoFileLocation = directory.FullName + "\\info.cpi";

            if (File.Exists(infoFileLocation))
            {
                // Without refreshData the stored index is returned as it is, with no check against
                // the disk.
                ExtensionMethods.Deserialize(ref catalog, infoFileLocation);

                if (refreshData)
                {
                    // Extensions are compared lowercased and without the dot, so "Cap.JPG" is
                    // matched as "jpg".
                    int numberOfFiles = directory.GetFiles()
                        .Where(y => availableExtensions.Contains(y.Extension.ToLower().TrimStart('.')))
                        .ToList().Count;
                    catalog.NumberInFolder = (uint) numberOfFiles;
                    
                    directory.GetFiles()
                        .Where(y => availableExtensions.Contains(y.Extension.ToLower().TrimStart('.')))
                        .ToList()
                        .ForEach(y =>
                        {
                            // Each supported file is matched by name and hash in turn: same name
                            // and hash means unchanged; a new name with a known hash means a
                            // rename; a known name with a new hash means the content changed; any
                            // other case adds a new entry.
                            string controlSum = y.CreateMd5();
                            // ezy case :)
                            if (catalog.CapsInFolder.Any(z => z.Name == y.Name && z.ControlSum == controlSum))
                            {
                                return;
                            }

                            // file was renamed but is still in folder
                            if (catalog.CapsInFolder.All(z => z.Name != y.Name) &&
                                catalog.CapsInFolder.Any(z => z.ControlSum == controlSum))
                            {
                                // Hashes every file in the folder, of any extension, to count how
                                // many share this content. Only a count of one, this file alone,
                                // is treated as a rename.
                                int howMuchHashDuplicates = directory.GetFiles()
                                    .Where(z => z.CreateMd5() == controlSum)
                                    .ToList()
                                    .Count;
                                // duplicates cannot be bc we do not allow one file to occur multiple times in folder
                                if (howMuchHashDuplicates == 1)
                                {
                                    // The first record with that hash takes the new name and keeps
                                    // its position and other fields.
                                    catalog.CapsInFolder
                                        .First(z => z.ControlSum == controlSum).Name = y.Name;
                                    return;
                                }

                                catalog.CapsInFolder.AddSorted(new ImageModel(y.Name, controlSum));
                                return;
                            }

                            // file in changed with filename as it was predicted - its specific state -
                            // but wait but why overwrite it?
                            if (catalog.CapsInFolder.All(z => z.ControlSum != controlSum) &&
                                catalog.CapsInFolder.Any(z => z.Name == y.Name))
                            {
                                // Updates the hash in place, so the entry keeps its other stored
                                // data.
                                catalog.CapsInFolder
                                    .First(z => z.Name == y.Name)
                                    .ControlSum = controlSum;
                                return;
                            }
                            
                            catalog.CapsInFolder.AddSorted(new ImageModel(y.Name, controlSum));
                            return;
                        });

                    // Runs before DirName is overwritten below, so the fallback uses the name
                    // stored in the index.
                    if (string.IsNullOrEmpty(catalog.DisplayName))
                    {
                        catalog.DisplayName = catalog.DirName;
                    }

                    // Recomputed on each refresh so that a folder moved within the collection
                    // still saves its index at the right place.
                    catalog.DirRelativePath = GetRelativePath(directory.FullName, defaultFolderWithCollection);
                    // if user is brave enough, let him rename by his own
                    catalog.DirName = directory.Name;

                    // user deleted file in folder snd after that func should delete it from catalog
                    catalog.CapsInFolder.ToList()
                        .ForEach(y =>
                        {
                            if (!File.Exists(Path.Combine(directory.FullName, y.Name)))
                            {
                                catalog.CapsInFolder.Remove(y);
                            }
                        });

                    // Orders by ImageModel's IComparable implementation, using the Sort extension
                    // below.
                    catalog.CapsInFolder.Sort();
                    ExtensionMethods.Serialize(catalog, infoFileLocation);
                }
            }
            else
            {
                string relativePath = GetRelativePath(directory.FullName, defaultFolderWithCollection);
                int howMuchAvailableMedia = directory.GetFiles()
                    .Where(y => availableExtensions.Contains(y.Extension.ToLower().TrimStart('.'))).ToList()
                    .Count();
                // NumberInFolder starts as the count of supported files; NumberInSubFolders is
                // filled in later by RefreshDataRecursively.
                catalog = new CatalogModel(relativePath, directory.Name, string.Empty, (uint) howMuchAvailableMedia, 0,
                    "list");
                directory.GetFiles()
                    .Where(y => availableExtensions.Contains(y.Extension.ToLower().TrimStart('.'))).ToList()
                    .ForEach(y =>
                    {
                        string controlSum = y.CreateMd5();
                        // Plain Add keeps GetFiles order; this new index is not sorted before it
                        // is saved.
                        catalog.CapsInFolder.Add(new ImageModel(y.Name, controlSum));
                    });
                ExtensionMethods.Serialize(catalog, infoFileLocation);
            }

            return catalog;
        }
        
        // https://stackoverflow.com/questions/2524092/convert-image-path-to-base64-string-in-net
        public static string PathToBase64(this string path)
        {
            using (Image image = Image.FromFile(path))
            {
                using (MemoryStream m = new MemoryStream())
                {
                    // Re-encodes the decoded image in its detected format, so the Base64 text
                    // comes from the re-saved bytes, not from the file bytes.
                    image.Save(m, image.RawFormat);
                    byte[] imageBytes = m.ToArray();

                    // Convert byte[] to Base64 String
                    string base64String = Convert.ToBase64String(imageBytes);
                    return base64String;
                }
            }
        }

        /// <summary>
        ///     This function iterates over every sub directory in some folder. If folder has more than 5 nested folders it
        ///     returns message and ignores subfolder
        /// </summary>
        /// <param name="sDir"></param>
        /// <param name="defaultFolderWithCollection"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        public static uint RefreshDataRecursively(string sDir, string defaultFolderWithCollection, uint level = 0)
        {
            // WE ARE CURRENTLY IN FOLDER
            CatalogModel catalog = LoadCatalogModel(new DirectoryInfo(sDir), defaultFolderWithCollection, true, level);
            // Holds the totals of all subfolders; each child's total already includes its own
            // subfolders.
            uint ammountOfMedia = 0;

            foreach (string d in Directory.GetDirectories(sDir))
            {
                // The root is level 0, so folders down to level 5 are refreshed; a folder at level
                // 6 is skipped with a message and its media are not counted.
                if (level + 1 <= 5)
                {
                    ammountOfMedia += RefreshDataRecursively(d, defaultFolderWithCollection, level + 1);
                }
                else
                {
                    MessageBox.Show(String.Format(Properties.Resources.TooManyNestedFoldersMoveOrDelete, d),
                        "Informacja",
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand);
                }

                // Checked after the recursive call, so a wrongly named subfolder's own tree has
                // already been refreshed and saved when the exception stops the walk.
                if (!NameValidator.ValidateDirectoryName(new DirectoryInfo(d).Name))
                {
                    throw new Exceptions.WrongNameException(d);
                }
            }

            // because of recursion we have to calculate 
            catalog.NumberInSubFolders = ammountOfMedia;

            // Rewrites the index that LoadCatalogModel just saved, now with NumberInSubFolders
            // filled in.
            var subpath = defaultFolderWithCollection + "\\" + catalog.DirRelativePath + "\\info.cpi";

            Serialize(catalog, subpath);
            // Example: 3 media in this folder, NumberAdditional 1 and 4 in subfolders gives 8 to
            // the parent, while this index stores 4 as NumberInSubFolders.
            return catalog.NumberInFolder + catalog.NumberAdditional + ammountOfMedia;
        }

        /// <summary>
        /// Trim removes every leading and trailing U+FEFF, not just one, and leaves any in the
        /// middle.
        /// </summary>
        public static string RemoveBom(this string value)
        {
            // This is necessary for complex JSON decode:
            // https://stackoverflow.com/questions/1534423/removing-bom-from-a-utf8-encoded-file-using-java-decodes-to-0xefbbbf-0xfe-0xff
            return value.Trim('\uFEFF');
        }

        /// <summary>
        /// StreamWriter replaces any existing file, so the index is always written whole.
        /// </summary>
        public static void Serialize<T>(this T value, string path)
        {
            lock (FileLock)
            {
                try
                {
                    var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
                    using (TextWriter writer = new StreamWriter(path))
                    {
                        serializer.Serialize(writer, value);
                    }

                    return;
                }
                catch (Exception e)
                {
                    // Every failure, including an IO error on the writer, is wrapped with the
                    // value and path.
                    throw new Exception($"An error occurred during serialization: {value}, {path}", e);
                }
            }
        }

        // https://stackoverflow.com/questions/1945698/sort-a-generic-observablecollection
        public static void Sort<T>(this ObservableCollection<T> collection) where T : IComparable<T>
        {
            // OrderBy is stable. Each item is then moved to its target index with Move, which
            // raises per-item change notifications instead of a reset. Example: [c,a,b] gives
            // sorted [a,b,c]; a moves from 1 to 0, giving [a,c,b], then b moves from 2 to 1,
            // giving [a,b,c].
            List<T> sorted = collection.OrderBy(x => x).ToList();
            for (int i = 0; i < sorted.Count(); i++)
                collection.Move(collection.IndexOf(sorted[i]), i);
        }
    }
}
