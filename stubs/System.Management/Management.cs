// Stand-in for System.Management (WMI), which Mono does not implement: it answers the WMI classes
// that DALDAZA.LocalComputer asks for from this machine (/proc, /etc/passwd, `who`, /etc/machine-id).
// Built in place of the framework's assembly when the build is not on Windows.
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ObjectQuery
    {
        public string QueryString { get; protected set; }

        public ObjectQuery(string query)
        {
            QueryString = query;
        }
    }

    public class SelectQuery : ObjectQuery
    {
        public SelectQuery(string className) : base("SELECT * FROM " + className)
        {
        }
    }

    public class PropertyData
    {
        public object Value { get; internal set; }
    }

    public class PropertyDataCollection
    {
        private readonly ManagementBaseObject owner;

        internal PropertyDataCollection(ManagementBaseObject owner)
        {
            this.owner = owner;
        }

        public PropertyData this[string propertyName]
        {
            get { return new PropertyData { Value = owner[propertyName] }; }
        }
    }

    public class ManagementBaseObject
    {
        internal Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            // A property the object does not hold gives null in this stub, unlike
            // System.Management, which throws ManagementException.
            get
            {
                object value;
                values.TryGetValue(propertyName, out value);
                return value;
            }
        }

        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(this); }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        private readonly string path;

        internal ManagementObject()
        {
        }

        /// <summary>
        /// path: Class.key="value", e.g. win32_logicaldisk.deviceid="c:"
        /// </summary>
        public ManagementObject(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Ignores the key in the path and copies the first instance of the class, unlike WMI,
        /// which binds the instance the key names and fails when it does not exist.
        /// </summary>
        public void Get()
        {
            string className = path.Split('.')[0];
            ManagementObject found = Wmi.Instances(className).FirstOrDefault();
            if (found == null)
            {
                throw new ManagementException("Not found: " + path);
            }
            values = found.values;
        }

        /// <summary>
        /// GetOwner of a Win32_Process: args[0] user name, args[1] domain
        /// </summary>
        public object InvokeMethod(string methodName, object[] args)
        {
            if (!string.Equals(methodName, "GetOwner", StringComparison.OrdinalIgnoreCase) || this["Owner"] == null)
            {
                throw new ManagementException("Method not supported: " + methodName);
            }
            args[0] = this["Owner"];
            args[1] = Environment.MachineName;
            return 0u;
        }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementObject>
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(IEnumerable<ManagementObject> objects)
        {
            this.objects = objects.ToList();
        }

        public IEnumerator<ManagementObject> GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementClass
    {
        private readonly string className;

        public ManagementClass(string className)
        {
            this.className = className;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(Wmi.Instances(className));
        }
    }

    public class ManagementObjectSearcher
    {
        /// <summary>
        /// Understands only FROM with one class and at most one WHERE condition using = or &gt;;
        /// anything after that match is ignored, where WMI would apply or reject it.
        /// </summary>
        private static readonly Regex select = new Regex(@"FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*(=|>)\s*'?([^']*)'?)?", RegexOptions.IgnoreCase);
        private readonly string query;

        public ManagementObjectSearcher(string query)
        {
            this.query = query;
        }

        public ManagementObjectSearcher(ObjectQuery query) : this(query.QueryString)
        {
        }

        public ManagementObjectCollection Get()
        {
            Match m = select.Match(query);
            if (!m.Success)
            {
                throw new ManagementException("Invalid query: " + query);
            }
            IEnumerable<ManagementObject> found = Wmi.Instances(m.Groups[1].Value);
            if (m.Groups[2].Success)
            {
                string property = m.Groups[2].Value;
                string wanted = m.Groups[4].Value.Trim();
                if (m.Groups[3].Value == "=")
                {
                    found = found.Where(o => string.Equals(Convert.ToString(o[property]), wanted, StringComparison.OrdinalIgnoreCase));
                }
                else
                {
                    found = found.Where(o => o[property] != null && Convert.ToDouble(o[property]) > double.Parse(wanted));
                }
            }
            return new ManagementObjectCollection(found);
        }
    }

    /// <summary>
    /// The instances of the WMI classes, read from this machine.
    /// </summary>
    internal static class Wmi
    {
        internal static IEnumerable<ManagementObject> Instances(string className)
        {
            switch (className.ToLowerInvariant())
            {
                case "win32_computersystem":
                    List<string[]> logins = Logins.Who();
                    return new[] { Make("UserName", logins.Count == 0 ? null : Environment.MachineName + "\\" + Logins.Newest(logins)[0]) };
                case "win32_process":
                    return Processes();
                case "win32_useraccount":
                    return File.ReadAllLines("/etc/passwd").Select(l => l.Split(':')).Where(f => f.Length > 4)
                        .Select(f => Make("Name", f[0], "FullName", f[4].Split(',')[0]));
                case "win32_loggedonuser":
                    return Logins.Who().Select(w => Make("Antecedent", "\\\\.\\root\\cimv2:Win32_Account.Domain=\"" + Environment.MachineName + "\",Name=\"" + w[0] + "\""));
                case "win32_processor":
                    return new[] { Make("ProcessorId", MachineId().Substring(0, 16)) };
                case "win32_logicaldisk":
                    return new[] { Make("VolumeSerialNumber", MachineId().Substring(24, 8)) };
                default:
                    throw new ManagementException("Invalid class: " + className);
            }
        }

        private static string MachineId()
        {
            return File.ReadAllText("/etc/machine-id").Trim().ToUpperInvariant();
        }

        private static ManagementObject Make(params object[] pairs)
        {
            ManagementObject o = new ManagementObject();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                o.values[(string)pairs[i]] = pairs[i + 1];
            }
            return o;
        }

        private static IEnumerable<ManagementObject> Processes()
        {
            Dictionary<string, string> users = File.ReadAllLines("/etc/passwd").Select(l => l.Split(':')).Where(f => f.Length > 2)
                .GroupBy(f => f[2]).ToDictionary(g => g.Key, g => g.First()[0]);
            List<ManagementObject> list = new List<ManagementObject>();
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                int pid;
                if (!int.TryParse(Path.GetFileName(dir), out pid))
                {
                    continue;
                }
                try
                {
                    string stat = File.ReadAllText(Path.Combine(dir, "stat"));
                    string name = stat.Substring(stat.IndexOf('(') + 1, stat.LastIndexOf(')') - stat.IndexOf('(') - 1);
                    string[] rest = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
                    string uid = File.ReadAllLines(Path.Combine(dir, "status")).First(l => l.StartsWith("Uid:")).Split('\t')[1];
                    string owner;
                    users.TryGetValue(uid, out owner);
                    // as on Windows: root's processes belong to SYSTEM, and those with no terminal (daemons, like services) to session 0
                    list.Add(Make("Name", name, "ExecutablePath", ExecutablePath(dir),
                        "SessionId", rest[4] == "0" ? 0u : uint.Parse(rest[3]), "Owner", uid == "0" ? "SYSTEM" : owner ?? uid));
                }
                catch (IOException)
                {
                    // the process has ended meanwhile
                }
            }
            return list;
        }

        [System.Runtime.InteropServices.DllImport("libc")]
        private static extern int readlink(string path, byte[] buffer, int size);

        /// <summary>
        /// Target of /proc/PID/exe; null for kernel threads and where it can't be read
        /// </summary>
        private static string ExecutablePath(string dir)
        {
            byte[] buffer = new byte[4096];
            int length = readlink(Path.Combine(dir, "exe"), buffer, buffer.Length);
            return length <= 0 ? null : System.Text.Encoding.UTF8.GetString(buffer, 0, length);
        }
    }
}
