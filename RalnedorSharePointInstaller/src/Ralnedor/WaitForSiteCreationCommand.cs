/*
 * Checks whether the web at the configured URL has finished being created, without creating
 * anything itself. Execute returns true only once the web has the expected URL and title and holds
 * content. Rollback has nothing to undo.
 */
using System;
using Ralnedor.SharePointInstaller.Resources;
using Microsoft.SharePoint;

namespace Ralnedor.SharePointInstaller.Ralnedor
{
    internal class WaitForSiteCreationCommand : CreateSiteCommand
    {
        internal WaitForSiteCreationCommand(IProcessControl parent, SolutionDefinition solutionDefinition, string webUrl, string webTitle):base(parent, solutionDefinition, webUrl, webTitle, false, false)
        {
        }

        internal override string Description
        {
            get
            {
                return CommonUIStrings.waitForSiteCreation;
            }
        }

        protected internal override bool Execute()
        {
            using (SPSite site = new SPSite(WebUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    // The URL is compared ignoring case but the title must match exactly;
                    // Files.Count > 0 requires at least one file in the web's root folder.
                    if (web.Exists && web.Url.Equals(WebUrl, StringComparison.OrdinalIgnoreCase) && web.Title == WebTitle && web.Files.Count > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// No changes are made here, so rollback always reports success.
        /// </summary>
        protected internal override bool Rollback()
        {
            return true;
        }
    }
}
