/*
 * Carries what the wizard pages collect (target web applications, target site collections and the
 * URL and title of the web to create) to the later steps.
 */
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Ralnedor.SharePointInstaller
{
    /// <summary>
    /// The targets and the new site chosen for the run.
    /// </summary>
    public class InstallOptions
    {
        /// <summary>
        /// The lists are created once and exposed only through getters, so callers fill or clear
        /// them but cannot replace them.
        /// </summary>
        private readonly List<SPWebApplication> webApplicationTargets = new List<SPWebApplication>();
        private readonly List<SPSite> siteCollectionTargets = new List<SPSite>();

        public IList<SPWebApplication> WebApplicationTargets
        {
            get { return webApplicationTargets; }
        }

        public IList<SPSite> SiteCollectionTargets
        {
            get { return siteCollectionTargets; }
        }

        public string WebUrl { get; set; }

        public string WebTitle { get; set; }
    }
}
