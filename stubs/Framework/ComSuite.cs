// Stand-ins for the COM suite that the service starts: the suite manager, the company data
// connection, the object factory and the security manager that it makes (tsGoldSuiteManager,
// tsGoldDataConnection, tsDataConnection, tsFactoryManager, tsObjectFactory,
// tsGoldSecurityManager, tsAuthInterfaces).
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Sage.Business.AOF;

namespace tsDataConnection
{
    public interface IDataConnection
    {
        string Database { get; }
    }
}

namespace tsGoldDataConnection
{
    public interface DataConnection : tsDataConnection.IDataConnection
    {
        void Connect(string database);
    }

    public class DataConnectionClass : DataConnection
    {
        private string _database;

        /// <summary>
        /// Opens the company data in the folder; a missing folder or data file fails.
        /// </summary>
        public void Connect(string database)
        {
            CompanyData.Open(database);
            _database = database;
        }

        public string Database
        {
            get { return _database; }
        }
    }
}

namespace tsObjectFactory
{
    public interface IObjectFactory
    {
        object CreateObject(string progId);
    }
}

namespace tsFactoryManager
{
    /// <summary>
    /// Makes the loaded class whose full name is the ProgId asked for, on the suite's data
    /// connection.
    /// </summary>
    public class FactoryManager : tsObjectFactory.IObjectFactory
    {
        private readonly tsDataConnection.IDataConnection _connection;

        public FactoryManager(tsDataConnection.IDataConnection connection)
        {
            _connection = connection;
        }

        public object CreateObject(string progId)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .Select(assembly => assembly.GetType(progId, false))
                .FirstOrDefault(t => t != null);
            if (type == null)
                throw new COMException("Cannot create " + progId + ".");
            return Activator.CreateInstance(type, _connection);
        }
    }
}

namespace tsGoldSuiteManager
{
    public class SuiteManagerClass
    {
        public tsDataConnection.IDataConnection DataConnection { get; set; }

        public string DeveloperID { get; set; }

        public object FactoryManager
        {
            get { return new tsFactoryManager.FactoryManager(DataConnection); }
        }
    }
}

namespace tsAuthInterfaces
{
    public interface ISecurity
    {
        bool IsSecurityEnabled();
    }

    public interface IClientID
    {
        string ClientID { get; set; }
    }
}

namespace tsGoldSecurityManager
{
    public class SecurityManager : tsAuthInterfaces.ISecurity, tsAuthInterfaces.IClientID
    {
        private readonly tsDataConnection.IDataConnection _connection;

        public SecurityManager(tsDataConnection.IDataConnection connection)
        {
            _connection = connection;
        }

        public string ClientID { get; set; }

        /// <summary>
        /// Read from the company row of the connected company.
        /// </summary>
        public bool IsSecurityEnabled()
        {
            return Convert.ToBoolean(CompanyData.Open(_connection.Database).Data.Tables["Company"].Rows[0]["SecurityEnabled"]);
        }
    }
}
