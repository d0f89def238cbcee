/*
 * Logging contract used by FileDownloader: six levels, Debug, Error, Fatal, Info, Trace and Warn,
 * each with the same four overloads: an exception with a format and arguments, a plain message, a
 * format with arguments, and a message with an exception.
 */
using System;

namespace Installer.Core
{
    public interface IInstallerLogger
    {
        /// <summary>
        /// The exception comes first in the format overload but last in the XException one; a lone
        /// string argument binds to the message overload, not the params one.
        /// </summary>
        void Debug(Exception exception, string format, params object[] args);
        void Debug(string message);
        void Debug(string format, params object[] args);
        void DebugException(string message, Exception exception);

        void Error(Exception exception, string format, params object[] args);
        void Error(string message);
        void Error(string format, params object[] args);
        void ErrorException(string message, Exception exception);

        void Fatal(Exception exception, string format, params object[] args);
        void Fatal(string message);
        void Fatal(string format, params object[] args);
        void FatalException(string message, Exception exception);

        void Info(Exception exception, string format, params object[] args);
        void Info(string message);
        void Info(string format, params object[] args);
        void InfoException(string message, Exception exception);

        void Trace(Exception exception, string format, params object[] args);
        void Trace(string message);
        void Trace(string format, params object[] args);
        void TraceException(string message, Exception exception);

        void Warn(Exception exception, string format, params object[] args);
        void Warn(string message);
        void Warn(string format, params object[] args);
        void WarnException(string message, Exception exception);
    }
}
