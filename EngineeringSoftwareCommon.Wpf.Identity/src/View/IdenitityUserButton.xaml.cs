/*
 * Code-behind for a ContentControl whose constructor loads its layout from the paired XAML markup.
 */
using System.Windows.Controls;

namespace EngineeringSoftwareCommon.Wpf.Identity.View
{
    public partial class IdenitityUserButton : ContentControl
    {
        public IdenitityUserButton()
        {
            InitializeComponent();
        }
    }
}
