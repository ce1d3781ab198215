using System;
using System.Data;
using Sage.AOF;

using Sage.MINOVIO.TransactionService.Internal;
using System.Diagnostics;

namespace Sage.MINOVIO.TransactionService
{
    /// <summary>
    /// The Batch Processing class supports the ability to combine changes for several
    /// transactions together before posting them.  Unlike DAO, where V/Output_Recs is only
    /// available during the addition of a transaction, this class allows both the
    /// output_recs and the input_rec to be available at the same time.
    /// </summary>
    public sealed class TransactionBatch : IDisposable
    {
        private WorkingSet _sessionState;
        private TransactionService _transactionService;
        private string _transactionAbbreviation;
        private long _taskSecurityId;
        private IBatchInformation _thisBatch;
        private DataSet _transactions;
        private ISession _session;
        private bool _bDisposed;
        private bool _bConstructed;

        // constructor
		internal TransactionBatch(
			ISession session, 
			TransactionService transactionService, 
			string transactionAbbr,
			long taskSecurityId,
			WorkingSet sessionState,
			IBatchInformation batchInfo
			)
        {
            // Only the service is checked; session, sessionState and batchInfo may arrive null.
            Sage.Diagnostics.ArgumentValidator.ValidateNonNullReference(transactionService, Constants.TransactionServiceParameter, Constants.TransactionBatchConstructor);

            _session = session;
            _sessionState = sessionState;
            _transactionService = transactionService;
            _transactionAbbreviation = transactionAbbr;
            _taskSecurityId = taskSecurityId;

            // This runs before _bConstructed is set. If it throws, the finalizer's Dispose(false)
            // skips the assertion for the half-built object.
            _transactionService.RequestSchemaFiles(
                _transactionAbbreviation,
                _sessionState);

            _thisBatch = batchInfo;

            _bConstructed = true;
        }

        /// <summary>
        /// The finalizer only reaches the assertion. Schema and batch information are released only
        /// through Dispose().
        /// </summary>
        ~TransactionBatch()
        {
            Dispose(false);
        }

        public DataSet Transactions
        {
            get
            {
                if (IsDisposed)
                    throw new InvalidOperationException(stringTable.BatchAlreadyDisposed);

                GetSchema();
                return _transactions;
            }
        }

        private void GetSchema()
        {
            //Make sure that we haven't already fetched the transactions for this batch,
            //and we aren't setting it twice when they get created and disposed then get transactions again
            if (_transactions == null)
            {
                // Fetched once per batch. Later reads of Transactions return the same DataSet, so
                // rows the caller adds are kept until Post.
                _transactions = _transactionService.GetSchema(
                    _transactionAbbreviation,
                    _taskSecurityId,
                    _sessionState);

                // For a common batch, rows created after this point default to the common batch
                // id. EnsureCommonBatchIds overwrites any value the caller put on added rows.
                if (_transactionService.TransactionUsesGlobalBatch(_transactionAbbreviation) 
                    && _thisBatch is CommonBatchInformation
                    && _transactions.Tables.Contains(Constants.TransactionTableName) 
                    && _transactions.Tables[Constants.TransactionTableName].Columns.Contains(Constants.BatchIdColumn)
                    )
                {
                    _transactions.Tables[Constants.TransactionTableName].Columns[Constants.BatchIdColumn].DefaultValue = ((CommonBatchInformation)_thisBatch).CommonBatchId;
                }
            }
        }

        public void ProcessTransactions()
        {
            if (IsDisposed)
                throw new InvalidOperationException(stringTable.BatchAlreadyDisposed);

            // Ids are stamped before the set goes to the service, so every added row carries the
            // common batch id. The schema is fetched first if Transactions was never read.
            GetSchema();
            EnsureCommonBatchIds();
            _transactionService.ProcessTransactions(Transactions, _sessionState, _thisBatch);
        }

        private void EnsureCommonBatchIds()
        {
            if (_transactionService.TransactionUsesGlobalBatch(_transactionAbbreviation) 
                && _thisBatch is CommonBatchInformation
                && _transactions.Tables.Contains(Constants.TransactionTableName)
                && _transactions.Tables[Constants.TransactionTableName].Columns.Contains(Constants.BatchIdColumn)
                )
            {
                long batchId = ((CommonBatchInformation)_thisBatch).CommonBatchId;

                // An empty filter and sort with the Added state selects only rows added since the
                // last AcceptChanges. Modified and unchanged rows keep their id.
                DataRow[] newRows = _transactions.Tables[Constants.TransactionTableName].Select("", "", DataViewRowState.Added);
                foreach (DataRow row in newRows)
                {
                    row[Constants.BatchIdColumn] = batchId;
                }
            }
        }

        public void Post()
        {
            if (IsDisposed)
                throw new InvalidOperationException(stringTable.BatchAlreadyDisposed);

            // Only fetched transactions can hold rows to process. Otherwise the schema is still
            // fetched, which leaves _transactions set so Dispose will call ReleaseSchema.
            if (_transactions != null)
                ProcessTransactions();
            else
                GetSchema();

            _transactionService.Post(_transactionAbbreviation, _sessionState, _thisBatch);
        }

        public void Dispose()
        {
            // clean up everything
            Dispose(true);
        }

        private void Dispose(bool bDisposing)
        {
            // Passes for an explicit Dispose of a live batch, or for finalization after Dispose.
            // Fails on a second Dispose() and when a never-disposed batch is finalized.
            if (_bConstructed)
                Trace.Assert(((bDisposing && !_bDisposed) || (_bDisposed && !bDisposing)), stringTable.ImproperUseOfDispose);

            if (bDisposing && !_bDisposed)
            {
                try
                {
                    // The schema is released only if it was fetched through GetSchema.
                    if (_transactions != null)
                        _transactionService.ReleaseSchema(_transactionAbbreviation, _sessionState);

                    if (_thisBatch != null && _thisBatch is IDisposable)
                        ((IDisposable)_thisBatch).Dispose();
                }
                finally
                {
                    // Set in finally so a throwing release still marks the batch disposed. A later
                    // Dispose() then does no cleanup and only trips the assertion.
                    _bDisposed = true;
                }
            }
        }

        public bool IsDisposed
        {
            get { return _bDisposed; }
        }
    }
}
