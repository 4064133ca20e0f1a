using System.IO;
using System.Linq;
using Microsoft.SharePoint;

namespace Ralnedor.SharePointInstaller.Ralnedor {
    /// <summary>
    /// The site template package in the site collection's solution gallery (build 14 and later).
    /// </summary>
    internal partial class CreateSiteCommand {
        /// <summary>
        /// Deactivates the package and removes it from the gallery.
        /// </summary>
        private void CleanupTemplate(SPSite site, SPFolder folder, string fileName) {
            Parent.Log.EnterMethod(fileName);
            string name = Path.GetFileName(fileName);
            SPUserSolution solution = site.Solutions.OfType<SPUserSolution>().FirstOrDefault(s => s.Name == name);
            if (solution != null) {
                site.Solutions.Remove(solution);
            }
            folder.Files[folder.Url + "/" + name].Delete();
        }

        /// <summary>
        /// Uploads the package to the gallery and activates it, which makes its web template available.
        /// </summary>
        private void AddTemplate(SPSite site, SPFolder folder, string fileName) {
            Parent.Log.EnterMethod(fileName);
            SPFile file = folder.Files.Add(folder.Url + "/" + Path.GetFileName(fileName), File.ReadAllBytes(fileName));
            site.Solutions.Add(file.Item.ID);
        }
    }
}
