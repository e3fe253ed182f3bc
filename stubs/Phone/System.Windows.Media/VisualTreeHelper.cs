// Stand-in for the phone SDK's System.Windows.Media.VisualTreeHelper: walks the element tree.
using System;
using System.Collections.Generic;
using System.Windows;

namespace System.Windows.Media
{
    public static class VisualTreeHelper
    {
        /// <summary>
        /// This stub walks logical children only, while the SDK's visual tree also holds elements
        /// built by control templates.
        /// </summary>
        public static int GetChildrenCount(DependencyObject reference)
        {
            FrameworkElement fe = reference as FrameworkElement;
            return fe == null ? 0 : new List<DependencyObject>(fe.LogicalChildren).Count;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            FrameworkElement fe = reference as FrameworkElement;
            if (fe == null)
            {
                throw new ArgumentOutOfRangeException("childIndex");
            }
            return new List<DependencyObject>(fe.LogicalChildren)[childIndex];
        }

        public static DependencyObject GetParent(DependencyObject reference)
        {
            FrameworkElement fe = reference as FrameworkElement;
            return fe == null ? null : fe.Parent;
        }

        internal static T FindDescendant<T>(DependencyObject root) where T : class
        {
            for (int i = 0; i < GetChildrenCount(root); i++)
            {
                DependencyObject child = GetChild(root, i);
                T found = child as T ?? FindDescendant<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
