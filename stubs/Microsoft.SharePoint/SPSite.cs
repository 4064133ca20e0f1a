// Stand-in for SharePoint's SPSite, SPWeb, SPWebCollection and SPContext (see FarmStore.cs).
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;

namespace Microsoft.SharePoint
{
    public enum SPListTemplateType { WebTemplateCatalog = 111, SolutionCatalog = 121 }

    [Flags]
    public enum SPBasePermissions : long { ManageSubwebs = 0x800000 }

    public class SPSite : IDisposable
    {
        internal readonly XElement Element;
        readonly string requestUrl;

        /// <summary>Opens the site collection that holds requestUrl, as SharePoint does.</summary>
        public SPSite(string requestUrl)
        {
            this.requestUrl = FarmStore.Trim(requestUrl);
            Element = FarmStore.Locked(r => FarmStore.Nearest(r.Descendants("Site"), this.requestUrl));
            if (Element == null)
                throw new FileNotFoundException(string.Format("The site {0} could not be found in the Web application.", requestUrl));
        }

        public SPSite(Guid id) : this(FarmStore.Locked(r => r.Descendants("Site").First(s => s.Id() == id)).Attr("Url")) { }

        public Guid ID { get { return Element.Id(); } }

        public string Url { get { return FarmStore.Trim(Element.Attr("Url")); } }

        /// <summary>
        /// CatchAccessDeniedException is only stored in this stub, and nothing shown here reads it.
        /// In SharePoint it decides whether an access-denied error sends the user to the
        /// access-denied page.
        /// </summary>
        public bool CatchAccessDeniedException { get; set; }

        public SPWeb RootWeb { get { return new SPWeb(this, Element.Element("Web")); } }

        public SPWebCollection AllWebs { get { return new SPWebCollection(this, FarmStore.Snapshot(_ => Element.Descendants("Web"))); } }

        public SPWebApplication WebApplication { get { return new SPWebApplication(Element.Parent); } }

        public SPFeatureCollection Features { get { return new SPFeatureCollection(Element, SPFeatureScope.Site); } }

        public SPUserSolutionCollection Solutions { get { return new SPUserSolutionCollection(this); } }

        /// <summary>A gallery of the site collection (a list of its root web).</summary>
        public SPList GetCatalog(SPListTemplateType typeCatalog)
        {
            XElement list = FarmStore.Locked(_ => Element.Element("Web").Elements("List").FirstOrDefault(l => l.Attr("Catalog") == typeCatalog.ToString()));
            if (list == null)
                throw new FileNotFoundException("The site collection has no " + typeCatalog + ".");
            return SPList.Create(RootWeb, list);
        }

        /// <summary>The web that the URL this site was opened with names, or the nearest one above it.</summary>
        public SPWeb OpenWeb()
        {
            return new SPWeb(this, FarmStore.Locked(_ => FarmStore.Nearest(Element.Descendants("Web"), requestUrl)));
        }

        /// <summary>Opens the web at a server-relative ("/...") or site-relative URL; Exists tells whether it is there.</summary>
        public SPWeb OpenWeb(string strUrl)
        {
            return new SPWeb(this, FindWeb(strUrl));
        }

        internal XElement FindWeb(string url)
        {
            url = url.Replace('\\', '/');
            string absolute = FarmStore.Trim(url.StartsWith("/") ? new Uri(new Uri(Url), url).ToString() : Url + "/" + url);
            return FarmStore.Locked(_ => Element.Descendants("Web").FirstOrDefault(w =>
                FarmStore.Trim(w.Attr("Url")).Equals(absolute, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Close and Dispose do nothing in this stub. SharePoint's SPSite releases the site
        /// collection's resources there.
        /// </summary>
        public void Close() { }

        public void Dispose() { }
    }

    public class SPWeb : IDisposable
    {
        internal readonly XElement Element;
        readonly SPSite site;

        internal SPWeb(SPSite site, XElement element)
        {
            this.site = site;
            Element = element;
        }

        internal XElement Existing
        {
            get
            {
                if (Element == null || Element.Parent == null)
                    throw new FileNotFoundException("There is no Web with this URL.");
                return Element;
            }
        }

        public bool Exists { get { return Element != null && FarmStore.Locked(_ => Element.Parent != null); } }

        public SPSite Site { get { return site; } }

        public string Url { get { return FarmStore.Trim(Existing.Attr("Url")); } }

        public string Title { get { return Existing.Attr("Title", string.Empty); } }

        public string ServerRelativeUrl
        {
            get { string path = new Uri(Url).AbsolutePath.TrimEnd('/'); return path.Length == 0 ? "/" : path; }
        }

        public uint Language { get { return uint.Parse(Existing.Attr("Language", "1033")); } }

        public SPWebCollection Webs { get { return new SPWebCollection(site, FarmStore.Snapshot(_ => Existing.Elements("Web")), this); } }

        public SPListCollection Lists { get { return new SPListCollection(this, FarmStore.Snapshot(_ => Existing.Elements("List"))); } }

        public SPListCollection GetListsOfType(SPBaseType baseType)
        {
            return new SPListCollection(this, FarmStore.Snapshot(_ => Existing.Elements("List").Where(l => l.Attr("BaseType", "GenericList") == baseType.ToString())));
        }

        /// <summary>The files in the web's own root folder.</summary>
        public SPFileCollection Files { get { return new SPFileCollection(this, Existing, string.Empty); } }

        /// <summary>A file by its URL relative to the web: in a list's folder, or in the web's root folder.</summary>
        public SPFile GetFile(string strUrl)
        {
            strUrl = strUrl.Replace('\\', '/').Trim('/');
            XElement list = FarmStore.Locked(_ => Existing.Elements("List").Where(l => strUrl.StartsWith(SPList.FolderOf(l) + "/", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(l => SPList.FolderOf(l).Length).FirstOrDefault());
            return list == null
                ? new SPFileCollection(this, Existing, string.Empty).Find(strUrl)
                : new SPFileCollection(this, list, SPList.FolderOf(list)).Find(strUrl);
        }

        public SPNavigation Navigation { get { return new SPNavigation(this); } }

        /// <summary>Writes the web's changed properties back (the stand-in writes each change at once).</summary>
        public void Update() { FarmStore.Change(_ => { }); }

        /// <summary>False where the farm file denies the current user the permission on this web.</summary>
        public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
        {
            return !FarmStore.Locked(_ => Existing.Elements("Deny").Any(d => d.Attr("Permission") == permissionMask.ToString()));
        }

        /// <summary>The web templates of the packages activated in the site collection's solution gallery.</summary>
        public SPWebTemplateCollection GetAvailableWebTemplates(uint lcid, bool doIncludeCrossLanguage)
        {
            // The lcid and doIncludeCrossLanguage arguments are ignored here, and no built-in
            // templates are listed. SharePoint filters the templates it returns by language.
            return new SPWebTemplateCollection(site.Solutions.OfType<SPUserSolution>()
                .Select(s => new SPWebTemplate(Path.GetFileNameWithoutExtension(s.Name), s.Name)));
        }

        public SPUser CurrentUser { get { return SPUser.Current(this); } }

        public SPGroupCollection SiteGroups { get { return new SPGroupCollection(this); } }

        public SPRoleDefinitionCollection RoleDefinitions { get { return new SPRoleDefinitionCollection(); } }

        public SPRoleAssignmentCollection RoleAssignments { get { return new SPRoleAssignmentCollection(this); } }

        public SPAlertCollection Alerts { get { return new SPAlertCollection(this); } }

        /// <summary>
        /// Close and Dispose do nothing in this stub. SharePoint's SPWeb releases the web's
        /// resources there.
        /// </summary>
        public void Close() { }

        public void Dispose() { }
    }

    public class SPWebCollection : IEnumerable
    {
        readonly SPSite site;
        readonly XElement[] webs;
        readonly SPWeb parent;

        internal SPWebCollection(SPSite site, XElement[] webs, SPWeb parent = null)
        {
            this.site = site;
            this.webs = webs;
            this.parent = parent;
        }

        /// <summary>A web of this collection by its URL relative to the site collection, server-relative URL or name;
        /// a web that is not there answers Exists = false.</summary>
        public SPWeb this[string strUrl]
        {
            get
            {
                XElement found = site.FindWeb(strUrl);
                if (found == null || !webs.Contains(found))
                    found = webs.FirstOrDefault(w => FarmStore.Trim(w.Attr("Url")).EndsWith("/" + strUrl.Trim('/'), StringComparison.OrdinalIgnoreCase));
                return new SPWeb(site, found);
            }
        }

        /// <summary>Creates a subweb from a web template; the farm file's TemplateContent for the template's package is
        /// what the template provisions.</summary>
        public SPWeb Add(string strWebUrl, string strTitle, string strDescription, uint nLCID, SPWebTemplate WebTemplate, bool useUniquePermissions, bool bConvertIfThere)
        {
            // bConvertIfThere is ignored here, so an address already in use always throws. In
            // SharePoint, true turns an existing folder at that URL into the new web.
            string url = parent.Url + "/" + strWebUrl.Trim('/');
            XElement web = null;
            FarmStore.Change(root =>
            {
                if (root.Descendants("Web").Any(w => FarmStore.Trim(w.Attr("Url")).Equals(url, StringComparison.OrdinalIgnoreCase)))
                    throw new InvalidOperationException(string.Format("The Web site address \"{0}\" is already in use.", url));
                XElement content = root.Elements("TemplateContent").FirstOrDefault(t => t.Attr("Package") == WebTemplate.Package);
                web = new XElement("Web", new XAttribute("Id", Guid.NewGuid()), new XAttribute("Url", url), new XAttribute("Title", strTitle),
                    new XAttribute("Description", strDescription ?? string.Empty), new XAttribute("Language", nLCID),
                    new XAttribute("Template", WebTemplate.Title), new XAttribute("UniquePermissions", useUniquePermissions ? "true" : "false"),
                    content == null ? new object[] { new XElement("File", new XAttribute("Url", "default.aspx")) } : content.Elements().Select(e => new XElement(e)).ToArray());
                parent.Existing.Add(web);
            });
            return new SPWeb(site, web);
        }

        public IEnumerator GetEnumerator()
        {
            return webs.Select(w => new SPWeb(site, w)).GetEnumerator();
        }
    }

    /// <summary>The request's site and web, found from HttpContext.Current's URL as on a server.</summary>
    public class SPContext
    {
        readonly SPSite site;
        readonly SPWeb web;

        SPContext(string url)
        {
            site = new SPSite(url);
            web = site.OpenWeb();
        }

        public static SPContext Current
        {
            get
            {
                HttpContext http = HttpContext.Current;
                if (http == null)
                    return null;
                SPContext context = http.Items["SPContext"] as SPContext;
                if (context == null)
                    http.Items["SPContext"] = context = new SPContext(http.Request.Url.GetLeftPart(UriPartial.Path));
                return context;
            }
        }

        public SPSite Site { get { return site; } }

        public SPWeb Web { get { return web; } }
    }
}
