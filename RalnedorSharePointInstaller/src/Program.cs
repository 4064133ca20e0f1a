using System;
using System.Windows.Forms;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Ralnedor.SharePointInstaller.Silent;

namespace Ralnedor.SharePointInstaller
{
    /// <summary>
    /// install.exe: the wizard (Install, or /upgrade, /repair, /uninstall), or
    /// /silent &lt;site collection URL&gt;... for the silent installation.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        internal static int Main(string[] args)
        {
            if (args.Length > 0 && args[0].Equals("/silent", StringComparison.OrdinalIgnoreCase))
                return RunSilent(args);

            InstallOperation operation = InstallOperation.Install;
            if (args.Length > 0)
                operation = (InstallOperation)Enum.Parse(typeof(InstallOperation), args[0].TrimStart('/', '-'), true);
            Application.EnableVisualStyles();
            Application.Run(CreateWizard(operation));
            return 0;
        }

        /// <summary>
        /// The wizard for the operation: the site target page when a site template is configured
        /// (install, upgrade and repair create the site from it under the chosen parent; uninstall
        /// removes it from the chosen site collection's gallery), then the progress page, which
        /// adds the completion page itself.
        /// </summary>
        internal static InstallerForm CreateWizard(InstallOperation operation)
        {
            foreach (SolutionDefinition solution in InstallConfiguration.Solutions)
            {
                solution.IsInstalled = SPFarm.Local.Solutions[solution.Id] != null;
                solution.Operation = operation;
            }
            InstallerForm form = new InstallerForm { Operation = operation };
            if (InstallConfiguration.Solutions.SiteTemplate != null)
                form.ContentControls.Add(new SiteTargetControl());
            form.ContentControls.Add(new InstallProcessControl());
            return form;
        }

        /// <summary>
        /// 1: completed, 2: error.
        /// </summary>
        private static int RunSilent(string[] args)
        {
            try
            {
                InstallOptions options = new InstallOptions();
                for (int i = 1; i < args.Length; i++)
                    options.SiteCollectionTargets.Add(new SPSite(args[i]));
                return new SilentInstaller().Execute(options);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 2;
            }
        }
    }
}
