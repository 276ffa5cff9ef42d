/*
 * Tracks serial ports by asking WMI for Plug and Play devices of one device class being created or
 * deleted. Start records the current port names in _portList and then starts both watchers. Each
 * event compares the live port names with _portList to find the port that appeared or vanished,
 * updates the list, and raises Attached or Detached with that name and the event time. Stop halts
 * the watchers and Dispose releases them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.IO.Ports;

namespace Vital
{
    public class PNPSerialPortWatcher
    {
        /// <summary>
        /// The device class GUID that both queries match against TargetInstance.ClassGuid.
        /// </summary>
        private const string PortGuid = "{4d36e978-e325-11ce-bfc1-08002be10318}";

        /// <summary>
        /// Holds the port names known after the last event. Both handlers read and change it under
        /// a lock on the list itself.
        /// </summary>
        private readonly List<string> _portList = new List<string>();

        private readonly ManagementEventWatcher _creationWatcher;
        private readonly ManagementEventWatcher _deletionWatcher;



        public PNPSerialPortWatcher(string port)
        {


            // WITHIN 2 makes WMI poll every 2 seconds, so an event can arrive up to that long
            // after the change.
            string creationQuery =
                string.Format(
                    "SELECT * FROM __InstanceCreationEvent WITHIN 2 " +
                    "WHERE TargetInstance ISA 'Win32_PnPEntity' " +
                    "AND TargetInstance.ClassGuid = '{0}'",
                    PortGuid);

            _creationWatcher = new ManagementEventWatcher();
            _creationWatcher.Query = new WqlEventQuery(creationQuery);
            _creationWatcher.EventArrived += new EventArrivedEventHandler(CreationWatcherEventArrived);


            string deletionQuery =
                string.Format(
                    "SELECT * FROM __InstanceDeletionEvent WITHIN 2 " +
                    "WHERE TargetInstance ISA 'Win32_PnPEntity' " +
                    "AND TargetInstance.ClassGuid = '{0}'",
                    PortGuid);

            _deletionWatcher = new ManagementEventWatcher();
            _deletionWatcher.Query = new WqlEventQuery(deletionQuery);
            _deletionWatcher.EventArrived += new EventArrivedEventHandler(DeletionWatcherEventArrived);
        }



        private void CreationWatcherEventArrived(object sender, EventArrivedEventArgs e)
        {
            // The two watchers raise their events on different threads.
            lock (_portList)
            {
                // Any exception is swallowed, so a failed lookup raises no event and does not
                // reach WMI.
                try
                {
                    // Picks the first live name not yet known. For example, with known {COM1} and
                    // live {COM1, COM3}, this gives COM3. Only one port is added per event.
                    string port =
                         SerialPort.GetPortNames().FirstOrDefault(p => !_portList.Contains(p));

                    if (!string.IsNullOrEmpty(port))
                    {
                        _portList.Add(port);

                        // TIME_CREATED is a ulong FILETIME, counted in 100-nanosecond ticks since
                        // 1601 UTC. FromFileTime turns it into local time.
                        DateTime time =
                            DateTime.FromFileTime((long)((ulong)e.NewEvent.Properties["TIME_CREATED"].Value));

                        OnAttached(new SerialPortModifiedEventArgs(port, time));
                    }
                }
                catch (Exception)
                {
                }
            }
        }


        private void DeletionWatcherEventArrived(object sender, EventArrivedEventArgs e)
        {
            lock (_portList)
            {
                try
                {
                    string[] serialPorts = SerialPort.GetPortNames();

                    // When no known port is missing, port is null. Remove(null) then does nothing,
                    // and Detached is still raised with a null Port.
                    string port = _portList.FirstOrDefault(p => !serialPorts.Contains(p));

                    _portList.Remove(port);

                    DateTime time =
                        DateTime.FromFileTime((long)((ulong)e.NewEvent.Properties["TIME_CREATED"].Value));

                    OnDetached(new SerialPortModifiedEventArgs(port, time));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The snapshot is taken before the watchers start, so ports that already exist are not
        /// reported as attached. If this fails, the watchers stay stopped.
        /// </summary>
        public void Start()
        {
            try
            {
                string[] ports = SerialPort.GetPortNames();

                _portList.AddRange(ports);

                _creationWatcher.Start();
                _deletionWatcher.Start();
            }
            catch (Exception)
            {
            }
        }

        public void Stop()
        {
            _creationWatcher.Stop();
            _deletionWatcher.Stop();
        }

        public void Dispose()
        {
            _creationWatcher.Dispose();
            _deletionWatcher.Dispose();
        }

        public event EventHandler<SerialPortModifiedEventArgs> Attached;

        private void OnAttached(SerialPortModifiedEventArgs e)
        {
            // The handler is copied to a local first so that an unsubscribe between the null check
            // and the call cannot leave it null.
            EventHandler<SerialPortModifiedEventArgs> attached = Attached;

            if (attached != null)
            {
                attached(this, e);
            }
        }

        public event EventHandler<SerialPortModifiedEventArgs> Detached;

        private void OnDetached(SerialPortModifiedEventArgs e)
        {
            EventHandler<SerialPortModifiedEventArgs> detached = Detached;

            if (detached != null)
            {
                detached(this, e);
            }
        }
    }
}
