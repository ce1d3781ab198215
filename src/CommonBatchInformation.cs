#region Namespaces

using System;
using System.Data;

using Sage.Diagnostics;
using Sage.MINOVIO.TransactionService.Batch;
using Sage.MINOVIO.TransactionService.Internal;

#endregion

namespace Sage.MINOVIO.TransactionService
{
    /// <summary>
    /// Wraps a saved batch row. Disposing it deletes the batch from the database if no transactions
    /// refer to it, so keep it alive, for example in a using block, until all transactions are
    /// written.
    /// </summary>
    public class CommonBatchInformation : IBatchInformation, IDisposable
    {
        #region Constructor and Destructor

        /// <summary>
        /// Initialize the variables for the class.
        /// </summary>
        /// <param name="commonBatchRow">The common batch row from the batch
        /// entity.</param>
        /// <param name="batchManager">The common batch manager.  Used when the
        /// batch is disposed to clean up all old batches.</param>
        public CommonBatchInformation(DataRow commonBatchRow, CommonBatchManager batchManager)
        {
            ArgumentValidator.ValidateNonNullReference(commonBatchRow, Constants.CommonBatchRowParameter, Constants.CommonBatchInformationConstructor);
            ArgumentValidator.ValidateNonNullReference(batchManager, Constants.BatchManagerParameter, Constants.CommonBatchInformationConstructor);

            _batchManager = batchManager;
            // This database id is what cleanup uses. The friendly id is kept separately and
            // exposed as BatchId.
            _commonBatchId = Convert.ToInt64(commonBatchRow[Constants.BatchIdColumn]);
            _strBatchSource = commonBatchRow[Constants.BatchSourceColumn].ToString();

            try
            {
                // Case-sensitive parse. Codes that are not enum members map to BatchSource.None,
                // but the string code is still kept and used for the origin and description
                // lookups below.
                _batchSource = (BatchSource)Enum.Parse(typeof(BatchSource), _strBatchSource, false);
            }
            catch (ArgumentException)
            {
                _batchSource = BatchSource.None;
            }

            _batchFriendlyId = commonBatchRow[Constants.BatchFriendlyIdColumn].ToString();
            _batchDate = Convert.ToDateTime(commonBatchRow[Constants.BatchDateColumn]);
            // Both lookups throw ArgumentException unless the code appears exactly once in the
            // batch source table.
            _origin = _batchManager.GetOrigin(_strBatchSource);
            _sourceDescription = _batchManager.GetSourceDescription(_strBatchSource);
        }

        /// <summary>
        /// Dispose of any resources owned by this class.
        /// </summary>
        ~CommonBatchInformation()
        {
            // Passes false, so no database cleanup runs from the finalizer. A batch that is never
            // disposed is never removed.
            Dispose(false);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the batch id.
        /// </summary>
        /// <value>The batch id.</value>
        public long CommonBatchId
        {
            get { return _commonBatchId; }
        }

        #endregion

        #region Private Variables

        private long _commonBatchId;
        private BatchSource _batchSource;
        private string _strBatchSource;
        private string _batchFriendlyId;
        private string _sourceDescription;
        private string _origin;
        private DateTime _batchDate;
        private CommonBatchManager _batchManager;


        #endregion

        #region IBatchInformation Members

        /// <summary>
        /// Gets the source value that the batch belong to like Ticketing 
        /// or DIR.
        /// </summary>
        public BatchSource BatchSource
        {
            get
            {
                return _batchSource;
            }
        }

        /// <summary>
        /// Gets the friendly id for this batch.
        /// </summary>
        public string BatchId
        {
            get
            {
                return _batchFriendlyId;
            }
        }

        /// <summary>
        /// Gets the two character Origin represented by the BatchSource enum and description.
        /// </summary>
        public string Origin
        {
            get
            {
                return _origin;
            }
        }

        /// <summary>
        /// Gets source description represented by the BatchSource enum and description.
        /// </summary>
        public string SourceDescription
        {
            get
            {
                return _sourceDescription;
            }
        }

        /// <summary>
        /// Gets the date that all the transactions in the batch should have.
        /// </summary>
        public DateTime BatchDate
        {
            get
            {
                return _batchDate;
            }
        }


        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        #region Private Methods and Properties

        /// <summary>
        /// Implement the standard IDisposable logic to dispose of unmanaged resources
        /// and then perform the logic for when manually written.
        /// </summary>
        /// <param name="disposing">If true the logic below should be performed.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // May delete this batch's row. Each call queries the database again.
                _batchManager.CleanupUnusedBatch(this);
            }
        }
        #endregion

    }
}
