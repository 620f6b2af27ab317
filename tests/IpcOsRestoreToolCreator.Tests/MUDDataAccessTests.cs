/*
 * Checks MUDDataAccess.LookupSerial against the records served by the configured GraphQL endpoint.
 * It covers field mapping, missing linked data, unknown serials and rejected credentials.
 */
using MUDLibrary;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace IpcOsRestoreToolCreator.Tests
{
    [Collection(nameof(AppSettings))]
    public class MUDDataAccessTests
    {
        [Fact]
        public async Task LookupSerialMapsTheRecord()
        {
            // The second argument is null here, as on the serial page.
            var entry = await new MUDDataAccess().LookupSerial("IPC-100231", null);

            Assert.Equal("IPC-100231", entry.SN);
            Assert.Equal("OK-778812", entry.Orderkey);
            Assert.Equal("Plant 2", entry.Location);
            Assert.Equal(new DateTime(2024, 5, 17, 9, 41, 0), entry.date);
            Assert.Equal("CX5140", entry.CMAT);
            Assert.Equal("CPU-E3950", entry.CMAT_CPU);
            Assert.Equal("Embedded PC CX5140", entry.Article_Description);
            Assert.Equal("CX-5140-0125", entry.Article);
            Assert.Equal("OS-W10-LTSC21-EN", entry.CMAT_OS);
            Assert.Equal("Windows 10 IoT Enterprise LTSC 2021", entry.OS_Description);
        }

        [Fact]
        public async Task OsDescriptionIsTheDetailsOwnWithoutABase()
        {
            var entry = await new MUDDataAccess().LookupSerial("IPC-200877", null);

            Assert.Equal("Windows 11 IoT Enterprise LTSC 2024", entry.OS_Description);
        }

        [Fact]
        public async Task ARecordWithoutItsArticleOrDetailsLeavesThemEmpty()
        {
            var unlinked = await new MUDDataAccess().LookupSerial("IPC-400002", null);
            var undetailed = await new MUDDataAccess().LookupSerial("IPC-500120", null);

            // Without a linked article, CMAT is kept but the article description and detail fields
            // are null. With an article but no details, only the description is kept.
            Assert.Equal(("CX2030", null, null, null, null), (unlinked.CMAT, unlinked.Article_Description, unlinked.CMAT_CPU, unlinked.CMAT_OS, unlinked.OS_Description));
            Assert.Equal(("Ultra-compact Industrial PC C6015", null, null, null), (undetailed.Article_Description, undetailed.CMAT_CPU, undetailed.CMAT_OS, undetailed.OS_Description));
        }

        [Fact]
        public async Task UnknownSerialGivesNull()
        {
            // An unknown serial gives null rather than an exception, and the serial page reports
            // it as not found.
            Assert.Null(await new MUDDataAccess().LookupSerial("IPC-000000", null));
        }

        [Fact]
        public async Task WrongCredentialsFail()
        {
            // The lambda returns the ThrowsAsync task, so With awaits it before restoring the
            // password.
            await AppSettings.With("GraphQLPassword", "wrong",
                () => Assert.ThrowsAsync<HttpRequestException>(() => new MUDDataAccess().LookupSerial("IPC-100231", null)));
        }
    }
}
