using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace Tests
{
    /// <summary>
    /// Starts the GSM modem stand-in (stubs/GsmModem) on a free port of 127.0.0.1 with the
    /// given store, and collects the lines it prints.
    /// </summary>
    sealed class Modem : IDisposable
    {
        readonly Process process;
        public readonly int Port;
        public readonly System.Collections.Concurrent.BlockingCollection<string> Output = new System.Collections.Concurrent.BlockingCollection<string>();

        public Modem(params string[] pdus)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string sms = Path.GetTempFileName();
            File.WriteAllLines(sms, pdus.Length > 0 ? pdus : File.ReadAllLines(Path.Combine(dir, "sms.txt")));
            process = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\" \"{3}\"",
                Path.Combine(dir, "GsmModem.exe"), Port, sms, Path.Combine(dir, "ussd.txt")))
            { UseShellExecute = false, RedirectStandardOutput = true });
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

    /// <summary>
    /// Reaches the forms' private controls, fields and handlers.
    /// </summary>
    static class Private
    {
        const BindingFlags all = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        public static object Field(object target, string name)
        {
            return target.GetType().GetField(name, all).GetValue(target);
        }

        public static void Set(object target, string name, object value)
        {
            target.GetType().GetField(name, all).SetValue(target, value);
        }

        public static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, all).Invoke(target, args);
        }
    }
}
