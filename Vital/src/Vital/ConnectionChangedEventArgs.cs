/*
 * Carries the time of a modem connect or disconnect, taken from the watcher's device event.
 */
using System;

namespace Vital
{
    public class ConnectionChangedEventArgs : EventArgs
    {
        public ConnectionChangedEventArgs(DateTime time)
        {
            Time = time;
        }

        public DateTime Time { get; set; }
    }
}
