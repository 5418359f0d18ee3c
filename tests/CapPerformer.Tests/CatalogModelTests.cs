using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CapPerformer.Models.Settings;
using CapPerformer.Other;
using CapPerformer.Services;
using CapPerformer.ViewModels.Help;
using Ninject;
using Xunit;

namespace CapPerformer.Tests
{
    public class CatalogModelTests
    {
        [Fact]
        public void NumberTotalIsRaisedAsACalculatedChange()
        {
            var catalog = new CatalogModel("Beer", "Beer", string.Empty, 2, 1, "images");
            var raised = new List<PropertyChangedEventArgs>();
            catalog.PropertyChanged += (s, e) => raised.Add(e);

            catalog.NumberInSubFolders = 3;

            Assert.Equal(6u, catalog.NumberTotal);
            Assert.Equal(new[] { nameof(CatalogModel.NumberInSubFolders), nameof(CatalogModel.NumberTotal) },
                raised.Select(e => e.PropertyName));
            Assert.False(raised[0] is CustomPropertyChangedEventArgs);
            Assert.True(((CustomPropertyChangedEventArgs)raised[1]).IsCalculated);
        }

        [Fact]
        public void ACapsChangeIsRaisedByItsCatalogUntilTheCapIsRemoved()
        {
            var catalog = new CatalogModel();
            var cap = new ImageModel("cap.png", "md5");
            catalog.CapsInFolder.Add(cap);
            var raised = new List<string>();
            catalog.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            cap.IsCork = true;
            catalog.CapsInFolder.Remove(cap);
            cap.Comment = "gone";

            Assert.Equal(new[] { nameof(CatalogModel.CapsInFolder), nameof(CatalogModel.CapsInFolder) }, raised);
        }

        [Fact]
        public async Task ACapsCommentAndAttributesAreSavedToTheInfoFile()
        {
            using (var collection = new TestCollection())
            {
                var beer = collection.Folder("Beer");
                TestCollection.Image(beer, "cap.png", 1);
                ViewModelLocator.Kernel.Get<SettingsProvider>().DefaultFolderWithCollection = collection.Root;
                var catalog = CatalogModelHelper.LoadCatalogModel(new DirectoryInfo(beer), collection.Root);
                // As MainViewModel.LoadCatalogsData subscribes every folder it lists.
                catalog.PropertyChanged += new HelpViewModel().CatalogModelPropertyChanged;

                catalog.CapsInFolder[0].Comment = "rare";
                catalog.CapsInFolder[0].IsUnbottled = true;

                await TestCollection.WaitUntil(() =>
                {
                    Serializer.Deserialize(out CatalogModel stored, Path.Combine(beer, "info.cpi"));
                    return stored.CapsInFolder[0].Comment == "rare" && stored.CapsInFolder[0].IsUnbottled;
                });
            }
        }
    }
}
