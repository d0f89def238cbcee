// Stand-in for Ninject.Extensions.Logging.Serilog (not served here): a Ninject module binding ILogger onto
// Serilog's static Log.Logger, read at each call so a logger configured after the kernel is built is used.
using Ninject.Modules;

namespace Ninject.Extensions.Logging.Serilog
{
    public class SerilogModule : NinjectModule
    {
        public override void Load()
        {
            Bind<ILogger>().To<SerilogLogger>();
        }
    }

    public class SerilogLogger : ILogger
    {
        public void Debug(string message) => global::Serilog.Log.Debug(message);
        public void Info(string message) => global::Serilog.Log.Information(message);
        public void Warn(string message) => global::Serilog.Log.Warning(message);
        public void Warn(string message, Exception exception) => global::Serilog.Log.Warning(exception, message);
        public void WarnException(string message, Exception exception) => global::Serilog.Log.Warning(exception, message);
        public void Error(string message) => global::Serilog.Log.Error(message);
        public void Error(string message, Exception exception) => global::Serilog.Log.Error(exception, message);
        public void ErrorException(string message, Exception exception) => global::Serilog.Log.Error(exception, message);
    }
}
