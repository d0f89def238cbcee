// Stand-in for Ninject.Extensions.Logging (not served here): the logger interface with the members this code base calls.
namespace Ninject.Extensions.Logging
{
    public interface ILogger
    {
        void Debug(string message);
        void Info(string message);
        void Warn(string message);
        void Warn(string message, Exception exception);
        void WarnException(string message, Exception exception);
        void Error(string message);
        void Error(string message, Exception exception);
        void ErrorException(string message, Exception exception);
    }
}
