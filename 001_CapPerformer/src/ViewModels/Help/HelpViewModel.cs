/*
 * View model for help that adds nothing to the shared base behaviour.
 */
using CapPerformer.ViewModels.Common;

namespace CapPerformer.ViewModels.Help
{
    public class HelpViewModel : BaseViewModel
    {
    }
}
