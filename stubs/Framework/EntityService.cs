// Stand-in for the business object framework (Sage.Business.AOF): the entity services over the
// company data, the component factory and the company information service.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Sage.AOF;
using Sage.Business.CRE;
using Sage.Configuration;
using Sage.Data.CRE;

namespace Sage.Business.AOF.Constants
{
    public static class ComponentCategories
    {
        public const string TransactionServiceAddIns = "TransactionServiceAddIns";
        public const string TypedEntities = "TypedEntities";
    }
}

namespace Sage.Business.AOF
{
    /// <summary>
    /// The entity service as the add-ins see it.
    /// </summary>
    public interface IEntityService
    {
        DataSet GetEntity(string entityName, string operationSetName, Hashtable parameters);
        void UpdateEntity(DataSet entity);
    }

    /// <summary>
    /// Reads and writes the company's tables through the operation sets of the definitions file.
    /// Between BeginTransaction and CommitTransaction it works on its own copy of the data.
    /// </summary>
    public class EntityService
    {
        private readonly string _database;
        private DataSet _pending;

        /// <summary>
        /// The company data is opened at the first call.
        /// </summary>
        public EntityService(AccountingConnectionInfo connectionInfo)
        {
            _database = ((CREPervasiveConnectionInfo)connectionInfo).Database;
        }

        private CompanyData Company
        {
            get { return CompanyData.Open(_database); }
        }

        private DataSet Data
        {
            get { return _pending ?? Company.Data; }
        }

        public DataSet GetEntity(string entityName, string operationSetName)
        {
            return GetEntity(entityName, operationSetName, null, null);
        }

        public DataSet GetEntity(string entityName, string operationSetName, Hashtable parameters)
        {
            return GetEntity(entityName, operationSetName, parameters, null);
        }

        public DataSet GetEntity(string entityName, string operationSetName, Hashtable parameters, WorkingSet workingSet)
        {
            Definition definition = Definition.Find(entityName, operationSetName);
            DataSet entity = new DataSet(entityName);
            DataTable table = Data.Tables[definition.Table].Clone();
            entity.Tables.Add(table);
            if (!definition.SchemaOnly)
                Fill(table, definition.Filters, parameters);
            return entity;
        }

        /// <summary>
        /// Fills each table of the typed set from the company table of the same name, with the rows
        /// whose columns equal the parameters (a parameter @X names column X); no parameters: all rows.
        /// </summary>
        public void FillTypedEntitySet(DataSet typedEntity, string operationSetName, Hashtable parameters, WorkingSet workingSet)
        {
            List<KeyValuePair<string, string>> filters = new List<KeyValuePair<string, string>>();
            if (parameters != null)
            {
                foreach (string parameter in parameters.Keys)
                    filters.Add(new KeyValuePair<string, string>(parameter.TrimStart('@'), parameter));
            }
            foreach (DataTable table in typedEntity.Tables)
                Fill(table, filters, parameters);
        }

        public object GetScalarInfo(string entityName, string operationSetName, Hashtable parameters)
        {
            Definition definition = Definition.Find(entityName, operationSetName);
            return Matching(Data.Tables[definition.Table], definition.Filters, parameters).Count();
        }

        /// <summary>
        /// Runs the procedure "Service:Procedure" of the definitions file: its output is the number
        /// of matching rows.
        /// </summary>
        public Hashtable ExecuteAndReturn(string procedure, Hashtable parameters, string[] outputs)
        {
            string[] names = procedure.Split(':');
            Definition definition = Definition.Find(names[0], names[1]);
            int count = Matching(Data.Tables[definition.Table], definition.Filters, parameters).Count();
            Hashtable results = new Hashtable();
            foreach (string output in outputs)
                results[output] = output == definition.Output ? (object)count : null;
            return results;
        }

        public void UpdateEntity(DataSet entity)
        {
            UpdateEntity(entity, null, null);
        }

        /// <summary>
        /// Writes the added, changed and deleted rows. New rows get the next number in each
        /// auto-numbered column, which is handed back to the caller's row.
        /// </summary>
        public void UpdateEntity(DataSet entity, Hashtable parameters, WorkingSet workingSet)
        {
            foreach (DataTable table in entity.Tables)
            {
                DataTable target = Data.Tables[table.TableName];
                if (target == null)
                    throw new InvalidOperationException("The company has no table " + table.TableName + ".");

                foreach (DataRow row in table.Rows)
                {
                    if (row.RowState == DataRowState.Added)
                    {
                        DataRow added = target.NewRow();
                        foreach (DataColumn column in target.Columns)
                        {
                            if (column.AutoIncrement)
                                added[column] = NextNumber(target, column);
                            else if (table.Columns.Contains(column.ColumnName))
                                added[column] = row[column.ColumnName];
                        }
                        target.Rows.Add(added);
                        foreach (DataColumn column in target.Columns)
                        {
                            if (column.AutoIncrement && table.Columns.Contains(column.ColumnName))
                                row[column.ColumnName] = added[column];
                        }
                    }
                    else if (row.RowState == DataRowState.Modified)
                    {
                        DataRow existing = FindStored(target, row);
                        foreach (DataColumn column in target.Columns)
                        {
                            if (!column.AutoIncrement && table.Columns.Contains(column.ColumnName))
                                existing[column] = row[column.ColumnName];
                        }
                    }
                    else if (row.RowState == DataRowState.Deleted)
                        FindStored(target, row).Delete();
                }
                target.AcceptChanges();
            }
            entity.AcceptChanges();
            if (_pending == null)
                Company.Save();
        }

        public void BeginTransaction()
        {
            if (_pending != null)
                throw new InvalidOperationException("A transaction is already open.");
            _pending = Company.Data.Copy();
        }

        public void CommitTransaction()
        {
            if (_pending == null)
                throw new InvalidOperationException("No transaction is open.");
            Company.Data = _pending;
            _pending = null;
            Company.Save();
        }

        public void RollbackTransaction()
        {
            if (_pending == null)
                throw new InvalidOperationException("No transaction is open.");
            _pending = null;
        }

        public bool IsInTransaction
        {
            get { return _pending != null; }
        }

        private void Fill(DataTable table, List<KeyValuePair<string, string>> filters, Hashtable parameters)
        {
            // Rows the caller adds get negative numbers until they are saved.
            foreach (DataColumn column in table.Columns)
            {
                if (column.AutoIncrement)
                {
                    column.AutoIncrementSeed = -1;
                    column.AutoIncrementStep = -1;
                }
            }
            foreach (DataRow row in Matching(Data.Tables[table.TableName], filters, parameters))
                table.ImportRow(row);
            table.AcceptChanges();
        }

        private static IEnumerable<DataRow> Matching(DataTable source, List<KeyValuePair<string, string>> filters, Hashtable parameters)
        {
            object[] values = new object[filters.Count];
            for (int i = 0; i < filters.Count; i++)
            {
                if (parameters == null || !parameters.ContainsKey(filters[i].Value))
                    throw new ArgumentException("The parameter " + filters[i].Value + " is missing.");
                object value = parameters[filters[i].Value];
                values[i] = value == null || value is DBNull ? DBNull.Value
                    : Convert.ChangeType(value, source.Columns[filters[i].Key].DataType, CultureInfo.InvariantCulture);
            }
            return source.Rows.Cast<DataRow>()
                .Where(row => !filters.Where((filter, i) => !row[filter.Key].Equals(values[i])).Any())
                .ToList();
        }

        private static object NextNumber(DataTable table, DataColumn column)
        {
            long highest = 0;
            foreach (DataRow row in table.Rows)
            {
                if (row.RowState != DataRowState.Deleted && row[column] != DBNull.Value)
                    highest = Math.Max(highest, Convert.ToInt64(row[column]));
            }
            return Convert.ChangeType(highest + 1, column.DataType, CultureInfo.InvariantCulture);
        }

        private static DataRow FindStored(DataTable target, DataRow row)
        {
            object[] key = target.PrimaryKey.Select(column => row[column.ColumnName, DataRowVersion.Original]).ToArray();
            DataRow stored = target.Rows.Find(key);
            if (stored == null)
                throw new DBConcurrencyException("The row was not found in table " + target.TableName + ".");
            return stored;
        }
    }

    public class SageEntityService : EntityService, IEntityService
    {
        public SageEntityService(AccountingConnectionInfo connectionInfo) : base(connectionInfo)
        {
        }
    }

    public static class EntityServiceFactory
    {
        /// <summary>
        /// The entity service of the session's company.
        /// </summary>
        public static IEntityService Create(ISession session)
        {
            return new SageEntityService(((CRESession)session).CompanyDataFolderConnection);
        }
    }

    /// <summary>
    /// Creates the components registered in MetaData/Components.xml of the application data folder.
    /// </summary>
    public static class ComponentFactory
    {
        public static object CreateComponent(Guid componentId, string category)
        {
            string file = Path.Combine(PathRegistrar.ResolveUrl("tspath://accounting.applicationdata"), "MetaData", "Components.xml");
            XElement registration = XDocument.Load(file).Root.Elements().FirstOrDefault(e =>
                (Guid)e.Attribute("Id") == componentId && (string)e.Attribute("Category") == category);
            if (registration == null)
                return null;
            return Activator.CreateInstance(Type.GetType((string)registration.Attribute("Type"), true));
        }
    }

    public class CompanyInfoServices
    {
        /// <summary>
        /// The company row of the current accounting connection.
        /// </summary>
        public DataRow GetCompanyInfo()
        {
            CREPervasiveConnectionInfo info = (CREPervasiveConnectionInfo)CurrentConnectionInfo.GetAccountingInfo();
            return CompanyData.Open(info.Database).Data.Tables["Company"].Rows[0];
        }
    }
}
