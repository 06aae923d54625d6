// Stand-in for Windows Management Instrumentation (System.Management): answers WQL queries from
// the "Wmi" section of the machine file that BLUETOOTH_STANDIN names.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using BluetoothStandIn;

namespace System.Management
{
    public class ManagementObjectSearcher : Component
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        /// <summary>
        /// Runs "SELECT * FROM Class" with an optional "WHERE Property = 'value'": the instances of
        /// that class that meet the condition, in file order.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            Match wql = Regex.Match(query, @"^\s*SELECT\s+\*\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*'([^']*)')?\s*$", RegexOptions.IgnoreCase);
            if (!wql.Success)
                throw new ArgumentException("Invalid query: " + query);

            List<Dictionary<string, JsonElement>> instances = Machine.Current.Wmi
                .FirstOrDefault(wmiClass => string.Equals(wmiClass.Key, wql.Groups[1].Value, StringComparison.OrdinalIgnoreCase)).Value
                ?? new List<Dictionary<string, JsonElement>>();
            return new ManagementObjectCollection(instances
                .Select(instance => new ManagementObject(instance))
                .Where(obj => !wql.Groups[2].Success || string.Equals(obj[wql.Groups[2].Value]?.ToString(), wql.Groups[3].Value, StringComparison.OrdinalIgnoreCase)));
        }
    }

    /// <summary>
    /// A query's results. They hold nothing to release here, so Dispose does nothing.
    /// </summary>
    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        internal ManagementObjectCollection(IEnumerable<ManagementObject> objects) : base(objects)
        {
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject : Component
    {
        private readonly Dictionary<string, JsonElement> properties;

        internal ManagementObject(Dictionary<string, JsonElement> instance)
        {
            properties = new Dictionary<string, JsonElement>(instance, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Null for a property the instance lacks.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                return properties.TryGetValue(propertyName, out JsonElement value) ? Machine.Value(value) : null;
            }
        }
    }
}
