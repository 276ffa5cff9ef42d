/*
 * Checks the SMS sender program and the serial-port watcher against a Modem reached over local
 * TCP. Socat bridges a pseudo-terminal link under /dev to the Modem's port, so the code under test
 * sees a serial device, and stopping socat removes the link again. The sending test runs
 * sms_module.exe as a child process and decodes each PDU the Modem received. The watch test
 * gathers events raised on other threads in a blocking queue.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Vital;
using Xunit;

namespace Tests
{
    public class SmsModuleTests
    {
        static string Link(int n)
        {
            // For a non-negative n this gives /dev/ttyUSB100 to /dev/ttyUSB9099, e.g. 45123 % 9000
            // + 100 = 223. /dev/ttyUSB99 lies outside that range, which the missing-port test
            // relies on.
            return "/dev/ttyUSB" + (n % 9000 + 100);
        }

        /// <summary>
        /// Links a serial device to the modem stand-in through socat, as the start command does.
        /// </summary>
        static Process Socat(string link, int port)
        {
            var socat = Process.Start(new ProcessStartInfo("socat", string.Format("pty,link={0},raw,echo=0 tcp:127.0.0.1:{1}", link, port)) { UseShellExecute = false });
            // Polls every 100 ms for at most 10 s until socat has made the link. The process is
            // returned even if the link never appears, so a later step fails instead.
            for (int i = 0; i < 100 && !File.Exists(link); i++)
                Thread.Sleep(100);
            return socat;
        }

        /// <summary>
        /// Ends socat the way that lets it remove its link.
        /// </summary>
        static void Stop(Process socat)
        {
            // The kill command with no signal sends SIGTERM, on which socat can remove its link.
            // The wait of up to 5 s lets that finish before the next step looks at the path.
            Process.Start("kill", socat.Id.ToString()).WaitForExit();
            socat.WaitForExit(5000);
        }

        static string RunSmsModule(params string[] args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Each argument is wrapped in double quotes so that a message with spaces arrives as
            // one argument.
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "sms_module.exe") + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
            info.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(dir, "ptyline.so");
            using (var process = Process.Start(info))
            {
                // Closing standard input keeps the child from waiting on it. Reading standard
                // error asynchronously while standard output is read to its end keeps either full
                // pipe from blocking the child.
                process.StandardInput.Close();
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit(60000);
                return output + error.Result;
            }
        }

        /// <summary>
        /// Reads an SMS-SUBMIT PDU: the number, the concatenation part (or 0) and the UCS2 text.
        /// </summary>
        static Tuple<string, int, string> Decode(string hex)
        {
            byte[] pdu = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
            // Byte 3 is the number's digit count and byte 4 its type, with the digits from byte 5.
            // at is the byte after them, e.g. 5 + 6 = 11 for 11 digits; at + 1 must be 0x08 for
            // UCS2, at + 2 holds the user-data length and at + 3 starts the user data.
            int digits = pdu[3], at = 5 + (digits + 1) / 2;
            // Digits come two per byte, low nibble first, with 0xF filling an odd count. For
            // 79161234567 the bytes 97 61 21 43 65 F7 read as 7916123456715, and Substring(0, 11)
            // cuts off the 15.
            string number = string.Concat(pdu.Skip(5).Take((digits + 1) / 2).Select(b => (b & 15).ToString() + (b >> 4).ToString())).Substring(0, digits);
            Assert.Equal(0x08, pdu[at + 1]);
            // When bit 0x40 flags a header, its length byte plus one is the header size. The
            // header's last byte is taken as the part number, and the rest of the user data is
            // read as big-endian UTF-16.
            int header = (pdu[1] & 0x40) != 0 ? pdu[at + 3] + 1 : 0;
            int part = header > 0 ? pdu[at + 3 + header - 1] : 0;
            string text = Encoding.BigEndianUnicode.GetString(pdu, at + 3 + header, pdu[at + 2] - header);
            return Tuple.Create((pdu[4] == 0x91 ? "+" : "") + number, part, text);
        }

        [Fact]
        public void SendSmsDeliversEachPartThatDecodesBackToTheNumberAndText()
        {
            string message = "Внимание! Это длинное сообщение оповещения: оно не помещается в одну SMS и уходит двумя частями: http://example.org/?id=7";
            using (var modem = new Modem())
            {
                string link = Link(modem.Port);
                var socat = Socat(link, modem.Port);
                try
                {
                    string output = RunSmsModule("-com=" + link, "-to=+79161234567", "-message=" + message);
                    Assert.Contains("Port is OPEN", output);
                    // Splitting on +CMGS: yields one piece more than there are occurrences, so
                    // this requires exactly two replies, one per part.
                    Assert.Equal(2, output.Split(new[] { "+CMGS:" }, StringSplitOptions.None).Length - 1);
                    // The first four characters of each line the Modem received are dropped and
                    // the rest is decoded as a PDU.
                    var parts = new[] { modem.Output.Take(), modem.Output.Take() }.Select(l => Decode(l.Substring(4))).ToList();
                    Assert.All(parts, p => Assert.Equal("+79161234567", p.Item1));
                    Assert.Equal(new[] { 1, 2 }, parts.Select(p => p.Item2));
                    Assert.Equal(message, string.Concat(parts.Select(p => p.Item3)));
                }
                finally
                {
                    Stop(socat);
                }
            }
        }

        [Fact]
        public void SendSmsToAPortThatIsNotThereSaysItIsNotOpened()
        {
            Assert.Contains("/dev/ttyUSB99 is not opened.", RunSmsModule("-com=/dev/ttyUSB99", "-to=+79161234567", "-message=test"));
        }

        [Fact]
        public void PortWatchReportsAPortThatAppearsAndDisappears()
        {
            using (var modem = new Modem())
            {
                string link = Link(modem.Port + 1);
                var watcher = new PNPSerialPortWatcher(link);
                var sms_modem = new SMSModem(link);
                var events = new Events();
                watcher.Attached += (s, e) => events.Add("Attached " + e.Port);
                watcher.Detached += (s, e) => events.Add("Detached " + e.Port);
                sms_modem.Connected += (s, e) => events.Add("Connected");
                sms_modem.Disconnected += (s, e) => events.Add("Disconnected");
                // A modem on another port hears nothing of this one.
                var other_modem = new SMSModem(Link(modem.Port + 2));
                other_modem.Connected += (s, e) => events.Add("Connected on another port");
                other_modem.Disconnected += (s, e) => events.Add("Disconnected on another port");
                watcher.Start();
                var socat = Socat(link, modem.Port);
                // The handlers run on other threads, so events may come in either order. Sorting
                // puts Attached before Connected and Detached before Disconnected, and any event
                // from the other modem would take one of the two slots.
                Assert.Equal(new[] { "Attached " + link, "Connected" }, events.TakeSorted(2));
                Stop(socat);
                Assert.Equal(new[] { "Detached " + link, "Disconnected" }, events.TakeSorted(2));
                watcher.Stop();
                sms_modem.Dispose();
                other_modem.Dispose();
            }
        }

        class Events : System.Collections.Concurrent.BlockingCollection<string>
        {
            public string[] TakeSorted(int count)
            {
                var taken = new string[count];
                for (int i = 0; i < count; i++)
                    Assert.True(TryTake(out taken[i], 10000), "no event within 10 s: " + string.Join(",", taken));
                return taken.OrderBy(t => t).ToArray();
            }
        }
    }
}
