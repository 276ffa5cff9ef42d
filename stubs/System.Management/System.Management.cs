// A stand-in for WMI's System.Management, a Windows host service that Mono does not implement:
// only the members that Vital.PNPSerialPortWatcher calls. A watcher whose query names
// __InstanceCreationEvent or __InstanceDeletionEvent polls this machine's serial ports every
// WITHIN seconds and raises EventArrived when one appears or disappears.
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
    public class WqlEventQuery
    {
        public WqlEventQuery(string queryOrEventClassName)
        {
            QueryString = queryOrEventClassName;
        }

        public string QueryString { get; private set; }
    }

    public class PropertyData
    {
        public object Value { get; internal set; }
    }

    public class ManagementBaseObject
    {
        /// <summary>
        /// Properties is a plain dictionary in this stub, so a missing name throws
        /// KeyNotFoundException, where WMI's PropertyDataCollection throws ManagementException.
        /// </summary>
        public Dictionary<string, PropertyData> Properties { get; } = new Dictionary<string, PropertyData>();
    }

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }

        public ManagementBaseObject NewEvent { get; private set; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class ManagementEventWatcher : IDisposable
    {
        private Timer timer;
        private HashSet<string> ports;

        public WqlEventQuery Query { get; set; }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            Match within = Regex.Match(Query.QueryString, @"WITHIN\s+(\d+)", RegexOptions.IgnoreCase);
            int period = (within.Success ? int.Parse(within.Groups[1].Value) : 1) * 1000;
            ports = new HashSet<string>(SerialPort.GetPortNames());
            Stop();
            timer = new Timer(Poll, null, period, period);
        }

        public void Stop()
        {
            if (timer != null)
                timer.Dispose();
            timer = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private void Poll(object state)
        {
            var now = new HashSet<string>(SerialPort.GetPortNames());
            bool creation = Query.QueryString.Contains("__InstanceCreationEvent");
            bool changed = creation ? now.Any(p => !ports.Contains(p)) : ports.Any(p => !now.Contains(p));
            ports = now;
            if (changed && EventArrived != null)
            {
                var newEvent = new ManagementBaseObject();
                // The event carries only TIME_CREATED in this stub, while a WMI instance event
                // also carries TargetInstance.
                newEvent.Properties["TIME_CREATED"] = new PropertyData { Value = (ulong)DateTime.Now.ToFileTime() };
                EventArrived(this, new EventArrivedEventArgs(newEvent));
            }
        }
    }
}
