/*
 * Attached Offset property that scrolls a ScrollViewer horizontally when its value changes. This
 * allows bindings or animations to drive the scroll position, which ScrollViewer's own read-only
 * HorizontalOffset cannot.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvalix.Licensing.Generator;

namespace LicenseManager.Utilities
{
    public class SetHorizontalOffset
    {
        /// <summary>
        /// Default is 0.0. The callback runs only when the value changes, so the default alone or
        /// setting the same value again does not scroll.
        /// </summary>
        public static readonly DependencyProperty OffsetProperty =
            DependencyProperty.RegisterAttached(
                "Offset",
                typeof (double),
                typeof (SetHorizontalOffset),
                new UIPropertyMetadata(
                    0.0,
                    new PropertyChangedCallback(OnOffsetChanged)
                    ));

        public static double GetOffset(DependencyObject obj)
        {
            return (double) obj.GetValue(OffsetProperty);
        }

        public static void SetOffset(DependencyObject obj, double value)
        {
            obj.SetValue(OffsetProperty, value);
        }

        private static void OnOffsetChanged(DependencyObject dependencyObject,
                                            DependencyPropertyChangedEventArgs e)
        {
            // Targets that are not ScrollViewers accept the value, but nothing scrolls.
            var scrollViewer = dependencyObject as ScrollViewer;
            if (scrollViewer != null)
                scrollViewer.ScrollToHorizontalOffset((double) e.NewValue);
        }
    }
}
