using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CapPerformer.Exceptions;
using CapPerformer.Extensions;
using CapPerformer.Other;
using Common.Dtos;
using Common.Enums;
using Common.Utils;

namespace CapPerformer.Services
{
    public class ComputerStorageService
    {
        private readonly SettingsProvider _settings;

        public ComputerStorageService(SettingsProvider settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Refreshes the catalogue data on a worker thread, then builds the flat list of every cap
        /// together with the root menu entry of the folder tree.
        /// </summary>
        public async Task<Tuple<IEnumerable<CollectionCapDto>, CollectionMenuEntryDto>> GetAllCaps()
        {
            var dir = _settings.DefaultFolderWithCollection;
            return await Task.Run(() =>
            {
                CatalogModelHelper.RefreshDataRecursively(dir, _settings.DefaultFolderWithCollection);
                return PrepareListOfCaps(dir);
            });
        }

        /// <summary>
        /// Returns caps found only on the website first, then caps found only on the computer. Each
        /// match removes one entry from each side, so identical entries pair up one to one.
        /// </summary>
        public async Task<Tuple<IEnumerable<CollectionCapDto>, IEnumerable<CollectionCapDto>>> GetDifference(IEnumerable<CollectionCapDto> websiteCaps, List<CollectionCapDto> computerCaps)
        {
            var returnWebsiteCaps = new List<CollectionCapDto>(websiteCaps);
            var returnComputerCaps = new List<CollectionCapDto>(computerCaps);
            await Task.Run(() =>
            {
                foreach (var capComputer in computerCaps)
                {
                    // Website paths use forward slashes, so the computer path is converted before
                    // comparing. All six fields must agree; a changed comment alone makes the cap
                    // unmatched on both sides.
                    var indexOfFound = returnWebsiteCaps.FindIndex(x => x.Path == capComputer.Path.Replace('\\', '/') &&
                            x.FileName == capComputer.FileName &&
                            x.Attribute == capComputer.Attribute &&
                            x.CheckSum == capComputer.CheckSum &&
                            x.Comment == capComputer.Comment &&
                            x.CollectionMenuEntryId == capComputer.CollectionMenuEntryId);

                    if (indexOfFound >= 0)
                    {
                        //ten sam element jest w obu, wiec nie bedzie trzeba go dodawac, ani nie trzeba generowac obrazka
                        returnWebsiteCaps.RemoveAt(indexOfFound);
                        // Removes from the copy, not from the list being iterated, so the loop is
                        // not disturbed.
                        returnComputerCaps.Remove(capComputer);
                    }
                    else
                    {
                        // Only unmatched computer caps get the encoded image path, since only they
                        // will be uploaded.
                        capComputer.ImageEncoded = Path.Combine(_settings.DefaultFolderWithCollection, capComputer.Path, capComputer.FileName).PathToBase64();
                    }
                }
            });
            return new Tuple<IEnumerable<CollectionCapDto>, IEnumerable<CollectionCapDto>>(returnWebsiteCaps, returnComputerCaps);
        }

        /// <summary>
        /// Recursive walk where level 0 is the collection root. Throws on an invalid file name, on
        /// nesting deeper than five levels, and on duplicate checksums.
        /// </summary>
        private Tuple<IEnumerable<CollectionCapDto>, CollectionMenuEntryDto> PrepareListOfCaps(string sDir, uint level = 0)
        {
            var dirInformation = CatalogModelHelper.LoadCatalogModel(new DirectoryInfo(sDir), _settings.DefaultFolderWithCollection, false);
            var currentCollectionMenuEntry = new CollectionMenuEntryDto();
            var capsInFolder = new List<CollectionCapDto>();
            // The root entry has no parent, an empty name and the fixed display name "Start".
            if (level == 0)
            {
                currentCollectionMenuEntry.Id = dirInformation.Id;
                currentCollectionMenuEntry.ParentMenuEntryId = null;
                currentCollectionMenuEntry.Level = 0;
                currentCollectionMenuEntry.Name = string.Empty;
                currentCollectionMenuEntry.DisplayName = "Start";
                currentCollectionMenuEntry.NumberOfCaps = dirInformation.NumberTotal;
                currentCollectionMenuEntry.Flag = null;
                // The camel-cased list type must name a ViewType member, or Enum.Parse throws.
                currentCollectionMenuEntry.ViewType = (ViewType)Enum.Parse(typeof(ViewType), dirInformation.ListType.ToCamelCase());
                currentCollectionMenuEntry.Comment = string.Empty;
                currentCollectionMenuEntry.AdditionalAttribute1 = string.Empty;
                currentCollectionMenuEntry.AdditionalAttribute2 = string.Empty;
            }
            else
            {
                currentCollectionMenuEntry.Id = dirInformation.Id;
                currentCollectionMenuEntry.Level = level;
                currentCollectionMenuEntry.Name = dirInformation.DirName;
                currentCollectionMenuEntry.DisplayName = dirInformation.DisplayName;
                currentCollectionMenuEntry.NumberOfCaps = dirInformation.NumberTotal;
                currentCollectionMenuEntry.Flag = dirInformation.Flag;
                currentCollectionMenuEntry.ViewType = (ViewType)Enum.Parse(typeof(ViewType), dirInformation.ListType.ToCamelCase());
                currentCollectionMenuEntry.Comment = dirInformation.Comment ?? string.Empty;
                currentCollectionMenuEntry.AdditionalAttribute1 = dirInformation.AdditionalAttribute1 ?? string.Empty;
                currentCollectionMenuEntry.AdditionalAttribute2 = dirInformation.AdditionalAttribute2 ?? string.Empty;
            }
            currentCollectionMenuEntry.ChildMenuEntries = new List<CollectionMenuEntryDto>();
            foreach (var capFile in dirInformation.CapsInFolder)
            {
                if (!capFile.Name.ValidateFileName())
                {
                    throw new WrongNameException(Path.Combine(sDir, capFile.Name));
                }
                var capCollection = new CollectionCapDto
                {
                    Path = dirInformation.DirRelativePath,
                    FileName = capFile.Name,
                    CheckSum = capFile.ControlSum,
                    Comment = capFile.Comment,
                    CollectionMenuEntryId = dirInformation.Id
                };

                // Flags accumulate, so a cork cap that is also larger carries both bits.
                capCollection.Attribute |= capFile.IsCork ? CapAttribute.IsCork : 0;
                capCollection.Attribute |= capFile.IsUnbottled ? CapAttribute.IsUnbottled : 0;
                capCollection.Attribute |= capFile.IsLargerThanNormal ? CapAttribute.IsLargerThanNormal : 0;
                capsInFolder.Add(capCollection);
            }
            foreach (var dir in Directory.GetDirectories(sDir))
            {
                // Levels 1 to 5 are allowed. A folder at level 6 throws and aborts the whole
                // build.
                if (level + 1 <= 5)
                {
                    var (innerCaps, innerCurrentCollectionMenuEntry) = PrepareListOfCaps(dir, level + 1);
                    capsInFolder.AddRange(innerCaps);
                    // The parent id is set here because the child entry is built before it is
                    // attached.
                    innerCurrentCollectionMenuEntry.ParentMenuEntryId = currentCollectionMenuEntry.Id;
                    currentCollectionMenuEntry.ChildMenuEntries.Add(innerCurrentCollectionMenuEntry);
                }
                else
                {
                    throw new TooManyNestedFoldersException(dir);
                }
            }
            // Runs only at the root, so the whole tree is checked once. Only the first duplicated
            // group is reported.
            if (level == 0)
            {
                var listOfDuplicatedCaps = capsInFolder.GroupBy(x => x.CheckSum).Where(x => x.Count() > 1).ToList();
                if (listOfDuplicatedCaps.Any())
                {
                    throw new DuplicatedCapsInCollectionException(listOfDuplicatedCaps.First().Select(x => Path.Combine(x.Path, x.FileName)));
                }
            }
            return new Tuple<IEnumerable<CollectionCapDto>, CollectionMenuEntryDto>(capsInFolder, currentCollectionMenuEntry);
        }
    }
}
