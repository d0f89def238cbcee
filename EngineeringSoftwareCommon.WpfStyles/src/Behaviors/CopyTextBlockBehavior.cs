/*
 * Attaches to a TextBlock and adds a context-menu entry that copies the block's current Text to
 * the clipboard, creating the menu if the block has none.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace EngineeringSoftwareCommon.WpfStyles.Behaviors
{
    public class CopyTextBlockBehavior : Behavior<TextBlock>
    {
        public void CopyTextToClipboard(object sender, RoutedEventArgs e)
        {
            // AssociatedObject is null once the behavior is detached, so a late click copies
            // nothing.
            if (AssociatedObject != null)
            {
                Clipboard.SetText(AssociatedObject.Text);
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            // An existing menu is kept, and the copy entry is appended after its items.
            if (AssociatedObject.ContextMenu == null)
            {
                AssociatedObject.ContextMenu = new ContextMenu();
            }

            var copyMenuItem = new MenuItem { Header = "📋 Copy to Clipboard" };
            copyMenuItem.Click += CopyTextToClipboard;
            AssociatedObject.ContextMenu.Items.Add(copyMenuItem);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            if (AssociatedObject?.ContextMenu != null)
            {
                // Every MenuItem in the menu is unhooked; removing the handler from an item that
                // never had it does nothing.
                foreach (var item in AssociatedObject.ContextMenu.Items)
                {
                    if (item is MenuItem menuItem)
                    {
                        menuItem.Click -= CopyTextToClipboard;
                    }
                }
            }
        }
    }
}
