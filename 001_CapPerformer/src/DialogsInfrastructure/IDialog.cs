using System;
using System.Windows;

namespace CapPerformer.DialogsInfrastructure
{
    /// <summary>
    /// Window-side contract the dialog service drives, so view models never touch the window type.
    /// </summary>
    public interface IDialog
    {
        /// <summary>
        /// DataContext
        /// </summary>
        object DataContext { get; set; }

        /// <summary>
        /// DialogResult
        /// </summary>
        bool? DialogResult { get; set; }

        /// <summary>
        /// Owner
        /// </summary>
        Window Owner { get; set; }

        /// <summary>
        /// Закрыть диалоговое окно
        /// </summary>
        void Close();

        /// <summary>
        /// Отобразить диалоговое окно
        /// </summary>
        Nullable<bool> ShowDialog();
    }
}
