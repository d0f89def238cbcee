/*
 * Adapts Installer.Core's IInstallerLogger to a Ninject ILogger. Overloads with a format string
 * expand it with string.Format before forwarding, so a bad placeholder such as {1} with one
 * argument throws FormatException here. Trace calls are written at Debug level and Fatal calls at
 * Error level.
 */
using Installer.Core;
using Ninject.Extensions.Logging;

namespace Installer.Client.Core.ApiClient;

/// <summary>
/// Hands the messages of Installer.Core (e.g. the FileDownloader) to the program's logger.
/// </summary>
public class InstallerLogger : IInstallerLogger
{
    private readonly ILogger _logger;

    public InstallerLogger(ILogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Debug, Info and Trace pass no separate exception: its ToString text is appended after a
    /// space, so format "Got {0}" with 3 gives "Got 3 " followed by the exception text.
    /// </summary>
    public void Debug(Exception exception, string format, params object[] args) => _logger.Debug($"{string.Format(format, args)} {exception}");
    public void Debug(string message) => _logger.Debug(message);
    public void Debug(string format, params object[] args) => _logger.Debug(string.Format(format, args));
    public void DebugException(string message, Exception exception) => _logger.Debug($"{message} {exception}");

    /// <summary>
    /// Error, Fatal and Warn instead hand the exception to ErrorException or WarnException as its
    /// own argument.
    /// </summary>
    public void Error(Exception exception, string format, params object[] args) => _logger.ErrorException(string.Format(format, args), exception);
    public void Error(string message) => _logger.Error(message);
    public void Error(string format, params object[] args) => _logger.Error(string.Format(format, args));
    public void ErrorException(string message, Exception exception) => _logger.ErrorException(message, exception);

    /// <summary>
    /// Fatal has no level of its own here and is logged as an error.
    /// </summary>
    public void Fatal(Exception exception, string format, params object[] args) => _logger.ErrorException(string.Format(format, args), exception);
    public void Fatal(string message) => _logger.Error(message);
    public void Fatal(string format, params object[] args) => _logger.Error(string.Format(format, args));
    public void FatalException(string message, Exception exception) => _logger.ErrorException(message, exception);

    public void Info(Exception exception, string format, params object[] args) => _logger.Info($"{string.Format(format, args)} {exception}");
    public void Info(string message) => _logger.Info(message);
    public void Info(string format, params object[] args) => _logger.Info(string.Format(format, args));
    public void InfoException(string message, Exception exception) => _logger.Info($"{message} {exception}");

    /// <summary>
    /// Trace is written at Debug level.
    /// </summary>
    public void Trace(Exception exception, string format, params object[] args) => _logger.Debug($"{string.Format(format, args)} {exception}");
    public void Trace(string message) => _logger.Debug(message);
    public void Trace(string format, params object[] args) => _logger.Debug(string.Format(format, args));
    public void TraceException(string message, Exception exception) => _logger.Debug($"{message} {exception}");

    public void Warn(Exception exception, string format, params object[] args) => _logger.WarnException(string.Format(format, args), exception);
    public void Warn(string message) => _logger.Warn(message);
    public void Warn(string format, params object[] args) => _logger.Warn(string.Format(format, args));
    public void WarnException(string message, Exception exception) => _logger.WarnException(message, exception);
}
