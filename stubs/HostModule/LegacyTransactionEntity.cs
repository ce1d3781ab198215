// Stand-in for the host application's typed entity of the legacy transaction type.
using System;
using System.Data;

namespace Stubs.HostModule
{
    /// <summary>
    /// Typed DataSet of the legacy transaction type: one LegacyTransaction table.
    /// </summary>
    public class LegacyTransactionEntity : DataSet
    {
        public LegacyTransactionEntity()
        {
            DataSetName = "LegacyTransaction";
            DataTable table = Tables.Add("LegacyTransaction");
            DataColumn id = table.Columns.Add("LegacyTransactionId", typeof(int));
            id.AutoIncrement = true;
            id.AutoIncrementSeed = -1;
            id.AutoIncrementStep = -1;
            table.PrimaryKey = new[] { id };
            table.Columns.Add("BatchId", typeof(string));
            table.Columns.Add("Account", typeof(string));
            table.Columns.Add("Amount", typeof(decimal));
            table.Columns.Add("Posted", typeof(bool)).DefaultValue = false;
        }
    }
}
