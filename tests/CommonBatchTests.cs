/*
 * Exercises the common-batch manager on its own, on a fresh company copy per test, and checks
 * results by rereading the company's data file. xUnit builds a new class instance for each test,
 * so batches from one test never appear in another. The tests cover creating a batch from an enum
 * or an origin and description pair, reusing a child batch keyed by parent and source, deleting a
 * batch only while it has no transactions, and looking up source names by UI culture.
 */
using System;
using System.Data;
using System.Globalization;
using System.Threading;
using Sage.Business.AOF;
using Sage.MINOVIO.TransactionService;
using Sage.MINOVIO.TransactionService.Batch;
using Xunit;

namespace Tests
{
    public class CommonBatchTests
    {
        private readonly TestCompany _company = new TestCompany();
        /// <summary>
        /// Set in the constructor because it needs the company's session, and field initializers
        /// have already run by then.
        /// </summary>
        private readonly CommonBatchManager _manager;

        public CommonBatchTests()
        {
            _manager = new CommonBatchManager(_company.Session);
        }

        [Fact]
        public void CreateNewBatchSavesTheBatchAndReturnsItsInformation()
        {
            DateTime date = new DateTime(2026, 3, 1);
            CommonBatchInformation first = _manager.CreateNewBatch(BatchSource.APVoidChecks, date);
            CommonBatchInformation second = _manager.CreateNewBatch("AP", "Enter Invoices", date);

            Assert.Equal(BatchSource.APVoidChecks, first.BatchSource);
            Assert.Equal("AP", first.Origin);
            Assert.Equal("Void Checks", first.SourceDescription);
            Assert.Equal(date, first.BatchDate);
            // A batch made without a parent has an empty friendly id, both in the returned
            // information and in the saved BatchFriendlyId column.
            Assert.Equal("", first.BatchId);
            Assert.Equal(BatchSource.APEnterInvoices, second.BatchSource);
            Assert.NotEqual(first.CommonBatchId, second.CommonBatchId);

            // Find works because the table is read with its schema, which includes the key; the
            // saved source is the enum's name.
            DataRow saved = _company.Saved("Batch").Rows.Find(second.CommonBatchId);
            Assert.Equal("APEnterInvoices", saved["BatchSource"]);
            Assert.Equal("", saved["BatchFriendlyId"]);
            Assert.Equal(date, saved["BatchDate"]);
        }

        [Fact]
        public void CreateNewBatchRefusesUnknownSources()
        {
            Assert.Throws<ArgumentException>(() => _manager.CreateNewBatch("NoSuchCode", DateTime.Today));
            // A known origin with a description it does not have is refused like an unknown code,
            // and neither failed call saves a row.
            Assert.Throws<ArgumentException>(() => _manager.CreateNewBatch("AP", "Adjustments", DateTime.Today));
            Assert.Empty(_company.Saved("Batch").Rows);
        }

        [Fact]
        public void CreateOrLoadBatchReusesTheChildOfTheSameParentAndSource()
        {
            CommonBatchInformation created = _manager.CreateOrLoadBatch("IV", "Transfers", "FOLIO-7", new DateTime(2026, 5, 2));
            // The second call passes a later date but gets the first batch back with its date
            // unchanged; a different source under the same parent makes a new batch.
            CommonBatchInformation loaded = _manager.CreateOrLoadBatch("IV", "Transfers", "FOLIO-7", new DateTime(2026, 6, 2));
            CommonBatchInformation otherSource = _manager.CreateOrLoadBatch("IV", "Issues", "FOLIO-7", new DateTime(2026, 5, 2));

            Assert.Equal("FOLIO-7", created.BatchId);
            Assert.Equal(created.CommonBatchId, loaded.CommonBatchId);
            Assert.Equal(new DateTime(2026, 5, 2), loaded.BatchDate);
            Assert.NotEqual(created.CommonBatchId, otherSource.CommonBatchId);
            Assert.Equal(2, _company.Saved("Batch").Rows.Count);
        }

        [Fact]
        public void DisposeDeletesOnlyABatchWithoutTransactions()
        {
            CommonBatchInformation unused = _manager.CreateNewBatch(BatchSource.IVIssues, DateTime.Today);
            CommonBatchInformation used = _manager.CreateNewBatch(BatchSource.IVIssues, DateTime.Today);
            SageEntityService entityService = (SageEntityService)EntityServiceFactory.Create(_company.Session);
            DataSet transactions = entityService.GetEntity("Transaction", "NewTransactions");
            transactions.Tables[0].Rows.Add(null, used.CommonBatchId, "1000", 5m, "kept");
            entityService.UpdateEntity(transactions);

            // Both disposal paths are checked: the batch is deleted only when no saved transaction
            // points at it.
            unused.Dispose();
            _manager.CleanupUnusedBatch(used);

            DataTable batches = _company.Saved("Batch");
            Assert.Null(batches.Rows.Find(unused.CommonBatchId));
            Assert.NotNull(batches.Rows.Find(used.CommonBatchId));
        }

        [Fact]
        public void BatchSourceLookupsUseTheUiCultureOrTheDefaultCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
                // Under fr-FR only the French description matches, and the English one gives null
                // rather than an exception; under fr-CA the English description matches again.
                Assert.Equal("IVAdjustments", _manager.GetBatchSource("IV", "Ajustements"));
                Assert.Null(_manager.GetBatchSource("IV", "Adjustments"));
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-CA");
                Assert.Equal("IVAdjustments", _manager.GetBatchSource("IV", "Adjustments"));
                Assert.Equal("Adjustments", _manager.GetSourceDescription(BatchSource.IVAdjustments));
                Assert.Equal("PO", _manager.GetOrigin("POReceiving"));
                Assert.Equal("PO", _manager.GetOrigin(BatchSource.POReceiving));
            }
            finally
            {
                // Restoring the UI culture keeps the French names out of the tests that run later.
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }
    }
}
