/*
 * Downloads a release's setup file into the user's temp folder while a progress bar fills, then
 * checks the file's signature and lets the setup be launched. The constructor starts an
 * asynchronous download, and WebClientOnDownloadFileCompleted picks up from there. On failure it
 * reports and closes the form; otherwise it shows the run button, verifies the file against a
 * public key named after the entry assembly, and widens and tints the form when verification
 * fails. btnRunSetup_Click writes a batch script that installs the file and relaunches the current
 * command line, starts it hidden and ends this process. m_SetupExecutable carries the downloaded
 * path between these steps.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;

internal sealed class DownloadForm : Form
{
    /// <summary>
    /// Temp-folder path of the download, set in the constructor and read by the completion handler
    /// and the run button.
    /// </summary>
    private string m_SetupExecutable;
    private readonly ReleaseInfo m_Release;
    private readonly string m_ApplicationName;
    private readonly SessionTimer m_StatusMessenger;
    /// <summary>
    /// When true, a download that passes signature verification launches setup without a button
    /// click.
    /// </summary>
    private readonly bool m_AutoUpdate;
    private IContainer components;
    private Label lblInstructions;
    private PictureBox pbLogo;
    private ProgressBar pbProgress;
    private Button btnRunSetup;
    private Label lblMainInstallWarning;

    public DownloadForm(SessionTimer statusMessenger, ReleaseInfo release, string applicationName, Image image, Icon icon, bool autoUpdate)
    {
        InitializeComponent();

        if (image != null)
            pbLogo.Image = image;
        if (icon != null)
            Icon = icon;

        m_StatusMessenger = statusMessenger;
        m_Release = release;
        m_ApplicationName = applicationName;
        m_AutoUpdate = autoUpdate;

        btnRunSetup.Visible = false;
        // Fills the resource text's token, e.g. product "Tool" and version "2.1" turn
        // "{APPLICATION}" into "Tool - 2.1".
        lblInstructions.Text = lblInstructions.Text.Replace(@"{APPLICATION}", release.ProductName + @" - " + release.VersionText);

        pbProgress.Maximum = 100;
        pbProgress.Minimum = 0;
        pbProgress.Step = 1;

        // Height 107 keeps the warning label out of view; the completion handler grows the form to
        // 137 when verification fails.
        Size = new Size(Size.Width, 107);
        lblMainInstallWarning.Visible = false;


        string[] splitUrl = release.DownloadUrl.Split('/');
        string setupExecutableFileName = splitUrl[splitUrl.Length - 1];
        m_SetupExecutable = Environment.ExpandEnvironmentVariables(@"%temp%\" + setupExecutableFileName);
        WebClient wc = new WebClient();
        // ProgressPercentage runs 0 to 100, matching the bar's range set above.
        wc.DownloadProgressChanged += (sender, e) => { pbProgress.Value = e.ProgressPercentage; };
        wc.DownloadFileCompleted += WebClientOnDownloadFileCompleted;
        Uri uri = new Uri(release.DownloadUrl);
        // Returns at once; the result arrives in WebClientOnDownloadFileCompleted.
        wc.DownloadFileAsync(uri, m_SetupExecutable);
    }

    private void WebClientOnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
    {
        pbProgress.Visible = false;
        // An error or cancellation logs the reason, shows the URL in an error box and closes the
        // form, so no run button is offered.
        if (e.Error != null || e.Cancelled)
        {
            m_StatusMessenger.AddMessage("Setup download failed: " + (e.Error != null ? e.Error.Message : "cancelled"));
            MessageBox.Show(@"Unable to download setup from '" + m_Release.DownloadUrl + @"'.", @"Licensing Stub", MessageBoxButtons.OK, MessageBoxIcon.Error);
            Close();
            return;
        }
        // The button appears before verification, so a user can still run a file that fails the
        // check; only auto-update waits for a pass.
        btnRunSetup.Visible = true;
        m_StatusMessenger.AddMessage("Setup downloaded to: " + m_SetupExecutable);

        // Stays false when the release carries no signature, so auto-update never launches an
        // unsigned setup.
        bool setupVerified = false;
        if (m_Release.Signature == null || m_Release.Signature.Length == 0)
        {
            m_StatusMessenger.AddMessage("License setup stub does not contain file hash.");
        }
        else
        {
            bool validFile = false;
            m_StatusMessenger.AddMessage("Checking hash for downloaded setup against hash supplied in license setup stub.");
            // validFile stays false if the file is missing, there is no entry assembly, or no key
            // named "<assembly name>.Public.xml" exists, e.g. "MyApp.Public.xml".
            if (File.Exists(m_SetupExecutable))
            {
                string fullPath = Path.GetFullPath(m_SetupExecutable);
                if (!File.Exists(fullPath))
                {
                    throw new FileNotFoundException();
                }

                Assembly entryAssembly = Assembly.GetEntryAssembly();
                if (entryAssembly != null)
                {
                    if (LicenseVerifier.HasKey(entryAssembly.GetName().Name + ".Public.xml"))
                    {
                        LicenseVerifier verifier = new LicenseVerifier(entryAssembly.GetName().Name + ".Public.xml");
                        validFile = verifier.VerifySignature(m_Release.Signature, m_SetupExecutable);
                    }
                }
            }

            // A failed check reveals the warning label by growing the form to 137 and turns the
            // background red.
            if (!validFile)
            {
                Size = new Size(Size.Width, 137);
                lblMainInstallWarning.Visible = true;
                this.BackColor = Color.Tomato;
            }

            setupVerified = validFile;
        }



        if (m_AutoUpdate && setupVerified)
        {
            // Passes null sender and args, which the click handler does not read.
            btnRunSetup_Click(null, null);
        }
    }

    private void btnRunSetup_Click(object sender, EventArgs e)
    {
        string commandLine = Environment.CommandLine;
        string workingDirectory = Environment.CurrentDirectory;

        // A fresh GUID name gives each run its own script file.
        string setupScript = Environment.ExpandEnvironmentVariables(@"%temp%\" + Guid.NewGuid() + @".bat");

        string setupCommand;
        // Doubling % stops cmd from expanding percent sequences in a batch file, e.g.
        // C:\Temp\50%off.exe becomes "C:\Temp\50%%off.exe"; the quotes keep paths with spaces
        // whole.
        string quotedSetupExecutable = @"""" + m_SetupExecutable.Replace(@"%", @"%%") + @"""";

        // The extension is lowercased first, so ".EXE" and ".Msi" match too.
        if (Path.GetExtension(m_SetupExecutable).ToLower().Equals(@".exe"))
        {
            setupCommand = quotedSetupExecutable;
        }
        else if (Path.GetExtension(m_SetupExecutable).ToLower().Equals(@".msi"))
        {
            // msiexec /i installs the package and /qn runs it without UI; start /wait holds the
            // script until msiexec ends, so the relaunch below runs after installation.
            setupCommand = @"start /wait msiexec /i " + quotedSetupExecutable + @" /qn";
        }
        else
        {
            MessageBox.Show(@"Unable to recognise file extention for downloaded setup '" + m_SetupExecutable + @"'.", @"Licensing Stub", MessageBoxButtons.OK, MessageBoxIcon.Error);
            // Any other extension ends the process with exit code -1, so the return below is never
            // reached.
            Environment.Exit(-1);
            return;
        }

        m_StatusMessenger.AddMessage(@"Setup Script: " + Path.GetFullPath(setupScript));
        // The script runs setup, changes back to this process's working directory, then repeats
        // Environment.CommandLine, which holds the executable path and arguments, so the
        // application restarts as it was launched.
        StreamWriter scriptFile = new StreamWriter(setupScript);
        scriptFile.WriteLine(setupCommand);
        scriptFile.WriteLine(@"cd """ + workingDirectory);

        scriptFile.WriteLine(commandLine);

        scriptFile.Close();

        m_StatusMessenger.AddMessage(@"Setup Script: " + setupScript);

        Process process = new Process();
        process.StartInfo.FileName = setupScript;
        process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

        process.Start();

        // Exits right after starting the script so this process is no longer running while setup
        // installs and the script relaunches it.
        Environment.Exit(0);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// The resource set supplies each control's layout and text; the logo assigned here can be
    /// replaced again by the constructor when a caller image is given.
    /// </summary>
    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(DownloadForm));
        lblInstructions = new Label();
        pbProgress = new ProgressBar();
        btnRunSetup = new Button();
        lblMainInstallWarning = new Label();
        pbLogo = new PictureBox();
        ((ISupportInitialize)pbLogo).BeginInit();
        SuspendLayout();

        lblInstructions.AccessibleDescription = null;
        lblInstructions.AccessibleName = null;
        resources.ApplyResources(lblInstructions, StringResolver.LookupString(-29999841));
        lblInstructions.Name = StringResolver.LookupString(-29999841);

        pbProgress.AccessibleDescription = null;
        pbProgress.AccessibleName = null;
        resources.ApplyResources(pbProgress, StringResolver.LookupString(-29999857));
        pbProgress.BackgroundImage = null;
        pbProgress.Font = null;
        pbProgress.Name = StringResolver.LookupString(-29999857);

        btnRunSetup.AccessibleDescription = null;
        btnRunSetup.AccessibleName = null;
        resources.ApplyResources(btnRunSetup, StringResolver.LookupString(-29999840));
        btnRunSetup.BackgroundImage = null;
        btnRunSetup.Font = null;
        btnRunSetup.Name = StringResolver.LookupString(-29999840);
        btnRunSetup.UseVisualStyleBackColor = true;
        btnRunSetup.Click += btnRunSetup_Click;

        lblMainInstallWarning.AccessibleDescription = null;
        lblMainInstallWarning.AccessibleName = null;
        resources.ApplyResources(lblMainInstallWarning, StringResolver.LookupString(-29999780));
        lblMainInstallWarning.Name = StringResolver.LookupString(-29999780);

        pbLogo.AccessibleDescription = null;
        pbLogo.AccessibleName = null;
        resources.ApplyResources(pbLogo, StringResolver.LookupString(-29999754));
        pbLogo.BackgroundImage = null;
        pbLogo.Font = null;
        pbLogo.Image = LocalizedResources.GetImage();
        pbLogo.ImageLocation = null;
        pbLogo.Name = StringResolver.LookupString(-29999754);
        pbLogo.TabStop = false;

        AccessibleDescription = null;
        AccessibleName = null;
        resources.ApplyResources(this, StringResolver.LookupString(-29999771));
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = SystemColors.Control;
        BackgroundImage = null;
        Controls.Add(lblMainInstallWarning);
        Controls.Add(btnRunSetup);
        Controls.Add(pbProgress);
        Controls.Add(lblInstructions);
        Controls.Add(pbLogo);
        Font = null;
        Name = StringResolver.LookupString(-29999727);
        ShowInTaskbar = false;
        TopMost = true;
        ((ISupportInitialize)pbLogo).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }

}
