/*
 * Tracks update-check state for one product version: the latest version and download URL from a
 * manifest, plus an error flag, last check and prompt times, a pending version and flags. That
 * state is stored as strings under a per-user registry key built from the manifest's product name
 * and version and an optional extra path. The constructor reads the manifest, resets defaults and
 * then overlays any values stored in the registry. MarkPromptShown, MarkCheckedNow and SkipVersion
 * each change one field, then rewrite the stored values. Registry value names do not match the
 * fields they hold; ReadRegistry and WriteRegistry define the mapping.
 */
using System;
using Microsoft.Win32;

internal sealed class UpdateState
{
    /// <summary>
    /// Kept so GetVendorKeyPath can re-read the manifest on each call, which makes the key path
    /// follow the manifest's current contents.
    /// </summary>
    private readonly string _ManifestLocation;

    private string _LatestVersion;
    private string _DownloadUrl;
    private Boolean _HasError;
    private DateTime _LastCheck;
    private string _PendingVersion;
    private Boolean _SkipUpdate;
    /// <summary>
    /// Loaded from the TrialMessageShown value; no method here writes it back.
    /// </summary>
    private Boolean _AutoCheck;
    private DateTime _LastPrompt;
    private string _RegistryPath;

    #region Accessors

    public string GetLatestVersion()
    {
        return _LatestVersion;
    }

    private void SetLatestVersion(string value)
    {
        _LatestVersion = value;
    }

    public string GetDownloadUrl()
    {
        return _DownloadUrl;
    }

    private void SetDownloadUrl(string value)
    {
        _DownloadUrl = value;
    }

    public Boolean GetHasError()
    {
        return _HasError;
    }

    private void SetHasError(Boolean value)
    {
        _HasError = value;
    }

    public DateTime GetLastCheck()
    {
        return _LastCheck;
    }

    private void SetLastCheck(DateTime value)
    {
        _LastCheck = value;
    }

    public string GetPendingVersion()
    {
        return _PendingVersion;
    }

    private void SetPendingVersion(string value)
    {
        _PendingVersion = value;
    }

    public Boolean GetSkipUpdate()
    {
        return _SkipUpdate;
    }

    private void SetSkipUpdate(Boolean value)
    {
        _SkipUpdate = value;
    }

    public Boolean GetAutoCheck()
    {
        return _AutoCheck;
    }

    private void SetAutoCheck(Boolean value)
    {
        _AutoCheck = value;
    }

    public DateTime GetLastPrompt()
    {
        return _LastPrompt;
    }

    private void SetLastPrompt(DateTime value)
    {
        _LastPrompt = value;
    }

    public string GetRegistryPath()
    {
        return _RegistryPath;
    }

    private void SetRegistryPath(string value)
    {
        _RegistryPath = value;
    }

    #endregion
    #region Changing values

    /// <summary>
    /// Rewrites every stored value, not only the prompt time.
    /// </summary>
    public void MarkPromptShown()
    {
        SetLastPrompt(DateTime.Now);
        string path = GetVendorKeyPath();
        WriteRegistry(path);
    }

    public void MarkCheckedNow()
    {
        SetLastCheck(DateTime.Now);
        string path = GetVendorKeyPath();
        WriteRegistry(path);
    }

    /// <summary>
    /// The version is held as the pending version, stored under TrialMessage.
    /// </summary>
    public void SkipVersion(String version)
    {
        SetPendingVersion(version);
        string subKeyPath = GetVendorKeyPath();
        WriteRegistry(subKeyPath);
    }
    #endregion

    public UpdateState(string manifestLocation, string registryPath)
    {
        _ManifestLocation = manifestLocation;
        SetRegistryPath(registryPath);
        try
        {
            ManifestReader manifest = new ManifestReader(manifestLocation);
            SetLatestVersion(manifest.GetVersion());
            SetDownloadUrl(manifest.GetDownloadUrl());
            // Defaults are set before reading, so a missing key leaves them in place; AutoCheck
            // and LastPrompt keep their type defaults, false and DateTime.MinValue.
            ResetValues();
            string vendorKeyPath = GetVendorKeyPath();
            ReadRegistry(vendorKeyPath);
        }
        catch (Exception ex)
        {
            // HasError is set to false on any failure. The exception is rethrown only when its
            // message contains the resolved string; otherwise it is swallowed and the fields keep
            // whatever was loaded before the failure.
            SetHasError(false);
            if (ex.Message.Contains(StringResolver.LookupString(-30000790)))
                throw ex;
        }
    }

    private string GetVendorKeyPath()
    {
        ManifestReader manifest = new ManifestReader(_ManifestLocation);
        // An empty or missing product name or version throws, so no key is read or written without
        // both.
        if (manifest.GetProductName() == null || manifest.GetProductName().Length == 0 || manifest.GetVersion() == null || manifest.GetVersion().Length == 0)
            throw new Exception(StringResolver.LookupString(-30000746));

        // A null or whitespace-only registry path adds no segment; otherwise a separator and the
        // path are appended after the version.
        string registryPart = string.IsNullOrWhiteSpace(GetRegistryPath()) ? string.Empty : StringResolver.LookupString(-30000704) + GetRegistryPath();
        return string.Concat(StringResolver.LookupString(-30000688), manifest.GetProductName(), StringResolver.LookupString(-30000704), manifest.GetVersion(), registryPart, StringResolver.LookupString(-30000696));
    }

    private bool ReadRegistry(string subKeyPath)
    {
        // Opened read-only; a missing key returns false and leaves current values unchanged.
        RegistryKey vendorFolderKey = Registry.CurrentUser.OpenSubKey(subKeyPath);
        if (vendorFolderKey == null)
            return false;

        // Values are stored as text, and dates round-trip through DateTime.ToString and
        // Convert.ToDateTime, both of which follow the current culture.
        string sHasError = vendorFolderKey.GetValue("TrialOK", "") as string;
        // The default new DateTime(0) is DateTime.MinValue in text form.
        string sLastCheck = vendorFolderKey.GetValue("TrialExpiryDate", new DateTime(0).ToString()) as string;
        string sPendingVersion = vendorFolderKey.GetValue("TrialMessage", "") as string;
        string sSkipUpdate = vendorFolderKey.GetValue("TrialFailed", "False") as string;
        string sAutoCheck = vendorFolderKey.GetValue("TrialMessageShown", "False") as string;
        string sLastPrompt = vendorFolderKey.GetValue("TrialLastValidation", new DateTime(0).ToString()) as string;
        SetHasError(Convert.ToBoolean(sHasError));
        SetLastCheck(Convert.ToDateTime(sLastCheck));
        SetPendingVersion(sPendingVersion);
        SetSkipUpdate(Convert.ToBoolean(sSkipUpdate));
        SetAutoCheck(Convert.ToBoolean(sAutoCheck));
        SetLastPrompt(Convert.ToDateTime(sLastPrompt));
        return true;
    }
    private void ResetValues()
    {
        SetHasError(true);
        SetLastCheck(new DateTime(0));
        SetPendingVersion(string.Empty);
        SetSkipUpdate(false);
    }
    private bool WriteRegistry(string subKeyPath)
    {
        // CreateSubKey opens the key for writing, creating it if absent.
        RegistryKey vendorKey = Registry.CurrentUser.CreateSubKey(subKeyPath);
        if (vendorKey == null)
        {
            return false;
        }
        // Mapping: HasError to TrialOK, LastCheck to TrialExpiryDate, PendingVersion to
        // TrialMessage, SkipUpdate to TrialFailed, LastPrompt to TrialLastValidation, all stored
        // as strings.
        vendorKey.SetValue("TrialOK", GetHasError().ToString(), RegistryValueKind.String);
        vendorKey.SetValue("TrialExpiryDate", GetLastCheck().ToString(), RegistryValueKind.String);
        vendorKey.SetValue("TrialMessage", GetPendingVersion(), RegistryValueKind.String);
        vendorKey.SetValue("TrialFailed", GetSkipUpdate().ToString(), RegistryValueKind.String);
        vendorKey.SetValue("TrialLastValidation", GetLastPrompt().ToString(), RegistryValueKind.String);
        return true;
    }
}
