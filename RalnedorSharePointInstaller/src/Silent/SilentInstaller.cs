using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Ralnedor.SharePointInstaller.Properties;
using Ralnedor.SharePointInstaller.Resources;

namespace Ralnedor.SharePointInstaller.Silent {
	/// <summary>
	/// Main process control class for the silent installation.
	/// </summary>
	class SilentInstaller : IProcessControl {
		private readonly List<Guid> webAppIds = new List<Guid>();
		private readonly List<Guid> siteCollectionIds = new List<Guid>();

		public List<Guid> DeactivatedWebApps {
			get { return webAppIds; }
		}

		public List<Guid> DeactivatedSiteCollections {
			get { return siteCollectionIds; }
		}

		public bool ActivatePreviousFeatures {
			get { return false; }
		}

		/// <summary>
		/// Read once when the type is initialised, so later changes to
		/// InstallConfiguration.JobTimeout are not seen by this class.
		/// </summary>
		internal static readonly TimeSpan jobTimeout = InstallConfiguration.JobTimeout;
		/// <summary>
		/// Static, so every instance shares one collector and install.log holds the messages of
		/// every run made in the same process.
		/// </summary>
		private static readonly MessageCollector log = new MessageCollector(LogManager.GetLogger());
		private CommandList executeCommands;
		private CommandList rollbackCommands;

		private int nextCommand;
		private Result completed;
		private int errors;
		private int rollbackErrors;
		private InstallOptions options;

		/// <summary>
		/// Starts installation.
		/// </summary>
		public int Execute(InstallOptions options) {
			// Returns the final Result as an int. On any exception the log file is written with
			// Error and the exception is rethrown, so no value is returned.
			try {
				//perform system checks
				PerformSystemChecks();

				// System checks run before options are stored, so a failed check throws before any
				// target or command is built.
				this.options = options;
				//initialize lists of commands
				executeCommands = new CommandList();
				rollbackCommands = new CommandList();

				nextCommand = 0;

				//get the list of target site collections
				InitializeTargets();

				//restart the admin serice
				executeCommands.Add(new RestartAdministrationServiceCommand(this));
				//restart the timer serice
				executeCommands.Add(new RestartTimerServiceCommand(this));

				//for each solution defined in settings
				foreach (SolutionDefinition solutionDefinition in InstallConfiguration.Solutions) {
					//validate solution, if needed
					ValidateSolutionInstallation(solutionDefinition);
					//if the solution was already installed
					if (solutionDefinition.IsInstalled) {
						//check the installed version
						if (solutionDefinition.InstalledVersion == null || solutionDefinition.InstalledVersion.ToString() != solutionDefinition.Version) {
							//if versions are different, retract and install
							AddInstallationTasks(solutionDefinition, true);
						}
						else {
							//if versions are identical, just ensure product
							log.Info(String.Format("Product '{0}' is up to date, ensuring activation and registration", solutionDefinition.Title));
							// An up-to-date solution only gets licence registration commands, and
							// none at all if its key values are missing.
							EnsureOemRegistration(solutionDefinition);
						}
					}
					//if it was not yet installed
					else {
						//install it 
						AddInstallationTasks(solutionDefinition, false);
					}
				}

				// When nothing was scheduled, completion is reported at once and the service
				// restarts and feature activations are skipped.
				if (executeCommands.Count == 0) {
					HandleCompletion(Result.Completed);
                }
                else {

                    //create rollback commands - all that was done until now
                    for (int i = executeCommands.Count - 1; i >= 0; i--) {
                        // The rollback list is the commands scheduled so far, in reverse order, so
                        // they are undone last-first. Commands added after this point never have
                        // Rollback called.
                        rollbackCommands.Add(executeCommands[i]);
                    }

				    if (InstallConfiguration.AllowServiceJobs) {
					    //allow service jobs on targets
					    executeCommands.Add(new AllowServiceJobsCommand(this));
				    }

				    //restart the timer service
				    executeCommands.Add(new RestartTimerServiceCommand(this));

				    //if the site-level features were defined
				    if (InstallConfiguration.SiteFeatureId != null && InstallConfiguration.SiteFeatureId.Count > 0) {
					    //Activate site collection scope feature(s)
					    executeCommands.Add(new ActivateSiteCollectionFeatureCommand(this, options.SiteCollectionTargets));
				    }

				    //if the web-application-level features were defined
				    if (InstallConfiguration.WebApplicationFeatureId != null && InstallConfiguration.WebApplicationFeatureId.Count > 0) {
					    //Activate web application scope feature(s)
					    executeCommands.Add(new ActivateWebApplicationFeatureCommand(this, options.WebApplicationTargets));
				    }

				    //Activate farm scope feature
				    executeCommands.Add(new ActivateFarmFeatureCommand(this));
				    //Copy app bin content to all web applications
				    executeCommands.Add(new CopyAppBinContentCommand(this));
				    executeCommands.Add(new WaitCopyAppBinContentCommand(this));

                    //Monitor the IIS app pools
                    executeCommands.Add(new MonitorAppPoolsCommand(this));

				    // Stays InProcess only until Install reports the final status.
				    completed = Result.InProcess;
				    Log.Info("Pre-install done, starting installation");
				    //Execute installation
				    Install();
			    }
			}
			catch (Exception e) {
				Log.Error(e.Message, e);
				HandleCompletion(Result.Error);
				throw;
			}
			// 0 is InProcess, 1 is Completed and 2 is Error (see Result).
			return (int) completed;
		}

		/// <summary>
		/// Performs a series of system settings checks
		/// </summary>
		private void PerformSystemChecks()
		{
			try
			{
				SystemCheckList checks = new SystemCheckList();
				InitializeChecks(checks);

				// Checks run in the order InitializeChecks added them, and the first failure
				// throws, so later checks never run.
				for (var i = 0; i < checks.Count; ++i)
				{
					// see if check passed
					if (checks[i].Execute() == SystemCheckResult.Success)
					{
						Log.Info(checks[i].OkText);
					}
					else // if not, throw an exception
					{
						throw new ApplicationException(checks[i].ErrorText);
					}
				}
			}
			catch (Exception e)
			{
				Log.Error(e.Message);
				// Execute's catch logs this exception a second time.
				throw;
			}
		}

		/// <summary>
		/// Initializes all the system checks made before installation procedure.
		/// </summary>
		/// <param name="checks">a list of system checks</param>
		private void InitializeChecks(SystemCheckList checks)
		{
			Log.Info("Performing system checks");

			// Adding order here is the order in which the checks run.
			WSSInstalledCheck wssInstalledCheck =
				new WSSInstalledCheck(log);
			wssInstalledCheck.QuestionText = CommonUIStrings.wssCheckQuestionText;
			wssInstalledCheck.OkText = CommonUIStrings.wssCheckOkText;
			wssInstalledCheck.ErrorText = CommonUIStrings.wssCheckErrorText;
			checks.Add(wssInstalledCheck);

			SPVersionCheck spVersionCheck = new SPVersionCheck(log);
			spVersionCheck.QuestionText = CommonUIStrings.spVerCheckQuestionText;
			spVersionCheck.OkText =CommonUIStrings.spVerCheckOkText;
			spVersionCheck.ErrorText = CommonUIStrings.spVerCheckErrorText;
			checks.Add(spVersionCheck);

			AdminRightsCheck adminRightsCheck = new AdminRightsCheck(log);
			adminRightsCheck.QuestionText = CommonUIStrings.adminRightsCheckQuestionText;
			adminRightsCheck.OkText = CommonUIStrings.adminRightsCheckOkText;
			adminRightsCheck.ErrorText = CommonUIStrings.adminRightsCheckErrorText;
			checks.Add(adminRightsCheck);

			AdminServiceCheck adminServiceCheck = new AdminServiceCheck(log);
			adminServiceCheck.QuestionText = CommonUIStrings.adminServiceCheckQuestionText;
			adminServiceCheck.OkText = CommonUIStrings.adminServiceCheckOkText;
			adminServiceCheck.ErrorText = CommonUIStrings.adminServiceCheckErrorText;
			checks.Add(adminServiceCheck);

			TimerServiceCheck timerServiceCheck = new TimerServiceCheck(log);
			timerServiceCheck.QuestionText = CommonUIStrings.timerServiceCheckQuestionText;
			timerServiceCheck.OkText = CommonUIStrings.timerServiceCheckOkText;
			timerServiceCheck.ErrorText = CommonUIStrings.timerServiceCheckErrorText;
			checks.Add(timerServiceCheck);
		}		

		/// <summary>
		/// Checks if the solution exists in the farm.
		/// </summary>
		/// <param name="solutionDefinition">Solution definition.</param>
		private void ValidateSolutionInstallation(SolutionDefinition solutionDefinition) {
			//check if the wsp file exists
			log.Info(String.Format("Checking if WSP for product '{0}' exists", solutionDefinition.Title));
			EnsureSolutionFileExists(solutionDefinition);
			log.Info("Product WSP found");

			//check if solution exists
			log.Info(String.Format("Checking if product '{0}' is installed", solutionDefinition.Title));
			// Reading Id can fail on the configured value: ArgumentNullException means it is
			// missing and FormatException means it is malformed. Both become InstallException.
			Guid solutionId = Guid.Empty;
			try {
				solutionId = solutionDefinition.Id;
			}
			catch (ArgumentNullException) {
				throw new InstallException(CommonUIStrings.installExceptionConfigurationNoId);
			}
			catch (FormatException) {
				throw new InstallException(CommonUIStrings.installExceptionConfigurationInvalidId);
			} 

			// Sets IsInstalled, which Execute reads right after this call.
			if (SPFarm.Local.Solutions[solutionId] != null) {
				log.Info("Solution is already installed");
				solutionDefinition.IsInstalled = true;
			}
			else {
				log.Info("Solution is not yet installed");
				solutionDefinition.IsInstalled = false;
			}
		}

		/// <summary>
		/// Ensures the file containing WSP assembly specified in the install 
		/// config exists.
		/// </summary>
		protected void EnsureSolutionFileExists(SolutionDefinition solutionDefinition) {
			//get wsp file path from config file
			string wspFile = solutionDefinition.File;
			//if it was defined
			if (!String.IsNullOrEmpty(wspFile)) {
				// A relative path is resolved against the current working directory.
				FileInfo fileInfo = new FileInfo(wspFile);
				//if the file does not exist
				if (!fileInfo.Exists) {
					//throw exception
					throw new InstallException(
						String.Format(Resources.CommonUIStrings.installExceptionFileNotFound, wspFile));
				}
			}
			else {
				//throw exception
				throw new InstallException(CommonUIStrings.installExceptionConfigurationNoWsp);
			}
		}

		/// <summary>
		/// Sets commands in correct order to be scheduled in thread. 
		/// </summary>
		/// <param name="solutionDefinition">Solution definition.</param>
		/// <param name="retractFirst">
		/// Specified if WSP should be retracted before new version deployment.
		/// </param>
		private void AddInstallationTasks(SolutionDefinition solutionDefinition, bool retractFirst) {
			//get jobs ready
			if (retractFirst) {
				//schedule retraction
				executeCommands.Add(new CreateRetractionJobCommand(this, solutionDefinition));
				// Removal waits for the retraction job, because the solution cannot be removed
				// while it is still deployed.
				executeCommands.Add(
					new WaitForJobCompletionCommand(this, CommonUIStrings.waitForSolutionRetraction, solutionDefinition));
				//schedule removal
				executeCommands.Add(new RemoveSolutionCommand(this, solutionDefinition));
				log.Info(String.Format("Scheduled upgrade for '{0}' to version {1} [installed version {2}]", solutionDefinition.Title, solutionDefinition.Version, solutionDefinition.InstalledVersion));
			}
			else {
				log.Info(String.Format("Scheduling clean install for '{0}' [{1}]", solutionDefinition.Title, solutionDefinition.Id));
			}
			//schedule addition
			executeCommands.Add(new AddSolutionCommand(this, solutionDefinition));
			//schedule deployment
			executeCommands.Add(
				new CreateDeploymentJobCommand(this, options.WebApplicationTargets, solutionDefinition));
			executeCommands.Add(
				new WaitForJobCompletionCommand(this, CommonUIStrings.waitForSolutionDeployment, solutionDefinition));
			//ensure feature versions in the database
			executeCommands.Add(new EnsureProductCommand(this, solutionDefinition));
			//register the installed version number
			executeCommands.Add(new RegisterVersionNumberCommand(this, solutionDefinition));
			// Registration commands are appended after version registration. Redeployment steps
			// may be inserted at the front of the whole list.
			EnsureOemRegistration(solutionDefinition);		
		}

		/// <summary>
		/// Scheduled only when product key, ISV name and ISV hash are all non-empty.
		/// </summary>
		private void EnsureOemRegistration(SolutionDefinition solutionDefinition) {
			//if product key and isv authorization values were set
			if (!String.IsNullOrEmpty(solutionDefinition.ProductKey) &&
			    !String.IsNullOrEmpty(solutionDefinition.ISVName) &&
			    !String.IsNullOrEmpty(solutionDefinition.ISVHash)) {
				//schedule the registration of the farm...
				List<SPWebApplication> webAppToRedeploy = new List<SPWebApplication>();
				SPSolution solution = null;
				// A failed lookup leaves solution null. So does a clean install, since the
				// solution is not in the farm yet. Then no redeployment is scheduled, only
				// registration.
				try {
					solution = SPFarm.Local.Solutions[solutionDefinition.Id];
				}
				catch {}
				//register all site collections
				foreach(SPSite siteCollection in options.SiteCollectionTargets) {
					// Each web application is added once, and only if it hosts a target site but
					// the solution is not deployed to it.
					if(!webAppToRedeploy.Contains(siteCollection.WebApplication) && solution != null && !solution.DeployedWebApplications.Contains(siteCollection.WebApplication))
						webAppToRedeploy.Add(siteCollection.WebApplication);
					// One registration command per target site collection, even when several share
					// a web application.
					executeCommands.Add(new RegisterOemCommand(this, solutionDefinition, siteCollection.Url));
				}
				if(webAppToRedeploy.Count > 0) {
					// Inserting at 0 twice puts deployment before its wait. For example [A,B]
					// becomes [W,A,B] and then [C,W,A,B], ahead of the service restarts.
					executeCommands.Insert(0, new WaitForJobCompletionCommand(this, CommonUIStrings.waitForSolutionDeployment, solutionDefinition));
					executeCommands.Insert(0, new CreateDeploymentJobCommand(this, webAppToRedeploy, solutionDefinition));
				}
			}
		}

		/// <summary>
		/// Initializes the list of target Site Collections 
		/// for the installation.
		/// </summary>
		private void InitializeTargets() {
			//if the solution requires deployment to all CWAs (mostly for content deployment features,
			//where every CWA should contain features' files)
			List<Guid> includedWebApps = new List<Guid>();
			// Every content web application is added without checking entries already in
			// WebApplicationTargets.
			if (InstallConfiguration.RequireDeploymentToAllContentWebApplications) {
				//add all web apps to the target list
				foreach (SPWebApplication webApplication in SPWebService.ContentService.WebApplications) {
					options.WebApplicationTargets.Add(webApplication);
				}
			}
			else {
				foreach (SPSite site in options.SiteCollectionTargets) {
					// Deduplicated by Id only among site collections seen in this loop.
					if (!includedWebApps.Contains(site.WebApplication.Id)) {
						options.WebApplicationTargets.Add(site.WebApplication);
						includedWebApps.Add(site.WebApplication.Id);
					}
				}
			}
			Log.Info("Installation targets initialized");
		}

		/// <summary>
		/// Executes a chain of commands.
		/// </summary>
		private void Install() {
			Log.Info("Number of commands to execute: " + executeCommands.Count);
			nextCommand = 0;
			// Execute returning false means "not finished yet"; the same command is polled every
			// 100 ms with no limit.
			while (nextCommand < executeCommands.Count) {
				//get next command to execute
				try {
					Command next = executeCommands[nextCommand];
					Log.Info("Next command: " + next.Description);
					if (next.Execute()) {
						Log.Info(next.Description);
						nextCommand++;
					}
					else {
						Thread.Sleep(100);
					}
				}
				catch (Exception e) {
					Log.Error(CommonUIStrings.logError);
					Log.Error(e.Message, e);
					errors++;
					// Rollback writes the log with Error, and HandleCompletion below writes it
					// again with the same status.
					InitiateRollback();
					break;
				}
			}
			//if finished witout errors - then status is Completed, otherwise - Error
			HandleCompletion(errors > 0 ? Result.Error : Result.Completed);
		}

		/// <summary>
		/// Defines ending procedures for the setup - logging and exit.
		/// </summary>
		/// <param name="status">ending status - completion or exception.</param>
		private void HandleCompletion(Result status) {
			if (status == Result.Completed) {
				Log.Info("Installation completed successfully");
			}
			else {
				Log.Info("Installation failed with errors");
			}
			// The assembly file path is used, so Parent is its folder and install.log sits beside
			// the executable.
			DirectoryInfo curFolderInfo = new DirectoryInfo(Assembly.GetExecutingAssembly().Location);
			String filename = Path.Combine(curFolderInfo.Parent.FullName, "install.log");
			if (File.Exists(filename)) {
				File.Delete(filename);
			}
			using (StreamWriter sw = new StreamWriter(filename)) {
				// Only Info and Error messages are collected; warnings and fatal messages go only
				// to the wrapped logger.
				foreach (String txt in log.Messages) {
					sw.WriteLine(txt);
				}
			}

			completed = status;
		}

		/// <summary>
		/// Restores the state previous to install proccess in case if it failed.
		/// </summary>
		private void InitiateRollback() {
			nextCommand = 0;
			rollbackErrors = 0;
			Rollback();
		}

		/// <summary>
		/// Runs through the installation commands backwards and performs rollback. 
		/// </summary>
		private void Rollback() {
			// A false result retries the same command with no delay. An exception is counted and
			// skipped, so one failing step does not stop the remaining rollbacks.
			while (nextCommand < rollbackCommands.Count) {
				try {
					Command next = rollbackCommands[nextCommand];
					if (next.Rollback()) {
						Log.Info(next.Description);
						nextCommand++;
					}
				}
				catch (Exception e) {
					log.Error(CommonUIStrings.logError);
					log.Error(e.Message, e);
					rollbackErrors++;
					nextCommand++;
				}
			}
			//in any case the outcome is not complete
			HandleCompletion(Result.Error);
		}

		public TimeSpan JobTimeout {
			get { return jobTimeout; }
		}

		public ILog Log
		{
			get { return log; }
		}

		public List<Guid> CopyAppBinJobs { get; set; }
		public Thread LocalCopyAppBinWorker { get; set; }

		#region Nested class: MessageList

		internal class MessageList : List<string> {}

		#endregion
		#region Nested class: MessageCollector

		/// <summary>
		/// Wraps another logger and keeps a timestamped copy of Info and Error messages for
		/// install.log. Info and Error pass the untimed message on, while Warn and Fatal pass a
		/// timestamped one without recording it.
		/// </summary>
		internal class MessageCollector : ILog {
			private readonly ILog wrappee;
			private readonly MessageList messages = new MessageList();

			internal MessageCollector(ILog wrappee) {
				this.wrappee = wrappee;
			}

			public MessageList Messages {
				get { return messages; }
			}

			public void Info(object message) {
				messages.Add(CurrentTime + message.ToString());
				wrappee.Info(message);
			}

			public void Info(Object message, Exception t) {
				messages.Add(CurrentTime + message.ToString());
				messages.Add(t.ToString());
				wrappee.Info(message, t);
			}

			public void Warn(object message) {
				wrappee.Warn(CurrentTime + message);
			}

			private string CurrentTime {
				// HH is the 24-hour clock, so 13:05 is written as 13:05.
				get { return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff :: "); }
			}


			public string LogLocation {
				get { return wrappee.LogLocation; }
			}
			public void Log(string msg, params object[] args) {
				wrappee.Log(msg, args);
			}

			public void EnterMethod(params object[] args) {
				wrappee.EnterMethod(args);
			}
			public void Warn(Object message, Exception t) {
				wrappee.Warn(CurrentTime + message, t);
			}

			public void Error(Object message) {
				messages.Add(CurrentTime + message.ToString());
				wrappee.Error(message);
			}

			public void Error(Object message, Exception t) {
				messages.Add(CurrentTime + message.ToString());
				messages.Add(t.ToString());
				wrappee.Error(message, t);
			}

			public void Fatal(object message) {
				wrappee.Fatal(CurrentTime + message);
			}

			public void Fatal(Object message, Exception t) {
				wrappee.Fatal(CurrentTime + message, t);
			}
		}

		#endregion			

		#region Nested type: Result

		/// <summary>
		/// Order fixes the int values returned by Execute.
		/// </summary>
		private enum Result {
			InProcess,
			Completed,
			Error
		}

		#endregion
	}
}
