// Stand-in for the application object framework (Sage.AOF): the session marker and the
// working set that the calling program and the add-ins share.
using System.Collections;

namespace Sage.AOF
{
    /// <summary>
    /// A session on one company, opened by the calling program.
    /// </summary>
    public interface ISession
    {
    }

    /// <summary>
    /// Named values kept for the calling program across calls.
    /// </summary>
    public class WorkingSet
    {
        private readonly Hashtable _values = new Hashtable();

        public void AddValue(string key, object value)
        {
            _values.Add(key, value);
        }

        public void UpdateValue(string key, object value)
        {
            _values[key] = value;
        }

        public void RemoveValue(string key)
        {
            _values.Remove(key);
        }

        public bool Contains(string key)
        {
            return _values.ContainsKey(key);
        }

        public object GetValue(string key)
        {
            return _values[key];
        }

        /// <summary>
        /// Returns the values held under the named keys; keys not held are left out.
        /// </summary>
        public Hashtable ExportValues(string[] keys)
        {
            Hashtable exported = new Hashtable();
            foreach (string key in keys)
            {
                if (_values.ContainsKey(key))
                    exported[key] = _values[key];
            }
            return exported;
        }

        /// <summary>
        /// Takes every value of the table, replacing a value held under the same key.
        /// </summary>
        public void ImportValues(Hashtable values)
        {
            foreach (DictionaryEntry entry in values)
                _values[entry.Key] = entry.Value;
        }
    }
}
