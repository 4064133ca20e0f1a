/*
 * Wizard page where the user picks a web application, a parent site within it, and a title and URL
 * name for the new site; Close then hands these choices to InstallOptions. Loading fills the web
 * application list. Selecting an entry clears the tree and starts a worker thread, which reads the
 * site hierarchy and marshals the finished nodes back to the UI thread with Invoke. Every change
 * of selection or text reruns SetEnableNext, which enables Next only for a legal, unused URL name
 * under the selected parent. Tree node tags hold web URLs, which Close and SetEnableNext open as
 * SPSite objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;

namespace Ralnedor.SharePointInstaller
{
    public partial class SiteTargetControl : InstallerControl
    {
        public SiteTargetControl()
        {
            InitializeComponent();
            Load += new EventHandler(Control_Load);
        }

        void Control_Load(object sender, EventArgs e)
        {
            // Selecting the first entry in ConfigureWebApplicationList raises
            // SelectedIndexChanged, so the site tree starts loading before the defaults below are
            // filled in.
            ConfigureWebApplicationList();

            txtTitle.Text = InstallConfiguration.Solutions.SiteTemplate.SiteName;
            txtUrl.Text = InstallConfiguration.Solutions.SiteTemplate.SiteURL;
        }

        protected internal override void Close(InstallOptions options)
        {
            // Without a selected parent there is nothing to record, and the options are left
            // unchanged.
            if (tvParent.SelectedNode == null) 
                return;

            using (SPSite site = new SPSite(tvParent.SelectedNode.Tag.ToString()))
            {
                options.SiteCollectionTargets.Add(site);

                // When deployment to all content web applications is not required, only the web
                // application holding the selected site becomes a target.
                if (!InstallConfiguration.RequireDeploymentToAllContentWebApplications)
                    options.WebApplicationTargets.Add(site.WebApplication);
            }

            if (InstallConfiguration.RequireDeploymentToAllContentWebApplications)
                // make sure we have the solution deployed to all web applications
                foreach (SPWebApplication webApp in SPWebService.ContentService.WebApplications)
                    options.WebApplicationTargets.Add(webApp);

            options.WebTitle = txtTitle.Text;
            options.WebUrl = 
                    tvParent.SelectedNode.Tag.ToString() + "/" + txtUrl.Text.Trim();
        }

        /// <summary>
        /// Wraps a web application so the combo box can show it through ToString and hand it back
        /// to the tree loader.
        /// </summary>
        class WebApplicationInfo
        {
            readonly SPWebApplication application;

            internal WebApplicationInfo(SPWebApplication application)
            {
                this.application = application;
            }

            internal SPWebApplication Application
            {
                get
                {
                    return application;
                }
            }

            public bool IsSRP
            {
                get
                {
                    return application.Properties.ContainsKey("Microsoft.Office.Server.SharedResourceProvider");
                }
            }

            /// <summary>
            /// Shows the default zone URL followed by the first label that applies, checked in this
            /// order: Central Administration, Shared Resource Provider, DisplayName, then Name.
            /// With DisplayName "Portal", the text is the URL, five spaces and "(Portal)".
            /// </summary>
            public override string ToString()
            {
                string info = application.GetResponseUri(SPUrlZone.Default).ToString();

                if (application.IsAdministrationWebApplication)
                {
                    info += "     (Central Administration)";
                }
                else if (IsSRP)
                {
                    info += "     (Shared Resource Provider)";
                }
                else if (!string.IsNullOrEmpty(application.DisplayName))
                {
                    info += "     (" + application.DisplayName + ")";
                }
                else if (!string.IsNullOrEmpty(application.Name))
                {
                    info += "     (" + application.Name + ")";
                }

                return info;
            }
        }

        private void ConfigureWebApplicationList()
        {
            bool defaultDeployToSRP = InstallConfiguration.DefaultDeployToSRP;

            foreach (SPWebApplication webApplication in SPWebService.ContentService.WebApplications)
            {
                WebApplicationInfo webInfo = new WebApplicationInfo(webApplication);
                cbWebApp.Items.Add(webInfo);
            }
            
            // Setting the index fires cbWebApp_SelectedIndexChanged, which starts the first tree
            // load.
            cbWebApp.SelectedIndex = 0;
        }

        private void cbWebApp_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Next stays disabled while the tree is rebuilt, and the worker re-evaluates it when
            // it finishes.
            Form.UseWaitCursor = true;
            tvParent.Nodes.Clear();
            Form.NextButton.Enabled = false;

            WebApplicationInfo webInfo = cbWebApp.SelectedItem as WebApplicationInfo;
            
            System.Threading.Thread worker = 
                new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(PopulateSites));
            worker.Start(webInfo);
        }

        private void PopulateSites(object webInfoObj)
        {
            WebApplicationInfo webInfo = (WebApplicationInfo)webInfoObj;

            List<TreeNode> nodes = new List<TreeNode>();
            // Runs off the UI thread. Each site collection is disposed after use, and only those
            // whose root web grants the current user ManageSubwebs appear in the tree.
            foreach (SPSite site in webInfo.Application.Sites)
            using (site)
            {
                if (site.RootWeb.DoesUserHavePermissions(SPBasePermissions.ManageSubwebs))
                {
                    nodes.Add(GetSiteNodes(site));
                }
            }

            // Controls may only be changed on the thread that created them, so both the node
            // update and the Next check are marshalled with Invoke.
            tvParent.Invoke(new SetNodesDelegate(SetTreeNodes), nodes, webInfo);
            tvParent.Invoke(new Action(SetEnableNext));
        }

        private delegate void SetNodesDelegate(List<TreeNode> nodes, WebApplicationInfo webInfo);

        private void SetTreeNodes(List<TreeNode> nodes, WebApplicationInfo webInfo)
        {
            // The nodes of a web application that is no longer selected are dropped.
            if (cbWebApp.SelectedItem != webInfo)
                return;
            tvParent.Nodes.AddRange(nodes.ToArray());
            Form.UseWaitCursor = false;
        }

        private TreeNode GetSiteNodes(SPSite site)
        {
            using (SPWeb web = site.RootWeb)
            {
                TreeNode node = new TreeNode(string.Format("{0} [{1}]",
                    web.Title, web.Url));
                // The tag keeps the web URL that later becomes the SPSite address in Close and
                // SetEnableNext.
                node.Tag = web.Url;
                FillSubsites(node, web);
                return node;
            }
        }

        private void FillSubsites(TreeNode node, SPWeb web)
        {
            // Depth-first walk. A subweb without ManageSubwebs is left out together with its whole
            // subtree, because the recursion only continues through permitted webs.
            foreach (SPWeb child in web.Webs)
            using (child)
            {
                if (child.DoesUserHavePermissions(SPBasePermissions.ManageSubwebs))
                {
                    TreeNode childNode = new TreeNode(string.Format("{0} [{1}]",
                        child.Title, child.Url));
                    childNode.Tag = child.Url;
                    node.Nodes.Add(childNode);
                    FillSubsites(childNode, child);
                }
            }
        }

        private void tvParent_AfterSelect(object sender, TreeViewEventArgs e)
        {
            SetEnableNext();
        }

        private void SetEnableNext()
        {
            bool enableNext =
                tvParent.SelectedNode != null &&
                !string.IsNullOrEmpty(txtTitle.Text.Trim()) &&
                !string.IsNullOrEmpty(txtUrl.Text.Trim());

            if (enableNext)
            {
                string urlName = txtUrl.Text.Trim();

                // Check letters in the URL
                foreach (char ch in urlName)
                {
                    // The first character that SPEncode rejects shows an error and disables Next.
                    // Because this runs on every text change, the error returns on each edit while
                    // that character remains.
                    if (!SPEncode.IsLegalCharInUrl(ch))
                    {
                        MessageBox.Show(string.Format("URL contains illegal character '{0}'", ch), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Form.NextButton.Enabled = false;
                        return;
                    }
                }

                using (SPSite spSite = new SPSite(tvParent.SelectedNode.Tag.ToString()))
                {
                    using (SPWeb spWeb = spSite.OpenWeb())
                    {
                        foreach (SPWeb web in spWeb.Webs)
                        using (web)
                        {
                            // Only direct subwebs of the opened parent are compared, by exact
                            // string equality with the parent's Url plus "/" and the trimmed name.
                            if (web.Url == spWeb.Url + "/" + txtUrl.Text.Trim())
                            {
                                enableNext = false;
                                MessageBox.Show("Site already exists at the specified URL", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                break;
                            }
                        }
                    }
                }
            }

            Form.NextButton.Enabled = enableNext;
        }

        private void txtTitle_TextChanged(object sender, EventArgs e)
        {
            SetEnableNext();
        }

        private void txtUrl_TextChanged(object sender, EventArgs e)
        {
            SetEnableNext();
        }
    }
}
