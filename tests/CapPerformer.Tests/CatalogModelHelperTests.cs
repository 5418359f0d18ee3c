using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using CapPerformer.Exceptions;
using CapPerformer.Models.Settings;
using CapPerformer.Other;
using Xunit;

namespace CapPerformer.Tests
{
    public class CatalogModelHelperTests : IDisposable
    {
        private readonly TestCollection _collection = new TestCollection();

        public void Dispose() => _collection.Dispose();

        private static string Md5(string path)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(path))).Replace("-", "").ToLower();
            }
        }

        private CatalogModel Load(string folder, bool refresh = false) =>
            CatalogModelHelper.LoadCatalogModel(new DirectoryInfo(folder), _collection.Root, refresh);

        private static CatalogModel ReadInfoFile(string folder)
        {
            Serializer.Deserialize(out CatalogModel catalog, Path.Combine(folder, "info.cpi"));
            return catalog;
        }

        [Fact]
        public void NewFolderGetsInfoFileWithEachImagesMd5()
        {
            var beer = _collection.Folder("Beer");
            var first = TestCollection.Image(beer, "first.png", 1);
            var second = TestCollection.Image(beer, "second.jpg", 2);
            File.WriteAllText(Path.Combine(beer, "notes.txt"), "not a cap");

            var catalog = Load(beer);

            Assert.Equal("Beer", catalog.DirName);
            Assert.Equal("Beer", catalog.DirRelativePath);
            Assert.Equal(2u, catalog.NumberInFolder);
            Assert.Equal(32, catalog.Id.Length);
            var stored = ReadInfoFile(beer);
            Assert.Equal(catalog.Id, stored.Id);
            Assert.Equal(new[] { ("first.png", Md5(first)), ("second.jpg", Md5(second)) },
                stored.CapsInFolder.Select(c => (c.Name, c.ControlSum)).OrderBy(c => c.Name));
        }

        [Fact]
        public void RefreshTakesInRenamedNewAlteredAndRemovedFiles()
        {
            var beer = _collection.Folder("Beer");
            TestCollection.Image(beer, "renamed.png", 1);
            TestCollection.Image(beer, "altered.png", 2);
            TestCollection.Image(beer, "removed.png", 3);
            var catalog = Load(beer);
            catalog.CapsInFolder.Single(c => c.Name == "renamed.png").Comment = "kept";
            Serializer.Serialize(catalog, Path.Combine(beer, "info.cpi"));

            File.Move(Path.Combine(beer, "renamed.png"), Path.Combine(beer, "zz.png"));
            var altered = TestCollection.Image(beer, "altered.png", 4);
            File.Delete(Path.Combine(beer, "removed.png"));
            var added = TestCollection.Image(beer, "added.png", 5);

            Load(beer, true);

            var caps = ReadInfoFile(beer).CapsInFolder;
            Assert.Equal(new[] { "added.png", "altered.png", "zz.png" }, caps.Select(c => c.Name).OrderBy(n => n));
            Assert.Equal("kept", caps.Single(c => c.Name == "zz.png").Comment);
            Assert.Equal(Md5(altered), caps.Single(c => c.Name == "altered.png").ControlSum);
            Assert.Equal(Md5(added), caps.Single(c => c.Name == "added.png").ControlSum);
        }

        [Fact]
        public void RefreshAddsNewFilesInNameOrder()
        {
            var beer = _collection.Folder("Beer");
            TestCollection.Image(beer, "b.png", 1);
            Load(beer);
            TestCollection.Image(beer, "a.png", 2);
            TestCollection.Image(beer, "c.png", 3);
            TestCollection.Image(beer, "d.png", 4);

            var catalog = Load(beer, true);

            Assert.Equal(new[] { "a.png", "b.png", "c.png", "d.png" }, catalog.CapsInFolder.Select(c => c.Name));
        }

        [Fact]
        public void DuplicatesInAFolderThrowAndLeaveItsInfoFile()
        {
            var beer = _collection.Folder("Beer");
            var original = TestCollection.Image(beer, "original.png", 1);
            Load(beer);
            File.Copy(original, Path.Combine(beer, "copy.png"));

            var e = Assert.Throws<DuplicatedCapsInFolderException>(() => Load(beer, true));

            Assert.Equal(beer, e.Path);
            Assert.Equal(new[] { "copy.png", "original.png" }, e.Duplicates.Single().OrderBy(n => n));
            Assert.Equal(new[] { "original.png" }, ReadInfoFile(beer).CapsInFolder.Select(c => c.Name));
        }

        [Fact]
        public void RefreshDataRecursivelyCountsEveryLevel()
        {
            var a = _collection.Folder("A");
            TestCollection.Image(a, "a1.png", 1);
            TestCollection.Image(a, "a2.png", 2);
            TestCollection.Image(_collection.Folder("A", "B"), "b1.png", 3);
            var c = _collection.Folder("C");
            var cCatalog = Load(c);
            cCatalog.NumberAdditional = 3;
            Serializer.Serialize(cCatalog, Path.Combine(c, "info.cpi"));

            var total = CatalogModelHelper.RefreshDataRecursively(_collection.Root, _collection.Root);

            Assert.Equal(6u, total);
            Assert.Equal(6u, ReadInfoFile(_collection.Root).NumberInSubFolders);
            Assert.Equal(1u, ReadInfoFile(a).NumberInSubFolders);
            Assert.Equal(3u, ReadInfoFile(a).NumberTotal);
        }

        [Fact]
        public void RefreshDataRecursivelyRefusesASixthLevelAndBadFolderNames()
        {
            var sixth = _collection.Folder("L1", "L2", "L3", "L4", "L5", "L6");
            var tooDeep = Assert.Throws<TooManyNestedFoldersException>(
                () => CatalogModelHelper.RefreshDataRecursively(_collection.Root, _collection.Root));
            Assert.Equal(sixth, tooDeep.Path);

            Directory.Delete(Path.Combine(_collection.Root, "L1"), true);
            var badName = _collection.Folder("Bad name");
            var wrongName = Assert.Throws<WrongNameException>(
                () => CatalogModelHelper.RefreshDataRecursively(_collection.Root, _collection.Root));
            Assert.Equal(badName, wrongName.Path);
        }
    }
}
