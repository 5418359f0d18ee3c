/*
 * Drives a two-step sync of a local cap collection with a website. The user first authenticates,
 * which unlocks sending. A send then runs a fixed pipeline: it loads the server's caps, scans the
 * computer's caps and catalog, computes their difference, uploads new or changed caps, deletes the
 * server caps left unmatched, and finally uploads catalog and website information. Each step
 * reports failure by returning null or false, and the pipeline stops at the first one. Progress
 * and errors go to a growing text log bound to the view and to messenger notifications, while
 * IsWorking disables both commands during either operation.
 */
using AsyncAwaitBestPractices.MVVM;
using CapPerformer.Messages;
using CapPerformer.Other;
using CapPerformer.Properties;
using CapPerformer.Services;
using CapPerformer.ViewModels.Common;
using Common.Dtos;
using Common.Enums;
using Common.Utils;
using GalaSoft.MvvmLight.Command;
using Ninject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace CapPerformer.ViewModels
{
    /// <summary>
    /// Connection fields are read from application settings and written back on each change, so
    /// entered values are restored the next time the view model is built.
    /// </summary>
    public class ConnectWithWebsiteViewModel : BaseViewModel
    {
        private readonly ConnectWithWebsiteService _connectWithWebsiteService;
        private readonly ComputerStorageService _computerStorageService;
        /// <summary>
        /// Backing store for the log, created lazily by the getter and only grown by
        /// AppendResponseMessage.
        /// </summary>
        private StringBuilder _connectionResponseMessage;
        private string _websitePassword;
        private const string HorizontalLine = @"――――――――――――――――――――――――――――――――――";
        /// <summary>
        /// Placed on both sides of each error heading written to the log so failures stand out in
        /// the text.
        /// </summary>
        private const string ErrorIndicator = @"^^^^^^^^^";
        private bool _isWorking;
        private string _websiteAddress;
        private string _websiteUsername;
        private bool _isConnectionEstablished;

        /// <summary>
        /// Properties are assigned before the service and commands exist, so the setters'
        /// null-conditional calls skip the service update and command refresh here; the service
        /// instead receives the address from the already-set property.
        /// </summary>
        public ConnectWithWebsiteViewModel()
        {
            WebsiteAddress = Settings.Default.connect_website_website_address;
            WebsiteUsername = Settings.Default.connect_website_login;
            WebsitePassword = Settings.Default.connect_website_password;
            var websiteVersion = Settings.Default.connect_website_api_version;

            _connectWithWebsiteService = new ConnectWithWebsiteService(websiteVersion, WebsiteAddress);
            _computerStorageService = new ComputerStorageService();
            EstablishConnectionCommand = new AsyncCommand(EstablishConnection, CanExecuteEstablishConnection);
            SendDataToWebsiteCommand = new AsyncCommand(SendDataToWebsite, CanSendDataToWebsite);
        }

        /// <summary>
        /// Every change re-queries both commands' CanExecute, so their buttons disable while an
        /// operation runs and re-enable when it ends.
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

        public StringBuilder ConnectionResponseMessage
        {
            // Appending keeps the same builder reference, so Set would not notify;
            // AppendResponseMessage raises the change event itself.
            get => _connectionResponseMessage ??= new StringBuilder();
            set => Set(ref _connectionResponseMessage, value);
        }

        public IAsyncCommand EstablishConnectionCommand { get; }
        /// <summary>
        /// Setting this does not refresh the commands; the send command sees the new value when
        /// IsWorking is reset afterwards.
        /// </summary>
        public bool IsConnectionEstablished { get => _isConnectionEstablished; set => Set(ref _isConnectionEstablished, value); }
        public IAsyncCommand SendDataToWebsiteCommand { get; }

        public string WebsiteAddress
        {
            get => _websiteAddress;
            set
            {
                // Set returns false when the trimmed value equals the current one, so unchanged
                // input causes no settings write or command refresh; for example " abc " is stored
                // as "abc". A null value would throw in Trim.
                if (!Set(ref _websiteAddress, value.Trim(' '))) return;
                // Keeps the service's target address in step with the edited field so later
                // requests use it.
                _connectWithWebsiteService?.UpdateWebsiteAddress(_websiteAddress);
                Settings.Default.connect_website_website_address = _websiteAddress;
                Settings.Default.Save();
                RefreshCommands();
            }
        }

        public string WebsitePassword
        {
            get => _websitePassword;
            set
            {
                // Only spaces are trimmed; the field holds the trimmed text, while settings
                // receive the value as passed in.
                if (!Set(ref _websitePassword, value.Trim(' '))) return;
                Settings.Default.connect_website_password = value;
                Settings.Default.Save();
                RefreshCommands();
            }
        }

        public string WebsiteUsername
        {
            get => _websiteUsername;
            set
            {
                if (!Set(ref _websiteUsername, value.Trim(' '))) return;
                Settings.Default.connect_website_login = value;
                Settings.Default.Save();
                RefreshCommands();
            }
        }

        private void AppendResponseMessage(string value)
        {
            // Each entry ends with a newline, so one call writes one log line, which the view's
            // TextChanged handler then scrolls to.
            ConnectionResponseMessage.Append($"{value}\n");
            RaisePropertyChanged(() => ConnectionResponseMessage);
        }

        private bool CanExecuteEstablishConnection(object obj)
        {
            // All three credentials must be non-empty and no operation may be running; input of
            // only spaces becomes empty after trimming and counts as missing.
            return !string.IsNullOrEmpty(WebsiteAddress) && !string.IsNullOrEmpty(WebsiteUsername) && !string.IsNullOrEmpty(WebsitePassword) && !IsWorking;
        }

        private bool CanSendDataToWebsite(object obj)
        {
            // Sending is possible only after a successful authentication and while idle.
            return IsConnectionEstablished && !IsWorking;
        }

        /// <summary>
        /// Deletes the given server caps one by one in list order. The first reply other than
        /// "Deleted" logs the cap, an error heading and the reply, then returns false, leaving
        /// earlier caps deleted and later ones untouched. An empty list writes only the heading and
        /// returns true.
        /// </summary>
        private async Task<bool> DeleteCapsOnServer(List<CollectionCapDto> listOfWebsiteCaps)
        {
            AppendResponseMessage($"―――――――――――――――――――――――――――――――――― {Resources.ListOfCapsDeletedOnServer} ――――――――――――――――――――――――――――――――――");
            foreach (var capServer in listOfWebsiteCaps)
            {
                var deleteCap = await _connectWithWebsiteService.DeleteCap(capServer);
                if (deleteCap is not "Deleted")
                {
                    AppendResponseMessage(FormatCapInformation(capServer));
                    AppendResponseMessage($"{ErrorIndicator} {Resources.ErrorWhileSending.ToUpper()} {ErrorIndicator}");
                    AppendResponseMessage(deleteCap);
                    return false;
                }
                AppendResponseMessage($"{FormatCapInformation(capServer)} {Resources.Deleted.ToUpper()}");
            }
            return true;
        }

        private async Task EstablishConnection()
        {
            try
            {
                StatusInfoViewModel.SetNewMessage(Resources.EstablishingConnectionWait, new StatusLevelInfo());
                // Raised before the await so the commands stay disabled for the whole round trip.
                IsWorking = true;
                // If Authenticate throws, this assignment never happens and
                // IsConnectionEstablished keeps its previous value.
                IsConnectionEstablished = await _connectWithWebsiteService.Authenticate(WebsiteUsername, WebsitePassword);
                if (!IsConnectionEstablished)
                {
                    StatusInfoViewModel.SetNewMessage(Resources.WrongWebsiteUrlLoginPassword, new StatusLevelError(), 5000);
                    return;
                }
                StatusInfoViewModel.SetNewMessage(Resources.SuccessfullyConnectedWithWebsite, new StatusLevelOk(), 5000);
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error during establishing connection to website '" + WebsiteAddress + "', login '" + WebsiteUsername + "'", ex);
                StatusInfoViewModel.SetNewMessage(Resources.UnexpectedErrorDuringAuthentication, new StatusLevelError(), 5000);
            }
            finally
            {
                // Runs on success, failure and exception, so the commands always re-enable and the
                // send command re-reads IsConnectionEstablished.
                IsWorking = false;
            }
        }

        private string FormatCapInformation(CollectionCapDto cap)
        {
            // Fixed-width, left-aligned columns: 100 characters for path and file name, 12 for the
            // cork marker, 30 for the unbottled marker and 12 for the comment; longer text is not
            // cut. For Path "A" and FileName "b.jpg", the first column is "A\b.jpg" followed by 93
            // spaces.
            return string.Format("{0,-100}{1, -12}{2,-30}{3,-12}", cap.Path + @"\" + cap.FileName, cap.Attribute == CapAttribute.Cork ? Resources.Cork : string.Empty, cap.Attribute == CapAttribute.Unbottled ? Resources.Unbottled : string.Empty, cap.Comment);
        }

        /// <summary>
        /// Every failure becomes a messenger error plus a tuple of two nulls, which
        /// SendDataToWebsite treats as a stop signal. The name error uses a display value of 10000
        /// instead of 5000 and adds the offending path.
        /// </summary>
        private async Task<Tuple<IEnumerable<CollectionCapDto>, CollectionMenuEntryDto>> GetAllComputerCaps()
        {
            try
            {
                MessengerInstance.Send(new InfoMessage(Resources.RefreshingInformationAboutFilesOnComputerWait));
                return await _computerStorageService.GetAllCaps();
            }
            catch (Exceptions.TooManyNestedFoldersMoveOrDeleteException)
            {
                MessengerInstance.Send(new ErrorMessage(Resources.TooManyNestedFoldersMoveOrDelete, 5000));
                return new Tuple<IEnumerable<CollectionCapDto>, CollectionMenuEntryDto>(null, null);
            }
            catch (Exceptions.WrongNameException wrongNameException)
            {
                MessengerInstance.Send(new ErrorMessage($"{Resources.FolderOrFileNameMustConsistsOf} ({wrongNameException.Path})", 10000));
                return new Tuple<IEnumerable<CollectionCapDto>, CollectionMenuEntryDto>(null, null);
            }
            catch (Exception ex)
            {
                Logger.Error("GetAllComputerCaps error", ex);
                MessengerInstance.Send(new ErrorMessage(Resources.ErrorWhileCreatingListOfCaps, 5000));
                return new Tuple<IEnumerable<CollectionCapDto>, CollectionMenuEntryDto>(null, null);
            }
        }

        /// <summary>
        /// Returns null on any failure, after logging and notifying, so the caller can stop without
        /// handling an exception.
        /// </summary>
        private async Task<IEnumerable<CollectionCapDto>> GetAllWebsiteCaps()
        {
            try
            {
                return await _connectWithWebsiteService.GetAllCaps();
            }
            catch (Exception ex)
            {
                Logger.Error("GetAllWebsiteCaps error", ex);
                MessengerInstance.Send(new ErrorMessage(Resources.ErrorWhileGettingListOfCapsFromServer, 5000));
                return null;
            }
        }

        /// <summary>
        /// Turns an exception into a logged error and a pair of nulls. The caller uses the first
        /// item as server caps that may be deleted and the second as computer caps to send.
        /// </summary>
        private Tuple<IEnumerable<CollectionCapDto>, IEnumerable<CollectionCapDto>> GetDifference(IEnumerable<CollectionCapDto> websiteCaps, List<CollectionCapDto> computerCaps)
        {
            try
            {
                return _computerStorageService.GetDifference(websiteCaps, computerCaps);
            }
            catch (Exception ex)
            {
                Logger.Error("GetDifference error", ex);
                MessengerInstance.Send(new ErrorMessage(Resources.ErrorWhileCreatingDifference, 5000));
                return new Tuple<IEnumerable<CollectionCapDto>, IEnumerable<CollectionCapDto>>(null, null);
            }
        }

        private void RefreshCommands()
        {
            // Null-conditional because the property setters call this from the constructor before
            // the commands are created.
            EstablishConnectionCommand?.RaiseCanExecuteChanged();
            SendDataToWebsiteCommand?.RaiseCanExecuteChanged();
        }

        private async Task<bool> SendCatalogToServer(CollectionMenuEntryDto computerCatalogModel)
        {
            try
            {
                MessengerInstance.Send(new InfoMessage(Resources.SendingInformationAboutCatalogsToServerWait));
                var updateCatalogsInformation = await _connectWithWebsiteService.UpdateCatalogsInformation(computerCatalogModel);
                // Any reply other than exactly "Updated", including null, counts as failure.
                if (updateCatalogsInformation is not "Updated")
                {
                    AppendResponseMessage($"{ErrorIndicator} {Resources.ErrorWhileUpdatingCatalogsOnTheServer.ToUpper()} {ErrorIndicator}");
                    AppendResponseMessage(updateCatalogsInformation);
                    Logger.Error($"SendCatalogToServer switch error:\n{updateCatalogsInformation}");
                    MessengerInstance.Send(new ErrorMessage(Resources.ErrorWhileUpdatingCatalogsOnTheServer, 5000));
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("SendCatalogToServer error", ex);
                MessengerInstance.Send(new ErrorMessage(Resources.ErrorWhileSendingInformationAboutCatalogs, 5000));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Steps run strictly in this order, and each stops the run at its first failure, resetting
        /// IsWorking itself because there is no finally block. Catalog and website information are
        /// sent only after all cap changes succeed.
        /// </summary>
        private async Task SendDataToWebsite()
        {
            MessengerInstance.Send(new InfoMessage(Resources.LoadingDataFromServer));
            IsWorking = true;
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
            var (caps, list) = GetDifference(websiteCaps, computerCaps.ToList());
            if (caps == null || list == null)
            {
                IsWorking = false;
                return;
            }
            // A List is needed because SynchronizeContentWithServer removes matched entries from
            // it by index.
            var listOfWebsiteCaps = caps.ToList();
            var listOfComputerCaps = list;
            if (!await SynchronizeContentWithServer(listOfWebsiteCaps, listOfComputerCaps))
            {
                IsWorking = false;
                return;
            }
            if (!await SendCatalogToServer(computerCatalogModel))
            {
                IsWorking = false;
                return;
            }
            if (!await SendWebsiteInformationResult())
            {
                IsWorking = false;
                return;
            }
            MessengerInstance.Send(new OkMessage(Resources.SuccessSentAllInformation, 15000));
            IsWorking = false;
        }

        private async Task<bool> SendWebsiteInformationResult()
        {
            try
            {
                // The two extra attributes are read from a new SettingsProvider on each send.
                var settingsProvider = new SettingsProvider();
                var websiteModel = new WebsiteInformationDto
                {
                    AdditionalAttribute1 = settingsProvider.AdditionalAttribute1,
                    AdditionalAttribute2 = settingsProvider.AdditionalAttribute2
                };
                MessengerInstance.Send(new InfoMessage(Resources.SendingInformationAboutWebsiteToServerWait));
                var updateWebsiteInformation = await _connectWithWebsiteService.UpdateWebsiteInformation(websiteModel);
                if (updateWebsiteInformation is not "Updated")
                {
                    AppendResponseMessage($"{ErrorIndicator} {Resources.ErrorWhileUpdatingWebsiteInformation.ToUpper()} {ErrorIndicator}");
                    AppendResponseMessage(updateWebsiteInformation);
                    Logger.Error($"SendWebsiteInformationResult switch error:\n{updateWebsiteInformation}");
                    MessengerInstance.Send(new ErrorMessage(Resources.ErrorWhileUpdatingWebsiteInformation, 5000));
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessengerInstance.Send(new ErrorMessage(Resources.ErrorWhileUpdatingWebsiteInformation, 5000));
                Logger.Error("SendCatalogToServer error", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uploads every computer cap, then deletes on the server whatever remains in
        /// listOfWebsiteCaps. The list is mutated along the way so that an updated cap's server
        /// counterpart is not deleted.
        /// </summary>
        private async Task<bool> SynchronizeContentWithServer(List<CollectionCapDto> listOfWebsiteCaps, IEnumerable<CollectionCapDto> listOfComputerCaps)
        {
            try
            {
                MessengerInstance.Send(new InfoMessage(Resources.SendingInformationToServerWait));
                AppendResponseMessage($"―――――――――――――――――――――――――――――――――― {Resources.ListOfCapsSentToServer} ――――――――――――――――――――――――――――――――――");
                foreach (var capComputer in listOfComputerCaps)
                {
                    var result = await _connectWithWebsiteService.SendNewOrUpdatedCap(capComputer);
                    // A null reply skips the switch and falls to the error path, as does any reply
                    // other than "Updated" or "Added".
                    if (result is not null)
                    {
                        switch (result)
                        {
                            case "Updated":
                                AppendResponseMessage($"{FormatCapInformation(capComputer)} {Resources.Updated.ToUpper()}");
                                // && binds tighter than ||, so a server cap matches on equal
                                // checksum, or on equal unified path plus equal file name. If
                                // nothing matches, FindIndex gives -1, RemoveAt throws
                                // ArgumentOutOfRangeException, and the catch block ends the sync
                                // with false.
                                var index = listOfWebsiteCaps.FindIndex(x => x.CheckSum == capComputer.CheckSum || CapPathHelper.UnifyPath(x.Path) == CapPathHelper.UnifyPath(capComputer.Path) && x.FileName == capComputer.FileName);
                                listOfWebsiteCaps.RemoveAt(index);
                                continue;
                            case "Added":
                                // An added cap has no server counterpart in the list, so nothing
                                // is removed.
                                AppendResponseMessage($"{FormatCapInformation(capComputer)} {Resources.New.ToUpper()}");
                                continue;
                        }
                    }
                    // Reached only on a null or unexpected reply: the cap, a heading and the raw
                    // reply go to the log, and the whole sync stops, so later caps are not sent
                    // and nothing is deleted.
                    AppendResponseMessage(FormatCapInformation(capComputer));
                    AppendResponseMessage($"{ErrorIndicator} {Resources.ErrorWhileSending.ToUpper()} {ErrorIndicator}");
                    AppendResponseMessage(result);
                    Logger.Error($"SynchronizeContentWithServer switch error:\n{result}");
                    MessengerInstance.Send(new ErrorMessage(Resources.ErrorWhileProcessingDataOnServer, 5000));
                    return false;
                }
                // Deletion runs only after every cap was sent successfully.
                return await DeleteCapsOnServer(listOfWebsiteCaps);
            }
            catch (Exception ex)
            {
                // Exceptions from sending, matching or deleting all end here with false, and
                // changes already applied on the server remain.
                AppendResponseMessage($"{ErrorIndicator} {Resources.ErrorWhileProcessingDataOnServer.ToUpper()} {ErrorIndicator}");
                MessengerInstance.Send(new ErrorMessage(Resources.ErrorWhileProcessingDataOnServer, 5000));
                Logger.Error("SendNewCapsToServer error", ex);
                return false;
            }
        }
    }
}
