// Stand-ins for the security system and its COM object factory. There is no COM and no sign-in here:
// the factory creates the class whose ProgId attribute (or full name) is asked for, and the security
// manager lists the Roles (groups) and Users tables of the accounting data.
using System;
using System.Collections;
using System.Data;
using System.Runtime.InteropServices;
using Sage.Data.CRE;

namespace Interop.tsObjectFactory
{
    public class FactoryClass
    {
        public string DeveloperID { get; set; }

        public object CreateObject(string progId)
        {
            if (string.IsNullOrEmpty(DeveloperID))
                throw new COMException("The object factory needs a developer ID.");
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type type in assembly.GetTypes())
                {
                    ProgIdAttribute attribute = (ProgIdAttribute)Attribute.GetCustomAttribute(type, typeof(ProgIdAttribute));
                    if ((attribute != null && attribute.Value == progId) || type.FullName == progId)
                        return Activator.CreateInstance(type);
                }
            }
            throw new COMException(string.Format("No class is registered for '{0}'.", progId));
        }
    }
}

namespace Interop.tsComUtils
{
    public interface IPair
    {
        string Name { get; }
        string Value { get; }
    }

    public interface IPairCollection : IEnumerable
    {
    }
}

namespace Interop.tsAuthInterfaces
{
    public interface ISecurityManager
    {
        object GetGroups();
        object GetUsers();
    }

    [ProgId("tsGoldSecurityManager.SecurityManager")]
    public class SecurityManager : ISecurityManager
    {
        public object GetGroups()
        {
            return new PairCollection(Table("Roles"));
        }

        public object GetUsers()
        {
            return new PairCollection(Table("Users"));
        }

        internal static DataTable Table(string name)
        {
            return CurrentConnectionInfo.GetData(CurrentConnectionInfo.GetAccountingInfo()).Tables[name];
        }

        /// <summary>Name and Description of each row of a Users or Roles table.</summary>
        private class PairCollection : Interop.tsComUtils.IPairCollection
        {
            private readonly ArrayList _pairs = new ArrayList();

            public PairCollection(DataTable table)
            {
                foreach (DataRow row in table.Rows)
                    _pairs.Add(new Pair((string)row["Name"], Convert.ToString(row["Description"])));
            }

            public IEnumerator GetEnumerator()
            {
                return _pairs.GetEnumerator();
            }
        }

        private class Pair : Interop.tsComUtils.IPair
        {
            public Pair(string name, string value)
            {
                Name = name;
                Value = value;
            }

            public string Name { get; private set; }
            public string Value { get; private set; }
        }
    }
}

namespace Sage.Business.Security
{
    public class SecuritySetup
    {
        /// <summary>The ID of that user or role, or null for an unknown name.</summary>
        public string GetGUIDFromName(string name)
        {
            foreach (string tableName in new string[] { "Users", "Roles" })
            {
                foreach (DataRow row in Interop.tsAuthInterfaces.SecurityManager.Table(tableName).Rows)
                {
                    if ((string)row["Name"] == name)
                        return Convert.ToString(row["ID"]);
                }
            }
            return null;
        }
    }
}
