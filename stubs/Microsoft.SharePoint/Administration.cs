// Stand-in for SharePoint's farm administration objects (see FarmStore.cs).
using System;
using System.Collections;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPFarm
    {
        readonly XElement element;
        readonly Hashtable properties = new Hashtable();

        SPFarm(XElement element)
        {
            this.element = element;
            foreach (XElement p in element.Elements("Property"))
                properties[p.Attr("Key")] = PropertyValue(p);
        }

        public static SPFarm Local { get { return new SPFarm(FarmStore.Root); } }

        public Version BuildVersion { get { return new Version(element.Attr("BuildVersion")); } }

        /// <summary>The farm's property bag; Update writes it back.</summary>
        public Hashtable Properties { get { return properties; } }

        public void Update()
        {
            element.Elements("Property").Remove();
            foreach (DictionaryEntry entry in properties)
                if (entry.Value != null)
                    element.Add(new XElement("Property", new XAttribute("Key", entry.Key),
                        new XAttribute("Type", entry.Value.GetType().Name), new XAttribute("Value", entry.Value)));
            FarmStore.Save();
        }

        static object PropertyValue(XElement property)
        {
            string value = property.Attr("Value");
            switch (property.Attr("Type"))
            {
                case "Version": return new Version(value);
                case "Int32": return int.Parse(value);
                case "Boolean": return bool.Parse(value);
                default: return value;
            }
        }
    }

    public class SPWebApplication
    {
        internal readonly XElement Element;

        internal SPWebApplication(XElement element) { Element = element; }

        public Guid Id { get { return Element.Id(); } }

        public string Name { get { return Element.Attr("Name"); } }

        public string DisplayName { get { return Element.Attr("DisplayName", Name); } }

        public override bool Equals(object obj)
        {
            SPWebApplication other = obj as SPWebApplication;
            return other != null && other.Id == Id;
        }

        public override int GetHashCode() { return Id.GetHashCode(); }
    }
}
