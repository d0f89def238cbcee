/*
 * WindowButton subclass whose constructor only loads its XAML-defined appearance.
 */
using System.Windows;
using System.Windows.Controls;

namespace EngineeringSoftwareCommon.WpfStyles.Controls
{
    public partial class CloseButton : WindowButton
    {

        public CloseButton()
        {
            InitializeComponent();
        }
    }
}
