// Stand-in for the application framework's working set: a key/value store of one working set, and one
// store shared by the whole process for the scoped calls. The real framework is not available here.
using System.Collections;

namespace Sage.AOF
{
    public enum WorkingSetScope
    {
        WSScopeProcess
    }

    public class Constants
    {
        public const string Session = "Session";
    }

    public interface ISession
    {
    }

    public class WorkingSet
    {
        private static readonly Hashtable _processValues = Hashtable.Synchronized(new Hashtable());
        private readonly Hashtable _values = new Hashtable();

        public bool Contains(string key)
        {
            return _values.ContainsKey(key);
        }

        public object GetValue(string key)
        {
            return _values[key];
        }

        public void SetValue(string key, object value)
        {
            _values[key] = value;
        }

        public bool Contains(string key, WorkingSetScope scope)
        {
            return _processValues.ContainsKey(key);
        }

        public object GetValue(string key, WorkingSetScope scope)
        {
            return _processValues[key];
        }
    }
}
