using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using CapPerformer.ViewModels.Common;

namespace CapPerformer.DialogsInfrastructure
{
    public class DialogService : IDialogService
    {
        private readonly Dictionary<Type, Type> _mappings = new Dictionary<Type, Type>();
        private readonly Window _owner;

        public DialogService(Window owner)
        {
            _owner = owner;
        }

        public void Register<TViewModel, TView>()
            where TViewModel : BaseViewModel, IDialogRequestClose
            where TView : IDialog
        {
            _mappings.Add(typeof(TViewModel), typeof(TView));
        }

        /// <summary>
        /// The view model is loaded before its view shows and unloaded after it closes; its
        /// CloseRequested closes the view with the given result.
        /// </summary>
        public async Task<bool?> ShowDialog<TViewModel>(TViewModel viewModel)
            where TViewModel : BaseViewModel, IDialogRequestClose
        {
            var dialog = (IDialog)Activator.CreateInstance(_mappings[typeof(TViewModel)]);

            void OnCloseRequested(object sender, DialogCloseRequestedEventArgs e)
            {
                viewModel.CloseRequested -= OnCloseRequested;
                dialog.DialogResult = e.DialogResult;
            }

            viewModel.CloseRequested += OnCloseRequested;
            dialog.DataContext = viewModel;
            dialog.Owner = _owner;

            await viewModel.Loaded();
            var result = dialog.ShowDialog();
            viewModel.CloseRequested -= OnCloseRequested;
            await viewModel.Unloaded();
            return result;
        }
    }
}
