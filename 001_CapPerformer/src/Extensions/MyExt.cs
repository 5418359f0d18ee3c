using System.Windows;
using System.Windows.Controls;

namespace CapPerformer.Extensions
{
    public static class MyExt
    {
        /// <summary>
        /// Only Click handlers run; a bound Command is not invoked.
        /// </summary>
        public static void PerformClick(this Button btn)
        {
            btn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
    }
}
