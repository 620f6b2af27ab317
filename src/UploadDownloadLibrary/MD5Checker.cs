namespace UploadDownloadLibrary
{
    using System;
    using System.IO;
    using System.Security.Cryptography;

    public static class MD5Checker
    {
        /// <summary>
        /// True when the file's MD5 equals the hex hash, whatever its letter case.
        /// </summary>
        public static bool VerifyMd5Hash(string filePath, string md5Hash)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(filePath))
            {
                // BitConverter gives uppercase pairs such as "AB-CD-...". Removing the dashes
                // leaves the 32 hex digits to compare.
                var hash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
                // A hash with surrounding whitespace or other formatting never matches.
                return string.Equals(hash, md5Hash, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
