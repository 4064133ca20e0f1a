/*
 * Declares the state a controlling process shares with the commands it runs: a job timeout, the
 * logger, a background copy worker, copy job IDs and lists of web application and site collection
 * IDs.
 */
using System;
using System.Collections.Generic;

namespace Ralnedor.SharePointInstaller
{
    public interface IProcessControl
    {
        TimeSpan JobTimeout { get; }

        ILog Log { get; }

        System.Threading.Thread LocalCopyAppBinWorker { get; set; }

        List<Guid> CopyAppBinJobs { get; set;}

        List<Guid> DeactivatedWebApps { get; }

        List<Guid> DeactivatedSiteCollections { get; }
        
        bool ActivatePreviousFeatures { get; }
    }
}
