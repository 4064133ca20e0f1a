// Stand-in for SharePoint's lists, views, fields, items and files (see FarmStore.cs).
using System;
using System.Collections;
using System.Collections.Generic;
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

        public int Count { get { return lists.Length; } }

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

        public int ItemCount { get { return Element.Elements("Item").Count(); } }

        public SPWeb ParentWeb { get { return web; } }

        /// <summary>The list's folder URL relative to its web.</summary>
        internal string FolderUrl { get { return Element.Attr("Url", Title); } }

        public SPViewCollection Views { get { return new SPViewCollection(Element.Elements("View").Select(v => new SPView(v))); } }

        public SPFieldCollection Fields { get { return new SPFieldCollection(Element.Elements("Field").Select(f => new SPField(f))); } }

        public SPListItemCollection Items { get { return new SPListItemCollection(Element.Elements("Item").Select(i => new SPListItem(this, i))); } }

        /// <summary>The items in the order the query's OrderBy asks for (none: list order).</summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            IEnumerable<SPListItem> items = Items.Cast<SPListItem>();
            XElement orderBy = null;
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
            viewFields = new SPViewFieldCollection(element.Elements("ViewField").Select(f => f.Attr("Name")));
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

        /// <summary>A value by the field's internal name or title; null when the item has none.</summary>
        public object this[string fieldName]
        {
            get
            {
                SPField field = list.Fields.Cast<SPField>().FirstOrDefault(f => f.InternalName == fieldName)
                    ?? list.Fields.Cast<SPField>().FirstOrDefault(f => f.Title == fieldName);
                if (field == null)
                    throw new ArgumentException("Value does not fall within the expected range.");
                XElement value = Element.Elements("Value").FirstOrDefault(v => v.Attr("Name") == field.InternalName);
                return value == null ? null : value.Value;
            }
        }

        public SPFile File
        {
            get
            {
                XElement file = Element.Element("File");
                return file == null ? null : new SPFile(list.FolderUrl + "/" + file.Attr("Name"), file);
            }
        }
    }

    public class SPFile
    {
        readonly XElement element;

        internal SPFile(string url, XElement element)
        {
            Url = url;
            this.element = element;
        }

        public string Name { get { return element.Attr("Name"); } }

        /// <summary>The file's URL relative to its web.</summary>
        public string Url { get; private set; }
    }
}
