using System;
using System.Collections;
using System.Data;
using System.Threading;

using Sage.AOF;
using Sage.Business.AOF;
using Sage.Diagnostics;
using Sage.MINOVIO.TransactionService.Internal;

namespace Sage.MINOVIO.TransactionService.Batch
{
    /// <summary>
    /// Common batch management.
    /// </summary>
    /// <remarks>Use this class to handle creation of a batch and deletion of a
    /// batch (if no transactions are added to the batch.).</remarks>
    /// <example>
    /// This sample shows how to call common batch manager
    /// <code>
    /// ISession goldSession = new Session();
    /// ... setup session
    /// CommonBatchManager batchManager = new CommonBatchManager(goldSession);
    /// using (CommonBatchInformation batchInfo = batchManager.CreateNewBatch
    ///    (BatchSource.Ticketing, DateTime.Now))
    /// {
    ///    ... do something here
    /// }
    /// </code>
    /// </example>
    public class CommonBatchManager
    {
        #region Constructor and Destructor

        /// <summary>
        /// Initialize the session, entity service, and internal variables.
        /// </summary>
        /// <param name="session">Gold Connection.</param>
        public CommonBatchManager(ISession session)
        {
            // The factory result is cast to SageEntityService, so any other implementation throws
            // InvalidCastException here.
            ArgumentValidator.ValidateNonNullReference(session, Constants.SessionParameter, Constants.CommonBatchManagerConstructor);

            _session = session;
            _entityService = (SageEntityService)EntityServiceFactory.Create(session);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Create a new batch in the system. Use this method when you know the
        /// strongly typed source type.
        /// </summary>
        /// <param name="batchSource">The source type.</param>
        /// <param name="batchDate">The date for transactions in this batch.</param>
        /// <returns>A populated CommonBatchInformation object with enough
        /// information to pass on to the domain service to continue batch
        /// processing.</returns>
        public CommonBatchInformation CreateNewBatch(BatchSource batchSource, DateTime batchDate)
        {
            // The enum member name is used as the source code, so each member used here must match
            // exactly one value in the batch source table, or GetBatchSourceString throws
            // ArgumentException.
            return CreateNewBatch(batchSource.ToString(), batchDate);
        }

        /// <summary>
        /// Create a new batch in the system. Use this method when you don't know
        /// the strongly typed source type.
        /// </summary>
        /// <param name="applicationOfOrigin">The application of origin.</param>
        /// <param name="sourceDescription">The source description.</param>
        /// <param name="batchDate">The date for transactions in this batch.</param>
        /// <returns>A populated CommonBatchInformation object with enough
        /// information to pass on to the domain service to continue batch
        /// processing.</returns>
        public CommonBatchInformation CreateNewBatch(string applicationOfOrigin, string sourceDescription, DateTime batchDate)
        {
            // Null or empty means that no row matched both the origin and the description in the
            // current UI culture's column.
            string batchSource = GetBatchSource(applicationOfOrigin, sourceDescription);

            if (batchSource == null || batchSource.Length == 0)
            {
                throw new ArgumentException(String.Format(stringTable.BatchSourceCouldNotBeFound_FORMAT, applicationOfOrigin, sourceDescription));
            }
            return CreateNewBatch(batchSource, batchDate);
        }

        /// <summary>
        /// Create a new batch in the system. Use this method when you already
        /// have the source in string format, such as "AN".
        /// </summary>
        /// <param name="strBatchSource">The source string for a valid batch
        /// (e.g. AN, AP, VP).</param>
        /// <param name="batchDate">The date for transactions in this batch.</param>
        /// <returns>A populated CommonBatchInformation object with enough
        /// information to pass on to the domain service to continue batch
        /// processing.</returns>
        public CommonBatchInformation CreateNewBatch(string strBatchSource, DateTime batchDate)
        {
            ArgumentValidator.ValidateNonEmptyString(strBatchSource, Constants.StrBatchSource, Constants.CommonBatchManager_CreateNewBatch);

            // Throws ArgumentException unless the code appears exactly once in the batch source
            // table.
            string batchSource = GetBatchSourceString(strBatchSource, Constants.BatchSourceValueColumn);
            CommonBatchInformation batchInformation = null;

            DataSet batchData = _entityService.GetEntity(Constants.BatchEntity, Constants.NewBatchOperationSet);
            if (batchData.Tables.Contains(Constants.BatchTableName))
            {
                DataTable batchTable = batchData.Tables[Constants.BatchTableName];
                DataRow batchRow = batchTable.NewRow();

                // A standalone batch has an empty friendly id. CreateOrLoadBatch stores the parent
                // batch id in this column instead.
                batchRow[Constants.BatchFriendlyIdColumn] = "";
                // ReSharper disable BoxingIssue
                batchRow[Constants.BatchDateColumn] = batchDate;
                batchRow[Constants.BatchSourceColumn] = batchSource;
                // ReSharper restore BoxingIssue

                batchTable.Rows.Add(batchRow);
                // The row is saved before it is wrapped, because CommonBatchInformation reads the
                // batch id column from it and CleanupUnusedBatch later deletes by that id.
                _entityService.UpdateEntity(batchData);
                batchInformation = new CommonBatchInformation(batchRow, this);
            }
            else
            {
                throw new InvalidOperationException(String.Format(stringTable.UnexpectedEntityResults_FORMAT, Constants.BatchEntity));
            }
            return batchInformation;
        }

        /// <summary>
        /// Create or load a batch in the system given the parent batch's friendly
        /// id.  This is used in cases when you want to create a batch that is a
        /// child to some other, usually external, batch.
        /// For e.g. A Lodging batch is a child batch of a folio.
        /// </summary>
        /// <param name="applicationOfOrigin">The application of origin.</param>
        /// <param name="sourceDescription">The source description.</param>
        /// <param name="parentBatchId">The parent batch id</param>
        /// <param name="batchDate">The date for transactions in this batch.</param>
        /// <returns>A populated CommonBatchInformation object with enough
        /// information to pass on to the domain service to continue batch
        /// processing.</returns>
        public CommonBatchInformation CreateOrLoadBatch(string applicationOfOrigin, string sourceDescription, string parentBatchId, DateTime batchDate)
        {
            string batchSource = GetBatchSource(applicationOfOrigin, sourceDescription);

            if (batchSource == null || batchSource.Length == 0)
            {
                throw new ArgumentException(string.Format(stringTable.BatchSourceCouldNotBeFound_FORMAT, applicationOfOrigin, sourceDescription));
            }
            CommonBatchInformation batchInformation = null;

            Hashtable nameValuePairs = new Hashtable();
            nameValuePairs.Add(Constants.BatchFriendlyIdParameter, parentBatchId);
            nameValuePairs.Add(Constants.BatchSourceParameter, batchSource);

            // Looks for an existing child batch with the same parent id and source.
            DataSet batchData = _entityService.GetEntity(Constants.BatchEntity, Constants.SelectByBatchFriendlyIdBatchSourceOperationSet, nameValuePairs);
            if (batchData.Tables.Contains(Constants.BatchTableName))
            {
                DataTable batchTable = batchData.Tables[Constants.BatchTableName];
                DataRow batchRow = null;

                // A row is reused only when exactly one matches. Zero matches, and also several,
                // both lead to inserting a new row.
                if (batchTable.Rows.Count == 1)
                {
                    batchRow = batchTable.Rows[0];
                }
                else
                {
                    batchRow = batchTable.NewRow();
                    batchRow[Constants.BatchFriendlyIdColumn] = parentBatchId;
                    // ReSharper disable BoxingIssue
                    batchRow[Constants.BatchDateColumn] = batchDate;
                    batchRow[Constants.BatchSourceColumn] = batchSource;
                    // ReSharper restore BoxingIssue

                    batchTable.Rows.Add(batchRow);
                    _entityService.UpdateEntity(batchData);
                }

                // Reused rows are wrapped the same way as new ones. Disposing a reused batch that
                // has no transactions therefore deletes it as well.
                batchInformation = new CommonBatchInformation(batchRow, this);
            }
            else
            {
                throw new InvalidOperationException(String.Format(stringTable.UnexpectedEntityResults_FORMAT, Constants.BatchEntity));
            }
            return batchInformation;
        }

        /// <summary>
        /// Cleanup the unused batches in the batch table.
        /// </summary>
        /// <param name="batchInfo">The batch info to clean up.</param>
        /// <remarks>
        /// Call this method when you're done with the batch.  If no transactions
        /// were associated with this batch, it is removed from the database.  The
        /// method will not do anything if transactions are associated with the
        /// batch.
        /// </remarks>
        public void CleanupUnusedBatch(CommonBatchInformation batchInfo)
        {
            ArgumentValidator.ValidateNonNullReference(batchInfo, Constants.BatchInfoParameter, Constants.CommonBatchManager_CleanupUnusedBatch);

            // Ids of zero or below are skipped without any database call.
            if (batchInfo.CommonBatchId > 0)
            {
                Hashtable nameValuePairs = new Hashtable();
                nameValuePairs.Add(Constants.BatchIdParameter, batchInfo.CommonBatchId);

                // The batch is kept whenever any transaction refers to its id.
                int transactionCount = Convert.ToInt32(_entityService.GetScalarInfo(Constants.TransactionEntity, Constants.GetTransactionCountForBatchOperationSet, nameValuePairs));

                if (transactionCount == 0)
                {
                    DataSet deleteBatch = _entityService.GetEntity(Constants.BatchEntity, Constants.SelectBatchByBatchIdOperationSet, nameValuePairs);
                    // Deletes only when exactly one row comes back. If the row is already gone,
                    // nothing happens.
                    if (deleteBatch.Tables.Contains(Constants.BatchTableName) && deleteBatch.Tables[Constants.BatchTableName].Rows.Count == 1)
                    {
                        deleteBatch.Tables[Constants.BatchTableName].Rows[0].Delete();
                        _entityService.UpdateEntity(deleteBatch);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the code of the first row whose origin matches and whose description equals
        /// sourceDescription in the current UI culture's column. Returns null when nothing matches.
        /// </summary>
        public string GetBatchSource(string applicationOfOrigin, string sourceDescription)
        {
            string batchSource = null;

            // Filters by origin first; descriptions are compared in the loop because the column to
            // compare depends on the culture.
            DataRow[] rows = BatchSources.Select(String.Format(Constants.BatchSourcesSelect_FORMAT, Constants.OriginColumn, applicationOfOrigin));
            // The exact culture name must be a column. A culture such as fr-CA with no column of
            // its own goes straight to the default culture; there is no fallback to a neutral
            // culture.
            string culture = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
            if (!BatchSources.Columns.Contains(culture))
            {
                culture = Constants.DefaultCulture;
            }
            foreach (DataRow row in rows)
            {
                // Ordinal, case-sensitive comparison, so descriptions must match exactly.
                if (row[culture].ToString() == sourceDescription)
                {
                    batchSource = row[Constants.BatchSourceValueColumn].ToString();
                    break;
                }
            }
            return batchSource;
        }


        /// <summary>
        /// Get the application of origin from the batch source.
        /// </summary>
        /// <param name="batchSource">The batch source to get the origin for.</param>
        /// <returns>The application of origin.</returns>
        public string GetOrigin(BatchSource batchSource)
        {
            return GetBatchSourceString(batchSource.ToString(), Constants.OriginColumn);
        }

        /// <summary>
        /// Get the application of origin from the batch source.
        /// </summary>
        /// <param name="strBatchSource">The batch source to get the origin for.</param>
        /// <returns>The application of origin.</returns>
        public string GetOrigin(string strBatchSource)
        {
            return GetBatchSourceString(strBatchSource, Constants.OriginColumn);
        }

        /// <summary>
        /// Get the source description.
        /// </summary>
        /// <param name="batchSource">The batch source to get the source description for.</param>
        /// <returns>The source description.</returns>
        public string GetSourceDescription(BatchSource batchSource)
        {
            // Always uses the default culture's description, unlike GetBatchSource, which matches
            // on the current UI culture. A description returned here may therefore not round-trip
            // through GetBatchSource in another culture.
            return GetBatchSourceString(batchSource.ToString(), Constants.DefaultCulture);
        }

        /// <summary>
        /// Get the source description.
        /// </summary>
        /// <param name="strBatchSource">The batch source to get the source description for.</param>
        /// <returns>The source description.</returns>
        public string GetSourceDescription(string strBatchSource)
        {
            return GetBatchSourceString(strBatchSource, Constants.DefaultCulture);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Method to get the batch source value.
        /// </summary>
        /// <param name="batchSource">The source to get the value for.</param>
        /// <param name="field">The field to get for the row.</param>
        /// <returns>The batch source value for the source.</returns>
        private string GetBatchSourceString(string batchSource, string field)
        {
            string batch = string.Empty;

            // Requires exactly one matching row. A code that is missing or duplicated throws
            // ArgumentException.
            DataRow[] rows = BatchSources.Select(String.Format(Constants.BatchSourcesSelect_FORMAT, Constants.BatchSourceValueColumn, batchSource));
            if (rows.Length == 1)
            {
                batch = rows[0][field].ToString();
            }
            else
            {
                throw new ArgumentException(String.Format(stringTable.InvalidBatchSource_FORMAT, batchSource));
            }
            return batch;
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Get the batch source values for the transaction service.
        /// </summary>
        private DataTable BatchSources
        {
            [System.Diagnostics.CodeAnalysis.SuppressMessage(
                "Microsoft.Performance",
                "CA1808",
                Justification = "As typed set allocation cannot be reduced",
                Scope = "member",
                Target = "Sage.MINOVIO.TransactionService.Batch.CommonBatchManager.BatchSources")]
            get
            {
                // The table is cached in a static field, so it is loaded once per process by
                // whichever manager reads it first, through that manager's session, and then
                // shared by all managers. Later changes to batch sources are not seen. The lock
                // keeps concurrent first reads from loading it twice.
                lock (thisLock)
                {
                    if (_batchSources == null)
                    {
                        _batchSources = _entityService.GetEntity(Constants.BatchSourceEntity, Constants.AllBatchSourcesOperationSet);
                    }
                }
                // Read outside the lock; once loaded, the cached DataSet is never replaced.
                return _batchSources.Tables[Constants.BatchSourceTable];
            }
        }

        #endregion

        #region Private Variables

        private ISession _session;
        private SageEntityService _entityService;
        private static DataSet _batchSources;
        private static object thisLock = new object();

        #endregion
    }

}
