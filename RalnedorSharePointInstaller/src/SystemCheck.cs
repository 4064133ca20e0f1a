/*
 * Runs the prerequisite checks made before installation: each subclass supplies DoExecute, and
 * Execute logs its question and turns any exception into an inconclusive result. Shared static
 * helpers read SharePoint's and Office Server's registry keys through ConfigurationUtility's
 * 64-bit reader, and they check the local server's service instances in the farm, whose status
 * decides the service checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Microsoft.SharePoint.Administration;
using Syrilix.SharePointInstaller;

namespace Ralnedor.SharePointInstaller
{
    /// <summary>
    /// One requirement checked before the installation. Registry values are read from the 64-bit
    /// view, where SharePoint keeps them whatever the bitness of install.exe.
    /// </summary>
    internal abstract class SystemCheck
    {
        /// <summary>
        /// Compared with SPService.Name of the local server's service instances.
        /// </summary>
        internal const string TimerServiceName = "SPTimerV4";
        internal const string AdministrationServiceName = "SPAdminV4";
        private const string ServerExtensionsKey = @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\{0}.0";
        /// <summary>
        /// Newest first, so the first installed version found wins: with both 14 and 15 installed,
        /// 15's key is used.
        /// </summary>
        private static readonly int[] Versions = { 16, 15, 14, 12 };

        private readonly string id;
        protected readonly ILog log;

        protected SystemCheck(string id, ILog log)
        {
            this.id = id;
            this.log = log;
        }

        internal string QuestionText { get; set; }

        internal string OkText { get; set; }

        internal string ErrorText { get; set; }

        /// <summary>
        /// Runs the check; an exception makes it inconclusive.
        /// </summary>
        internal SystemCheckResult Execute()
        {
            // Falls back to the id when no question text is set.
            log.Info(QuestionText ?? id);
            try
            {
                // Any exception, whether from the registry, the farm or version parsing, gives
                // Inconclusive, which is kept apart from a definite Error.
                return DoExecute();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return SystemCheckResult.Inconclusive;
            }
        }

        protected abstract SystemCheckResult DoExecute();

        /// <summary>
        /// The "Version" value of the newest SharePoint whose "SharePoint" value is "Installed", or null.
        /// </summary>
        protected static string InstalledSharePointVersion
        {
            get
            {
                foreach (int version in Versions)
                {
                    string key = string.Format(ServerExtensionsKey, version);
                    if ("Installed".Equals(ConfigurationUtility.GetRegKey64(key, "SharePoint")))
                        return ConfigurationUtility.GetRegKey64(key, "Version") as string ?? version + ".0.0.0";
                }
                return null;
            }
        }

        /// <summary>
        /// True when the server edition (Office Server) is installed beside SharePoint Foundation.
        /// </summary>
        protected static bool IsMOSSInstalled
        {
            get
            {
                // Any of the four versions with a BuildVersion value under the Office Server key
                // counts.
                return Versions.Any(version =>
                    ConfigurationUtility.GetRegKey64(string.Format(@"SOFTWARE\Microsoft\Office Server\{0}.0", version), "BuildVersion") != null);
            }
        }

        /// <summary>
        /// The local server's instance of the Windows service of this name, or null.
        /// </summary>
        internal static SPServiceInstance LocalServiceInstance(string serviceName)
        {
            // The first instance on this server whose service has that name; null when none has.
            return SPServer.Local.ServiceInstances.OfType<SPServiceInstance>().FirstOrDefault(si => si.Service.Name == serviceName);
        }

        protected static SystemCheckResult ServiceOnline(string serviceName)
        {
            SPServiceInstance instance = LocalServiceInstance(serviceName);
            // A missing instance is an Error, as is any status other than Online.
            return instance != null && instance.Status == SPObjectStatus.Online ? SystemCheckResult.Success : SystemCheckResult.Error;
        }
    }

    internal class SystemCheckList : List<SystemCheck> { }

    internal class WSSInstalledCheck : SystemCheck
    {
        internal WSSInstalledCheck(ILog log) : base("WSSInstalledCheck", log) { }

        protected override SystemCheckResult DoExecute()
        {
            return InstalledSharePointVersion != null ? SystemCheckResult.Success : SystemCheckResult.Error;
        }
    }

    /// <summary>
    /// SharePoint 2007 (12.0) needs its service pack 1 (build 6219) or later.
    /// </summary>
    internal class SPVersionCheck : SystemCheck
    {
        private static readonly Version Minimum = new Version(12, 0, 0, 6219);

        internal SPVersionCheck(ILog log) : base("SPVersionCheck", log) { }

        protected override SystemCheckResult DoExecute()
        {
            string version = InstalledSharePointVersion;
            log.Info("SharePoint version: " + version);
            // The comparison is by all four parts: "14.0.0.4762" passes, "12.0.0.6000" fails, and
            // no version at all fails.
            return version != null && new Version(version) >= Minimum ? SystemCheckResult.Success : SystemCheckResult.Error;
        }
    }

    internal class AdminRightsCheck : SystemCheck
    {
        internal AdminRightsCheck(ILog log) : base("AdminRightsCheck", log) { }

        protected override SystemCheckResult DoExecute()
        {
            // For an unelevated process under User Account Control, this is false even for an
            // administrator account.
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator)
                ? SystemCheckResult.Success : SystemCheckResult.Error;
        }
    }

    internal class AdminServiceCheck : SystemCheck
    {
        internal AdminServiceCheck(ILog log) : base("AdminServiceCheck", log) { }

        protected override SystemCheckResult DoExecute()
        {
            return ServiceOnline(AdministrationServiceName);
        }
    }

    internal class TimerServiceCheck : SystemCheck
    {
        internal TimerServiceCheck(ILog log) : base("TimerServiceCheck", log) { }

        protected override SystemCheckResult DoExecute()
        {
            return ServiceOnline(TimerServiceName);
        }
    }
}
