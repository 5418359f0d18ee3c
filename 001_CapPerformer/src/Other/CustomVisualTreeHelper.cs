/*
 * Finds the first descendant of a given type in a WPF visual tree. The search is depth-first: each
 * child is tested, and if it does not match, its whole subtree is searched before the next
 * sibling. The result is null when nothing matches. One overload takes a Visual parent and the
 * other any DependencyObject.
 */
using System.Windows;
using System.Windows.Media;

namespace CapPerformer.Other
{
    class CustomVisualTreeHelper
    {
        /// <summary>
        /// Each child is cast to Visual, so this overload assumes every node it walks is a Visual.
        /// </summary>
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);

            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    // Recursing here before moving on means a deep match under an earlier child
                    // beats a direct match under a later child.
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// Works like the overload above but walks plain DependencyObject children, so it needs no
        /// cast.
        /// </summary>
        public static T GetVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            T child = default(T);

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var v = VisualTreeHelper.GetChild(parent, i);

                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }

                if (child != null)
                {
                    break;
                }
            }

            return child;
        }
    }
}
