using System;

namespace CapPerformer.DialogsInfrastructure
{
    /// <summary>
    /// The result the dialog closes with.
    /// </summary>
    public class DialogCloseRequestedEventArgs : EventArgs
    {
        public DialogCloseRequestedEventArgs(bool? dialogResult)
        {
            DialogResult = dialogResult;
        }

        public bool? DialogResult { get; }
    }
}
