/*
 * Reads one solution entry from the installer's configuration section and links it to farm state.
 * File turns a relative configured path into a folder per SharePoint version. InstalledVersion
 * reads and writes a Version in the local farm's property bag under a key per product. IsDeployed
 * checks where the solution is deployed against the web applications it is given. IsInstalled and
 * Operation are plain state that callers set; they are not read from configuration.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;
using System.Security.Principal;
using Microsoft.SharePoint.Administration;
using Ralnedor.SharePointInstaller.Resources;

namespace Ralnedor.SharePointInstaller
{
	public class SolutionDefinition : ConfigurationElement
	{
		private bool isInstalled;
		private InstallOperation _Operation;

		[ConfigurationProperty("Title")]
		public string Title { get { return (string)this["Title"]; } }

		[ConfigurationProperty("ID")]
		public Guid Id { get { return (Guid)this["ID"]; } }
		[ConfigurationProperty("File")]
		public string File 
		{ 
			get 
			{
				String f = (string)this["File"];
				if (new System.IO.FileInfo(f).Exists) return f;
				// substitute version
				if (f.IndexOf("\\") <= 0) return f;
				String[] parts = f.Split('\\');
				String ver = "2007";
				// Major 15 and above prefers the 2013 folder but falls back to 2010 when that file
				// is missing. Major 12 keeps 2007.
				if (SPFarm.Local.BuildVersion.Major >= 15)
				{
                    ver = "2013";
					if (!new System.IO.FileInfo(String.Format("{0}\\{1}\\{2}", parts[0], ver, parts[1])).Exists)
                        ver = "2010";
				}
                if (SPFarm.Local.BuildVersion.Major == 14)
                    ver = "2010";
				f = String.Format("{0}\\{1}\\{2}", parts[0], ver, parts[1]);
				// On major 12, site templates take the .stp extension in place of the configured
				// one.
				if (SiteTemplate && SPFarm.Local.BuildVersion.Major == 12)
				{
					f = System.IO.Path.ChangeExtension(f, "stp");
				}

				return f; 
			} 
		}
		[ConfigurationProperty("Version")]
		public string Version { get { return (string)this["Version"]; } }
		[ConfigurationProperty("ProductKey")]
		public string ProductKey { get { return (string)this["ProductKey"]; } }
		[ConfigurationProperty("ISVName")]
		public string ISVName { get { return (string)this["ISVName"]; } }
		[ConfigurationProperty("ISVHash")]
		public string ISVHash { get { return (string)this["ISVHash"]; } }
		[ConfigurationProperty("Default")]
		public bool Default { get { return (this["Default"] != null) ? bool.Parse(this["Default"].ToString()):false; } }
		[ConfigurationProperty("Constant")]
		public bool Constant { get { return (this["Constant"] != null) ? bool.Parse(this["Constant"].ToString()):false; } }
		[ConfigurationProperty("SiteTemplate")]
		public bool SiteTemplate { get { return (this["SiteTemplate"] != null) ? bool.Parse(this["SiteTemplate"].ToString()):false; } }
		[ConfigurationProperty("InheritPermissions")]
		public bool InheritPermissions { get { return this["InheritPermissions"] == null || bool.Parse(this["InheritPermissions"].ToString()); } }
		[ConfigurationProperty("InheritNavigation")]
		public bool InheritNavigation { get { return this["InheritNavigation"] == null || bool.Parse(this["InheritNavigation"].ToString()); } }
		[ConfigurationProperty("SiteName")]
		public string SiteName { get { return (string)this["SiteName"]; } }
		[ConfigurationProperty("SiteURL")]
		public string SiteURL { get { return (string)this["SiteURL"]; } }

		public bool IsInstalled
		{
			get { return isInstalled; }
			set { isInstalled = value; }
		}

		public InstallOperation Operation
		{
			get { return _Operation; }
			set { _Operation = value; }
		}

		private string VersionKey
		{
			get
			{
				// ProductKey takes precedence over Id, so entries that share a ProductKey share
				// one stored version.
				return String.Format("Product_{0}_Version", String.IsNullOrEmpty(this.ProductKey) ? this.Id.ToString() : this.ProductKey);
			}
		}

		internal Version InstalledVersion
		{
			get
			{
				try
				{
					// The as cast yields null when the key was never set or holds something other
					// than a Version.
					return SPFarm.Local.Properties[this.VersionKey] as Version;
				}
				catch (NullReferenceException e)
				{
					// A missing local farm surfaces as a NullReferenceException and is reported as
					// a database access error.
					throw new InstallException(CommonUIStrings.installExceptionDatabase, e);
				}
				catch (System.Data.SqlClient.SqlException sqle)
				{
					throw new InstallException(sqle.Message, sqle);
				}
			}
			set
			{
				try
				{
					SPFarm farm = SPFarm.Local;
					farm.Properties[this.VersionKey] = value;
					farm.Update();
				}
				catch (NullReferenceException nre)
				{
					throw new InstallException(CommonUIStrings.installExceptionDatabase, nre);
				}
				catch (System.Data.SqlClient.SqlException sqle)
				{
					throw new InstallException(sqle.Message, sqle);
				}
				catch (SPUpdatedConcurrencyException)
				{
					//If our copy of the Farm was concurrently modified, wait a few seconds and try the update again
					System.Threading.Thread.Sleep(3000);
					// Retries once with a freshly fetched farm object. A second concurrency
					// failure propagates unwrapped.
					SPFarm farm = SPFarm.Local;
					farm.Properties[this.VersionKey] = value;
					farm.Update();
				}
			}
		}

		internal bool IsDeployed(IList<SPWebApplication> webApplications)
		{
			SPSolution solution = SPFarm.Local.Solutions[this.Id];
			// Solutions without web application resources count as deployed, and so does an empty
			// list.
			if (!solution.ContainsWebApplicationResource)
				return true;
			foreach (SPWebApplication webApplication in webApplications)
			{
				if (!solution.DeployedWebApplications.Contains(webApplication))
				{
					return false;
				}
			}
			return true;
		}
	}
}
