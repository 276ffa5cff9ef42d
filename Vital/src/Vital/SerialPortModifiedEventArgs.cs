/*
 * Gives the port name and local time of a device change. Both are set once in the constructor and
 * read-only afterwards.
 */
using System;

namespace Vital
{
    public class SerialPortModifiedEventArgs : EventArgs
    {
        public SerialPortModifiedEventArgs(string port, DateTime time)
        {
            Port = port;
            Time = time;
        }

        public string Port { get; private set; }
        public DateTime Time { get; private set; }
    }
}
