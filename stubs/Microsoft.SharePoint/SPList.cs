// Stand-in for SharePoint's lists, views, fields, items and files (see FarmStore.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public enum SPBaseType { GenericList, DocumentLibrary }

    public enum SPFieldType { Invalid, Counter, Text, Note, DateTime, Choice, Lookup, Boolean, Number, URL, Computed, File, User }

    public class SPListCollection : IEnumerable
    {
        readonly SPWeb web;
        readonly XElement[] lists;

        internal SPListCollection(SPWeb web, IEnumerable<XElement> lists)
        {
            this.web = web;
            this.lists = lists.ToArray();
        }

        public SPList TryGetList(string listTitle)
        {
            XElement list = lists.FirstOrDefault(l => l.Attr("Title") == listTitle);
            return list == null ? null : SPList.Create(web, list);
        }

        public SPList this[string strListName]
        {
            get
            {
                XElement list = lists.FirstOrDefault(l => l.Attr("Title") == strListName);
                if (list == null)
                    throw new ArgumentException(string.Format("List '{0}' does not exist at site with URL '{1}'.", strListName, web.Url));
                return SPList.Create(web, list);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return lists.Select(l => SPList.Create(web, l)).GetEnumerator();
        }
    }

    public class SPList
    {
        internal readonly XElement Element;
        readonly SPWeb web;

        internal SPList(SPWeb web, XElement element)
        {
            this.web = web;
            Element = element;
        }

        internal static SPList Create(SPWeb web, XElement element)
        {
            return element.Attr("BaseType") == "DocumentLibrary" ? new SPDocumentLibrary(web, element) : new SPList(web, element);
        }

        public string Title { get { return Element.Attr("Title"); } }

        public bool Hidden { get { return Element.Flag("Hidden"); } }

        public int ItemCount { get { return FarmStore.Snapshot(_ => Element.Elements("Item")).Length; } }

        public SPWeb ParentWeb { get { return web; } }

        /// <summary>The list's folder URL relative to its web.</summary>
        internal static string FolderOf(XElement list) { return list.Attr("Url", list.Attr("Title")); }

        public SPFolder RootFolder { get { return new SPFolder(new SPFileCollection(web, Element, FolderOf(Element))); } }

        public SPViewCollection Views { get { return new SPViewCollection(FarmStore.Snapshot(_ => Element.Elements("View")).Select(v => new SPView(v))); } }

        public SPFieldCollection Fields { get { return new SPFieldCollection(FarmStore.Snapshot(_ => Element.Elements("Field")).Select(f => new SPField(f))); } }

        public SPListItemCollection Items { get { return new SPListItemCollection(FarmStore.Snapshot(_ => Element.Elements("Item")).Select(i => new SPListItem(this, i))); } }

        /// <summary>The items in the order the query's OrderBy asks for (none: list order).</summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            IEnumerable<SPListItem> items = Items.Cast<SPListItem>();
            XElement orderBy = null;
            // Only the first FieldRef anywhere in the CAML text becomes the sort key, compared as
            // an ordinal string. Where filters, row limits and further sort fields are ignored,
            // whereas SharePoint filters by Where and sorts each field by its type.
            if (!string.IsNullOrEmpty(query.Query))
                orderBy = XElement.Parse("<Query>" + query.Query + "</Query>").Descendants("FieldRef").FirstOrDefault();
            if (orderBy != null)
            {
                string name = orderBy.Attr("Name");
                Func<SPListItem, string> key = i => name == "Created" ? i.Element.Attr("Created", string.Empty) : Convert.ToString(i[name]);
                items = string.Equals(orderBy.Attr("Ascending", "TRUE"), "FALSE", StringComparison.OrdinalIgnoreCase)
                    ? items.OrderByDescending(key, StringComparer.Ordinal)
                    : items.OrderBy(key, StringComparer.Ordinal);
            }
            return new SPListItemCollection(items);
        }
    }

    public class SPDocumentLibrary : SPList
    {
        internal SPDocumentLibrary(SPWeb web, XElement element) : base(web, element) { }
    }

    public class SPViewCollection : IEnumerable
    {
        readonly SPView[] views;

        internal SPViewCollection(IEnumerable<SPView> views) { this.views = views.ToArray(); }

        public IEnumerator GetEnumerator() { return views.GetEnumerator(); }
    }

    public class SPView
    {
        readonly XElement element;
        readonly SPViewFieldCollection viewFields;

        internal SPView(XElement element)
        {
            this.element = element;
            viewFields = new SPViewFieldCollection(FarmStore.Snapshot(_ => element.Elements("ViewField")).Select(f => f.Attr("Name")));
        }

        public string Title { get { return element.Attr("Title", string.Empty); } }

        public bool PersonalView { get { return element.Flag("Personal"); } }

        public string Type { get { return element.Attr("Type", "HTML"); } }

        public bool Hidden { get { return element.Flag("Hidden"); } }

        /// <summary>The view's fields; additions last as long as this view object (SharePoint keeps them only on SPView.Update).</summary>
        public SPViewFieldCollection ViewFields { get { return viewFields; } }
    }

    public class SPViewFieldCollection
    {
        readonly List<string> names;

        internal SPViewFieldCollection(IEnumerable<string> names) { this.names = names.ToList(); }

        public int Count { get { return names.Count; } }

        public void Add(string strField) { names.Add(strField); }
    }

    public class SPFieldCollection : IEnumerable
    {
        readonly SPField[] fields;

        internal SPFieldCollection(IEnumerable<SPField> fields) { this.fields = fields.ToArray(); }

        public SPField GetFieldByInternalName(string strName)
        {
            SPField field = fields.FirstOrDefault(f => f.InternalName == strName);
            if (field == null)
                throw new ArgumentException("Value does not fall within the expected range.");
            return field;
        }

        public IEnumerator GetEnumerator() { return fields.GetEnumerator(); }
    }

    public class SPField
    {
        readonly XElement element;

        internal SPField(XElement element) { this.element = element; }

        public string InternalName { get { return element.Attr("InternalName"); } }

        public string Title { get { return element.Attr("Title", InternalName); } }

        public bool Hidden { get { return element.Flag("Hidden"); } }

        public SPFieldType Type { get { return (SPFieldType)Enum.Parse(typeof(SPFieldType), element.Attr("Type", "Text")); } }
    }

    public class SPFieldUrlValue
    {
        /// <summary>Reads SharePoint's "url, description" text.</summary>
        public SPFieldUrlValue(string fieldValue)
        {
            int comma = fieldValue.IndexOf(", ", StringComparison.Ordinal);
            // Only the part before the first ", " is kept, while SharePoint's class also exposes
            // the text after it as Description.
            Url = comma < 0 ? fieldValue : fieldValue.Substring(0, comma);
        }

        public string Url { get; private set; }
    }

    public class SPQuery
    {
        public SPQuery() { }

        /// <summary>A query over the view's items.</summary>
        public SPQuery(SPView view) { }

        public string Query { get; set; }
    }

    public class SPListItemCollection : IEnumerable
    {
        readonly SPListItem[] items;

        internal SPListItemCollection(IEnumerable<SPListItem> items) { this.items = items.ToArray(); }

        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class SPListItem
    {
        internal readonly XElement Element;
        readonly SPList list;

        internal SPListItem(SPList list, XElement element)
        {
            this.list = list;
            Element = element;
        }

        public int ID { get { return int.Parse(Element.Attr("Id")); } }

        SPField Field(string fieldName)
        {
            SPField[] fields = list.Fields.Cast<SPField>().ToArray();
            SPField field = fields.FirstOrDefault(f => f.InternalName == fieldName) ?? fields.FirstOrDefault(f => f.Title == fieldName);
            if (field == null)
                throw new ArgumentException("Value does not fall within the expected range.");
            return field;
        }

        /// <summary>A value by the field's internal name or title; null when the item has none. Update writes
        /// set values back.</summary>
        public object this[string fieldName]
        {
            get
            {
                string name = Field(fieldName).InternalName;
                XElement value = FarmStore.Locked(_ => Element.Elements("Value").FirstOrDefault(v => v.Attr("Name") == name));
                // Values come back as the stored strings whatever the field's type, where
                // SharePoint gives typed values such as DateTime, double or bool.
                return value == null ? null : value.Value;
            }
            set
            {
                string name = Field(fieldName).InternalName;
                // The change lands in the shared in-memory farm at once, so other objects over the
                // same item read it before Update, which then only writes the file. SharePoint
                // keeps unsaved values inside this item object until Update.
                FarmStore.Locked(_ =>
                {
                    Element.Elements("Value").Where(v => v.Attr("Name") == name).Remove();
                    if (value != null)
                        Element.Add(new XElement("Value", new XAttribute("Name", name), value.ToString()));
                    return 0;
                });
            }
        }

        public void Update() { FarmStore.Change(_ => { }); }

        public SPFile File
        {
            get
            {
                XElement file = Element.Element("File");
                return file == null ? null : new SPFile(list.ParentWeb, file, SPList.FolderOf(list.Element) + "/" + file.Attr("Name"));
            }
        }
    }

    public class SPFolder
    {
        readonly SPFileCollection files;

        internal SPFolder(SPFileCollection files) { this.files = files; }

        /// <summary>The folder's URL relative to its web.</summary>
        public string Url { get { return files.FolderUrl; } }

        public SPFileCollection Files { get { return files; } }
    }

    /// <summary>The files of a list (its items' files and the files of its folders, such as Forms) or of a web's root folder.</summary>
    public class SPFileCollection : IEnumerable
    {
        readonly SPWeb web;
        readonly XElement owner;
        internal readonly string FolderUrl;

        internal SPFileCollection(SPWeb web, XElement owner, string folderUrl)
        {
            this.web = web;
            this.owner = owner;
            FolderUrl = folderUrl;
        }

        string Relative(string url)
        {
            url = url.Replace('\\', '/').Trim('/');
            return FolderUrl.Length > 0 && url.StartsWith(FolderUrl + "/", StringComparison.OrdinalIgnoreCase) ? url.Substring(FolderUrl.Length + 1) : url;
        }

        string Absolute(string relative) { return FolderUrl.Length == 0 ? relative : FolderUrl + "/" + relative; }

        SPFile[] Files
        {
            get
            {
                return FarmStore.Locked(_ => owner.Elements("Item").Elements("File").Select(f => new SPFile(web, f, Absolute(f.Attr("Name"))))
                    .Concat(owner.Elements("File").Select(f => new SPFile(web, f, Absolute(f.Attr("Url"))))).ToArray());
            }
        }

        public int Count { get { return Files.Length; } }

        /// <summary>The file by its name or URL; one that is not there answers Exists = false.</summary>
        public SPFile this[string urlOfFile] { get { return Find(urlOfFile); } }

        internal SPFile Find(string url)
        {
            string relative = Relative(url);
            return Files.FirstOrDefault(f => Relative(f.Url).Equals(relative, StringComparison.OrdinalIgnoreCase)) ?? new SPFile(web, null, Absolute(relative));
        }

        /// <summary>Adds a file: in a list, as a new item.</summary>
        public SPFile Add(string urlOfFile, byte[] file)
        {
            string relative = Relative(urlOfFile);
            if (Find(relative).Exists)
                throw new InvalidOperationException(string.Format("A file with the name {0} already exists.", Absolute(relative)));
            XElement element = null;
            FarmStore.Change(_ =>
            {
                if (owner.Name == "List" && !relative.Contains("/"))
                {
                    // The new ID is the highest present Id plus one (1 in an empty list), so
                    // deleting the newest item lets its ID be given out again, unlike SharePoint,
                    // which never reuses item IDs.
                    int id = owner.Elements("Item").Select(i => int.Parse(i.Attr("Id"))).DefaultIfEmpty(0).Max() + 1;
                    owner.Add(new XElement("Item", new XAttribute("Id", id), new XAttribute("Created", DateTime.Now.ToString("s")),
                        element = new XElement("File", new XAttribute("Name", relative))));
                }
                else
                    owner.Add(element = new XElement("File", new XAttribute("Url", relative)));
                SPFile.SetContent(element, file);
            });
            return new SPFile(web, element, Absolute(relative));
        }

        public IEnumerator GetEnumerator() { return Files.GetEnumerator(); }
    }

    /// <summary>A file; its content is the element's text, or base64 text when the element says so.</summary>
    public class SPFile
    {
        readonly SPWeb web;
        readonly XElement element;

        internal SPFile(SPWeb web, XElement element, string url)
        {
            this.web = web;
            this.element = element;
            Url = url;
        }

        public bool Exists { get { return element != null && FarmStore.Locked(_ => element.Parent != null); } }

        XElement Existing
        {
            get
            {
                if (!Exists)
                    throw new FileNotFoundException(string.Format("The file {0} does not exist.", Url));
                return element;
            }
        }

        public string Name { get { return Url.Substring(Url.LastIndexOf('/') + 1); } }

        /// <summary>The file's URL relative to its web.</summary>
        public string Url { get; private set; }

        /// <summary>The list item of a file in a list, else null.</summary>
        public SPListItem Item
        {
            get
            {
                XElement item = Existing.Parent;
                return item.Name != "Item" ? null : new SPListItem(SPList.Create(web, item.Parent), item);
            }
        }

        public void Delete()
        {
            XElement file = Existing;
            FarmStore.Change(_ => (file.Parent.Name == "Item" ? file.Parent : file).Remove());
        }

        public Stream OpenBinaryStream()
        {
            XElement file = Existing;
            return new MemoryStream(FarmStore.Locked(_ => file.Attr("Encoding") == "base64"
                ? Convert.FromBase64String(file.Value) : System.Text.Encoding.UTF8.GetBytes(file.Value)));
        }

        public void SaveBinary(byte[] file)
        {
            XElement element = Existing;
            FarmStore.Change(_ => SetContent(element, file));
        }

        internal static void SetContent(XElement element, byte[] content)
        {
            string text = null;
            try
            {
                // A leading byte order mark is stripped from text content, so OpenBinaryStream
                // then returns the bytes without it, whereas SharePoint returns a file's bytes as
                // saved.
                text = new System.Text.UTF8Encoding(false, true).GetString(content).TrimStart('\uFEFF');
                if (text.Any(c => char.IsControl(c) && c != '\r' && c != '\n' && c != '\t'))
                    text = null;
            }
            catch (ArgumentException)
            {
            }
            element.SetAttributeValue("Encoding", text == null ? "base64" : null);
            element.Value = text ?? Convert.ToBase64String(content);
        }
    }
}
