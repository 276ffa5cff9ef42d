// A stand-in for the GSM module, not the module: it answers the AT commands that Balance and
// sms_module send, over TCP on 127.0.0.1, the way a modem with echo on and verbose result
// codes does. Stored SMS come from a file of SMS-DELIVER PDUs in hex, one a line; USSD
// replies from a file of code=text lines. PDUs sent with AT+CMGS are printed on stdout.
//
// Usage: GsmModem.exe [port (3000)] [sms file (sms.txt)] [ussd file (ussd.txt)]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GsmModem
{
    class Program
    {
        static readonly List<string> store = new List<string>();
        static readonly Dictionary<string, string> ussd = new Dictionary<string, string>();
        static int message_reference;

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 3000;
            string here = AppDomain.CurrentDomain.BaseDirectory;
            string sms_file = args.Length > 1 ? args[1] : Path.Combine(here, "sms.txt");
            string ussd_file = args.Length > 2 ? args[2] : Path.Combine(here, "ussd.txt");

            foreach (var line in File.ReadAllLines(sms_file).Select(l => l.Trim()).Where(l => l != ""))
                store.Add(line);
            foreach (var line in File.ReadAllLines(ussd_file).Where(l => l.Contains("=")))
                ussd[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("GsmModem stand-in listening on 127.0.0.1:{0}", port);
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                {
                    try
                    {
                        Serve(client.GetStream());
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Reads command lines up to CR or LF; after AT+CMGS everything up to Ctrl-Z is the PDU.
        /// </summary>
        static void Serve(NetworkStream stream)
        {
            var line = new StringBuilder();
            bool pdu_mode = false;
            int pdu_length = 0;
            int b;
            while ((b = stream.ReadByte()) != -1)
            {
                char c = (char)b;
                if (pdu_mode)
                {
                    if (c == '\x1A')
                    {
                        string pdu = line.ToString();
                        line.Clear();
                        pdu_mode = false;
                        Console.WriteLine("PDU " + pdu);
                        // As a modem does, the length given with AT+CMGS must count the PDU's
                        // octets after the SMSC part.
                        if (TpduOctets(pdu) != pdu_length)
                            Write(stream, pdu + "\r\n+CMS ERROR: 304\r\n");
                        else
                            Write(stream, pdu + "\r\n+CMGS: " + (++message_reference % 256) + "\r\n\r\nOK\r\n");
                    }
                    else if (c != '\r' && c != '\n')
                        line.Append(c);
                    continue;
                }
                if (c != '\r' && c != '\n')
                {
                    line.Append(c);
                    continue;
                }
                string command = line.ToString().Trim();
                line.Clear();
                if (command == "")
                    continue;
                pdu_mode = Answer(stream, command, command + c);
                if (pdu_mode)
                    int.TryParse(command.Substring("AT+CMGS=".Length), out pdu_length);
            }
        }

        /// <summary>
        /// Sends the echo and the reply in one write; returns true when a PDU is to follow.
        /// </summary>
        static bool Answer(NetworkStream stream, string command, string echo)
        {
            string upper = command.ToUpperInvariant();
            const string ok = "\r\nOK\r\n";
            if (upper == "AT" || upper.StartsWith("AT+CMGF="))
                Write(stream, echo + ok);
            else if (upper.StartsWith("AT+CPMS="))
                Write(stream, echo + "\r\n+CPMS: " + store.Count + ",30," + store.Count + ",30," + store.Count + ",30\r\n" + ok);
            else if (upper == "AT+CMGL=4")
            {
                var reply = new StringBuilder(echo);
                for (int i = 0; i < store.Count; i++)
                    reply.AppendFormat("\r\n+CMGL: {0},1,,{1}\r\n{2}", i + 1, TpduOctets(store[i]), store[i]);
                Write(stream, reply + "\r\n" + ok);
            }
            else if (upper == "AT+CMGD=0,3")
            {
                store.Clear();
                Write(stream, echo + ok);
            }
            else if (upper.StartsWith("AT+CUSD=1,\"") && ussd.ContainsKey(command.Split('"')[1]))
            {
                // The network's answer comes later than the modem's OK, in a write of its own.
                Write(stream, echo + ok);
                Thread.Sleep(500);
                string text = ussd[command.Split('"')[1]];
                string hex = string.Concat(Encoding.BigEndianUnicode.GetBytes(text).Select(x => x.ToString("X2")));
                Write(stream, "\r\n+CUSD: 0,\"" + hex + "\",72\r\n");
            }
            else if (upper.StartsWith("AT+CMGS="))
            {
                Write(stream, echo + "\r\n> ");
                return true;
            }
            else
                Write(stream, echo + "\r\nERROR\r\n");
            return false;
        }

        /// <summary>
        /// The length a modem gives for a PDU: its octets after the SMSC part.
        /// </summary>
        static int TpduOctets(string pdu)
        {
            return pdu.Length / 2 - Convert.ToInt32(pdu.Substring(0, 2), 16) - 1;
        }

        static void Write(NetworkStream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
