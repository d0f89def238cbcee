/*
 * Gives view models a PropertyChanged event and one helper that raises it, so WPF bindings refresh
 * when a property reports a change.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace EngineeringSoftwareCommon.WpfStyles.Base
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// With no argument the compiler supplies the caller's member name, so a property setter
        /// can call it bare; from anywhere else, pass the property name explicitly.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
