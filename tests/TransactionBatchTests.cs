/*
 * Drives transaction batches through the service. The tests cover global batches made from each
 * form of source or parent, legacy batches, access refusals, saving with ProcessTransactions,
 * posting, and disposal. Each test shares one working set across its batches and checks results by
 * rereading the company data file. Type "JE" with 1001 works on the Transaction table; "IVADJ"
 * with 2001 works on the LegacyTransaction table.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using Sage.AOF;
using Sage.Business.AOF;
using Sage.MINOVIO.TransactionService;
using Sage.MINOVIO.TransactionService.Batch;
using Xunit;

namespace Tests
{
    public class TransactionBatchTests
    {
        private readonly TestCompany _company = new TestCompany();
        private readonly WorkingSet _workingSet = new WorkingSet();
        private TransactionService _service;

        private TransactionService Service
        {
            // The service is started on first access and then cached, so this property never
            // starts a second one.
            get { return _service ?? (_service = _company.Start()); }
        }

        /// <summary>
        /// The row is added with a null BatchId, and the batch is expected to have filled in its
        /// common batch id by the time Add returns; index 1 is that column.
        /// </summary>
        private static long AddedBatchId(TransactionBatch batch)
        {
            DataTable rows = batch.Transactions.Tables["Transaction"];
            return (long)rows.Rows.Add(null, null, "1000", 1m, "row").ItemArray[1];
        }

        [Fact]
        public void GlobalBatchesAreMadeFromEachFormOfSource()
        {
            DateTime date = new DateTime(2026, 4, 30);
            // The four calls use, in turn, an origin and description with a date, the same without
            // a date, the enum, and the source code with a date; each saves its own batch row in
            // call order.
            Service.CreateTransactionBatch("JE", 1001, _workingSet, "AP", "Enter Checks", date);
            Service.CreateTransactionBatch("JE", 1001, _workingSet, "AP", "Generate Invoices");
            Service.CreateTransactionBatch("JE", 1001, _workingSet, BatchSource.IVTransfers);
            Service.CreateTransactionBatch("JE", 1001, _workingSet, "POReceiving", date);

            DataTable batches = _company.Saved("Batch");
            Assert.Equal(new object[] { "APEnterChecks", "APGenerateInvoices", "IVTransfers", "POReceiving" },
                new[] { batches.Rows[0]["BatchSource"], batches.Rows[1]["BatchSource"], batches.Rows[2]["BatchSource"], batches.Rows[3]["BatchSource"] });
            Assert.Equal(date, batches.Rows[0]["BatchDate"]);
            // A batch made without a date is dated today.
            Assert.Equal(DateTime.Today, batches.Rows[1]["BatchDate"]);
            // With no source at all, no global batch can be made.
            Assert.Throws<InvalidOperationException>(() => Service.CreateTransactionBatch("JE", 1001, _workingSet));
        }

        [Fact]
        public void GlobalBatchesOfAParentBatch()
        {
            CommonBatchInformation common = new CommonBatchManager(_company.Session).CreateNewBatch(BatchSource.APEnterChecks, DateTime.Today);
            // Under an existing common batch, no new batch row is saved, and added rows carry the
            // common batch's id.
            long commonId = AddedBatchId(Service.CreateTransactionBatch("JE", 1001, _workingSet, common));
            Assert.Equal(common.CommonBatchId, commonId);
            Assert.Equal(1, _company.Saved("Batch").Rows.Count);

            // A legacy parent gives a child batch that keeps the parent's friendly id and takes
            // its source from origin plus description.
            LegacyBatchInformation foreign = new LegacyBatchInformation("IV", "FOLIO-9", "Issues", DateTime.Today);
            Service.CreateTransactionBatch("JE", 1001, _workingSet, foreign);
            DataRow child = _company.Saved("Batch").Rows[1];
            Assert.Equal("FOLIO-9", child["BatchFriendlyId"]);
            Assert.Equal("IVIssues", child["BatchSource"]);
        }

        [Fact]
        public void LegacyBatchesComeFromTheAddin()
        {
            string[] batchIds = new string[5];
            TransactionBatch[] batches =
            {
                Service.CreateTransactionBatch("IVADJ", 2001, _workingSet),
                Service.CreateTransactionBatch("IVADJ", 2001, _workingSet, "IV", "Issues"),
                Service.CreateTransactionBatch("IVADJ", 2001, _workingSet, BatchSource.IVPhysicalCount),
                Service.CreateTransactionBatch("IVADJ", 2001, _workingSet, "APVoidChecks", DateTime.Today),
                Service.CreateTransactionBatch("IVADJ", 2001, _workingSet, new LegacyBatchInformation("IV", "PARENT-3", "Issues", DateTime.Today)),
            };
            // Each batch gets one row, saves it, gives back the BatchId written into the row, and
            // is disposed before the next batch is used.
            for (int i = 0; i < batches.Length; i++)
            {
                DataRow row = batches[i].Transactions.Tables["LegacyTransaction"].Rows.Add(null, null, "1400", 2m);
                batches[i].ProcessTransactions();
                batchIds[i] = (string)row["BatchId"];
                batches[i].Dispose();
            }

            // Batches without a legacy parent get numbered ids in creation order, while a legacy
            // parent passes on its own id.
            Assert.Equal(new[] { "1", "2", "3", "4", "PARENT-3" }, batchIds);
            DataTable saved = _company.Saved("LegacyBatch");
            // Without a source, the legacy batch is saved as origin DP with description
            // Transaction Service; the other rows take their origin and description from the
            // source given.
            Assert.Equal(new object[] { "DP", "Transaction Service" }, new[] { saved.Rows[0]["Origin"], saved.Rows[0]["Description"] });
            Assert.Equal(new object[] { "IV", "Physical Count" }, new[] { saved.Rows[2]["Origin"], saved.Rows[2]["Description"] });
            Assert.Equal(new object[] { "AP", "Void Checks" }, new[] { saved.Rows[3]["Origin"], saved.Rows[3]["Description"] });
            // Making a legacy batch records its type in the working set's file-name table.
            Assert.True(((Hashtable)_workingSet.GetValue(TransactionService.FileNameHashTableKey)).ContainsKey("IVADJ"));
        }

        [Fact]
        public void TransactionsGiveTheGenericOrTheFilledTypedEntity()
        {
            TransactionBatch global = Service.CreateTransactionBatch("JE", 1001, _workingSet, BatchSource.APEnterChecks);
            // A global batch starts with an empty generic entity and returns the same DataSet on
            // every access.
            Assert.Empty(global.Transactions.Tables["Transaction"].Rows);
            Assert.Same(global.Transactions, global.Transactions);

            TransactionBatch first = Service.CreateTransactionBatch("IVADJ", 2001, _workingSet, "IV", "Issues");
            first.Transactions.Tables["LegacyTransaction"].Rows.Add(null, null, "1400", 3m);
            first.Post();
            first.Dispose();

            // A later batch of the same type and source gets the typed entity, already holding the
            // row posted before.
            DataSet typed = Service.CreateTransactionBatch("IVADJ", 2001, _workingSet, "IV", "Issues").Transactions;
            Assert.Equal("Stubs.HostModule.LegacyTransactionEntity", typed.GetType().FullName);
            Assert.Equal(1, typed.Tables["LegacyTransaction"].Rows.Count);
        }

        [Fact]
        public void TransactionsAreRefusedByInstallLicenceAndSecurity()
        {
            // PRCHK is refused with ApplicationUseException even under the default id, and the
            // second accepted id is refused for JE.
            Assert.Throws<ApplicationUseException>(() => Service.CreateTransactionBatch("PRCHK", 3001, _workingSet, BatchSource.APEnterChecks).Transactions);

            TransactionService partner = _company.Start(TestCompany.DpId);
            Assert.Throws<ApplicationUseException>(() => partner.CreateTransactionBatch("JE", 1001, new WorkingSet(), BatchSource.APEnterChecks).Transactions);

            SageEntityService entityService = (SageEntityService)EntityServiceFactory.Create(_company.Session);
            DataSet company = entityService.GetEntity("Company", "AllCompanies");
            // Once SecurityEnabled is set on the company row, 9999 is refused as unauthorized
            // while 1001 still gets its transactions.
            company.Tables[0].Rows[0]["SecurityEnabled"] = true;
            entityService.UpdateEntity(company);
            Assert.Throws<UnauthorizedAccessException>(() => Service.CreateTransactionBatch("JE", 9999, _workingSet, BatchSource.APEnterChecks).Transactions);
            Assert.NotNull(Service.CreateTransactionBatch("JE", 1001, _workingSet, BatchSource.APEnterChecks).Transactions);
        }

        [Fact]
        public void ProcessTransactionsSavesTheRowsOnTheCommonBatch()
        {
            TransactionBatch batch = Service.CreateTransactionBatch("JE", 1001, _workingSet, BatchSource.APEnterChecks);
            // Processing an empty batch is expected to succeed.
            batch.ProcessTransactions();
            DataTable rows = batch.Transactions.Tables["Transaction"];
            DataRow row = rows.Rows.Add(null, null, "1000", 10m, "paid");
            // The BatchId set here is replaced on save: the saved row carries the common batch's
            // id instead of 77.
            row["BatchId"] = 77L;
            batch.ProcessTransactions();

            DataRow saved = _company.Saved("Transaction").Rows.Find(row["TransactionId"]);
            Assert.Equal(_company.Saved("Batch").Rows[0]["BatchId"], saved["BatchId"]);
            Assert.Equal(10m, saved["Amount"]);
            // Once saved, the row is accepted, and its TransactionId matches the key of the saved
            // row.
            Assert.Equal(DataRowState.Unchanged, row.RowState);
        }

        [Fact]
        public void ProcessTransactionsSavesNothingWhenTheAddinRefusesARow()
        {
            TransactionBatch batch = Service.CreateTransactionBatch("JE", 1001, _workingSet, BatchSource.APEnterChecks);
            DataTable rows = batch.Transactions.Tables["Transaction"];
            rows.Rows.Add(null, null, "1000", 10m, "good");
            rows.Rows.Add(null, null, "1000", 0m, "no amount");

            // A zero amount makes the whole save fail, so the valid first row is not written
            // either; after the amount is corrected, both rows are saved together.
            Assert.Throws<InvalidDataException>(() => batch.ProcessTransactions());
            Assert.Empty(_company.Saved("Transaction").Rows);

            rows.Rows[1]["Amount"] = 4m;
            batch.ProcessTransactions();
            Assert.Equal(2, _company.Saved("Transaction").Rows.Count);
        }

        [Fact]
        public void PostProcessesPendingRowsAndMarksTheBatchPosted()
        {
            TransactionBatch other = Service.CreateTransactionBatch("JE", 1001, _workingSet, BatchSource.APEnterChecks);
            other.Transactions.Tables["Transaction"].Rows.Add(null, null, "1000", 1m, "not posted");
            // These rows are only processed, so they stay unposted; Post on the next batch
            // processes its pending row and marks only that row as posted.
            other.ProcessTransactions();
            other.Dispose();

            TransactionBatch batch = Service.CreateTransactionBatch("JE", 1001, _workingSet, BatchSource.APEnterInvoices);
            batch.Transactions.Tables["Transaction"].Rows.Add(null, null, "2000", 8m, "posted");
            batch.Post();

            DataTable saved = _company.Saved("Transaction");
            Assert.Equal(false, saved.Rows[0]["Posted"]);
            Assert.Equal(true, saved.Rows[1]["Posted"]);
        }

        [Fact]
        public void DisposeReleasesTheSchemaAndCleansUpTheCommonBatch()
        {
            TransactionBatch empty = Service.CreateTransactionBatch("JE", 1001, _workingSet, BatchSource.APEnterChecks);
            Assert.NotNull(empty.Transactions);
            empty.Dispose();
            // After disposal, both Transactions and Post throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => empty.Transactions);
            Assert.Throws<InvalidOperationException>(() => empty.Post());

            TransactionBatch used = Service.CreateTransactionBatch("JE", 1001, _workingSet, BatchSource.APEnterInvoices);
            used.Transactions.Tables["Transaction"].Rows.Add(null, null, "1000", 1m, "kept");
            used.Post();
            used.Dispose();

            // The empty batch's common batch was deleted on dispose, while the one holding a
            // posted row remains.
            DataTable batches = _company.Saved("Batch");
            Assert.Equal(1, batches.Rows.Count);
            Assert.Equal("APEnterInvoices", batches.Rows[0]["BatchSource"]);
        }
    }
}
