using System;
namespace Ralnedor.SharePointInstaller
{
    /// <summary>
    /// interface to be used for logging process actions and errors
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// The current log file path
        /// </summary>
        string LogLocation { get; }

        /// <summary>
        /// Writes a formatted message; args fill the placeholders in msg.
        /// </summary>
        void Log(string msg, params object[] args);

        void Info(object message);

        void Info(object message, Exception t);

        void Warn(object message);

        void Warn(object message, Exception t);

        void Error(object message);

        void Error(object message, Exception t);

        void Fatal(object message);

        void Fatal(object message, Exception t);

        /// <summary>
        /// Records entry into the calling method along with its arguments.
        /// </summary>
        void EnterMethod(params object[] args);
    }
}
