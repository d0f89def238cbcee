/*
 * WindowButton subclass; constructing it loads its XAML layout and nothing more.
 */
using System.Windows;
using System.Windows.Controls;

namespace EngineeringSoftwareCommon.WpfStyles.Controls
{
    public partial class RestoreButton : WindowButton
    {
        public RestoreButton()
        {
            InitializeComponent();
        }
    }
}
