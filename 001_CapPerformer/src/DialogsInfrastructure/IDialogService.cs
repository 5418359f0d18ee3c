using System;
using System.Threading.Tasks;
using CapPerformer.ViewModels.Common;

namespace CapPerformer.DialogsInfrastructure
{
    /// <summary>
    /// Maps view model types to dialog windows and shows them modally.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Register binding between view model and IDialog
        /// </summary>
        /// <typeparam name="TViewModel"></typeparam>
        /// <typeparam name="TView"></typeparam>
        void Register<TViewModel, TView>()
            where TViewModel : BaseViewModel, IDialogRequestClose
            where TView : IDialog;

        /// <summary>
        /// Show a modal dialog for the given ViewModel.
        /// </summary>
        /// <typeparam name="TViewModel">The type of ViewModel to show the dialog for.</typeparam>
        /// <param name="viewModel">The ViewModel to show.</param>
        Task<Nullable<bool>> ShowDialog<TViewModel>(TViewModel viewModel)
            where TViewModel : BaseViewModel, IDialogRequestClose;
    }
}
