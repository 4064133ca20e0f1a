using System;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Ralnedor.Sharepoint.V3.Webparts;

// Does SharePoint's part for one page request, and no more. It renders the web part, then edits
// its data settings through DataEditor as the editor zone would.
class Program
{
    const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    static object Field(object owner, string name)
    {
        return owner.GetType().GetField(name, Private).GetValue(owner);
    }

    static void Main(string[] args)
    {
        string pageUrl = args.Length > 0 ? args[0] : "http://intranet/Pages/default.aspx";
        HttpContext.Current = new HttpContext(new HttpRequest("default.aspx", pageUrl, ""), new HttpResponse(TextWriter.Null));

        var webPart = new RandomImagePlusWP { ID = "RandomImage", ListName = "Pictures", ViewName = "All Pictures", SlideDelay = 3000 };
        var html = new StringWriter();
        webPart.RenderControl(new HtmlTextWriter(html));
        Console.WriteLine("Rendered web part:");
        Console.WriteLine(html);

        // Mono's WebPart does not declare CreateEditorParts, so the override is called by reflection.
        var parts = (EditorPartCollection)webPart.GetType().GetMethod("CreateEditorParts").Invoke(webPart, null);
        EditorPart editor = parts[0];
        // The editor zone hands the web part to its editor parts.
        typeof(EditorPart).GetField("webPartToEdit", Private).SetValue(editor, webPart);
        // The page's configuration would give the client ID mode; this host has none.
        editor.ClientIDMode = ClientIDMode.AutoID;
        typeof(Control).GetMethod("EnsureChildControls", Private).Invoke(editor, null);
        editor.SyncChanges();

        var lists = (DropDownList)Field(editor, "ddlLists");
        Console.WriteLine("Libraries offered: {0}", string.Join(", ", Items(lists)));
        Console.WriteLine("Views offered: {0}", string.Join(", ", Items((DropDownList)Field(editor, "ddlViews"))));

        ((CheckBox)Field(editor, "chkShowNews")).Checked = true;
        ((TextBox)Field(editor, "txtWebUrl")).Text = "news";
        editor.GetType().GetMethod("btnUpdate_Click", Private).Invoke(editor, new object[] { null, EventArgs.Empty });
        Console.WriteLine("Lists of subweb 'news' with captions: {0}", string.Join(", ", Items(lists)));
        ((TextBox)Field(editor, "txtWidth")).Text = "240";
        ((DropDownList)Field(editor, "ddlHorAlign")).SelectedValue = "Center";
        Console.WriteLine("ApplyChanges: {0}", editor.ApplyChanges());

        Console.WriteLine("Web part settings: WebUrl={0}, ListName={1}, ViewName={2}, ShowNews={3}, NewsColumnName={4}, ImageWidth={5}, ImageHeight={6}, SlideDelay={7}, HorizontalAlignment={8}, SortByDate={9}",
            webPart.WebUrl, webPart.ListName, webPart.ViewName, webPart.ShowNews, webPart.NewsColumnName,
            webPart.ImageWidth, webPart.ImageHeight, webPart.SlideDelay, webPart.HorizontalAlignment, webPart.SortByDate);
    }

    static string[] Items(DropDownList list)
    {
        var texts = new string[list.Items.Count];
        for (int i = 0; i < texts.Length; i++) texts[i] = list.Items[i].Text;
        return texts;
    }
}
