/*
 * Offers an update for one release, showing release notes in an embedded browser when a URL is
 * given. Each button closes the dialog with a distinct DialogResult for the caller to act on: Skip
 * gives No, Later gives Retry and Download gives Yes. Without a notes URL, CollapseBrowser removes
 * the notes label and browser panel and shrinks the form by their heights.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

internal sealed class UpdateConfirmDialog : Form
{
    private IContainer components;
    private PictureBox pbBanner;
    private Label labelMessageLabel;
    private Label labelApplicationNameAndVersion;
    private Label lblReleaseNotes;
    private Button btnSkip;
    private Button btnLater;
    private Button btnDownload;
    private Panel pnlBrowser;
    private WebBrowser wbReleaseNotes;
    private ReleaseInfo m_Release;

    public UpdateConfirmDialog(ReleaseInfo release, Image image, Icon icon)
    {
        InitializeComponent();

        // Any exception from configuring the browser is ignored so the dialog still opens without
        // these settings.
        try
        {
            wbReleaseNotes.AllowWebBrowserDrop = false;
            wbReleaseNotes.AllowNavigation = false;
        }
        catch (Exception)
        {
        }

        m_Release = release;

        labelMessageLabel.Text = labelMessageLabel.Text.Replace(@"{APPLICATION}", release.ProductName);
        labelApplicationNameAndVersion.Text = labelApplicationNameAndVersion.Text.Replace(@"{APPLICATION}", release.ProductName + @" - " + release.VersionText);
        // The {ExpiryDate} token in this label is filled with release.Edition.
        labelApplicationNameAndVersion.Text = labelApplicationNameAndVersion.Text.Replace(@"{ExpiryDate}", release.Edition);

        // A null and an empty notes URL both collapse the browser area.
        if (release.ReleaseNotesUrl != null)
        {
            if (release.ReleaseNotesUrl.Length > 0)
            {
                wbReleaseNotes.Navigate(release.ReleaseNotesUrl);
            }
            else
            {
                CollapseBrowser();
            }
        }
        else
        {
            CollapseBrowser();
        }


        if (image != null)
            pbBanner.Image = image;
        if (icon != null)
            Icon = icon;
    }

    /// <summary>
    /// Returns early once the label has no parent, so repeat calls change nothing. Heights are read
    /// before removal, e.g. a 400-high form with a 13-high label and a 150-high panel shrinks to
    /// 237.
    /// </summary>
    public void CollapseBrowser()
    {
        if (lblReleaseNotes.Parent == null) return;
        Size oldSize = Size;
        Size size = new Size(oldSize.Width, oldSize.Height - lblReleaseNotes.Height - pnlBrowser.Height);
        lblReleaseNotes.Parent.Controls.Remove(lblReleaseNotes);
        // The browser sits inside pnlBrowser, so it leaves the panel before the panel leaves the
        // form.
        wbReleaseNotes.Parent.Controls.Remove(wbReleaseNotes);
        pnlBrowser.Parent.Controls.Remove(pnlBrowser);
        Size = size;

    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(UpdateConfirmDialog));
        labelMessageLabel = new Label();
        labelApplicationNameAndVersion = new Label();
        lblReleaseNotes = new Label();
        btnSkip = new Button();
        btnLater = new Button();
        btnDownload = new Button();
        pnlBrowser = new Panel();
        wbReleaseNotes = new WebBrowser();
        pbBanner = new PictureBox();
        pnlBrowser.SuspendLayout();
        ((ISupportInitialize)pbBanner).BeginInit();
        SuspendLayout();

        labelMessageLabel.AccessibleDescription = null;
        labelMessageLabel.AccessibleName = null;
        resources.ApplyResources(labelMessageLabel, StringResolver.LookupString(-29999841));
        labelMessageLabel.Name = StringResolver.LookupString(-29999841);

        labelApplicationNameAndVersion.AccessibleDescription = null;
        labelApplicationNameAndVersion.AccessibleName = null;
        resources.ApplyResources(labelApplicationNameAndVersion, StringResolver.LookupString(-29999625));
        labelApplicationNameAndVersion.Name = StringResolver.LookupString(-29999625);

        lblReleaseNotes.AccessibleDescription = null;
        lblReleaseNotes.AccessibleName = null;
        resources.ApplyResources(lblReleaseNotes, StringResolver.LookupString(-29999643));
        lblReleaseNotes.Name = StringResolver.LookupString(-29999643);

        btnSkip.AccessibleDescription = null;
        btnSkip.AccessibleName = null;
        resources.ApplyResources(btnSkip, StringResolver.LookupString(-30000112));
        btnSkip.BackgroundImage = null;
        btnSkip.Font = null;
        btnSkip.Name = StringResolver.LookupString(-30000112);
        btnSkip.UseVisualStyleBackColor = true;
        btnSkip.Click += btnQuit_Click;

        btnLater.AccessibleDescription = null;
        btnLater.AccessibleName = null;
        resources.ApplyResources(btnLater, StringResolver.LookupString(-30000121));
        btnLater.BackgroundImage = null;
        btnLater.Font = null;
        btnLater.Name = StringResolver.LookupString(-30000121);
        btnLater.UseVisualStyleBackColor = true;
        btnLater.Click += btnCheckAccess_Click;

        btnDownload.AccessibleDescription = null;
        btnDownload.AccessibleName = null;
        resources.ApplyResources(btnDownload, StringResolver.LookupString(-30000076));
        btnDownload.BackgroundImage = null;
        btnDownload.Font = null;
        btnDownload.Name = StringResolver.LookupString(-30000076);
        btnDownload.UseVisualStyleBackColor = true;
        btnDownload.Click += btnIgnoreAccess_Click;

        pnlBrowser.AccessibleDescription = null;
        pnlBrowser.AccessibleName = null;
        resources.ApplyResources(pnlBrowser, StringResolver.LookupString(-30000087));
        pnlBrowser.BackgroundImage = null;
        pnlBrowser.BorderStyle = BorderStyle.Fixed3D;
        pnlBrowser.Controls.Add(wbReleaseNotes);
        pnlBrowser.Font = null;
        pnlBrowser.Name = StringResolver.LookupString(-30000087);

        wbReleaseNotes.AccessibleDescription = null;
        wbReleaseNotes.AccessibleName = null;
        resources.ApplyResources(wbReleaseNotes, StringResolver.LookupString(-30000044));
        wbReleaseNotes.IsWebBrowserContextMenuEnabled = false;
        wbReleaseNotes.MinimumSize = new Size(20, 28);
        wbReleaseNotes.Name = StringResolver.LookupString(-30000044);

        pbBanner.AccessibleDescription = null;
        pbBanner.AccessibleName = null;
        resources.ApplyResources(pbBanner, StringResolver.LookupString(-29999754));
        pbBanner.BackgroundImage = null;
        pbBanner.Font = null;
        pbBanner.Image = LocalizedResources.GetImage();
        pbBanner.ImageLocation = null;
        pbBanner.Name = StringResolver.LookupString(-29999754);
        pbBanner.TabStop = false;

        AccessibleDescription = null;
        AccessibleName = null;
        resources.ApplyResources(this, StringResolver.LookupString(-29999771));
        AutoScaleMode = AutoScaleMode.Font;
        BackgroundImage = null;
        Controls.Add(pnlBrowser);
        Controls.Add(lblReleaseNotes);
        Controls.Add(btnDownload);
        Controls.Add(btnLater);
        Controls.Add(btnSkip);
        Controls.Add(labelApplicationNameAndVersion);
        Controls.Add(labelMessageLabel);
        Controls.Add(pbBanner);
        Font = null;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = StringResolver.LookupString(-30000052);
        ShowInTaskbar = false;
        pnlBrowser.ResumeLayout(false);
        ((ISupportInitialize)pbBanner).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }

    /// <summary>
    /// Wired to btnSkip.
    /// </summary>
    private void btnQuit_Click(object sender, EventArgs e)
    {
        DialogResult = DialogResult.No;
        Close();
    }

    /// <summary>
    /// Wired to btnDownload.
    /// </summary>
    private void btnIgnoreAccess_Click(object sender, EventArgs e)
    {
        DialogResult = DialogResult.Yes;
        Close();
    }

    /// <summary>
    /// Wired to btnLater.
    /// </summary>
    private void btnCheckAccess_Click(object sender, EventArgs e)
    {
        DialogResult = DialogResult.Retry;
        Close();
    }
}
