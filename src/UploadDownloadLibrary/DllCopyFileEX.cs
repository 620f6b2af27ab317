/*
 * Copies a file through a 1 MiB buffer. After each chunk it reports the percent of the source
 * written so far, then sends a final 100.
 */
namespace UploadDownloadLibrary
{
    using System;
    using System.IO;

    /// <summary>
    /// Copies a file, reporting the percent done.
    /// </summary>
    public class DllCopyFileEX
    {
        private const int BufferSize = 1024 * 1024;

        public void XCopy(string source, string destinationPath, IProgress<int> progress)
        {
            using (var input = File.OpenRead(source))
            using (var output = File.Create(destinationPath))
            {
                var buffer = new byte[BufferSize];
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    // A 3 MiB file reports 33, 66 and 100. An empty file skips the loop, so
                    // nothing divides by its zero length and only the final 100 is sent.
                    progress?.Report((int)(output.Length * 100 / input.Length));
                }
            }

            progress?.Report(100);
        }
    }
}
