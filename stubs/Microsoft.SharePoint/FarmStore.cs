// Stand-in for SharePoint (assembly Microsoft.SharePoint), not SharePoint itself: one XML file is the
// whole farm. Its path comes from the environment variable SPFARM (default farm.xml in the current
// folder). Every stand-in object is a thin view of its element, and every change is written back to
// the file at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    internal static class FarmStore
    {
        static readonly object sync = new object();
        static XDocument document;
        static string loadedPath;
        static DateTime loadedStamp;

        internal static string Path
        {
            get { return System.IO.Path.GetFullPath(Environment.GetEnvironmentVariable("SPFARM") ?? "farm.xml"); }
        }

        /// <summary>The farm element, read again when the file changed since it was last read or written.</summary>
        internal static XElement Root
        {
            get
            {
                lock (sync)
                {
                    string path = Path;
                    if (!File.Exists(path))
                        throw new FileNotFoundException("The farm file does not exist.", path);
                    if (document == null || path != loadedPath || File.GetLastWriteTimeUtc(path) != loadedStamp)
                    {
                        document = XDocument.Load(path);
                        loadedPath = path;
                        loadedStamp = File.GetLastWriteTimeUtc(path);
                    }
                    return document.Root;
                }
            }
        }

        internal static void Save()
        {
            lock (sync)
            {
                document.Save(loadedPath);
                loadedStamp = File.GetLastWriteTimeUtc(loadedPath);
            }
        }

        /// <summary>
        /// Reads the farm under its lock, so that a timer job running on another thread changes
        /// nothing meanwhile.
        /// </summary>
        internal static T Locked<T>(Func<XElement, T> read)
        {
            lock (sync)
            {
                return read(Root);
            }
        }

        /// <summary>
        /// Changes the farm under its lock and writes it back.
        /// </summary>
        internal static void Change(Action<XElement> change)
        {
            lock (sync)
            {
                change(Root);
                Save();
            }
        }

        internal static XElement[] Snapshot(Func<XElement, IEnumerable<XElement>> select)
        {
            return Locked(root => select(root).ToArray());
        }

        internal static string Attr(this XElement element, string name, string fallback = null)
        {
            XAttribute a = element == null ? null : element.Attribute(name);
            return a == null ? fallback : a.Value;
        }

        internal static bool Flag(this XElement element, string name)
        {
            return string.Equals(element.Attr(name), "true", StringComparison.OrdinalIgnoreCase);
        }

        internal static Guid Id(this XElement element)
        {
            return new Guid(element.Attr("Id"));
        }

        /// <summary>The absolute URL without a trailing slash.</summary>
        internal static string Trim(string url)
        {
            return url.TrimEnd('/', '\\');
        }

        /// <summary>True when url is prefix itself or lies below it.</summary>
        internal static bool IsUnder(string url, string prefix)
        {
            url = Trim(url);
            prefix = Trim(prefix);
            return url.Equals(prefix, StringComparison.OrdinalIgnoreCase)
                || url.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The element of elements whose Url holds url, the longest one, or null.</summary>
        internal static XElement Nearest(IEnumerable<XElement> elements, string url)
        {
            return elements.Where(e => IsUnder(url, e.Attr("Url")))
                .OrderByDescending(e => Trim(e.Attr("Url")).Length).FirstOrDefault();
        }
    }
}
