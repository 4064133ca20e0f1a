// Stand-in for SharePoint's Microsoft.SharePoint.Utilities helpers (see FarmStore.cs).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        /// <summary>Resolves "$Resources:key" (or "$Resources:file,key") from Resources/&lt;file&gt;.&lt;culture&gt;.resx, else
        /// Resources/&lt;file&gt;.resx beside this assembly; any other text, or an unknown key, comes back as it is.</summary>
        public static string GetLocalizedString(string source, string defaultResourceFile, uint language)
        {
            const string prefix = "$Resources:";
            if (source == null || !source.StartsWith(prefix, StringComparison.Ordinal))
                return source;
            string key = source.Substring(prefix.Length), file = defaultResourceFile;
            int comma = key.IndexOf(',');
            if (comma >= 0)
            {
                file = key.Substring(0, comma);
                key = key.Substring(comma + 1);
            }
            string folder = Path.Combine(Path.GetDirectoryName(typeof(SPUtility).Assembly.Location), "Resources");
            string culture = new CultureInfo((int)language).Name;
            foreach (string path in new[] { Path.Combine(folder, file + "." + culture + ".resx"), Path.Combine(folder, file + ".resx") })
            {
                if (!File.Exists(path))
                    continue;
                XElement data = XDocument.Load(path).Root.Elements("data").FirstOrDefault(d => (string)d.Attribute("name") == key);
                if (data != null)
                    return (string)data.Element("value");
            }
            return source;
        }
    }

    public static class SPEncode
    {
        /// <summary>False for the characters SharePoint does not allow in a URL.</summary>
        public static bool IsLegalCharInUrl(char ch)
        {
            return !char.IsControl(ch) && "~\"#%&*:<>?/\\{|}".IndexOf(ch) < 0;
        }
    }

    public static class SPHttpUtility
    {
        public static string HtmlEncode(string value)
        {
            return WebUtility.HtmlEncode(value);
        }
    }
}
