/*
 * Reads the installer's settings through ConfigurationManager: plain appSettings values, on/off
 * flags, lists of feature guids, the job timeout and the two custom sections. Each property reads
 * the configuration again whenever it is accessed and caches nothing. FormatString puts the
 * solution title into resource texts.
 */
using System;
using System.Collections.Generic;
using System.Configuration;

namespace Ralnedor.SharePointInstaller
{
    /// <summary>
    /// The installer's settings from install.exe.config: appSettings, the solutions section and the
    /// post-create tasks section.
    /// </summary>
    internal static class InstallConfiguration
    {
        private static string Setting(string key)
        {
            // Null when the key is missing from appSettings.
            return ConfigurationManager.AppSettings[key];
        }

        private static bool Flag(string key)
        {
            bool value;
            // A missing or unparsable value counts as false; bool.TryParse ignores case, so "True"
            // and "true" both set the flag.
            return bool.TryParse(Setting(key), out value) && value;
        }

        /// <summary>
        /// Guids separated by ';' or ','; null when the setting is absent.
        /// </summary>
        private static List<Guid> Ids(string key)
        {
            string value = Setting(key);
            if (value == null)
                return null;
            List<Guid> ids = new List<Guid>();
            // Example: "a;b, c" splits into "a", "b" and " c", which are trimmed before parsing. A
            // value that is empty or holds only separators gives an empty list, not null. An entry
            // that is not a guid makes the Guid constructor throw FormatException.
            foreach (string id in value.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                ids.Add(new Guid(id.Trim()));
            return ids;
        }

        internal static TimeSpan JobTimeout
        {
            // Defaults to 15 minutes; the value uses TimeSpan's hh:mm:ss form.
            get { return TimeSpan.Parse(Setting("JobTimeout") ?? "00:15:00"); }
        }

        internal static SolutionDefinitionCollection Solutions
        {
            // Unlike Tasks, this has no null check, so the solutions section must be present and
            // of the solution section type.
            get { return ((SolutionDefinitionSection)ConfigurationManager.GetSection("SolutionsSection")).Solutions; }
        }

        internal static PostCreateTaskCollection Tasks
        {
            get
            {
                PostCreateTaskSection section = ConfigurationManager.GetSection("PostCreateTasksSection") as PostCreateTaskSection;
                // A missing section, or one of another type, gives null instead of throwing.
                return section == null ? null : section.Tasks;
            }
        }

        internal static bool ForceUninstall { get { return Flag("ForceUninstall"); } }

        internal static bool AllowServiceJobs { get { return Flag("AllowServiceJobs"); } }

        internal static bool RequireDeploymentToAllContentWebApplications { get { return Flag("RequireDeploymentToAllContentWebApplications"); } }

        internal static bool DefaultDeployToSRP { get { return Flag("DefaultDeployToSRP"); } }

        internal static List<Guid> FarmFeatureId { get { return Ids("FarmFeatureId"); } }

        internal static List<Guid> SiteFeatureId { get { return Ids("SiteCollectionFeatureId"); } }

        internal static List<Guid> WebApplicationFeatureId { get { return Ids("WebApplicationFeatureId"); } }

        internal static string ProductResourceFilesPrefix { get { return Setting("ProductResourceFilesPrefix"); } }

        internal static string SiteMapExtension { get { return Setting("SiteMapExtension"); } }

        /// <summary>
        /// Fills the {SolutionTitle} placeholder of a resource text.
        /// </summary>
        internal static string FormatString(string text)
        {
            // The SolutionTitle setting wins; without it, the default solution's Title is used.
            // Null text stays null.
            return text == null ? null : text.Replace("{SolutionTitle}", Setting("SolutionTitle") ?? Solutions.Default.Title);
        }
    }
}
