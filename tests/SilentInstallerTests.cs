/*
 * Runs install.exe silently against a fresh InstallerHost in each test. Each test then checks the
 * exit code, the saved farm file and install.log. The runs cover a clean install, a repeated run,
 * a version upgrade, a missing package, a broken package and a failed system check. The two
 * helpers look up a solution element by name and a farm property by key.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Ralnedor.Tests
{
    public class SilentInstallerTests
    {
        static XElement Solution(XElement farm, string name)
        {
            // SingleOrDefault gives null when the solution is absent but throws when the name
            // occurs twice, so a duplicate fails the test.
            return farm.Descendants("Solution").SingleOrDefault(s => (string)s.Attribute("Name") == name);
        }

        static string Property(XElement farm, string key)
        {
            // Gives the Value of the one Property with this Key: null when there is none, and an
            // exception when there are several.
            return farm.Elements("Property").Where(p => (string)p.Attribute("Key") == key).Select(p => (string)p.Attribute("Value")).SingleOrDefault();
        }

        [Fact]
        public void CleanInstallDeploysActivatesRegistersCopiesAndLogs()
        {
            using (var host = new InstallerHost())
            {
                // In these tests a successful run exits with 1, and the failure cases expect 2.
                Assert.Equal(1, host.RunSilent("http://intranet"));
                XElement farm = host.Farm.Root;
                Assert.Equal("true", (string)Solution(farm, "ralnedorproduct.wsp").Attribute("Deployed"));
                Assert.Equal("6a1f0c7e-3f55-4b8e-9d1a-0c6d2b1e4a01", (string)Solution(farm, "ralnedorproduct.wsp").Element("DeployedTo").Attribute("WebApplication"));
                Assert.Equal("true", (string)Solution(farm, "ralnedorframework.wsp").Attribute("Deployed"));
                Assert.Equal("1.0.0.0", Property(farm, "Product_RandomImagePlusWP_Version"));
                Assert.NotNull(Property(farm, "EnsureProduct_RandomImagePlusWP"));
                Assert.Equal(3, farm.Descendants("Feature").Count());
                // Maps each server name to whether its element carries ApplicationContentApplied.
                // The two web servers must have it and the database server must not.
                var servers = farm.Element("Servers").Elements("Server").ToDictionary(s => (string)s.Attribute("Name"), s => s.Attribute("ApplicationContentApplied") != null);
                Assert.True(servers["SP01"] && servers["SP02"]);
                Assert.False(servers["SQL01"]);

                string[] log = File.ReadAllLines(Path.Combine(host.Folder, "install.log"));
                Assert.EndsWith("Installation completed successfully", log.Last());
                // The first 19 characters of the first line must parse as a 24-hour timestamp. An
                // afternoon time written on a 12-hour clock would be twelve hours off and fail the
                // five-minute check.
                DateTime stamp = DateTime.ParseExact(log[0].Substring(0, 19), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                Assert.True(Math.Abs((DateTime.Now - stamp).TotalMinutes) < 5, "install.log is stamped with the 24-hour clock");
            }
        }

        [Fact]
        public void SecondRunWithUnchangedVersionsOnlyEnsuresRegistration()
        {
            using (var host = new InstallerHost())
            {
                Assert.Equal(1, host.RunSilent("http://intranet"));
                Assert.Equal(1, host.RunSilent("http://intranet"));
                Assert.Contains("Product 'Ralnedor Web Parts' is up to date, ensuring activation and registration", host.InstallLog);
                Assert.DoesNotContain("Scheduling clean install", host.InstallLog);
                Assert.DoesNotContain("Scheduled upgrade", host.InstallLog);
            }
        }

        [Fact]
        public void NewerVersionIsRetractedRemovedAddedAndDeployed()
        {
            using (var host = new InstallerHost())
            {
                Assert.Equal(1, host.RunSilent("http://intranet"));
                // Raising only the config's Version makes the second run take the upgrade path.
                host.ChangeSolution("Ralnedor Web Parts", "Version", "1.1.0.0");
                Assert.Equal(1, host.RunSilent("http://intranet"));
                Assert.Contains("Scheduled upgrade for 'Ralnedor Web Parts' to version 1.1.0.0 [installed version 1.0.0.0]", host.InstallLog);
                Assert.Contains("ralnedorproduct.wsp was retracted.", host.InstallLog);
                XElement farm = host.Farm.Root;
                Assert.Equal("1.1.0.0", Property(farm, "Product_RandomImagePlusWP_Version"));
                Assert.Equal("DeploymentSucceeded", (string)Solution(farm, "ralnedorproduct.wsp").Attribute("LastOperationResult"));
            }
        }

        [Fact]
        public void MissingPackageFailsWithExitCodeTwo()
        {
            using (var host = new InstallerHost())
            {
                // Without the package the run must fail before any solution reaches the farm.
                File.Delete(Path.Combine(host.Folder, "Solutions", "RalnedorProduct.wsp"));
                Assert.Equal(2, host.RunSilent("http://intranet"));
                Assert.Contains("The solution file Solutions/RalnedorProduct.wsp was not found.", host.InstallLog);
                Assert.Empty(host.Farm.Root.Descendants("Solution"));
            }
        }

        [Fact]
        public void FailingDeploymentRollsBackTheStepsBeforeIt()
        {
            using (var host = new InstallerHost())
            {
                string bin = Path.GetDirectoryName(typeof(InstallerHost).Assembly.Location);
                // Replaces the good package with one whose manifest names a file the package does
                // not contain.
                File.Copy(Path.Combine(bin, "data", "RalnedorBroken.wsp"), Path.Combine(host.Folder, "Solutions", "RalnedorProduct.wsp"), true);
                Assert.Equal(2, host.RunSilent("http://intranet"));
                Assert.Contains("The file Ralnedor.dll named in the manifest of ralnedorproduct.wsp is not in the package.", host.InstallLog);
                XElement farm = host.Farm.Root;
                Assert.Empty(farm.Descendants("Solution"));
                // The product version property and every timer job must be gone too, which shows
                // that the steps before the failed deployment were undone.
                Assert.Null(Property(farm, "Product_a7c3e5f1-2b4d-4c6e-8f0a-1b2c3d4e5f04_Version"));
                Assert.Empty(farm.Elements("Job"));
            }
        }

        [Fact]
        public void FailingSystemCheckStopsBeforeAnythingChanges()
        {
            using (var host = new InstallerHost())
            {
                // Disabling the timer service instance in the farm makes the check before
                // installing fail.
                host.ChangeFarm(farm => farm.Descendants("ServiceInstance")
                    .First(i => (string)i.Attribute("Service") == "SPTimerV4").SetAttributeValue("Status", "Disabled"));
                Assert.Equal(2, host.RunSilent("http://intranet"));
                Assert.Contains("The SharePoint Timer service is not running.", host.InstallLog);
                Assert.Empty(host.Farm.Root.Descendants("Solution"));
            }
        }
    }
}
