// Stand-in for the maker's licence and trial helper (assembly RalnedorTrialHelper), not the real one: it
// grants nothing. No product is ever operational and no upgrade is ever covered, whatever any file, key,
// date or setting says; registration requests are only recorded in the farm's property bag.
using System;
using System.Reflection;
using Microsoft.SharePoint.Administration;

[assembly: AssemblyVersion("1.0.0.0")]

namespace Ralnedor.SharePoint.V3.Trial
{
    public static class TrialHelper
    {
        /// <summary>Always false, and never in trial edit mode.</summary>
        public static bool IsOperational(string productName, out bool trialEditMode)
        {
            trialEditMode = false;
            return false;
        }

        /// <summary>Always false: no licence covers an upgrade.</summary>
        public static bool IsUpgradable(string productKey, Version version)
        {
            return false;
        }

        /// <summary>Records the request; grants nothing.</summary>
        public static void EnsureProduct(string productKey, string title, int trialPeriod)
        {
            Record("EnsureProduct_" + productKey, string.Format("{0}; trial period {1} days; requested {2:s}", title, trialPeriod, DateTime.Now));
        }

        /// <summary>Records the request; grants nothing.</summary>
        public static void RegisterOemProduct(string productKey, string isvName, string isvHash, string url)
        {
            Record("RegisterOemProduct_" + productKey + "_" + url, string.Format("{0}; requested {1:s}", isvName, DateTime.Now));
        }

        static void Record(string key, string value)
        {
            SPFarm farm = SPFarm.Local;
            farm.Properties[key] = value;
            farm.Update();
        }
    }

    /// <summary>
    /// Timer job that applies the application content (resources, site maps, bin files) on its server.
    /// </summary>
    public class CopyAppBinContentJob : SPJobDefinition
    {
        public CopyAppBinContentJob() { }

        public CopyAppBinContentJob(string name, SPServer server)
            : base(name, SPFarm.Local.TimerService, server, SPJobLockType.None) { }

        /// <summary>Stores the resource file prefix and the site map extension and runs the job once, now.</summary>
        public void SubmitNow(string productResourceFilesPrefix, string siteMapExtension)
        {
            Properties["ProductResourceFilesPrefix"] = productResourceFilesPrefix ?? string.Empty;
            Properties["SiteMapExtension"] = siteMapExtension ?? string.Empty;
            Schedule = new SPOneTimeSchedule(DateTime.Now);
            Update();
        }

        public override void Execute(Guid targetInstanceId)
        {
            SPWebService.ContentService.ApplyApplicationContentToLocalServer();
            SPWebService.AdministrationService.ApplyApplicationContentToLocalServer();
        }
    }
}
