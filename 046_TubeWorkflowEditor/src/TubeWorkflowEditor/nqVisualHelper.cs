using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

#nullable enable

namespace TubeWorkflowEditor
{
    /// <summary>
    /// Helpers for walking the WPF visual tree up or down.
    /// </summary>
    class nqVisualHelper
    {
        /// <summary>
        /// Depth-first, parents before their descendants; it does not stop at a match, so nested
        /// matches are included and the start object is never included.
        /// </summary>
        public static List<T> FindVisualChildren<T>(DependencyObject obj)
            where T : DependencyObject
        {
            List<T> list = new();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); ++i)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child != null)
                {
                    if (child is T)
                    {
                        list.Add((T)child);
                    }
                    list.AddRange(FindVisualChildren<T>(child));
                }
            }
            return list;
        }

        /// <summary>
        /// Finds a Parent of a given item in the visual tree. 
        /// </summary>
        /// <typeparam name="T">The parent type T that is to be found</typeparam>
        /// <param name="initial">A direct or indirect child of the parent to be found.</param>
        /// <returns>Recieved parent or NULL, if no parent can be found with the given type</returns>
        public static T? FindUpVisualTree<T>(DependencyObject? initial) where T : DependencyObject
        {
            DependencyObject? current = initial;
            // Matches the exact type only; subclasses of T are skipped. A null start or no match
            // returns null.
            while (current != null && current.GetType() != typeof(T))
            {
                current = System.Windows.Media.VisualTreeHelper.GetParent(current);
            }
            return current as T;
        }
            

    }
}
