using System.Collections.Generic;
using System.IO.Compression;
using Ralnedor.SharePointInstaller.Properties;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Newtonsoft.Json;

namespace Ralnedor.SharePointInstaller.Ralnedor {
    /// <summary>
    /// Adds the app: addPackage is true.
    /// </summary>
    internal class AddUltimateFormsExtAppCommand : AppCatalogCommand {
        internal AddUltimateFormsExtAppCommand(IProcessControl parent, IList<SPWebApplication> applications) :
            base(parent, true, applications) {
        }

        internal override string Description {
            get { return Resources.CommonUIStrings.ufExtAppCatalogAdd; }
        }
    }

    internal class RemoveUltimateFormsExtAppCommand : AppCatalogCommand {
        internal RemoveUltimateFormsExtAppCommand(IProcessControl parent, IList<SPWebApplication> applications) :
            base(parent, false, applications) {
        }

        internal override string Description {
            get { return Resources.CommonUIStrings.ufExtAppCatalogRemove; }
        }

        /// <summary>
        /// Does nothing on rollback and reports success.
        /// </summary>
        protected internal override bool Rollback() {
            Parent.Log.EnterMethod();
            return true;
        }
    }

    internal abstract class AppCatalogCommand : Command {
        private IList<SPWebApplication> applications;
        private bool addPackage = true;

        /// <summary>
        /// A null or empty list means every content web application in the farm at construction
        /// time.
        /// </summary>
        internal AppCatalogCommand(IProcessControl parent, bool addPackage, IList<SPWebApplication> webApps) : base(parent) {
            this.addPackage = addPackage;
            if (webApps != null && webApps.Count > 0) {
                applications = webApps;
            }
            else {
                applications = new List<SPWebApplication>();
                foreach (SPWebApplication app in SPWebService.ContentService.WebApplications) {
                    applications.Add(app);
                }
            }
        }

        internal override string Description {
            get { return string.Format("{0} the Ultimate Forms Extensions app", 
                addPackage ? "Adding" : "Removing"); }
        }

        protected internal override bool Execute() {
            Parent.Log.EnterMethod();
            try {
                Parent.Log.Info(
                    string.Format("***** {0} Ultimate Forms Extensions app *****",
                                  addPackage ? "Adding" : "Removing"));

                // A false result is passed back unchanged. An exception is only a warning and
                // reported as success, so a catalog failure never stops the command chain.
                bool result = IWAppManager.AddRemoveUfExtApp(addPackage, applications, Parent.Log);
                return result;
            }
            catch (System.Exception ex) {
                Parent.Log.Warn("Failure adding app to the catalog", ex);
                return true;
            }
        }

        /// <summary>
        /// Nothing is undone; the app added by Execute stays in the catalog.
        /// </summary>
        protected internal override bool Rollback() {
            Parent.Log.EnterMethod();
            try {
                return true;
            }
            catch (System.Exception ex) {
                Parent.Log.Warn("Failure adding app to the catalog", ex);
                return true;
            }
        }
    }
}
