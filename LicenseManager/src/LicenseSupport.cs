/*
 * Holds shared licensing settings: names resolved once from StringResolver when the type loads, a
 * repository that is created lazily and shared process-wide unless a caller supplies one, and a
 * factory for LicenseValidator. The factory combines embedded base64 key and signature data with
 * the executing assembly's file version. CleanTextInput is a WPF TextChanged handler that strips
 * "%20" from a text box while keeping the caret in place.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Jalvalix.Licensing.Domain;
using Jalvalix.Licensing.Repository;
using Jalvalix.Licensing.Validation;
using System.Windows.Controls;

internal sealed class LicenseSupport
{
    internal static readonly string ProductName = StringResolver.LookupString(-30006852);
    internal static readonly string LicenseFileName = StringResolver.LookupString(-30006837);
    internal static readonly string PublicKeyName = StringResolver.LookupString(-30007280);
    internal static readonly string ValidationKeyName = StringResolver.LookupString(-30007259);
    /// <summary>
    /// Null until the first GetLicensingRepository call; whatever is stored here is returned to
    /// every later caller.
    /// </summary>
    private static ILicensingRepository s_repository = null;

    internal static ILicensingRepository GetLicensingRepository()
    {
        if (s_repository == null)
        {
            s_repository = new SqlCeRepository();
        }
        return s_repository;
    }

    /// <summary>
    /// Passing null makes the next GetLicensingRepository create a new SqlCeRepository.
    /// </summary>
    internal static void SetLicensingRepository(ILicensingRepository suppliedRepository)
    {
        s_repository = suppliedRepository;
    }


    internal static LicenseValidator CreateLicenseValidator()
    {
        // Both strings are decoded on every call; a string that is not valid base64 throws
        // FormatException here.
        byte[] publicKey = Convert.FromBase64String(StringResolver.LookupString(-30007218));
        byte[] signature = Convert.FromBase64String(StringResolver.LookupString(-30007185));
        LicenseLocation location = LicenseLocation.Registry;
        string identifier = @"SINetLM";
        return new LicenseValidator(location, identifier, LicenseSupport.ProductName, signature, publicKey, GetAssemblyVersion(), 2);
    }
    internal static Version GetAssemblyVersion()
    {
        FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

        Version myVersion = new Version(myFileVersionInfo.FileMajorPart, myFileVersionInfo.FileMinorPart,
                                        myFileVersionInfo.FileBuildPart, myFileVersionInfo.FilePrivatePart);
        return myVersion;
    }

    internal static void CleanTextInput(object sender, TextChangedEventArgs e)
    {
        // Throws InvalidCastException if the event did not come from a TextBox.
        TextBox textBox = (TextBox)e.OriginalSource;

        //Removes %20 from the value becoming passed into the textbox control.
        if (textBox.Text.Contains("%20"))
        {
            // Splitting at the caret keeps the cursor place: "ab%20cd" with the caret at 6 gives
            // "abc" and "d", so the text becomes "abcd" with the caret at 3.
            string beforeCaret = textBox.Text.Substring(0, textBox.CaretIndex).Replace("%20", string.Empty);
            string afterCaret = textBox.Text.Substring(textBox.CaretIndex).Replace("%20", string.Empty);

            textBox.Text = beforeCaret + afterCaret;

            textBox.CaretIndex = beforeCaret.Length;
        }

        // Marks the routed event handled so handlers further up the tree that ignore handled
        // events do not receive it.
        e.Handled = true;
    }
}
