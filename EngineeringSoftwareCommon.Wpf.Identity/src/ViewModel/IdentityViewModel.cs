/*
 * Holds the current user's details and two visibility flags for binding, and exposes three async
 * commands that act on them. Showing the menu sets ShowUserProfileMenu to true. Logging out first
 * clears that flag, then awaits the host-supplied LogoutEvent. Opening the profile hands the
 * authority string from the constructor to the operating-system shell. LogoutEvent must be
 * assigned before LogoutCommand runs.
 */
using EngineeringSoftwareCommon.WpfStyles.Base;
using EngineeringSoftwareCommon.WpfStyles.Commands;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;

namespace EngineeringSoftwareCommon.Wpf.Identity.ViewModel
{
    public class IdentityViewModel : BaseViewModel
    {
        public Func<Task<bool>> LogoutEvent { get; set; }

        string _authority;
        bool _showUserProfileMenu;
        bool _showLogoutButton;
        private UserInformation _userInformation;

        public IdentityViewModel(string authority, bool showLogoutButton)
        {
            _authority = authority;
            ShowLogoutButton = showLogoutButton;

            OpenUserProfileCommand = new AsyncCommand(async () =>
            {
                // With shell execution, the OS opens the authority with its default handler, such
                // as a browser for a URL. Disposing the Process after Start releases only its
                // handle and does not close the launched program.
                using var proc = new Process();

                proc.StartInfo.UseShellExecute = true;
                proc.StartInfo.FileName = _authority;
                proc.Start();

                await Task.CompletedTask;
            });

            LogoutCommand = new AsyncCommand(async () =>
            {
                ShowUserProfileMenu = false;
                // If LogoutEvent was never assigned, this throws NullReferenceException after the
                // menu has already been hidden.
                await LogoutEvent.Invoke();
            });

            ShowUserProfileMenuCommand = new AsyncCommand(async () =>
            {
                ShowUserProfileMenu = true;
                await Task.CompletedTask;
            });
        }

        public bool ShowUserProfileMenu
        {
            get => _showUserProfileMenu;
            set
            {
                // Notifies only on a real change, so running ShowUserProfileMenuCommand again
                // while the menu is open raises nothing.
                if (_showUserProfileMenu != value)
                {
                    _showUserProfileMenu = value;
                    OnPropertyChanged(nameof(ShowUserProfileMenu));
                }
            }
        }

        public bool ShowLogoutButton
        {
            get => _showLogoutButton;
            // Unlike ShowUserProfileMenu, this raises a notification on every set, even when the
            // value is unchanged.
            set 
            {
                _showLogoutButton = value;
                OnPropertyChanged(nameof(ShowLogoutButton));
            }
        }

        public UserInformation UserInformation
        {
            get => _userInformation;
            set
            {
                _userInformation = value;
                OnPropertyChanged(nameof(UserInformation));
            }
        }

        public ICommand LogoutCommand { get; set; }
        public ICommand OpenUserProfileCommand { get; set; }
        public ICommand ShowUserProfileMenuCommand { get; set; }
    }
}
