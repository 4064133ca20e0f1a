/*
 * Pushes application content to every other farm server by submitting one timer job per server
 * that runs an online web service, then copies it to the local server on a background thread. The
 * job ids and the thread are stored on the parent, where WaitCopyAppBinContentCommand reads them
 * to wait for completion, so this step has to run before that one. Execute reports success even
 * when job creation failed, because such failures only produce warnings.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Ralnedor.SharePoint.V3.Trial;

namespace Ralnedor.SharePointInstaller
{
    class CopyAppBinContentCommand : Command
    {
        internal CopyAppBinContentCommand(IProcessControl parent)
            : base(parent)
        {
        }

        internal override string Description
        {
            get
            {
                return Resources.CommonUIStrings.copyAppBinContent;
            }
        }

        protected internal override bool Execute()
        {
            this.Parent.Log.EnterMethod();

            var jobs = new List<Guid>();

            // The local server is skipped here because the thread started below applies its
            // content.
            foreach (SPServer server in SPFarm.Local.Servers)
            {
                if (SPServer.Local.Id.Equals(server.Id))
                    continue;

                // Assume server where job is going to be created can only have a single web server job
                try
                {
                    // A failure while enumerating or submitting for one server is logged as a
                    // warning, and the loop moves on to the next server.
                    foreach (SPServiceInstance si in server.ServiceInstances)
                    {
                        // it's web service and is online
                        if (si.Service is SPWebService && si.Service.Status == SPObjectStatus.Online)
                        {
                            var job = new CopyAppBinContentJob("CopyAppBinContentJob_" + server.Name, server);
                            job.SubmitNow(InstallConfiguration.ProductResourceFilesPrefix, InstallConfiguration.SiteMapExtension);
                            jobs.Add(job.Id);
                            Parent.Log.Log("Added {0}", job.Name);
                            // Leaving after the first matching instance keeps it to one job per
                            // server, even when several web service instances are online.
                            break;
                        }
                    }
                }
                catch
                {
                    Parent.Log.Warn(Resources.CommonUIStrings.warnCopyAppBinContentFailed);
                }
            }

            // The thread is stored before it starts, so the wait step can poll its ThreadState.
            Parent.LocalCopyAppBinWorker =
                new System.Threading.Thread(CopyLocalAppBin);
            Parent.LocalCopyAppBinWorker.Start();

            Parent.CopyAppBinJobs = jobs;

            return true;
        }

        private void CopyLocalAppBin()
        {
            this.Parent.Log.EnterMethod();

            try
            {
                SPWebService.ContentService.ApplyApplicationContentToLocalServer();
                SPWebService.AdministrationService.ApplyApplicationContentToLocalServer();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger().Error(ex.Message);
                // Most likely means another copy process is in progress, no need to create one ourself
            }
        }

        /// <summary>
        /// Nothing is undone: submitted jobs and copied content stay in place.
        /// </summary>
        protected internal override bool Rollback()
        {
            this.Parent.Log.EnterMethod();

            return true;
        }
    }
}
