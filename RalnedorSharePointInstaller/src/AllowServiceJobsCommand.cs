/*
 * Switches on AllowServiceJobs for the local SharePoint farm's timer service instances. Execute
 * reports any exception as a logged warning and a false result rather than throwing, and Rollback
 * changes nothing.
 */
using Microsoft.SharePoint.Administration;
using System;
using System.Linq;

namespace Ralnedor.SharePointInstaller
{
    internal class AllowServiceJobsCommand : Command
	{
		internal AllowServiceJobsCommand(IProcessControl parent): base(parent) {}

		internal override string Description => Resources.CommonUIStrings.allowServiceJobs;

		protected internal override bool Execute()
		{
            Parent.Log.EnterMethod();
			try
			{
                SetAllow();
                return true;
            }
			catch (Exception ex)
			{
                Parent.Log.Warn("Failure setting AllowServiceJobs", ex);
                return false;
			}
		}

		protected internal override bool Rollback()
		{
            Parent.Log.EnterMethod();
            return true;
		}

        private void SetAllow()
        {
            Parent.Log.EnterMethod();
            var farm = SPFarm.Local;
            // Builds with major version 15 or below, or with no timer instances, are left
            // untouched and still count as success.
            if (farm.BuildVersion.Major > 15 && farm.TimerService != null && farm.TimerService.Instances != null)
            {
                // Reflection binds to the property at run time, and GetProperty yields null when
                // the loaded assembly lacks it.
                var property = typeof(SPTimerServiceInstance).GetProperty("AllowServiceJobs");
                if(property is null)
                {
                    Parent.Log.Log("AllowServiceJobs property does not exist. SP version is pre-2016");
                    return;
                }
                foreach (var instance in farm.TimerService.Instances.OfType<SPTimerServiceInstance>())
                {
                    // Instances already set to true are skipped, so reruns make no Update call and
                    // write no log line.
                    if (!(bool)property.GetValue(instance, null))
                    {
                        property.SetValue(instance, true, null);
                        // Update persists the changed value.
                        instance.Update();
                        Parent.Log.Info("Succesfully set AllowServiceJobs on server: " + instance.Server.Name);
                    }
                }
            }
        }
    }
}
