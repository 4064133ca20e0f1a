/*
 * Runs follow-up tasks against the SharePoint web at a given URL. Execute opens that web once,
 * then handles the tasks by type in a fixed order. It creates groups and grants them roles, then
 * rewrites permission settings stored as XML files in lists so that entries equal to a task's
 * OldID point at a group. It then sets the current user as owner of print templates and passes
 * alert definition files to an add-in assembly loaded from disk. The stored settings are
 * '#'-separated records of '|'-separated fields, parsed and rebuilt with the same delimiters.
 */
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using Ralnedor.SharePointInstaller.Resources;
using Ralnedor.SharePoint.V3.Fields;

namespace Ralnedor.SharePointInstaller.Ralnedor
{
    internal class PostSiteCreateCommand : Command
    {
        /// <summary>
        /// Mixed collection; Execute filters it by PostSiteCreateTask and TaskType, so entries of
        /// any other type are ignored.
        /// </summary>
        private PostCreateTaskCollection Tasks
        {
            get;
            set;
        }

        private string WebUrl
        {
            get;
            set;
        }
        public PostSiteCreateCommand(IProcessControl parent, PostCreateTaskCollection tasks, string webUrl)
            : base(parent)
        {
            Tasks = tasks;
            WebUrl = webUrl;
        }

        internal override string Description
        {
            get
            {
                return CommonUIStrings.descPostSiteCreateTask;
            }
        }

        /// <summary>
        /// Returns true on every path that completes, and an empty URL or task collection makes it
        /// a no-op. Groups are created first so the later permission rewrites can find them by name
        /// in web.SiteGroups.
        /// </summary>
        protected internal override bool Execute()
        {
            if (string.IsNullOrEmpty(WebUrl) || Tasks == null || Tasks.Count == 0)
            {
                return true;
            }

            // Site and web are disposed when these using blocks exit, so neither may be kept
            // beyond this method.
            using (SPSite site = new SPSite(WebUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    // create groups
                    CreateGroup(web, Tasks.OfType<PostSiteCreateTask>().Where(t => t.Type == TaskType.CreateGroup));

                    // Permission tasks are grouped by ListName so each list's settings file is
                    // loaded and saved once with all of its tasks; e.g. tasks for lists A, B, A
                    // give two calls, the one for A carrying two tasks.
                    var permissionTasks = Tasks.OfType<PostSiteCreateTask>().Where(t => t.Type == TaskType.UpdateSLPPermissions);
                    foreach (var list in permissionTasks.Select(t => t.ListName).Distinct())
                    {
                        UpdateSLPPermissions(web, permissionTasks.Where(t => t.ListName == list));
                    }

                    // perform an owner update for printable templates
                    ReownPrintTemplates(web, Tasks.OfType<PostSiteCreateTask>().Where(t => t.Type == TaskType.ReownPrintTemplates));

                    // create alerts
                    CreateAlerts(web, Tasks.OfType<PostSiteCreateTask>().Where(t => t.Type == TaskType.CreateAlerts));
                }
            }

            return true;
        }

        /// <summary>
        /// The add-in assembly is loaded only when there is at least one alert task; if the file is
        /// missing, a message is logged and every alert task is skipped.
        /// </summary>
        private void CreateAlerts(SPWeb web, IEnumerable<PostSiteCreateTask> tasks)
        {
            if (tasks == null || tasks.Count() == 0)
            {
                return;
            }

            // The add-in path is derived from the lowercased location of the entry assembly; e.g.
            // C:\Setup\Install.exe becomes c:\setup\Resources\Ralnedor.SAPAddin.dll.
            var assemblyFile = Assembly.GetEntryAssembly().Location.ToLower().Replace("install.exe", @"Resources\Ralnedor.SAPAddin.dll");

            if (File.Exists(assemblyFile))
            {
                Parent.Log.Info("Loading Smart Alert Pro plug-in from " + assemblyFile);
            }
            else
            {
                Parent.Log.Info("Could not find Smart Alert Pro plug-in at " + assemblyFile);
                return;
            }
            // CreateInstance returns null when the type is not in the assembly, and a null
            // instance fails the IProductAddin check below and goes to the else branch.
            var instance = Assembly.LoadFile(assemblyFile).CreateInstance("Ralnedor.SAPAddin.AlertWrapper");

            if (instance is IProductAddin)
            {
                IProductAddin addin = instance as IProductAddin;

                if (addin == null)
                {
                    Parent.Log.Info("Failed to initialize Smart Alert Pro plug-in");
                }

                foreach (PostSiteCreateTask task in tasks)
                {
                    // A relative alert file path is resolved against the process's current
                    // directory before it reaches the add-in.
                    string definition = Path.GetFullPath(task.AlertFilePath);

                    addin.Execute(web, definition);
                }
                Parent.Log.Info("Smart Alert Pro alerts generated");
            }
            else
            {
                
                Parent.Log.Info("Initialized plug-in is not in the correct format");
            }
        }

        /// <summary>
        /// Each task's list is loaded, edited and saved on its own, and a list without a print
        /// settings file is skipped. Every Template child of the root element gets an Owner
        /// attribute holding the current user's numeric ID, replacing any earlier value.
        /// </summary>
        private bool ReownPrintTemplates(SPWeb web, IEnumerable<PostSiteCreateTask> tasks)
        {
            foreach (PostSiteCreateTask task in tasks)
            {
                SPList list = web.Lists[task.ListName];
                XmlDocument doc = LoadPrintProperties(list);

                if (doc == null)
                {
                    Parent.Log.Info(string.Format("Smart Print Pro settings not found in list '{0}'", list.Title));
                    // Only this list is skipped; the remaining tasks still run.
                    continue;
                }

                XmlNodeList templates = doc.DocumentElement.SelectNodes("Template");

                for (int i = 0; i < templates.Count; i++)
                {
                    (templates[i] as XmlElement).SetAttribute("Owner", web.CurrentUser.ID.ToString());
                }

                SavePrintProperties(list, doc);
            }

            Parent.Log.Info(CommonUIStrings.logPostSiteCreateTaskCompleted);
            
            return true;
        }

        /// <summary>
        /// The caller groups tasks by ListName, so the set is never empty and every task names the
        /// same list, taken here from the first. All five handlers edit the same in-memory
        /// document, which is saved once at the end, so a list without a settings file is left
        /// untouched.
        /// </summary>
        private bool UpdateSLPPermissions(SPWeb web, IEnumerable<PostSiteCreateTask> tasks)
        {
            SPList list = web.Lists[tasks.First().ListName];
            XmlDocument doc = LoadListProperties(list);

            if (doc == null)
            {
                Parent.Log.Info(string.Format("Smart List Pro settings not found in list '{0}'", list.Title));
                return true;
            }

            HandleTabPermissions(doc, web, tasks);
            HandleColumnPermissions(doc, web, tasks);
            HandleValidationPermissions(doc, web, tasks);
            HandleDefaultPermissions(doc, web, tasks);
            HandleViewPermissions(doc, web, tasks);

            SaveListProperties(list, doc);

            Parent.Log.Info(CommonUIStrings.logPostSiteCreateTaskCompleted);

            return true;
        }

        /// <summary>
        /// Load and save share these two file names, one for the list settings and one for the
        /// print settings, so a change to one side must be made to the other.
        /// </summary>
        private void SaveListProperties(SPList list, XmlDocument doc)
        {
            SaveListProperties(list, doc, "RalnedorPropertiesDefinitions");
        }

        private void SavePrintProperties(SPList list, XmlDocument doc)
        {
            SaveListProperties(list, doc, "RalnedorSmartPrintPro");
        }

        /// <summary>
        /// Writes OuterXml as UTF-8 bytes to the path LoadListProperties reads: the Forms folder
        /// for document libraries, the root folder for other lists. If the two paths differed, the
        /// edits would be saved where they are never read.
        /// </summary>
        private void SaveListProperties(SPList list, XmlDocument doc, string fileName)
        {
            string folderUrl = null;

            if (list is SPDocumentLibrary)
            {
                folderUrl = list.RootFolder.Url + "/Forms";
            }
            else
            {
                folderUrl = list.RootFolder.Url;
            }

            list.ParentWeb.GetFile(folderUrl + string.Format(@"/{0}.xml", fileName)).SaveBinary(Encoding.UTF8.GetBytes(doc.OuterXml));
        }

        private void HandleColumnPermissions(XmlDocument doc, SPWeb web, IEnumerable<PostSiteCreateTask> tasks)
        {
            HandleGenericPermission(doc, web, "IWFieldsPermissionsSettings", 3, tasks);
        }

        private void HandleValidationPermissions(XmlDocument doc, SPWeb web, IEnumerable<PostSiteCreateTask> tasks)
        {
            HandleGenericPermission(doc, web, "IWFieldsValidationsSettings", 4, tasks);
        }

        private void HandleDefaultPermissions(XmlDocument doc, SPWeb web, IEnumerable<PostSiteCreateTask> tasks)
        {
            HandleGenericPermission(doc, web, "IWFieldsDefaultsSettings", 1, tasks);
        }

        /// <summary>
        /// View records use field 1 for a comma list of account$suffix pairs, and only the part
        /// before the first '$' is compared with each OldID. E.g. 'v1|OLD$x,u2$y', with a task
        /// whose OldID is OLD and whose group has ID 12, becomes 'v1|g:12$x,u2$y'. Records with
        /// only one field are kept as they are.
        /// </summary>
        private void HandleViewPermissions(XmlDocument doc, SPWeb web, IEnumerable<PostSiteCreateTask> tasks)
        {
            XmlNode node = doc.DocumentElement.SelectSingleNode("IWFieldsViewsSettings");

            if (node == null)
            {
                return;
            }

            string[] data = node.InnerText.Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries);

            for (int j = 0; j < data.Length; j++)
            {
                string[] fields = data[j].Split(new char[] { '|' });
                if (fields.Length > 1)
                {
                    string[] accounts = fields[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);


                    for (int i = 0; i < accounts.Length; i++)
                    {
                        string account = accounts[i].Split(new char[] { '$' })[0];

                        foreach (var task in tasks)
                        {
                            if (account == task.OldID)
                            {
                                var group = web.SiteGroups[task.GroupName];
                                account = "g:" + group.ID.ToString();
                                accounts[i] = account + "$" + accounts[i].Split(new char[] { '$' })[1];
                            }
                        }
                    }

                    fields[1] = String.Join(",", accounts);
                    data[j] = String.Join("|", fields);
                }
            }

            node.InnerText = String.Join("#", data);
        }

        /// <summary>
        /// Within each '#'-separated record, the '|'-separated field at index is replaced by 'g:'
        /// plus the group ID when it equals a task's OldID. Callers pass 3 for column, 4 for
        /// validation and 1 for default settings. E.g. with index 3, 'a|b|c|OLD|d' becomes
        /// 'a|b|c|g:12|d' for a group with ID 12. A missing node leaves the document unchanged, and
        /// empty records between '#' signs are dropped when the text is rebuilt.
        /// </summary>
        private void HandleGenericPermission(XmlDocument doc, SPWeb web, string nodeName, int index, IEnumerable<PostSiteCreateTask> tasks)
        {
            XmlNode node = doc.DocumentElement.SelectSingleNode(nodeName);

            if (node == null)
            {
                return;
            }

            string[] data = node.InnerText.Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries);

            for (int j = 0; j < data.Length; j++)
            {
                string[] fields = data[j].Split(new char[] { '|' });
                string group = fields[index];

                foreach (var task in tasks)
                {
                    if (group == task.OldID)
                    {
                        var g = web.SiteGroups[task.GroupName];
                        group = "g:" + g.ID.ToString();
                    }
                }

                fields[index] = group;
                data[j] = String.Join("|", fields);
            }

            node.InnerText = String.Join("#", data);
        }

        /// <summary>
        /// Tab records hold their entries in field 1, comma separated. Plain entries are kept as
        /// is; only the two prefixed kinds carry an encoded account list, which is decoded,
        /// rewritten and encoded again.
        /// </summary>
        private void HandleTabPermissions(XmlDocument doc, SPWeb web, IEnumerable<PostSiteCreateTask> tasks)
        {
            XmlNode node = doc.DocumentElement.SelectSingleNode("IWFieldsTabsSettings");

            if (node == null)
            {
                return;
            }

            string[] data = node.InnerText.Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries);

            for (int j = 0; j < data.Length; j++)
            {
                string tab = data[j];
                string[] fields = tab.Split(new char[] { '|' });
                string[] entries = fields[1].Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                if (IsSystemTab(tab)) // do not update system tabs
                {
                    continue;
                }

                for (int i = 0; i < entries.Length; i++)
                {
                    string username = entries[i];
                    // A default entry is the prefix followed by Base64 of UTF-8 text listing users
                    // separated by ';'; e.g. prefix+Base64('OLD;u2') becomes
                    // prefix+Base64('g:12;u2'). Empty items are dropped when the list is rejoined.
                    if (username.StartsWith("__IWTabDefault")) // user defaults logins
                    {
                        List<string> users = ConvertFromBase64(username.Remove(0, "__IWTabDefault".Length)).Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries).ToList();

                        for (int k = 0; k < users.Count; k++)
                        {
                            foreach (var task in tasks)
                            {
                                if (users[k] == task.OldID)
                                {
                                    var group = web.SiteGroups[task.GroupName];
                                    users[k] = "g:" + group.ID.ToString();
                                }
                            }
                        }

                        entries[i] = "__IWTabDefault" + ConvertToBase64(string.Join(";", users.ToArray()));
                    }

                    // A permission entry is the prefix followed by Base64 of rule records; if the
                    // records yield no definitions, the entry is left as it was.
                    if (username.StartsWith("__IWTabPermissions")) // user permissions logins
                    {
                        Dictionary<string, FieldDefinition> permissions = ConvertStringDefinitions(ConvertFromBase64(username.Remove(0, "__IWTabPermissions".Length)));

                        if (permissions.Count > 0)
                        {
                            foreach (PermissionRule rule in permissions.Values.First().Rules)
                            {
                                foreach (var task in tasks)
                                {
                                    if (rule.AccountName == task.OldID)
                                    {
                                        var group = web.SiteGroups[task.GroupName];
                                        rule.AccountName = "g:" + group.ID.ToString();
                                    }
                                }
                            }

                            entries[i] = "__IWTabPermissions" + ConvertToBase64(ConvertToString(permissions));
                        }
                    }
                }

                // The tab is split again from its original text so every field other than field 1
                // keeps its exact value.
                fields = tab.Split(new char[] { '|' });
                fields[1] = String.Join(",", entries);

                data[j] = String.Join("|", fields);
            }

            node.InnerText = String.Join("#", data);
        }
        /// <summary>
        /// HandleTabPermissions skips tab records that begin with this marker, so their entries are
        /// never rewritten.
        /// </summary>
        internal static bool IsSystemTab(string tabName)
        {
            return tabName.StartsWith("<<IWTB:");
        }
        /// <summary>
        /// Appends each item followed by the delimiter, then trims trailing delimiters; e.g.
        /// ['a','b'] builds 'a,b,' and returns 'a,b', and an empty list returns an empty string.
        /// </summary>
        private static string ConvertToString(List<string> array, char delimiter)
        {
            StringBuilder sb = new StringBuilder();

            foreach (string item in array)
            {
                sb.Append(item);
                sb.Append(delimiter);
            }

            return sb.ToString().TrimEnd(new char[] { delimiter });
        }

        private static string ConvertToString(List<string> array)
        {
            return ConvertToString(array, ',');
        }

        /// <summary>
        /// Writes the nine rule fields in this fixed order, joining Screens with commas and ending
        /// the record with '#', the separator ConvertStringDefinitions splits on.
        /// </summary>
        private static string ConvertToString(PermissionRule rule)
        {
            return String.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}#",
     rule.FieldInternalName,
     rule.PermissionLevel,
     ConvertToString(rule.Screens),
     rule.AccountName,
     rule.Conditions,
     rule.UserBelongs,
     rule.UniqueID,
     rule.UserFieldName,
     rule.UserLookupFieldName);
        }

        /// <summary>
        /// Splits the text on '#', parses each record with PermissionRule.Deserialize and groups
        /// the rules by FieldInternalName in input order; an empty input gives an empty dictionary.
        /// E.g. records for fields A, B, A give two definitions, with A holding two rules.
        /// </summary>
        private static Dictionary<string, FieldDefinition> ConvertStringDefinitions(string values)
        {
            Dictionary<string, FieldDefinition> output = new Dictionary<string, FieldDefinition>();

            string[] data = values.Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string field in data)
            {
                PermissionRule payload = ConvertSingleDefinition(field);

                if (!output.ContainsKey(payload.FieldInternalName))
                {
                    output.Add(payload.FieldInternalName,
                        new FieldDefinition()
                        {
                            InternalName = payload.FieldInternalName,
                            Rules = new List<PermissionRule>()
                        });
                }

                output[payload.FieldInternalName].Rules.Add(payload);
            }

            return output;
        }

        private static PermissionRule ConvertSingleDefinition(string field)
        {
            return PermissionRule.Deserialize(field);
        }

        /// <summary>
        /// Concatenates the record of every rule in every definition; a null dictionary yields an
        /// empty string.
        /// </summary>
        internal static string ConvertToString(Dictionary<string, FieldDefinition> data)
        {
            if (data == null)
                return string.Empty;

            StringBuilder sb = new StringBuilder();

            foreach (string fieldInternalName in data.Keys)
            {
                foreach (PermissionRule rule in data[fieldInternalName].Rules)
                {
                    sb.Append(ConvertToString(rule));
                }
            }

            return sb.ToString();
        }

        private static string ConvertToBase64(string input) // string->base64
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(input));
        }
        /// <summary>
        /// Input that is not valid Base64 is returned unchanged instead of throwing, so an entry
        /// that cannot be decoded passes through as its raw text.
        /// </summary>
        private static string ConvertFromBase64(string input) // base64->string
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(input));
            }
            catch
            {
                return input;
            }
        }

        private static XmlDocument LoadListProperties(SPList list)
        {
            return LoadListProperties(list, "RalnedorPropertiesDefinitions");
        }

        private static XmlDocument LoadPrintProperties(SPList list)
        {
            return LoadListProperties(list, "RalnedorSmartPrintPro");
        }

        /// <summary>
        /// Any failure to open or parse the file returns null, which the callers log as settings
        /// not found for that list. XmlResolver is null, so Load resolves no external references in
        /// the file.
        /// </summary>
        private static XmlDocument LoadListProperties(SPList list, string fileName)
        {
            string folderUrl = null;

            if (list is SPDocumentLibrary)
            {
                folderUrl = list.RootFolder.Url + "/Forms";
            }
            else
            {
                folderUrl = list.RootFolder.Url;
            }

            try
            {
                using (var stream = list.ParentWeb.GetFile(folderUrl + string.Format(@"/{0}.xml", fileName)).OpenBinaryStream())
                {
                    XmlDocument xml = new XmlDocument();
                    xml.XmlResolver = null;
                    xml.Load(stream);
                    return xml;
                }
            }
            catch
            {
                // the file does not exist
                return null;
            }
        }

        /// <summary>
        /// For each task, the group is found by name ignoring case, or created with the current
        /// user as owner. It is then granted a role on the web, and the current user is added as a
        /// member if not already one. When run again for an existing group, that group is reused
        /// instead of a second one being added.
        /// </summary>
        private bool CreateGroup(SPWeb web, IEnumerable<PostSiteCreateTask> tasks)
        {
            foreach (var task in tasks)
            {
                SPGroup group = web.SiteGroups.OfType<SPGroup>().SingleOrDefault(g => g.Name.Equals(task.GroupName, StringComparison.OrdinalIgnoreCase));
                if (group == null)
                {
                    // The null argument adds the group with no default user; Add returns nothing,
                    // so the group is then fetched by name.
                    web.SiteGroups.Add(task.GroupName, web.CurrentUser, null, task.GroupDesc);
                    group = web.SiteGroups[task.GroupName];
                    if (string.IsNullOrEmpty(group.Description))
                    {
                        group.Description = task.GroupDesc;
                    }
                }

                SPRoleAssignment roleAssignment = new SPRoleAssignment(group);
                SPRoleType roleType = SPRoleType.Contributor;
                // The text must be the name of an SPRoleType member, e.g. 'Reader' grants Reader;
                // an empty value keeps Contributor, and an unknown name makes Enum.Parse throw.
                if (!string.IsNullOrEmpty(task.Permission))
                {
                    roleType = (SPRoleType)Enum.Parse(typeof(SPRoleType), task.Permission);
                }

                roleAssignment.RoleDefinitionBindings.Add(web.RoleDefinitions.GetByType(roleType));
                web.RoleAssignments.Add(roleAssignment);
                web.Update();

                // Membership is checked first so the current user is added to the group only once.
                if (!group.ContainsCurrentUser)
                {
                    group.AddUser(web.CurrentUser);
                }

                group.Update();

                Parent.Log.Info(CommonUIStrings.logPostSiteCreateTaskCompleted);
            }

            return true;
        }
    }
}
