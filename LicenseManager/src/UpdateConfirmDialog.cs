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
    private Label lblActivationFailedContact;
    private Button btnQuit;
    private Button btnCheckAccess;
    private Button btnIgnoreAccess;
    private Panel pnlBrowser;
    private WebBrowser wbBusyScreen;
    private ReleaseInfo m_StubModel;

    public UpdateConfirmDialog(ReleaseInfo stubModel, Image image, Icon icon)
    {
        InitializeComponent();

        try
        {
            wbBusyScreen.AllowWebBrowserDrop = false;
            wbBusyScreen.AllowNavigation = false;
        }
        catch (Exception)
        {
        }

        m_StubModel = stubModel;

        labelMessageLabel.Text = labelMessageLabel.Text.Replace(@"{APPLICATION}", stubModel.ProductName);
        labelApplicationNameAndVersion.Text = labelApplicationNameAndVersion.Text.Replace(@"{APPLICATION}", stubModel.ProductName + @" - " + stubModel.VersionText);
        labelApplicationNameAndVersion.Text = labelApplicationNameAndVersion.Text.Replace(@"{ExpiryDate}", stubModel.Edition);

        if (stubModel.Publisher != null)
        {
            if (stubModel.Publisher.Length > 0)
            {
                wbBusyScreen.Navigate(stubModel.Publisher);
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

    public void CollapseBrowser()
    {
        if (lblActivationFailedContact.Parent == null) return;
        Size oldSize = Size;
        Size size = new Size(oldSize.Width, oldSize.Height - lblActivationFailedContact.Height - pnlBrowser.Height);
        lblActivationFailedContact.Parent.Controls.Remove(lblActivationFailedContact);
        wbBusyScreen.Parent.Controls.Remove(wbBusyScreen);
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
        lblActivationFailedContact = new Label();
        btnQuit = new Button();
        btnCheckAccess = new Button();
        btnIgnoreAccess = new Button();
        pnlBrowser = new Panel();
        wbBusyScreen = new WebBrowser();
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

        lblActivationFailedContact.AccessibleDescription = null;
        lblActivationFailedContact.AccessibleName = null;
        resources.ApplyResources(lblActivationFailedContact, StringResolver.LookupString(-29999643));
        lblActivationFailedContact.Name = StringResolver.LookupString(-29999643);

        btnQuit.AccessibleDescription = null;
        btnQuit.AccessibleName = null;
        resources.ApplyResources(btnQuit, StringResolver.LookupString(-30000112));
        btnQuit.BackgroundImage = null;
        btnQuit.Font = null;
        btnQuit.Name = StringResolver.LookupString(-30000112);
        btnQuit.UseVisualStyleBackColor = true;
        btnQuit.Click += btnQuit_Click;

        btnCheckAccess.AccessibleDescription = null;
        btnCheckAccess.AccessibleName = null;
        resources.ApplyResources(btnCheckAccess, StringResolver.LookupString(-30000121));
        btnCheckAccess.BackgroundImage = null;
        btnCheckAccess.Font = null;
        btnCheckAccess.Name = StringResolver.LookupString(-30000121);
        btnCheckAccess.UseVisualStyleBackColor = true;
        btnCheckAccess.Click += btnCheckAccess_Click;

        btnIgnoreAccess.AccessibleDescription = null;
        btnIgnoreAccess.AccessibleName = null;
        resources.ApplyResources(btnIgnoreAccess, StringResolver.LookupString(-30000076));
        btnIgnoreAccess.BackgroundImage = null;
        btnIgnoreAccess.Font = null;
        btnIgnoreAccess.Name = StringResolver.LookupString(-30000076);
        btnIgnoreAccess.UseVisualStyleBackColor = true;
        btnIgnoreAccess.Click += btnIgnoreAccess_Click;

        pnlBrowser.AccessibleDescription = null;
        pnlBrowser.AccessibleName = null;
        resources.ApplyResources(pnlBrowser, StringResolver.LookupString(-30000087));
        pnlBrowser.BackgroundImage = null;
        pnlBrowser.BorderStyle = BorderStyle.Fixed3D;
        pnlBrowser.Controls.Add(wbBusyScreen);
        pnlBrowser.Font = null;
        pnlBrowser.Name = StringResolver.LookupString(-30000087);

        wbBusyScreen.AccessibleDescription = null;
        wbBusyScreen.AccessibleName = null;
        resources.ApplyResources(wbBusyScreen, StringResolver.LookupString(-30000044));
        wbBusyScreen.IsWebBrowserContextMenuEnabled = false;
        wbBusyScreen.MinimumSize = new Size(20, 28);
        wbBusyScreen.Name = StringResolver.LookupString(-30000044);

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
        Controls.Add(lblActivationFailedContact);
        Controls.Add(btnIgnoreAccess);
        Controls.Add(btnCheckAccess);
        Controls.Add(btnQuit);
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

    private void btnQuit_Click(object sender, EventArgs e)
    {
        DialogResult = DialogResult.No;
        Close();
    }

    private void btnIgnoreAccess_Click(object sender, EventArgs e)
    {
        DialogResult = DialogResult.Yes;
        Close();
    }

    private void btnCheckAccess_Click(object sender, EventArgs e)
    {
        DialogResult = DialogResult.Retry;
        Close();
    }
}
