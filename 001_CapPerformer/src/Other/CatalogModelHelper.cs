using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CapPerformer.Exceptions;
using CapPerformer.Extensions;
using CapPerformer.Models.Settings;
using Common.Utils;

namespace CapPerformer.Other;

public static class CatalogModelHelper {
    #region Methods

    /// <summary>
    ///     Loads the info file associated with this directory.
    /// </summary>
    /// <param name="directory">
    ///     Directory to be loaded.
    /// </param>
    /// <param name="defaultFolderWithCollection"></param>
    /// <param name="refreshData">
    ///     Determines whether we should refresh the info file.
    /// </param>
    /// <returns>
    ///     Info file from the directory.
    /// </returns>
    public static CatalogModel LoadCatalogModel(DirectoryInfo directory, string defaultFolderWithCollection, bool refreshData = false) {
        var availableExtensions = Configuration.AvailableExtensions;
        var catalogFile = Path.Combine(directory.FullName, "info.cpi");
        var relativePath = directory.FullName.GetRelativePath(defaultFolderWithCollection);

        if (File.Exists(catalogFile)) { //If exists info file - load info file
            Serializer.Deserialize(out CatalogModel catalogModel, catalogFile);
                
            // Without a refresh the stored info file is returned as is, and the files on disk are
            // not checked.
            if (!refreshData) { //Refresh is not needed
                return catalogModel;
            }

            //Files with available extensions only
            var files = directory.GetFiles().Where(y => availableExtensions.Contains(y.Extension.ToLower().TrimStart('.'))).ToList();

            // This reads DirName before it is overwritten below, so an empty display name takes
            // the name stored in the file, not the current folder name.
            if (string.IsNullOrEmpty(catalogModel.DisplayName)) {
                catalogModel.DisplayName = catalogModel.DirName;
            }

            catalogModel.NumberInFolder = (uint)files.Count;
            catalogModel.DirRelativePath = relativePath;
            catalogModel.DirName = directory.Name;
                
            // Entries are reconciled before saving, so a duplicate found there throws and leaves
            // the info file on disk unchanged.
            ProcessFiles(directory, files, catalogModel);
                
            //Saving info file
            Serializer.Serialize(catalogModel, catalogFile);

            return catalogModel;
        }
            
        //Files with available extensions only
        var imageFiles = directory.GetFiles().Where(y => availableExtensions.Contains(y.Extension.ToLower().TrimStart('.'))).ToList();
        var numberInFolder = (uint)imageFiles.Count;
        CatalogModel newCatalogModel = new(relativePath, directory.Name, string.Empty, numberInFolder, 0, "images");
            
        foreach (var file in imageFiles) {
            //For each file
            var controlSum = file.CreateMd5();

            newCatalogModel.CapsInFolder.Add(new ImageModel(file.Name, controlSum));
        }

        //Saving info file
        Serializer.Serialize(newCatalogModel, catalogFile);

        return newCatalogModel;
    }

    /// <summary>
    ///     Refreshes data in directory's info file.
    /// </summary>
    public static uint RefreshDataRecursively(string directory, string defaultFolderWithCollection,
        uint                                      level = 0) {
        // This already saves the info file with refreshed images. It is saved again below once the
        // sub-folder total is known.
        var catalogModel = LoadCatalogModel(new DirectoryInfo(directory), defaultFolderWithCollection, true);
        uint numberInSubFolder = 0;
        
        foreach (var dir in Directory.GetDirectories(directory)) {
            //Recursively ends max 5 level of nested folders
            if (level + 1 <= 5) {
                numberInSubFolder += RefreshDataRecursively(dir, defaultFolderWithCollection, level + 1);
            } else {
                throw new TooManyNestedFoldersException(dir);
            }
               
            // The name is checked only after the sub-folder has been refreshed and saved.
            if (!NameValidator.ValidateDirectoryName(new DirectoryInfo(dir).Name)) {
                throw new WrongNameException(dir);
            }
        }
            
        catalogModel.NumberInSubFolders = numberInSubFolder;
            
        var catalogFile = Path.Combine(defaultFolderWithCollection, catalogModel.DirRelativePath, "info.cpi");
        Serializer.Serialize(catalogModel, catalogFile);

        // Total images in this tree. For example, 3 files, 1 additional and 10 below give 14.
        return catalogModel.NumberInFolder + catalogModel.NumberAdditional + numberInSubFolder;
    }

    /// <summary>
    ///     Processes update of the catalog model.
    /// </summary>
    /// <param name="directory">
    ///     Directory that is refreshed
    /// </param>
    /// <param name="files">
    ///     Files with an available extension found in this directory.
    /// </param>
    /// <param name="catalogModel">
    ///     Catalog model to be filled with relevant cap information.
    /// </param>
    private static void ProcessFiles(DirectoryInfo directory, IEnumerable<FileInfo> files,
                                     CatalogModel  catalogModel) {
        // Each file falls into one case: unchanged, renamed, new, altered, or name and hash both
        // known but in different entries.
        foreach (var file in files) {
            //For each file
            var hash = file.CreateMd5();

            // The rename check hashes every file in the directory, not only those with available
            // extensions. If the hash is found more than once, an entry is added instead of
            // renamed.
            if (!catalogModel.CapsInFolder.Any(z => z.Name == file.Name
                                                    && z.ControlSum == hash)) {
                //If file in CatalogModel already exists (in correct form) - no action is needed
                if (catalogModel.CapsInFolder.All(z => z.Name != file.Name)
                    && catalogModel.CapsInFolder.Any(z => z.ControlSum == hash)) {
                    //Rename
                        
                    //Handling edge case, where 2 different files can have the same ControlSum, then we won't do any rename
                    if (directory.GetFiles()
                                 .ToList()
                                 .FindAll(z => z.CreateMd5() == hash)
                                 .Count == 1)
                        catalogModel.CapsInFolder.First(z => z.ControlSum == hash).Name = file.Name;
                    else
                        catalogModel.CapsInFolder.AddSorted(new ImageModel(file.Name, hash));

                    continue;
                }

                if (catalogModel.CapsInFolder.All(z => z.Name != file.Name)
                    && catalogModel.CapsInFolder.All(z => z.ControlSum != hash)) {
                    //New file
                    catalogModel.CapsInFolder.AddSorted(new ImageModel(file.Name, hash));

                    continue;
                }

                if (catalogModel.CapsInFolder.All(z => z.ControlSum != hash)
                    && catalogModel.CapsInFolder.Any(z => z.Name == file.Name)) {
                    //File alteration
                        
                    catalogModel.CapsInFolder.First(z => z.Name == file.Name).ControlSum = hash;

                    continue;
                }

                // Reached only when both the name and the hash are known, but in different
                // entries. The added entry repeats a hash, so the integrity check below throws.
                catalogModel.CapsInFolder.AddSorted(new ImageModel(file.Name, hash));
            }
        }

        //Delete disappeared data
        foreach (var rec in catalogModel.CapsInFolder.ToArray()) {
            //If file doesn't exist, remove it from the CatalogModel
            if (!File.Exists(Path.Combine(directory.FullName, rec.Name))) {
                // Iterating a copy lets entries be removed from the list inside the loop.
                catalogModel.CapsInFolder.Remove(rec);
            }
        }

        //Integrity check
        var duplikates = catalogModel.CapsInFolder.GroupBy(x => x.ControlSum).Where(g => g.Count() > 1).ToList();
        // Runs after vanished files are dropped. Two identical files in one folder always end
        // here.
        if (duplikates.Any()) {
            throw new DuplicatedCapsInFolderException(directory.FullName,
                                                      duplikates
                                                         .Select(x => x.Select(y => y.Name)));
        }
    }

    #endregion
}
