// Stand-ins for the company runtime environment (Sage.Business.CRE, Sage.Data.CRE): the session
// on a company and its connection information, the company data folder.
using Sage.AOF;

namespace Sage.Data.CRE
{
    public class AccountingConnectionInfo
    {
    }

    /// <summary>
    /// Connection to a company whose data lies in the folder named by Database.
    /// </summary>
    public class CREPervasiveConnectionInfo : AccountingConnectionInfo
    {
        private readonly string _database;

        public CREPervasiveConnectionInfo(string database)
        {
            _database = database;
        }

        public string Database
        {
            get { return _database; }
        }
    }

    /// <summary>
    /// The accounting connection of this process.
    /// </summary>
    public static class CurrentConnectionInfo
    {
        private static AccountingConnectionInfo _accountingInfo;

        public static AccountingConnectionInfo GetAccountingInfo()
        {
            return _accountingInfo;
        }

        public static void SetAccountingInfo(AccountingConnectionInfo info)
        {
            _accountingInfo = info;
        }
    }
}

namespace Sage.Business.CRE
{
    public class CRESession : ISession
    {
        private readonly Sage.Data.CRE.AccountingConnectionInfo _companyDataFolderConnection;

        public CRESession(Sage.Data.CRE.AccountingConnectionInfo companyDataFolderConnection)
        {
            _companyDataFolderConnection = companyDataFolderConnection;
        }

        public Sage.Data.CRE.AccountingConnectionInfo CompanyDataFolderConnection
        {
            get { return _companyDataFolderConnection; }
        }
    }
}
