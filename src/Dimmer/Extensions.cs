/*
 * Two extension helpers: a lenient object-to-int conversion that maps missing or unparsable values
 * to 0, and a lazy depth-first search of a WPF visual tree for elements of a given type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Dimmer
{
    // https://learnvisualstudio.net/adding-your-own-extensions-to-c/
    // https://stackoverflow.com/questions/826398/is-it-possible-to-declare-a-constant-decimal

    static class Extensions
    {
        /// <summary>
        /// DBNull to 0, or null to 0, or blank to 0, other - use try parse
        /// </summary>
        /// <param name="value">col from DB</param>
        /// <returns>int, hopefully</returns>
        public static int ConvertToInt(this object value)
        {
            // Also serves as the fallback result: TryParse sets it to 0 on failure, so "abc"
            // returns 0, while "42" passes on to Convert.ToInt32 and returns 42.
            int intValue = 0;
            if (value == DBNull.Value || value == null)
                return intValue;

            if (string.IsNullOrWhiteSpace(value.ToString()))
                return intValue;

            // try parse just in case
            if (!int.TryParse(value.ToString(), out intValue))
                return intValue;

            return Convert.ToInt32(value);
        }

        // https://stackoverflow.com/questions/1001404/enumerating-all-controls-in-wpf-window
        // https://stackoverflow.com/questions/50212609/find-all-controls-with-own-attached-property
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject depObj) where T : DependencyObject
        {
            // A null root yields an empty sequence rather than throwing.
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    // Each child is yielded before its own descendants (pre-order), and children
                    // that don't match are still searched. For a root Grid holding a StackPanel
                    // that holds a TextBlock, with T = FrameworkElement, the StackPanel comes out
                    // before the TextBlock.
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
    }
}
