/*
 * Gives each test a private temporary copy of the installer, with its binaries, its Solutions and
 * Resources folders, a registry tree and a farm file named by SPFARM. The silent installer runs as
 * a separate Mono process, and the wizard runs inside a new application domain. WizardDriver is
 * started in that domain before install.exe. Its timer then carries out one scripted step per tick
 * against the open form and passes the captured texts back through the domain's data. Dispose
 * deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Ralnedor.Tests
{
    /// <summary>
    /// install.exe in a folder of its own, with a copy of the sample farm and registry: the silent
    /// installer runs as a process, the wizard in an application domain whose entry assembly is
    /// install.exe, driven by a script of steps as a user would click.
    /// </summary>
    public class InstallerHost : IDisposable
    {
        /// <summary>
        /// A new GUID for each host keeps repeated or parallel tests from sharing a folder.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "install-" + Guid.NewGuid().ToString("N"));
        public string FarmPath { get { return Path.Combine(Folder, "farm.xml"); } }
        public string ConfigPath { get { return Path.Combine(Folder, "install.exe.config"); } }
        static string Bin { get { return Path.GetDirectoryName(typeof(InstallerHost).Assembly.Location); } }

        public InstallerHost()
        {
            Directory.CreateDirectory(Folder);
            // Log files are left out, so the copy starts with no earlier install.log for
            // InstallLog to read.
            foreach (string file in Directory.GetFiles(Bin).Where(f => !f.EndsWith(".log")))
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            foreach (string sub in new[] { "Solutions", "Resources" })
            {
                Directory.CreateDirectory(Path.Combine(Folder, sub));
                foreach (string file in Directory.GetFiles(Path.Combine(Bin, sub)))
                    File.Copy(file, Path.Combine(Folder, sub, Path.GetFileName(file)));
            }
            // The registry tree comes from stubs, one level above the test output folder.
            // RunSilent points MONO_REGISTRY_PATH at this copy, so registry writes stay inside
            // this host.
            CopyTree(Path.Combine(Bin, "..", "stubs", "registry"), Path.Combine(Folder, "registry"));
            // This is set in the test process as well, so the wizard's application domain, which
            // shares the process environment, sees the same farm file.
            Environment.SetEnvironmentVariable("SPFARM", FarmPath);
        }

        static void CopyTree(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                CopyTree(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        public XDocument Farm { get { return XDocument.Load(FarmPath); } }

        /// <summary>
        /// Loads the farm file, lets the caller edit its root element and saves it back. Tests use
        /// this to prepare a farm state before the installer runs.
        /// </summary>
        public void ChangeFarm(Action<XElement> change)
        {
            XDocument farm = Farm;
            change(farm.Root);
            farm.Save(FarmPath);
        }

        /// <summary>Changes the attributes of the solution entry with this title in install.exe.config.</summary>
        public void ChangeSolution(string title, string attribute, string value)
        {
            XDocument config = XDocument.Load(ConfigPath);
            // First throws when no entry has that Title, so a mistyped title fails the test at
            // once.
            config.Descendants("add").First(a => (string)a.Attribute("Title") == title).SetAttributeValue(attribute, value);
            config.Save(ConfigPath);
        }

        public string InstallLog { get { return File.ReadAllText(Path.Combine(Folder, "install.log")); } }

        /// <summary>Runs install.exe /silent with the site collection URLs; the exit code.</summary>
        public int RunSilent(params string[] urls)
        {
            // Each URL is wrapped in double quotes, so a URL with spaces stays a single argument.
            var start = new ProcessStartInfo("mono", "install.exe /silent " + string.Join(" ", urls.Select(u => "\"" + u + "\"")))
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["SPFARM"] = FarmPath;
            // MONO_REGISTRY_PATH makes Mono's registry use this host's copy. MONO_IOMAP set to all
            // lets Mono match paths without regard to case or slash direction.
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Folder, "registry");
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                // Standard error is drained before waiting, because a full redirected pipe would
                // block the child process until the wait timed out.
                process.StandardError.ReadToEnd();
                // Waits at most two minutes. ExitCode throws if the process is still running after
                // that.
                process.WaitForExit(120000);
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Runs install.exe's wizard with the arguments and the steps: "select &lt;url&gt;" picks the parent
        /// site, "next" and "cancel" click when the button is enabled, "log" clicks the progress page's log
        /// link, "done" waits for the end of the run,
        /// then opens the completion page and finishes. Returns the progress page's last description, then
        /// the completion page's title and details.
        /// </summary>
        public string[] RunWizard(string[] args, params string[] steps)
        {
            string previous = Environment.CurrentDirectory;
            // The working directory belongs to the whole process, so it is switched for this run
            // and restored in finally.
            Environment.CurrentDirectory = Folder;
            var setup = new AppDomainSetup { ApplicationBase = Folder, ConfigurationFile = ConfigPath };
            // Basing the domain on the host folder makes install.exe load its own config and the
            // assemblies copied there. Unloading the domain afterwards drops them again.
            AppDomain domain = AppDomain.CreateDomain("wizard", null, setup);
            try
            {
                domain.SetData("steps", steps);
                // The driver's timer is created before ExecuteAssembly, which blocks until
                // install.exe's Main returns. The timer's ticks arrive through the message loop
                // that install.exe runs on this thread.
                domain.DoCallBack(WizardDriver.Start);
                domain.ExecuteAssembly(Path.Combine(Folder, "install.exe"), args);
                // This is null when the script never completed a done step.
                return (string[])domain.GetData("result");
            }
            finally
            {
                AppDomain.Unload(domain);
                Environment.CurrentDirectory = previous;
            }
        }

        public void Dispose()
        {
            // A failed delete, for example of a file still held open, is ignored so that disposal
            // does not throw.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    /// <summary>Clicks through the wizard inside its application domain.</summary>
    public static class WizardDriver
    {
        /// <summary>
        /// In spite of its name, this also includes public members, so Field finds a field whatever
        /// its visibility.
        /// </summary>
        const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        /// <summary>
        /// These statics live in the wizard's domain, so each RunWizard starts with step at zero
        /// and an empty result.
        /// </summary>
        static int step;
        static string[] result = new string[3];

        public static void Start()
        {
            var timer = new Timer { Interval = 200 };
            timer.Tick += delegate { Tick(); };
            timer.Start();
        }

        static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, Private).GetValue(owner);
        }

        static void Tick()
        {
            var steps = (string[])AppDomain.CurrentDomain.GetData("steps");
            Form form = Application.OpenForms.Cast<Form>().FirstOrDefault();
            // Nothing happens until a form is visible. Once every step has run, each tick returns
            // at once.
            if (form == null || step >= steps.Length || !form.Visible)
                return;
            dynamic wizard = form;
            Control page = wizard.CurrentControl;
            // Splits only at the first space, so "select" keeps the whole URL as its argument.
            string[] words = steps[step].Split(new[] { ' ' }, 2);
            Button next = wizard.NextButton, abort = wizard.AbortButton;
            switch (words[0])
            {
                case "select":
                    var tree = (TreeView)Field(page, "tvParent");
                    // Searches the whole tree for the node whose Tag equals the URL. While no such
                    // node exists the step is not advanced, and the next tick tries again.
                    TreeNode node = Flatten(tree.Nodes).FirstOrDefault(n => (string)n.Tag == words[1]);
                    if (node == null)
                        return;
                    tree.SelectedNode = node;
                    break;
                case "next":
                case "cancel":
                    Button button = words[0] == "next" ? next : abort;
                    // A disabled button leaves step unchanged, so the click waits until the page
                    // enables it.
                    if (!button.Enabled)
                        return;
                    button.PerformClick();
                    break;
                case "log":
                    if (!page.GetType().Name.Equals("InstallProcessControl"))
                        return;
                    // The log link is clicked by invoking its non-public handler directly, with a
                    // null sender and empty event arguments.
                    page.GetType().GetMethod("lnkLogFile_Click", Private).Invoke(page, new object[] { null, EventArgs.Empty });
                    break;
                case "done":
                    // Until the progress page reports completed, the done step repeats on every
                    // tick.
                    if (!(bool)Field(page, "completed"))
                        return;
                    result[0] = ((Label)Field(page, "descriptionLabel")).Text;
                    // Next moves on to the completion page, whose Title and Details are then read.
                    // The result is stored for RunWizard, and the abort button closes the wizard
                    // so that ExecuteAssembly returns.
                    next.PerformClick();
                    dynamic completion = wizard.CurrentControl;
                    result[1] = completion.Title;
                    result[2] = completion.Details;
                    AppDomain.CurrentDomain.SetData("result", result);
                    abort.PerformClick();
                    break;
            }
            // Only a step that acted reaches this line. A step word not matched by the switch also
            // advances here, without doing anything.
            step++;
        }

        static System.Collections.Generic.IEnumerable<TreeNode> Flatten(TreeNodeCollection nodes)
        {
            // Lists each node before its children, recursing through every level of the tree.
            return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Flatten(n.Nodes)));
        }
    }
}
