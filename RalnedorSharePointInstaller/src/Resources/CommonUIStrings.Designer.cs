namespace Ralnedor.SharePointInstaller.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class CommonUIStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal CommonUIStrings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Ralnedor.SharePointInstaller.Resources.CommonUIStrings", typeof(CommonUIStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string abortButtonText {
            get {
                return ResourceManager.GetString("abortButtonText", resourceCulture);
            }
        }
        
        internal static string activateFarmFeatureCommand {
            get {
                return ResourceManager.GetString("activateFarmFeatureCommand", resourceCulture);
            }
        }
        
        internal static string activateSiteCollectionFeatureCommand {
            get {
                return ResourceManager.GetString("activateSiteCollectionFeatureCommand", resourceCulture);
            }
        }
        
        internal static string activateWebApplicationFeatureCommand {
            get {
                return ResourceManager.GetString("activateWebApplicationFeatureCommand", resourceCulture);
            }
        }
        
        internal static string addSolutionAccessError {
            get {
                return ResourceManager.GetString("addSolutionAccessError", resourceCulture);
            }
        }
        
        internal static string addSolutionAccessErrorWinServer2003Solution {
            get {
                return ResourceManager.GetString("addSolutionAccessErrorWinServer2003Solution", resourceCulture);
            }
        }
        
        internal static string addSolutionAccessErrorWinServer2008Solution {
            get {
                return ResourceManager.GetString("addSolutionAccessErrorWinServer2008Solution", resourceCulture);
            }
        }
        
        internal static string addSolutionCommand {
            get {
                return ResourceManager.GetString("addSolutionCommand", resourceCulture);
            }
        }
        
        internal static string adminRightsCheckErrorText {
            get {
                return ResourceManager.GetString("adminRightsCheckErrorText", resourceCulture);
            }
        }
        
        internal static string adminRightsCheckOkText {
            get {
                return ResourceManager.GetString("adminRightsCheckOkText", resourceCulture);
            }
        }
        
        internal static string adminRightsCheckQuestionText {
            get {
                return ResourceManager.GetString("adminRightsCheckQuestionText", resourceCulture);
            }
        }
        
        internal static string adminServiceCheckErrorText {
            get {
                return ResourceManager.GetString("adminServiceCheckErrorText", resourceCulture);
            }
        }
        
        internal static string adminServiceCheckOkText {
            get {
                return ResourceManager.GetString("adminServiceCheckOkText", resourceCulture);
            }
        }
        
        internal static string adminServiceCheckQuestionText {
            get {
                return ResourceManager.GetString("adminServiceCheckQuestionText", resourceCulture);
            }
        }
        
        internal static string allowServiceJobs {
            get {
                return ResourceManager.GetString("allowServiceJobs", resourceCulture);
            }
        }
        
        internal static string checkUpgradePossibleCommand {
            get {
                return ResourceManager.GetString("checkUpgradePossibleCommand", resourceCulture);
            }
        }
        
        internal static string controlSubTitleFarmDeployment {
            get {
                return ResourceManager.GetString("controlSubTitleFarmDeployment", resourceCulture);
            }
        }
        
        internal static string controlSubTitleInstalling {
            get {
                return ResourceManager.GetString("controlSubTitleInstalling", resourceCulture);
            }
        }
        
        internal static string controlSubTitleLicense {
            get {
                return ResourceManager.GetString("controlSubTitleLicense", resourceCulture);
            }
        }
        
        internal static string controlSubTitleOptions {
            get {
                return ResourceManager.GetString("controlSubTitleOptions", resourceCulture);
            }
        }
        
        internal static string controlSubTitleSelectOperation {
            get {
                return ResourceManager.GetString("controlSubTitleSelectOperation", resourceCulture);
            }
        }
        
        internal static string controlSubTitleSiteCreation {
            get {
                return ResourceManager.GetString("controlSubTitleSiteCreation", resourceCulture);
            }
        }
        
        internal static string controlSubTitleSiteDeployment {
            get {
                return ResourceManager.GetString("controlSubTitleSiteDeployment", resourceCulture);
            }
        }
        
        internal static string controlSubTitleSystemCheck {
            get {
                return ResourceManager.GetString("controlSubTitleSystemCheck", resourceCulture);
            }
        }
        
        internal static string controlSubTitleWelcome {
            get {
                return ResourceManager.GetString("controlSubTitleWelcome", resourceCulture);
            }
        }
        
        internal static string controlTitleFarmDeployment {
            get {
                return ResourceManager.GetString("controlTitleFarmDeployment", resourceCulture);
            }
        }
        
        internal static string controlTitleInstalling {
            get {
                return ResourceManager.GetString("controlTitleInstalling", resourceCulture);
            }
        }
        
        internal static string controlTitleLicense {
            get {
                return ResourceManager.GetString("controlTitleLicense", resourceCulture);
            }
        }
        
        internal static string controlTitleOptions {
            get {
                return ResourceManager.GetString("controlTitleOptions", resourceCulture);
            }
        }
        
        internal static string controlTitleRepairRemove {
            get {
                return ResourceManager.GetString("controlTitleRepairRemove", resourceCulture);
            }
        }
        
        internal static string controlTitleSiteCreation {
            get {
                return ResourceManager.GetString("controlTitleSiteCreation", resourceCulture);
            }
        }
        
        internal static string controlTitleSiteDeployment {
            get {
                return ResourceManager.GetString("controlTitleSiteDeployment", resourceCulture);
            }
        }
        
        internal static string controlTitleSystemCheck {
            get {
                return ResourceManager.GetString("controlTitleSystemCheck", resourceCulture);
            }
        }
        
        internal static string controlTitleUpgradeRemove {
            get {
                return ResourceManager.GetString("controlTitleUpgradeRemove", resourceCulture);
            }
        }
        
        internal static string controlTitleWelcome {
            get {
                return ResourceManager.GetString("controlTitleWelcome", resourceCulture);
            }
        }
        
        internal static string copyAppBinContent {
            get {
                return ResourceManager.GetString("copyAppBinContent", resourceCulture);
            }
        }
        
        internal static string createDeploymentJobCommand {
            get {
                return ResourceManager.GetString("createDeploymentJobCommand", resourceCulture);
            }
        }
        
        internal static string createRetractionJobCommand {
            get {
                return ResourceManager.GetString("createRetractionJobCommand", resourceCulture);
            }
        }
        
        internal static string createSite {
            get {
                return ResourceManager.GetString("createSite", resourceCulture);
            }
        }
        
        internal static string createUpgradeJobCommand {
            get {
                return ResourceManager.GetString("createUpgradeJobCommand", resourceCulture);
            }
        }
        
        internal static string deactivateFarmFeatureCommand {
            get {
                return ResourceManager.GetString("deactivateFarmFeatureCommand", resourceCulture);
            }
        }
        
        internal static string deactivateSiteCollectionFeatureCommand {
            get {
                return ResourceManager.GetString("deactivateSiteCollectionFeatureCommand", resourceCulture);
            }
        }
        
        internal static string deactivateWebApplicationFeatureCommand {
            get {
                return ResourceManager.GetString("deactivateWebApplicationFeatureCommand", resourceCulture);
            }
        }
        
        internal static string deleteSiteTemplate {
            get {
                return ResourceManager.GetString("deleteSiteTemplate", resourceCulture);
            }
        }
        
        internal static string descPostSiteCreateTask {
            get {
                return ResourceManager.GetString("descPostSiteCreateTask", resourceCulture);
            }
        }
        
        internal static string descriptionLabelTextErrorsDetected {
            get {
                return ResourceManager.GetString("descriptionLabelTextErrorsDetected", resourceCulture);
            }
        }
        
        internal static string descriptionLabelTextOperationCanceled {
            get {
                return ResourceManager.GetString("descriptionLabelTextOperationCanceled", resourceCulture);
            }
        }
        
        internal static string descriptionLabelTextRollbackError {
            get {
                return ResourceManager.GetString("descriptionLabelTextRollbackError", resourceCulture);
            }
        }
        
        internal static string descriptionLabelTextRollbackSuccess {
            get {
                return ResourceManager.GetString("descriptionLabelTextRollbackSuccess", resourceCulture);
            }
        }
        
        internal static string descriptionLabelTextSuccess {
            get {
                return ResourceManager.GetString("descriptionLabelTextSuccess", resourceCulture);
            }
        }
        
        internal static string ensureRegistration {
            get {
                return ResourceManager.GetString("ensureRegistration", resourceCulture);
            }
        }
        
        internal static string errorTemplateCannotBeUsed {
            get {
                return ResourceManager.GetString("errorTemplateCannotBeUsed", resourceCulture);
            }
        }
        
        internal static string failUpgradeLicense {
            get {
                return ResourceManager.GetString("failUpgradeLicense", resourceCulture);
            }
        }
        
        internal static string finishedAddSiteTemplate {
            get {
                return ResourceManager.GetString("finishedAddSiteTemplate", resourceCulture);
            }
        }
        
        internal static string finishedDeleteSiteTemplate {
            get {
                return ResourceManager.GetString("finishedDeleteSiteTemplate", resourceCulture);
            }
        }
        
        internal static string finishedLinkText {
            get {
                return ResourceManager.GetString("finishedLinkText", resourceCulture);
            }
        }
        
        internal static string finishedLinkTextSiteCollection {
            get {
                return ResourceManager.GetString("finishedLinkTextSiteCollection", resourceCulture);
            }
        }
        
        internal static string finishedLinkTextSsp {
            get {
                return ResourceManager.GetString("finishedLinkTextSsp", resourceCulture);
            }
        }
        
        internal static string finishedSiteCreate {
            get {
                return ResourceManager.GetString("finishedSiteCreate", resourceCulture);
            }
        }
        
        internal static string finishedSubTitle {
            get {
                return ResourceManager.GetString("finishedSubTitle", resourceCulture);
            }
        }
        
        internal static string finishedTitle {
            get {
                return ResourceManager.GetString("finishedTitle", resourceCulture);
            }
        }
        
        internal static string FrameworkCheck {
            get {
                return ResourceManager.GetString("FrameworkCheck", resourceCulture);
            }
        }
        
        internal static string frameworkCheckErrorText {
            get {
                return ResourceManager.GetString("frameworkCheckErrorText", resourceCulture);
            }
        }
        
        internal static string frameworkCheckQuestionText {
            get {
                return ResourceManager.GetString("frameworkCheckQuestionText", resourceCulture);
            }
        }
        
        internal static string installDefaultTemplatesCommand {
            get {
                return ResourceManager.GetString("installDefaultTemplatesCommand", resourceCulture);
            }
        }
        
        internal static string installError {
            get {
                return ResourceManager.GetString("installError", resourceCulture);
            }
        }
        
        internal static string installExceptionAccessDenied {
            get {
                return ResourceManager.GetString("installExceptionAccessDenied", resourceCulture);
            }
        }
        
        internal static string installExceptionConfigurationInvalidId {
            get {
                return ResourceManager.GetString("installExceptionConfigurationInvalidId", resourceCulture);
            }
        }
        
        internal static string installExceptionConfigurationNoId {
            get {
                return ResourceManager.GetString("installExceptionConfigurationNoId", resourceCulture);
            }
        }
        
        internal static string installExceptionConfigurationNoWsp {
            get {
                return ResourceManager.GetString("installExceptionConfigurationNoWsp", resourceCulture);
            }
        }
        
        internal static string installExceptionDatabase {
            get {
                return ResourceManager.GetString("installExceptionDatabase", resourceCulture);
            }
        }
        
        internal static string installExceptionDuplicateJob {
            get {
                return ResourceManager.GetString("installExceptionDuplicateJob", resourceCulture);
            }
        }
        
        internal static string installExceptionFileNotFound {
            get {
                return ResourceManager.GetString("installExceptionFileNotFound", resourceCulture);
            }
        }
        
        internal static string installExceptionTimeout {
            get {
                return ResourceManager.GetString("installExceptionTimeout", resourceCulture);
            }
        }
        
        internal static string installSubTitle {
            get {
                return ResourceManager.GetString("installSubTitle", resourceCulture);
            }
        }
        
        internal static string installSuccess {
            get {
                return ResourceManager.GetString("installSuccess", resourceCulture);
            }
        }
        
        internal static string installTitle {
            get {
                return ResourceManager.GetString("installTitle", resourceCulture);
            }
        }
        
        internal static string linkLabelDialogText {
            get {
                return ResourceManager.GetString("linkLabelDialogText", resourceCulture);
            }
        }
        
        internal static string logCommonInstallIssues {
            get {
                return ResourceManager.GetString("logCommonInstallIssues", resourceCulture);
            }
        }
        
        internal static string logError {
            get {
                return ResourceManager.GetString("logError", resourceCulture);
            }
        }
        
        internal static string logFeatureActivate {
            get {
                return ResourceManager.GetString("logFeatureActivate", resourceCulture);
            }
        }
        
        internal static string logFeatureDeactivate {
            get {
                return ResourceManager.GetString("logFeatureDeactivate", resourceCulture);
            }
        }
        
        internal static string logPostSiteCreateTaskCompleted {
            get {
                return ResourceManager.GetString("logPostSiteCreateTaskCompleted", resourceCulture);
            }
        }
        
        internal static string logRetract {
            get {
                return ResourceManager.GetString("logRetract", resourceCulture);
            }
        }
        
        internal static string logSiteCreate {
            get {
                return ResourceManager.GetString("logSiteCreate", resourceCulture);
            }
        }
        
        internal static string logUpgrade {
            get {
                return ResourceManager.GetString("logUpgrade", resourceCulture);
            }
        }
        
        internal static string messageLabelTextError {
            get {
                return ResourceManager.GetString("messageLabelTextError", resourceCulture);
            }
        }
        
        internal static string messageLabelTextSuccess {
            get {
                return ResourceManager.GetString("messageLabelTextSuccess", resourceCulture);
            }
        }
        
        internal static string mossCheckErrorText {
            get {
                return ResourceManager.GetString("mossCheckErrorText", resourceCulture);
            }
        }
        
        internal static string mossCheckOkText {
            get {
                return ResourceManager.GetString("mossCheckOkText", resourceCulture);
            }
        }
        
        internal static string mossCheckQuestionText {
            get {
                return ResourceManager.GetString("mossCheckQuestionText", resourceCulture);
            }
        }
        
        internal static string noDefaultSolutionFound {
            get {
                return ResourceManager.GetString("noDefaultSolutionFound", resourceCulture);
            }
        }
        
        internal static string noSolutionFound {
            get {
                return ResourceManager.GetString("noSolutionFound", resourceCulture);
            }
        }
        
        internal static string registerVersionNumberCommand {
            get {
                return ResourceManager.GetString("registerVersionNumberCommand", resourceCulture);
            }
        }
        
        internal static string removeSolutionCommand {
            get {
                return ResourceManager.GetString("removeSolutionCommand", resourceCulture);
            }
        }
        
        internal static string repairError {
            get {
                return ResourceManager.GetString("repairError", resourceCulture);
            }
        }
        
        internal static string repairSubTitle {
            get {
                return ResourceManager.GetString("repairSubTitle", resourceCulture);
            }
        }
        
        internal static string repairSuccess {
            get {
                return ResourceManager.GetString("repairSuccess", resourceCulture);
            }
        }
        
        internal static string repairTitle {
            get {
                return ResourceManager.GetString("repairTitle", resourceCulture);
            }
        }
        
        internal static string restartAdminService {
            get {
                return ResourceManager.GetString("restartAdminService", resourceCulture);
            }
        }
        
        internal static string restartTimerServices {
            get {
                return ResourceManager.GetString("restartTimerServices", resourceCulture);
            }
        }
        
        internal static string rootWebTitleAccessDenied {
            get {
                return ResourceManager.GetString("rootWebTitleAccessDenied", resourceCulture);
            }
        }
        
        internal static string solutionCheckErrorText {
            get {
                return ResourceManager.GetString("solutionCheckErrorText", resourceCulture);
            }
        }
        
        internal static string solutionCheckOkText {
            get {
                return ResourceManager.GetString("solutionCheckOkText", resourceCulture);
            }
        }
        
        internal static string solutionCheckOkTextInstalled {
            get {
                return ResourceManager.GetString("solutionCheckOkTextInstalled", resourceCulture);
            }
        }
        
        internal static string solutionCheckOkTextNotInstalled {
            get {
                return ResourceManager.GetString("solutionCheckOkTextNotInstalled", resourceCulture);
            }
        }
        
        internal static string solutionCheckQuestionText {
            get {
                return ResourceManager.GetString("solutionCheckQuestionText", resourceCulture);
            }
        }
        
        internal static string solutionFileCheckOkText {
            get {
                return ResourceManager.GetString("solutionFileCheckOkText", resourceCulture);
            }
        }
        
        internal static string solutionFileCheckQuestionText {
            get {
                return ResourceManager.GetString("solutionFileCheckQuestionText", resourceCulture);
            }
        }
        
        internal static string spVerCheckErrorText {
            get {
                return ResourceManager.GetString("spVerCheckErrorText", resourceCulture);
            }
        }
        
        internal static string spVerCheckOkText {
            get {
                return ResourceManager.GetString("spVerCheckOkText", resourceCulture);
            }
        }
        
        internal static string spVerCheckQuestionText {
            get {
                return ResourceManager.GetString("spVerCheckQuestionText", resourceCulture);
            }
        }
        
        internal static string timerServiceCheckErrorText {
            get {
                return ResourceManager.GetString("timerServiceCheckErrorText", resourceCulture);
            }
        }
        
        internal static string timerServiceCheckOkText {
            get {
                return ResourceManager.GetString("timerServiceCheckOkText", resourceCulture);
            }
        }
        
        internal static string timerServiceCheckQuestionText {
            get {
                return ResourceManager.GetString("timerServiceCheckQuestionText", resourceCulture);
            }
        }
        
        internal static string ufExtAppCatalogAdd {
            get {
                return ResourceManager.GetString("ufExtAppCatalogAdd", resourceCulture);
            }
        }
        
        internal static string ufExtAppCatalogRemove {
            get {
                return ResourceManager.GetString("ufExtAppCatalogRemove", resourceCulture);
            }
        }
        
        internal static string ufExtAppCatalogUpdate {
            get {
                return ResourceManager.GetString("ufExtAppCatalogUpdate", resourceCulture);
            }
        }
        
        internal static string uninstallDefaultTemplatesCommand1 {
            get {
                return ResourceManager.GetString("uninstallDefaultTemplatesCommand1", resourceCulture);
            }
        }
        
        internal static string uninstallError {
            get {
                return ResourceManager.GetString("uninstallError", resourceCulture);
            }
        }
        
        internal static string uninstallSubTitle {
            get {
                return ResourceManager.GetString("uninstallSubTitle", resourceCulture);
            }
        }
        
        internal static string uninstallSuccess {
            get {
                return ResourceManager.GetString("uninstallSuccess", resourceCulture);
            }
        }
        
        internal static string uninstallTitle {
            get {
                return ResourceManager.GetString("uninstallTitle", resourceCulture);
            }
        }
        
        internal static string unregisterVersionNumberCommand {
            get {
                return ResourceManager.GetString("unregisterVersionNumberCommand", resourceCulture);
            }
        }
        
        internal static string upgradeError {
            get {
                return ResourceManager.GetString("upgradeError", resourceCulture);
            }
        }
        
        internal static string upgradeSubTitle {
            get {
                return ResourceManager.GetString("upgradeSubTitle", resourceCulture);
            }
        }
        
        internal static string upgradeSuccess {
            get {
                return ResourceManager.GetString("upgradeSuccess", resourceCulture);
            }
        }
        
        internal static string upgradeTitle {
            get {
                return ResourceManager.GetString("upgradeTitle", resourceCulture);
            }
        }
        
        internal static string waitForCopyAppBinContent {
            get {
                return ResourceManager.GetString("waitForCopyAppBinContent", resourceCulture);
            }
        }
        
        internal static string waitForSiteCreation {
            get {
                return ResourceManager.GetString("waitForSiteCreation", resourceCulture);
            }
        }
        
        internal static string waitForSolutionDeployment {
            get {
                return ResourceManager.GetString("waitForSolutionDeployment", resourceCulture);
            }
        }
        
        internal static string waitForSolutionRetraction {
            get {
                return ResourceManager.GetString("waitForSolutionRetraction", resourceCulture);
            }
        }
        
        internal static string waitForSolutionUpgrade {
            get {
                return ResourceManager.GetString("waitForSolutionUpgrade", resourceCulture);
            }
        }
        
        internal static string warnCopyAppBinContentFailed {
            get {
                return ResourceManager.GetString("warnCopyAppBinContentFailed", resourceCulture);
            }
        }
        
        internal static string wssCheckErrorText {
            get {
                return ResourceManager.GetString("wssCheckErrorText", resourceCulture);
            }
        }
        
        internal static string wssCheckOkText {
            get {
                return ResourceManager.GetString("wssCheckOkText", resourceCulture);
            }
        }
        
        internal static string wssCheckQuestionText {
            get {
                return ResourceManager.GetString("wssCheckQuestionText", resourceCulture);
            }
        }
    }
}
