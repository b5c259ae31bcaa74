/*
 * Maps connector thickness to a line weight and a bool to visibility, reads a brush's colour, and
 * adds to lists only when the argument is not null.
 */
using System.Collections.Generic;
using LORBEREL.Common.Dom.Styles;

namespace LORBEREL.Common
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// The line weight drawn for a connector thickness.
        /// </summary>
        public static float ConnectorThicknessToValue(this ConnectorThickness thickness)
        {
            // Thin, and any value not listed, fall to the default of 1.
            switch (thickness)
            {
                case ConnectorThickness.Medium:
                    return 2f;
                case ConnectorThickness.Thick:
                    return 3f;
                default:
                    return 1f;
            }
        }

        public static Visibility AsVisibility(this bool isVisible)
        {
            // False maps to Hidden, never to Collapsed.
            return isVisible ? Visibility.Visible : Visibility.Hidden;
        }

        public static Color AsLocalColor(this SolidColorBrush brush)
        {
            return brush.Color;
        }

        public static void AddIfNotNull<T>(this List<T> list, T item)
        {
            if (item != null)
            {
                list.Add(item);
            }
        }

        public static void AddRangeIfNotNull<T>(this List<T> list, IEnumerable<T> items)
        {
            // A null sequence leaves the list unchanged.
            if (items != null)
            {
                list.AddRange(items);
            }
        }
    }
}
