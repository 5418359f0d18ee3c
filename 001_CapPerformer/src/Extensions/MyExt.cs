using System.Collections.Generic;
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

        /// <summary>
        /// Removes the first of the endings that the value ends with, e.g. "cap.jpg" with "jpg"
        /// gives "cap.".
        /// </summary>
        public static string TrimEnd(this string value, List<string> endings)
        {
            foreach (var ending in endings)
            {
                if (value.EndsWith(ending))
                {
                    return value.Substring(0, value.Length - ending.Length);
                }
            }
            return value;
        }
    }
}
