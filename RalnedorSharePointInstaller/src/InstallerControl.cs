using System.Windows.Forms;

namespace Ralnedor.SharePointInstaller
{
    /// <summary>
    /// A page of the wizard.
    /// </summary>
    public class InstallerControl : UserControl
    {
        protected InstallerForm Form
        {
            get { return FindForm() as InstallerForm; }
        }

        /// <summary>
        /// Called when the page is shown.
        /// </summary>
        protected internal virtual void Open(InstallOptions options) { }

        /// <summary>
        /// Called when the wizard moves on to the next page.
        /// </summary>
        protected internal virtual void Close(InstallOptions options) { }

        /// <summary>
        /// Cancel closes the wizard.
        /// </summary>
        protected internal virtual void RequestCancel()
        {
            Form.Close();
        }
    }

    /// <summary>
    /// The last page: the outcome and the collected messages.
    /// </summary>
    public class CompletionControl : InstallerControl
    {
        private readonly Label titleLabel = new Label { Dock = DockStyle.Top, Height = 32, Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 10f, System.Drawing.FontStyle.Bold) };
        private readonly TextBox detailsTextBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };

        public CompletionControl()
        {
            Controls.Add(detailsTextBox);
            Controls.Add(titleLabel);
        }

        public string Title
        {
            get { return titleLabel.Text; }
            set { titleLabel.Text = value; }
        }

        public string Details
        {
            get { return detailsTextBox.Text; }
            set { detailsTextBox.Text = value; }
        }
    }
}
