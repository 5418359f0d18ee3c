using System;

namespace CapPerformer.DialogsInfrastructure
{
    /// <summary>
    /// Implemented by dialog view models to ask the service to close their window.
    /// </summary>
    public interface IDialogRequestClose
    {
        /// <summary>
        /// Event that is raised when a diaog has completed its operation.
        /// </summary>
        event EventHandler<DialogCloseRequestedEventArgs> CloseRequested;
    }
}
