using System;
using System.Collections.Generic;
using System.Data;
using Sage.GoldInterop;

namespace Sage.MINOVIO.TransactionService
{
	/// <summary>
	/// Per-transaction-type record: the schema DataSet, the add-in that handles it, and at most one
	/// held application use.
	/// </summary>
	internal sealed class TransactionInfoSet
	{
		private tsxUseCounter _use;
		private DataSet _entity;
		private ITransactionServiceAddin _addin;

		public TransactionInfoSet()
		{
		}

		//---------------------------Getter/Setters------------------

		public DataSet entity
		{
			get { return _entity; }
			set { _entity = value; }
		}

		public ITransactionServiceAddin Addin
		{
			get { return _addin; }
			set { _addin = value; }
		}

		public void ReserveUse(string applAbbr)
		{
			if (_use == null)
			{
				// The counter is stored before its status is checked. When no use is available,
				// _use stays set, so ReleaseUse is still needed to dispose it, and a further
				// ReserveUse throws the twice warning.
				_use = new tsxUseCounter(applAbbr);
				if (_use.UseStatus != tsxUseCounter.UseStatusEnum.useAvailable)
				{
					throw new ApplicationUseException(string.Format(stringTable.NO_APPLICATION_USES_AVAILABLE_FORMAT, applAbbr));
				}
			}
			else
			{
				throw new System.InvalidOperationException(stringTable.CALLING_RESERVE_USE_TWICE_WARNING);
			}
		}

		/// <summary>
		/// Can be called repeatedly or without a prior reservation; only a held counter is
		/// disposed.
		/// </summary>
		public void ReleaseUse()
		{
			if (_use != null)
			{
				_use.Dispose();
			}
			_use = null;
		}

	}

	/// <summary>
	/// This class is to make it easier for future changes to store transaction specific data.
	/// </summary>
	internal class TransactionInfoSetStorage
	{
		public const string cmdType_Process = "Process";
		public const string cmdType_Post    = "Post";
		public const string cmdType_ReleaseSchema = "Release";

		/// <summary>
		/// Default comparer, so abbreviations match case-sensitively.
		/// </summary>
		private Dictionary<string, TransactionInfoSet> _infoStorage = new Dictionary<string, TransactionInfoSet>();
		/// <summary>
		/// Maps each stored entity's DataSetName back to its transaction abbreviation, so
		/// GetAddinForEntity can resolve an add-in from a data set.
		/// </summary>
		private Dictionary<string, string> _entityToAbbrMapper = new Dictionary<string, string>();

		public TransactionInfoSetStorage()
		{
		}

        /// <summary>
        /// Store the information on a transaction.  Note that this should only be called one time per transaction.  
        /// Do not call Reserve use multiple times
        /// </summary>
        /// <param name="tranAbbr">Abbriviation for the type of information should be added</param>
        /// <param name="info">The transaction information</param>
		internal void AddInfo(string tranAbbr, TransactionInfoSet info)
		{
			Sage.Diagnostics.ArgumentValidator.ValidateNonEmptyString(tranAbbr, "tranAbbr", "AddInfo");
			Sage.Diagnostics.ArgumentValidator.ValidateNonNullReference(info, "info", "AddInfo");

			if (_infoStorage.ContainsKey(tranAbbr))
			{
				throw new System.ArgumentException(stringTable.TRANSACTION_ALREADY_RESERVED, "tranAbbr");
			}

			// info.entity must be non-null, and its DataSetName not already used by another stored
			// type, because the name map also rejects duplicate keys.
			_infoStorage.Add(tranAbbr, info);
			_entityToAbbrMapper.Add(info.entity.DataSetName, tranAbbr);
		}

		/// <summary>
		/// Release all resources tied up by this transaction type
		/// </summary>
		/// <param name="tranAbbr">The transaction type to remove resource</param>
		internal void ReleaseInfo(string tranAbbr)
		{
			Sage.Diagnostics.ArgumentValidator.ValidateNonEmptyString(tranAbbr, "tranAbbr", "ReleaseInfo");

			if (_infoStorage.ContainsKey(tranAbbr))
			{
				TransactionInfoSet infoSet = _infoStorage[tranAbbr];
				// The entity name is read before the info is dropped, so both maps lose the type
				// together.
				_entityToAbbrMapper.Remove(infoSet.entity.DataSetName);
				infoSet.ReleaseUse();
				_infoStorage.Remove(tranAbbr);
			}
			else
			{
				throw (new System.InvalidOperationException(string.Format(stringTable.TRANSACTION_NOT_RESERVED_FORMAT, tranAbbr)));
			}
		}

		/// <summary>
		/// Find the addin required for the transaction code
		/// </summary>
		/// <param name="entityName">Remote name of the entity</param>
		/// <returns></returns>
		internal ITransactionServiceAddin GetAddinForEntity(String entityName)
		{
			Sage.Diagnostics.ArgumentValidator.ValidateNonEmptyString(entityName, "entityName", "GetAddinForEntity");

			if (_entityToAbbrMapper.ContainsKey(entityName))
			{
				return GetAddinForTranAbbr(_entityToAbbrMapper[entityName]);
            }	
            throw new System.InvalidOperationException(string.Format(stringTable.ENTITY_NAME_NOT_FOUND_FORMAT, entityName));
		}

		/// <summary>
		/// Find the addin required for the transaction code
		/// </summary>
		/// <param name="tranAbbr">Abbriviation of a registered transaction</param>
		/// <returns>Link to the addin that handles this transaction</returns>
		internal ITransactionServiceAddin GetAddinForTranAbbr(string tranAbbr)
		{
			Sage.Diagnostics.ArgumentValidator.ValidateNonEmptyString(tranAbbr, "tranAbbr", "GetAddinForTranAbbr");
			
			if (_infoStorage.ContainsKey(tranAbbr))
			{
				TransactionInfoSet infoSet = _infoStorage[tranAbbr];
				return infoSet.Addin;
			}
			else
			{
				throw (new System.InvalidOperationException(string.Format(stringTable.TRANSACTION_TYPE_NOT_FOUND, tranAbbr)));
			}
		}
	}

}
