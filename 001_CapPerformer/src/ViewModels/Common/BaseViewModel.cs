/*
 * Base for the application's view models. Each one gets a Logger tied to its runtime type and
 * no-op Loaded and Unloaded hooks to override. It also gets a shared handler that saves a catalog
 * model to disk whenever one of its non-calculated properties changes.
 */
using AsyncAwaitBestPractices;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using CapPerformer.Messages;
using CapPerformer.Models.Settings;
using CapPerformer.Other;
using CapPerformer.Services;
using GalaSoft.MvvmLight;
using Ninject;

namespace CapPerformer.ViewModels.Common
{
    public abstract class BaseViewModel : ViewModelBase
    {
        protected BaseViewModel()
        {
            Logger = new Logger(GetType());
            Logger.Info("Logger initiated");
        }

        protected Logger Logger { get; }

        /// <summary>
        /// Writes the whole catalog to info.cpi inside its DirRelativePath under the collection
        /// folder, on a thread-pool task. The caller does not wait, so write errors reach only the
        /// logger and an ErrorMessage.
        /// </summary>
        public void CatalogModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e is CustomPropertyChangedEventArgs customArgs && customArgs.IsCalculated)
            {
                return;
            }

            var metaFileName = string.Empty;

            try
            {
                // A sender that is not a CatalogModel becomes null here, and the dereference below
                // throws into the catch.
                var catalogModel = sender as CatalogModel;
                var dir = ViewModelLocator.Kernel.Get<SettingsProvider>().DefaultFolderWithCollection;
                metaFileName = System.IO.Path.Combine(dir, catalogModel.DirRelativePath, "info.cpi");

                var fileTask = Task.Run(() => Serializer.Serialize(catalogModel, metaFileName));
                fileTask.SafeFireAndForget(ex =>
                {
                    Logger.Error("Error during serialization of " + metaFileName, ex);
                    MessengerInstance.Send(new ErrorMessage(string.Format(Properties.Resources.ErrorDuringSerializationOfMetadata, metaFileName), 5000));
                });
            }
            catch (Exception e1)
            {
                Logger.Error("Error during CatalogModelPropertyChanged of " + metaFileName, e1);
                MessengerInstance.Send(new ErrorMessage(string.Format(Properties.Resources.ErrorDuringSerializationOfMetadata, metaFileName), 5000));
            }
        }

        public virtual async Task Loaded()
        {
            await Task.CompletedTask;
        }

        public virtual async Task Unloaded()
        {
            await Task.CompletedTask;
        }
    }
}
