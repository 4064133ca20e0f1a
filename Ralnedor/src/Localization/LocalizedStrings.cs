/*
 * Resolves localized text through SharePoint by prefixing a key with "$Resources:" and looking it
 * up in the current web's language, either in the Ralnedor.RandomImagePlus resource file or in the
 * shared core file.
 */
using System.Web;
using System.Web.Caching;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;
using System.Xml.XPath;
using System.Web.UI;
using System.Xml.Xsl;
using System.Web.UI.WebControls;
namespace Ralnedor.Localization
{
    internal static class LocalizedStrings
    {
        internal static string GetRandomImagePlusString(string resourceKey)
        {
			// Reads the language from SPContext.Current, so this only works inside a SharePoint
			// request where that context exists.
			return SPUtility.GetLocalizedString("$Resources:" + resourceKey, "Ralnedor.RandomImagePlus", SPContext.Current.Web.Language);
        }
        internal static string GetSharedString(string resourceKey)
        {
			return SPUtility.GetLocalizedString("$Resources:" + resourceKey, "core", SPContext.Current.Web.Language);
        }
    }
}
