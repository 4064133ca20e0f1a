/*
 * Adds a solution package to a site collection's template gallery and then creates a subweb from
 * it, away from the caller's thread. Execute starts InnerExecute on a new thread. InnerExecute
 * uploads the package through AddSiteTemplate, resolves the matching web template and passes it to
 * CreateSiteFromTemplate. Failures are logged and handed to the parent control's
 * HandleProcessError through Invoke. AddSiteTemplate first removes any gallery file with the
 * package's name, so Rollback, which calls it without upload, only removes the template.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.AccessControl;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Ralnedor.SharePointInstaller.Resources;

namespace Ralnedor.SharePointInstaller.Ralnedor {
    /// <summary>
    /// Creates a subsite using the wsp file as a template.
    /// </summary>
    internal partial class CreateSiteCommand : Command {
        protected string WebUrl { get; set; }
        protected string WebTitle { get; set; }
        bool InheritPermissions { get; set; }
        bool InheritNavigation { get; set; }

    	/// <summary>
    	/// Supplies the package path: its file name is the gallery key, and its name without
    	/// extension must match a template title.
    	/// </summary>
    	private SolutionDefinition solutionDefinition;
        internal CreateSiteCommand(IProcessControl parent, SolutionDefinition solutionDefinition, string webUrl, string webTitle, bool inheritPermissions, bool inheritNavigation):base(parent) {
            Parent.Log.EnterMethod(parent, solutionDefinition, webUrl, webTitle, inheritPermissions, inheritNavigation);
            this.solutionDefinition = solutionDefinition;
            WebUrl = webUrl;
            WebTitle = webTitle;
            InheritPermissions = inheritPermissions;
            InheritNavigation = inheritNavigation;
        }

        internal override string Description {
            get { return CommonUIStrings.createSite; }
        }

        /// <summary>
        /// Wraps HandleProcessError so it can be passed to Invoke, which runs it on the control's
        /// thread instead of the worker thread.
        /// </summary>
        private delegate void HandleExceptionDelegate(Exception ex);

        protected internal override bool Execute() {
            Parent.Log.EnterMethod();
            Parent.Log.Info(CommonUIStrings.logSiteCreate);
            // Execute returns true at once, so the caller moves on while the site is still being
            // created; later failures surface only through InnerExecute's catch.
            Thread siteCreatorThread = new Thread(InnerExecute);
            siteCreatorThread.Start();
            return true;
        }

        private void InnerExecute() {
            Parent.Log.EnterMethod();
            try {
                SPWebTemplate template = AddSiteTemplate(true);
                // AddSiteTemplate returns null when the uploaded template cannot be found, so that
                // case becomes an install error.
                if (template == null)
                    throw new Exception(CommonUIStrings.installError);
                CreateSiteFromTemplate(template);
                Parent.Log.Info(CommonUIStrings.finishedSiteCreate);
            }
            catch (Exception ex) {
                Parent.Log.Fatal(ex.Message, ex);
                (Parent as InstallProcessControl).
                    Invoke(new HandleExceptionDelegate((Parent as InstallProcessControl).HandleProcessError), new object[]{ex});
            }
        }

        private void CreateSiteFromTemplate(SPWebTemplate template) {
            Parent.Log.EnterMethod(template);
			using (SPSite site = new SPSite(WebUrl)) {
                //create new web
                using (SPWeb web = site.OpenWeb()) {

                    using (SPWeb newWeb = web.Webs.Add(
						WebUrl.Substring(WebUrl.LastIndexOf("/") + 1),
                    	WebTitle,
                    	"",
                    	1033,
                    	template,
                    	!InheritPermissions,
                        false)) {
                        
                        Parent.Log.Log("Web site {0} created" , newWeb.Url);
                        // With shared navigation the new web reuses the parent's top bar;
                        // otherwise it gets its own top bar with a link to itself placed first.
                        if (InheritNavigation) {
                          newWeb.Navigation.UseShared = true;
						  newWeb.Update();  
                        } else {
                        SPNavigationNode node = new SPNavigationNode(newWeb.Title, newWeb.ServerRelativeUrl);
						newWeb.Navigation.TopNavigationBar.AddAsFirst(node);
						newWeb.Update();
                        }
						// When the parent keeps its own top bar, a link to the new web is also
						// appended there so the web can be reached from the parent.
						if (!web.Navigation.UseShared) {
                        SPNavigationNode node = new SPNavigationNode(newWeb.Title, newWeb.ServerRelativeUrl);
						web.Navigation.TopNavigationBar.AddAsLast(node);
                        web.Update();

                        }
                    }
                }
            }        
        }

        /// <summary>
        /// Removes any gallery file with the package's file name. Only when upload is true does it
        /// add the package again and look up the template titled with the file name without
        /// extension, e.g. C:\pkg\Portal.wsp must yield one template titled Portal. Build major 12
        /// uses the web template gallery, other builds the solution gallery. Returns null when
        /// upload is false or the lookup fails.
        /// </summary>
        protected SPWebTemplate AddSiteTemplate(bool upload) {
            Parent.Log.EnterMethod(upload);
            //get path to wsp
            string fileName = solutionDefinition.File;

            //working in the context of site exists above
            using (SPSite site = new SPSite(WebUrl)) {
                //the storage library for site templates
                SPFolder folder = 
                    site.GetCatalog(SPFarm.Local.BuildVersion.Major == 12
                                        ? SPListTemplateType.WebTemplateCatalog
                                        : SPListTemplateType.SolutionCatalog).
                        RootFolder;


                //is the file added to Site Template Gallery
                if (folder.Files.OfType<SPFile>().Count(f => f.Name == Path.GetFileName(fileName)) > 0) {
                    //yes, needs to be deleted before adding a newer version
                    if (SPFarm.Local.BuildVersion.Major == 12) {
                        folder.Files[folder.Url + "/" + Path.GetFileName(fileName)].Delete();
                    } else {
                        CleanupTemplate(site, folder, fileName);
                    }
                    Parent.Log.Info(CommonUIStrings.finishedDeleteSiteTemplate);
                }

                //add site template to Site Template Gallery
                if (upload) {
                    if (SPFarm.Local.BuildVersion.Major == 12) {
                        folder.Files.Add(folder.Url + "/" + Path.GetFileName(fileName), File.ReadAllBytes(fileName));
                    } else {
                        AddTemplate(site, folder, fileName);
                    }
                    Parent.Log.Info(CommonUIStrings.finishedAddSiteTemplate);

                    //see if the new template is available for site creation
                    try {
                        using (SPWeb web = site.OpenWeb()) {
                            // Single throws unless exactly one LCID 1033 template has that title;
                            // the catch turns this into a logged error and null.
                            return web.GetAvailableWebTemplates(1033, true).OfType<SPWebTemplate>().Single(t =>
                                t.Title == Path.GetFileNameWithoutExtension(fileName));
                        }
                    } catch {
                        //the template is not available, roll back installation
                        Parent.Log.Error(CommonUIStrings.errorTemplateCannotBeUsed);
                        return null;
                    }
                }
                
                return null;
            }
        }
		
        /// <summary>
        /// Runs the same removal as Execute without re-uploading; the result is ignored and true is
        /// returned.
        /// </summary>
        protected internal override bool Rollback() {
            //exactly the same as Execute, only with no upload
            AddSiteTemplate(false);
            //nothing specific to be done here
            return true;
        }
    }
}
