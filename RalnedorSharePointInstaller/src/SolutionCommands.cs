/*
 * Carries out the installer's steps on one SharePoint farm solution: adding or removing its
 * package, queuing deployment or retraction timer jobs, polling the pending job, recording the
 * installed version and checking the licence before an upgrade. Each command reads the solution
 * anew from the local farm by the definition's Id, so the commands share state only through the
 * farm and the definition's InstalledVersion. Deploy and Retract only queue timer jobs, and
 * WaitForJobCompletionCommand polls until the job is gone and checks its result. Execute and
 * Rollback return false while a job of the solution is still pending and true once finished; each
 * command keeps a flag or saved value so that Rollback undoes only what its own Execute did.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.SharePoint.Administration;
using Ralnedor.SharePointInstaller.Resources;

namespace Ralnedor.SharePointInstaller
{
    /// <summary>
    /// A step on one solution of the configuration.
    /// </summary>
    internal abstract class SolutionCommand : Command
    {
        /// <summary>
        /// Gives the Id used to find the solution in the farm, plus the package File, Version and
        /// the InstalledVersion written by the version commands.
        /// </summary>
        protected readonly SolutionDefinition solutionDefinition;

        protected SolutionCommand(IProcessControl parent, SolutionDefinition solutionDefinition) : base(parent)
        {
            this.solutionDefinition = solutionDefinition;
        }

        protected SPSolution Solution
        {
            // Looked up on every access, so each read reflects timer jobs that have finished since
            // the last one; the commands treat null as not in the farm.
            get { return SPFarm.Local.Solutions[solutionDefinition.Id]; }
        }

        /// <summary>
        /// Deploys the solution to the web applications, or globally when it has no web
        /// application resources. No web application means every content web application.
        /// </summary>
        protected void Deploy(IEnumerable<SPWebApplication> applications)
        {
            SPSolution solution = Solution;
            // A solution without web application resources cannot target web applications, so it
            // gets one farm-wide deployment job.
            if (!solution.ContainsWebApplicationResource)
            {
                solution.Deploy(DateTime.Now, true, true);
                return;
            }
            // A null argument counts as an empty list; the items are copied into the Collection
            // that this Deploy overload takes.
            var targets = new Collection<SPWebApplication>((applications ?? new SPWebApplication[0]).ToList());
            // Nothing given means every content web application: with none passed and two content
            // web applications in the farm, both are targeted.
            if (targets.Count == 0)
                foreach (SPWebApplication application in SPWebService.ContentService.WebApplications)
                    targets.Add(application);
            // Only queues a timer job starting now; Deployed stays false until the job has run,
            // which WaitForJobCompletionCommand waits for.
            solution.Deploy(DateTime.Now, true, targets, true);
        }

        /// <summary>
        /// Retracts the solution from where it is deployed; false while a job is still pending.
        /// </summary>
        protected bool Retract()
        {
            SPSolution solution = Solution;
            // Trace of the results: absent gives true; not deployed gives true, unless a job is
            // pending, which gives false.
            if (solution == null || !solution.Deployed)
                return solution == null || !solution.JobExists;
            // A deployed solution with a pending job gives false; the caller must ask again after
            // the job has run.
            if (solution.JobExists)
                return false;
            // Retracts only from the web applications it is deployed to, or farm-wide when it has
            // no web application resources.
            if (solution.ContainsWebApplicationResource)
                solution.Retract(DateTime.Now, solution.DeployedWebApplications);
            else
                solution.Retract(DateTime.Now);
            // A retraction job has just been queued, so the solution still counts as deployed; a
            // later call gives true once the job has run.
            return false;
        }
    }

    internal class AddSolutionCommand : SolutionCommand
    {
        private bool added;

        internal AddSolutionCommand(IProcessControl parent, SolutionDefinition solutionDefinition) : base(parent, solutionDefinition) { }

        internal override string Description { get { return CommonUIStrings.addSolutionCommand; } }

        protected internal override bool Execute()
        {
            Parent.Log.EnterMethod(solutionDefinition.File);
            try
            {
                // Adds the package file to the farm's solution store; exceptions other than the
                // two caught below reach the caller unchanged.
                SPFarm.Local.Solutions.Add(solutionDefinition.File);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new InstallException(CommonUIStrings.addSolutionAccessError, ex);
            }
            catch (IOException ex)
            {
                throw new InstallException(string.Format(CommonUIStrings.installExceptionFileNotFound, solutionDefinition.File), ex);
            }
            // Set only after Add returns, so a failed Add leaves Rollback nothing to delete.
            added = true;
            return true;
        }

        /// <summary>
        /// Removes the solution it added, once no job of it is pending.
        /// </summary>
        protected internal override bool Rollback()
        {
            Parent.Log.EnterMethod();
            SPSolution solution = Solution;
            // Nothing to undo if this command added nothing, or if the solution has already left
            // the farm.
            if (!added || solution == null)
                return true;
            // Retract first queues a retraction and then gives false until the solution is
            // undeployed and no job is pending; only then may it be deleted.
            if (!Retract())
                return false;
            solution.Delete();
            added = false;
            return true;
        }
    }

    internal class RemoveSolutionCommand : SolutionCommand
    {
        private string savedPackage;

        internal RemoveSolutionCommand(IProcessControl parent, SolutionDefinition solutionDefinition) : base(parent, solutionDefinition) { }

        internal override string Description { get { return CommonUIStrings.removeSolutionCommand; } }

        /// <summary>
        /// Keeps a copy of the package, so that a rollback can add it again.
        /// </summary>
        protected internal override bool Execute()
        {
            Parent.Log.EnterMethod();
            SPSolution solution = Solution;
            // An absent solution needs no removal and no saved copy, so Rollback will add nothing
            // back.
            if (solution == null)
                return true;
            // Waits for a pending job, because deleting during a job is not attempted.
            if (solution.JobExists)
                return false;
            // The file is named from the solution's Id and Name, so a solution named example.wsp
            // is saved in the temp folder as its Id followed by "-example.wsp".
            savedPackage = Path.Combine(Path.GetTempPath(), solution.Id + "-" + solution.Name);
            solution.SolutionFile.SaveAs(savedPackage);
            // Deletes the solution as it is; this step queues no retraction.
            solution.Delete();
            return true;
        }

        protected internal override bool Rollback()
        {
            Parent.Log.EnterMethod();
            // Adds the saved package back only if it is no longer in the farm; clearing the path
            // afterwards makes a second Rollback do nothing.
            if (savedPackage != null && Solution == null)
                SPFarm.Local.Solutions.Add(savedPackage);
            savedPackage = null;
            return true;
        }
    }

    internal class CreateRetractionJobCommand : SolutionCommand
    {
        private bool retracted;
        private List<SPWebApplication> applications;

        internal CreateRetractionJobCommand(IProcessControl parent, SolutionDefinition solutionDefinition) : base(parent, solutionDefinition) { }

        internal override string Description { get { return CommonUIStrings.createRetractionJobCommand; } }

        protected internal override bool Execute()
        {
            Parent.Log.EnterMethod();
            SPSolution solution = Solution;
            // Nothing is deployed, so no job is queued and Rollback finds retracted false.
            if (solution == null || !solution.Deployed)
                return true;
            // Unlike Retract, a pending job here is an error rather than a reason to wait.
            if (solution.JobExists)
                throw new InstallException(CommonUIStrings.installExceptionDuplicateJob);
            // Records the current targets before retracting, so Rollback can deploy back to the
            // same web applications.
            applications = solution.DeployedWebApplications.ToList();
            Parent.Log.Info(string.Format(CommonUIStrings.logRetract, solution.Name));
            // The false result only means the job was queued; WaitForJobCompletionCommand waits
            // for it.
            Retract();
            retracted = true;
            return true;
        }

        /// <summary>
        /// Deploys the solution again where it was, once no job of it is pending.
        /// </summary>
        protected internal override bool Rollback()
        {
            Parent.Log.EnterMethod();
            SPSolution solution = Solution;
            if (!retracted || solution == null)
                return true;
            // Waits while the retraction job, or any other job, is still pending.
            if (solution.JobExists)
                return false;
            // Deploys only if the solution is still undeployed, so a retraction that never
            // happened is not deployed on top of.
            if (!solution.Deployed)
                Deploy(applications);
            retracted = false;
            return true;
        }
    }

    internal class CreateDeploymentJobCommand : SolutionCommand
    {
        private readonly IEnumerable<SPWebApplication> applications;
        private bool deployed;

        internal CreateDeploymentJobCommand(IProcessControl parent, IEnumerable<SPWebApplication> applications, SolutionDefinition solutionDefinition)
            : base(parent, solutionDefinition)
        {
            this.applications = applications;
        }

        internal override string Description { get { return CommonUIStrings.createDeploymentJobCommand; } }

        protected internal override bool Execute()
        {
            Parent.Log.EnterMethod();
            // A pending job is an error, because a second deployment cannot be queued beside it.
            if (Solution.JobExists)
                throw new InstallException(CommonUIStrings.installExceptionDuplicateJob);
            // A null or empty applications list deploys to every content web application.
            Deploy(applications);
            deployed = true;
            return true;
        }

        /// <summary>
        /// Retracts what the deployment deployed; false until the retraction has run.
        /// </summary>
        protected internal override bool Rollback()
        {
            Parent.Log.EnterMethod();
            // Trace: not deployed gives true; deployed while Retract is still false gives false,
            // to be retried; once Retract gives true, the flag is cleared and the result is true.
            if (!deployed || !Retract())
                return !deployed;
            deployed = false;
            return true;
        }
    }

    /// <summary>
    /// Polls the solution's pending job; a failed job, or JobTimeout passing, fails the step.
    /// </summary>
    internal class WaitForJobCompletionCommand : SolutionCommand
    {
        private readonly string description;
        /// <summary>
        /// MinValue marks the first call; the timeout runs from that call across all repeated
        /// Execute calls and is never reset.
        /// </summary>
        private DateTime started = DateTime.MinValue;

        internal WaitForJobCompletionCommand(IProcessControl parent, string description, SolutionDefinition solutionDefinition)
            : base(parent, solutionDefinition)
        {
            this.description = description;
        }

        internal override string Description { get { return description; } }

        protected internal override bool Execute()
        {
            Parent.Log.EnterMethod();
            if (started == DateTime.MinValue)
                started = DateTime.Now;
            SPSolution solution = Solution;
            // A solution that is not in the farm has no job to wait for.
            if (solution == null)
                return true;
            if (solution.JobExists)
            {
                // With a JobTimeout of ten minutes, a job still pending eleven minutes after the
                // first call fails the step; before that the call gives false, to be polled again.
                if (DateTime.Now - started > Parent.JobTimeout)
                    throw new InstallException(CommonUIStrings.installExceptionTimeout);
                return false;
            }
            // Only these three results count as success; any other result fails with the farm's
            // operation details as the message.
            if (solution.LastOperationResult != SPSolutionOperationResult.DeploymentSucceeded
                && solution.LastOperationResult != SPSolutionOperationResult.RetractionSucceeded
                && solution.LastOperationResult != SPSolutionOperationResult.NoOperationPerformed)
                throw new InstallException(solution.LastOperationDetails);
            Parent.Log.Info(solution.LastOperationDetails);
            return true;
        }
    }

    /// <summary>
    /// Sets the solution's registered version, and puts the earlier one back on rollback.
    /// </summary>
    internal abstract class VersionNumberCommand : SolutionCommand
    {
        private Version previous;
        private bool executed;

        protected VersionNumberCommand(IProcessControl parent, SolutionDefinition solutionDefinition) : base(parent, solutionDefinition) { }

        /// <summary>
        /// The version to register; null unregisters.
        /// </summary>
        protected abstract Version Target { get; }

        protected internal override bool Execute()
        {
            Parent.Log.EnterMethod();
            // The earlier value is saved before it is overwritten; the executed flag keeps a
            // Rollback without Execute from writing back a null.
            previous = solutionDefinition.InstalledVersion;
            executed = true;
            solutionDefinition.InstalledVersion = Target;
            return true;
        }

        protected internal override bool Rollback()
        {
            Parent.Log.EnterMethod();
            if (executed)
                solutionDefinition.InstalledVersion = previous;
            executed = false;
            return true;
        }
    }

    internal class RegisterVersionNumberCommand : VersionNumberCommand
    {
        internal RegisterVersionNumberCommand(IProcessControl parent, SolutionDefinition solutionDefinition) : base(parent, solutionDefinition) { }

        internal override string Description { get { return CommonUIStrings.registerVersionNumberCommand; } }

        /// <summary>
        /// Parses the definition's version string, so "1.2.3" registers 1.2.3; a malformed string
        /// throws.
        /// </summary>
        protected override Version Target { get { return new Version(solutionDefinition.Version); } }
    }

    internal class UnregisterVersionNumberCommand : VersionNumberCommand
    {
        internal UnregisterVersionNumberCommand(IProcessControl parent, SolutionDefinition solutionDefinition) : base(parent, solutionDefinition) { }

        internal override string Description { get { return CommonUIStrings.unregisterVersionNumberCommand; } }

        protected override Version Target { get { return null; } }
    }

    /// <summary>
    /// Stops an upgrade that the licence does not cover, before anything is removed.
    /// </summary>
    internal class CheckUpgradePossibleCommand : SolutionCommand
    {
        internal CheckUpgradePossibleCommand(IProcessControl parent, SolutionDefinition solutionDefinition) : base(parent, solutionDefinition) { }

        internal override string Description { get { return CommonUIStrings.checkUpgradePossibleCommand; } }

        protected internal override bool Execute()
        {
            Parent.Log.EnterMethod();
            // A false answer fails the step; errors from loading or calling the helper reach the
            // caller unchanged.
            if (!IsUpgradable(solutionDefinition.ProductKey, new Version(solutionDefinition.Version), Parent.Log))
                throw new InstallException(CommonUIStrings.failUpgradeLicense);
            return true;
        }

        /// <summary>
        /// Asks the licence helper, loaded by its strong name, whether the licence covers the version.
        /// </summary>
        internal static bool IsUpgradable(string productKey, Version version, ILog log)
        {
            const string tname = "RalnedorTrialHelper, Version=1.0.0.0, Culture=neutral, PublicKeyToken=23853b1f8d5855a5";
            const string cname = "Ralnedor.SharePoint.V3.Trial.TrialHelper";

            // Loads by full strong name, so only an assembly with exactly this name, version and
            // key token is accepted; a missing assembly throws.
            Assembly asm = Assembly.Load(tname);
            MethodInfo m = asm.GetType(cname).GetMethod("IsUpgradable");
            // The static method is invoked with no target; an exception inside it arrives wrapped
            // in a TargetInvocationException, and the result is unboxed as bool.
            bool upgradable = (bool)m.Invoke(null, new object[] { productKey, version });
            log.Log("Upgrade of {0} to {1} possible: {2}", productKey, version, upgradable);
            return upgradable;
        }
    }
}
