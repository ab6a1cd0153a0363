// Stand-in for the entity service server: commands of the form "Entity:Table" read and save tables of
// the accounting data (see AccountingData.cs). Also the sectioned sort order of formatted keys. The
// real server is not available here.
using System;
using System.Collections;
using System.Data;
using Sage.Data.AOF;
using Sage.Data.CRE;

namespace Sage.Business.AOF
{
    public interface IService
    {
        void Execute(string command, Hashtable inputParameters);
        void Execute(string command);
        Hashtable ExecuteAndReturn(string command, Hashtable inputParameters, string[] outputParameters);
        Hashtable ExecuteAndReturn(string command, string[] outputParameters);
    }

    public class EntityService : IService, Sage.Business.CRE.IEntityService
    {
        private readonly IConnectionInfo _connectionInfo;

        public EntityService(IConnectionInfo connectionInfo)
        {
            _connectionInfo = connectionInfo;
        }

        /// <summary>Saves each DataSet or DataTable among the inputs into the data.</summary>
        public void Execute(string command, Hashtable inputParameters)
        {
            TableOf(command);
            DataSet data = CurrentConnectionInfo.GetData(_connectionInfo).Copy();
            foreach (object input in inputParameters.Values)
            {
                if (input is DataSet)
                    data.Merge((DataSet)input);
                else if (input is DataTable)
                    data.Merge((DataTable)input);
            }
            data.AcceptChanges();
            CurrentConnectionInfo.SetData(_connectionInfo, data);
        }

        public void Execute(string command)
        {
            TableOf(command);
        }

        public Hashtable ExecuteAndReturn(string command, Hashtable inputParameters, string[] outputParameters)
        {
            DataTable table = Filter(TableOf(command), inputParameters);
            Hashtable results = new Hashtable();
            foreach (string name in outputParameters)
            {
                if (name == table.TableName)
                {
                    results[name] = table;
                    continue;
                }
                DataSet ds = (inputParameters != null ? inputParameters[name] as DataSet : null) ?? new DataSet(name);
                ds.Tables.Add(table);
                results[name] = ds;
            }
            return results;
        }

        public Hashtable ExecuteAndReturn(string command, string[] outputParameters)
        {
            return ExecuteAndReturn(command, null, outputParameters);
        }

        public DataSet GetEntity(string entity, string token, Hashtable inputParameters)
        {
            DataSet ds = new DataSet(entity);
            ds.Tables.Add(Filter(TableOf(entity + ":" + token), inputParameters));
            return ds;
        }

        private DataTable TableOf(string command)
        {
            string[] parts = command.Split(':');
            DataSet data = CurrentConnectionInfo.GetData(_connectionInfo);
            if (parts.Length != 2 || !data.Tables.Contains(parts[1]))
                throw new ArgumentException(string.Format("The entity service has no command '{0}'.", command), "command");
            return data.Tables[parts[1]];
        }

        /// <summary>
        /// A copy of the table with the rows whose column equals each input that names one of its
        /// columns.
        /// </summary>
        private static DataTable Filter(DataTable table, Hashtable inputParameters)
        {
            DataTable copy = table.Clone();
            foreach (DataRow row in table.Rows)
            {
                bool keep = true;
                if (inputParameters != null)
                {
                    foreach (DictionaryEntry input in inputParameters)
                    {
                        string column = input.Key.ToString();
                        if (table.Columns.Contains(column) && Convert.ToString(row[column]) != Convert.ToString(input.Value))
                            keep = false;
                    }
                }
                if (keep)
                    copy.ImportRow(row);
            }
            return copy;
        }
    }

    /// <summary>
    /// Compares values section by section (split at characters that are not letters or digits), each
    /// section right-aligned to the section length, ignoring case: "2-5" comes before "10-1".
    /// </summary>
    public class SectionedComparer : IComparer
    {
        private readonly int _sectionLength;

        public SectionedComparer(int sectionLength)
        {
            _sectionLength = sectionLength;
        }

        public int Compare(object x, object y)
        {
            string[] left = Sections(x);
            string[] right = Sections(y);
            for (int i = 0; i < left.Length && i < right.Length; i++)
            {
                int result = string.Compare(left[i].PadLeft(_sectionLength), right[i].PadLeft(_sectionLength), StringComparison.OrdinalIgnoreCase);
                if (result != 0)
                    return result;
            }
            return left.Length - right.Length;
        }

        private static string[] Sections(object value)
        {
            return System.Text.RegularExpressions.Regex.Split(Convert.ToString(value), "[^\\p{L}\\p{Nd}]");
        }
    }
}

namespace Sage.Business.CRE
{
    public interface IEntityService
    {
        DataSet GetEntity(string entity, string token, Hashtable inputParameters);
    }

    public class EntityServiceFactory
    {
        /// <summary>The entity service over the accounting data. Sign-in is not rebuilt: any session, null too, is taken.</summary>
        public static IEntityService Create(Sage.AOF.ISession session)
        {
            return new Sage.Business.AOF.EntityService(CurrentConnectionInfo.GetAccountingInfo());
        }
    }
}
