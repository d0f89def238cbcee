/*
 * An ICommand that also exposes its work as an awaitable Task.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace EngineeringSoftwareCommon.WpfStyles.Commands
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync(object parameter);
    }
}
