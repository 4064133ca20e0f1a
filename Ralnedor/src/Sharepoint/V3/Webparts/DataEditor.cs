/*
 * Provides an editing pane where a page author picks a SharePoint web, a list in it, a view and
 * columns, plus display settings, and writes them to a RandomImagePlusWP web part.
 * CreateChildControls builds one table row per setting through AddSectionRow. SyncChanges copies
 * the web part's properties into those controls, and ApplyChanges parses them back. BindLists and
 * the CurrentList property both turn the URL text box into an SPWeb by the same four rules.
 * ChangeListDependencies fills the view and column drop-downs from the list that CurrentList finds
 * by the selected title. Webs and sites opened for that cached list are kept in fields and
 * released by CloseCurrentList, which runs before each refill and on Dispose.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.XPath;
using System.Xml.Xsl;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using System.Web.Caching;
using Ralnedor.Localization;

namespace Ralnedor.Sharepoint.V3.Webparts
{
    /// <summary>
    /// Data settings editor UI
    /// </summary>
    class DataEditor : EditorPart
    {
        #region Controls
        /// <summary>
        /// All of these are created in CreateChildControls, so code that reads them either calls
        /// EnsureChildControls first or runs from an event of one of these controls.
        /// </summary>
        Table tblMain;
        Label lblError;
        TextBox txtWebUrl;
        Button btnUpdate;
        DropDownList ddlLists;
        DropDownList ddlViews;
        DropDownList ddlLinkUrl;
        DropDownList ddlLinkTitle;
        DropDownList ddlNewsTitle;
        DropDownList ddlSortOrder;
        DropDownList ddlHorAlign;
        DropDownList ddlVerAlign;
        CheckBox chkShowLinks;
        CheckBox chkShowNews;
        CheckBox chkRandomize;
        TextBox txtWidth;
        TextBox txtHeight;
        TextBox txtSlideDelay;
        TextBox txtTransitionTime;

        #endregion

        /// <summary>
        /// The title is the caption shown above this pane in the tool pane.
        /// </summary>
        public DataEditor()
        {
            this.Title = "Data Settings";
        }

        protected override void CreateChildControls()
        {
            lblError = new Label();
            lblError.CssClass = "ms-error";
            // With view state off, an error message appears only in the response that set it and
            // is gone after the next postback.
            lblError.EnableViewState = false;
            Controls.Add(lblError);

            // Every setting becomes one row of this single-column table, in the order the
            // AddSectionRow calls below are made.
            tblMain = new Table();
            tblMain.CellPadding = 0;
            tblMain.CellSpacing = 0;
            tblMain.Width = new System.Web.UI.WebControls.Unit("100%");

            Controls.Add(tblMain);

            //URL
            Panel pnlSearchInHead;
            Panel pnlSearchInBody;
            // The head panel receives the caption label and the body panel the input. The label is
            // added after its control in code but renders above it.
            AddSectionRow(true, false, out pnlSearchInHead, out pnlSearchInBody);

            txtWebUrl = new TextBox();

            pnlSearchInBody.Controls.Add(txtWebUrl);

            btnUpdate = new Button();
            // The button only causes a postback, and its handler rebinds the list drop-down from
            // the URL typed in the box.
            btnUpdate.Text = LocalizedStrings.GetSharedString("ContentLightup_SearchInputBox_ImageToolTip");
            btnUpdate.Click += new EventHandler(btnUpdate_Click);
            pnlSearchInBody.Controls.Add(btnUpdate);

            Label lblWebUrl = new Label();
            lblWebUrl.Text = LocalizedStrings.GetRandomImagePlusString("WebUrl");
            lblWebUrl.ToolTip = LocalizedStrings.GetRandomImagePlusString("WebUrlDesc");
            pnlSearchInHead.Controls.Add(lblWebUrl);

            Panel pnlWebHead;
            Panel pnlWebBody;

            AddSectionRow(true, false, out pnlWebHead, out pnlWebBody);

            ddlLists = new DropDownList();
            // Auto postback sends a new list choice straight to ddlLists_SelectedIndexChanged,
            // which refills the view and column drop-downs.
            ddlLists.AutoPostBack = true;
            ddlLists.SelectedIndexChanged += new EventHandler(ddlLists_SelectedIndexChanged);
            pnlWebBody.Controls.Add(ddlLists);

            Label lblListName = new Label();
            lblListName.Text = LocalizedStrings.GetRandomImagePlusString("ListName");
            lblListName.ToolTip = LocalizedStrings.GetRandomImagePlusString("ListNameDesc");
            pnlWebHead.Controls.Add(lblListName);

            Panel pnlQLHead;
            Panel pnlQLBody;
            AddSectionRow(true, false, out pnlQLHead, out pnlQLBody);

            ddlViews = new DropDownList();
            pnlQLBody.Controls.Add(ddlViews);

            Label lblViewName = new Label();
            lblViewName.Text = LocalizedStrings.GetRandomImagePlusString("ViewName");
            lblViewName.ToolTip = LocalizedStrings.GetRandomImagePlusString("ViewNameDesc");
            pnlQLHead.Controls.Add(lblViewName);

            Panel pnlLinksBehHead;
            Panel pnlLinksBehBody;
            // A checkbox row has no body, so AddSectionRow returns a null body panel and the
            // checkbox goes into the head panel.
            AddSectionRow(false, false, out pnlLinksBehHead, out pnlLinksBehBody);

            chkShowLinks = new CheckBox();
            // The ID fixes the ClientID that the client script at the end of this method refers
            // to.
            chkShowLinks.ID = "chkShowLinks";
            chkShowLinks.Text = LocalizedStrings.GetRandomImagePlusString("ShowLinks");
            chkShowLinks.ToolTip = LocalizedStrings.GetRandomImagePlusString("ShowLinksDesc");
            pnlLinksBehHead.Controls.Add(chkShowLinks);

            Panel pnlLinksBody;
            Panel pnlLinkUrl;
            // The first out panel, pnlLinksBody, is the head and takes the label; pnlLinkUrl is
            // the body and takes the drop-down.
            AddSectionRow(true, false, out pnlLinksBody, out pnlLinkUrl);

            ddlLinkUrl = new DropDownList();
            pnlLinkUrl.Controls.Add(ddlLinkUrl);

            Label lblLinkUrl = new Label();
            lblLinkUrl.Text = LocalizedStrings.GetRandomImagePlusString("LinkUrlColumnName");
            lblLinkUrl.ToolTip = LocalizedStrings.GetRandomImagePlusString("LinkUrlColumnNameDesc");
            pnlLinksBody.Controls.Add(lblLinkUrl);

            Panel pnlLinkTitleBody;
            Panel pnlLinkTitle;
            AddSectionRow(true, false, out pnlLinkTitleBody, out pnlLinkTitle);

            ddlLinkTitle = new DropDownList();
            pnlLinkTitle.Controls.Add(ddlLinkTitle);

            Label lblLinkTitle = new Label();
            lblLinkTitle.Text = LocalizedStrings.GetRandomImagePlusString("LinkTitleColumnName");
            lblLinkTitle.ToolTip = LocalizedStrings.GetRandomImagePlusString("LinkTitleColumnNameDesc");
            pnlLinkTitleBody.Controls.Add(lblLinkTitle);

            Panel pnlNewsTitleBody;
            Panel pnlNewsTitle;
            AddSectionRow(false, false, out pnlNewsTitleBody, out pnlNewsTitle);

            chkShowNews = new CheckBox();
            chkShowNews.ID = "chkShowNews";
            chkShowNews.Text = LocalizedStrings.GetRandomImagePlusString("ShowNews");
            chkShowNews.ToolTip = LocalizedStrings.GetRandomImagePlusString("ShowNewsDesc");
            // Auto postback is needed because this box decides whether BindLists offers every list
            // or only document libraries, so the list drop-down must be rebuilt when it changes.
            chkShowNews.AutoPostBack = true;
            chkShowNews.CheckedChanged += new EventHandler(chkShowNews_CheckedChanged);
            pnlNewsTitleBody.Controls.Add(chkShowNews);

            Panel pnlNewsBody;
            Panel pnlNews;
            AddSectionRow(true, false, out pnlNewsBody, out pnlNews);

            ddlNewsTitle = new DropDownList();
            pnlNews.Controls.Add(ddlNewsTitle);

            Label lblNewsTitle = new Label();
            lblNewsTitle.Text = LocalizedStrings.GetRandomImagePlusString("NewsTitle");
            lblNewsTitle.ToolTip = LocalizedStrings.GetRandomImagePlusString("NewsTitleDesc");
            pnlNewsBody.Controls.Add(lblNewsTitle);

            Panel pnlRandomBody;
            Panel pnlRandom;
            // Another head-only row; pnlRandom comes back null and is not used.
            AddSectionRow(false, false, out pnlRandomBody, out pnlRandom);

            chkRandomize = new CheckBox();
            chkRandomize.Text = LocalizedStrings.GetRandomImagePlusString("Random");
            chkRandomize.ToolTip = LocalizedStrings.GetRandomImagePlusString("RandomDesc");
            pnlRandomBody.Controls.Add(chkRandomize);

            Panel pnlSortByDateBody;
            Panel pnlSortByDate;
            AddSectionRow(true, false, out pnlSortByDateBody, out pnlSortByDate);

            ddlSortOrder = new DropDownList();
            pnlSortByDate.Controls.Add(ddlSortOrder);
            if (ddlSortOrder.Items.Count == 0)
            {
                // Each item's Value is an enum member name, which ApplyChanges turns back with
                // Enum.Parse and SyncChanges selects with ToString. The Text is only the localized
                // caption.
                ddlSortOrder.Items.Add(new ListItem { Value = SortItemsOrder.Ascending.ToString(), Text = LocalizedStrings.GetRandomImagePlusString("Ascending") });
                ddlSortOrder.Items.Add(new ListItem { Value = SortItemsOrder.Descending.ToString(), Text = LocalizedStrings.GetRandomImagePlusString("Descending") });
                ddlSortOrder.Items.Add(new ListItem { Value = SortItemsOrder.None.ToString(), Text = LocalizedStrings.GetRandomImagePlusString("None") });
            } 

            Label lblSortOrder = new Label();
            lblSortOrder.Text = LocalizedStrings.GetRandomImagePlusString("SortByCreationDate");
            lblSortOrder.ToolTip = LocalizedStrings.GetRandomImagePlusString("SortByCreationDateDesc");
            pnlSortByDateBody.Controls.Add(lblSortOrder);


            Panel pnlSlideDelayBody;
            Panel pnlSlideDelay;
            AddSectionRow(true, false, out pnlSlideDelayBody, out pnlSlideDelay);

            txtSlideDelay = new TextBox();
            // The validator below finds its target through this ID, so the text box needs one.
            txtSlideDelay.ID = "txtSlideDelay";
            pnlSlideDelay.Controls.Add(txtSlideDelay);

            // Accepts whole numbers from 0 to 10000 inclusive: 500 passes, while -1 or 2.5 fails
            // and shows the message next to the box. Dynamic display takes up no space until the
            // check fails.
            RangeValidator rvSlideDelay = new RangeValidator();
            pnlSlideDelay.Controls.Add(rvSlideDelay);
            rvSlideDelay.CssClass = "ms-error";
            rvSlideDelay.Display = ValidatorDisplay.Dynamic;
            rvSlideDelay.ErrorMessage = "Enter integer starting with 0";
            rvSlideDelay.Type = ValidationDataType.Integer;
            rvSlideDelay.MinimumValue = "0";
            rvSlideDelay.MaximumValue = "10000";
            rvSlideDelay.ControlToValidate = txtSlideDelay.ID;

            Label lblSlideDelay = new Label();
            lblSlideDelay.Text = LocalizedStrings.GetRandomImagePlusString("SlideDelay");
            lblSlideDelay.ToolTip = LocalizedStrings.GetRandomImagePlusString("SlideDelayDesc");
            pnlSlideDelayBody.Controls.Add(lblSlideDelay);

            Panel pnlTransitionTimeBody;
            Panel pnlTransitionTime;
            AddSectionRow(true, false, out pnlTransitionTimeBody, out pnlTransitionTime);

            txtTransitionTime = new TextBox();
            txtTransitionTime.ID = "txtTransitionTime";
            pnlTransitionTime.Controls.Add(txtTransitionTime);

            RangeValidator rvTransitionTime = new RangeValidator();
            pnlTransitionTime.Controls.Add(rvTransitionTime);
            rvTransitionTime.CssClass = "ms-error";
            rvTransitionTime.Display = ValidatorDisplay.Dynamic;
            rvTransitionTime.ErrorMessage = "Enter integer starting with 0";
            rvTransitionTime.Type = ValidationDataType.Integer;
            rvTransitionTime.MinimumValue = "0";
            rvTransitionTime.MaximumValue = "10000";
            rvTransitionTime.ControlToValidate = txtTransitionTime.ID;

            Label lblTransitionTime = new Label();
            lblTransitionTime.Text = LocalizedStrings.GetRandomImagePlusString("TransitionInterval");
            lblTransitionTime.ToolTip = LocalizedStrings.GetRandomImagePlusString("TransitionIntervalDescVerticalAlignment");
            pnlTransitionTimeBody.Controls.Add(lblTransitionTime);

            Panel pnlWidthBody;
            Panel pnlWidth;
            AddSectionRow(true, false, out pnlWidthBody, out pnlWidth);

            txtWidth = new TextBox();
            txtWidth.ID = "txtWidth";
            pnlWidth.Controls.Add(txtWidth);

            RangeValidator rvWidth = new RangeValidator();
            pnlWidth.Controls.Add(rvWidth);
            rvWidth.CssClass = "ms-error";
            rvWidth.Display = ValidatorDisplay.Dynamic;
            rvWidth.ErrorMessage = "Enter integer starting with -1";
            rvWidth.Type = ValidationDataType.Integer;
            // This range starts at -1 instead of 0, so -1 passes for width and height while -2
            // fails.
            rvWidth.MinimumValue = "-1";
            rvWidth.MaximumValue = "10000";
            rvWidth.ControlToValidate = txtWidth.ID;

            Label lblWidth = new Label();
            lblWidth.Text = LocalizedStrings.GetRandomImagePlusString("ImageWidth");
            lblWidth.ToolTip = LocalizedStrings.GetRandomImagePlusString("ImageWidthDesc");
            pnlWidthBody.Controls.Add(lblWidth);

            Panel pnlHeightBody;
            Panel pnlHeight;
            AddSectionRow(true, false, out pnlHeightBody, out pnlHeight);

            txtHeight = new TextBox();
            txtHeight.ID = "txtHeight";
            pnlHeight.Controls.Add(txtHeight);

            RangeValidator rvHeight = new RangeValidator();
            pnlHeight.Controls.Add(rvHeight);
            rvHeight.CssClass = "ms-error";
            rvHeight.Display = ValidatorDisplay.Dynamic;
            rvHeight.ErrorMessage = "Enter integer starting with -1";
            rvHeight.Type = ValidationDataType.Integer;
            rvHeight.MinimumValue = "-1";
            rvHeight.MaximumValue = "10000";
            // Same -1 to 10000 integer range as the width box.
            rvHeight.ControlToValidate = txtHeight.ID;

            Label lblHeight = new Label();
            lblHeight.Text = LocalizedStrings.GetRandomImagePlusString("ImageHeight");
            lblHeight.ToolTip = LocalizedStrings.GetRandomImagePlusString("ImageHeightDesc");
            pnlHeightBody.Controls.Add(lblHeight);

            Panel pnlHorAlignBody;
            Panel pnlHorAlign;
            AddSectionRow(true, false, out pnlHorAlignBody, out pnlHorAlign);

            ddlHorAlign = new DropDownList();
            pnlHorAlign.Controls.Add(ddlHorAlign);
            if (ddlHorAlign.Items.Count == 0)
            {
                ddlHorAlign.Items.Add(new ListItem { Value = HorizontalAlign.NotSet.ToString(), Text = LocalizedStrings.GetRandomImagePlusString("NotSet") });
                ddlHorAlign.Items.Add(new ListItem { Value = HorizontalAlign.Center.ToString(), Text = LocalizedStrings.GetRandomImagePlusString("Center") });
                ddlHorAlign.Items.Add(new ListItem { Value = HorizontalAlign.Left.ToString(), Text = LocalizedStrings.GetRandomImagePlusString("Left") });
                ddlHorAlign.Items.Add(new ListItem { Value = HorizontalAlign.Right.ToString(), Text = LocalizedStrings.GetRandomImagePlusString("Right") });
                ddlHorAlign.Items.Add(new ListItem { Value = HorizontalAlign.Justify.ToString(), Text = LocalizedStrings.GetRandomImagePlusString("Justify") });
            }

            Label lblHorAlign = new Label();
            lblHorAlign.Text = LocalizedStrings.GetRandomImagePlusString("HorizontalAlignment");
            lblHorAlign.ToolTip = LocalizedStrings.GetRandomImagePlusString("HorizontalAlignmentDesc");
            pnlHorAlignBody.Controls.Add(lblHorAlign);

            Panel pnlVerAlignBody;
            Panel pnlVerAlign;
            // Passing true for bFinal leaves out the dotted separator after this last row.
            AddSectionRow(true, true, out pnlVerAlignBody, out pnlVerAlign);

            ddlVerAlign = new DropDownList();
            pnlVerAlign.Controls.Add(ddlVerAlign);
            if (ddlVerAlign.Items.Count == 0)
            {
                ddlVerAlign.Items.Add(new ListItem { Value = VerticalAlign.NotSet.ToString(), Text = LocalizedStrings.GetRandomImagePlusString("NotSet") });
                ddlVerAlign.Items.Add(new ListItem { Value = VerticalAlign.Middle.ToString(), Text = LocalizedStrings.GetRandomImagePlusString("Middle") });
                ddlVerAlign.Items.Add(new ListItem { Value = VerticalAlign.Top.ToString(), Text = LocalizedStrings.GetRandomImagePlusString("Top") });
                ddlVerAlign.Items.Add(new ListItem { Value = VerticalAlign.Bottom.ToString(), Text = LocalizedStrings.GetRandomImagePlusString("Bottom") });
            }

            Label lblVerAlign = new Label();
            lblVerAlign.Text = LocalizedStrings.GetRandomImagePlusString("VerticalAlignment");
            lblVerAlign.ToolTip = LocalizedStrings.GetRandomImagePlusString("VerticalAlignmentDesc");
            pnlVerAlignBody.Controls.Add(lblVerAlign);

            // The two checkboxes are made exclusive in the browser: ticking one clears the other,
            // so ticking Show news clears Show links. Unticking changes nothing, so both may end
            // up clear. ClientID is read once both boxes are in the control tree, so it carries
            // the full rendered prefix.
            string checkScript = "if (this.checked) document.getElementById('{0}').checked = false;";
            chkShowNews.Attributes["onclick"] = string.Format(checkScript, chkShowLinks.ClientID);
            chkShowLinks.Attributes["onclick"] = string.Format(checkScript, chkShowNews.ClientID);
        }

        void chkShowNews_CheckedChanged(object sender, EventArgs e)
        {
            // Rebinds because this box chooses between all lists and document libraries only.
            BindLists();
        }

        void ddlLists_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The list selection drives CurrentList, so views and columns must be read again.
            ChangeListDependencies();
        }

        /// <summary>
        /// Cached result of CurrentList. Null means the list has not been resolved yet or was
        /// cleared by CloseCurrentList.
        /// </summary>
        SPList _currentList;
        // The web and site the cached list was read from, when opened for it.
        SPWeb _currentWeb;
        /// <summary>
        /// Set only when the list came from an absolute http URL. A site taken from the current
        /// context is never stored here, so it is never disposed by this class.
        /// </summary>
        SPSite _currentSite;

        /// <summary>
        /// Resolves the web from the URL box by the same rules as BindLists, then caches the list
        /// whose title equals the selected value in ddlLists. Later reads return the cache until
        /// CloseCurrentList clears it. If no title matches, null is returned and nothing is cached.
        /// </summary>
        private SPList CurrentList
        {
            get
            {
                if (_currentList != null)
                    return _currentList;

                SPWeb current = null;
                SPSite site = null;
                bool isContextSite = true;

                try
                {
                    // Four rules pick the web. Empty text uses the current context web, and text
                    // starting with http opens that absolute URL. A leading slash or backslash
                    // opens a server-relative path in the current site collection. Any other text
                    // names a child web of the current web, so news gives the subweb news.
                    if (txtWebUrl.Text == null || txtWebUrl.Text.Equals(string.Empty))
                    {
                        current = Microsoft.SharePoint.SPContext.Current.Web;
                    }
                    else
                    {
                        if (this.txtWebUrl.Text.StartsWith("http"))
                        {
                            site = new SPSite(this.txtWebUrl.Text);
                            // With this off, an access-denied error is thrown to the caller
                            // instead of being handled by SharePoint itself.
                            site.CatchAccessDeniedException = false;
                            current = site.OpenWeb();
                            // Only this branch creates a new SPSite, so only it marks the site for
                            // later disposal.
                            isContextSite = false;
                        }
                        else if (this.txtWebUrl.Text.StartsWith("/")
                            || this.txtWebUrl.Text.StartsWith(@"\"))
                        {
                            // The site here is the context's own site collection. isContextSite
                            // stays true so the site is not stored for disposal, though the web
                            // opened from it is.
                            site = Microsoft.SharePoint.SPContext.Current.Web.Site;
                            site.CatchAccessDeniedException = false;
                            current = site.OpenWeb(this.txtWebUrl.Text);
                        }
                        else
                        {
                            current = Microsoft.SharePoint.SPContext.Current.Web.Webs[this.txtWebUrl.Text];
                        }
                        
                    }

                    // Every list is checked with no break, so if two lists share the title the
                    // last one enumerated is kept.
                    foreach (SPList list in current.Lists)
                    {
                        if (this.ddlLists.SelectedValue.Equals(list.Title))
                        {
                            _currentList = list;
                        }
                    }
                }
                finally
                {
                    // A web opened from the URL, and the site opened from an absolute "http" URL,
                    // stay open with the cached list; CloseCurrentList closes them. The context
                    // web and its site collection are left open.
                    if (current != null &&
                        txtWebUrl.Text != null &&
                        !txtWebUrl.Text.Equals(string.Empty))
                    {
                        _currentWeb = current;
                    }
                    if (!isContextSite)
                    {
                        _currentSite = site;
                    }
                }

                return _currentList;
            }
        }

        /// <summary>
        /// Fills the view and column comboboxes from the selected list
        /// </summary>
        private void ChangeListDependencies()
        {
            // Only the dependent drop-downs are cleared. ddlLists keeps its items and selection,
            // which CurrentList reads.
            this.ddlViews.Items.Clear();
            this.ddlLinkUrl.Items.Clear();
            this.ddlLinkTitle.Items.Clear();
            this.ddlNewsTitle.Items.Clear();
            // Dropping the cache makes CurrentList resolve the list again from the current URL and
            // selection. It also closes any web and site the previous list kept open.
            CloseCurrentList();

            // Only shared views are offered. Personal views, views with an empty title, hidden
            // views, non-HTML views and views with no fields are skipped. The title is both text
            // and value and is what ApplyChanges stores as ViewName.
            foreach (SPView view in CurrentList.Views)
            {
                if (!view.PersonalView)
                {
                    switch (view.Title)
                    {
                        case "":
                            break;
                        default:
                            if (
                                (view.Type == "HTML")
                            && (!view.Hidden)
                            && (view.ViewFields.Count > 0)
                                )
                                ddlViews.Items.Add(view.Title);
                            break;

                    }
                }
            }

            // This second CurrentList read returns the cached list, so no new web is opened.
            // Visible text fields feed both title drop-downs and URL fields feed the link
            // drop-down; other field types are left out. The value is the internal name and the
            // text is the display title.
            foreach (SPField f in CurrentList.Fields)
            {
                if (!f.Hidden)
                {
                    switch (f.Type)
                    {
                        case SPFieldType.Text:
                            this.ddlLinkTitle.Items.Add(new ListItem { Text = f.Title, Value = f.InternalName });
                            this.ddlNewsTitle.Items.Add(new ListItem { Text = f.Title, Value = f.InternalName });
                            break;
                        case SPFieldType.URL:
                            this.ddlLinkUrl.Items.Add(new ListItem { Text = f.Title, Value = f.InternalName });
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the cached list and closes the web and site it was read from.
        /// </summary>
        private void CloseCurrentList()
        {
            // Clearing the list makes the next CurrentList read resolve it again. Each object is
            // set to null after disposal, so a repeated call, such as from Dispose, does nothing
            // more.
            _currentList = null;
            if (_currentWeb != null)
            {
                _currentWeb.Close();
                _currentWeb.Dispose();
                _currentWeb = null;
            }
            if (_currentSite != null)
            {
                _currentSite.Close();
                _currentSite.Dispose();
                _currentSite = null;
            }
        }

        public override void Dispose()
        {
            // Releases any web and site still held for the cached list before the base control is
            // disposed.
            CloseCurrentList();
            base.Dispose();
        }

        private void btnUpdate_Click(object sender, EventArgs e)
        {
            // Re-reads the lists from whatever URL is now in the box.
            BindLists();
        }

        #region Editor HTML Methods

        /// <summary>
        /// Adds one row whose single cell holds a head panel. When bBody is true, an outer
        /// UserSectionBody panel wrapping a UserControlGroup panel follows, and the inner panel is
        /// returned through pnlSectionBody. When bBody is false the body comes back null, so
        /// callers must not add to it. Unless bFinal is true, a full-width dotted-line panel closes
        /// the cell. tblMain must already exist.
        /// </summary>
        protected void AddSectionRow(bool bBody, bool bFinal, out Panel pnlSectionHead, out Panel pnlSectionBody)
        {
            TableRow tr = new TableRow();
            tblMain.Rows.Add(tr);

            TableCell td = new TableCell();
            tr.Cells.Add(td);

            pnlSectionHead = new Panel();
            pnlSectionHead.CssClass = "UserSectionHead";
            td.Controls.Add(pnlSectionHead);

            if (bBody)
            {
                Panel pnlSectionBodyOuter = new Panel();
                pnlSectionBodyOuter.CssClass = "UserSectionBody";
                td.Controls.Add(pnlSectionBodyOuter);

                pnlSectionBody = new Panel();
                pnlSectionBody.CssClass = "UserControlGroup";
                pnlSectionBodyOuter.Controls.Add(pnlSectionBody);
                // Wrap false stops the body content from wrapping, keeping the input and its
                // validator message on one line.
                pnlSectionBody.Wrap = false;
            }
            else
            {
                pnlSectionBody = null;
            }

            if (!bFinal)
            {
                Panel pnlDottedLine = new Panel();
                pnlDottedLine.CssClass = "UserDottedLine";
                pnlDottedLine.Style.Add(HtmlTextWriterStyle.Width, "100%");
                td.Controls.Add(pnlDottedLine);
            }
        }


        #endregion

        #region Editor Code

        /// <summary>
        /// On persisting the data
        /// </summary>
        /// <returns>success</returns>
        public override bool ApplyChanges()
        {
            // Creates the controls if they do not exist yet, so their values can be read safely
            // below.
            this.EnsureChildControls();
            RandomImagePlusWP webPart = this.WebPartToEdit as RandomImagePlusWP;

            try
            {
                webPart.WebUrl = this.txtWebUrl.Text;
                webPart.ListName = this.ddlLists.SelectedValue;
                webPart.ViewName = this.ddlViews.SelectedValue;

                // int.Parse throws on empty or non-numeric text, and the catch then shows the
                // message and returns false. Properties assigned before the failing line, such as
                // WebUrl and ListName, keep their new values.
                webPart.ImageHeight = int.Parse(this.txtHeight.Text);
                webPart.ImageWidth = int.Parse(this.txtWidth.Text);

                webPart.ShowLinks = this.chkShowLinks.Checked;
                webPart.ShowNews = this.chkShowNews.Checked;
                
                webPart.LinkColumnName = this.ddlLinkUrl.SelectedValue;
                webPart.LinkTitleColumnName = this.ddlLinkTitle.SelectedValue;
                webPart.NewsColumnName = this.ddlNewsTitle.SelectedValue;

                webPart.Randomize = this.chkRandomize.Checked;
                // Empty delay or transition text leaves the web part's current value in place.
                // Width and height get no such check and must be filled.
                if (!string.IsNullOrEmpty(txtSlideDelay.Text))
                {
                    webPart.SlideDelay = int.Parse(this.txtSlideDelay.Text);
                }

                if (!string.IsNullOrEmpty(this.txtTransitionTime.Text))
                {
                    webPart.TransTime = int.Parse(this.txtTransitionTime.Text);
                }

                // The selected values are enum member names set in CreateChildControls, so
                // Enum.Parse maps Center back to HorizontalAlign.Center.
                webPart.HorizontalAlignment = (HorizontalAlign)Enum.Parse(typeof(HorizontalAlign), this.ddlHorAlign.SelectedValue);
                webPart.VerticalAlignment = (VerticalAlign)Enum.Parse(typeof(VerticalAlign), this.ddlVerAlign.SelectedValue);
                
                webPart.SortByDate = (SortItemsOrder)Enum.Parse(typeof(SortItemsOrder), this.ddlSortOrder.SelectedValue);

                return true;
            }
            catch (Exception ex)
            {
                // Returning false reports that the changes were not applied, and the message shows
                // in the error label above the table.
                lblError.Text = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Initializes UI
        /// </summary>
        public override void SyncChanges()
        {
            this.EnsureChildControls();
            RandomImagePlusWP webPart = this.WebPartToEdit as RandomImagePlusWP;

            // The URL and the news flag are copied first because BindLists reads both: one picks
            // the web, the other decides between all lists and only document libraries.
            txtWebUrl.Text = webPart.WebUrl;
            chkShowNews.Checked = webPart.ShowNews;
            BindLists();
            try
            {
                // The list is selected before ChangeListDependencies because CurrentList finds the
                // list by this selection. Views and columns are then selected from the refreshed
                // items.
                ddlLists.SelectedValue = webPart.ListName;
                ChangeListDependencies();
                ddlViews.SelectedValue = webPart.ViewName;
                ddlLinkUrl.SelectedValue = webPart.LinkColumnName;
                ddlLinkTitle.SelectedValue = webPart.LinkTitleColumnName;
                ddlNewsTitle.SelectedValue = webPart.NewsColumnName;
            }
            catch { }
            // These strings come from enum ToString and match the item values added in
            // CreateChildControls.
            ddlSortOrder.SelectedValue = webPart.SortByDate.ToString();
            ddlHorAlign.SelectedValue = webPart.HorizontalAlignment.ToString();
            ddlVerAlign.SelectedValue = webPart.VerticalAlignment.ToString();
            chkShowLinks.Checked = webPart.ShowLinks;
            chkRandomize.Checked = webPart.Randomize;
            // Numbers are written as text so that ApplyChanges can parse them back.
            txtSlideDelay.Text = webPart.SlideDelay.ToString();
            txtTransitionTime.Text = webPart.TransTime.ToString();
            txtWidth.Text = webPart.ImageWidth.ToString();
            txtHeight.Text = webPart.ImageHeight.ToString();
        }

        #endregion
        #region Binding the DropDowns

        /// <summary>
        /// Binds Lists Combobox
        /// </summary>
        private void BindLists()
        {
            // Clearing first means that on a failure below, the drop-down stays empty and the
            // error shows in lblError. After filling, the first list is the default selection that
            // ChangeListDependencies uses.
            this.ddlLists.Items.Clear();
            SPWeb current = null;
            SPSite site = null;
            bool isContextSite = true;

            try
            {
                // The web is chosen by the same four rules as in CurrentList, but objects opened
                // here are closed in the finally block rather than cached.
                if (txtWebUrl.Text == null || txtWebUrl.Text.Equals(string.Empty))
                {
                    current = Microsoft.SharePoint.SPContext.Current.Web;
                }
                else
                {
                    if (this.txtWebUrl.Text.StartsWith("http"))
                    {
                        site = new SPSite(this.txtWebUrl.Text);
                        site.CatchAccessDeniedException = false;
                        current = site.OpenWeb();
                        isContextSite = false;
                    }
                    else if(this.txtWebUrl.Text.StartsWith("/")
                        ||this.txtWebUrl.Text.StartsWith(@"\"))
                    {
                        // The context site is reused, so isContextSite stays true and the finally
                        // block leaves the site open.
                        site = Microsoft.SharePoint.SPContext.Current.Web.Site;
                        site.CatchAccessDeniedException = false;
                        current = site.OpenWeb(this.txtWebUrl.Text);
                    }
                    else
                    {
                        current = Microsoft.SharePoint.SPContext.Current.Web.Webs[this.txtWebUrl.Text];
                        
                    }
                }                
                
                SPListCollection lists;
                // With Show news ticked every list type is offered; otherwise only document
                // libraries are.
                if (chkShowNews.Checked)
                {
                    lists = current.Lists;
                }
                else
                {
                    lists = current.GetListsOfType(SPBaseType.DocumentLibrary);
                }

                foreach (SPList list in lists)
                {
                    // Hidden lists are skipped. The title is both text and value, and CurrentList
                    // later matches on it.
                    if (!list.Hidden)
                    {
                        ddlLists.Items.Add(list.Title);
                    }
                }

                // This runs while the web opened here is still open. CurrentList opens its own
                // web, which outlives this method and is closed through CloseCurrentList.
                ChangeListDependencies();
            }
            catch (Exception ex)
            {
                // Any exception from opening the web, reading lists or refilling the dependent
                // drop-downs is shown in the error label instead of propagating.
                this.lblError.Text = ex.Message;
            }
            finally
            {
                // A web opened from the URL is closed, and so is a site opened from an absolute
                // URL. The context objects are never disposed here.
                if (current != null)
                {
                    if (txtWebUrl.Text != null && !txtWebUrl.Text.Equals(string.Empty))
                    {
                        current.Close();
                        current.Dispose();
                    }
                }
                if (!isContextSite && site != null)
                {
                    site.Close();
                    site.Dispose();
                }
            }
        }

        #endregion
    }
}
