#region

using Sage.AOF;
using Sage.Business.AOF;
using Sage.MINOVIO.TransactionService.Batch;
using System;
using System.Data;
using tsAuthInterfaces;

#endregion

namespace Sage.MINOVIO.TransactionService
{
    ///<summary>
    /// IBatchInformation represents common values seen between batches.
    /// </summary>
    public interface IBatchInformation
    {
        /// <summary>
        /// Returned by the batch objects this service passes to add-ins in ProcessTransactions and
        /// PostTransactions.
        /// </summary>
        BatchSource BatchSource { get; }///<value>A BatchSource that indicates the caller of the BOI</value>
        string BatchId { get; } ///<value>A system generated Batch ID</value>
        string Origin { get; }  ///<value>A version of BatchSource used for convenience in the GlobalBatch</value>
        string SourceDescription { get; }   ///<value>A description of the source for reporting - used in the GlobalBatch</value>
        DateTime BatchDate { get; } ///<value>The date of the Batch</value>
    }

    ///<summary>
    /// ILegacyBatchManagement represents methods used for creating batches.
    /// </summary>
    public interface ILegacyBatchManagement
    {
      
        /// <summary>
        /// Called by the service for transactions that do not use the global batch, with the origin
        /// and description the caller gave or derived from its batch source.
        /// </summary>
        IBatchInformation CreateNewBatch(WorkingSet sessionState, string applicationOfOrigin, string sourceDescription, DateTime batchDate);
        /// <summary>
        /// Used when a child batch is built from a parent batch that the caller supplies, for
        /// transactions outside the global batch.
        /// </summary>
        IBatchInformation CreateNewBatch(WorkingSet sessionState, IBatchInformation parentBatch); 
    } 

    ///<summary>ILegacyFileManagement is an interface that allows a partner to load their needed files into the
    /// <see cref="Sage.AOF.WorkingSet">WorkingSet</see></summary>
	public interface ILegacyFileManagement {
		///<summary>
		///	SetFiles is called to set up the name of the metadata files that will be consumed by the Financial Data Service and the 
		///	Transaction Service
		///</summary>
		///<param name="transactionAbbr">the abbreviation for the transaction being processed</param>
		///<param name="sessionState">the session state being maintained by the client</param>
		void SetFiles(string transactionAbbr, WorkingSet sessionState);
	}

    ///<summary>ILegacyBatchInformation contains the data needed to support legacy batch systems.</summary>
    ///<remarks>The ILegacyBatchInformation is to be completely deprecated in the near future along with its related code
    ///and supporting AOF elements. </remarks>
	public interface ILegacyBatchInformation {
		///<summary>The BatchType represents the type of Legacy Batch being used by the partner</summary>
		///<value>A valid value from the enum BatchType</value>
		BatchType BatchType { get;}

		///<summary>The Source represents the originating application for the legacy batch. Values range from 1-7</summary>
		///<value>A valid value from 1 - 7</value>
		int Source { get;}
		
		///<summary>BatchDescription is a proxy to the SourceDescription of the batch for user display</summary>
		///<value>A description of the batch source for governing Legacy Batch upon refresh</value>
		string BatchDescription{ get;}
	}

    ///<summary>IBatchTotals represents the values tracked by the Legacy Batching system</summary>
    ///<remarks>This interface will be completely deprecated in the near future</remarks>
	public interface IBatchTotals{
		///<summary>
		///	The TransactionsToEnter property represents the number of transactions to be entered
		///	by the BOI for the batch in which this IBatchInformation represents
		///</summary>
		///<value>a numeric amount indicating a number of transactions to be entered</value>
		int TransactionsToEnter {get; set;}

		///<summary>
		///	The AmountToEnter property represents the maximum amount of the batch (in debits or credits) 
		///	to be entered by the BOI for the batch in which this IBatchInformation represents
		///</summary>
		///<value>a numeric amount indicating the batch limit in debits and credits</value>
		double AmountToEnter { get; set; }

		///<summary>
		///	The TransactionsEntered property represents the number of transactions to be entered
		///	by the BOI for the batch in which this IBatchInformation represents
		///</summary>
		///<value>a numeric amount of the number of transactions entered </value>
		int TransactionsEntered { get; set; }

		///<summary>
		///	The AmountEntered property represents the amount of entries for the batch 
		///	(in debits or credits) entered by the BOI for the batch in which this IBatchInformation 
		///	represents
		///</summary>
		///<value>a numeric amount of the amount of transactions entered </value>
		double AmountEntered { get; set; }
	}

	///<summary>
	///	The ITransactionServiceAddin Interface is used on the consuming port of the 
	/// <see cref="Sage.Business.AOF.EntityBrokerService">EntityBrokerService</see>.
	///<para>
	///	It is called as part of the ProcessTransactions method to have the BOI validate the post
	///	or to apply and underlying support requirements needed.
	///</para>
	///</summary>
    /// <remarks>This interface is consumed by the Transaction Service.</remarks>
    [CLSCompliant(false)] // Used as a non-CLS interface
	public interface ITransactionServiceAddin{
		// TS Interface Methods
	    
        ///<summary>
        /// Setup allows the BOI developer a chance setup any metadata or perform any additional initialization necessary.
        ///</summary>
        ///<param name="transactionAbbr">the abbreviation for the transaction being processed</param>
        ///<param name="entityService"><see cref="Sage.Business.AOF.IEntityService">IEntityService</see></param>
        ///<param name="sessionState"><see cref="Sage.AOF.WorkingSet">WorkingSet</see></param>
        void Setup(string transactionAbbr, IEntityService entityService, WorkingSet sessionState);
        
	    ///<summary>
		///	ValidateSecurity is used to confirm the Task Security Id passed in exists and that, by verifying 
		///	with security, a call must consume it. This method is usually found on an outgoing bridge
		///	as it occurs before the database is queried and returned to the calling client. In these cases
		///	the call will have supplied a Task Security Id to the Financial Data Service or the Transaction 
		///	Service.
		///</summary>
		///<param name="securityManager">the Security Manager Object used to verify the Task Security Id</param>
		///<param name="taskSecurityId">the Task Security Id given by the client</param>
		///<returns>
		/// true if the operation has valid security <br/> -- or --<br/>
		/// false if the Task Security Id is not valid.
		///</returns>
		bool ValidateSecurity(ISecurity securityManager, long taskSecurityId);
        
	    ///<summary>
		///	ProcessTransactions gives the BOI required to perform calculations and application synchronization
		///	an opportunity to calculate all fields previously flagged as calculable by the BOI.
		///</summary>
		///<param name="operationSet">the <see cref="System.Data.DataSet">DataSet</see> that may contain anywhere
		/// from 1 to many entities that needs posting completions</param>
		///<param name="sessionState">the <see cref="Sage.AOF.WorkingSet">WorkingSet</see> set and maintained by the client</param>
		///<param name="batch">the summary information for the batch that contains the entities included in the operationSet</param>
		///<remarks>This is the method where the BOI needs to set the flags for needed flagged entities to indicate post readiness.</remarks>
		void ProcessTransactions(DataSet operationSet, WorkingSet sessionState, IBatchInformation batch); 

		// BOI Interface Methods
        ///<summary>
        /// Posts the transactions of the batch.
        ///</summary>
        ///<param name="workingSet">
        /// <see cref="Sage.AOF.WorkingSet">WorkingSet</see>
        ///</param>
        ///<param name="batch">
        /// <see cref="IBatchInformation">IBatchInformation</see>
        ///</param>
        void PostTransactions(WorkingSet workingSet, IBatchInformation batch);

        ///<summary>
        /// Releases any transient information used to validate and post the transaction.
        ///</summary>
        ///<param name="transactionAbbr">the Abbreviation of the transaction being processed</param>
        ///<param name="sessionState">
        /// <see cref="Sage.AOF.WorkingSet">WorkingSet</see>
        ///</param>
        void ReleaseSchema(string transactionAbbr, WorkingSet sessionState);
    }
}
