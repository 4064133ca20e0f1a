/*
 * A fixed-size wizard window that shows one InstallerControl page at a time in a content panel,
 * with a banner above and the buttons below. The index current tracks the shown page. ShowPage
 * moves it, calls Close on the page being left when moving forward, then Open on the new page with
 * the shared InstallOptions. Pages reach the buttons and titles through the public members, and
 * may append pages to ContentControls while the wizard runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Ralnedor.SharePointInstaller
{
    /// <summary>
    /// The wizard window: a banner with title and subtitle, one page at a time, and Back, Next and
    /// Cancel. Next closes the current page and opens the next one; Cancel asks the current page.
    /// </summary>
    public class InstallerForm : Form
    {
        private readonly List<InstallerControl> contentControls = new List<InstallerControl>();
        private readonly InstallOptions options = new InstallOptions();
        private readonly Label titleLabel = new Label { Font = new Font(FontFamily.GenericSansSerif, 12f, FontStyle.Bold), AutoSize = true, Location = new Point(12, 10), BackColor = Color.Transparent };
        private readonly Label subTitleLabel = new Label { AutoSize = true, Location = new Point(24, 36), BackColor = Color.Transparent };
        private readonly Panel contentPanel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(12) };
        private readonly Button prevButton = new Button { Text = "< &Back", Width = 80 };
        private readonly Button nextButton = new Button { Text = "&Next >", Width = 80 };
        private readonly Button abortButton = new Button { Text = "Cancel", Width = 80 };
        /// <summary>
        /// -1 means no page is shown yet; the Load handler moves it to 0.
        /// </summary>
        private int current = -1;

        public InstallerForm()
        {
            Text = "Setup";
            ClientSize = new Size(620, 460);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;

            var banner = new Panel { Dock = DockStyle.Top, Height = 64, BackColor = Color.White, BackgroundImage = Properties.Resources.Banner, BackgroundImageLayout = ImageLayout.Stretch };
            banner.Controls.Add(titleLabel);
            banner.Controls.Add(subTitleLabel);

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 44, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(8) };
            // With right-to-left flow, the first control added sits rightmost: Cancel on the
            // right, then Next, then Back.
            buttons.Controls.AddRange(new Control[] { abortButton, nextButton, prevButton });
            prevButton.Click += delegate { ShowPage(-1); };
            nextButton.Click += delegate { ShowPage(1); };
            // Before any page is shown, Cancel closes the window directly; afterwards the page
            // decides, and InstallerControl's default also closes the form.
            abortButton.Click += delegate { if (current >= 0) contentControls[current].RequestCancel(); else Close(); };

            // Controls added last are docked first. The banner takes the top and the buttons the
            // bottom, then the separator sits above them and the Fill panel gets what remains.
            Controls.Add(contentPanel);
            Controls.Add(new Label { Dock = DockStyle.Bottom, Height = 2, BorderStyle = BorderStyle.Fixed3D });
            Controls.Add(buttons);
            Controls.Add(banner);
            AcceptButton = nextButton;
            Load += delegate { ShowPage(1); };
        }

        public InstallOperation Operation { get; set; }

        public Button PrevButton { get { return prevButton; } }

        public Button NextButton { get { return nextButton; } }

        public Button AbortButton { get { return abortButton; } }

        /// <summary>
        /// The pages in their order; a page may add the ones after it.
        /// </summary>
        public List<InstallerControl> ContentControls { get { return contentControls; } }

        /// <summary>
        /// Null before the first page is shown or if the index is out of range.
        /// </summary>
        public InstallerControl CurrentControl { get { return current >= 0 && current < contentControls.Count ? contentControls[current] : null; } }

        public void SetTitle(string title) { titleLabel.Text = title; }

        public void SetSubTitle(string subTitle) { subTitleLabel.Text = subTitle; }

        /// <summary>
        /// Leaves the current page (Close on the way forward) and shows the page step places away.
        /// </summary>
        private void ShowPage(int step)
        {
            int next = current + step;
            // Steps that would leave the page list are ignored; for example, Next on the last page
            // changes nothing.
            if (next < 0 || next >= contentControls.Count)
                return;
            if (current >= 0)
            {
                // Only moving forward calls Close, so Back returns to the earlier page without
                // calling Close on the page being left.
                if (step > 0)
                    contentControls[current].Close(options);
                contentPanel.Controls.Remove(contentControls[current]);
            }
            current = next;
            InstallerControl control = contentControls[current];
            control.Dock = DockStyle.Fill;
            // Back is disabled when the page before is the progress page, so a finished run cannot
            // be revisited.
            prevButton.Enabled = current > 0 && !(contentControls[current - 1] is InstallProcessControl);
            // Computed only when a page is shown, so pages appended later do not enable Next until
            // a page sets it through NextButton.
            nextButton.Enabled = current < contentControls.Count - 1;
            contentPanel.Controls.Add(control);
            // Open runs after the page is added to the panel, so the page's Form property, which
            // uses FindForm, already finds this window.
            control.Open(options);
        }
    }
}
