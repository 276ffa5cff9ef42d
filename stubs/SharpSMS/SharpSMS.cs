// A small replacement for the SharpSMS library, which no registry serves: only the members that
// Vital.SMSModem calls. SMSSubmit builds real SMS-SUBMIT PDUs: the text goes as UCS2, and a text
// longer than one SMS is split into parts with a concatenation header.
using System;
using System.Collections.Generic;
using System.Text;

namespace SharpSMS
{
    /// <summary>
    /// The text of a message to send.
    /// </summary>
    public class TextMessage
    {
        public string Text { get; set; }
    }

    /// <summary>
    /// An SMS-SUBMIT to PhoneNumber; GetPDUList gives one PDU a part, each starting with the
    /// SMSC octet 00 (the modem's own service centre).
    /// </summary>
    public class SMSSubmit
    {
        private const int single_chars = 70;
        private const int part_chars = 67;
        private static byte reference;

        public string PhoneNumber { get; set; }
        public TextMessage MessageToSend { get; set; }

        public byte[][] GetPDUList()
        {
            string text = MessageToSend.Text ?? "";
            if (text.Length <= single_chars)
                return new[] { BuildPdu(text, null) };

            reference++;
            int count = (text.Length + part_chars - 1) / part_chars;
            var parts = new byte[count][];
            for (int i = 0; i < count; i++)
            {
                string part = text.Substring(i * part_chars, Math.Min(part_chars, text.Length - i * part_chars));
                parts[i] = BuildPdu(part, new byte[] { 0x05, 0x00, 0x03, reference, (byte)count, (byte)(i + 1) });
            }
            return parts;
        }

        private byte[] BuildPdu(string text, byte[] header)
        {
            string number = PhoneNumber ?? "";
            bool international = number.StartsWith("+");
            number = number.TrimStart('+');

            var pdu = new List<byte>();
            pdu.Add(0x00);                                  // SMSC: the modem's own
            pdu.Add((byte)(header == null ? 0x01 : 0x41));  // SMS-SUBMIT, UDHI when a header follows
            pdu.Add(0x00);                                  // TP-MR: set by the modem
            pdu.Add((byte)number.Length);                   // digits in the address
            pdu.Add((byte)(international ? 0x91 : 0x81));
            string digits = number.Length % 2 == 1 ? number + "F" : number;
            for (int i = 0; i < digits.Length; i += 2)
                pdu.Add(Convert.ToByte(digits.Substring(i + 1, 1) + digits.Substring(i, 1), 16));
            pdu.Add(0x00);                                  // TP-PID
            pdu.Add(0x08);                                  // TP-DCS: UCS2
            byte[] data = Encoding.BigEndianUnicode.GetBytes(text);
            pdu.Add((byte)(data.Length + (header == null ? 0 : header.Length)));
            if (header != null)
                pdu.AddRange(header);
            pdu.AddRange(data);
            return pdu.ToArray();
        }
    }
}
