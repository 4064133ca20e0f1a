/*
 * Tests drive the web part and its first editor part without a real page. Each test gets a fresh
 * temporary copy of farm.xml named by the SPFARM environment variable and a fake HttpContext.
 * Editor() does what a zone would do: it creates the editor parts, sets the private webPartToEdit
 * field and builds the child controls. Tests then call SyncChanges, ApplyChanges or private
 * handlers through reflection and read the drop-down texts. SPFARM and HttpContext.Current are
 * process-wide, so the assembly attribute below turns off parallel test runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Ralnedor.Sharepoint.V3.Webparts;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ralnedor.Tests
{
    /// <summary>A copy of the sample farm for each test, set as SPFARM.</summary>
    public class FarmCopy : IDisposable
    {
        /// <summary>
        /// GetTempFileName already creates an empty file, which the constructor overwrites with the
        /// sample and Dispose deletes.
        /// </summary>
        public readonly string Path = System.IO.Path.GetTempFileName();

        public FarmCopy()
        {
            string bin = System.IO.Path.GetDirectoryName(typeof(FarmCopy).Assembly.Location);
            // Overwrite must be true because the temporary file already exists.
            File.Copy(System.IO.Path.Combine(bin, "farm.xml"), Path, true);
            // SPFARM now points at this copy, so each test works on its own file and not on the
            // farm.xml beside the test assembly.
            Environment.SetEnvironmentVariable("SPFARM", Path);
        }

        public void Dispose() { File.Delete(Path); }
    }

    public class WebPartTests : IDisposable
    {
        const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
        /// <summary>
        /// xUnit creates a new class instance for each test, so these initializers give every test
        /// a fresh farm copy and web part.
        /// </summary>
        readonly FarmCopy farm = new FarmCopy();
        readonly RandomImagePlusWP webPart = new RandomImagePlusWP { ID = "wp" };

        public WebPartTests()
        {
            // The request is for default.aspx under /Pages with an empty query string, and the
            // response writes to TextWriter.Null, discarding output.
            HttpContext.Current = new HttpContext(new HttpRequest("default.aspx", "http://intranet/Pages/default.aspx", ""), new HttpResponse(TextWriter.Null));
        }

        public void Dispose()
        {
            // This is cleared so that a later test never sees this test's context.
            HttpContext.Current = null;
            farm.Dispose();
        }

        /// <summary>The editor as the zone would hand it the web part, its controls created.</summary>
        EditorPart Editor()
        {
            var parts = (EditorPartCollection)webPart.GetType().GetMethod("CreateEditorParts").Invoke(webPart, null);
            EditorPart editor = parts[0];
            // A zone normally sets this field; without it WebPartToEdit would be null in
            // SyncChanges and ApplyChanges.
            typeof(EditorPart).GetField("webPartToEdit", Private).SetValue(editor, webPart);
            editor.ClientIDMode = ClientIDMode.AutoID;
            // EnsureChildControls is protected on Control, so it is invoked by reflection; it
            // fills the private control fields that Control<T> reads.
            typeof(Control).GetMethod("EnsureChildControls", Private).Invoke(editor, null);
            return editor;
        }

        static T Control<T>(EditorPart editor, string name)
        {
            // GetField returns null for an unknown name, so a misspelt control name fails here
            // with a NullReferenceException.
            return (T)editor.GetType().GetField(name, Private).GetValue(editor);
        }

        static string[] Texts(EditorPart editor, string dropDown)
        {
            // This takes each item's Text, not its Value, in list order.
            return Control<DropDownList>(editor, dropDown).Items.Cast<ListItem>().Select(i => i.Text).ToArray();
        }

        static void Invoke(EditorPart editor, string method)
        {
            // Handlers are called with a null sender and EventArgs.Empty, so the named method must
            // be a private instance method taking two arguments.
            editor.GetType().GetMethod(method, Private).Invoke(editor, new object[] { null, EventArgs.Empty });
        }

        [Fact]
        public void RenderingShowsTheLocalizedExpiredMessage()
        {
            webPart.ListName = "Pictures";
            var html = new StringWriter();
            webPart.RenderControl(new HtmlTextWriter(html));
            // The expired message is rendered instead of images even though ListName is set; Trim
            // discards whitespace around the span.
            Assert.Equal("<span class='ms-error'>The trial period of this web part has expired. To buy a licence, visit http://www.vendor.example</span>", html.ToString().Trim());
        }

        [Fact]
        public void EditorListsVisibleLibrariesOrWithCaptionsEveryVisibleList()
        {
            EditorPart editor = Editor();
            editor.SyncChanges();
            Assert.Equal(new[] { "Pictures", "Documents" }, Texts(editor, "ddlLists"));
            Control<CheckBox>(editor, "chkShowNews").Checked = true;
            // Setting Checked alone does not refill the list; the handler must run, and it adds
            // Announcements after the two libraries.
            Invoke(editor, "chkShowNews_CheckedChanged");
            Assert.Equal(new[] { "Pictures", "Documents", "Announcements" }, Texts(editor, "ddlLists"));
        }

        [Fact]
        public void ListChangeOffersHtmlVisibleSharedViewsWithFieldsAndTextAndUrlColumns()
        {
            webPart.ShowNews = true;
            webPart.ListName = "Announcements";
            EditorPart editor = Editor();
            editor.SyncChanges();
            // With ShowNews on and Announcements saved, SyncChanges fills the view and column
            // lists for that list.
            Assert.Equal(new[] { "All Items" }, Texts(editor, "ddlViews"));
            Assert.Equal(new[] { "Title" }, Texts(editor, "ddlNewsTitle"));
            Assert.Equal(new[] { "More information" }, Texts(editor, "ddlLinkUrl"));

            Control<DropDownList>(editor, "ddlLists").SelectedValue = "Pictures";
            // Changing SelectedValue does nothing until the handler runs; then the views and
            // link-title columns come from Pictures.
            Invoke(editor, "ddlLists_SelectedIndexChanged");
            Assert.Equal(new[] { "All Pictures", "Thumbnails" }, Texts(editor, "ddlViews"));
            Assert.Equal(new[] { "Title", "Caption" }, Texts(editor, "ddlLinkTitle"));
        }

        [Fact]
        public void ApplyChangesCarriesTheSettingsAndReportsAnUnparsableWidth()
        {
            EditorPart editor = Editor();
            // With ListName unset, SyncChanges selects the first list, Pictures, which
            // ApplyChanges writes back.
            editor.SyncChanges();
            Control<DropDownList>(editor, "ddlViews").SelectedValue = "Thumbnails";
            Control<TextBox>(editor, "txtSlideDelay").Text = "2500";
            Control<DropDownList>(editor, "ddlVerAlign").SelectedValue = "Bottom";
            Control<DropDownList>(editor, "ddlSortOrder").SelectedValue = "Descending";
            Assert.True(editor.ApplyChanges());
            Assert.Equal("Pictures", webPart.ListName);
            Assert.Equal("Thumbnails", webPart.ViewName);
            Assert.Equal(2500, webPart.SlideDelay);
            Assert.Equal(VerticalAlign.Bottom, webPart.VerticalAlignment);
            Assert.Equal(SortItemsOrder.Descending, webPart.SortByDate);

            Control<TextBox>(editor, "txtWidth").Text = "wide";
            // An unparsable width makes ApplyChanges return false and puts a message in lblError.
            Assert.False(editor.ApplyChanges());
            Assert.NotEmpty(Control<Label>(editor, "lblError").Text);
        }

        [Fact]
        public void SyncChangesSurvivesASavedListThatNoLongerExists()
        {
            webPart.ListName = "Removed";
            webPart.SlideDelay = 1234;
            EditorPart editor = Editor();
            editor.SyncChanges();
            // The missing saved list falls back to the first entry, while other settings such as
            // the slide delay still load.
            Assert.Equal("Pictures", Control<DropDownList>(editor, "ddlLists").SelectedValue);
            Assert.Equal("1234", Control<TextBox>(editor, "txtSlideDelay").Text);
        }

        [Theory]
        [InlineData("", "Pictures")]
        [InlineData("http://intranet/news", "Photos")]
        [InlineData("/news/archive", "Old Photos")]
        [InlineData("news", "Photos")]
        public void EditorFindsTheWebFromEachFormOfWebUrl(string webUrl, string firstLibrary)
        {
            webPart.WebUrl = webUrl;
            EditorPart editor = Editor();
            editor.SyncChanges();
            // The absolute URL and the bare "news" both give Photos, so the relative form resolves
            // to the same web.
            Assert.Equal(firstLibrary, Texts(editor, "ddlLists").First());
        }
    }
}
