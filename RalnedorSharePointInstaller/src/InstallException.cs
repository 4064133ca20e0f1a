using System;

namespace Ralnedor.SharePointInstaller
{
    /// <summary>
    /// A failure of the installation that is reported to the user.
    /// </summary>
    public class InstallException : Exception
    {
        public InstallException(string message) : base(message) { }

        public InstallException(string message, Exception inner) : base(message, inner) { }
    }
}
