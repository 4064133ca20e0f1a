using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Ralnedor.Localization;
using Ralnedor.SharePoint.V3.Trial;

namespace Ralnedor.Sharepoint.V3.Webparts
{
    /// <summary>
    /// Random image web part
    /// </summary>
    [XmlRootAttribute(Namespace = "http://www.vendor.example")]
    [ToolboxData("<{0}:RandomImagePlusWP runat=server></{0}:RandomImagePlusWP>")]
    [Guid("ABD0D3B8-FAAF-4d23-8478-6384BCE6D497")]
    public class RandomImagePlusWP : System.Web.UI.WebControls.WebParts.WebPart
    {        
        
        const string ProductName = "RandomImagePlusWP";

        private string _webUrl = string.Empty;
        private string _listName = string.Empty;
        private string _viewName = string.Empty;
        private bool _showLinks = false;
        private bool _trialEditMode;
        
        private string _linkColumnName = string.Empty;
        private string _linkTitleColumnName = string.Empty;
        private bool _showNews = false;
        private string _newsColumnName = string.Empty;
        private bool _randomize = true;
        private SortItemsOrder _sortByDate;
        private int _slideDelay = 5000;
        private int _transTime = 50;
        private int _imageWidth = -1;
        private int _imageHeight = -1;
        private HorizontalAlign _horizontalAlignment;
        private VerticalAlign _verticalAlignment;

        private bool expired = false;

        public RandomImagePlusWP()
        {
        }

       
        [WebBrowsable(false)]
        public string WebUrl
        {
            get { return _webUrl; }
            set { _webUrl = value; }
        }
        
        [WebBrowsable(false)]
        public string ListName
        {
            get { return _listName; }
            set { _listName = value; }
        }
        [WebBrowsable(false)]
        public string ViewName
        {
            get { return _viewName; }
            set { _viewName = value; }
        }
        [WebBrowsable(false)]
        public bool ShowLinks
        {
            get { return _showLinks; }
            set
            {
                _showLinks = value;
                if (_showLinks)
                {
                    ShowNews = false;
                }
            }
        }
        [WebBrowsable(false)]
        public string LinkColumnName
        {
            get { return _linkColumnName; }
            set { _linkColumnName = value; }
        }
        [WebBrowsable(false)]
        public string LinkTitleColumnName
        {
            get
            {
                return (_linkTitleColumnName != string.Empty) ? _linkTitleColumnName : ("File" + "Leaf"+"Ref");
            }
            set { _linkTitleColumnName = value; }
        }
        [WebBrowsable(false)]
        public bool ShowNews
        {
            get { return _showNews; }
            set
            {
                _showNews = value;
                if (_showNews)
                {
                    ShowLinks = false;
                }
            }
        }
        [WebBrowsable(false)]
        public string NewsColumnName
        {
            get { return _newsColumnName; }
            set { _newsColumnName = value; }
        }
        [WebBrowsable(false)]
        public bool Randomize
        {
            get { return _randomize; }
            set { _randomize = value; }
        }
        [WebBrowsable(false)]
        public SortItemsOrder SortByDate
        {
            get { return _sortByDate; }
            set { _sortByDate = value; }
        }
        [WebBrowsable(false)]
        public int SlideDelay
        {
            get { return _slideDelay; }
            set { _slideDelay = value; }
        }
        [WebBrowsable(false)]
        public int TransTime
        {
            get { return _transTime; }
            set { _transTime = value; }
        }
        [WebBrowsable(false)]
        public int ImageWidth
        {
            get { return _imageWidth; }
            set { _imageWidth = value; }
        }
        [WebBrowsable(false)]
        public int ImageHeight
        {
            get { return _imageHeight; }
            set { _imageHeight = value; }
        }
        [WebBrowsable(false)]
        public HorizontalAlign HorizontalAlignment
        {
            get { return _horizontalAlignment; }
            set { _horizontalAlignment = value; }
        }
        [WebBrowsable(false)]
        public VerticalAlign VerticalAlignment
        {
            get { return _verticalAlignment; }
            set { _verticalAlignment = value; }
        }
        

        protected override void Render(HtmlTextWriter writer)
        {
            SPWeb web = null;
            SPSite site = null;
            string errormessage=string.Empty;
            bool isContextWeb = true;
            try
            {
                expired = !TrialHelper.IsOperational(ProductName, out _trialEditMode);
                if (expired)
                {
                    throw new Exception(LocalizedStrings.GetRandomImagePlusString("Expired") + " http://www.vendor.example");
                }


                 if(string.IsNullOrEmpty( WebUrl))
                {
                    web = SPContext.Current.Web;
                }
                else if (WebUrl.StartsWith("http") || WebUrl.StartsWith("https"))
                {
                    site = new SPSite(WebUrl);
                    site.CatchAccessDeniedException = false;
                    web = site.OpenWeb();
                    isContextWeb = false;
                }
                else if (WebUrl.StartsWith("/"))
                {
                    web = SPContext.Current.Site.AllWebs[WebUrl];
                    isContextWeb = false;
                }
                else
                {
                    web = SPContext.Current.Web.Webs[WebUrl];
                    isContextWeb = false;
                }



                SPListCollection lists = null;
                if (this.ShowNews)
                {
                    lists = web.Lists;
                }
                else
                {
                    lists = web.GetListsOfType(SPBaseType.DocumentLibrary);
                }

                SPList list = null;
                foreach (SPList l in lists)
                {
                    if (l.Title == ListName)
                    {
                        list = l;
                    }
                }
                if (list == null)
                {
                    errormessage = LocalizedStrings.GetRandomImagePlusString("LibraryNotFoundMSG");
                }
                else if (list.ItemCount == 0)
                {
                    errormessage = LocalizedStrings.GetRandomImagePlusString("EmptyLibraryMSG");
                }
                SPView view = null;
                if (list != null)
                {
                    if (!string.IsNullOrEmpty(ViewName))
                    {
                        foreach (SPView v in list.Views)
                        {
                            if (v.Title == ViewName)
                            {
                                view = v;
                            }
                        }
                        if (view == null)
                        {
                            errormessage += "<br>"+LocalizedStrings.GetRandomImagePlusString("ViewNotFoundMSG");
                        }
                    }
                }

                if (ShowNews && list != null)
                {
                    try
                    {
                        list.Fields.GetFieldByInternalName(NewsColumnName);
                    }
                    catch (ArgumentException ae)
                    {
                        throw new Exception(LocalizedStrings.GetRandomImagePlusString("ColumnNotFoundMSG"), ae);

                    }
                    catch (Exception ex)
                    {
                        throw new Exception(LocalizedStrings.GetRandomImagePlusString("ColumnProblemMSG"), ex);
                    }
                    if (view != null)
                    {
                        view.ViewFields.Add(NewsColumnName);                        
                    }
                }
                if (ShowLinks && list != null)
                {
                    try
                    {
                        SPField linkColumn = list.Fields.GetFieldByInternalName(LinkColumnName);
                        SPField linkTitleColumn = list.Fields.GetFieldByInternalName(LinkTitleColumnName);
                    }
                    catch (ArgumentException ae)
                    {
                        throw new Exception(LocalizedStrings.GetRandomImagePlusString("ColumnNotFoundMSG"), ae);

                    }
                    catch (Exception ex)
                    {
                        throw new Exception(LocalizedStrings.GetRandomImagePlusString("ColumnProblemMSG"), ex);
                    }
                    if (view != null)
                    {
                        
                        view.ViewFields.Add(LinkTitleColumnName);
                        view.ViewFields.Add(LinkColumnName);
                    }
                }
                if (!errormessage.Equals(string.Empty))
                {
                    writer.WriteLine("<span class='ms-error'>" + errormessage + "</span>");
                    return;
                }
                
                StringBuilder rotatorImages = new StringBuilder();
                rotatorImages.AppendFormat(
                                @"
                                <script language=""javascript"">
                                // Set slideShowSpeed (milliseconds)
                                var _WPQ_slideShowSpeed = {0};
                                // Duration of crossfade (seconds)
                                var _WPQ_crossFadeDuration = {1};
                                // Specify the image files
                                var _WPQ_Pic = new Array();
                                // to add more images, just continue
                                // the pattern, adding to the array below
                                ", this.SlideDelay, this.TransTime);

                SPListItemCollection items = null;

               
                if (Randomize == false && this.SortByDate != SortItemsOrder.None)
                {
                   if (view != null)
                   {
                       SPQuery query = new SPQuery(view);
                       items = list.GetItems(query);
                   }
                   else
                   {
                       SPQuery query = new SPQuery();
                       query.Query = string.Format(
                        "<OrderBy><FieldRef Name=\"Created\" Ascending=\"{0}\"></FieldRef></OrderBy>",
                        this.SortByDate == SortItemsOrder.Ascending ? "TRUE" : "FALSE");
                       items = list.GetItems(query);
                   }
                   
                }
                else
                {
                   
                    
                    if (view != null)
                    {
                        SPQuery query = new SPQuery(view);
                        items = list.GetItems(query);
                    }
                    else
                    {
                        items = list.Items;
                    }
                    
                }

                int i = 0;
                if (this.ShowNews)
                {
                    string columnName = list.Fields.GetFieldByInternalName(NewsColumnName).Title;
                    foreach (SPListItem item in items)
                    {
                        if (item[columnName] != null)
                        {
                            
                            rotatorImages.AppendFormat("_WPQ_Pic[{0}] = '{1}';\n", i++, item[columnName].ToString().Replace("\r\n", "").Replace("%", "%25").Replace("\\", "%5C").Replace("\r", "%0D").Replace("\n", "%0A").Replace("'", "%27"));
                        }
                    }
                }
                else if (this.ShowLinks)
                {
                    string imageFormatString = "";
                    if (ImageWidth > -1)
                        imageFormatString += " width=" + ImageWidth.ToString();
                    if (ImageHeight > -1)
                        imageFormatString += " height=" + ImageHeight.ToString();

                    string format = "_WPQ_Pic[{0}] = \"<table><tr><td align=center><a href='{3}'>{4}</a></td></tr><tr><td><img " + imageFormatString + " src='{1}/{2}' /></td></tr></table>\";\n";
                    if (view != null)
                    {
                        SPQuery query = new SPQuery(view);
                        items = list.GetItems(query);
                    }
                    // Without a view, items already fetched in date order keep that order.
                    else if (Randomize || this.SortByDate == SortItemsOrder.None)
                    {
                        items = list.Items;
                    }
                    
                    string titleColumnName = list.Fields.GetFieldByInternalName(LinkTitleColumnName).Title;
                    string linkColumnName = list.Fields.GetFieldByInternalName(LinkColumnName).Title;
                    foreach (SPListItem item in items)
                    { 
                        string link = "#";
                        string title = item.File == null || string.IsNullOrEmpty(item.File.Name) ? "" : System.IO.Path.GetFileNameWithoutExtension(item.File.Name);
                        if (item[linkColumnName] != null)
                        {
                            SPFieldUrlValue urlValue = new SPFieldUrlValue(item[linkColumnName].ToString());
                            link = urlValue.Url;
                            title = urlValue.Url;

                        }
                        if (item[titleColumnName] != null)
                        {
                            title = item[titleColumnName].ToString().Replace("\r\n", "");
                            
                        }
                        rotatorImages.AppendFormat(format, i++, web.Url, EncodeSlideText(item.File.Url), EncodeSlideText(link), EncodeSlideText(title));
                    }
                }
                else
                {
                    if (view != null)
                    {
                        SPQuery query = new SPQuery(view);
                        items = list.GetItems(query);
                    }
                    // Without a view, items already fetched in date order keep that order.
                    else if (Randomize || this.SortByDate == SortItemsOrder.None)
                    {
                        items = list.Items;
                    }
                    foreach (SPListItem item in items)
                    {
                        if (item.File != null)
                        {
                            rotatorImages.AppendFormat("_WPQ_Pic[{0}] = '{1}/{2}';\n", i++, web.Url, item.File.Url.Replace("'", "%27"));
                        }
                    }
                }
                if (i == 0)
                    throw new Exception(LocalizedStrings.GetRandomImagePlusString("NotDataInColumnMSG"));

                if (ShowNews || ShowLinks)
                {
                    rotatorImages.AppendFormat(
                                @"
                                // do not edit anything below this line
                                var _WPQ_t;
                                var _WPQ_j = {0};
                                var _WPQ_p = _WPQ_Pic.length;
                                
                                function _WPQ_runSlideShow() 
                                {{
                                    filterDiv = document.getElementById(""_WPQ_SlideShow"");
                                    
                                    _WPQ_fnToggle(unescape(_WPQ_Pic[_WPQ_j]));
                                    
                                    _WPQ_j = {1};
                                    if (_WPQ_j > (_WPQ_p - 1)) 
                                        _WPQ_j = 0;

                                    _WPQ_fadingtext();
                                    _WPQ_t = setTimeout('_WPQ_runSlideShow()', _WPQ_slideShowSpeed);
                                }}

                                var _WPQ_bTranState = 1;
                                function _WPQ_fnToggle( newContent) 
                                {{
                                    var slideShow1 = document.getElementById(""_WPQ_SlideShow1"");
                                    var slideShow2 = document.getElementById(""_WPQ_SlideShow2"");
                                    var divResize = document.getElementById(""_WPQ_divResize"");
                                    
		                            divResize.innerHTML = newContent;
                                    if (_WPQ_bTranState==0) 
                                    {{ 
		                                _WPQ_bTranState = 1;
		                                slideShow2.innerHTML = newContent;
		                                slideShow2.style.zIndex = 2;
                                        slideShow2.style.display = """";
		                            }}
                                    else 
                                    {{  
		                                _WPQ_bTranState = 0;
                                        slideShow1.innerHTML = newContent;
		                                slideShow2.style.zIndex = 0;
                                        slideShow1.style.display = """";
		                            }}
    	                        }}
    	                        var _WPQ_lowerOpacity;
    	                        function _WPQ_fadingtext()
    	                        {{
    	                            var slideShow1 = document.getElementById(""_WPQ_SlideShow1"");
                                    var slideShow2 = document.getElementById(""_WPQ_SlideShow2"");

    	                            if (_WPQ_bTranState == 1)
    	                            {{
if(document.all)
{{
    	                                slideShow2.filters[0].opacity += 10;
                                        slideShow1.filters[0].opacity -= 10;
_WPQ_lowerOpacity = slideShow1.filters[0].opacity;
                                        
}}
else
{{
                                        slideShow2.style.opacity = parseFloat(slideShow2.style.opacity) + 0.1;
                                        slideShow1.style.opacity = parseFloat(slideShow1.style.opacity) - 0.1;
                                        _WPQ_lowerOpacity = parseFloat(slideShow1.style.opacity);
}}
                                    }}
                                    else
                                    {{
if(document.all)
{{
    	                                slideShow1.filters[0].opacity += 10;
                                        slideShow2.filters[0].opacity -= 10;
                                        _WPQ_lowerOpacity = slideShow2.filters[0].opacity;
}}
else
{{
                                        slideShow1.style.opacity = parseFloat(slideShow1.style.opacity) + 0.1;
                                        slideShow2.style.opacity = parseFloat(slideShow2.style.opacity) - 0.1;
                                        _WPQ_lowerOpacity = parseFloat(slideShow2.style.opacity);
}}
                                    }}
                                    
                                    if (_WPQ_lowerOpacity > 0)
                                        _WPQ_t = setTimeout('_WPQ_fadingtext()', _WPQ_crossFadeDuration);
                                    else if (_WPQ_bTranState == 1)
                                        slideShow1.style.display = ""none"";
                                    else
                                        slideShow2.style.display = ""none"";
    	                        }}

                                //  End -->
                                </script>",
                    (this.Randomize == false ? "0" : "Math.floor(Math.random()*(_WPQ_Pic.length))"),
                    (this.Randomize == false ? "((_WPQ_j + 1) % (_WPQ_Pic.length))" : "Math.floor(Math.random()*(_WPQ_Pic.length))"));
                }
                else
                {
                    rotatorImages.AppendFormat(
                                @"
                                    // do not edit anything below this line
                                    var _WPQ_t;

                                    // First Picture
                                    var _WPQ_j = {0};

                                    // Number of pictures
                                    var _WPQ_p = _WPQ_Pic.length;
                                    var _WPQ_randomImagespreLoad = new Array();
                                    for (_WPQ_i = 0; _WPQ_i < _WPQ_p; _WPQ_i++) {{
                                    _WPQ_randomImagespreLoad[_WPQ_i] = new Image();
                                    _WPQ_randomImagespreLoad[_WPQ_i].src = _WPQ_Pic[_WPQ_i];
                                    }}
                                    function _WPQ_runSlideShow() {{
                                    if (document.all) {{
                                    document.images._WPQ_SlideShow.style.filter=""blendTrans(duration="" + _WPQ_crossFadeDuration + "")"";
                                    document.images._WPQ_SlideShow.filters.blendTrans.Apply();
                                    }}

                                    document.images._WPQ_SlideShow.src = _WPQ_randomImagespreLoad[_WPQ_j].src;
                                    if (document.all) {{
                                    document.images._WPQ_SlideShow.filters.blendTrans.Play();
                                    _WPQ_loadNewImage();
                                    }}
                                    else
                                    {{
                                        document.images._WPQ_SlideShow.style.opacity = 0;
_WPQ_fadeOut();
                                    }}
                                    
                                    }}

function _WPQ_fadeOut()
{{


    var el = document.images._WPQ_SlideShow;
if(el.style.opacity == """")
	el.style.opacity = 0;
    el.style.opacity = parseFloat(el.style.opacity) + 0.05;
    if(el.style.opacity >= 1)  {{
	
	_WPQ_loadNewImage();
        return; 
    }}

  setTimeout('_WPQ_fadeOut()', Math.floor(_WPQ_crossFadeDuration));

}}

                                    function _WPQ_loadNewImage()
{{
_WPQ_j = {1};
                                    if (_WPQ_j > (_WPQ_p - 1)) _WPQ_j = 0;
                                    _WPQ_t = setTimeout('_WPQ_runSlideShow()', _WPQ_slideShowSpeed);
}}  
                                </script>",
                    (this.Randomize == false ? "0" : "Math.floor(Math.random()*(_WPQ_Pic.length))"),
                    (this.Randomize == false ? "((_WPQ_j + 1) % (_WPQ_Pic.length))" : "Math.floor(Math.random()*(_WPQ_Pic.length))"));
                }

                rotatorImages.AppendLine("<table  cellpadding=\"0\" cellspacing=\"0\" height=\"100%\" width=\"100%\"><tr>");
                rotatorImages.AppendLine("<td style=\"");
                if (this.HorizontalAlignment != HorizontalAlign.NotSet)
                {
                    rotatorImages.Append(" text-align: " + this.HorizontalAlignment.ToString()+";");
                }
                if (this.VerticalAlignment != VerticalAlign.NotSet)
                {
                    rotatorImages.Append(" vertical-align: " + this.VerticalAlignment.ToString() + ";");
                }
                rotatorImages.Append("\">");
                
                if (ShowNews || ShowLinks)
                {
                    rotatorImages.Append("<div id='_WPQ_SlideShow' name='_WPQ_SlideShow' ");
                }
                else
                {
                    rotatorImages.Append("<img src=\"\" name='_WPQ_SlideShow'  ");
                }


                if(ImageWidth>-1)
                    rotatorImages.Append(" width=" + ImageWidth.ToString());
                if (ImageHeight > -1)
                    rotatorImages.Append(" height=" + ImageHeight.ToString());

                if (ShowNews || ShowLinks)
                {
                    rotatorImages.AppendFormat(
                                @">
                                        <div id='_WPQ_SlideShow1' name='_WPQ_SlideShow1' style=""position: absolute; z-index: 1;
                                            filter: progid:DXImageTransform.Microsoft.Alpha(opacity=100);opacity:1"">
                                        </div>
                                        <div id='_WPQ_SlideShow2' name='_WPQ_SlideShow2' style=""position: absolute; z-index: 2;
                                            filter: progid:DXImageTransform.Microsoft.Alpha(opacity=0);opacity:0;"">
                                        </div>
                                    </div>

                                    </td>
                                    </tr>
                                    <tr>
                                        <td>
                                            <div id='_WPQ_divResize' name='_WPQ_divResize' style=""visibility: hidden"">
                                            </div>
                                        </td>
                                    </tr>
                                    </table>

                                    <script language=""javascript"">
                                    _WPQ_runSlideShow();
                                    </script>
                                    ", (this.Randomize == false ? "((_WPQ_j + 1) % (_WPQ_Pic.length))" : "Math.floor(Math.random()*(_WPQ_Pic.length))"));
                }
                else
                {
                    rotatorImages.AppendFormat(
                                @">
                                    </td>
                                    </tr>
                                    </table>

                                    <script language=""javascript"">
                                    _WPQ_runSlideShow();

                                    // looking for a loaded picture
                                    while ((_WPQ_randomImagespreLoad[_WPQ_j].readyState != 'complete') && (_WPQ_j != 0)) {{
                                        _WPQ_j = {0}; }}

                                    document.images._WPQ_SlideShow.src = _WPQ_Pic[_WPQ_j];
                                    _WPQ_j = {0};
                                    </script>
                                    ", (this.Randomize == false ? "((_WPQ_j + 1) % (_WPQ_Pic.length))" : "Math.floor(Math.random()*(_WPQ_Pic.length))"));
                }
                
                writer.Write(rotatorImages.ToString().Replace("_WPQ_", "IW_" + Guid.NewGuid().ToString("N")));
            }
            catch (Exception e)
            {
                writer.WriteLine("<span class='ms-error'>" + e.Message + "</span>");
            }
            finally
            {
                if (isContextWeb == false)
                {
                    if (web != null)
                    if (WebUrl != null)
                    if (!WebUrl.Equals(string.Empty))
                    {
                        web.Close();
                        web.Dispose();
                    }
                    if (site != null)
                    {
                        site.Close();
                        site.Dispose();
                    }
                }
            }
        }
        private static string EncodeSlideText(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            return SPHttpUtility.HtmlEncode(value)
                .Replace("%", "%25")
                .Replace("\\", "%5C")
                .Replace("\r", "%0D")
                .Replace("\n", "%0A");
        }

        public override EditorPartCollection CreateEditorParts()
        {

          
                List<EditorPart> parts = new List<EditorPart>();
            DataEditor editor = new DataEditor();
            editor.ID = this.ID + "_data";
            
            parts.Add(editor);
            

            return new EditorPartCollection(parts);
                
            
        }
    }
}
