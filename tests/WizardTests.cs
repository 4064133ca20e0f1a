/*
 * Tests run the installer wizard through InstallerHost, which exposes a folder, a farm document
 * and a config path. RunWizard takes command-line arguments and a sequence of scripted user
 * actions, and returns strings that tests index as the operation message, the overall outcome and
 * the detail text. InstalledWizard runs one full install that every test in WizardInstallTests
 * shares through IClassFixture. Those tests only read its farm; the uninstall test first saves
 * that farm into a second host so the shared fixture is left unchanged. WizardOperationTests build
 * a new host for each test, sometimes running a silent install or editing the farm or config
 * before the wizard.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace Ralnedor.Tests
{
    /// <summary>One wizard install with the site template under http://intranet, as a user clicks it.</summary>
    public class InstalledWizard : IDisposable
    {
        public readonly InstallerHost Host = new InstallerHost();
        /// <summary>
        /// These are the wizard's result strings, read by several tests.
        /// </summary>
        public readonly string[] Result;

        public InstalledWizard()
        {
            // xdg-open found first on PATH: notes the path the log link hands it.
            string opener = Path.Combine(Host.Folder, "xdg-open");
            // The script writes its first argument to a file named after itself plus .txt, so
            // xdg-open.txt in Host.Folder records the path the log link passes.
            File.WriteAllText(opener, "#!/bin/sh\necho \"$1\" > \"$0.txt\"\n");
            // The script needs execute permission, and WaitForExit makes sure chmod has finished
            // before the wizard can launch it.
            System.Diagnostics.Process.Start("chmod", "+x \"" + opener + "\"").WaitForExit();
            // The folder goes first on PATH, using the Unix ':' separator, so this script is found
            // before any system opener; the change lasts for the rest of the process.
            Environment.SetEnvironmentVariable("PATH", Host.Folder + ":" + Environment.GetEnvironmentVariable("PATH"));
            // With no arguments the wizard installs. The steps select the root web, advance, click
            // the log link and finish.
            Result = Host.RunWizard(new string[0], "select http://intranet", "next", "log", "done");
        }

        public XElement Farm { get { return Host.Farm.Root; } }

        public XElement Web(string url)
        {
            // SingleOrDefault gives null when no Web has that Url and throws if two have it.
            return Farm.Descendants("Web").SingleOrDefault(w => (string)w.Attribute("Url") == url);
        }

        public void Dispose() { Host.Dispose(); }
    }

    public class WizardInstallTests : IClassFixture<InstalledWizard>
    {
        readonly InstalledWizard installed;

        public WizardInstallTests(InstalledWizard installed) { this.installed = installed; }

        static string FileText(XElement list, string url)
        {
            // Single throws unless exactly one File has that Url; the file's content is its
            // element text.
            return list.Elements("File").Single(f => (string)f.Attribute("Url") == url).Value;
        }

        [Fact]
        public void InstallRunsTheChainToTheCompletionPage()
        {
            Assert.Equal("The operation finished successfully.", installed.Result[0]);
            Assert.Equal("The installation finished successfully.", installed.Result[1]);
            XElement product = installed.Farm.Descendants("Solution").Single(s => (string)s.Attribute("Name") == "ralnedorproduct.wsp");
            Assert.Equal("true", (string)product.Attribute("Deployed"));
            // Exactly three features are activated, the product solution stays deployed and no
            // team-site solution remains.
            Assert.Equal(3, installed.Farm.Descendants("Feature").Count());
            Assert.DoesNotContain(installed.Farm.Descendants("Solution"), s => (string)s.Attribute("Name") == "ralnedorteamsite.wsp");
        }

        [Fact]
        public void LogLinkHandsTheLogToTheDesktopOpener()
        {
            // Trim drops the newline that echo appends.
            Assert.Equal(Path.Combine(installed.Host.Folder, "setup.log"), File.ReadAllText(Path.Combine(installed.Host.Folder, "xdg-open.txt")).Trim());
        }

        [Fact]
        public void SiteIsCreatedFromTheTemplateInTheSolutionGallery()
        {
            XElement team = installed.Web("http://intranet/team");
            Assert.Equal("Team Site", (string)team.Attribute("Title"));
            Assert.Equal("true", (string)team.Attribute("UniquePermissions"));
            Assert.Equal("/team", (string)team.Element("TopNavigationBar").Element("NavigationNode").Attribute("Url"));
            // Both the new web and the root web get a first top navigation node pointing to /team.
            Assert.Equal("/team", (string)installed.Web("http://intranet").Element("TopNavigationBar").Element("NavigationNode").Attribute("Url"));
            XElement gallery = installed.Web("http://intranet").Elements("List").Single(l => (string)l.Attribute("Title") == "Solution Gallery");
            Assert.Equal("true", (string)gallery.Element("Item").Attribute("Activated"));
        }

        [Fact]
        public void PostCreateTasksCreateGroupsRemapSettingsReownTemplatesAndAddAlerts()
        {
            // The root web's parent element is the site, and the groups are stored there.
            XElement site = installed.Web("http://intranet").Parent;
            XElement members = site.Elements("Group").Single(g => (string)g.Attribute("Name") == "Team Members");
            XElement reviewers = site.Elements("Group").Single(g => (string)g.Attribute("Name") == "Team Reviewers");
            Assert.Equal("CONTOSO\\installer", (string)members.Element("Member").Attribute("Login"));
            XElement team = installed.Web("http://intranet/team");
            Assert.Equal("Contribute", (string)team.Elements("RoleAssignment").Single(a => (string)a.Attribute("Name") == "Team Members").Element("Role").Attribute("Name"));
            Assert.Equal("Read", (string)team.Elements("RoleAssignment").Single(a => (string)a.Attribute("Name") == "Team Reviewers").Element("Role").Attribute("Name"));

            XElement tasks = team.Elements("List").Single(l => (string)l.Attribute("Title") == "Tasks");
            XElement settings = XElement.Parse(FileText(tasks, "RalnedorPropertiesDefinitions.xml"));
            // Settings refer to groups as "g:" followed by the group Id. In the strings below, #
            // separates fields and | separates the parts of a field.
            string m = "g:" + (string)members.Attribute("Id"), r = "g:" + (string)reviewers.Attribute("Id");
            Assert.Equal("Title|Edit|New|" + m + "#Status|Read|Display|" + r, (string)settings.Element("IWFieldsPermissionsSettings"));
            Assert.Equal("Title|required|New|msg|" + m + "#Status|range|Edit|msg|" + r, (string)settings.Element("IWFieldsValidationsSettings"));
            Assert.Equal("Status|" + m + "|Open", (string)settings.Element("IWFieldsDefaultsSettings"));
            Assert.Equal("Title|" + m + "$1," + r + "$2|x#Status|" + m + "$3|y", (string)settings.Element("IWFieldsViewsSettings"));
            string[] tabs = ((string)settings.Element("IWFieldsTabsSettings")).Split('#');
            // The first tab's second part is a comma-separated list. Each entry is a prefix
            // followed by Base64 of UTF-8 text, and the prefix is cut off before decoding.
            string[] entries = tabs[0].Split('|')[1].Split(',');
            // The default entry decodes to both group references joined by ';', for example
            // "g:4;g:5" for groups with Ids 4 and 5.
            Assert.Equal(m + ";" + r, Encoding.UTF8.GetString(Convert.FromBase64String(entries[0].Substring("__IWTabDefault".Length))));
            Assert.StartsWith("Title|Edit|New,Edit|" + m + "|", Encoding.UTF8.GetString(Convert.FromBase64String(entries[1].Substring("__IWTabPermissions".Length))));
            // The second tab's default login is left as it was, with no group remapped into it.
            Assert.Equal("<<IWTB:Attachments>>|__IWTabDefault" + Convert.ToBase64String(Encoding.UTF8.GetBytes("CONTOSO\\teamlead")) + "|2", tabs[1]);

            // Assert.All requires every Template in the Tasks print settings to have Owner 1; the
            // Documents settings sit under Forms/.
            Assert.All(XElement.Parse(FileText(tasks, "RalnedorSmartPrintPro.xml")).Elements("Template"), t => Assert.Equal("1", (string)t.Attribute("Owner")));
            XElement documents = team.Elements("List").Single(l => (string)l.Attribute("Title") == "Documents");
            Assert.Equal("1", (string)XElement.Parse(FileText(documents, "Forms/RalnedorSmartPrintPro.xml")).Element("Template").Attribute("Owner"));
            // Alerts are expected on exactly these two lists, in this order.
            Assert.Equal(new[] { "Tasks", "Documents" }, team.Elements("Alert").Select(a => (string)a.Attribute("List")));
        }

        [Fact]
        public void UltimateFormsExtensionsAppIsAddedToTheAppCatalog()
        {
            // The first List under the apps web holds the app catalog items.
            XElement apps = installed.Web("http://intranet/sites/apps").Element("List");
            XElement item = apps.Elements("Item").Single();
            Assert.Equal("RalnedorUltimateFormsExtensions.app", (string)item.Element("File").Attribute("Name"));
            Assert.Equal("1.0.0.0", item.Elements("Value").Single(v => (string)v.Attribute("Name") == "AppVersion").Value);
        }

        [Fact]
        public void UninstallRemovesWhatTheInstallAdded()
        {
            using (var host = new InstallerHost())
            {
                // The installed farm is copied into a new host, so uninstalling never changes the
                // fixture other tests read.
                installed.Host.Farm.Save(host.FarmPath);
                host.ChangeSolution("Ralnedor Team Site", "SiteURL", "unused");
                // The uninstall has no log step. Afterwards no solutions, features, feature
                // definitions, _Version properties, app items or gallery items may remain.
                string[] result = host.RunWizard(new[] { "/uninstall" }, "select http://intranet", "next", "done");
                Assert.Equal("The removal finished successfully.", result[1]);
                XElement farm = host.Farm.Root;
                Assert.Empty(farm.Descendants("Solution"));
                Assert.Empty(farm.Descendants("Feature"));
                Assert.Empty(farm.Elements("FeatureDefinition"));
                Assert.DoesNotContain(farm.Elements("Property"), p => ((string)p.Attribute("Key")).EndsWith("_Version"));
                Assert.Empty(farm.Descendants("Web").Single(w => (string)w.Attribute("Url") == "http://intranet/sites/apps").Element("List").Elements("Item"));
                Assert.Empty(farm.Descendants("List").Single(l => (string)l.Attribute("Title") == "Solution Gallery" && l.Parent.Attribute("Url").Value == "http://intranet").Elements("Item"));
            }
        }
    }

    public class WizardOperationTests
    {
        [Fact]
        public void CancelRollsBackAndReportsIt()
        {
            using (var host = new InstallerHost())
            {
                // Cancel takes the place of the log click. The rollback message comes first, then
                // the failed outcome, and neither features nor the team web remain.
                string[] result = host.RunWizard(new string[0], "select http://intranet", "next", "cancel", "done");
                Assert.Equal("The rollback finished successfully.", result[0]);
                Assert.Equal("The installation failed.", result[1]);
                Assert.Empty(host.Farm.Root.Descendants("Feature"));
                Assert.DoesNotContain(host.Farm.Root.Descendants("Web"), w => (string)w.Attribute("Url") == "http://intranet/team");
            }
        }

        [Fact]
        public void UpgradeBeyondTheLicenceStopsAndReactivatesTheFeatures()
        {
            using (var host = new InstallerHost())
            {
                // The silent install must return 1 before the upgrade scenario can start.
                Assert.Equal(1, host.RunSilent("http://intranet"));
                // The web parts solution's version is raised above the licence, so the upgrade has
                // to stop.
                host.ChangeSolution("Ralnedor Web Parts", "Version", "1.1.0.0");
                string[] result = host.RunWizard(new[] { "/upgrade" }, "select http://intranet", "next", "done");
                Assert.Equal("The installation failed.", result[1]);
                Assert.Contains("Your licence does not cover this version.", result[2]);
                XElement farm = host.Farm.Root;
                // After the failed upgrade the three features are active again and the stored
                // version property still reads 1.0.0.0.
                Assert.Equal(3, farm.Descendants("Feature").Count());
                Assert.Equal("1.0.0.0", farm.Elements("Property").Single(p => (string)p.Attribute("Key") == "Product_RandomImagePlusWP_Version").Attribute("Value").Value);
            }
        }

        [Fact]
        public void RepairReinstallsTheProductAndReactivatesItsFeatures()
        {
            using (var host = new InstallerHost())
            {
                Assert.Equal(1, host.RunSilent("http://intranet"));
                // An older app item is seeded into the catalog, so the repair has something to
                // bring up to date.
                host.ChangeFarm(farm => farm.Descendants("List").Single(l => (string)l.Attribute("Title") == "Apps for SharePoint").Add(XElement.Parse(
                    "<Item Id='1'><Value Name='AppProductID'>{5d2c1e7a-8b3f-4a6d-9c0e-7f1a2b3c4d01}</Value><Value Name='AppVersion'>0.9.0.0</Value><File Name='RalnedorUltimateFormsExtensions.app' /></Item>")));
                // The repair runs against the news subsite. It retracts and redeploys the product
                // but not the framework, and it raises the app to 1.0.0.0.
                string[] result = host.RunWizard(new[] { "/repair" }, "select http://intranet/news", "next", "done");
                Assert.Equal("The repair finished successfully.", result[1]);
                Assert.Contains("ralnedorproduct.wsp was retracted.", result[2]);
                Assert.DoesNotContain("ralnedorframework.wsp was retracted.", result[2]);
                XElement farm = host.Farm.Root;
                Assert.Equal(3, farm.Descendants("Feature").Count());
                Assert.Equal("true", (string)farm.Descendants("Solution").Single(s => (string)s.Attribute("Name") == "ralnedorproduct.wsp").Attribute("Deployed"));
                XElement app = farm.Descendants("List").Single(l => (string)l.Attribute("Title") == "Apps for SharePoint").Elements("Item").Single();
                Assert.Equal("1.0.0.0", app.Elements("Value").Single(v => (string)v.Attribute("Name") == "AppVersion").Value);
            }
        }

        /// <summary>The configured post-create tasks replaced by these.</summary>
        static void Tasks(InstallerHost host, params XElement[] tasks)
        {
            // The config must contain PostCreateTasksSection/Tasks; otherwise the Element chain
            // throws a NullReferenceException. All existing tasks are replaced, not appended to.
            XDocument config = XDocument.Load(host.ConfigPath);
            config.Root.Element("PostCreateTasksSection").Element("Tasks").ReplaceNodes(tasks);
            config.Save(host.ConfigPath);
        }

        [Fact]
        public void SubsiteParentAndAListWithoutPrintSettingsLeaveTheNextTaskRunning()
        {
            using (var host = new InstallerHost())
            {
                // Issues has no print settings, and the test checks that this failure does not
                // stop the Documents task that follows.
                Tasks(host, new XElement("add", new XAttribute("Type", "ReownPrintTemplates"), new XAttribute("ListName", "Issues")),
                    new XElement("add", new XAttribute("Type", "ReownPrintTemplates"), new XAttribute("ListName", "Documents")));
                string[] result = host.RunWizard(new string[0], "select http://intranet/news", "next", "done");
                Assert.Equal("The installation finished successfully.", result[1]);
                Assert.Contains("Smart Print Pro settings not found in list 'Issues'", result[2]);
                XElement team = host.Farm.Root.Descendants("Web").Single(w => (string)w.Attribute("Url") == "http://intranet/news/team");
                XElement documents = team.Elements("List").Single(l => (string)l.Attribute("Title") == "Documents");
                Assert.Contains("Owner=\"1\"", documents.Element("File").Value);
            }
        }

        [Fact]
        public void UnknownPermissionNameFailsThePostCreateStep()
        {
            using (var host = new InstallerHost())
            {
                // Owner is not a permission level the task knows, so the install fails, the detail
                // text names it and no role assignment is made anywhere.
                Tasks(host, new XElement("add", new XAttribute("Type", "CreateGroup"), new XAttribute("GroupName", "Team Owners"), new XAttribute("Permission", "Owner")));
                string[] result = host.RunWizard(new string[0], "select http://intranet", "next", "done");
                Assert.Equal("The installation failed.", result[1]);
                Assert.Contains("Owner", result[2]);
                Assert.Empty(host.Farm.Root.Descendants("RoleAssignment"));
            }
        }
    }
}
