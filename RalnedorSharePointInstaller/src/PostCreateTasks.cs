/*
 * Maps PostCreateTasksSection in the configuration file to typed objects: the section holds a
 * Tasks collection whose elements are PostSiteCreateTask entries, each with a required task type
 * and optional attributes for lists, groups, permissions and alerts. InstallConfiguration.Tasks
 * reads the section.
 */
using System;
using System.Configuration;

namespace Ralnedor.SharePointInstaller
{
    /// <summary>
    /// The PostCreateTasksSection of install.exe.config: the tasks run on the web created from the
    /// site template.
    /// </summary>
    public class PostCreateTaskSection : ConfigurationSection
    {
        /// <summary>
        /// Binds the Tasks element of the section to the collection below.
        /// </summary>
        [ConfigurationProperty("Tasks")]
        public PostCreateTaskCollection Tasks
        {
            get { return (PostCreateTaskCollection)this["Tasks"]; }
        }
    }

    public class PostCreateTaskCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            // Each element of the collection is parsed as a PostSiteCreateTask.
            return new PostSiteCreateTask();
        }

        /// <summary>
        /// Every entry is kept, however alike.
        /// </summary>
        protected override Object GetElementKey(ConfigurationElement element)
        {
            // Each element object is its own key, so no two entries can share a key.
            return element;
        }
    }

    public class PostSiteCreateTask : ConfigurationElement
    {
        /// <summary>
        /// Required, so an entry without Type is rejected when the section is loaded; the value is
        /// converted to the TaskType enum.
        /// </summary>
        [ConfigurationProperty("Type", IsRequired = true)]
        public TaskType Type { get { return (TaskType)this["Type"]; } }

        [ConfigurationProperty("ListName")]
        public string ListName { get { return (string)this["ListName"]; } }

        [ConfigurationProperty("GroupName")]
        public string GroupName { get { return (string)this["GroupName"]; } }

        [ConfigurationProperty("GroupDesc")]
        public string GroupDesc { get { return (string)this["GroupDesc"]; } }

        [ConfigurationProperty("Permission")]
        public string Permission { get { return (string)this["Permission"]; } }

        [ConfigurationProperty("OldID")]
        public string OldID { get { return (string)this["OldID"]; } }

        [ConfigurationProperty("AlertFilePath")]
        public string AlertFilePath { get { return (string)this["AlertFilePath"]; } }
    }
}
