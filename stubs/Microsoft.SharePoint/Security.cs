// Stand-in for SharePoint's users, groups, role definitions and assignments, alerts, web templates and
// the solution gallery's user solutions (see FarmStore.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public abstract class SPPrincipal
    {
        internal readonly XElement Element;

        internal SPPrincipal(XElement element) { Element = element; }

        public int ID { get { return int.Parse(Element.Attr("Id")); } }

        public string Name { get { return Element.Attr("Name"); } }

        internal static int NextId(XElement site)
        {
            return site.Elements("User").Concat(site.Elements("Group")).Select(p => int.Parse(p.Attr("Id"))).DefaultIfEmpty(0).Max() + 1;
        }
    }

    public class SPUser : SPPrincipal
    {
        internal SPUser(XElement element) : base(element) { }

        public string LoginName { get { return Element.Attr("Login"); } }

        /// <summary>The farm file's CurrentUser, added to the web's site collection when new there.</summary>
        internal static SPUser Current(SPWeb web)
        {
            XElement site = web.Site.Element, current = FarmStore.Root.Element("CurrentUser");
            Func<XElement> find = () => site.Elements("User").FirstOrDefault(u => u.Attr("Login") == current.Attr("Login"));
            XElement user = FarmStore.Locked(_ => find());
            if (user == null)
                FarmStore.Change(_ =>
                {
                    if ((user = find()) == null)
                        site.Add(user = new XElement("User", new XAttribute("Id", NextId(site)), new XAttribute("Login", current.Attr("Login")),
                            new XAttribute("Name", current.Attr("Name", current.Attr("Login")))));
                });
            return new SPUser(user);
        }
    }

    public class SPGroup : SPPrincipal
    {
        string description;

        internal SPGroup(XElement element) : base(element) { description = element.Attr("Description", string.Empty); }

        /// <summary>Update writes a changed description back.</summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public bool ContainsCurrentUser
        {
            get
            {
                string login = FarmStore.Root.Element("CurrentUser").Attr("Login");
                return FarmStore.Locked(_ => Element.Elements("Member").Any(m => m.Attr("Login") == login));
            }
        }

        public void AddUser(SPUser user)
        {
            FarmStore.Change(_ =>
            {
                if (!Element.Elements("Member").Any(m => m.Attr("Login") == user.LoginName))
                    Element.Add(new XElement("Member", new XAttribute("Login", user.LoginName)));
            });
        }

        public void Update() { FarmStore.Change(_ => Element.SetAttributeValue("Description", description)); }
    }

    /// <summary>The groups of the web's site collection.</summary>
    public class SPGroupCollection : IEnumerable
    {
        readonly SPWeb web;

        internal SPGroupCollection(SPWeb web) { this.web = web; }

        XElement Site { get { return web.Site.Element; } }

        public SPGroup this[string name]
        {
            get
            {
                XElement group = FarmStore.Locked(_ => Site.Elements("Group").FirstOrDefault(g => string.Equals(g.Attr("Name"), name, StringComparison.OrdinalIgnoreCase)));
                // A missing group raises InvalidOperationException in this stub. SharePoint throws
                // SPException with the same message.
                if (group == null)
                    throw new InvalidOperationException("Group cannot be found.");
                return new SPGroup(group);
            }
        }

        public void Add(string name, SPPrincipal owner, SPUser defaultUser, string description)
        {
            FarmStore.Change(_ =>
            {
                // A name already used by a group or user raises InvalidOperationException here,
                // while SharePoint throws SPException.
                if (Site.Elements("Group").Concat(Site.Elements("User")).Any(p => string.Equals(p.Attr("Name"), name, StringComparison.OrdinalIgnoreCase)))
                    throw new InvalidOperationException(string.Format("The specified name is already in use: {0}.", name));
                var group = new XElement("Group", new XAttribute("Id", SPPrincipal.NextId(Site)), new XAttribute("Name", name),
                    new XAttribute("Description", description ?? string.Empty), new XAttribute("Owner", owner.ID));
                if (defaultUser != null)
                    group.Add(new XElement("Member", new XAttribute("Login", defaultUser.LoginName)));
                Site.Add(group);
            });
        }

        public IEnumerator GetEnumerator() { return FarmStore.Snapshot(_ => Site.Elements("Group")).Select(g => new SPGroup(g)).GetEnumerator(); }
    }

    public enum SPRoleType { None, Guest, Reader, Contributor, WebDesigner, Administrator, Editor }

    public class SPRoleDefinition
    {
        internal SPRoleDefinition(SPRoleType type) { Type = type; }

        public SPRoleType Type { get; private set; }

        /// <summary>
        /// The names are fixed English strings in this stub, and GetByType builds a new definition
        /// for each call. SharePoint reads the web's stored role definitions, whose names can be
        /// localized or renamed. Editor gets "Edit" through the default case.
        /// </summary>
        public string Name
        {
            get
            {
                switch (Type)
                {
                    case SPRoleType.Guest: return "Limited Access";
                    case SPRoleType.Reader: return "Read";
                    case SPRoleType.Contributor: return "Contribute";
                    case SPRoleType.WebDesigner: return "Design";
                    case SPRoleType.Administrator: return "Full Control";
                    default: return "Edit";
                }
            }
        }
    }

    public class SPRoleDefinitionCollection
    {
        public SPRoleDefinition GetByType(SPRoleType roleType)
        {
            if (roleType == SPRoleType.None)
                throw new ArgumentException("Value does not fall within the expected range.");
            return new SPRoleDefinition(roleType);
        }
    }

    public class SPRoleDefinitionBindingCollection : List<SPRoleDefinition>
    {
        public new void Add(SPRoleDefinition roleDefinition) { base.Add(roleDefinition); }
    }

    public class SPRoleAssignment
    {
        readonly SPPrincipal principal;
        readonly SPRoleDefinitionBindingCollection bindings = new SPRoleDefinitionBindingCollection();

        public SPRoleAssignment(SPPrincipal principal) { this.principal = principal; }

        public SPPrincipal Member { get { return principal; } }

        public SPRoleDefinitionBindingCollection RoleDefinitionBindings { get { return bindings; } }
    }

    public class SPRoleAssignmentCollection
    {
        readonly SPWeb web;

        internal SPRoleAssignmentCollection(SPWeb web) { this.web = web; }

        /// <summary>Gives the principal the roles on the web; a web that inherits its permissions refuses.</summary>
        public void Add(SPRoleAssignment roleAssignment)
        {
            XElement element = web.Existing;
            if (element.Parent.Name == "Web" && !element.Flag("UniquePermissions"))
                throw new InvalidOperationException("This operation is not allowed on an object that inherits permissions.");
            FarmStore.Change(_ =>
            {
                XElement assignment = element.Elements("RoleAssignment").FirstOrDefault(a => a.Attr("Principal") == roleAssignment.Member.ID.ToString());
                if (assignment == null)
                    element.Add(assignment = new XElement("RoleAssignment", new XAttribute("Principal", roleAssignment.Member.ID), new XAttribute("Name", roleAssignment.Member.Name)));
                foreach (SPRoleDefinition role in roleAssignment.RoleDefinitionBindings)
                    if (!assignment.Elements("Role").Any(r => r.Attr("Name") == role.Name))
                        assignment.Add(new XElement("Role", new XAttribute("Name", role.Name)));
            });
        }
    }

    public enum SPEventType { Add = 1, Modify = 2, Delete = 4, Discussion = 16, All = -1 }

    public enum SPAlertFrequency { Immediate, Daily, Weekly }

    /// <summary>The alerts of a web, each for the current user on one list.</summary>
    public class SPAlertCollection
    {
        readonly SPWeb web;

        internal SPAlertCollection(SPWeb web) { this.web = web; }

        public Guid Add(SPList list, SPEventType eventType, SPAlertFrequency frequency)
        {
            Guid id = Guid.NewGuid();
            SPUser user = web.CurrentUser;
            FarmStore.Change(_ => web.Existing.Add(new XElement("Alert", new XAttribute("Id", id), new XAttribute("List", list.Title),
                new XAttribute("EventType", eventType), new XAttribute("Frequency", frequency), new XAttribute("User", user.LoginName))));
            return id;
        }
    }

    public class SPWebTemplate
    {
        internal SPWebTemplate(string title, string package)
        {
            Title = title;
            Package = package;
        }

        public string Title { get; private set; }

        /// <summary>The gallery package that offers the template.</summary>
        internal string Package { get; private set; }
    }

    public class SPWebTemplateCollection : IEnumerable
    {
        readonly SPWebTemplate[] templates;

        internal SPWebTemplateCollection(IEnumerable<SPWebTemplate> templates) { this.templates = templates.ToArray(); }

        public IEnumerator GetEnumerator() { return templates.GetEnumerator(); }
    }

    public class SPUserSolution
    {
        internal SPUserSolution(string name, int itemId)
        {
            Name = name;
            ItemId = itemId;
        }

        public string Name { get; private set; }

        internal int ItemId { get; private set; }
    }

    /// <summary>The packages activated in a site collection's solution gallery.</summary>
    public class SPUserSolutionCollection : IEnumerable
    {
        readonly SPSite site;

        internal SPUserSolutionCollection(SPSite site) { this.site = site; }

        XElement[] Items(bool activated)
        {
            XElement gallery = site.GetCatalog(SPListTemplateType.SolutionCatalog).Element;
            return FarmStore.Snapshot(_ => gallery.Elements("Item").Where(i => i.Flag("Activated") == activated || !activated));
        }

        /// <summary>Activates the gallery item's package.</summary>
        public SPUserSolution Add(int solutionGalleryItemId)
        {
            XElement item = Items(false).FirstOrDefault(i => i.Attr("Id") == solutionGalleryItemId.ToString());
            if (item == null)
                throw new ArgumentException("The solution gallery has no item " + solutionGalleryItemId + ".");
            Administration.Cabinet.Manifest(Convert.FromBase64String(item.Element("File").Value));
            FarmStore.Change(_ => item.SetAttributeValue("Activated", "true"));
            return new SPUserSolution(item.Element("File").Attr("Name"), solutionGalleryItemId);
        }

        public void Remove(SPUserSolution solution)
        {
            XElement item = Items(true).First(i => i.Attr("Id") == solution.ItemId.ToString());
            FarmStore.Change(_ => item.SetAttributeValue("Activated", null));
        }

        public IEnumerator GetEnumerator()
        {
            return Items(true).Select(i => new SPUserSolution(i.Element("File").Attr("Name"), int.Parse(i.Attr("Id")))).GetEnumerator();
        }
    }
}

namespace Microsoft.SharePoint.Navigation
{
    public class SPNavigation
    {
        readonly SPWeb web;

        internal SPNavigation(SPWeb web) { this.web = web; }

        /// <summary>Whether the web shows its parent's top navigation bar.</summary>
        public bool UseShared
        {
            get { return web.Existing.Flag("UseSharedNavigation"); }
            set { FarmStore.Change(_ => web.Existing.SetAttributeValue("UseSharedNavigation", value ? "true" : "false")); }
        }

        public SPNavigationNodeCollection TopNavigationBar { get { return new SPNavigationNodeCollection(web); } }
    }

    public class SPNavigationNode
    {
        public SPNavigationNode(string title, string url)
        {
            Title = title;
            Url = url;
        }

        public string Title { get; private set; }

        public string Url { get; private set; }
    }

    public class SPNavigationNodeCollection
    {
        readonly SPWeb web;

        internal SPNavigationNodeCollection(SPWeb web) { this.web = web; }

        XElement Bar
        {
            get
            {
                XElement bar = web.Existing.Element("TopNavigationBar");
                if (bar == null)
                    web.Existing.Add(bar = new XElement("TopNavigationBar"));
                return bar;
            }
        }

        static XElement Node(SPNavigationNode node)
        {
            return new XElement("NavigationNode", new XAttribute("Title", node.Title), new XAttribute("Url", node.Url));
        }

        public SPNavigationNode AddAsFirst(SPNavigationNode node)
        {
            FarmStore.Change(_ => Bar.AddFirst(Node(node)));
            return node;
        }

        public SPNavigationNode AddAsLast(SPNavigationNode node)
        {
            FarmStore.Change(_ => Bar.Add(Node(node)));
            return node;
        }
    }
}
