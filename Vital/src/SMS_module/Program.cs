/*
 * Reads arguments of the form -key=value into a dictionary, then sends one SMS on a separate
 * thread. That thread opens an SMSModem on the port named by "com", sends "message" to "to",
 * prints the modem's replies, and waits for a line of input. Main returns right after starting the
 * thread, but the thread is a foreground thread, so the process keeps running until it finishes.
 */
using System;
using System.Collections.Generic;

using System.Threading;
using System.Text.RegularExpressions;

using Vital;

namespace sms_module
{
    class Program
    {
        #region Private Properties 

        /// <summary>
        /// Maps each argument name to its value. ConvertToKeyValue fills it before GetParams reads
        /// it. Dictionary.Add throws on a repeated key, so two arguments with the same name, or two
        /// that fail to match, raise an ArgumentException.
        /// </summary>
        static Dictionary<string, dynamic> Params = new Dictionary<string, dynamic>();
        #endregion

        #region Private Methods

        static void Main(string[] args)
        {
            // The fixed arguments serve only when none are given.
            if (args.Length == 0)
            args =
            new string[]
            {
               "-com=COM18",
                "-to=+15550100000",
                "-message=Hello Jane Doe, John Roe has sent you an invitation for Service/Repair. Kindly complete your registration by following the instruction on this link: http://visitor-portal.example:1337/visitor-registration/0000000000",
                "-timeout=1000"
            };




            // This must finish before the thread starts, because SendSMS reads Params.
            ConvertToKeyValue(args);

            Thread thread = new Thread(SendSMS);
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

       static void SendSMS()
        {           
            // The port settings are fixed at 115200 baud, 8 data bits, no parity and one stop bit.
            // If no -com argument is given, the port name is an empty string.
            var smsModem = new SMSModem(GetParams("com"), 115200, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);
            // Open returns quietly when the port is not present. SendMessage then throws
            // InvalidOperationException because the port is still closed.
            smsModem.Open();
            Console.WriteLine("Port is OPEN");

            var smsTo = GetParams("to");
            var message = GetParams("message");

            // Prints the concatenated raw replies to every AT command sent for the message.
            Console.WriteLine(  smsModem.SendMessage(new SMSTextMessage() { Content = message, To = smsTo  })  );

            smsModem.Close();
            smsModem.Dispose();
            Console.ReadLine();

        }

        static void ConvertToKeyValue(string[] args)
        {
            // The key ends at the first '='; the value is all that follows, '=' included. An
            // argument that does not match gives an empty key and an empty value.
            Regex reg = new Regex(@"^-(?<key>[^=]+)=(?<value>.+)", RegexOptions.IgnoreCase);
            foreach (var item in args)
            {
                var m = reg.Match(item);
                // A failed match has empty groups, so the pair added is ("", "").
                Params.Add(m.Groups["key"].Value, m.Groups["value"].Value);
            }
        }

        
        private static string GetParams(string key)
        {
            // A missing key gives string.Empty instead of throwing.
            return Params.ContainsKey(key) ? Params[key] : string.Empty;
        }

        #endregion
    }
}
