/*
 * Gives each test its own throwaway company. The constructor points the application-data variable
 * at the bin folder, copies the company files into a new temp folder and opens a session there.
 * Start creates the service on that session, and Saved rereads what has been written to disk.
 * Parallel runs are turned off because the environment variable is shared by the whole process.
 */
using System;
using System.Data;
using System.IO;
using Sage.Business.CRE;
using Sage.Data.CRE;
using Sage.MINOVIO.TransactionService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A temporary copy of the sample company, opened as the calling program opens it.
    /// </summary>
    internal sealed class TestCompany
    {
        public const string TsId = "F74E982D-611A-4c64-9ABB-FCD9D08B6A00";
        public const string DpId = "4DEB77A7-D9CD-4560-A52D-088AF3020D9A";

        /// <summary>
        /// CodeBase is a file URI, so it is turned into a local path before the folder is taken.
        /// </summary>
        public static readonly string BinFolder = Path.GetDirectoryName(new Uri(typeof(TestCompany).Assembly.CodeBase).LocalPath);

        /// <summary>
        /// A new GUID for each instance keeps the copies of separate tests apart.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "ts-test-" + Guid.NewGuid().ToString("N"));
        public readonly CRESession Session;

        public TestCompany()
        {
            Environment.SetEnvironmentVariable("TSPATH_ACCOUNTING_APPLICATIONDATA", Path.Combine(BinFolder, "AppData"));
            Directory.CreateDirectory(Folder);
            foreach (string file in Directory.GetFiles(Path.Combine(BinFolder, "Company")))
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            Session = new CRESession(new CREPervasiveConnectionInfo(Folder));
        }

        public TransactionService Start(string devId = TsId)
        {
            return TransactionServiceFactory.CreateTransactionService(Session, devId);
        }

        /// <summary>
        /// A table as it is saved in the company folder.
        /// </summary>
        public DataTable Saved(string table)
        {
            DataSet data = new DataSet();
            // The whole file is reread with its inline schema, so pending in-memory changes are
            // not included, and a table the file lacks comes back as null.
            data.ReadXml(Path.Combine(Folder, "CompanyData.xml"), XmlReadMode.ReadSchema);
            return data.Tables[table];
        }
    }
}
