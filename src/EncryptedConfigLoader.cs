/*
 * Selects the encrypted byte block for the running platform, decrypts it with DES using a fixed
 * ASCII key and IV, and splits the ASCII plaintext into lines. LoadPlatformEntries picks the data,
 * DecryptEntries validates it and splits the text, and DecryptDes performs the stream decryption.
 * A null result covers an unsupported platform, absent data and failed decryption alike.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Rewired.Platforms;
using Rewired.Utils;

internal static partial class EncryptedConfigLoader {
    private static string[] DecryptEntries(byte[] data) {

        // Null or empty input returns null before any key or IV bytes are built.
        if (data == null || data.Length == 0) {
            return null;
        }

        string str = DecryptDes(data, Encoding.ASCII.GetBytes("KEY_HERE"), Encoding.ASCII.GetBytes("IV__HERE"));

        // DecryptDes returns an empty string when decryption throws, so a failure and an empty
        // plaintext both end up as null here.
        if (string.IsNullOrEmpty(str)) {
            return null;
        }

        // Blank lines are dropped, so the text "a\n\nb\n" yields two entries.
        return str.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
    }

    private static string DecryptDes(byte[] data, byte[] key, byte[] iv) {

        if (data == null || key == null || iv == null) throw new ArgumentNullException();
        // These checks sit outside the try block, so they throw to the caller instead of becoming
        // an empty string.
        if (data.Length == 0 || key.Length == 0 || iv.Length == 0) throw new Exception();

        try {
            // Set the Key and IV.
            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
            cryptoProvider.Key = key;
            cryptoProvider.IV = iv;

            // Create a decryptor to perform the stream transform.
            ICryptoTransform cryptoTransform = cryptoProvider.CreateDecryptor();

            byte[] retVal = null;

            using (MemoryStream msDecrypt = new MemoryStream(data)) {
                using (MemoryStream msOut = new MemoryStream()) {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, cryptoTransform, CryptoStreamMode.Read)) {
                        // Read the decrypted bytes from the decrypting stream and write them to the output stream.
                        byte[] buffer = new byte[4096];
                        // The loop reads until Read returns zero, collecting every decrypted chunk
                        // of up to 4096 bytes.
                        int byteCount = csDecrypt.Read(buffer, 0, buffer.Length);
                        while (byteCount > 0) {
                            msOut.Write(buffer, 0, byteCount);
                            byteCount = csDecrypt.Read(buffer, 0, buffer.Length);
                        }

                        csDecrypt.Flush();
                    }

                    retVal = msOut.ToArray();
                }
            }

            return Encoding.ASCII.GetString(retVal);
        }
        catch {
            return String.Empty;
        }
    }

    public static string[] LoadPlatformEntries() {
        // Any platform other than these three gets null, the same result as absent data.
        switch (UnityTools.effectivePlatform) {
            case Platform.Windows:
                return DecryptEntries(GetWindowsData());
            case Platform.OSX:
                return DecryptEntries(GetOSXData());
            case Platform.Linux:
                return DecryptEntries(GetLinuxData());
            default:
                return null;
        }
    }

    // The encrypted mapping data is not part of this project: there is none for any platform, so SDL's own mappings apply.
    private static byte[] GetWindowsData() {
        return null;
    }

    private static byte[] GetOSXData() {
        return null;
    }

    private static byte[] GetLinuxData() {
        return null;
    }
}
