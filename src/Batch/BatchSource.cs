using System;

namespace Sage.MINOVIO.TransactionService.Batch
{
    /// <summary>
    /// Enumeration representing all valid Batch.Source values.
    /// </summary>
    public enum BatchSource
    {
        /// <summary>
        /// No Source.  (For use when not obervering Batch.Source when calling DataConnection.GetNextBatchIDLocal).
        /// </summary>
        None = 0,
        /// <summary>
        /// AP Enter Checks
        /// </summary>
        APEnterChecks = 1,
        /// <summary>
        /// AP Enter Invoices
        /// </summary>
        APEnterInvoices = 2,
        /// <summary>
        /// AP Enter Pending Invoices
        /// </summary>
        APEnterPendingInvoices = 3,
        /// <summary>
        /// AP Generate Invoices
        /// </summary>
        APGenerateInvoices = 4,
        /// <summary>
        /// AP Void Checks
        /// </summary>
        APVoidChecks = 5,
        /// <summary>
        /// IV Adjustments
        /// </summary>
        IVAdjustments = 6,
        /// <summary>
        /// IV Issues
        /// </summary>
        IVIssues = 7,
        /// <summary>
        /// IV Physical Count
        /// </summary>
        IVPhysicalCount = 8,
        /// <summary>
        /// IV Transfers
        /// </summary>
        IVTransfers = 9,
        /// <summary>
        /// PO Receiving
        /// </summary>
        POReceiving = 10
    }
}
