/*
 * Checks how the factory starts a transaction service on a session. An unknown developer id is
 * refused, and either accepted id starts the service and makes the session's connection the
 * current accounting connection. The factory fails when the company folder or the metadata file is
 * missing.
 */
using System;
using System.IO;
using System.Resources;
using Sage.Business.CRE;
using Sage.Data.CRE;
using Sage.MINOVIO.TransactionService;
using Xunit;

namespace Tests
{
    public class ServiceStartTests
    {
        private readonly TestCompany _company = new TestCompany();

        [Fact]
        public void CreateTransactionServiceRefusesAnUnknownDeveloperId()
        {
            ArgumentException error = Assert.Throws<ArgumentException>(() => _company.Start("00000000-0000-0000-0000-000000000000"));

            // The expected text comes from the service's INVALID_DEV_ID resource, formatted with
            // the factory method's name, so a change of wording does not break the test.
            string text = new ResourceManager("Sage.MINOVIO.TransactionService.stringTable", typeof(TransactionService).Assembly).GetString("INVALID_DEV_ID");
            Assert.StartsWith(string.Format(text, "TransactionServiceFactory.CreateTransactionService"), error.Message);
            Assert.Equal("devId", error.ParamName);
        }

        [Fact]
        public void CreateTransactionServiceStartsOnTheCompanyWithEitherAcceptedId()
        {
            Assert.NotNull(_company.Start(TestCompany.TsId));
            Assert.NotNull(_company.Start(TestCompany.DpId));
            Assert.Same(_company.Session.CompanyDataFolderConnection, CurrentConnectionInfo.GetAccountingInfo());
        }

        [Fact]
        public void CreateTransactionServiceFailsWithoutCompanyOrMetadata()
        {
            CRESession nowhere = new CRESession(new CREPervasiveConnectionInfo(Path.Combine(_company.Folder, "NoCompany")));
            DirectoryNotFoundException noCompany = Assert.Throws<DirectoryNotFoundException>(() => TransactionServiceFactory.CreateTransactionService(nowhere, TestCompany.TsId));
            // The stack trace shows the failure comes from connecting to the missing folder.
            Assert.Contains("DataConnectionClass.Connect", noCompany.StackTrace);

            string appData = Path.Combine(_company.Folder, "EmptyAppData");
            Directory.CreateDirectory(Path.Combine(appData, "MetaData"));
            // The metadata folder is empty, so the message must name the missing
            // TransactionService.dta; the next TestCompany sets the variable back.
            Environment.SetEnvironmentVariable("TSPATH_ACCOUNTING_APPLICATIONDATA", appData);
            MetadataException missing = Assert.Throws<MetadataException>(() => _company.Start());
            Assert.Contains(Path.Combine(appData, "MetaData", "TransactionService.dta"), missing.Message);
        }
    }
}
