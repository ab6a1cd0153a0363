// Stand-in for the connection to the accounting database: the data is one DataSet XML file (with its
// inline schema), loaded once per path and kept in memory for the life of the process, as a server's
// store would be. Setting: ACCOUNTING_DATA names the file; unset, AccountingData.xml in the
// application's base folder.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace Sage.Data.AOF
{
    public interface IConnectionInfo
    {
        /// <summary>Full path of the accounting data file.</summary>
        string DataFile { get; }
    }
}

namespace Sage.Data.CRE
{
    public class CurrentConnectionInfo : Sage.Data.AOF.IConnectionInfo
    {
        private static readonly Dictionary<string, DataSet> _stores = new Dictionary<string, DataSet>();
        private readonly string _dataFile;

        private CurrentConnectionInfo(string dataFile)
        {
            _dataFile = Path.GetFullPath(dataFile);
        }

        public string DataFile
        {
            get { return _dataFile; }
        }

        public static Sage.Data.AOF.IConnectionInfo GetAccountingInfo()
        {
            string dataFile = Environment.GetEnvironmentVariable("ACCOUNTING_DATA");
            if (string.IsNullOrEmpty(dataFile))
            {
                dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AccountingData.xml");
            }
            return new CurrentConnectionInfo(dataFile);
        }

        /// <summary>The data of that connection, read from its file on first use.</summary>
        internal static DataSet GetData(Sage.Data.AOF.IConnectionInfo connection)
        {
            lock (_stores)
            {
                DataSet data;
                if (!_stores.TryGetValue(connection.DataFile, out data))
                {
                    data = new DataSet();
                    data.ReadXml(connection.DataFile, XmlReadMode.ReadSchema);
                    _stores[connection.DataFile] = data;
                }
                return data;
            }
        }

        /// <summary>Puts the data that a save produced in place of the connection's data.</summary>
        internal static void SetData(Sage.Data.AOF.IConnectionInfo connection, DataSet data)
        {
            lock (_stores)
            {
                _stores[connection.DataFile] = data;
            }
        }
    }
}
