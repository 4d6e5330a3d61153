// Заглушка (stand-in) WMI для Linux/Mono: не настоящий System.Management.
// Экземпляры классов WMI берутся из WmiRepository, который заполняет вызывающий код (тесты, пример).
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// Хранилище экземпляров WMI по машинам; локальная машина хранится под "."
    /// </summary>
    public static class WmiRepository
    {
        /// <summary>
        /// Real System.Management has no such repository; here it is a static list of (machine,
        /// class, properties) entries that every query reads, kept in insertion order.
        /// </summary>
        static readonly List<Tuple<string, string, Dictionary<string, object>>> instances = new List<Tuple<string, string, Dictionary<string, object>>>();

        public static void Add(string machine, string className, Dictionary<string, object> properties)
        {
            instances.Add(Tuple.Create(Machine(machine), className, new Dictionary<string, object>(properties, StringComparer.OrdinalIgnoreCase)));
        }

        public static void Clear()
        {
            instances.Clear();
        }

        internal static string Machine(string name)
        {
            return string.IsNullOrEmpty(name) || name == "." || string.Equals(name, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase) ? "." : name;
        }

        internal static ManagementObjectCollection Query(string machine, string className, string[] select, Func<Dictionary<string, object>, bool> where)
        {
            var ofMachine = instances.Where(i => string.Equals(i.Item1, machine, StringComparison.OrdinalIgnoreCase)).ToList();
            if (ofMachine.Count == 0)
            {
                // Any machine with no stored instances gives a COMException; the real library
                // throws it only after a failed network connection to that machine.
                throw new COMException("The RPC server is unavailable: " + machine);
            }
            return new ManagementObjectCollection(ofMachine
                .Where(i => string.Equals(i.Item2, className, StringComparison.OrdinalIgnoreCase) && where(i.Item3))
                .Select(i => new ManagementObject(i.Item3.Where(p => select == null || select.Contains(p.Key, StringComparer.OrdinalIgnoreCase))
                    .ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase)))
                .ToList());
        }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ConnectionOptions
    {
        public string Username { get; set; }

        public string Password { get; set; }
    }

    public class ManagementScope
    {
        internal readonly string Machine;
        internal readonly ConnectionOptions Options;

        public ManagementScope(string path, ConnectionOptions options)
        {
            // Only the host part of the path is read, and the Password in the options is never
            // used; the real scope authenticates with Username and Password on connect.
            Machine = WmiRepository.Machine(Regex.Match(path, @"^\\\\([^\\]*)").Groups[1].Value);
            Options = options;
        }
    }

    public class ObjectQuery
    {
        internal readonly string QueryString;

        public ObjectQuery(string query)
        {
            QueryString = query;
        }
    }

    public class WqlObjectQuery : ObjectQuery
    {
        public WqlObjectQuery(string query) : base(query)
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        /// <summary>
        /// Only SELECT columns FROM class, with at most one WHERE property = 'value', is accepted;
        /// real WQL also allows AND, OR, LIKE, unquoted numbers and more, which this stub rejects
        /// with "Invalid query".
        /// </summary>
        static readonly Regex wql = new Regex(@"^\s*SELECT\s+(\*|\w+(?:\s*,\s*\w+)*)\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*'((?:[^'\\]|\\.)*)')?\s*$", RegexOptions.IgnoreCase);
        readonly ManagementScope scope;
        readonly ObjectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.scope = scope;
            this.query = query;
        }

        public ManagementObjectSearcher(ObjectQuery query) : this(new ManagementScope(@"\\.\root\cimv2", new ConnectionOptions()), query)
        {
        }

        public ManagementObjectSearcher(string query) : this(new ObjectQuery(query))
        {
        }

        public ManagementObjectCollection Get()
        {
            if (scope.Machine == "." && scope.Options.Username != null)
            {
                throw new ManagementException("User credentials cannot be used for local connections");
            }
            var match = wql.Match(query.QueryString);
            if (!match.Success)
            {
                throw new ManagementException("Invalid query");
            }
            var select = match.Groups[1].Value == "*" ? null : match.Groups[1].Value.Split(',').Select(s => s.Trim()).ToArray();
            var property = match.Groups[3].Value;
            var value = Regex.Replace(match.Groups[4].Value, @"\\(.)", "$1");
            return WmiRepository.Query(scope.Machine, match.Groups[2].Value, select, p => !match.Groups[3].Success
                || p.TryGetValue(property, out var v) && string.Equals(Convert.ToString(v, CultureInfo.InvariantCulture), value, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// This Dispose does nothing, while the real searcher releases its COM objects.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ManagementClass : IDisposable
    {
        readonly string className;

        public ManagementClass(string className)
        {
            this.className = className;
        }

        public ManagementObjectCollection GetInstances()
        {
            return WmiRepository.Query(".", className, null, p => true);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementObject>, IDisposable
    {
        readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator<ManagementObject> GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string name]
        {
            get
            {
                if (!properties.TryGetValue(name, out var value))
                {
                    throw new ManagementException("Not found");
                }
                return value;
            }
        }

        public PropertyDataCollection Properties => new PropertyDataCollection(this);
    }

    public class PropertyDataCollection
    {
        readonly ManagementObject owner;

        internal PropertyDataCollection(ManagementObject owner)
        {
            this.owner = owner;
        }

        public PropertyData this[string name] => new PropertyData(owner[name]);
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}
