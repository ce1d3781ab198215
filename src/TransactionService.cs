/*
 * Routes transaction work for one company session to per-transaction addins that are described by
 * a metadata table loaded from disk. The factory builds a TransactionService and runs Initialize,
 * which wires up the connection, the security manager, the entity services and a set of shared
 * objects kept in an internal working set. Callers create a batch, either a global batch from
 * CommonBatchManager or a legacy batch from the addin, then call GetSchema, ProcessTransactions,
 * Post and ReleaseSchema. GetSchema caches the addin that the later calls look up, so it must run
 * first. Each call copies the shared objects into the caller's working set on entry and strips
 * them out again on exit.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Sage.Business.AOF;
using Sage.Business.CRE;
using Sage.Configuration;
using Sage.Data.CRE;
using Sage.Diagnostics;
using Sage.MINOVIO.TransactionService.Batch;
using Sage.MINOVIO.TransactionService.Internal;
using tsAuthInterfaces;
using Constants = Sage.MINOVIO.TransactionService.Internal.Constants;
using InteropTsDataConnection = tsDataConnection;
using InteropTsFactoryManager = tsFactoryManager;
using InteropTsGoldDataConnection = tsGoldDataConnection;
using InteropTsGoldSuiteManager = tsGoldSuiteManager;
using InteropTsObjectFactory = tsObjectFactory;

#endregion

namespace Sage.MINOVIO.TransactionService {
	/// <summary>
	/// Each instance is bound to one session and one developer ID. Metadata rows are selected by
	/// TransactionType and then by TransactionServiceID, and the ComponentId, EntityName,
	/// OperationSetName, GlobalBatch and TypedEntityComponentId columns of the matching row drive
	/// addin creation and entity loading.
	/// </summary>
	public sealed class TransactionService {
		private const string TRANSACTION_SERVICE_ID = "TransactionServiceID";
		private const string TRANSACTION_SERVICE_TRANSACTIONTYPE = "TransactionType";
		private const string TRANSACTION_SERVICE_PARENTAPPLICATION = "ParentApplication";
		private const string TRANSACTION_SERVICE_COMPONENTID = "ComponentId";
		private const string TRANSACTION_SERVICE_ENTITYNAME = "EntityName";
		private const string TRANSACTION_SERVICE_OPERATIONSET = "OperationSetName";
		private const string TRANSACTION_SERVICE_GLOBALBATCH = "GlobalBatch";
		private const string TRANSACTION_SERVICE_TYPEDENTITYCOMPONENTID = "TypedEntityComponentId";
		private const string _entityParametersKey = "EntityParameters";
		private const string _oldEntityObjectKey = "OldEntityObjectKey";
		private const string _entityObjectKey = "EntityObjectKey";
		private const string _factoryManagerKey = "FactoryManagerKey";
		private const string _transactionServiceObjectKey = "TransactionServiceObjectKey";
		private const string _securityManagerKey = "SecurityManagerObjectKey";
		private const string _fileNameHashTableKey = "TransactionServiceFiles";
		private const string _validationMessageBoardMessageTypeDescriptor = "Validator";

		/// <summary>
		/// Static, so every instance shares one metadata table, and each Initialize call replaces
		/// it. The static lookup helpers read it and fail until one instance has been initialized.
		/// </summary>
		internal static DataTable _transactionServiceTable;
		private readonly string _devId;
		private Sage.Business.AOF.EntityService _oldEntityService;
		private Sage.Business.AOF.SageEntityService _entityService;

		/// <summary>
		/// Filled by Initialize from the suite manager; _securityObj is created through this
		/// factory and later used by _VerifySecurity.
		/// </summary>
		private InteropTsObjectFactory.IObjectFactory _objectFactory;
		private ISecurity _securityObj;
		private CRESession _session;
		/// <summary>
		/// Created lazily by the BatchManager property and used only for transactions whose
		/// metadata marks them as global-batch.
		/// </summary>
		private CommonBatchManager _batchManager;

		#region Key string constants

		/// <summary>
		/// These static properties expose the working-set key names, so addins can find the objects
		/// that the service places in a working set during a call.
		/// </summary>
		public static string FileNameHashTableKey {
			get { return _fileNameHashTableKey; }
		}

		public static string ValidationMessageBoardKey {
			get { return _validationMessageBoardMessageTypeDescriptor; }
		}

		public static string TransactionServiceObjectKey {
			get { return _transactionServiceObjectKey; }
		}

		public static string SecurityManagerObjectKey {
			get { return _securityManagerKey; }
		}

		public static string EntityParametersKey {
			get { return _entityParametersKey; }
		}

		public static string OldEntityObjectKey {
			get { return _oldEntityObjectKey; }
		}

		public static string EntityObjectKey {
			get { return _entityObjectKey; }
		}

		public static string FactoryManagerKey {
			get { return _factoryManagerKey; }
		}

		#endregion Key string constants

		#region Instance fields

		/// <summary>
		/// Addins are cached per transaction abbreviation for the life of the service, so every
		/// batch of the same transaction reuses one addin instance.
		/// </summary>
		private Dictionary<string, ITransactionServiceAddin> _transactionServiceAddins = new Dictionary<string,ITransactionServiceAddin>();
		#endregion Instance fields 

		/// <summary>
		/// Holds what GetSchema produced, keyed by abbreviation. ProcessTransactions finds the
		/// addin by the DataSet name, while Post and ReleaseSchema find it by abbreviation, and
		/// ReleaseSchema drops the entry.
		/// </summary>
		private TransactionInfoSetStorage infoCache = new TransactionInfoSetStorage();
		/// <summary>
		/// Master copy of every object the service injects.
		/// _PrefillClientWorkingSetFromInternalWorkingSet exports these values into a caller's
		/// working set on entry to a call.
		/// </summary>
		private Sage.AOF.WorkingSet _internalWorkingSet = new Sage.AOF.WorkingSet();
		/// <summary>
		/// Names of every key the service has injected. The prefill step copies exactly these keys,
		/// and the cleanup step removes exactly these keys from the caller's working set, including
		/// any value the caller had stored under the same name.
		/// </summary>
		private StringCollection _workingSetKeys = new StringCollection();

		#region Instance initialization

		/// <summary>
		/// The session must be a CRESession; any other type leaves _session null, and Initialize
		/// then fails on its first use of it.
		/// </summary>
		internal TransactionService(Sage.AOF.ISession session, string devId) {
			this._session = session as CRESession;
			this._devId = devId;
		}

		/// <summary>
		/// Must run once before any other member, which the factory guarantees. The steps run in
		/// order: point the accounting connection at the session's data folder, load metadata, open
		/// the connection for the suite manager, and then build the object factory and the security
		/// manager from it.
		/// </summary>
		internal void Initialize() {
			if(CurrentConnectionInfo.GetAccountingInfo() != this._session.CompanyDataFolderConnection)
				CurrentConnectionInfo.SetAccountingInfo( this._session.CompanyDataFolderConnection );

			_oldEntityService = new EntityService(_session.CompanyDataFolderConnection);
			LoadMetadata();

			InteropTsGoldSuiteManager.SuiteManagerClass suiteManager = new InteropTsGoldSuiteManager.SuiteManagerClass();
			AccountingConnectionInfo connectionInfo = _session.CompanyDataFolderConnection;
			InteropTsGoldDataConnection.DataConnection conn = new InteropTsGoldDataConnection.DataConnectionClass();
			// The cast requires the session's connection info to be a CREPervasiveConnectionInfo.
			// The suite manager receives the open connection and the developer ID before its
			// FactoryManager is read.
			conn.Connect(((CREPervasiveConnectionInfo)connectionInfo).Database);
			suiteManager.DataConnection = (InteropTsDataConnection.IDataConnection)conn;
			suiteManager.DeveloperID = "807568A0-5E88-4bfe-B856-C0240513767A";
			_objectFactory = (InteropTsObjectFactory.IObjectFactory)suiteManager.FactoryManager;
			_securityObj = (ISecurity)_objectFactory.CreateObject("tsGoldSecurityManager.SecurityManager");

			CompanyInfoServices companyInfo = new CompanyInfoServices();
			companyInfo.GetCompanyInfo();
			_entityService = (Sage.Business.AOF.SageEntityService)EntityServiceFactory.Create(_session);

			// This local working set is discarded. It exists only to satisfy
			// _AddObjectToWorkingSet, whose lasting effect is to record each key and value in
			// _internalWorkingSet and _workingSetKeys, so every later prefill injects these four
			// objects.
			Sage.AOF.WorkingSet constructorWorkingSet = new Sage.AOF.WorkingSet();
			_AddObjectToWorkingSet(OldEntityObjectKey, _oldEntityService, constructorWorkingSet);
			_AddObjectToWorkingSet(FactoryManagerKey, _objectFactory, constructorWorkingSet);
			_AddObjectToWorkingSet(SecurityManagerObjectKey, _securityObj, constructorWorkingSet);
			_AddObjectToWorkingSet("CalledByTransactionService", true, constructorWorkingSet);
		}

		#endregion Instance initialization

		#region Public Methods

		/// <summary>
		/// If the abbreviation has no addin, an ArgumentException is thrown. An addin that does not
		/// implement ILegacyFileManagement is accepted without any call, so the caller cannot tell
		/// that case apart from success.
		/// </summary>
		public void RequestSchemaFiles(string transactionAbbr, Sage.AOF.WorkingSet sessionState)
		{
			ITransactionServiceAddin addin = GetAddin(transactionAbbr);
			
			if (addin != null) {
				ILegacyFileManagement lfmAddin = addin as ILegacyFileManagement;
				if (lfmAddin != null)
					lfmAddin.SetFiles(transactionAbbr, sessionState);
				return;
            }
			else
				throw new ArgumentException(String.Format(stringTable.ADDIN_NOT_FOUND, transactionAbbr));
		}

		public TransactionBatch CreateTransactionBatch(string transactionAbbr, long taskSecurityId, Sage.AOF.WorkingSet sessionState)
		{
			// Defaults the batch date to DateTime.Today; the other overloads of this kind do the
			// same.
			return CreateTransactionBatch(transactionAbbr, taskSecurityId, sessionState, DateTime.Today);
		}

		public TransactionBatch CreateTransactionBatch(string transactionAbbr, long taskSecurityId, Sage.AOF.WorkingSet sessionState, DateTime batchDate)
		{
			ArgumentValidator.ValidateNonEmptyString( transactionAbbr, Constants.TransactionAbbrParameter, Constants.TransactionService_CreateTransactionBatch );
			ArgumentValidator.ValidateNonNullReference( sessionState, Constants.SessionStateParameter, Constants.TransactionService_CreateTransactionBatch );
			
			TransactionBatch transBatch = null;

			// A global-batch transaction needs an origin and source from the caller, and this
			// overload supplies none, so it is rejected. Legacy transactions fall back to the
			// development-partner origin and the Transaction Service description from stringTable.
			if (TransactionUsesGlobalBatch(transactionAbbr)) {
				throw new InvalidOperationException(String.Format(stringTable.ValidBatchSourceRequired_FORMAT, transactionAbbr));
			}
			else {
                transBatch = new TransactionBatch(_session, this, transactionAbbr, taskSecurityId, sessionState, CreateLegacyBatch(sessionState, transactionAbbr, stringTable.DevelopmentPartnerOriginAbbreviation, stringTable.TransactionServiceSourceDescription, batchDate));
			}
			return transBatch;
		}

		public TransactionBatch CreateTransactionBatch(string transactionAbbr, long taskSecurityId, Sage.AOF.WorkingSet sessionState, string applicationOfOrigin, string sourceDescription)
		{
			return CreateTransactionBatch(transactionAbbr, taskSecurityId, sessionState, applicationOfOrigin, sourceDescription, DateTime.Today);
		}

		public TransactionBatch CreateTransactionBatch(string transactionAbbr, long taskSecurityId, Sage.AOF.WorkingSet sessionState, string applicationOfOrigin, string sourceDescription, DateTime batchDate)
		{
			ArgumentValidator.ValidateNonEmptyString( transactionAbbr, Constants.TransactionAbbrParameter, Constants.TransactionService_CreateTransactionBatch );
			ArgumentValidator.ValidateNonEmptyString( applicationOfOrigin, Constants.ApplicationOfOriginParameter, Constants.TransactionService_CreateTransactionBatch );
			ArgumentValidator.ValidateNonEmptyString( sourceDescription, Constants.SourceDescriptionParameter, Constants.TransactionService_CreateTransactionBatch );
			ArgumentValidator.ValidateNonNullReference( sessionState, Constants.SessionStateParameter, Constants.TransactionService_CreateTransactionBatch );
			
			TransactionBatch transBatch = null;

			// The same validated origin and description go either to CommonBatchManager for global
			// batches or to the addin's ILegacyBatchManagement for legacy ones.
			if (TransactionUsesGlobalBatch(transactionAbbr)) {
				transBatch = new TransactionBatch(_session, this, transactionAbbr, taskSecurityId, sessionState,
					BatchManager.CreateNewBatch(applicationOfOrigin, sourceDescription, batchDate));
			}
			else {
                transBatch = new TransactionBatch(_session, this, transactionAbbr, taskSecurityId, sessionState, CreateLegacyBatch(sessionState, transactionAbbr, applicationOfOrigin, sourceDescription, batchDate));
			}
			return transBatch;
		}

		public TransactionBatch CreateTransactionBatch(string transactionAbbr, long taskSecurityId, Sage.AOF.WorkingSet sessionState, BatchSource batchSource)
		{
			return CreateTransactionBatch(transactionAbbr, taskSecurityId, sessionState, batchSource, DateTime.Today);
		}

		public TransactionBatch CreateTransactionBatch(string transactionAbbr, long taskSecurityId, Sage.AOF.WorkingSet sessionState, BatchSource batchSource, DateTime batchDate)
		{
			ArgumentValidator.ValidateNonEmptyString( transactionAbbr, Constants.TransactionAbbrParameter, Constants.TransactionService_CreateTransactionBatch );
			ArgumentValidator.ValidateNonNullReference( sessionState, Constants.SessionStateParameter, Constants.TransactionService_CreateTransactionBatch );
			
			TransactionBatch transBatch = null;

			if (TransactionUsesGlobalBatch(transactionAbbr)) {
				transBatch = new TransactionBatch(_session, this, transactionAbbr, taskSecurityId, sessionState, BatchManager.CreateNewBatch(batchSource, batchDate));
			}
			else {
                // For legacy addins the BatchSource is turned into the origin and description
                // strings that the legacy CreateNewBatch expects.
                transBatch = new TransactionBatch(_session, this, transactionAbbr, taskSecurityId, sessionState, CreateLegacyBatch(sessionState, transactionAbbr, BatchManager.GetOrigin(batchSource), BatchManager.GetSourceDescription(batchSource), batchDate));
			}
			return transBatch;
		}

		public TransactionBatch CreateTransactionBatch(string transactionAbbr, long taskSecurityId, Sage.AOF.WorkingSet sessionState, string strBatchSource, DateTime batchDate)
		{
			ArgumentValidator.ValidateNonEmptyString( transactionAbbr, Constants.TransactionAbbrParameter, Constants.TransactionService_CreateTransactionBatch );
			ArgumentValidator.ValidateNonNullReference( sessionState, Constants.SessionStateParameter, Constants.TransactionService_CreateTransactionBatch );
			
			TransactionBatch transBatch = null;

			if (TransactionUsesGlobalBatch(transactionAbbr)) {
				transBatch = new TransactionBatch(_session, this, transactionAbbr, taskSecurityId, sessionState, BatchManager.CreateNewBatch(strBatchSource, batchDate));
			}
			else {
                transBatch = new TransactionBatch(_session, this, transactionAbbr, taskSecurityId, sessionState, CreateLegacyBatch(sessionState, transactionAbbr, BatchManager.GetOrigin(strBatchSource), BatchManager.GetSourceDescription(strBatchSource), batchDate));
			}
			return transBatch;
		}

		public TransactionBatch CreateTransactionBatch(string transactionAbbr, long taskSecurityId, Sage.AOF.WorkingSet sessionState, IBatchInformation parentBatch)
		{
			ArgumentValidator.ValidateNonEmptyString( transactionAbbr, Constants.TransactionAbbrParameter, Constants.TransactionService_CreateTransactionBatch );
			ArgumentValidator.ValidateNonNullReference( sessionState, Constants.SessionStateParameter, Constants.TransactionService_CreateTransactionBatch );
			ArgumentValidator.ValidateNonNullReference( parentBatch, Constants.ParentBatchParameter, Constants.TransactionService_CreateTransactionBatch );
			
			TransactionBatch transBatch = null;

			if (TransactionUsesGlobalBatch(transactionAbbr)) {
				// A CommonBatchInformation parent is reused as is. Any other parent's ID, origin,
				// description and date are passed to CreateOrLoadBatch, so the child joins a
				// matching global batch.
				if (parentBatch is CommonBatchInformation)
					transBatch = new TransactionBatch(_session, this, transactionAbbr, taskSecurityId, sessionState, parentBatch);
				else
					transBatch = new TransactionBatch(_session, this, transactionAbbr, taskSecurityId, sessionState, BatchManager.CreateOrLoadBatch(parentBatch.Origin,
					     parentBatch.SourceDescription, parentBatch.BatchId, parentBatch.BatchDate));
			}
			else {
				// For legacy transactions the parent goes to the addin's two-argument
				// CreateNewBatch.
				transBatch = new TransactionBatch(_session, this, transactionAbbr, taskSecurityId, sessionState, CreateLegacyChildBatch(sessionState, transactionAbbr, parentBatch));
			}
			return transBatch;
		}

		#endregion Public Methods 

		#region Internal Methods

		/// <summary>
		/// Builds and caches the entity DataSet for a transaction; later ProcessTransactions, Post
		/// and ReleaseSchema calls depend on that cache entry. A null working set is replaced by a
		/// new one, so the addin always receives an instance.
		/// </summary>
		internal DataSet GetSchema(string transactionAbbr, long taskSecurityId, Sage.AOF.WorkingSet sessionState)
		{
			TransactionInfoSet infoSet = new TransactionInfoSet();

			if(null == sessionState)
			    sessionState = new Sage.AOF.WorkingSet();

			try
			{
				_PrefillClientWorkingSetFromInternalWorkingSet(sessionState);
				infoSet.Addin = GetAddin(transactionAbbr);

				if (infoSet.Addin != null)
				{
					string sTransType = GetTransactionTypeId(transactionAbbr);
					DataRow tranRow = GetTransactionRow(sTransType);

					// Setup runs before the installation and security checks, so an addin is
					// initialized even when one of those checks then throws.
					infoSet.Addin.Setup( transactionAbbr, _entityService, sessionState );

					string applAbbr = GetInformationFromRow(tranRow, TRANSACTION_SERVICE_PARENTAPPLICATION, true);
					_VerifyApplicationInstalled(applAbbr);

					// Compares against the same literal as
					// TransactionServiceFactory.TransactionServiceDpId, so only services created
					// with that developer ID reserve the application.
					if (_devId == "4DEB77A7-D9CD-4560-A52D-088AF3020D9A")
						infoSet.ReserveUse(applAbbr);

					_VerifySecurity(infoSet.Addin, taskSecurityId);

					string entityName = GetInformationFromRow(tranRow, TRANSACTION_SERVICE_ENTITYNAME, true);
					string operationSetName = GetInformationFromRow(tranRow, TRANSACTION_SERVICE_OPERATIONSET, true);
					System.Collections.Hashtable entityParameters = null;

					if(null != sessionState && sessionState.Contains(EntityParametersKey))
						entityParameters = (System.Collections.Hashtable) sessionState.GetValue(EntityParametersKey);

					// A column that holds no value yields DBNull rather than a Guid, which selects
					// the untyped path. Otherwise the typed DataSet component is created and
					// filled, and a component that is not a DataSet raises
					// InvalidOperationException.
					if (tranRow[TRANSACTION_SERVICE_TYPEDENTITYCOMPONENTID] is Guid)
					{
						DataSet typedEntity = ComponentFactory.CreateComponent((Guid)tranRow[TRANSACTION_SERVICE_TYPEDENTITYCOMPONENTID],
						    Sage.Business.AOF.Constants.ComponentCategories.TypedEntities) as DataSet;
						
						if (null != typedEntity)
						{
							_entityService.FillTypedEntitySet(typedEntity, null, entityParameters, sessionState);
							infoSet.entity = typedEntity;
						}
						else throw new InvalidOperationException(string.Format(stringTable.UnableToCreateTypedEntity_FORMAT, transactionAbbr));
                    }
					else
					{
						infoSet.entity = _entityService.GetEntity(entityName, operationSetName, entityParameters, sessionState);
					}

				    // The cache entry is added only after every check and the entity load have
				    // succeeded, so a failed GetSchema leaves no entry.
				    infoCache.AddInfo(transactionAbbr, infoSet);
                }
				else
					throw new ArgumentException(String.Format(stringTable.ADDIN_NOT_FOUND, transactionAbbr));
			}
			finally
			{
				// Runs even on failure, so the service's objects never stay in the caller's
				// working set after the call.
				_RemoveTransactionServiceInfoFromWorkingSet(sessionState);
			}

			return infoSet.entity;
		}


		/// <summary>
		/// Requires a prior GetSchema, because the addin is found by operationSet.DataSetName in
		/// infoCache and only GetSchema fills that cache. Returns the same DataSet it was given,
		/// after the addin and UpdateEntity may have changed it.
		/// </summary>
		internal DataSet ProcessTransactions(DataSet operationSet, Sage.AOF.WorkingSet sessionState, IBatchInformation batch)
		{
			if (operationSet == null)
				throw new ArgumentNullException(string.Format(stringTable.EMPTY_PARAMETER_FORMAT, "operationSet", "ProcessTransactions"));

			ITransactionServiceAddin addin = infoCache.GetAddinForEntity(operationSet.DataSetName);

			if (addin != null)
			{
				// A null sessionState gets a fresh working set, but entity parameters are still
				// read only from the original, so they are null in that case.
				Sage.AOF.WorkingSet clientWorkingSet = sessionState;

				if(null == clientWorkingSet)
				    clientWorkingSet = new Sage.AOF.WorkingSet();

				_PrefillClientWorkingSetFromInternalWorkingSet(clientWorkingSet);
				// Puts this service into the working set so the addin can call back into it during
				// processing; the finally block removes it again.
				_UpdateObjectToWorkingSet(TransactionServiceObjectKey, this, clientWorkingSet);
				System.Collections.Hashtable entityParameters = null;

				if(null != sessionState && sessionState.Contains(EntityParametersKey))
					entityParameters = (System.Collections.Hashtable)sessionState.GetValue(EntityParametersKey);

				// Once added, the flag also stays in _internalWorkingSet, so later prefills on
				// this instance inject it too. Because _devId never changes, only instances
				// created with this ID ever carry it.
				if (_devId == "4DEB77A7-D9CD-4560-A52D-088AF3020D9A")
					_AddObjectToWorkingSet("UsedByDevelopmentPartner", true, clientWorkingSet);

				try
				{
					// The addin's work and the entity update share one transaction. An empty
					// DataSet skips UpdateEntity but still commits whatever the addin did.
					_entityService.BeginTransaction();
					addin.ProcessTransactions(operationSet, clientWorkingSet, batch);

					// The flag is visible to the addin only; it is removed before UpdateEntity
					// sees the working set.
					if (clientWorkingSet.Contains("UsedByDevelopmentPartner"))
						clientWorkingSet.RemoveValue("UsedByDevelopmentPartner");

					if (operationSet.Tables.Count != 0)
						_entityService.UpdateEntity(operationSet, entityParameters, clientWorkingSet);

					_entityService.CommitTransaction();
				}
				catch (System.Exception e)
				{
					if (_entityService.IsInTransaction)
					{
						// A failed rollback is swallowed so that the original exception is the one
						// rethrown.
						try
						{
							_entityService.RollbackTransaction();
						}
						catch {}
					}

					throw e;
				}
				finally
				{
					_RemoveTransactionServiceInfoFromWorkingSet(clientWorkingSet);
				}
			}
			else
				throw new InvalidOperationException(stringTable.UNSUPPORTED_ENTITY);

			return operationSet;
		}

		/// <summary>
		/// Lets the addin release its own state, then removes the cache entry. This runs even when
		/// no addin is cached for the abbreviation.
		/// </summary>
		internal void ReleaseSchema(string transactionAbbr, Sage.AOF.WorkingSet sessionState)
		{
			ITransactionServiceAddin addin = infoCache.GetAddinForTranAbbr(transactionAbbr);
			
			if (addin != null)
				addin.ReleaseSchema(transactionAbbr, sessionState);
			
			infoCache.ReleaseInfo(transactionAbbr);
		}

		/// <summary>
		/// Looks up the addin that GetSchema cached for this abbreviation; the working set gets the
		/// shared objects only for the duration of the addin call.
		/// </summary>
		internal void Post(string transactionAbbr, Sage.AOF.WorkingSet workingSet, IBatchInformation batch)
		{
			ITransactionServiceAddin addin = infoCache.GetAddinForTranAbbr(transactionAbbr);

			try
			{
				_PrefillClientWorkingSetFromInternalWorkingSet(workingSet);
				addin.PostTransactions(workingSet, batch);
			}
			finally
			{
				_RemoveTransactionServiceInfoFromWorkingSet(workingSet);
			}
		}

		#endregion Internal Methods

		#region Private Methods

		/// <summary>
		/// Does nothing when the target already has the key. A new key is recorded in
		/// _workingSetKeys and stored in both _internalWorkingSet and the target, so later prefills
		/// and cleanups include it.
		/// </summary>
		private void _AddObjectToWorkingSet(string key, object obj, Sage.AOF.WorkingSet clientWorkingSet)
		{
			ArgumentValidator.ValidateNonEmptyString(key, "key", "_AddObjectToWorkingSet");
			ArgumentValidator.ValidateNonNullReference(obj, "obj", "_AddObjectToWorkingSet");
			ArgumentValidator.ValidateNonNullReference(clientWorkingSet, "clientWorkingSet", "_AddObjectToWorkingSet");

			if (!clientWorkingSet.Contains(key))
			{
				_workingSetKeys.Add(key);
				_internalWorkingSet.AddValue(key, obj);
				clientWorkingSet.AddValue(key, obj);
			}
		}

		/// <summary>
		/// An existing key is updated only in the target, not in _internalWorkingSet. A missing key
		/// is added to all three places through _AddObjectToWorkingSet.
		/// </summary>
		private void _UpdateObjectToWorkingSet(string key, object obj, Sage.AOF.WorkingSet clientWorkingSet)
		{
			if (clientWorkingSet.Contains(key)){
				clientWorkingSet.UpdateValue(key, obj);
				return;
			}

			_AddObjectToWorkingSet(key, obj, clientWorkingSet);
		}

		private void _RemoveTransactionServiceInfoFromWorkingSet(Sage.AOF.WorkingSet clientWorkingSet)
		{
			foreach( string keyName in _workingSetKeys ){
				if( clientWorkingSet.Contains( keyName ) ){
					clientWorkingSet.RemoveValue( keyName );
				}
			}
		}

		private void _PrefillClientWorkingSetFromInternalWorkingSet(Sage.AOF.WorkingSet clientWorkingSet)
		{
			// Copies the key collection into an array because ExportValues takes the names of the
			// values to export.
			string[] arKeys = new string[_workingSetKeys.Count];
			_workingSetKeys.CopyTo(arKeys, 0);
			System.Collections.Hashtable htExported = _internalWorkingSet.ExportValues(arKeys);
			clientWorkingSet.ImportValues(htExported);
		}

		private void _VerifyApplicationInstalled(string applAbbr)
		{
			ArgumentValidator.ValidateNonEmptyString( applAbbr, "applAbbr", "_VerifyApplicaitonInstalled" );

			// Runs the named query with the abbreviation as @abbr and expects an int. Only a
			// result of 1 counts as installed; 0 or any other value raises
			// ApplicationUseException.
			Hashtable revised_schemaInfo = _oldEntityService.ExecuteAndReturn("DataFolderConfigurationService:ApplicationInstalled", new Hashtable { { "@abbr", applAbbr } }, new string[] { "ApplicationInstalled" });
			int results = (int)revised_schemaInfo["ApplicationInstalled"];

			if (results != 1)
			{		
				string msg = string.Format(stringTable.APPLICATION_NOT_INSTALLED_FORMAT, applAbbr);				
				
				throw new ApplicationUseException( msg );
			}
		}

		private void _VerifySecurity(ITransactionServiceAddin addin, long taskSecurityId)
		{
			bool bSecurityPasses = false;

			// With security disabled the addin is never asked, and the check passes. Otherwise the
			// security manager's client ID is set before the addin validates the task security ID.
			if (_securityObj.IsSecurityEnabled())
			{
				IClientID ic = _securityObj as IClientID;
				ic.ClientID = Sage.Security.StringEncoder.EncodeKey("807568A0-5E88-4bfe-B856-C0240513767A");

				bSecurityPasses = addin.ValidateSecurity(_securityObj, taskSecurityId);
			}
			else
				bSecurityPasses = true;

			if (!bSecurityPasses)
				throw new System.UnauthorizedAccessException(stringTable.SECURITY_ERROR);
		}

		private ITransactionServiceAddin GetAddin(string transactionAbbr)
		{
			// Metadata lookups throw MetadataException for an unknown abbreviation, so a missing
			// metadata row never produces a null here.
			if (!_transactionServiceAddins.ContainsKey(transactionAbbr))
			{
				string sTransType	= GetTransactionTypeId(transactionAbbr);
				DataRow tranRow		= GetTransactionRow(sTransType);

				if (tranRow != null)
				{
					ITransactionServiceAddin addin = ComponentFactory.CreateComponent((Guid)tranRow[TRANSACTION_SERVICE_COMPONENTID],
						Sage.Business.AOF.Constants.ComponentCategories.TransactionServiceAddIns) as ITransactionServiceAddin;
					if(null != addin)
						_transactionServiceAddins.Add( transactionAbbr, addin );
				}
			}

			// If the metadata row exists but the component does not implement
			// ITransactionServiceAddin, nothing is cached and null is returned.
			ITransactionServiceAddin cachedAddin;
			_transactionServiceAddins.TryGetValue(transactionAbbr, out cachedAddin);
			return cachedAddin;
		}

		/// <summary>
		/// An unknown abbreviation throws from the metadata lookup instead of returning false.
		/// Otherwise the result is the row's GlobalBatch value converted to bool.
		/// </summary>
		internal bool TransactionUsesGlobalBatch(string transactionAbbr)
		{
			bool retVal = false;
			string sTransType = GetTransactionTypeId(transactionAbbr);
			DataRow tranRow = GetTransactionRow(sTransType);
			if (tranRow != null)
			{
				retVal = Convert.ToBoolean(tranRow[TRANSACTION_SERVICE_GLOBALBATCH]);
			}

			return retVal;
		}

		private CommonBatchManager BatchManager
		{
			get
			{
				if (null == _batchManager)
					_batchManager = new CommonBatchManager(_session);

				return _batchManager;
			}
		}

		/// <summary>
		/// The addin may read the injected objects while it builds the batch; they are removed even
		/// if it throws. An addin that does not implement ILegacyBatchManagement raises
		/// InvalidOperationException.
		/// </summary>
		private IBatchInformation CreateLegacyBatch(Sage.AOF.WorkingSet sessionState, string transactionAbbr, string origin, string sourceDescription, DateTime batchDate)
		{
			try
			{
				_PrefillClientWorkingSetFromInternalWorkingSet(sessionState);

				ITransactionServiceAddin addin = GetAddin(transactionAbbr);

				if ((addin != null) && (addin is ILegacyBatchManagement))
				{
					return ((ILegacyBatchManagement)(addin)).CreateNewBatch(sessionState,
					    origin, sourceDescription, batchDate);
				}
                throw new InvalidOperationException(string.Format(stringTable.AddinDoesnTSupportLegacyBatches_FORMAT, transactionAbbr));
			}
			finally
			{
				_RemoveTransactionServiceInfoFromWorkingSet(sessionState);
			}
		}

		/// <summary>
		/// Same flow as CreateLegacyBatch, but passes the parent batch to the addin's two-argument
		/// CreateNewBatch.
		/// </summary>
		private IBatchInformation CreateLegacyChildBatch(Sage.AOF.WorkingSet sessionState, string transactionAbbr, IBatchInformation parentBatch)
		{
			try
			{
				_PrefillClientWorkingSetFromInternalWorkingSet(sessionState);

				ITransactionServiceAddin addin = GetAddin(transactionAbbr);

				if ((addin != null) && (addin is ILegacyBatchManagement))
				{
					return ((ILegacyBatchManagement)(addin)).CreateNewBatch(sessionState, parentBatch);
				}
                throw new InvalidOperationException(string.Format(stringTable.AddinDoesnTSupportLegacyBatches_FORMAT, transactionAbbr));
			}
			finally
			{
				_RemoveTransactionServiceInfoFromWorkingSet(sessionState);
			}
		}

		private void LoadMetadata()
		{
			// Both files must exist under the MetaData folder, or MetadataException is thrown
			// before anything is read.
			string dataFilePath = Path.Combine(SerializedTablePath, "TransactionService.dta");
			string schemaFilePath = Path.Combine(SerializedTablePath, "TransactionService.sch");

			ValidateMetadataFile(dataFilePath);
			ValidateMetadataFile(schemaFilePath);

			DataSet dsMetadata = new DataSet();

			// The schema is read first so that columns get their declared types, such as the Guid
			// that GetAddin casts and GetSchema tests. Inferred columns would be strings instead.
			dsMetadata.ReadXmlSchema(schemaFilePath);
			dsMetadata.ReadXml(dataFilePath, XmlReadMode.Auto);

			// Only the first table is kept.
			_transactionServiceTable = dsMetadata.Tables[0];
		}

		private static void ValidateMetadataFile(string fileName)
		{
			if (false == File.Exists(fileName))
			{
				string errMsg = string.Format(stringTable.MISSING_METADATA_ERROR_FORMAT, fileName);
				throw new MetadataException(errMsg);
			}
		}

		private static string SerializedTablePath
		{
			get
			{
				return Path.Combine(PathRegistrar.ResolveUrl("tspath://accounting.applicationdata"), "MetaData");
			}
		}

		/// <summary>
		/// Doubles single quotes so a value stays one literal inside a DataTable.Select filter. For
		/// example, A'B becomes A''B, giving TransactionType = 'A''B'.
		/// </summary>
		private static string EscapeFilterValue(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Maps a transaction abbreviation to its TransactionServiceID. Zero matches or more than
		/// one match both throw MetadataException, so the result always comes from exactly one row.
		/// </summary>
		private static string GetTransactionTypeId(string transactionType)
		{
			DataRow[] transRow = _transactionServiceTable.Select(string.Format("TransactionType = '{0}'", EscapeFilterValue(transactionType)));

			if (transRow.Length != 1)
			{
				string errMsg = string.Format(stringTable.NO_METADATA_FOR_TRANSACTION_TYPE, transactionType, "GetTransactionId");
				throw new MetadataException(errMsg);
			}

			return transRow[0][TRANSACTION_SERVICE_ID].ToString();
		}

		/// <summary>
		/// Same exactly-one rule as GetTransactionTypeId, applied to the ID column, so the returned
		/// row is never null.
		/// </summary>
		private static DataRow GetTransactionRow(string id)
		{
			DataRow[] transRow = _transactionServiceTable.Select(String.Format("{0} = '{1}'", TRANSACTION_SERVICE_ID, EscapeFilterValue(id)));
			if (transRow.Length != 1)
			{
				string errMsg = string.Format(stringTable.NO_METADATA_FOR_ID_FORMAT, id, "GetTransactionRow");
				throw new MetadataException(errMsg);
			}

			return transRow[0];
		}

		private static string GetInformationFromRow(DataRow row, string infoType, bool infoRequired)
		{
			string info = null;
			// A missing column value is DBNull, not null, and Convert.ToString turns it into an
			// empty string. A required field that is DBNull or empty therefore throws
			// MetadataException with the row's transaction type in the message.
			if (row[infoType] != null)
				info = Convert.ToString(row[infoType]);

			if (infoRequired)
			{
				if ((info == null) || (info.Length == 0))
				{
					string tranType = Convert.ToString(row[TRANSACTION_SERVICE_TRANSACTIONTYPE]);
					string errMsg = string.Format(stringTable.EMPTY_INFORMATION_FOR_TRANSACTION_FORMAT, infoType, tranType, "GetInformatonFromRow");
					throw new MetadataException(errMsg);
				}
			}

			return info;
		}

		#endregion Private Methods
	}

	/// <summary>
	/// The TransactionService constructor is internal, so this factory is the public way to get an
	/// instance, and it always runs Initialize before returning it.
	/// </summary>
	public sealed class TransactionServiceFactory {
		internal const string TransactionServiceDpId = "4DEB77A7-D9CD-4560-A52D-088AF3020D9A";
		internal const string TransactionServiceTsId = "F74E982D-611A-4c64-9ABB-FCD9D08B6A00";

		private TransactionServiceFactory() {}

		public static TransactionService CreateTransactionService(Sage.AOF.ISession session, string devId)
		{
			ArgumentValidator.ValidateNonNullReference( session, Constants.SessionParameter, Constants.TransactionServiceFactoryCreate );
			ArgumentValidator.ValidateNonEmptyString( devId, Constants.DevIdParameter, Constants.TransactionServiceFactoryCreate );
			
			// Only these two developer IDs are accepted; any other non-empty value raises
			// ArgumentException naming the devId parameter.
			if (devId != TransactionServiceDpId && devId != TransactionServiceTsId)
			{
				string errMsg = String.Format( stringTable.INVALID_DEV_ID, Constants.TransactionServiceFactoryCreate );
				throw new ArgumentException( errMsg, Constants.DevIdParameter );
			}

			TransactionService ts = new TransactionService( session, devId );
			ts.Initialize();
			
			return ts;
		}
	}
}
