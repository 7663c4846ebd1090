using System;
using System.Globalization;
using System.IO;

/// <summary>
/// Writes the program's debug lines to LicenseManager.log in the user's local application data.
/// </summary>
internal static class AppLogger
{
    private static readonly object s_syncRoot = new object();
    private static string s_logFile;

    /// <summary>
    /// Starts the log; lines written before it are dropped.
    /// </summary>
    internal static void Create()
    {
        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LicenseManager");
        Directory.CreateDirectory(folder);
        s_logFile = Path.Combine(folder, "LicenseManager.log");
        Debug("Started version " + LicenseSupport.GetAssemblyVersion());
    }

    internal static void Debug(string message)
    {
        Debug(message, null);
    }

    internal static void Debug(string message, Exception exception)
    {
        if (s_logFile == null) return;
        string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + message
            + (exception == null ? string.Empty : Environment.NewLine + exception) + Environment.NewLine;
        lock (s_syncRoot)
        {
            File.AppendAllText(s_logFile, line);
        }
    }
}
