/*
 * Provides the hashing, password derivation, AES encryption and key formatting used by the
 * licensing site. StringSequence holds the primitives: hex SHA-256 digests, salted PBKDF2 password
 * strings, and Crypt, which derives an AES key and IV from a text key. LicenceEncryptLib.KeyGen
 * chains each licence key to the one before through its ref generator value, which the caller must
 * keep for the next call. LicenceByteData and LicenseReader work as a pair: the first encrypts
 * bytes under FileKey and wraps the Base64 at 64 characters per line, and the second joins the
 * lines, decrypts and splits the text on newlines.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace EncrtiptionLibrary
{
    public enum HashAlgorithmType { SHA256 }

    public enum StringSequenceSize { Nano = 10 }

    public static class StringSequence
    {
        public static string HASHString(string text, HashAlgorithmType type)
        {
            // Each byte of the digest of the UTF-8 text becomes two lowercase hex digits, so the
            // result is 64 characters long.
            return string.Concat(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Returns "salt:hash", both parts in Base64. With no hash, a new 16-byte random salt is
        /// used. Given a stored "salt:hash" string, only the part before the colon is read, so
        /// hashing the same password again reproduces the stored string, and that is how callers
        /// check a password.
        /// </summary>
        public static string HASHPassword(string password, string hash = null)
        {
            byte[] salt = hash == null ? new byte[16] : Convert.FromBase64String(hash.Split(':')[0]);
            // The salt array gets random bytes only when no stored hash was passed; otherwise it
            // keeps the decoded stored salt.
            if (hash == null) RandomNumberGenerator.Create().GetBytes(salt);
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt, 100000, HashAlgorithmName.SHA256))
            {
                // The 32 PBKDF2 bytes form the part after the colon.
                return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(pbkdf2.GetBytes(32));
            }
        }

        public static string Encrypt(string text, string key)
        {
            return Convert.ToBase64String(Crypt(Encoding.UTF8.GetBytes(text), key, true));
        }

        public static string StringDecToHex(string text)
        {
            // Writes each char's UTF-16 code as at least two uppercase hex digits, e.g. "A" gives
            // "41"; codes above 0xFF give more digits, e.g. 0x100 gives "100".
            return string.Concat(text.Select(c => ((int)c).ToString("X2")));
        }

        public static string GenerateStringID(StringSequenceSize size)
        {
            // Takes the first size characters of the hex SHA-256 of a new GUID, in upper case;
            // Nano gives 10 characters, and any size above 64 makes Substring throw.
            return HASHString(Guid.NewGuid().ToString(), HashAlgorithmType.SHA256).Substring(0, (int)size).ToUpper();
        }

        /// <summary>
        /// Shared AES routine for Encrypt, LicenceByteData and LicenseReader. The key is the
        /// SHA-256 of the UTF-8 key text, so any string gives a 256-bit key, and the IV is the
        /// first 16 bytes of that key. Decryption must use the same key text that encryption used.
        /// </summary>
        internal static byte[] Crypt(byte[] data, string key, bool encrypt)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(key));
                aes.IV = aes.Key.Take(16).ToArray();
                ICryptoTransform transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor();
                return transform.TransformFinalBlock(data, 0, data.Length);
            }
        }
    }

    public static class LicenceEncryptLib
    {
        /// <summary>
        /// Hashes the previous generator together with the company code, the ticks of the
        /// subscription date and the type hash. It writes that digest back into generator, so the
        /// next call chains from it. The key is built from hex characters 0–4, 5–9, 10–14, 15–19
        /// and 20–24, upper-cased and joined by dashes, which gives 29 characters in all.
        /// </summary>
        public static string KeyGen(ref string generator, string companyCode, DateTime subscriptionDate, string typeHash)
        {
            string hash = StringSequence.HASHString(generator + companyCode + subscriptionDate.Ticks + typeHash, HashAlgorithmType.SHA256);
            generator = hash;
            return string.Join("-", Enumerable.Range(0, 5).Select(i => hash.Substring(i * 5, 5).ToUpper()));
        }
    }

    public static class MetaTXT
    {
        /// <summary>
        /// LicenceByteData and LicenseReader must use the same key text, or saved files cannot be
        /// read back.
        /// </summary>
        internal const string FileKey = "EncrtiptionLibrary.MetaTXT";

        public static string LicenceByteData(byte[] bytes)
        {
            string text = Convert.ToBase64String(StringSequence.Crypt(bytes, FileKey, true));
            // Wraps the Base64 text at 64 characters and rounds the line count up, e.g. 130
            // characters give (130+63)/64 = 3 lines of 64, 64 and 2.
            return string.Join(Environment.NewLine, Enumerable.Range(0, (text.Length + 63) / 64).Select(i => text.Substring(i * 64, Math.Min(64, text.Length - i * 64))));
        }
    }

    public static class LicenseDecryptLib
    {
        public static string[] LicenseReader(string path)
        {
            // ReadAllLines drops the line breaks, so joining the lines gives back the single
            // Base64 string that LicenceByteData wrapped.
            byte[] data = StringSequence.Crypt(Convert.FromBase64String(string.Concat(File.ReadAllLines(path))), MetaTXT.FileKey, false);
            // Splits on Environment.NewLine, the same separator that tblLicense.Bytes uses, so
            // each entry is one licence field.
            return Encoding.UTF8.GetString(data).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        }
    }
}
