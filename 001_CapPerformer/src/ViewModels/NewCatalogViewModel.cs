using CapPerformer.Properties;
using CapPerformer.ViewModels.Common;
using CapPerformer.Views;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using static CapPerformer.Other.Enums;

namespace CapPerformer.ViewModels
{
    public class NewCatalogViewModel : BaseViewModel
    {
        private readonly NewCatalogView currentView;
        private readonly string path;
        /// <summary>
        /// The * also matches an empty string, so clearing the name is accepted, and the create
        /// command then stays disabled.
        /// </summary>
        private readonly Regex validName = new Regex("^[a-zA-Z0-9_\\-]*$");
        private string _listType;
        private string _newFolderName;

        public NewCatalogViewModel(BottomStatusInformation statusInfoViewModel, NewCatalogView currentView, string path)
        {
            this.currentView = currentView;
            this.StatusInfoViewModel = statusInfoViewModel;
            this.path = path;
        }

        public RelayCommand AbortCreatingNewFolderCommand { get; private set; }

        public List<string> AvailableListTypes
        {
            get
            {
                // Rebuilt from the setting on each read, with parts not trimmed, so "a, b" gives
                // "a" and " b".
                return Settings.Default.available_list_types.Split(',').ToList();
            }
        }

        public RelayCommand CreateNewFolderCommand { get; private set; }

        public string ListType { get => _listType; set => Set(() => ListType, ref _listType, value); }

        public string NewFolderName
        {
            get => _newFolderName;

            set
            {
                // A rejected value leaves the previous name in place and only shows a warning.
                // Regex.IsMatch throws on null.
                if (!validName.IsMatch(value))
                {
                    StatusInfoViewModel.SetNewMessage(Resources.FolderNameMustConsistsOf, StatusLevels.Warning, 5000);
                    return;
                }
                Set(() => NewFolderName, ref _newFolderName, value);
            }
        }

        protected sealed override void PrepareCommands()
        {
            base.PrepareCommands();
            CreateNewFolderCommand = new RelayCommand(CreateNewFolder, () => !string.IsNullOrEmpty(NewFolderName) && !string.IsNullOrEmpty(ListType));
            AbortCreatingNewFolderCommand = new RelayCommand(Abort);
        }

        private void Abort()
        {
            currentView.Return(false);
        }

        private void CreateNewFolder()
        {
            // Path.Combine drops earlier parts when a later one is rooted, so an absolute path
            // replaces the collection folder.
            var folderName = Path.Combine(Settings.Default.default_folder_with_collection, path, NewFolderName);
            // An existing folder is reported and the dialog stays open; it is never reused.
            if (!Directory.Exists(folderName))
            {
                Directory.CreateDirectory(folderName);
                currentView.Return(folderName, ListType);
            }
            else
            {
                StatusInfoViewModel.SetNewMessage(String.Format(Resources.FolderAlreadyExists, NewFolderName), StatusLevels.Error, 5000);
            }
        }
    }
}
