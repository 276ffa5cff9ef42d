using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Tests
{
    /// <summary>
    /// Starts the GSM modem stand-in (stubs/GsmModem) on a free port of 127.0.0.1 with its
    /// sample store, and collects the lines it prints.
    /// </summary>
    sealed class Modem : IDisposable
    {
        readonly Process process;
        public readonly int Port;
        public readonly System.Collections.Concurrent.BlockingCollection<string> Output = new System.Collections.Concurrent.BlockingCollection<string>();

        public Modem()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            process = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\" \"{3}\"",
                Path.Combine(dir, "GsmModem.exe"), Port, Path.Combine(dir, "sms.txt"), Path.Combine(dir, "ussd.txt")))
            { UseShellExecute = false, RedirectStandardOutput = true });
            // e.Data is null when the output closes, and that null is kept out of the collection.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) Output.Add(e.Data); };
            process.BeginOutputReadLine();
            if (!Output.TryTake(out string first, 20000))
                throw new Exception("The modem stand-in did not start.");
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
        }
    }
}
