/*
 * Walks the WPF visual tree below a given element depth first and lazily yields every descendant
 * of type T, each parent before its children.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;


namespace ImageUI.WpfControls
{
    public class WpfUtils
    {
        public static IEnumerable<T> FindVisualChildren<T>( DependencyObject depObj ) where T : DependencyObject
        {
            if( depObj != null )
            {
                for( var i = 0; i < VisualTreeHelper.GetChildrenCount( depObj ); i++ )
                {
                    var child = VisualTreeHelper.GetChild( depObj, i );
                    if( child != null && child is T )
                    {
                        yield return ( T )child;
                    }

                    // The recursion runs for every child, even one that matched, so matches nested
                    // inside other matches are returned too. A null element yields nothing.
                    foreach( T childOfChild in FindVisualChildren<T>( child ) )
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
    }
}
