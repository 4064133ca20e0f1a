/*
 * Builds a list of SharePoint solution commands for the chosen operation, runs them one at a time
 * from a one-second timer, and switches to a reverse-order rollback list when a command throws or
 * the user cancels. Open assembles both lists and starts the timer. TimerEventInstall steps
 * through the execute list. Either HandleProcessError or a pending cancel hands over to
 * InitiateRollback, which drives TimerEventRollback. Both paths end in HandleCompletion, which
 * builds the result page. A shared static MessageCollector records the Info and Error lines that
 * become the completion details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using Microsoft.SharePoint.Administration;

namespace Ralnedor.SharePointInstaller
{
    public partial class InstallProcessControl : InstallerControl, IProcessControl
    {
        internal class MessageList : List<string> { }

        /// <summary>
        /// Wraps another ILog and passes every call on to it. Only the Info and Error overloads
        /// also store the message text, plus the exception text when one is given, in Messages.
        /// Warn, Fatal, Log and EnterMethod go to the wrapped log only.
        /// </summary>
        internal class MessageCollector : ILog
        {
            private readonly ILog wrappee;
            private readonly MessageList messages = new MessageList();

            internal MessageCollector(ILog wrappee)
            {
                this.wrappee = wrappee;
            }
            /// <summary>
            /// Returns the live list, not a copy. Because the collector is held in a static field,
            /// it keeps growing for as long as the process runs.
            /// </summary>
            public MessageList Messages { get { return messages; } }
            public string LogLocation { get { return wrappee.LogLocation; } }
            public void Log(string msg, params object[] args) { wrappee.Log(msg, args); }
            public void EnterMethod(params object[] args) { wrappee.EnterMethod(args); }
            public void Info(object message) { messages.Add(message.ToString()); wrappee.Info(message); }
            public void Info(object message, Exception t) { messages.Add(message.ToString()); messages.Add(t.ToString()); wrappee.Info(message, t); }
            public void Warn(object message) { wrappee.Warn(message); }
            public void Warn(object message, Exception t) { wrappee.Warn(message, t); }
            public void Error(object message) { messages.Add(message.ToString()); wrappee.Error(message); }
            public void Error(object message, Exception t) { messages.Add(message.ToString()); messages.Add(t.ToString()); wrappee.Error(message, t); }
            public void Fatal(object message) { wrappee.Fatal(message); }
            public void Fatal(object message, Exception t) { wrappee.Fatal(message, t); }
        }

        /// <summary>
        /// Shared by every instance and handed to commands through IProcessControl.Log, so their
        /// Info and Error lines also end up in the completion details.
        /// </summary>
        private static readonly MessageCollector logger = new MessageCollector(LogManager.GetLogger());
        /// <summary>
        /// Read from configuration once, when the type is initialised.
        /// </summary>
        internal static readonly TimeSpan jobTimeout = InstallConfiguration.JobTimeout;
        
        CommandList executeCommands;
        CommandList rollbackCommands;
        /// <summary>
        /// Index into whichever list is currently running. InitiateRollback resets it to zero
        /// before rollback starts.
        /// </summary>
        int nextCommand;
        /// <summary>
        /// Set by HandleCompletion. After that, RequestCancel falls through to the base behaviour
        /// instead of flagging a cancel.
        /// </summary>
        bool completed;
        /// <summary>
        /// Checked only at the start of the next install tick, so a command already running is
        /// allowed to finish first.
        /// </summary>
        bool requestCancel;
        int errors;
        int rollbackErrors;
        Timer timer = new Timer();
        static bool? isSp2019 = null;
        public static bool IsSharePoint2019OrUp
        {
            get
            {
                // Reads the farm build only on the first call and caches the result. For example,
                // 16.0.5000 gives false, 16.0.12000 gives true, and any major version above 16
                // gives true.
                if (isSp2019 == null) {
                    isSp2019 = SPFarm.Local.BuildVersion.Major > 16 || SPFarm.Local.BuildVersion.Major == 16 && SPFarm.Local.BuildVersion.Build > 10000;
                }
                return isSp2019.Value;
            }
        }
        public List<Guid> CopyAppBinJobs { get; set; }
        public System.Threading.Thread LocalCopyAppBinWorker { get; set; }
        List<Guid> webAppIds = new List<Guid>();
        /// <summary>
        /// Returns the stored list itself, so callers add to the same instance this control holds.
        /// </summary>
        public List<Guid> DeactivatedWebApps { get { return webAppIds; } }

        List<Guid> siteCollectionIds = new List<Guid>();
        public List<Guid> DeactivatedSiteCollections { get { return siteCollectionIds; } }

        public bool ActivatePreviousFeatures
        {
            // True only for Repair and Upgrade. After InitiateRollback turns an Upgrade into
            // Rollback, this becomes false.
            get { return Form.Operation == InstallOperation.Repair || Form.Operation == InstallOperation.Upgrade; }
        }

        public InstallProcessControl()
        {
            logger.EnterMethod();

            InitializeComponent();

            errorPictureBox.Visible = false;
            errorDetailsTextBox.Visible = false;
            // The log link is shown only when the logger reports a non-empty location.
            lnkLogFile.Visible = !string.IsNullOrEmpty(logger.LogLocation);

            this.Load += new EventHandler(InstallProcessControl_Load);
        }

        void InstallProcessControl_Load(object sender, EventArgs e)
        {
            logger.EnterMethod();

            logger.Log(Form.Operation.ToString());

            switch (Form.Operation)
            {
                case InstallOperation.Install:
                    Form.SetTitle(Resources.CommonUIStrings.installTitle);
                    Form.SetSubTitle(InstallConfiguration.FormatString(Resources.CommonUIStrings.installSubTitle));
                    break;
                case InstallOperation.Upgrade:
                    Form.SetTitle(Resources.CommonUIStrings.upgradeTitle);
                    Form.SetSubTitle(InstallConfiguration.FormatString(Resources.CommonUIStrings.upgradeSubTitle));
                    break;
                case InstallOperation.Repair:
                    Form.SetTitle(Resources.CommonUIStrings.repairTitle);
                    Form.SetSubTitle(InstallConfiguration.FormatString(Resources.CommonUIStrings.repairSubTitle));
                    break;
                case InstallOperation.Uninstall:
                    Form.SetTitle(Resources.CommonUIStrings.uninstallTitle);
                    Form.SetSubTitle(InstallConfiguration.FormatString(Resources.CommonUIStrings.uninstallSubTitle));
                    break;
            }

            // Back and Next stay disabled for the whole run. Only HandleCompletion enables Next
            // again.
            Form.PrevButton.Enabled = false;
            Form.NextButton.Enabled = false;
        }

        private void TimerEventInstall(Object myObject, EventArgs myEventArgs)
        {
            logger.EnterMethod();
            // The timer is stopped for the duration of the tick so that a slow command cannot
            // overlap with the next tick. It is restarted only on the paths that continue.
            timer.Stop();

            if (requestCancel)
            {
                descriptionLabel.Text = Resources.CommonUIStrings.descriptionLabelTextOperationCanceled;
                InitiateRollback();
                return;
            }

            if (nextCommand < executeCommands.Count)
            {
                try
                {
                    // A false result leaves nextCommand unchanged, so the same command is called
                    // again one second later. This lets waiting commands poll until their job
                    // finishes.
                    if (executeCommands[nextCommand].Execute())
                    {
                        nextCommand++;
                        progressBar.PerformStep();

                        if (nextCommand < executeCommands.Count)
                        {
                            // The label shows the command that will run next. After the last one
                            // it keeps its old text until the success message replaces it.
                            descriptionLabel.Text = executeCommands[nextCommand].Description;
                        }
                    }

                    timer.Start();
                }
                catch (Exception ex)
                {
                    // The timer is not restarted here. HandleProcessError takes over and starts
                    // the rollback timer.
                    HandleProcessError(ex);
                }
            }
            else
            {
                descriptionLabel.Text = Resources.CommonUIStrings.descriptionLabelTextSuccess;
                HandleCompletion();
            }
        }

        private void TimerEventRollback(Object myObject, EventArgs myEventArgs)
        {
            logger.EnterMethod();

            timer.Stop();

            if (nextCommand < rollbackCommands.Count)
            {
                try
                {
                    // As in the install loop, a false result retries the same command on the next
                    // tick.
                    if (rollbackCommands[nextCommand].Rollback())
                    {
                        nextCommand++;
                        progressBar.PerformStep();
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(Resources.CommonUIStrings.logError);
                    logger.Error(ex.Message, ex);
                    rollbackErrors++;

                    // A failed rollback step is counted and skipped, so one failure does not stop
                    // the remaining steps.
                    nextCommand++;
                    progressBar.PerformStep();
                }

                timer.Start();
            }
            else
            {
                if (rollbackErrors == 0)
                {
                    descriptionLabel.Text = Resources.CommonUIStrings.descriptionLabelTextRollbackSuccess;
                }
                else
                {
                    // The error count is passed as the format argument, so three failed steps are
                    // reported as 3.
                    descriptionLabel.Text = string.Format(Resources.CommonUIStrings.descriptionLabelTextRollbackError, rollbackErrors);
                }

                HandleCompletion();
            }
        }

        /// <summary>
        /// Before completion, the call only sets a flag and disables Abort so cancel cannot be
        /// requested twice. The actual stop and rollback happen on the next install tick.
        /// </summary>
        internal protected override void RequestCancel()
        {
            logger.EnterMethod();
            if (completed)
            {
                base.RequestCancel();
            }
            else
            {
                requestCancel = true;
                Form.AbortButton.Enabled = false;
            }
        }

        internal protected override void Open(InstallOptions options)
        {
            logger.EnterMethod();
            logger.Log(Form.Operation.ToString());

            // Fresh lists on every call. The first two entries are always the restart commands and
            // the last is MonitorAppPoolsCommand, so executeCommands[0] exists when the label is
            // set below.
            executeCommands = new CommandList();
            rollbackCommands = new CommandList();

            nextCommand = 0;
            DeactivateSiteCollectionFeatureCommand deactivateSiteCollectionCommand = null;
            DeactivateWebApplicationFeatureCommand deactivateWebApplicationCommand = null;
            var siteTemplateSolutionDef = InstallConfiguration.Solutions.SiteTemplate;
            //workaround for stsadm inconsistency: the farm is to be properly green-lighted to non-maintenance mode
            //so retraction & deletion can be performed several times, as sometimes these fail only for a reason
            //that SharePoint is in maintenance mode (while this mode status may be not consistent in whole farm after previous command)
            executeCommands.Add(new RestartAdministrationServiceCommand(this));
            executeCommands.Add(new RestartTimerServiceCommand(this));


            switch (Form.Operation)
            {
                case InstallOperation.Upgrade:
                case InstallOperation.Repair:
                    // Upgrade and Repair queue the same three deactivations as Uninstall. They run
                    // before any solution is retracted.
                    executeCommands.Add(new DeactivateFarmFeatureCommand(this));
                    executeCommands.Add(new DeactivateSiteCollectionFeatureCommand(this));
                    executeCommands.Add(new DeactivateWebApplicationFeatureCommand(this));
                    break;
                case InstallOperation.Uninstall:
                    executeCommands.Add(new DeactivateFarmFeatureCommand(this));
                    executeCommands.Add(new DeactivateSiteCollectionFeatureCommand(this));
                    executeCommands.Add(new DeactivateWebApplicationFeatureCommand(this));
                    break;
                default:
                    break;
            }

            foreach (SolutionDefinition solutionDefinition in InstallConfiguration.Solutions)
            {
                switch (Form.Operation)
                {
                    case InstallOperation.Install:
                        if (!solutionDefinition.SiteTemplate)
                        {
                            if (!solutionDefinition.IsInstalled ||
                              (solutionDefinition.InstalledVersion == null) ||
                              (solutionDefinition.InstalledVersion.CompareTo(new Version(solutionDefinition.Version)) < 0))
                            {

                                // Applies only when a site-template solution is configured and
                                // this solution is installed with a known version. If the upgrade
                                // check fails, the break leaves the switch, so neither the
                                // reinstall nor the deploy-only block below is queued for this
                                // solution.
                                if ((siteTemplateSolutionDef != null) && solutionDefinition.IsInstalled)
                                    if (solutionDefinition.InstalledVersion != null)
                                        if (!CheckUpgradePossibleCommand.IsUpgradable(solutionDefinition.ProductKey, new Version(solutionDefinition.Version), logger))
                                        {
                                            logger.Log("Not upgradeable");
                                            break;
                                        }

                                if (solutionDefinition.IsInstalled)
                                {
                                    logger.Log("Solution is installed, adding retract and remove commands");
                                    //force retraction & removal first
                                    executeCommands.Add(new CreateRetractionJobCommand(this, solutionDefinition));
                                    executeCommands.Add(new WaitForJobCompletionCommand(this, Resources.CommonUIStrings.waitForSolutionRetraction, solutionDefinition));
                                    executeCommands.Add(new RemoveSolutionCommand(this, solutionDefinition));
                                }

                                executeCommands.Add(new AddSolutionCommand(this, solutionDefinition));
                                executeCommands.Add(new CreateDeploymentJobCommand(this, options.WebApplicationTargets, solutionDefinition));
                                executeCommands.Add(new WaitForJobCompletionCommand(this, Resources.CommonUIStrings.waitForSolutionDeployment, solutionDefinition));
                                executeCommands.Add(new EnsureProductCommand(this, solutionDefinition));
                                executeCommands.Add(new RegisterVersionNumberCommand(this, solutionDefinition));
                                // Leaves the switch, so a reinstalled solution never also gets the
                                // deploy-only commands below.
                                break;
                            }
                        }

                        // Reached only for solutions that are already current, or that are site
                        // templates. When a site template is configured, a current, non-Constant
                        // solution that is not yet deployed to the chosen web applications gets
                        // only a deployment and its wait. Site-template solutions themselves get
                        // no commands in this loop.
                        if (siteTemplateSolutionDef != null)
                            if (!solutionDefinition.SiteTemplate)
                                if (!solutionDefinition.Constant)
                                    if (!solutionDefinition.IsDeployed(options.WebApplicationTargets))
                                    {
                                        executeCommands.Add(new CreateDeploymentJobCommand(this, options.WebApplicationTargets, solutionDefinition));
                                        executeCommands.Add(new WaitForJobCompletionCommand(this, Resources.CommonUIStrings.waitForSolutionDeployment, solutionDefinition));
                                    }

                        break;
                    case InstallOperation.Upgrade:
                    case InstallOperation.Repair:
                        if (!solutionDefinition.SiteTemplate)
                        {
                            // Non-Constant solutions are always reinstalled on Upgrade and Repair.
                            // Constant ones are reinstalled only when missing, unversioned, or
                            // older than configured.
                            if (!solutionDefinition.Constant ||
                              (!solutionDefinition.IsInstalled) ||
                              (solutionDefinition.InstalledVersion == null) ||
                              (solutionDefinition.InstalledVersion.CompareTo(new Version(solutionDefinition.Version)) < 0))
                            {
                                if (solutionDefinition.IsInstalled)
                                {
                                    logger.Log("Solution is installed, adding retract and remove commands");
                                    // The upgrade check runs before the retraction, so it happens
                                    // while the old solution is still in place. It is added only
                                    // for Upgrade of non-Constant solutions.
                                    if (Form.Operation == InstallOperation.Upgrade)
                                        if (!solutionDefinition.Constant)
                                            executeCommands.Add(new CheckUpgradePossibleCommand(this, solutionDefinition));

                                    executeCommands.Add(new CreateRetractionJobCommand(this, solutionDefinition));
                                    executeCommands.Add(new WaitForJobCompletionCommand(this, Resources.CommonUIStrings.waitForSolutionRetraction, solutionDefinition));
                                    executeCommands.Add(new RemoveSolutionCommand(this, solutionDefinition));
                                }

                                executeCommands.Add(new AddSolutionCommand(this, solutionDefinition));
                                // Redeploys to the web applications the solution is currently
                                // deployed to, not to the targets chosen in the options.
                                executeCommands.Add(new CreateDeploymentJobCommand(this, GetDeployedApplications(solutionDefinition), solutionDefinition));
                                executeCommands.Add(new WaitForJobCompletionCommand(this, Resources.CommonUIStrings.waitForSolutionDeployment, solutionDefinition));
                                executeCommands.Add(new EnsureProductCommand(this, solutionDefinition));

                                executeCommands.Add(new RegisterVersionNumberCommand(this, solutionDefinition));
                            }
                        }

                        break;
                    case InstallOperation.Uninstall:
                        if (solutionDefinition.SiteTemplate)
                        {
                            executeCommands.Add(new Ralnedor.DeleteSiteTemplateCommand(this, solutionDefinition, options.WebUrl));
                        }
                        else if (solutionDefinition.IsInstalled)
                        {
                            // Constant solutions stay installed unless ForceUninstall is set.
                            // Solutions that are not installed get no commands.
                            if (!solutionDefinition.Constant || InstallConfiguration.ForceUninstall)
                            {
                                executeCommands.Add(new CreateRetractionJobCommand(this, solutionDefinition));
                                executeCommands.Add(new WaitForJobCompletionCommand(this, Resources.CommonUIStrings.waitForSolutionRetraction, solutionDefinition));
                                executeCommands.Add(new RemoveSolutionCommand(this, solutionDefinition));
                                executeCommands.Add(new UnregisterVersionNumberCommand(this, solutionDefinition));
                            }
                        }

                        break;
                }
            }
            // Rollback lists exist only for Install and Upgrade, so Repair and Uninstall roll back
            // with an empty list.
            if ((Form.Operation == InstallOperation.Install) || (Form.Operation == InstallOperation.Upgrade))
            {
                if (executeCommands.Count > 0)
                {
                    // Walking backwards stores the commands in reverse order, so they are undone
                    // last-first.
                    for (int i = executeCommands.Count - 1; i >= 0; i--)
                    {
                        // The && binds before the ||. An Install without a site-template solution
                        // keeps every command queued so far. Otherwise only instances of the four
                        // feature and app-catalog command types, including subclasses, are kept.
                        // Commands added after this loop are never rolled back.
                        if ((Form.Operation == InstallOperation.Install) && (null == InstallConfiguration.Solutions.SiteTemplate) || executeCommands[i] is FeatureCommand || executeCommands[i] is WebApplicationFeatureCommand || executeCommands[i] is SiteCollectionFeatureCommand || executeCommands[i] is Ralnedor.AppCatalogCommand)
                        {
                            rollbackCommands.Add(executeCommands[i]);
                        }
                    }
                }
            }

            if (InstallConfiguration.AllowServiceJobs)
            {
                // Queued after the rollback list is built, so it is not undone on failure.
                executeCommands.Add(new AllowServiceJobsCommand(this));
            }

            switch (Form.Operation)
            {
                case InstallOperation.Install:
                case InstallOperation.Repair:
                case InstallOperation.Upgrade:
                    //workaround for stsadm inconsistency: the farm is to be properly offline to ensure its state is consistent
                    executeCommands.Add(new RestartTimerServiceCommand(this));
                    if (InstallConfiguration.SiteFeatureId != null && InstallConfiguration.SiteFeatureId.Count > 0)
                    {
                        //it's a healthy feature, we can rollback just by deactivating it
                        if (siteTemplateSolutionDef == null)
                        {
                            deactivateSiteCollectionCommand = new DeactivateSiteCollectionFeatureCommand(this);
                            executeCommands.Add(deactivateSiteCollectionCommand);
                        }
                        executeCommands.Add(new ActivateSiteCollectionFeatureCommand(this, options.SiteCollectionTargets));
                    }

                    if (InstallConfiguration.WebApplicationFeatureId != null && InstallConfiguration.WebApplicationFeatureId.Count > 0)
                    {
                        //it's a healthy feature, we can rollback just by deactivating it
                        if (siteTemplateSolutionDef == null)
                        {
                            deactivateWebApplicationCommand = new DeactivateWebApplicationFeatureCommand(this);
                            executeCommands.Add(deactivateWebApplicationCommand);
                        }
                        executeCommands.Add(new ActivateWebApplicationFeatureCommand(this, options.WebApplicationTargets));
                    }

                    // Farm features are activated after the site-collection and web-application
                    // features.
                    executeCommands.Add(new ActivateFarmFeatureCommand(this));

                    if (siteTemplateSolutionDef != null)
                    {
                        //activation of templated features is very unstable, let's do it manually just now
                        //if this would be checked by stsadm to see which template can be used, 
                        //several reboots would be required for stsadm operation to be really completed
                        executeCommands.Add(new Ralnedor.CreateSiteCommand(this, siteTemplateSolutionDef, options.WebUrl, options.WebTitle, siteTemplateSolutionDef.InheritPermissions, siteTemplateSolutionDef.InheritNavigation));
                        // The wait follows the creation so that the post-create tasks run against
                        // a finished site.
                        executeCommands.Add(new Ralnedor.WaitForSiteCreationCommand(this, siteTemplateSolutionDef, options.WebUrl, options.WebTitle));
                        if (InstallConfiguration.Tasks != null && InstallConfiguration.Tasks.Count > 0)
                        {
                            executeCommands.Add(new Ralnedor.PostSiteCreateCommand(this, InstallConfiguration.Tasks, options.WebUrl));                            
                        }
                    }

                    // The copy command and its wait are queued as a pair, and only for Install,
                    // Repair and Upgrade.
                    executeCommands.Add(new CopyAppBinContentCommand(this));
                    executeCommands.Add(new WaitCopyAppBinContentCommand(this));
                    break;
                default:
                    break;
            }
            if (IsSharePoint2019OrUp)
            {
                //SP2019 Ultimate Forms App Add
                if (Form.Operation == InstallOperation.Install || Form.Operation == InstallOperation.Repair || Form.Operation == InstallOperation.Upgrade)
                {
                    // Only on builds that IsSharePoint2019OrUp accepts. Removal happens only on
                    // Uninstall with ForceUninstall.
                    executeCommands.Add(new Ralnedor.AddUltimateFormsExtAppCommand(this, options.WebApplicationTargets));
                }
                    //SP2019 Ultimate Forms App Remove
                else if (Form.Operation == InstallOperation.Uninstall && InstallConfiguration.ForceUninstall)
                {
                    executeCommands.Add(new Ralnedor.RemoveUltimateFormsExtAppCommand(this, options.WebApplicationTargets));
                }
            }
            // Always the final command, whatever the operation.
            executeCommands.Add(new MonitorAppPoolsCommand(this));
            // One progress step per command, since the designer sets Step to 1.
            progressBar.Maximum = executeCommands.Count;
            logger.Log("Added: {0} commands. {1}",
              executeCommands.Count,
              String.Join(", ", executeCommands.Select(cmd => cmd.GetType().Name)));
            descriptionLabel.Text = executeCommands[0].Description;

            // The first tick comes one second after Open returns.
            timer.Interval = 1000;
            timer.Tick += new EventHandler(TimerEventInstall);
            timer.Start();
        }

        /// <summary>
        /// Internal, so code outside this class in the same assembly can also report a failure. It
        /// stops the install timer so no further command runs. The three Error calls also go into
        /// the collected messages that appear on the completion page.
        /// </summary>
        internal void HandleProcessError(Exception ex)
        {
            logger.EnterMethod();

            timer.Stop();

            logger.Error(Resources.CommonUIStrings.logError);
            logger.Error(ex.Message, ex);
            logger.Error(Resources.CommonUIStrings.logCommonInstallIssues);
            errors++;

            errorPictureBox.Visible = true;
            errorDetailsTextBox.Visible = true;
            // Only the exception message is shown here. The full exception goes to the log and to
            // the collected details.
            errorDetailsTextBox.Text = ex.Message;
            descriptionLabel.Text = Resources.CommonUIStrings.descriptionLabelTextErrorsDetected;

            InitiateRollback();
        }

        /// <summary>
        /// Called exactly once per run, from the last tick of either the install or the rollback
        /// timer.
        /// </summary>
        private void HandleCompletion()
        {
            logger.EnterMethod();
            // From here on, RequestCancel uses the base behaviour.
            completed = true;

            Form.NextButton.Enabled = true;
            Form.AbortButton.Text = Resources.CommonUIStrings.abortButtonText;
            Form.AbortButton.Enabled = true;

            CompletionControl completionControl = new CompletionControl();

            string logFileMsg = string.Format("Log file location: {0}", logger.LogLocation);

            logger.Log("Errors: {0}", errors);
            // The empty Info entry becomes a blank line in the details, separating the run's
            // messages from the log location line.
            logger.Info(string.Empty);
            logger.Info(logFileMsg);

            foreach (string s in logger.Messages)
            {
                // Every collected message, including Error entries and exception text, is joined
                // with CRLF.
                completionControl.Details = completionControl.Details + s + "\r\n";
            }

            // A cancelled run takes the error title.
            bool succeeded = errors == 0 && !requestCancel;
            switch (Form.Operation)
            {
                case InstallOperation.Install:
                // After a failed Install or Upgrade, Operation has become Rollback, so both end up
                // with the install titles here.
                case InstallOperation.Rollback:
                    completionControl.Title = succeeded ? Resources.CommonUIStrings.installSuccess : Resources.CommonUIStrings.installError;
                    break;
                case InstallOperation.Upgrade:
                    completionControl.Title = succeeded ? Resources.CommonUIStrings.upgradeSuccess : Resources.CommonUIStrings.upgradeError;
                    break;
                case InstallOperation.Repair:
                    completionControl.Title = succeeded ? Resources.CommonUIStrings.repairSuccess : Resources.CommonUIStrings.repairError;
                    break;
                case InstallOperation.Uninstall:
                    completionControl.Title = succeeded ? Resources.CommonUIStrings.uninstallSuccess : Resources.CommonUIStrings.uninstallError;
                    break;
                default:
                    break;
            }

            // Appended even when the error box is hidden, in which case the text is not visible.
            errorDetailsTextBox.Text += Environment.NewLine + logFileMsg;

            Form.ContentControls.Add(completionControl);
        }

        private void InitiateRollback()
        {
            logger.EnterMethod();
            // Abort stays disabled until HandleCompletion enables it again.
            Form.AbortButton.Enabled = false;

            if ((Form.Operation == InstallOperation.Install) || (Form.Operation == InstallOperation.Upgrade))
            {
                // Repair and Uninstall keep their operation. Their rollback list is empty, so the
                // first rollback tick goes straight to completion with the rollback-success text.
                Form.Operation = InstallOperation.Rollback;
            }

            progressBar.Maximum = rollbackCommands.Count;
            // The bar starts full and counts down with Step -1. For example, three rollback
            // commands show 3, then 2, 1 and 0.
            progressBar.Value = rollbackCommands.Count;
            nextCommand = 0;
            rollbackErrors = 0;

            progressBar.Step = -1;
            // A new timer carries only the rollback handler. The stopped install timer is not
            // started again.
            timer = new Timer();
            timer.Interval = 1000;
            timer.Tick += new EventHandler(TimerEventRollback);
            timer.Start();
        }

        Collection<SPWebApplication> GetDeployedApplications(SolutionDefinition solutionDefinition)
        {
            logger.EnterMethod();
            // Returns null when the solution is not found in the farm or has no web-application
            // resources. That null is passed on as the deployment target in Upgrade and Repair.
            SPSolution s = SPFarm.Local.Solutions[solutionDefinition.Id];

            if (s != null && s.ContainsWebApplicationResource)
            {
                logger.Log("Deployed to web apps: {0}", string.Join(", ", s.DeployedWebApplications.Select(wa => wa.Name)));
                return s.DeployedWebApplications;
            }
            else
            {
                logger.Log("Not deployed to any web applications");
                return null;
            }
        }

        public TimeSpan JobTimeout
        {
            // Returns the value read once at type initialisation, so every instance reports the
            // same timeout.
            get { return jobTimeout; }
        }

        // Explicitly implemented so that InstallerControl.Log doesn't get hidden
        ILog IProcessControl.Log
        {
            // Hands commands the collecting wrapper rather than the plain logger, so their Info
            // and Error lines reach the completion page.
            get { return logger; }
        }

        private void lnkLogFile_Click(object sender, EventArgs e)
        {
            // Process.Start hands the path to the shell, which opens the log with its associated
            // program. Mono's shell execution does not hand a plain file on to xdg-open, so on Unix
            // the path goes to xdg-open itself.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // The path is wrapped in quotes so that a location containing spaces reaches
                // xdg-open as one argument.
                System.Diagnostics.Process.Start("xdg-open", "\"" + logger.LogLocation + "\"");
            }
            else
            {
                System.Diagnostics.Process.Start(logger.LogLocation);
            }
        }
    }
}
