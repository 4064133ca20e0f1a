/*
 * Provides a single logger for the whole process. It writes to setup.log in the folder of the
 * running assembly. Every write appends one line to the file, and a single lock guards both
 * creating the logger and writing to the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Ralnedor.SharePointInstaller
{
    /// <summary>
    /// Hands out the installer's log, a file beside install.exe.
    /// </summary>
    internal static class LogManager
    {
        /// <summary>
        /// Shared by GetLogger and every FileLog write, so lines from several threads never
        /// interleave in the file.
        /// </summary>
        private static readonly object sync = new object();
        private static ILog logger;

        internal static ILog GetLogger()
        {
            lock (sync)
            {
                // Created on the first call; later calls return the same instance.
                if (logger == null)
                {
                    string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    logger = new FileLog(Path.Combine(folder, "setup.log"));
                }
                return logger;
            }
        }

        /// <summary>
        /// Appends one time-stamped line per message.
        /// </summary>
        private class FileLog : ILog
        {
            private readonly string path;

            internal FileLog(string path)
            {
                this.path = path;
            }

            public string LogLocation
            {
                get { return path; }
            }

            private void Write(string level, object message, Exception t)
            {
                // Time with milliseconds, the level padded to five characters, the thread id in
                // brackets and the message; an exception follows on the next lines.
                string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1,-5} [{2}] {3}{4}", DateTime.Now, level,
                    System.Threading.Thread.CurrentThread.ManagedThreadId, message, t == null ? string.Empty : Environment.NewLine + t);
                lock (sync)
                {
                    File.AppendAllText(path, line + Environment.NewLine);
                }
            }

            public void Log(string msg, params object[] args)
            {
                // Without arguments the message is used as it is, so braces in plain text do not
                // reach string.Format.
                Write("DEBUG", args == null || args.Length == 0 ? msg : string.Format(msg, args), null);
            }

            public void Info(object message) { Write("INFO", message, null); }

            public void Info(object message, Exception t) { Write("INFO", message, t); }

            public void Warn(object message) { Write("WARN", message, null); }

            public void Warn(object message, Exception t) { Write("WARN", message, t); }

            public void Error(object message) { Write("ERROR", message, null); }

            public void Error(object message, Exception t) { Write("ERROR", message, t); }

            public void Fatal(object message) { Write("FATAL", message, null); }

            public void Fatal(object message, Exception t) { Write("FATAL", message, t); }

            public void EnterMethod(params object[] args)
            {
                // Walks the stack and skips frames whose type implements ILog, such as this
                // method. The first remaining frame is the caller, and a frame with no declaring
                // type is accepted and shown as "?".
                MethodBase caller = new System.Diagnostics.StackTrace().GetFrames().Select(f => f.GetMethod())
                    .First(m => m.DeclaringType == null || !typeof(ILog).IsAssignableFrom(m.DeclaringType));
                Write("DEBUG", string.Format("Enter {0}.{1}({2})", caller.DeclaringType == null ? "?" : caller.DeclaringType.Name, caller.Name,
                    string.Join(", ", Array.ConvertAll(args ?? new object[0], a => Convert.ToString(a)))), null);
            }
        }
    }
}
