using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Threading.Tasks;
using CapPerformer.Exceptions;
using CapPerformer.Models.Settings;
using CapPerformer.Other;
using CapPerformer.Services;
using Common.Dtos;
using Common.Enums;
using Ninject;
using Website;
using Xunit;

namespace CapPerformer.Tests
{
    public class ConnectWithWebsiteTests : IDisposable
    {
        private readonly TestCollection _collection = new TestCollection();
        private readonly WebsiteServer _website;
        private readonly string _address;

        public ConnectWithWebsiteTests()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _address = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            _website = new WebsiteServer(_address, "collector", "pa55");
            _website.Start();
        }

        public void Dispose()
        {
            _website.Dispose();
            _collection.Dispose();
        }

        private static SecureString Secure(string text)
        {
            var secure = new SecureString();
            foreach (var c in text) secure.AppendChar(c);
            return secure;
        }

        private ComputerStorageService Storage()
        {
            var settings = ViewModelLocator.Kernel.Get<SettingsProvider>();
            settings.DefaultFolderWithCollection = _collection.Root;
            return new ComputerStorageService(settings);
        }

        private static void Describe(string folder, Action<CatalogModel> change)
        {
            var catalog = CatalogModelHelper.LoadCatalogModel(new DirectoryInfo(folder), Path.GetDirectoryName(folder));
            change(catalog);
            Serializer.Serialize(catalog, Path.Combine(folder, "info.cpi"));
        }

        [Fact]
        public async Task EstablishConnectionTellsAWrongPasswordFromARightOne()
        {
            var viewModel = ViewModelLocator.Instance.ConnectWithWebsiteViewModel;
            viewModel.WebsiteAddress = _address;
            viewModel.WebsiteUsername = "collector";

            viewModel.WebsitePassword = Secure("wrong");
            await viewModel.EstablishConnectionCommand.ExecuteAsync();
            Assert.False(viewModel.IsConnectionEstablished);

            viewModel.WebsitePassword = Secure("pa55");
            await viewModel.EstablishConnectionCommand.ExecuteAsync();
            Assert.True(viewModel.IsConnectionEstablished);
            Assert.True(viewModel.SendDataToWebsiteCommand.CanExecute(null));
        }

        /// <summary>
        /// The steps of ConnectWithWebsiteViewModel.SendDataToWebsite: the first send adds every
        /// cap, the next updates a changed cap and deletes one removed from the computer.
        /// </summary>
        [Fact]
        public async Task SendAddsUpdatesAndDeletesCapsAndSendsCatalogsAndInformation()
        {
            var beer = _collection.Folder("Beer");
            TestCollection.Image(beer, "lech.png", 1);
            TestCollection.Image(beer, "tyskie.png", 2);
            var storage = Storage();
            var service = new ConnectWithWebsiteService("v1", _address);
            Assert.True(await service.Authenticate("collector", Secure("pa55")));

            async Task<(CollectionCapDto[] toDelete, CollectionCapDto[] toSend, CollectionMenuEntryDto catalogs)> Difference()
            {
                var websiteCaps = await service.GetAllCaps();
                var (computerCaps, catalogs) = await storage.GetAllCaps();
                var (toDelete, toSend) = await storage.GetDifference(websiteCaps, computerCaps.ToList());
                return (toDelete.ToArray(), toSend.ToArray(), catalogs);
            }

            var first = await Difference();
            Assert.Empty(first.toDelete);
            Assert.All(first.toSend, cap => Assert.NotEmpty(cap.ImageEncoded));
            Assert.Equal(new[] { "Added", "Added" }, first.toSend.Select(cap => service.SendNewOrUpdatedCap(cap).Result));
            Assert.Equal("Updated", await service.UpdateCatalogsInformation(first.catalogs));
            Assert.Equal("Updated", await service.UpdateWebsiteInformation(new WebsiteInformationDto { AdditionalAttribute1 = "Gazetta" }));
            Assert.Equal("Beer", _website.Catalogs.ChildMenuEntries.Single().Name);
            Assert.Equal("Gazetta", _website.WebsiteInformation.AdditionalAttribute1);

            Describe(beer, catalog => catalog.CapsInFolder.Single(c => c.Name == "lech.png").Comment = "rare");
            File.Delete(Path.Combine(beer, "tyskie.png"));

            var second = await Difference();
            Assert.Equal("rare", second.toSend.Single().Comment);
            Assert.Equal(new[] { "lech.png", "tyskie.png" }, second.toDelete.Select(c => c.FileName).OrderBy(n => n));
            Assert.Equal("Updated", await service.SendNewOrUpdatedCap(second.toSend.Single()));
            Assert.Equal("Deleted", await service.DeleteCap(second.toDelete.Single(c => c.FileName == "tyskie.png")));

            var third = await Difference();
            Assert.Empty(third.toDelete);
            Assert.Empty(third.toSend);
        }

        [Fact]
        public async Task GetAllCapsBuildsTheMenuTreeWithEachCapsAttributes()
        {
            var beer = _collection.Folder("Beer");
            TestCollection.Image(beer, "lech.png", 1);
            TestCollection.Image(_collection.Folder("Beer", "Poland"), "zywiec.png", 2);
            Describe(beer, catalog =>
            {
                catalog.ListType = "images_inside_parent";
                catalog.CapsInFolder[0].IsCork = true;
                catalog.CapsInFolder[0].IsLargerThanNormal = true;
            });

            var (caps, root) = await Storage().GetAllCaps();

            var beerEntry = root.ChildMenuEntries.Single();
            var polandEntry = beerEntry.ChildMenuEntries.Single();
            Assert.Equal("Start", root.DisplayName);
            Assert.Equal(2u, root.NumberOfCaps);
            Assert.Equal(root.Id, beerEntry.ParentMenuEntryId);
            Assert.Equal(beerEntry.Id, polandEntry.ParentMenuEntryId);
            Assert.Equal(ViewType.ImagesInsideParent, beerEntry.ViewType);
            Assert.Equal(2u, polandEntry.Level);
            var lech = caps.Single(c => c.FileName == "lech.png");
            Assert.Equal(CapAttribute.IsCork | CapAttribute.IsLargerThanNormal, lech.Attribute);
            Assert.Equal(beerEntry.Id, lech.CollectionMenuEntryId);
            Assert.Equal(Path.Combine("Beer", "Poland"), caps.Single(c => c.FileName == "zywiec.png").Path);
        }

        [Fact]
        public async Task GetAllCapsRefusesCopiesAcrossFoldersAndBadFileNames()
        {
            var lech = TestCollection.Image(_collection.Folder("Beer"), "lech.png", 1);
            File.Copy(lech, Path.Combine(_collection.Folder("Other"), "copy.png"));
            var copies = await Assert.ThrowsAsync<DuplicatedCapsInCollectionException>(() => Storage().GetAllCaps());
            Assert.Equal(new[] { Path.Combine("Beer", "lech.png"), Path.Combine("Other", "copy.png") }, copies.Duplicates.OrderBy(p => p));

            File.Delete(Path.Combine(_collection.Root, "Other", "copy.png"));
            TestCollection.Image(Path.Combine(_collection.Root, "Other"), "bad name.png", 2);
            var badName = await Assert.ThrowsAsync<WrongNameException>(() => Storage().GetAllCaps());
            Assert.Equal(Path.Combine(_collection.Root, "Other", "bad name.png"), badName.Path);
        }
    }
}
