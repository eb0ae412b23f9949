// Stand-in for the data-services host framework: the session that keeps business object collections between calls.
using System.Collections.Generic;

namespace Milerel.Persistence
{
    public interface IBocStateProvider
    {
        void Set(string key, object value);
        void Save();
    }

    /// <summary>
    /// The host's in-memory session: Set stages a value, Save commits the staged values, Get reads committed ones.
    /// </summary>
    public class SessionStateProvider : IBocStateProvider
    {
        private readonly Dictionary<string, object> _staged = new Dictionary<string, object>();
        private readonly Dictionary<string, object> _committed = new Dictionary<string, object>();

        public void Set(string key, object value)
        {
            _staged[key] = value;
        }

        public void Save()
        {
            foreach (var entry in _staged)
            {
                _committed[entry.Key] = entry.Value;
            }
            _staged.Clear();
        }

        public object Get(string key)
        {
            return _committed.GetValueOrDefault(key);
        }
    }
}
