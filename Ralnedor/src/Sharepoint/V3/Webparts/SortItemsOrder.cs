/*
 * Names the sort directions Ascending and Descending, plus None for no chosen direction; None
 * comes first, so it is the enum's default value of zero.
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
using Ralnedor.Localization;

namespace Ralnedor.Sharepoint.V3.Webparts {
    public enum SortItemsOrder
    {
        None, Ascending, Descending
    }
}
