// Stand-in for SharePoint's farm administration objects (see FarmStore.cs): the farm, its servers and
// service instances, timer jobs, solutions and web applications.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    public enum SPObjectStatus { Online, Disabled, Offline, Unprovisioning, Provisioning, Upgrading }

    public enum SPUrlZone { Default, Intranet, Internet, Custom, Extranet }

    public class SPUpdatedConcurrencyException : Exception { }

    /// <summary>Property values of a persisted object: Version, Int32, Boolean or text.</summary>
    internal static class PropertyBag
    {
        internal static Hashtable Read(XElement owner)
        {
            var properties = new Hashtable();
            foreach (XElement p in FarmStore.Snapshot(_ => owner.Elements("Property")))
            {
                string value = p.Attr("Value");
                switch (p.Attr("Type"))
                {
                    case "Version": properties[p.Attr("Key")] = new Version(value); break;
                    case "Int32": properties[p.Attr("Key")] = int.Parse(value); break;
                    case "Boolean": properties[p.Attr("Key")] = bool.Parse(value); break;
                    default: properties[p.Attr("Key")] = value; break;
                }
            }
            return properties;
        }

        internal static void Write(XElement owner, Hashtable properties)
        {
            FarmStore.Change(_ =>
            {
                owner.Elements("Property").Remove();
                foreach (DictionaryEntry entry in properties)
                    if (entry.Value != null)
                        owner.Add(new XElement("Property", new XAttribute("Key", entry.Key),
                            new XAttribute("Type", entry.Value.GetType().Name), new XAttribute("Value", entry.Value)));
            });
        }
    }

    public class SPFarm
    {
        readonly XElement element;
        readonly Hashtable properties;

        SPFarm(XElement element)
        {
            this.element = element;
            properties = PropertyBag.Read(element);
        }

        public static SPFarm Local { get { return new SPFarm(FarmStore.Root); } }

        public Version BuildVersion { get { return new Version(element.Attr("BuildVersion")); } }

        /// <summary>The farm's property bag; Update writes it back.</summary>
        public Hashtable Properties { get { return properties; } }

        public void Update() { PropertyBag.Write(element, properties); }

        public SPServerCollection Servers { get { return new SPServerCollection(FarmStore.Snapshot(r => r.Elements("Servers").Elements("Server"))); } }

        public SPTimerService TimerService { get { return new SPTimerService(); } }

        public SPSolutionCollection Solutions { get { return new SPSolutionCollection(); } }
    }

    public class SPServer
    {
        [ThreadStatic] internal static XElement RunningOn;
        internal readonly XElement Element;

        internal SPServer(XElement element) { Element = element; }

        /// <summary>The server this code runs on: the farm's Local server, or the server of the timer job running now.</summary>
        public static SPServer Local
        {
            // Here Local is the server of the timer job running on this thread, while SharePoint's
            // Local is always the machine the process runs on.
            get { return new SPServer(RunningOn ?? FarmStore.Locked(r => r.Elements("Servers").Elements("Server").First(s => s.Flag("Local")))); }
        }

        public Guid Id { get { return Element.Id(); } }

        public string Name { get { return Element.Attr("Name"); } }

        public SPServiceInstanceCollection ServiceInstances
        {
            get { return new SPServiceInstanceCollection(FarmStore.Snapshot(_ => Element.Elements("ServiceInstance")).Select(SPServiceInstance.Create)); }
        }
    }

    public class SPServerCollection : IEnumerable
    {
        readonly XElement[] servers;

        internal SPServerCollection(XElement[] servers) { this.servers = servers; }

        public IEnumerator GetEnumerator() { return servers.Select(s => new SPServer(s)).GetEnumerator(); }
    }

    /// <summary>A farm service: the web service, the timer service (SPTimerV4) or a Windows service such as SPAdminV4.</summary>
    public class SPService
    {
        readonly string name;

        internal SPService(string name) { this.name = name; }

        public string Name { get { return name; } }

        /// <summary>Online while any server runs an instance of it online.</summary>
        public SPObjectStatus Status
        {
            get
            {
                return FarmStore.Locked(r => r.Descendants("ServiceInstance").Any(i => i.Attr("Service") == name && i.Attr("Status") == "Online"))
                    ? SPObjectStatus.Online : SPObjectStatus.Disabled;
            }
        }

        internal static SPService Create(string name)
        {
            switch (name)
            {
                case SPWebService.ServiceName: return SPWebService.ContentService;
                case SPTimerService.ServiceName: return new SPTimerService();
                default: return new SPService(name);
            }
        }
    }

    public class SPServiceInstance
    {
        internal readonly XElement Element;

        internal SPServiceInstance(XElement element) { Element = element; }

        internal static SPServiceInstance Create(XElement element)
        {
            return element.Attr("Service") == SPTimerService.ServiceName ? new SPTimerServiceInstance(element) : new SPServiceInstance(element);
        }

        public SPService Service { get { return SPService.Create(Element.Attr("Service")); } }

        public SPServer Server { get { return new SPServer(Element.Parent); } }

        public SPObjectStatus Status { get { return (SPObjectStatus)Enum.Parse(typeof(SPObjectStatus), Element.Attr("Status", "Online")); } }

        /// <summary>Starts the service on its server.</summary>
        public void Provision() { FarmStore.Change(_ => Element.SetAttributeValue("Status", "Online")); }

        /// <summary>Stops the service on its server.</summary>
        public void Unprovision() { FarmStore.Change(_ => Element.SetAttributeValue("Status", "Disabled")); }
    }

    public class SPServiceInstanceCollection : IEnumerable
    {
        readonly SPServiceInstance[] instances;

        internal SPServiceInstanceCollection(IEnumerable<SPServiceInstance> instances) { this.instances = instances.ToArray(); }

        public IEnumerator GetEnumerator() { return instances.GetEnumerator(); }
    }

    public class SPServiceInstanceDependencyCollection : SPServiceInstanceCollection
    {
        internal SPServiceInstanceDependencyCollection(IEnumerable<SPServiceInstance> instances) : base(instances) { }
    }

    public class SPTimerServiceInstance : SPServiceInstance
    {
        bool allowServiceJobs;

        internal SPTimerServiceInstance(XElement element) : base(element) { allowServiceJobs = element.Flag("AllowServiceJobs"); }

        /// <summary>Whether the server runs service jobs (SharePoint 2016 and later); Update writes it back.</summary>
        public bool AllowServiceJobs
        {
            get { return allowServiceJobs; }
            set { allowServiceJobs = value; }
        }

        public void Update() { FarmStore.Change(_ => Element.SetAttributeValue("AllowServiceJobs", allowServiceJobs ? "true" : "false")); }
    }

    /// <summary>The timer service (SPTimerV4): its instances and the jobs waiting to run.</summary>
    public class SPTimerService : SPService
    {
        internal const string ServiceName = "SPTimerV4";

        internal SPTimerService() : base(ServiceName) { }

        public SPServiceInstanceDependencyCollection Instances
        {
            get { return new SPServiceInstanceDependencyCollection(FarmStore.Snapshot(r => r.Descendants("ServiceInstance").Where(i => i.Attr("Service") == ServiceName)).Select(SPServiceInstance.Create)); }
        }

        public SPJobDefinitionCollection JobDefinitions { get { return new SPJobDefinitionCollection(); } }
    }

    public enum SPJobLockType { None, ContentDatabase, Job }

    public abstract class SPSchedule
    {
        internal abstract DateTime Next { get; }
    }

    public class SPOneTimeSchedule : SPSchedule
    {
        readonly DateTime time;

        public SPOneTimeSchedule(DateTime time) { this.time = time; }

        internal override DateTime Next { get { return time; } }
    }

    /// <summary>
    /// A timer job. Update submits it: the farm file holds it until it has run, shortly after its time,
    /// on a background thread, when the timer service of its server is online; then it is gone.
    /// </summary>
    public class SPJobDefinition
    {
        XElement element;
        readonly Hashtable properties = new Hashtable();
        Guid id = Guid.NewGuid();
        string name;
        Guid serverId;

        public SPJobDefinition() { }

        /// <summary>
        /// This stub ignores the service and lockType arguments, while SharePoint's constructor
        /// stores the service and lock type on the job.
        /// </summary>
        public SPJobDefinition(string name, SPService service, SPServer server, SPJobLockType lockType)
        {
            this.name = name;
            serverId = server == null ? Guid.Empty : server.Id;
        }

        /// <summary>A job read back from the farm file.</summary>
        internal SPJobDefinition(XElement element) { Load(element); }

        internal void Load(XElement element)
        {
            this.element = element;
            id = element.Id();
            name = element.Attr("Name");
            serverId = element.Attr("Server") == null ? Guid.Empty : new Guid(element.Attr("Server"));
            foreach (DictionaryEntry entry in PropertyBag.Read(element))
                properties[entry.Key] = entry.Value;
        }

        public Guid Id { get { return id; } }

        public string Name { get { return name; } }

        public Hashtable Properties { get { return properties; } }

        public SPSchedule Schedule { get; set; }

        public SPServer Server
        {
            get { return serverId == Guid.Empty ? null : new SPServer(FarmStore.Locked(r => r.Descendants("Server").First(s => s.Id() == serverId))); }
        }

        /// <summary>Online while the job waits to run.</summary>
        public SPObjectStatus Status
        {
            get { return FarmStore.Locked(r => r.Elements("Job").Any(j => j.Id() == id)) ? SPObjectStatus.Online : SPObjectStatus.Disabled; }
        }

        /// <summary>
        /// SharePoint saves the job to the configuration database, and the separate timer service
        /// process runs it; this stub writes the job to the farm file and starts a thread in this
        /// process to run it.
        /// </summary>
        public void Update()
        {
            FarmStore.Change(root =>
            {
                if (element == null || element.Parent == null)
                    root.Add(element = new XElement("Job", new XAttribute("Id", id)));
                element.SetAttributeValue("Name", name);
                element.SetAttributeValue("Type", GetType().AssemblyQualifiedName);
                element.SetAttributeValue("Server", serverId == Guid.Empty ? null : serverId.ToString());
                element.SetAttributeValue("RunAt", (Schedule == null ? DateTime.Now : Schedule.Next).ToString("o"));
            });
            PropertyBag.Write(element, properties);
            TimerRunner.Start();
        }

        /// <summary>The job's work, run by the timer service.</summary>
        public virtual void Execute(Guid targetInstanceId) { }
    }

    public class SPJobDefinitionCollection
    {
        /// <summary>The job waiting to run with this id, or null.</summary>
        public SPJobDefinition this[Guid id]
        {
            get
            {
                TimerRunner.Start();
                XElement job = FarmStore.Locked(r => r.Elements("Job").FirstOrDefault(j => j.Id() == id));
                return job == null ? null : new SPJobDefinition(job);
            }
        }
    }

    /// <summary>Runs the farm's due timer jobs on a background thread, as the timer service would.</summary>
    internal static class TimerRunner
    {
        static readonly object sync = new object();
        static System.Threading.Thread thread;

        /// <summary>
        /// Unlike SharePoint's timer service, jobs run in this process only, on one background
        /// thread, which dies with the process.
        /// </summary>
        internal static void Start()
        {
            lock (sync)
            {
                if (thread != null)
                    return;
                thread = new System.Threading.Thread(Run) { IsBackground = true, Name = "SPTimerV4" };
                thread.Start();
            }
        }

        static void Run()
        {
            while (true)
            {
                // Due jobs are looked for every 300 milliseconds, and a job whose server's timer
                // instance is not online waits.
                System.Threading.Thread.Sleep(300);
                try
                {
                    FarmStore.Locked(root =>
                    {
                        foreach (XElement job in root.Elements("Job").ToArray())
                            if (DateTime.Parse(job.Attr("RunAt"), null, System.Globalization.DateTimeStyles.RoundtripKind) <= DateTime.Now && TimerOnline(root, job))
                                RunJob(job);
                        return 0;
                    });
                }
                catch (System.IO.FileNotFoundException)
                {
                    // no farm file (any more)
                }
            }
        }

        static XElement ServerOf(XElement root, XElement job)
        {
            return job.Attr("Server") == null
                ? root.Elements("Servers").Elements("Server").First(s => s.Flag("Local"))
                : root.Descendants("Server").First(s => s.Attr("Id") == job.Attr("Server"));
        }

        static bool TimerOnline(XElement root, XElement job)
        {
            return ServerOf(root, job).Elements("ServiceInstance").Any(i => i.Attr("Service") == SPTimerService.ServiceName && i.Attr("Status") == "Online");
        }

        static void RunJob(XElement job)
        {
            XElement server = ServerOf(job.Parent, job);
            job.Remove();
            FarmStore.Save();
            SPServer.RunningOn = server;
            try
            {
                if (job.Attr("Solution") != null)
                    SPSolution.RunJob(job);
                else
                {
                    var definition = (SPJobDefinition)Activator.CreateInstance(Type.GetType(job.Attr("Type"), true));
                    definition.Load(job);
                    definition.Execute(Guid.Empty);
                }
            }
            catch (Exception ex)
            {
                // A failing job is only written to standard error and removed. Its status and any
                // solution result stay as the job left them.
                Console.Error.WriteLine("Timer job {0} failed: {1}", job.Attr("Name"), ex.Message);
            }
            finally
            {
                SPServer.RunningOn = null;
            }
        }
    }
}
