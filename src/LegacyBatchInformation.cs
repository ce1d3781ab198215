using System;
using Sage.MINOVIO.TransactionService.Batch;
using Sage.MINOVIO.TransactionService.Internal;

namespace Sage.MINOVIO.TransactionService
{
    public class LegacyBatchInformation : IBatchInformation, ILegacyBatchInformation, IBatchTotals
    {
        /// <summary>
        /// The batch description starts out equal to the source description. Batch type stays
        /// Automatic and Source stays 1 from the field defaults, and all totals start at zero.
        /// </summary>
        public LegacyBatchInformation(string applicationOfOrigin, string batchId, string sourceDescription, DateTime batchDate)
        {
            _origin = applicationOfOrigin;
            _batchId = batchId;
            _sourceDescription = sourceDescription;
            _batchDescription = sourceDescription;
            _batchDate = batchDate;
        }

        /// <summary>
        /// Copies the parent's identity and date but not its totals, so the new object starts with
        /// zero counts and amounts. If the parent is itself legacy, its batch description carries
        /// over; otherwise the source description is used in its place.
        /// </summary>
        public LegacyBatchInformation(IBatchInformation parentBatch)
        {
            _origin = parentBatch.Origin;
            _batchId = parentBatch.BatchId;
            _sourceDescription = parentBatch.SourceDescription;
            _batchDescription = (parentBatch is ILegacyBatchInformation) ? ((ILegacyBatchInformation)parentBatch).BatchDescription : parentBatch.SourceDescription;
            _batchDate = parentBatch.BatchDate;
        }

        #region IBatchInformation Members

        /// <summary>
        /// Gets the source value that the batch belong to like Application 
        /// or GL.
        /// </summary>
        public BatchSource BatchSource
		{
            get 
            { 
                return _batchSource; 
            }
		}

        /// <summary>
        /// Gets the batchId for this batch.
        /// </summary>
        public string BatchId
		{
            get 
            { 
                return _batchId; 
            }
		}

        /// <summary>
        /// Gets the two character Origin represented by the BatchSource enum and description.
        /// </summary>
        public virtual string Origin
        {
            get 
            { 
                return _origin; 
            }
        }

        /// <summary>
        /// Gets source description represented by the BatchSource enum and description.
        /// </summary>
        public virtual string SourceDescription
        {
            get 
            { 
                return _sourceDescription; 
            }
        }
        /// <summary>
        /// Gets the date that all the transactions in the batch should have.
        /// </summary>
        public virtual DateTime BatchDate
        {
            get 
            { 
                return _batchDate; 
            }
        }
	

		public BatchType BatchType
		{
			get 
			{
				return _batchType;
			}
		}
		
        public virtual int Source
		{
			get
			{
				return _source;
			}
		}

        public virtual string BatchDescription
        {
            get
            {
                return _batchDescription;
            }
        }

        #endregion

        #region ILegacyBatchInformation Members

		/// <summary>
		/// Gets/Sets the transactions to enter.
		/// </summary>
		public int TransactionsToEnter
		{
			get
			{
				return _transactionsToEnter;
			}
			set
			{
				_transactionsToEnter = value;
			}
		}
		/// <summary>
		/// Gets/Sets the total amount to get applied to this batch.
		/// </summary>
		public double AmountToEnter
		{
			get
			{
				return _amountToEnter;
			}
			set
			{
				_amountToEnter = value;
			}
		}
		/// <summary>
		/// Gets/Sets the number of transactions that get processed succesfully.
		/// </summary>
		public int TransactionsEntered
		{
			get
			{
				return _transactionsEntered;
			}
			set
			{
				_transactionsEntered = value;
			}
		}
		/// <summary>
		/// Gets/Sets the amount that has been succesfully applied to this batch.
		/// </summary>
		public double AmountEntered
		{
			get
			{
				return _amountEntered;
			}
			set
			{
				_amountEntered = value;
			}
		}

        #endregion

        # region Private Variables

        private BatchSource _batchSource;
        private string _batchId = "";
        private string _origin = "";
        private string _sourceDescription = "";
        private DateTime _batchDate;
        private BatchType _batchType = BatchType.Automatic;
        private int _source = 1;
        private string _batchDescription = "";

        /// <summary>
        /// These totals are only stored here, and the caller keeps them up to date. Nothing in this
        /// class compares entered values with the values to enter.
        /// </summary>
        private int _transactionsToEnter = 0;
		private double _amountToEnter = 0;
		private int _transactionsEntered = 0;
		private double _amountEntered = 0;
		#endregion
    }
}
