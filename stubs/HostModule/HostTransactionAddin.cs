// Stand-in for the host application's transaction add-in, which handles the sample transaction
// types of stubs/AppData: the global-batch journal entries (JE, and PRCHK of an application that
// is not installed) and the legacy inventory adjustments (IVADJ).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Sage.AOF;
using Sage.Business.AOF;
using Sage.Configuration;
using Sage.MINOVIO.TransactionService;
using tsAuthInterfaces;

namespace Stubs.HostModule
{
    public class HostTransactionAddin : ITransactionServiceAddin, ILegacyBatchManagement, ILegacyFileManagement
    {
        private sealed class TransactionTypeInfo
        {
            public string Entity;
            public string ByBatchOperationSet;
            public long TaskId;
        }

        private static readonly Dictionary<string, TransactionTypeInfo> _types = new Dictionary<string, TransactionTypeInfo>
        {
            { "JE", new TransactionTypeInfo { Entity = "Transaction", ByBatchOperationSet = "TransactionsByBatch", TaskId = 1001 } },
            { "IVADJ", new TransactionTypeInfo { Entity = "LegacyTransaction", ByBatchOperationSet = "LegacyTransactionsByBatch", TaskId = 2001 } },
            { "PRCHK", new TransactionTypeInfo { Entity = "Transaction", ByBatchOperationSet = "TransactionsByBatch", TaskId = 3001 } },
        };

        private string _transactionAbbr;
        private IEntityService _entityService;

        public void Setup(string transactionAbbr, IEntityService entityService, WorkingSet sessionState)
        {
            if (!_types.ContainsKey(transactionAbbr))
                throw new ArgumentException("The host module does not handle transaction type " + transactionAbbr + ".");
            _transactionAbbr = transactionAbbr;
            _entityService = entityService;
        }

        /// <summary>
        /// Only the task of the transaction type may use it.
        /// </summary>
        public bool ValidateSecurity(ISecurity securityManager, long taskSecurityId)
        {
            return taskSecurityId == _types[_transactionAbbr].TaskId;
        }

        /// <summary>
        /// Checks each added or changed row: it needs an account and an amount other than zero.
        /// Legacy rows are stamped with the batch id, and the legacy batch keeps the totals.
        /// </summary>
        public void ProcessTransactions(DataSet operationSet, WorkingSet sessionState, IBatchInformation batch)
        {
            int count = 0;
            decimal amount = 0;
            foreach (DataTable table in operationSet.Tables)
            {
                foreach (DataRow row in table.Rows)
                {
                    if (row.RowState != DataRowState.Added && row.RowState != DataRowState.Modified)
                        continue;
                    if (row["Account"] == DBNull.Value || ((string)row["Account"]).Length == 0)
                        throw new InvalidDataException("A " + table.TableName + " row has no account.");
                    if (row["Amount"] == DBNull.Value || (decimal)row["Amount"] == 0)
                        throw new InvalidDataException("The " + table.TableName + " row for account " + row["Account"] + " has no amount.");
                    if (!(batch is CommonBatchInformation))
                        row["BatchId"] = batch.BatchId;
                    count++;
                    amount += (decimal)row["Amount"];
                }
            }

            IBatchTotals totals = batch as IBatchTotals;
            if (totals != null)
            {
                totals.TransactionsEntered += count;
                totals.AmountEntered += (double)amount;
            }
        }

        /// <summary>
        /// Marks the batch's rows posted in the company data.
        /// </summary>
        public void PostTransactions(WorkingSet workingSet, IBatchInformation batch)
        {
            CommonBatchInformation common = batch as CommonBatchInformation;
            Hashtable parameters = new Hashtable();
            parameters.Add("@BatchId", common != null ? (object)common.CommonBatchId : batch.BatchId);

            TransactionTypeInfo type = _types[_transactionAbbr];
            DataSet rows = _entityService.GetEntity(type.Entity, type.ByBatchOperationSet, parameters);
            foreach (DataRow row in rows.Tables[0].Rows)
                row["Posted"] = true;
            _entityService.UpdateEntity(rows);
        }

        public void ReleaseSchema(string transactionAbbr, WorkingSet sessionState)
        {
            _transactionAbbr = null;
            _entityService = null;
        }

        /// <summary>
        /// Saves a legacy batch row in the company data, through the entity service that the
        /// transaction service leaves in the working set; its number is the batch id.
        /// </summary>
        public IBatchInformation CreateNewBatch(WorkingSet sessionState, string applicationOfOrigin, string sourceDescription, DateTime batchDate)
        {
            EntityService entityService = (EntityService)sessionState.GetValue(TransactionService.OldEntityObjectKey);
            DataSet batches = entityService.GetEntity("LegacyBatch", "NewLegacyBatch");
            DataRow row = batches.Tables[0].NewRow();
            row["Origin"] = applicationOfOrigin;
            row["Description"] = sourceDescription;
            row["BatchDate"] = batchDate;
            batches.Tables[0].Rows.Add(row);
            entityService.UpdateEntity(batches);
            return new LegacyBatchInformation(applicationOfOrigin, row["LegacyBatchId"].ToString(), sourceDescription, batchDate);
        }

        public IBatchInformation CreateNewBatch(WorkingSet sessionState, IBatchInformation parentBatch)
        {
            return new LegacyBatchInformation(parentBatch);
        }

        /// <summary>
        /// Records, per transaction type, the definitions file that describes its entities.
        /// </summary>
        public void SetFiles(string transactionAbbr, WorkingSet sessionState)
        {
            Hashtable files = sessionState.Contains(TransactionService.FileNameHashTableKey)
                ? (Hashtable)sessionState.GetValue(TransactionService.FileNameHashTableKey)
                : new Hashtable();
            files[transactionAbbr] = Path.Combine(PathRegistrar.ResolveUrl("tspath://accounting.applicationdata"), "MetaData", "Entities.xml");
            if (!sessionState.Contains(TransactionService.FileNameHashTableKey))
                sessionState.AddValue(TransactionService.FileNameHashTableKey, files);
        }
    }
}
