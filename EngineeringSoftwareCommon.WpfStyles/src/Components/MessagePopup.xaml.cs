/*
 * Content control whose constructor only loads its XAML-defined layout and holds no state.
 */
using System.Windows.Controls;

namespace EngineeringSoftwareCommon.WpfStyles.Components
{
    public partial class MessagePopup : ContentControl
    {
        public MessagePopup()
        {
            InitializeComponent();
        }
    }
}
