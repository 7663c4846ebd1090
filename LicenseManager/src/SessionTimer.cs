using System;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// The silent update check. Off the UI thread it reads the update manifest; when that names a
/// newer version than this program's, not skipped before, it asks on the UI thread whether to
/// download it. Failures go to the log and never reach the UI.
/// </summary>
internal sealed class SessionTimer
{
    private readonly string _manifestLocation;
    private readonly SynchronizationContext _uiContext;
    private string _productName;
    private System.Threading.Timer _sessionEnd;
    private volatile bool _stopped;

    /// <summary>
    /// Must be created on the UI thread, whose context shows the dialogs.
    /// </summary>
    public SessionTimer(string manifestLocation)
    {
        _manifestLocation = manifestLocation;
        _uiContext = SynchronizationContext.Current ?? new SynchronizationContext();
    }

    public void SetProductNameForDisplay(string productName)
    {
        _productName = productName;
    }

    /// <param name="silent">Only log the outcome when there is nothing to install; otherwise also say it in a message box.</param>
    /// <param name="autoUpdate">Run a downloaded setup whose signature is good without asking.</param>
    /// <param name="maximumDuration">When this has passed, the session ends as with Stop.</param>
    public void StartSilently(bool silent, bool autoUpdate, TimeSpan maximumDuration)
    {
        _sessionEnd = new System.Threading.Timer(state => Stop(), null, maximumDuration, Timeout.InfiniteTimeSpan);
        ThreadPool.QueueUserWorkItem(state => Check(silent, autoUpdate));
    }

    /// <summary>
    /// Ends the session: no dialog is shown from then on.
    /// </summary>
    public void Stop()
    {
        _stopped = true;
        if (_sessionEnd != null) _sessionEnd.Dispose();
    }

    public void AddMessage(string message)
    {
        AppLogger.Debug(message);
    }

    private void Check(bool silent, bool autoUpdate)
    {
        try
        {
            UpdateState state = new UpdateState(_manifestLocation, LicenseSupport.ProductName);
            ManifestReader manifest = new ManifestReader(_manifestLocation);
            state.MarkCheckedNow();
            ReleaseInfo release = new ReleaseInfo
            {
                ProductName = manifest.GetProductName(),
                VersionText = state.GetLatestVersion(),
                DownloadUrl = state.GetDownloadUrl(),
                Signature = manifest.GetSignature(),
                ReleaseNotesUrl = manifest.GetReleaseNotesUrl()
            };
            ReleaseInfo installed = new ReleaseInfo { VersionText = LicenseSupport.GetAssemblyVersion().ToString() };
            bool skipped = release.VersionText == state.GetPendingVersion();
            if (release.CompareTo(installed) <= 0 || skipped)
            {
                Report("No update to install: the latest version is " + release.VersionText + (skipped ? ", which was skipped" : string.Empty)
                    + "; this is " + installed.VersionText + ".", null, silent);
                return;
            }
            _uiContext.Post(ui => Prompt(state, release, autoUpdate), null);
        }
        catch (Exception ex)
        {
            Report("The update check failed on the manifest at '" + _manifestLocation + "'.", ex, silent);
        }
    }

    private void Report(string message, Exception exception, bool silent)
    {
        AppLogger.Debug(message, exception);
        if (!silent && !_stopped) _uiContext.Post(ui => MessageBox.Show(message, _productName), null);
    }

    /// <summary>
    /// On the UI thread. Yes downloads the release; No skips its version for good; Retry asks
    /// again at the next start.
    /// </summary>
    private void Prompt(UpdateState state, ReleaseInfo release, bool autoUpdate)
    {
        if (_stopped) return;
        try
        {
            state.MarkPromptShown();
            DialogResult answer;
            using (UpdateConfirmDialog dialog = new UpdateConfirmDialog(release, null, null))
            {
                answer = dialog.ShowDialog();
            }
            if (answer == DialogResult.Yes)
            {
                new DownloadForm(this, release, _productName, null, null, autoUpdate).Show();
            }
            else if (answer == DialogResult.No)
            {
                state.SkipVersion(release.VersionText);
            }
        }
        catch (Exception ex)
        {
            AppLogger.Debug("The update of version " + release.VersionText + " failed.", ex);
        }
    }
}
