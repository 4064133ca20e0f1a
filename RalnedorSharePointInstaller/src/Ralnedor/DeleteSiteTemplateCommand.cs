/*
 * Removes a solution package from the template gallery of the site at a given URL. It does this by
 * reusing the site-creating command's gallery cleanup without upload.
 */
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.AccessControl;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace Ralnedor.SharePointInstaller.Ralnedor {
    /// <summary>
    /// Removes the site template from the site's template gallery.
    /// </summary>
    internal class DeleteSiteTemplateCommand : CreateSiteCommand {
        internal DeleteSiteTemplateCommand(IProcessControl parent, SolutionDefinition solutionDefinition, string webUrl) : 
            base(parent, solutionDefinition, webUrl, null, false, false) {
        }

        internal override string Description {
            get { return Resources.CommonUIStrings.deleteSiteTemplate; }
        }

        protected internal override bool Execute() {
            // With no URL there is no site to open, so the removal is skipped. Rollback's result
            // is ignored and true is always returned.
            if (string.IsNullOrEmpty(this.WebUrl)) {
                return true;
            }

            this.Rollback();
            return true;
        }
    }
}
