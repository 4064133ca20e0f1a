/*
 * Holds commands that run during the install chain: restarting the local administration and timer
 * services through their service instances, and waiting for the content web applications'
 * application pools to come online. The restart commands finish in a single Execute call. The
 * monitor returns false until the pools are online or the job timeout has passed, so it is called
 * repeatedly.
 */
using System;
using System.Linq;
using Microsoft.SharePoint.Administration;
using Ralnedor.SharePointInstaller.Resources;

namespace Ralnedor.SharePointInstaller
{
    /// <summary>
    /// Restarts a Windows service of the local server through its service instance: unprovisioned,
    /// then provisioned again.
    /// </summary>
    internal abstract class RestartServiceCommand : Command
    {
        private readonly string serviceName;

        protected RestartServiceCommand(IProcessControl parent, string serviceName) : base(parent)
        {
            this.serviceName = serviceName;
        }

        protected internal override bool Execute()
        {
            Parent.Log.EnterMethod(serviceName);
            // A service that is absent on this server is only logged as a warning, and the step
            // still succeeds, so the chain goes on.
            SPServiceInstance instance = SystemCheck.LocalServiceInstance(serviceName);
            if (instance == null)
            {
                Parent.Log.Warn(string.Format("Service {0} was not found on this server", serviceName));
                return true;
            }
            // Unprovision comes before Provision, so together they stop and start the service
            // again.
            instance.Unprovision();
            instance.Provision();
            Parent.Log.Info(string.Format("Service {0} restarted", serviceName));
            return true;
        }
    }

    internal class RestartAdministrationServiceCommand : RestartServiceCommand
    {
        internal RestartAdministrationServiceCommand(IProcessControl parent) : base(parent, SystemCheck.AdministrationServiceName) { }

        internal override string Description { get { return CommonUIStrings.restartAdminService; } }
    }

    internal class RestartTimerServiceCommand : RestartServiceCommand
    {
        internal RestartTimerServiceCommand(IProcessControl parent) : base(parent, SystemCheck.TimerServiceName) { }

        internal override string Description { get { return CommonUIStrings.restartTimerServices; } }
    }

    /// <summary>
    /// Waits until the application pools of the content web applications are online; after
    /// JobTimeout it warns and goes on.
    /// </summary>
    internal class MonitorAppPoolsCommand : Command
    {
        /// <summary>
        /// MinValue marks "not started"; the first Execute sets the time and later calls keep it,
        /// so the timeout runs from the first call.
        /// </summary>
        private DateTime started = DateTime.MinValue;

        internal MonitorAppPoolsCommand(IProcessControl parent) : base(parent) { }

        internal override string Description { get { return "Waiting for the application pools"; } }

        protected internal override bool Execute()
        {
            Parent.Log.EnterMethod();
            if (started == DateTime.MinValue)
                started = DateTime.Now;
            SPWebApplication[] offline = SPWebService.ContentService.WebApplications.OfType<SPWebApplication>()
                .Where(w => w.ApplicationPool.Status != SPObjectStatus.Online).ToArray();
            if (offline.Length == 0)
                return true;
            // Example: with a 15-minute timeout, a pool that is still offline 15 minutes after the
            // first call is logged as a warning, and the step ends as finished.
            if (DateTime.Now - started > Parent.JobTimeout)
            {
                Parent.Log.Warn("Application pools not online: " + string.Join(", ", offline.Select(w => w.ApplicationPool.Name)));
                return true;
            }
            // False means the step is not finished, so Execute is called again.
            return false;
        }
    }
}
