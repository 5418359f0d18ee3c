using System.Collections.Generic;
using System.IO;
using CapPerformer.DialogsInfrastructure;
using CapPerformer.Messages;
using CapPerformer.Models.Settings;
using CapPerformer.Other;
using CapPerformer.Services;
using CapPerformer.ViewModels.NewCatalog;
using GalaSoft.MvvmLight.Messaging;
using Ninject;
using Xunit;

namespace CapPerformer.Tests
{
    public class NewCatalogViewModelTests
    {
        private readonly List<bool?> _closedWith = new List<bool?>();
        private readonly List<object> _messages = new List<object>();

        /// <summary>
        /// As MainViewModel.CreateNewFolder takes it: a new one from the locator, in the folder shown.
        /// </summary>
        private NewCatalogViewModel Dialog(string root, string relativePath)
        {
            ViewModelLocator.Kernel.Get<SettingsProvider>().DefaultFolderWithCollection = root;
            var viewModel = ViewModelLocator.Instance.NewCatalogViewModel;
            viewModel.RelativePath = relativePath;
            viewModel.CloseRequested += (s, e) => _closedWith.Add(e.DialogResult);
            Messenger.Default.Register<NewCatalogCreatedMessage>(this, m => _messages.Add(m.FullPath));
            Messenger.Default.Register<ErrorMessage>(this, m => _messages.Add(m));
            Messenger.Default.Register<WarningMessage>(this, m => _messages.Add(m));
            return viewModel;
        }

        [Fact]
        public void CreateMakesTheFolderWithItsInfoFileAndAnExistingFolderKeepsTheDialogOpen()
        {
            using (var collection = new TestCollection())
            {
                collection.Folder("Beer");
                var dialog = Dialog(collection.Root, "Beer");
                dialog.NewFolderName = "Poland";
                dialog.ListType = "list_with_children";

                dialog.CreateNewFolderCommand.Execute(null);

                var created = Path.Combine(collection.Root, "Beer", "Poland");
                Serializer.Deserialize(out CatalogModel stored, Path.Combine(created, "info.cpi"));
                Assert.Equal("list_with_children", stored.ListType);
                Assert.Equal(Path.Combine("Beer", "Poland"), stored.DirRelativePath);
                Assert.Equal(new object[] { created }, _messages);
                Assert.Equal(new bool?[] { true }, _closedWith);

                var again = Dialog(collection.Root, "Beer");
                again.NewFolderName = "Poland";
                again.ListType = "images";
                again.CreateNewFolderCommand.Execute(null);

                Assert.IsType<ErrorMessage>(_messages[1]);
                Assert.Equal(new bool?[] { true }, _closedWith);
                Messenger.Default.Unregister(this);
            }
        }

        [Fact]
        public void AbortClosesWithFalseAndABadNameIsRefused()
        {
            var dialog = Dialog(string.Empty, string.Empty);
            dialog.NewFolderName = "Beer";

            dialog.NewFolderName = "Beer caps";
            dialog.AbortCreatingNewFolderCommand.Execute(null);

            Assert.Equal("Beer", dialog.NewFolderName);
            Assert.IsType<WarningMessage>(Assert.Single(_messages));
            Assert.Equal(new bool?[] { false }, _closedWith);
            Messenger.Default.Unregister(this);
        }
    }
}
