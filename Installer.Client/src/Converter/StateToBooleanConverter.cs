using System;
using System.Windows.Data;
using Installer.Client.StateMachine;

namespace Installer.Client.Converter
{
    /// <summary>
    /// Converts a installer state to true when a package may be installed, uninstalled or started in it
    /// </summary>
    /// <seealso cref="System.Windows.Data.IValueConverter" />
    [ValueConversion(typeof(InstallerStates), typeof(bool))]
    public class StateToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => value is InstallerStates.Idling or InstallerStates.SelectingSubPackage;

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotImplementedException();
    }
}
