// The library's short example: plays the calling program on a temporary copy of the sample
// company in stubs/, with a global batch (JE) and a legacy batch (IVADJ).
using System;
using System.Collections;
using System.Data;
using System.IO;
using Sage.AOF;
using Sage.Business.AOF;
using Sage.Business.CRE;
using Sage.Data.CRE;
using Sage.MINOVIO.TransactionService;
using Sage.MINOVIO.TransactionService.Batch;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            // The sample Company and AppData folders are looked for next to the running program.
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // A value already set in the environment is kept, so another application data folder
            // can be chosen from outside; only an unset one falls back to AppData.
            if (Environment.GetEnvironmentVariable("TSPATH_ACCOUNTING_APPLICATIONDATA") == null)
                Environment.SetEnvironmentVariable("TSPATH_ACCOUNTING_APPLICATIONDATA", Path.Combine(baseDirectory, "AppData"));

            // The "N" format gives 32 hex digits with no hyphens, so every run gets a new folder
            // and the sample company files themselves are never written to.
            string company = Path.Combine(Path.GetTempPath(), "transaction-service-example-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(company);
            // Only the files directly in Company are copied, not subfolders; File.Copy cannot
            // clash here because the target folder was just created empty.
            foreach (string file in Directory.GetFiles(Path.Combine(baseDirectory, "Company")))
                File.Copy(file, Path.Combine(company, Path.GetFileName(file)));
            Console.WriteLine("Company: " + company);

            CRESession session = new CRESession(new CREPervasiveConnectionInfo(company));
            TransactionService service = TransactionServiceFactory.CreateTransactionService(session, "F74E982D-611A-4c64-9ABB-FCD9D08B6A00");
            WorkingSet workingSet = new WorkingSet();

            object globalBatchId;
            // The using block disposes the batch at its end, which is why the Batch table is read
            // again after it closes.
            using (TransactionBatch batch = service.CreateTransactionBatch("JE", 1001, workingSet, BatchSource.APEnterInvoices, new DateTime(2026, 12, 14)))
            {
                DataTable rows = batch.Transactions.Tables["Transaction"];
                // Values go in column order, so the two leading nulls leave the first two columns
                // empty; the two amounts, 250.00 and -250.00, sum to zero.
                rows.Rows.Add(null, null, "1000", 250.00m, "Office chairs");
                rows.Rows.Add(null, null, "2000", -250.00m, "Payable to supplier");
                batch.Post();
                Print("Global batch rows", rows);
                // The id is taken from the first row after Post and reused to filter both the
                // stored transactions and the stored batch.
                globalBatchId = rows.Rows[0]["BatchId"];
                Console.WriteLine("Global batch id: " + globalBatchId);
                Print("Posted in the company", Stored(session, "Transaction", "TransactionsByBatch", globalBatchId));
            }
            Print("Global batch kept after Dispose", Stored(session, "Batch", "BatchByBatchId", globalBatchId));

            // This overload takes an origin and a description instead of a batch source and date.
            using (TransactionBatch batch = service.CreateTransactionBatch("IVADJ", 2001, workingSet, "IV", "Adjustments"))
            {
                DataTable rows = batch.Transactions.Tables["LegacyTransaction"];
                // Legacy rows take four values, with no description column.
                rows.Rows.Add(null, null, "1400", 75.50m);
                rows.Rows.Add(null, null, "1410", 12.25m);
                batch.Post();
                Console.WriteLine("Legacy batch id: " + rows.Rows[0]["BatchId"]);
                Print("Legacy batch rows", rows);
                Print("Posted in the company", Stored(session, "LegacyTransaction", "LegacyTransactionsByBatch", rows.Rows[0]["BatchId"]));
            }
        }

        private static DataTable Stored(ISession session, string entity, string operationSet, object batchId)
        {
            EntityService entityService = (EntityService)EntityServiceFactory.Create(session);
            Hashtable parameters = new Hashtable();
            parameters.Add("@BatchId", batchId);
            return entityService.GetEntity(entity, operationSet, parameters).Tables[0];
        }

        /// <summary>
        /// Prints one line per row, indented two spaces with values joined by commas;
        /// Convert.ToString turns DBNull into an empty string, so an empty column shows as nothing
        /// between two commas.
        /// </summary>
        private static void Print(string title, DataTable table)
        {
            Console.WriteLine(title + ":");
            foreach (DataRow row in table.Rows)
                Console.WriteLine("  " + string.Join(", ", Array.ConvertAll(row.ItemArray, Convert.ToString)));
        }
    }
}
