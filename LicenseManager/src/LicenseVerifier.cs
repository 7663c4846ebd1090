/*
 * Loads a DSA public key stored as XML and checks base64 signatures over a file's whole contents.
 * The key is sought first among the embedded resources of each loaded non-dynamic assembly, then
 * as a file path; the constructor throws if neither gives a stream, while HasKey runs the same
 * lookup and returns a bool.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

/// <summary>
/// Verifies DSA signatures with a public key read from an embedded resource or a file
/// </summary>
internal sealed class LicenseVerifier
{
    private DSACryptoServiceProvider provider;

    public LicenseVerifier(string keyName)
    {
        // Resources take precedence: a resource whose name contains keyName is used even when a
        // file at that path exists.
        var stream = FindResourceStream(keyName);
        if (stream == null)
            stream = OpenFile(keyName, stream);
        if (stream == null)
            throw new Exception("The verification key could not be found.");

        using (var reader = new StreamReader(stream))
        {
            var keyXml = reader.ReadToEnd();
            provider = new DSACryptoServiceProvider();
            provider.FromXmlString(keyXml);
        }
    }

    public static bool HasKey(string keyName)
    {
        var stream = FindResourceStream(keyName);
        if (stream == null)
            stream = OpenFile(keyName, stream);
        if (stream == null)
            return false;

        stream.Dispose();
        return true;
    }

    public bool VerifySignature(string signature, string filePath)
    {
        if (provider == null)
            return false;

        // Text that is not valid base64 throws here instead of returning false.
        var signatureBytes = Convert.FromBase64String(signature);
        byte[] data = null;
        using (var file = File.OpenRead(filePath))
        {
            data = new byte[file.Length];
            file.Read(data, 0, data.Length);
        }
        return provider.VerifyData(data, signatureBytes);
    }

    private static Stream OpenFile(string path, Stream stream)
    {
        if (File.Exists(path))
            stream = File.OpenRead(path);
        return stream;
    }

    private static Stream FindResourceStream(string targetName)
    {
        Stream stream = null;
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (assembly.IsDynamic)
                continue;

            // Matching is by substring, so keyName 'pub.xml' also matches 'Keys.pub.xml'; the
            // first match in the first assembly that has one wins.
            var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(name => name.Contains(targetName));
            if (!string.IsNullOrEmpty(resourceName))
            {
                stream = assembly.GetManifestResourceStream(resourceName);
                if (stream != null)
                    break;
            }
        }
        return stream;
    }
}
