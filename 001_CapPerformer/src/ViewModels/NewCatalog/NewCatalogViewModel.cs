/*
 * Backs a dialog that creates a new catalog folder inside the collection. It takes a folder name
 * and a list type, makes the directory under the collection root plus RelativePath, writes a
 * serialized CatalogModel to info.cpi in it, and announces the new folder through the messenger.
 * The dialog closes through CloseRequested with true after a creation and with false on abort,
 * while a name clash keeps it open with an error.
 */
using CapPerformer.DialogsInfrastructure;
using CapPerformer.Messages;
using CapPerformer.Models.Settings;
using CapPerformer.Other;
using CapPerformer.Properties;
using CapPerformer.Services;
using CapPerformer.ViewModels.Common;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace CapPerformer.ViewModels.NewCatalog
{
    public class NewCatalogViewModel : BaseViewModel, IDialogRequestClose
    {
        private readonly SettingsProvider _settings;
        /// <summary>
        /// Letters, digits, underscore and hyphen only; the * lets an empty string match, so
        /// clearing the box is accepted and left to the command's can-execute check.
        /// </summary>
        private readonly Regex validName = new Regex("^[a-zA-Z0-9_\\-]*$");
        private string _listType;
        private string _newFolderName;

        public NewCatalogViewModel(SettingsProvider settings)
        {
            _settings = settings;
            // Creation stays disabled until both a name and a list type are set.
            CreateNewFolderCommand = new RelayCommand(CreateNewFolder, () => !string.IsNullOrEmpty(NewFolderName) && !string.IsNullOrEmpty(ListType));
            AbortCreatingNewFolderCommand = new RelayCommand(Abort);
        }

        public event EventHandler<DialogCloseRequestedEventArgs> CloseRequested;

        public RelayCommand AbortCreatingNewFolderCommand { get; }

        public List<string> AvailableListTypes
        {
            get
            {
                // Read from the comma-separated application setting on every get, so "a,b" gives
                // two entries; Split does no trimming, so a space after a comma stays in the
                // entry.
                return Properties.Settings.Default.available_list_types.Split(',').ToList();
            }
        }

        public RelayCommand CreateNewFolderCommand { get; }

        public string ListType { get => _listType; set => Set(() => ListType, ref _listType, value); }

        public string NewFolderName
        {
            get => _newFolderName;

            set
            {
                // An invalid name, such as "my caps" with its space, is rejected with a warning
                // and the field keeps its previous value; "my-caps_2" passes.
                if (!validName.IsMatch(value))
                {
                    MessengerInstance.Send(new WarningMessage(Resources.FolderOrFileNameMustConsistsOf, 5000));
                    return;
                }
                Set(() => NewFolderName, ref _newFolderName, value);
            }
        }

        /// <summary>
        /// The collection-relative path of the folder the new one is made in.
        /// </summary>
        public string RelativePath { get; set; }

        private void Abort()
        {
            CloseRequested?.Invoke(this, new DialogCloseRequestedEventArgs(false));
        }

        private void CreateNewFolder()
        {
            var folderName = Path.Combine(_settings.DefaultFolderWithCollection, RelativePath, NewFolderName);
            if (!Directory.Exists(folderName))
            {
                Directory.CreateDirectory(folderName);
                // The model gets the folder's path relative to the collection root, the new name
                // and the chosen list type.
                var catalogModel = new CatalogModel(folderName.GetRelativePath(_settings.DefaultFolderWithCollection), NewFolderName, string.Empty, 0, 0, ListType);
                Serializer.Serialize(catalogModel, Path.Combine(folderName, "info.cpi"));
                MessengerInstance.Send(new NewCatalogCreatedMessage(folderName));
                CloseRequested?.Invoke(this, new DialogCloseRequestedEventArgs(true));
            }
            else
            {
                // An existing folder is left untouched, and the dialog stays open so another name
                // can be typed.
                MessengerInstance.Send(new ErrorMessage(String.Format(Resources.FolderAlreadyExists, NewFolderName), 5000));
            }
        }
    }
}
