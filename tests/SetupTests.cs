/*
 * Runs setup.exe as a Mono process in a temporary folder that holds only install.exe.config. A
 * file-based registry there either does or does not mark SharePoint 2013 as installed. The tests
 * check whether setup added a startup element to the config. Each test gets its own folder, which
 * Dispose removes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Ralnedor.Tests
{
    public class SetupTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "setup-" + Guid.NewGuid().ToString("N"));
        static readonly string bin = Path.GetDirectoryName(typeof(SetupTests).Assembly.Location);

        public SetupTests()
        {
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(bin, "install.exe.config"), Path.Combine(folder, "install.exe.config"));
        }

        public void Dispose() { Directory.Delete(folder, true); }

        /// <summary>Runs setup.exe, saved under this file name, on a machine whose registry says SharePoint 2013 is installed, or not.</summary>
        string RunSetup(bool sharePoint2013, string launcher = "setup.exe")
        {
            // Overwriting is allowed because one test runs setup twice under the same name.
            File.Copy(Path.Combine(bin, "setup.exe"), Path.Combine(folder, launcher), true);
            string registry = Path.Combine(folder, "registry");
            // This builds the registry as folders on disk, one per key path, with the key's values
            // in values.xml. MONO_REGISTRY_PATH points the setup process at it.
            string key = Path.Combine(registry, "LocalMachine", "software", "microsoft", "shared tools", "web server extensions", "15.0");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), sharePoint2013
                ? "<values><value name=\"SharePoint\" type=\"string\">Installed</value></values>" : "<values></values>");
            var start = new ProcessStartInfo("mono", "\"" + launcher + "\"") { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            using (Process setup = Process.Start(start))
            {
                // Closing standard input at once means any prompt from setup reads end of input
                // instead of blocking the test.
                setup.StandardInput.Close();
                string output = setup.StandardOutput.ReadToEnd();
                setup.WaitForExit();
                return output;
            }
        }

        int StartupElements
        {
            // Counts the top-level startup elements, which is how the tests tell whether setup
            // patched the config, and how often.
            get { return XDocument.Load(Path.Combine(folder, "install.exe.config")).Root.Elements("startup").Count(); }
        }

        [Theory]
        [InlineData("setup.exe")]
        [InlineData("Setup (1).exe")]
        public void OnSharePoint2013TheConfigIsPatchedOnceBeforeInstallIsStarted(string launcher)
        {
            string output = RunSetup(true, launcher);
            // The second run must not add another startup element, so the count below stays at
            // one.
            RunSetup(true, launcher);
            Assert.Equal(1, StartupElements);
            XElement runtime = XDocument.Load(Path.Combine(folder, "install.exe.config")).Root.Element("startup").Element("supportedRuntime");
            Assert.Equal("v4.0", (string)runtime.Attribute("version"));
            Assert.Equal(".NETFramework,Version=v4.0", (string)runtime.Attribute("sku"));
            // install.exe is not in the folder, so starting it is what fails
            Assert.NotEmpty(output);
        }

        [Fact]
        public void ElsewhereTheConfigIsLeftAlone()
        {
            RunSetup(false);
            // With the 15.0 value absent, setup must leave the config without a startup element.
            Assert.Equal(0, StartupElements);
        }
    }
}
