/*
 * Starts install.exe from the folder holding this executable. Before that, if the registry reports
 * SharePoint 2013 as installed, it adds a startup element declaring the v4.0 runtime to
 * install.exe.config, unless one already exists. Any failure is printed and the console waits for
 * input.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Microsoft.Win32;

namespace Ralnedor.Bootstrap
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // install.exe and its config sit beside this executable, whatever this file is named.
                var folder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                // net 4.0 vs. net 4.5 hack to allow executing install.exe by setup.exe
                if (IsSharePoint2013Installed())
                {
                    var config = new XmlDocument();
                    var configpath = Path.Combine(folder, "install.exe.config");
                    config.Load(configpath);
                    var configuration = config.DocumentElement;
                    // Only a startup element directly under the root counts, and an existing one
                    // is left untouched, so repeated runs never add a second.
                    if (configuration.SelectSingleNode("startup") == null)
                    {
                        var startup = config.CreateElement("startup");
                        configuration.AppendChild(startup);
                        var supported = config.CreateElement("supportedRuntime");
                        supported.SetAttribute("version", "v4.0");
                        supported.SetAttribute("sku", ".NETFramework,Version=v4.0");
                        startup.AppendChild(supported);
                        // Saved before the launch below, so install.exe reads the changed config
                        // when it starts.
                        config.Save(configpath);
                    }
                }
                System.Diagnostics.Process.Start(Path.Combine(folder, "install.exe"));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Keeps the console open so the message stays readable, for example when the
                // config or install.exe is missing.
                Console.Read();
            }
        }

        private static bool IsSharePoint2013Installed()
        {
            var searchKey = @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\15.0";
            using (var sharepointKey = Registry.LocalMachine.OpenSubKey(searchKey))
            {
                if (sharepointKey != null)
                {
                    var sharepointState = sharepointKey.GetValue("SharePoint");
                    // Only a value exactly equal to the string "Installed" matches
                    // (case-sensitive). A missing key or value falls through to false.
                    if (sharepointState != null && sharepointState.Equals("Installed"))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
