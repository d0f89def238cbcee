/*
 * WindowButton subclass; its constructor just loads the XAML-defined appearance.
 */
using System.Windows;
using System.Windows.Controls;

namespace EngineeringSoftwareCommon.WpfStyles.Controls
{
    public partial class MaximizeButton : WindowButton
    {
        public MaximizeButton()
        {
            InitializeComponent();
        }
    }
}
