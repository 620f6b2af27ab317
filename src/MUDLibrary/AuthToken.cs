/*
 * Holds a key file's name and text in memory, can write that text into a chosen directory, and can
 * delete the written copy later. The constructor reads the file. WriteAuthToken records the
 * directory, so PpkFullPath and CleanupAuthToken then point at the written copy. The finalizer
 * also calls cleanup and swallows any error it raises.
 */
using System;
using System.IO;

namespace MUDLibrary
{

    public class AuthToken
    {
        public string PpkFileName { get; set; }
        public string PpkFileContent { get; set; }
        private string TempPath { get; set; }
        public string UserName
        {
            // The name is the file name without its extension, so "key01.ppk" gives "key01".
            get { return Path.GetFileNameWithoutExtension(PpkFileName); }
        }

        public string PpkFullPath
        {
            get
            {
                // Until WriteAuthToken sets TempPath, the full path is just the bare file name.
                if (TempPath == null)
                {
                    return PpkFileName;
                }
                return Path.Combine(TempPath, PpkFileName);
            }
        }


        public AuthToken() { }
        ~AuthToken()
        {
            try
            {
                CleanupAuthToken();
            }
            catch (Exception)
            {
            }
        }

        public AuthToken(string ppkFileName)
        {
            // Only the file name is kept, so a later write lands directly in the target directory,
            // while the content is read from the full path given.
            PpkFileName = Path.GetFileName(ppkFileName);
            try
            {
                PpkFileContent = File.ReadAllText(ppkFileName);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void WriteAuthToken(string path)
        {
            // TempPath is set before the directory is created or the file written, so cleanup
            // targets this path even if the write fails.
            TempPath = path;
            Directory.CreateDirectory(path);

            try
            {
                File.WriteAllText(PpkFullPath, PpkFileContent);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void CleanupAuthToken()
        {
            // Nothing has been written yet, so there is nothing to delete.
            if (TempPath == null)
            {
                return;
            }

            try
            {
                File.Delete(PpkFullPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
