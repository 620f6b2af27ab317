/*
 * Checks where AuthToken writes its key file, the user name it derives, and what CleanupAuthToken
 * removes.
 */
using MUDLibrary;
using System.IO;
using Xunit;

namespace IpcOsRestoreToolCreator.Tests
{
    public class AuthTokenTests
    {
        [Fact]
        public void WritesKeyFileNamedAfterUserAndCleansItUp()
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var token = new AuthToken { PpkFileName = "ipcuser.ppk", PpkFileContent = "PuTTY-User-Key-File-3: ssh-ed25519" };

            // The folder does not exist yet, so WriteAuthToken must create it and write
            // PpkFileContent under PpkFileName.
            token.WriteAuthToken(folder);

            Assert.Equal(Path.Combine(folder, "ipcuser.ppk"), token.PpkFullPath);
            Assert.Equal("PuTTY-User-Key-File-3: ssh-ed25519", File.ReadAllText(token.PpkFullPath));
            // The user name is the key file's name without its extension.
            Assert.Equal("ipcuser", token.UserName);

            token.CleanupAuthToken();

            Assert.False(File.Exists(token.PpkFullPath));
        }

        [Fact]
        public void CleanupLeavesTheKeyFileATokenWasLoadedFrom()
        {
            var keyFile = Path.GetRandomFileName() + ".ppk";
            File.WriteAllText(keyFile, "PuTTY-User-Key-File-3: ssh-ed25519");
            try
            {
                // A token built from an existing key file path is cleaned up without deleting that
                // file; only a copy written by WriteAuthToken is removed.
                new AuthToken(keyFile).CleanupAuthToken();

                Assert.True(File.Exists(keyFile));
            }
            finally
            {
                File.Delete(keyFile);
            }
        }
    }
}
