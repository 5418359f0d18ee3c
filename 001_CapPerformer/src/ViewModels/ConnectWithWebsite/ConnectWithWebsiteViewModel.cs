/*
 * Synchronises the local cap collection with a website. Loaded restores address, login and
 * password from settings, and EstablishConnection then authenticates. Only after that can
 * SendDataToWebsite run its chain: fetch server caps, scan computer caps, compute the difference,
 * upload new or changed caps, delete caps left only on the server, then send catalog and website
 * information. Each step appends a ConnectOperation for the view and stops the chain on failure,
 * usually writing OutputMessage. IsWorking and the three credential setters re-evaluate both
 * commands through RefreshCommands, and every change to FilesUploaded is announced with a
 * FilesUploadedCollectionChangedMessage.
 */
using AsyncAwaitBestPractices.MVVM;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Common.Dtos;
using Common.Enums;
using Common.Utils;
using CapPerformer.Exceptions;
using CapPerformer.Messages;
using CapPerformer.Models.ConnectWithWebsite;
using CapPerformer.Other;
using CapPerformer.Properties;
using CapPerformer.Services;
using CapPerformer.ViewModels.Common;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.Generic;

namespace CapPerformer.ViewModels.ConnectWithWebsite
{
    public class ConnectWithWebsiteViewModel : BaseViewModel
    {
        /// <summary>
        /// Created once in the constructor and kept; address changes are pushed into it rather than
        /// replacing it.
        /// </summary>
        private readonly ConnectWithWebsiteService _connectWithWebsiteService;
        private readonly SettingsProvider _settings;
        private readonly ComputerStorageService _computerStorageService;
        private SecureString _websitePassword;
        private bool _isWorking;
        private string _websiteAddress;
        private string _websiteUsername;
        private bool _isConnectionEstablished;
        private string _outputMessage;

        /// <summary>
        /// Rows shown in the results grid, one per cap uploaded, deleted or failed;
        /// AppendResponseMessage fills it on the UI thread.
        /// </summary>
        public ObservableCollection<FileUploadResult> FilesUploaded { get; } = new ObservableCollection<FileUploadResult>();

        /// <summary>
        /// Progress steps of the current send; cleared at the start of each SendDataToWebsite.
        /// </summary>
        public ObservableCollection<ConnectOperation> ConnectOperations { get; } = new ObservableCollection<ConnectOperation>();

        public ConnectWithWebsiteViewModel(SettingsProvider settings, ComputerStorageService computerStorageService)
        {
            var apiVersion = "v1";
            // WebsiteAddress is still null at this point. The real address reaches the service
            // when Loaded assigns the property and its setter calls UpdateWebsiteAddress.
            _connectWithWebsiteService = new ConnectWithWebsiteService(apiVersion, WebsiteAddress);
            _settings = settings;
            _computerStorageService = computerStorageService;

            // The CanExecute predicates are re-evaluated only when RefreshCommands raises
            // CanExecuteChanged.
            EstablishConnectionCommand = new AsyncCommand(EstablishConnection, CanExecuteEstablishConnection, null, false);
            SendDataToWebsiteCommand = new AsyncCommand(SendDataToWebsite, CanSendDataToWebsite, null, false);
            // Every add or clear is forwarded as a message so the view can scroll its grid to the
            // newest row.
            FilesUploaded.CollectionChanged += (sender, args) => { MessengerInstance.Send(new FilesUploadedCollectionChangedMessage(args)); };
        }

        public override async Task Loaded()
        {
            await base.Loaded();
            // Assigning through the properties, not the fields, also pushes the address into the
            // service, writes the values back to settings and refreshes the commands. This happens
            // only for values that differ from the current ones.
            WebsiteAddress = _settings.ConnectWebsiteAddress;
            WebsiteUsername = _settings.ConnectWebsiteLogin;
            WebsitePassword = _settings.ConnectWebsitePassword;
        }

        /// <summary>
        /// Private flag that disables both commands while a network operation runs. Every setter
        /// call, even with an unchanged value, re-queries the commands.
        /// </summary>
        private bool IsWorking
        {
            get => _isWorking;
            set
            {
                Set(() => IsWorking, ref _isWorking, value);
                RefreshCommands();
            }
        }

        public IAsyncCommand EstablishConnectionCommand { get; }

        /// <summary>
        /// Its setter does not refresh commands; SendDataToWebsiteCommand picks up the new value
        /// when EstablishConnection resets IsWorking.
        /// </summary>
        public bool IsConnectionEstablished { get => _isConnectionEstablished; set => Set(ref _isConnectionEstablished, value); }

        public string OutputMessage { get => _outputMessage; set => Set(ref _outputMessage, value); }

        public IAsyncCommand SendDataToWebsiteCommand { get; }

        public string WebsiteAddress
        {
            get => _websiteAddress;
            set
            {
                // Only spaces are trimmed. Set returns false for an equal string, so re-entering
                // the same address does nothing further.
                var isChanged = Set(ref _websiteAddress, value.Trim(' '));
                if (!isChanged)
                {
                    return;
                }

                _connectWithWebsiteService?.UpdateWebsiteAddress(_websiteAddress);
                _settings.ConnectWebsiteAddress = _websiteAddress;
                RefreshCommands();
            }
        }

        public SecureString WebsitePassword
        {
            get => _websitePassword;
            set
            {
                // Set compares the SecureString by reference, so only a different instance is
                // saved to settings.
                var isChanged = Set(ref _websitePassword, value);
                if (!isChanged)
                {
                    return;
                }

                _settings.ConnectWebsitePassword = value;
                RefreshCommands();
            }
        }

        public string WebsiteUsername
        {
            get => _websiteUsername;
            set
            {
                var isChanged = Set(ref _websiteUsername, value.Trim(' '));
                if (!isChanged)
                {
                    return;
                }

                _settings.ConnectWebsiteLogin = value;
                RefreshCommands();
            }
        }

        /// <summary>
        /// Turns a cap and an operation label into a results row. The path is cap.Path plus the
        /// platform separator plus the file name, the label is upper-cased, and any set attribute
        /// flags become a comma-separated list of resource texts.
        /// </summary>
        private async Task AppendResponseMessage(CollectionCapDto cap, string operation)
        {
            var fileUploadResult = new FileUploadResult
            {
                Path = $"{cap.Path}{System.IO.Path.DirectorySeparatorChar}{cap.FileName}",
                Comment = cap.Comment,
                Operation = operation.ToUpper()
            };

            if (cap.Attribute.HasFlag(CapAttribute.IsCork))
            {
                fileUploadResult.Attributes += Resources.Cork + ", ";
            }
            if (cap.Attribute.HasFlag(CapAttribute.IsUnbottled))
            {
                fileUploadResult.Attributes += Resources.Unbottled + ", ";
            }
            if (cap.Attribute.HasFlag(CapAttribute.IsLargerThanNormal))
            {
                fileUploadResult.Attributes += Resources.Larger+ ", ";
            }

            // Each flag appends its text followed by ", ", and the last two characters are cut
            // off. With IsCork and IsUnbottled set, the result is the two texts joined by one ",
            // ". With no flag set, Attributes stays null and this step is skipped.
            if (fileUploadResult.Attributes?.Length > 0)
            {
                fileUploadResult.Attributes = fileUploadResult.Attributes.Substring(0, fileUploadResult.Attributes.Length - 2);
            }

            // The collection is bound to the view, so the add is marshalled to the UI thread.
            // Awaiting it keeps rows in call order.
            await Application.Current.Dispatcher.InvokeAsync(() => FilesUploaded.Add(fileUploadResult));
        }

        /// <summary>
        /// A null password makes the lifted comparison false, so all three credentials must be
        /// present and no operation may be running.
        /// </summary>
        private bool CanExecuteEstablishConnection(object obj) => !string.IsNullOrEmpty(WebsiteAddress) && !string.IsNullOrEmpty(WebsiteUsername) && WebsitePassword?.Length > 0 && !IsWorking;

        private bool CanSendDataToWebsite(object obj) => IsConnectionEstablished && !IsWorking;

        /// <summary>
        /// Deletes the given caps one at a time and adds a results row for each. It stops at the
        /// first reply other than "Deleted", leaving earlier deletions in place, and returns false.
        /// </summary>
        private async Task<bool> DeleteCapsOnServer(List<CollectionCapDto> listOfWebsiteCaps)
        {
            foreach (var capServer in listOfWebsiteCaps)
            {
                var result = await _connectWithWebsiteService.DeleteCap(capServer);
                if (result == "Deleted")
                {
                    await AppendResponseMessage(capServer, Resources.Deleted);
                }
                else
                {
                    await AppendResponseMessage(capServer, Resources.Error);
                    OutputMessage = Resources.ErrorWhileDeletingCap;
                    Logger.Error("Error during deleting cap from server. Result:\n" + result);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Authenticates with the current credentials. Setting IsWorking first disables both
        /// commands, and the finally block re-enables them; that is also when
        /// SendDataToWebsiteCommand sees the new IsConnectionEstablished. If Authenticate throws,
        /// the flag keeps its previous value.
        /// </summary>
        private async Task EstablishConnection()
        {
            try
            {
                MessengerInstance.Send(new InfoMessage(Resources.EstablishingConnectionWait));
                IsWorking = true;
                IsConnectionEstablished = await _connectWithWebsiteService.Authenticate(WebsiteUsername, WebsitePassword);
                if (!IsConnectionEstablished)
                {
                    MessengerInstance.Send(new ErrorMessage(Resources.WrongWebsiteUrlLoginPassword, 5000));
                }
                else
                {
                    MessengerInstance.Send(new OkMessage(Resources.SuccessfullyConnectedWithWebsite, 5000));
                }
            }
            catch (Exception e)
            {
                Logger.Error("Unexpected error during establishing connection to website '" + WebsiteAddress + "', login '" + WebsiteUsername + "'", e);
                MessengerInstance.Send(new ErrorMessage(Resources.UnexpectedErrorDuringAuthentication, 5000));
            }
            finally
            {
                IsWorking = false;
            }
        }

        /// <summary>
        /// Scans the collection on the computer and returns its caps together with the catalog
        /// tree. Every failure is mapped to an OutputMessage and returns a pair of nulls, which
        /// SendDataToWebsite treats as a stop. The specific exceptions are caught before the
        /// general one so their messages take precedence.
        /// </summary>
        private async
            Task<Tuple
                <IEnumerable<CollectionCapDto>, CollectionMenuEntryDto>> GetAllComputerCaps()
        {
            var operation = new ConnectOperation(Resources.RefreshingInformationAboutFilesOnComputer);
            try
            {
                operation.Start();
                ConnectOperations.Add(operation);
                var computerCaps =
                    await _computerStorageService.GetAllCaps();
                operation.Result = true;
                return computerCaps;
            }
            catch (TooManyNestedFoldersException e)
            {
                OutputMessage = string.Format(Resources.TooManyNestedFoldersMoveOrDelete, e.Path);
                operation.Result = false;
                return new Tuple<IEnumerable<CollectionCapDto>, CollectionMenuEntryDto>(null, null);
            }
            catch (WrongNameException e)
            {
                OutputMessage = Resources.FolderOrFileNameMustConsistsOf + " (" + e.Path + ")";
                operation.Result = false;
                return new Tuple<IEnumerable<CollectionCapDto>, CollectionMenuEntryDto>(null, null);
            }
            catch (DuplicatedCapsInFolderException e)
            {
                var sb = new StringBuilder();
                sb.AppendLine(string.Format(Resources.ErrorFoundDuplicatedCapsInFolder, e.Path));
                // Duplicates holds groups of names; every name of every group goes on its own line
                // under the heading.
                foreach (var nameListWithDuplicates in e.Duplicates)
                {
                    foreach (var name in nameListWithDuplicates)
                    {
                        sb.AppendLine(name);
                    }
                }

                OutputMessage = sb.ToString();
                operation.Result = false;
                return new Tuple<IEnumerable<CollectionCapDto>, CollectionMenuEntryDto>(null, null);
            }
            catch (DuplicatedCapsInCollectionException e)
            {
                var sb = new StringBuilder();
                sb.AppendLine(Resources.ErrorFoundDuplicatedCapsInCollection);
                foreach (var name in e.Duplicates)
                {
                    sb.AppendLine(name);
                }

                OutputMessage = sb.ToString();
                operation.Result = false;
                return new Tuple<IEnumerable<CollectionCapDto>, CollectionMenuEntryDto>(null, null);
            }
            catch (Exception e)
            {
                Logger.Error("GetAllComputerCaps error", e);
                OutputMessage = Resources.ErrorWhileCreatingListOfCaps;
                operation.Result = false;
                return new Tuple<IEnumerable<CollectionCapDto>, CollectionMenuEntryDto>(null, null);
            }
            finally
            {
                operation.End();
            }
        }

        /// <summary>
        /// Fetches the server's caps and returns null on failure, which ends the send. Only the log
        /// records the reason; OutputMessage stays as SendDataToWebsite left it.
        /// </summary>
        private async Task<IEnumerable<CollectionCapDto>> GetAllWebsiteCaps()
        {
            var operation = new ConnectOperation(Resources.LoadingDataFromServer);
            try
            {
                operation.Start();
                ConnectOperations.Add(operation);
                var websiteCaps = await _connectWithWebsiteService.GetAllCaps();
                operation.Result = true;
                return websiteCaps;
            }
            catch (Exception e)
            {
                Logger.Error("GetAllWebsiteCaps error", e);
                operation.Result = false;
                return null;
            }
            finally
            {
                operation.End();
            }
        }

        /// <summary>
        /// Asks the storage service for the pair that SendDataToWebsite deconstructs as server caps
        /// and computer caps. Failures yield a pair of nulls.
        /// </summary>
        private async Task<Tuple<IEnumerable<CollectionCapDto>, IEnumerable<CollectionCapDto>>> GetDifference(IEnumerable<CollectionCapDto> websiteCaps, List<CollectionCapDto> computerCaps)
        {
            var operation = new ConnectOperation(Resources.SearchingForDifference);
            try
            {
                operation.Start();
                ConnectOperations.Add(operation);
                var result = await _computerStorageService.GetDifference(websiteCaps, computerCaps);
                operation.Result = true;
                return result;
            }
            catch (Exception e)
            {
                Logger.Error("GetDifference error", e);
                OutputMessage = Resources.ErrorWhileCreatingDifference;
                operation.Result = false;
                return new Tuple<IEnumerable<CollectionCapDto>, IEnumerable<CollectionCapDto>>(null, null);
            }
            finally
            {
                operation.End();
            }
        }

        /// <summary>
        /// The null-conditional calls tolerate being invoked before the constructor has assigned
        /// the commands.
        /// </summary>
        private void RefreshCommands()
        {
            EstablishConnectionCommand?.RaiseCanExecuteChanged();
            SendDataToWebsiteCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Sends the computer's catalog tree. Only the exact reply "Updated" counts as success; any
        /// other reply or an exception sets OutputMessage and returns false.
        /// </summary>
        private async Task<bool> SendCatalogToServer(CollectionMenuEntryDto computerCatalogModel)
        {
            var operation = new ConnectOperation(Resources.SendingInformationAboutCatalogsToServer);
            try
            {
                operation.Start();
                ConnectOperations.Add(operation);

                var result = await _connectWithWebsiteService.UpdateCatalogsInformation(computerCatalogModel);
                if (result != "Updated")
                {
                    Logger.Error("SendCatalogToServer switch error:\n" + result);
                    OutputMessage = Resources.ErrorWhileUpdatingCatalogsOnTheServer;
                    operation.Result = false;
                    return false;
                }

                operation.Result = true;
                return true;
            }
            catch (Exception e)
            {
                Logger.Error("SendCatalogToServer error", e);
                OutputMessage = Resources.ErrorWhileSendingInformationAboutCatalogs;
                operation.Result = false;
                return false;
            }
            finally
            {
                operation.End();
            }
        }

        /// <summary>
        /// Runs the sync chain in a fixed order. The server list must be in hand before the
        /// difference, and uploads must finish before deletions so that updated caps are removed
        /// from the deletion list. Each helper catches its own exceptions and signals failure by
        /// null or false, so every exit path here resets IsWorking itself.
        /// </summary>
        private async Task SendDataToWebsite()
        {
            IsWorking = true;
            ConnectOperations.Clear();
            FilesUploaded.Clear();
            OutputMessage = string.Empty;

            var websiteCaps = await GetAllWebsiteCaps();
            if (websiteCaps == null)
            {
                IsWorking = false;
                return;
            }

            var (computerCaps, computerCatalogModel) = await GetAllComputerCaps();
            if (computerCatalogModel == null || computerCaps == null)
            {
                IsWorking = false;
                return;
            }

            // The first list holds server caps and becomes the deletion candidates; the second
            // holds computer caps to upload.
            var (listOfServerCaps, listOfComputerCaps) = await GetDifference(websiteCaps, computerCaps.ToList());
            if (listOfServerCaps == null || listOfComputerCaps == null)
            {
                IsWorking = false;
                return;
            }

            var isSuccess = await SynchronizeContentWithServer(listOfServerCaps.ToList(), listOfComputerCaps);
            if (!isSuccess)
            {
                IsWorking = false;
                return;
            }

            isSuccess = await SendCatalogToServer(computerCatalogModel);
            if (!isSuccess)
            {
                IsWorking = false;
                return;
            }

            isSuccess = await SendWebsiteInformationResult();
            if (!isSuccess)
            {
                IsWorking = false;
                return;
            }

            OutputMessage = Resources.SuccessSentAllInformation;
            IsWorking = false;
        }

        /// <summary>
        /// Sends the two additional attributes, read from a newly constructed SettingsProvider
        /// rather than the injected _settings. Success again requires the exact reply "Updated".
        /// </summary>
        private async Task<bool> SendWebsiteInformationResult()
        {
            var operation = new ConnectOperation(Resources.SendingInformationAboutWebsiteToServer);
            try
            {
                operation.Start();
                ConnectOperations.Add(operation);

                var settings = new SettingsProvider();
                var webSiteInformation = new WebsiteInformationDto
                {
                    AdditionalAttribute1 = settings.AdditionalAttribute1,
                    AdditionalAttribute2 = settings.AdditionalAttribute2
                };
                var result = await _connectWithWebsiteService.UpdateWebsiteInformation(webSiteInformation);
                if (result != "Updated")
                {
                    Logger.Error("SendWebsiteInformationResult switch error:\n" + result);
                    OutputMessage = Resources.ErrorWhileUpdatingWebsiteInformation;
                    operation.Result = false;
                    return false;
                }

                operation.Result = true;
                return true;
            }
            catch (Exception e)
            {
                OutputMessage = Resources.ErrorWhileUpdatingWebsiteInformation;
                Logger.Error("SendCatalogToServer error", e);
                operation.Result = false;
                return false;
            }
            finally
            {
                operation.End();
            }
        }

        /// <summary>
        /// Uploads each computer cap in turn. A cap the server reports as updated is removed from
        /// listOfWebsiteCaps, matched by checksum or by unified path plus file name. What remains
        /// are caps with no counterpart on the computer, and these are then deleted. "Added" leaves
        /// the list alone, and any other reply stops at once and returns false.
        /// </summary>
        private async Task<bool> SynchronizeContentWithServer(List<CollectionCapDto> listOfWebsiteCaps, IEnumerable<CollectionCapDto> listOfComputerCaps)
        {
            var operation = new ConnectOperation(Resources.SendingInformationToServer);
            try
            {
                operation.Start();
                ConnectOperations.Add(operation);

                foreach (var capComputer in listOfComputerCaps)
                {
                    var result = await _connectWithWebsiteService.SendNewOrUpdatedCap(capComputer);
                    switch (result)
                    {
                        case "Updated":
                            await AppendResponseMessage(capComputer, Resources.Updated);
                            // remove updated from server list to leave only deleted caps.
                            var i = listOfWebsiteCaps.FindIndex(x =>
                                x.CheckSum == capComputer.CheckSum ||
                                (CapPathHelper.UnifyPath(x.Path) == CapPathHelper.UnifyPath(capComputer.Path) && x.FileName == capComputer.FileName));
                            // If no server cap matches, FindIndex gives -1 and RemoveAt throws,
                            // which the catch below turns into a false result.
                            listOfWebsiteCaps.RemoveAt(i);
                            break;
                        case "Added":
                            await AppendResponseMessage(capComputer, Resources.New);
                            break;
                        default:
                            await AppendResponseMessage(capComputer, Resources.Error);
                            Logger.Error("SynchronizeContentWithServer switch error (" + capComputer.Path + "):\n" + result);
                            OutputMessage = Resources.ErrorWhileProcessingDataOnServer;
                            operation.Result = false;
                            return false;
                    }
                }

                // The operation is marked successful before deletions. A deletion failure shows
                // only in the return value, the error row and OutputMessage.
                operation.Result = true;

                return await DeleteCapsOnServer(listOfWebsiteCaps);
            }
            catch (Exception e)
            {
                OutputMessage = Resources.ErrorWhileProcessingDataOnServer;
                Logger.Error("SendNewCapsToServer error", e);
                operation.Result = false;
                return false;
            }
            finally
            {
                operation.End();
            }
        }
    }
}
