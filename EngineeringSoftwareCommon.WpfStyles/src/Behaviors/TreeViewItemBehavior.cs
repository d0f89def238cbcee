/*
 * Defines an attached bool property that, when set true on a TreeViewItem, makes a left click on
 * the item toggle its expansion. The change callback subscribes or unsubscribes a
 * PreviewMouseLeftButtonDown handler. That handler hit-tests the click, walks up the visual tree
 * to the nearest TreeViewItem, flips its IsExpanded and marks the event handled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EngineeringSoftwareCommon.WpfStyles.Behaviors
{
    public static class TreeViewItemBehavior
    {
        public static readonly DependencyProperty ExpandItemOnClickProperty =
            DependencyProperty.RegisterAttached("ExpandItemOnClick", typeof(bool), typeof(TreeViewItemBehavior), new PropertyMetadata(false, OnExpandItemOnClickChanged));

        public static bool GetExpandItemOnClick(DependencyObject obj)
        {
            return (bool)obj.GetValue(ExpandItemOnClickProperty);
        }

        public static void SetExpandItemOnClick(DependencyObject obj, bool value)
        {
            obj.SetValue(ExpandItemOnClickProperty, value);
        }

        /// <summary>
        /// WPF calls this only when the value actually changes, so setting true twice does not
        /// subscribe twice; elements other than TreeViewItem are ignored.
        /// </summary>
        private static void OnExpandItemOnClickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TreeViewItem treeViewItem)
            {
                if ((bool)e.NewValue)
                {
                    treeViewItem.PreviewMouseLeftButtonDown += OnTreeViewItemClicked;
                }
                else
                {
                    treeViewItem.PreviewMouseLeftButtonDown -= OnTreeViewItemClicked;
                }
            }
        }

        /// <summary>
        /// The preview event tunnels from the outermost item inward, so when nested items also have
        /// the property, the outer handler runs first. It toggles the deepest item under the
        /// pointer and marks the event handled, which stops the inner items' handlers from toggling
        /// again.
        /// </summary>
        private static void OnTreeViewItemClicked(object sender, MouseButtonEventArgs e)
        {
            // If the source of the event is an ItemsPresenter,
            // we don't handle the event, allowing the default behavior to occur.
            if (e.Source is ItemsPresenter)
            {
                e.Handled = false;
                return;
            }

            if (sender is TreeViewItem rootItem)
            {
                TreeViewItem? clickedItem = GetClickedTreeViewItem(rootItem, e);
                if (clickedItem != null)
                {
                    clickedItem.IsExpanded = !clickedItem.IsExpanded;
                    e.Handled = true;
                }
                else
                {
                    // For all other cases, we don't handle the event, so the default behavior is preserved.
                    e.Handled = false;
                }
            }
        }

        /// <summary>
        /// Example: clicking the text of a child item hits a visual inside that child's template,
        /// so the parent walk stops at the child TreeViewItem, not at rootItem. Returns null when
        /// the hit test finds nothing.
        /// </summary>
        private static TreeViewItem? GetClickedTreeViewItem(TreeViewItem rootItem, MouseButtonEventArgs e)
        {
            var clickPosition = e.GetPosition(rootItem);
            var hitTestResult = VisualTreeHelper.HitTest(rootItem, clickPosition);
            if (hitTestResult != null)
            {
                DependencyObject current = hitTestResult.VisualHit;
                while (current != null && !(current is TreeViewItem))
                {
                    current = VisualTreeHelper.GetParent(current);
                }
                return current as TreeViewItem;
            }
            return null;
        }
    }
}
