/*
 * Holds one settings button's display name, command to run and optional icon image.
 */
using System.Windows.Input;
using System.Windows.Media;

namespace Installer.Client.StartMenu.ViewModel.SettingButton
{
    public class SettingButtonViewModel
    {
        public string? Name { get; set; }

        public ICommand? Command { get; set; }

        public ImageSource? ImageSource { get; set; }
    }
}
