/*
 * Polls the work started by CopyAppBinContentCommand. Execute returns false while the local copy
 * thread is still running or a submitted timer job is still online. It returns true once
 * everything has finished or the time limit has passed. The first call that reaches the job check
 * starts the clock, and a job still online after JobTimeout gets a warning.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;

namespace Ralnedor.SharePointInstaller
{
    class WaitCopyAppBinContentCommand : Command
    {
        internal static readonly TimeSpan JobTimeout = 
                TimeSpan.FromMinutes(15);

        /// <summary>
        /// DateTime.MinValue marks that timing has not started yet.
        /// </summary>
        DateTime startTime = DateTime.MinValue;

        /// <summary>
        /// Once set, this makes every later call stop waiting and return true.
        /// </summary>
        bool warned = false;

        List<Guid> jobs;

        internal WaitCopyAppBinContentCommand(IProcessControl parent)
            : base(parent)
        {
        }

        internal override string Description
        {
            get
            {
                return Resources.CommonUIStrings.waitForCopyAppBinContent;
            }
        }

        protected internal override bool Execute()
        {
            this.Parent.Log.EnterMethod();

            try
            {
                // The job list is read when the step runs, after CopyAppBinContentCommand.Execute
                // has set it.
                jobs = Parent.CopyAppBinJobs;

                // Any thread state other than Stopped or Unstarted, such as Running or
                // WaitSleepJoin, counts as still busy.
                if ((Parent.LocalCopyAppBinWorker.ThreadState &
                    (System.Threading.ThreadState.Stopped | System.Threading.ThreadState.Unstarted))
                    == 0)
                {
                    return false;
                }

                if (jobs == null || jobs.Count == 0)
                {
                    Parent.Log.Log("Finished");
                    return true;
                }

                if (startTime == DateTime.MinValue)
                    startTime = DateTime.Now;

                bool jobProcessed = false;

                foreach (Guid jobId in jobs)
                {
                    // A job that is missing or not Online counts as finished. Only the first job
                    // still online is examined in each call.
                    SPJobDefinition job = SPFarm.Local.TimerService.JobDefinitions[jobId];

                    // Job exists or it's active
                    if (job != null && job.Status == SPObjectStatus.Online)
                    {
                        // Example: with the clock started at 10:00, a job still online at 10:16 is
                        // past 10:15, so a warning naming its server is logged and this call
                        // returns true.
                        if (DateTime.Now > startTime.Add(JobTimeout))
                        {
                            warned = true;
                            Parent.Log.Warn(
                                        string.Format(
                                            Resources.CommonUIStrings.warnCopyAppBinContentFailed,
                                            job.Server.Name));
                        }

                        jobProcessed = true;
                        break;
                    }
                }

                if (jobProcessed && !warned)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including SharePoint lookup errors, is rethrown as an
                // InstallException that carries the original as its inner exception.
                throw new InstallException(ex.Message, ex);
            }
        }

        protected internal override bool Rollback()
        {
            this.Parent.Log.EnterMethod();

            return true;
        }
    }
}
