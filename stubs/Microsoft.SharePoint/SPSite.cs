// Stand-in for SharePoint's SPSite, SPWeb, SPWebCollection and SPContext (see FarmStore.cs).
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public class SPSite : IDisposable
    {
        internal readonly XElement Element;
        readonly string requestUrl;

        /// <summary>Opens the site collection that holds requestUrl, as SharePoint does.</summary>
        public SPSite(string requestUrl)
        {
            this.requestUrl = FarmStore.Trim(requestUrl);
            Element = FarmStore.Nearest(FarmStore.Root.Descendants("Site"), this.requestUrl);
            if (Element == null)
                throw new FileNotFoundException(string.Format("The site {0} could not be found in the Web application.", requestUrl));
        }

        public string Url { get { return FarmStore.Trim(Element.Attr("Url")); } }

        public bool CatchAccessDeniedException { get; set; }

        public SPWeb RootWeb { get { return new SPWeb(this, Element.Element("Web")); } }

        public SPWebCollection AllWebs { get { return new SPWebCollection(this, Element.Descendants("Web")); } }

        public SPWebApplication WebApplication { get { return new SPWebApplication(Element.Parent); } }

        /// <summary>The web that the URL this site was opened with names, or the nearest one above it.</summary>
        public SPWeb OpenWeb()
        {
            return new SPWeb(this, FarmStore.Nearest(Element.Descendants("Web"), requestUrl));
        }

        /// <summary>Opens the web at a server-relative ("/...") or site-relative URL; Exists tells whether it is there.</summary>
        public SPWeb OpenWeb(string strUrl)
        {
            return new SPWeb(this, FindWeb(strUrl));
        }

        internal XElement FindWeb(string url)
        {
            url = url.Replace('\\', '/');
            string absolute = url.StartsWith("/")
                ? new Uri(new Uri(Url), url).ToString()
                : Url + "/" + url;
            absolute = FarmStore.Trim(absolute);
            return Element.Descendants("Web").FirstOrDefault(w =>
                FarmStore.Trim(w.Attr("Url")).Equals(absolute, StringComparison.OrdinalIgnoreCase));
        }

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

        XElement Existing
        {
            get
            {
                if (Element == null)
                    throw new FileNotFoundException("There is no Web with this URL.");
                return Element;
            }
        }

        public bool Exists { get { return Element != null; } }

        public SPSite Site { get { return site; } }

        public string Url { get { return FarmStore.Trim(Existing.Attr("Url")); } }

        public string Title { get { return Existing.Attr("Title", string.Empty); } }

        public string ServerRelativeUrl
        {
            get { string path = new Uri(Url).AbsolutePath.TrimEnd('/'); return path.Length == 0 ? "/" : path; }
        }

        public uint Language { get { return uint.Parse(Existing.Attr("Language", "1033")); } }

        public SPWebCollection Webs { get { return new SPWebCollection(site, Existing.Elements("Web")); } }

        public SPListCollection Lists { get { return new SPListCollection(this, Existing.Elements("List")); } }

        public SPListCollection GetListsOfType(SPBaseType baseType)
        {
            return new SPListCollection(this, Existing.Elements("List").Where(l => l.Attr("BaseType", "GenericList") == baseType.ToString()));
        }

        public void Close() { }

        public void Dispose() { }
    }

    public class SPWebCollection : IEnumerable
    {
        readonly SPSite site;
        readonly XElement[] webs;

        internal SPWebCollection(SPSite site, System.Collections.Generic.IEnumerable<XElement> webs)
        {
            this.site = site;
            this.webs = webs.ToArray();
        }

        public int Count { get { return webs.Length; } }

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
