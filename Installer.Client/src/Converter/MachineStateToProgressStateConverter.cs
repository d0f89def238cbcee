using System;
using System.Windows.Data;
using System.Windows.Shell;
using Installer.Client.StateMachine;

namespace Installer.Client.Converter
{
    /// <summary>
    /// Converts an installer state to the appropiate taksbar progress state.
    /// </summary>
    /// <seealso cref="System.Windows.Data.IValueConverter" />
    [ValueConversion(typeof(object), typeof(TaskbarItemProgressState))]
    public class MachineStateToProgressStateConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is InstallerStates state)
            {
                switch (state)
                {
                    case InstallerStates.Installing:
                        return TaskbarItemProgressState.Normal;
                    case InstallerStates.Uninstalling:
                        return TaskbarItemProgressState.Indeterminate;
                    case InstallerStates.RequestingUninstallation:
                        return TaskbarItemProgressState.Indeterminate;
                    case InstallerStates.Canceling:
                        return TaskbarItemProgressState.Paused;
                    case InstallerStates.Succeeding:
                        return TaskbarItemProgressState.Indeterminate;
                    case InstallerStates.Failing:
                        return TaskbarItemProgressState.Error;
                    case InstallerStates.UpdatingApplication:
                        return TaskbarItemProgressState.Normal;
                    default:
                        return TaskbarItemProgressState.None;
                }
            }

            return TaskbarItemProgressState.None;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => throw new NotImplementedException();
    }
}
