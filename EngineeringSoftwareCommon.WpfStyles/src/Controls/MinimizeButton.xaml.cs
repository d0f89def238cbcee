/*
 * WindowButton subclass whose expression-bodied constructor only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace EngineeringSoftwareCommon.WpfStyles.Controls
{
    public partial class MinimizeButton : WindowButton
    {

        public MinimizeButton() => InitializeComponent();

    }
}
