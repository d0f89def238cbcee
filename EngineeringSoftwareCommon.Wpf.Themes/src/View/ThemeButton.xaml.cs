using System.Windows.Controls;

namespace EngineeringSoftwareCommon.Wpf.Themes.View;

/// <summary>
/// Interaction logic for ThemeButton.xaml
/// </summary>
public partial class ThemeButton : ContentControl
{
    public ThemeButton()
    {
        InitializeComponent();
    }
}
