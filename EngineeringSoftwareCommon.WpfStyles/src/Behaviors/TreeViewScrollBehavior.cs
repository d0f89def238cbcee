/*
 * Finds the generated TreeViewItem container for a data item by searching the tree depth-first,
 * and scrolls it into view once the dispatcher reaches background priority.
 */
using System.Reflection.Emit;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EngineeringSoftwareCommon.WpfStyles.Behaviors
{
    public static class TreeViewScrollBehavior
    {
        public static TreeViewItem? FindTreeViewItem(ItemsControl? parent, object data)
        {
            if (parent == null)
                return null;

            foreach (var item in parent.Items)
            {
                // An item with no generated container is skipped together with its whole subtree,
                // so the target must already be realized to be found.
                if (parent.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem treeItem)
                {
                    // This compares references on object, so a different but equal instance does
                    // not match.
                    if (item == data)
                        return treeItem;

                    var found = FindTreeViewItem(treeItem, data);
                    if (found != null)
                        return found;
                }
            }

            return null;
        }

        public static void ScrollToCheckedItem(TreeView treeView, object selectedItem)
        {
            if (selectedItem != null)
            {
                // Deferred to Background priority so that pending layout and container generation
                // run before the search.
                treeView.Dispatcher.InvokeAsync(() =>
                {
                    var treeViewItem = FindTreeViewItem(treeView, selectedItem);
                    treeViewItem?.BringIntoView();
                }, DispatcherPriority.Background);
            }
        }
    }
}
