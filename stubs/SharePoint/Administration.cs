// Stand-in for SharePoint 2013's farm administration types (namespace
// Microsoft.SharePoint.Administration): one farm in memory, for the life of the process, with its
// property table and its one server, and a diagnostics service that writes to System.Diagnostics.Trace.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPPersistedObject
    {
        public Guid Id { get; } = Guid.NewGuid();
        public Hashtable Properties { get; } = new Hashtable();

        /// <summary>
        /// Empty in this stub; SharePoint's Update saves the object and its Properties to the farm
        /// configuration database.
        /// </summary>
        public virtual void Update() { }
    }

    public class SPFarm : SPPersistedObject
    {
        private static readonly SPFarm local = new SPFarm();

        public static SPFarm Local { get { return local; } }
        public Version BuildVersion { get; } = new Version(15, 0, 4569, 1000);
        public SPServerCollection Servers { get; } = new SPServerCollection(new SPServer(Environment.MachineName, SPServerRole.SingleServer));
    }

    public enum SPServerRole
    {
        Invalid,
        WebFrontEnd,
        Application,
        SingleServer
    }

    public class SPServer : SPPersistedObject
    {
        public SPServer(string name, SPServerRole role)
        {
            Name = name;
            Role = role;
        }

        public string Name { get; }
        public SPServerRole Role { get; }
    }

    public class SPServerCollection : IEnumerable<SPServer>
    {
        private readonly List<SPServer> servers;

        internal SPServerCollection(params SPServer[] servers)
        {
            this.servers = servers.ToList();
        }

        public SPServer this[Guid id] { get { return servers.FirstOrDefault(s => s.Id == id); } }

        public IEnumerator<SPServer> GetEnumerator()
        {
            return servers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public enum TraceSeverity
    {
        None,
        Unexpected,
        Monitorable,
        High,
        Medium,
        Verbose
    }

    public enum EventSeverity
    {
        None,
        Error,
        Warning,
        Information,
        Verbose
    }

    public class SPDiagnosticsCategory
    {
        public SPDiagnosticsCategory(string name, TraceSeverity traceDefault, EventSeverity eventDefault)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class SPDiagnosticsService
    {
        private static readonly SPDiagnosticsService local = new SPDiagnosticsService();

        public static SPDiagnosticsService Local { get { return local; } }

        public void WriteTrace(uint id, SPDiagnosticsCategory category, TraceSeverity severity, string output, params object[] data)
        {
            // Writes to System.Diagnostics.Trace and ignores the id, unlike SharePoint, which
            // writes the entry to its ULS trace logs.
            Trace.WriteLine(string.Format(output, data), category.Name + " " + severity);
        }
    }
}
