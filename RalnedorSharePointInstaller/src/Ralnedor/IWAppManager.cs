/*
 * Adds or removes one packaged app in the app catalogs of a set of web applications. The two
 * concrete commands differ only in the add or remove flag they pass to AppCatalogCommand, whose
 * Execute hands that flag and its target list to IWAppManager.AddRemoveUfExtApp. That helper reads
 * the app's identity from the manifest inside the embedded package, then, for each web application
 * with a catalog, deletes, skips, overwrites or uploads the package file. Items are matched by the
 * product ID field, and versions are compared through the version field that the helper itself
 * writes.
 */
using System.Collections.Generic;
using System.Linq;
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
        /// Rollback reports success without doing anything, so undoing a removal never re-adds the
        /// app.
        /// </summary>
        protected internal override bool Rollback() {
            Parent.Log.EnterMethod();
            return true;
        }
    }

    internal abstract class AppCatalogCommand : Command {
        private IList<SPWebApplication> applications;
        /// <summary>
        /// Every constructor call overwrites this initial value, so only the flag passed in
        /// matters.
        /// </summary>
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

    /// <summary>
    /// Adds the Ultimate Forms Extensions app (the embedded .app package) to, or removes it from,
    /// the app catalog of each web application.
    /// </summary>
    internal static class IWAppManager {
        internal const string AppCatalogLibrary = "Apps for SharePoint";
        internal const string ProductIdField = "AppProductID";
        internal const string VersionField = "AppVersion";

        internal static bool AddRemoveUfExtApp(bool addPackage, IList<SPWebApplication> applications, ILog log) {
            // The same bytes are read as a zip here for the manifest and are later uploaded
            // unchanged as the catalog file.
            byte[] package = Properties.Resources.Ralnedor_Ultimate_Forms_Extensions;
            string productId, version, title;
            using (var archive = new ZipArchive(new System.IO.MemoryStream(package))) {
                var manifest = new System.Xml.XmlDocument();
                // A package without AppManifest.xml makes GetEntry return null and Open throw;
                // Execute turns that exception into a warning and reports success.
                using (var stream = archive.GetEntry("AppManifest.xml").Open()) {
                    manifest.Load(stream);
                }
                // Only attributes on the manifest's root element are read.
                productId = manifest.DocumentElement.GetAttribute("ProductID");
                version = manifest.DocumentElement.GetAttribute("Version");
                title = manifest.DocumentElement.GetAttribute("Name");
            }
            // The upload name comes from the manifest Name, for example Name "Forms Ext" gives
            // "Forms Ext.app".
            string fileName = title + ".app";

            foreach (SPWebApplication application in applications) {
                // Looked up separately for each web application; those without a catalog library
                // are skipped, not treated as errors.
                SPList catalog = FindAppCatalog(application);
                if (catalog == null) {
                    log.Info(string.Format("Web application {0} has no app catalog, skipped", application.Name));
                    continue;
                }
                log.Info(JsonConvert.SerializeObject(new { App = title, ProductId = productId, Version = version, Catalog = catalog.ParentWeb.Url, Add = addPackage }));
                // Items are matched by product ID ignoring case, not by file name, and the first
                // match wins. An item whose field is not a string reads as null and never matches.
                SPListItem existing = catalog.Items.OfType<SPListItem>().FirstOrDefault(i => productId.Equals(i[ProductIdField] as string, System.StringComparison.OrdinalIgnoreCase));
                // Removal returns to the loop before the version check, so any matching item is
                // deleted regardless of its version.
                if (!addPackage) {
                    if (existing != null) {
                        existing.File.Delete();
                        log.Info("App removed from the catalog");
                    }
                    continue;
                }
                // A missing catalog version counts as 0.0. Comparison is numeric per component, so
                // catalog 1.0.2 against package 1.0.10 leads to an update, while an equal or
                // higher catalog version is left alone. A version string System.Version cannot
                // parse throws.
                if (existing != null && new System.Version(existing[VersionField] as string ?? "0.0") >= new System.Version(version)) {
                    log.Info(string.Format("App version {0} is already in the catalog", existing[VersionField]));
                    continue;
                }
                SPListItem item;
                if (existing != null) {
                    // The existing file's content is replaced in place, so its item and file name
                    // are kept.
                    existing.File.SaveBinary(package);
                    item = existing;
                    // The version field still holds the old value here because it is only set
                    // after this line.
                    log.Info(string.Format("App updated from version {0} to {1}", existing[VersionField], version));
                }
                else {
                    item = catalog.RootFolder.Files.Add(catalog.RootFolder.Url + "/" + fileName, package).Item;
                    log.Info("App added to the catalog");
                }
                // Written for both new and updated items so later runs can find the item by
                // product ID and compare versions.
                item[ProductIdField] = productId;
                item[VersionField] = version;
                item.Update();
            }
            // The only return value is true; failures surface as exceptions.
            return true;
        }

        /// <summary>
        /// The apps library of the web application's app catalog site, or null.
        /// </summary>
        private static SPList FindAppCatalog(SPWebApplication application) {
            // Site collections are checked in enumeration order, and the first root web holding a
            // list with the library title is used.
            foreach (SPSite site in application.Sites) {
                SPList list = site.RootWeb.Lists.TryGetList(AppCatalogLibrary);
                if (list != null) {
                    return list;
                }
            }
            return null;
        }
    }
}
