// Stand-in for SharePoint's farm solutions, web applications, the web service and features (see
// FarmStore.cs). A solution package (.wsp) is a cabinet whose manifest.xml names the SolutionId, the
// assemblies and the feature manifests; the farm file keeps the package itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    public enum SPSolutionOperationResult { NoOperationPerformed, DeploymentSucceeded, DeploymentFailedFileCopy, RetractionSucceeded, RetractionFailedCouldNotRemoveFile }

    public class SPSolutionCollection
    {
        public SPSolution this[Guid id]
        {
            get
            {
                XElement solution = FarmStore.Locked(r => r.Elements("Solutions").Elements("Solution").FirstOrDefault(s => s.Id() == id));
                return solution == null ? null : new SPSolution(solution);
            }
        }

        /// <summary>Adds the package at solutionFilePath to the farm's solution store.</summary>
        public SPSolution Add(string solutionFilePath)
        {
            byte[] package = File.ReadAllBytes(solutionFilePath);
            XElement manifest = Cabinet.Manifest(package);
            Guid id = new Guid(manifest.Attr("SolutionId"));
            string name = Path.GetFileName(solutionFilePath).ToLowerInvariant();
            XElement element = null;
            FarmStore.Change(root =>
            {
                if (root.Elements("Solutions").Elements("Solution").Any(s => s.Id() == id || s.Attr("Name") == name))
                    throw new InvalidOperationException(string.Format("A solution with the same name \"{0}\" or id \"{1}\" already exists in the solution store.", name, id));
                if (root.Element("Solutions") == null)
                    root.Add(new XElement("Solutions"));
                root.Element("Solutions").Add(element = new XElement("Solution", new XAttribute("Id", id), new XAttribute("Name", name),
                    new XAttribute("ContainsWebApplicationResource", Cabinet.HasWebApplicationResource(manifest) ? "true" : "false"),
                    new XAttribute("Deployed", "false"), new XAttribute("LastOperationResult", SPSolutionOperationResult.NoOperationPerformed),
                    new XElement("Package", Convert.ToBase64String(package))));
            });
            return new SPSolution(element);
        }
    }

    public class SPPersistedFile
    {
        readonly byte[] content;

        internal SPPersistedFile(byte[] content) { this.content = content; }

        public void SaveAs(string fileName) { File.WriteAllBytes(fileName, content); }
    }

    public class SPSolution
    {
        readonly XElement element;

        internal SPSolution(XElement element) { this.element = element; }

        public Guid Id { get { return element.Id(); } }

        public string Name { get { return element.Attr("Name"); } }

        public bool Deployed { get { return element.Flag("Deployed"); } }

        public bool ContainsWebApplicationResource { get { return element.Flag("ContainsWebApplicationResource"); } }

        public SPSolutionOperationResult LastOperationResult
        {
            get { return (SPSolutionOperationResult)Enum.Parse(typeof(SPSolutionOperationResult), element.Attr("LastOperationResult")); }
        }

        public string LastOperationDetails { get { return element.Attr("LastOperationDetails", string.Empty); } }

        public SPPersistedFile SolutionFile { get { return new SPPersistedFile(Convert.FromBase64String(element.Element("Package").Value)); } }

        public Collection<SPWebApplication> DeployedWebApplications
        {
            get
            {
                Guid[] ids = FarmStore.Snapshot(_ => element.Elements("DeployedTo")).Select(d => new Guid(d.Attr("WebApplication"))).ToArray();
                return new Collection<SPWebApplication>(ids.Select(id => SPWebService.ContentService.WebApplications[id]).Where(w => w != null).ToList());
            }
        }

        /// <summary>True while a deployment or retraction job of this solution waits to run.</summary>
        public bool JobExists
        {
            get
            {
                TimerRunner.Start();
                return FarmStore.Locked(r => r.Elements("Job").Any(j => j.Attr("Solution") == element.Attr("Id")));
            }
        }

        /// <summary>
        /// globalInstallWPPackDlls and force are ignored in this stub, and the dt time is only
        /// recorded on the job. SharePoint uses force to deploy over files that are already there.
        /// </summary>
        public void Deploy(DateTime dt, bool globalInstallWPPackDlls, bool force) { Submit("Deploy", dt, null); }

        public void Deploy(DateTime dt, bool globalInstallWPPackDlls, Collection<SPWebApplication> webApplications, bool force)
        {
            Submit("Deploy", dt, webApplications);
        }

        public void Retract(DateTime dt) { Submit("Retract", dt, null); }

        public void Retract(DateTime dt, Collection<SPWebApplication> webApplications) { Submit("Retract", dt, webApplications); }

        void Submit(string operation, DateTime dt, IEnumerable<SPWebApplication> webApplications)
        {
            if (JobExists)
                throw new InvalidOperationException(string.Format("A deployment or retraction is already under way for the solution \"{0}\".", Name));
            if (ContainsWebApplicationResource == (webApplications == null))
                throw new InvalidOperationException(ContainsWebApplicationResource
                    ? "This solution contains resources scoped for a Web application and must be deployed to one or more Web applications."
                    : "This solution contains no resources scoped for a Web application and cannot be deployed to a particular Web application.");
            FarmStore.Change(root => root.Add(new XElement("Job", new XAttribute("Id", Guid.NewGuid()),
                new XAttribute("Name", string.Format("solution-{0}-{1}", operation.ToLowerInvariant(), Name)),
                new XAttribute("Solution", Id), new XAttribute("Operation", operation), new XAttribute("RunAt", dt.ToString("o")),
                (webApplications ?? new SPWebApplication[0]).Select(w => new XElement("WebApplication", new XAttribute("Id", w.Id))))));
            TimerRunner.Start();
        }

        /// <summary>Runs a deployment or retraction job (called by the timer thread under the farm's lock).</summary>
        internal static void RunJob(XElement job)
        {
            XElement root = FarmStore.Root;
            XElement solution = root.Elements("Solutions").Elements("Solution").FirstOrDefault(s => s.Attr("Id") == job.Attr("Solution"));
            if (solution == null)
                return;
            string[] webApplications = job.Elements("WebApplication").Select(w => w.Attr("Id")).ToArray();
            byte[] package = Convert.FromBase64String(solution.Element("Package").Value);
            if (job.Attr("Operation") == "Deploy")
            {
                string missing = Cabinet.MissingFile(package);
                if (missing != null)
                {
                    Result(solution, SPSolutionOperationResult.DeploymentFailedFileCopy,
                        string.Format("The file {0} named in the manifest of {1} is not in the package.", missing, solution.Attr("Name")));
                    return;
                }
                foreach (string webApplication in webApplications.Where(w => !solution.Elements("DeployedTo").Any(d => d.Attr("WebApplication") == w)))
                    solution.Add(new XElement("DeployedTo", new XAttribute("WebApplication", webApplication)));
                solution.SetAttributeValue("Deployed", "true");
                root.Elements("FeatureDefinition").Where(f => f.Attr("Solution") == solution.Attr("Id")).Remove();
                foreach (XElement feature in Cabinet.Features(package))
                    root.Add(new XElement("FeatureDefinition", new XAttribute("Id", new Guid(feature.Attr("Id"))),
                        new XAttribute("Scope", feature.Attr("Scope")), new XAttribute("Title", feature.Attr("Title", string.Empty)),
                        new XAttribute("Solution", solution.Attr("Id"))));
                Result(solution, SPSolutionOperationResult.DeploymentSucceeded, string.Format("{0} was deployed.", solution.Attr("Name")));
            }
            else
            {
                solution.Elements("DeployedTo").Where(d => webApplications.Length == 0 || webApplications.Contains(d.Attr("WebApplication"))).Remove();
                if (!solution.Elements("DeployedTo").Any())
                {
                    solution.SetAttributeValue("Deployed", "false");
                    root.Elements("FeatureDefinition").Where(f => f.Attr("Solution") == solution.Attr("Id")).Remove();
                }
                Result(solution, SPSolutionOperationResult.RetractionSucceeded, string.Format("{0} was retracted.", solution.Attr("Name")));
            }
        }

        static void Result(XElement solution, SPSolutionOperationResult result, string details)
        {
            solution.SetAttributeValue("LastOperationResult", result);
            solution.SetAttributeValue("LastOperationDetails", details);
            FarmStore.Save();
        }

        /// <summary>Removes the solution from the store; a deployed solution must be retracted first.</summary>
        public void Delete()
        {
            if (Deployed || JobExists)
                throw new InvalidOperationException(string.Format("The solution \"{0}\" is deployed or has a job pending; retract it first.", Name));
            FarmStore.Change(_ => element.Remove());
        }
    }

    public class SPApplicationPool
    {
        readonly XElement element;

        internal SPApplicationPool(XElement element) { this.element = element; }

        public string Name { get { return element.Attr("ApplicationPool", "SharePoint - 80"); } }

        public SPObjectStatus Status { get { return (SPObjectStatus)Enum.Parse(typeof(SPObjectStatus), element.Attr("ApplicationPoolStatus", "Online")); } }
    }

    public class SPWebApplication
    {
        internal readonly XElement Element;
        readonly Hashtable properties;

        internal SPWebApplication(XElement element)
        {
            Element = element;
            properties = PropertyBag.Read(element);
        }

        public Guid Id { get { return Element.Id(); } }

        public string Name { get { return Element.Attr("Name"); } }

        public string DisplayName { get { return Element.Attr("DisplayName", Name); } }

        public bool IsAdministrationWebApplication { get { return Element.Flag("Administration"); } }

        public Hashtable Properties { get { return properties; } }

        public SPApplicationPool ApplicationPool { get { return new SPApplicationPool(Element); } }

        public SPSiteCollection Sites { get { return new SPSiteCollection(FarmStore.Snapshot(_ => Element.Elements("Site"))); } }

        public SPFeatureCollection Features { get { return new SPFeatureCollection(Element, SPFeatureScope.WebApplication); } }

        /// <summary>
        /// zone is ignored in this stub, and the web application's one Url is always returned.
        /// SharePoint returns the URL mapped to the given zone.
        /// </summary>
        public Uri GetResponseUri(SPUrlZone zone) { return new Uri(FarmStore.Trim(Element.Attr("Url")) + "/"); }

        public override bool Equals(object obj)
        {
            SPWebApplication other = obj as SPWebApplication;
            return other != null && other.Id == Id;
        }

        public override int GetHashCode() { return Id.GetHashCode(); }
    }

    public class SPWebApplicationCollection : IEnumerable
    {
        readonly XElement[] applications;

        internal SPWebApplicationCollection(XElement[] applications) { this.applications = applications; }

        public SPWebApplication this[Guid id]
        {
            get
            {
                XElement application = applications.FirstOrDefault(a => a.Id() == id);
                return application == null ? null : new SPWebApplication(application);
            }
        }

        public IEnumerator GetEnumerator() { return applications.Select(a => new SPWebApplication(a)).GetEnumerator(); }
    }

    public class SPSiteCollection : IEnumerable
    {
        readonly XElement[] sites;

        internal SPSiteCollection(XElement[] sites) { this.sites = sites; }

        public IEnumerator GetEnumerator() { return sites.Select(s => new SPSite(s.Attr("Url"))).GetEnumerator(); }
    }

    /// <summary>The content web service (the content web applications) or the administration web service
    /// (Central Administration and the farm-scoped features).</summary>
    public class SPWebService : SPService
    {
        internal const string ServiceName = "WebService";
        readonly bool administration;

        SPWebService(bool administration) : base(ServiceName) { this.administration = administration; }

        public static SPWebService ContentService { get { return new SPWebService(false); } }

        public static SPWebService AdministrationService { get { return new SPWebService(true); } }

        public SPWebApplicationCollection WebApplications
        {
            get { return new SPWebApplicationCollection(FarmStore.Snapshot(r => r.Elements("WebApplications").Elements("WebApplication").Where(w => w.Flag("Administration") == administration))); }
        }

        /// <summary>Farm-scoped features (administration service only).</summary>
        public SPFeatureCollection Features { get { return new SPFeatureCollection(FarmStore.Root, SPFeatureScope.Farm); } }

        /// <summary>Copies the application files (resources, site maps, bin content) on the server this runs on.</summary>
        public void ApplyApplicationContentToLocalServer()
        {
            // No files are copied here. The stub only stamps the local server's entry with the
            // current time.
            XElement server = SPServer.Local.Element;
            FarmStore.Change(_ => server.SetAttributeValue(administration ? "AdministrationContentApplied" : "ApplicationContentApplied", DateTime.Now.ToString("o")));
        }
    }
}

namespace Microsoft.SharePoint
{
    public enum SPFeatureScope { Farm, WebApplication, Site, Web }

    /// <summary>
    /// SPFeature has no members in this stub, so a feature gives no definition, id or properties,
    /// unlike SharePoint's SPFeature.
    /// </summary>
    public class SPFeature
    {
        internal SPFeature() { }
    }

    /// <summary>The features activated on a farm, web application or site collection.</summary>
    public class SPFeatureCollection
    {
        readonly XElement owner;
        readonly SPFeatureScope scope;

        internal SPFeatureCollection(XElement owner, SPFeatureScope scope)
        {
            this.owner = owner;
            this.scope = scope;
        }

        public SPFeature this[Guid featureId]
        {
            get { return FarmStore.Locked(_ => owner.Elements("Feature").Any(f => f.Id() == featureId)) ? new SPFeature() : null; }
        }

        /// <summary>Activates an installed feature of this scope.</summary>
        public SPFeature Add(Guid featureId, bool force)
        {
            // force is ignored here, so adding an active feature again leaves it as it is.
            // SharePoint uses force to activate the feature again.
            FarmStore.Change(root =>
            {
                if (!root.Elements("FeatureDefinition").Any(d => d.Id() == featureId && d.Attr("Scope") == scope.ToString()))
                    throw new InvalidOperationException(string.Format("Feature '{0}' is not installed in this farm, and cannot be added to this scope.", featureId));
                if (!owner.Elements("Feature").Any(f => f.Id() == featureId))
                    owner.Add(new XElement("Feature", new XAttribute("Id", featureId)));
            });
            return new SPFeature();
        }

        public void Remove(Guid featureId, bool force)
        {
            if (this[featureId] == null)
                throw new ArgumentException(string.Format("Feature '{0}' is not activated at this scope.", featureId));
            FarmStore.Change(_ => owner.Elements("Feature").Where(f => f.Id() == featureId).Remove());
        }
    }
}
