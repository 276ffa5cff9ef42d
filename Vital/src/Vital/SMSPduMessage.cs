using System;
using System.Text;
using Constant.Utility;


namespace Vital
{
    /// <summary>
    /// Builds a whole SMS-SUBMIT PDU hex string, with UCS-2 user data, in the constructor.
    /// </summary>
    public class SMSPduMessage : ISMSMessage
    {

        private readonly string _pdu;


        public SMSPduMessage(string content, string to)
        {
            Content = content;
            To = to;


            // Each UTF-16BE character takes two bytes, so the user-data length byte is twice the
            // character count. One message holds at most 140 octets, that is 70 characters.
            byte[] data = Encoding.BigEndianUnicode.GetBytes(Content);
            if (data.Length > 140)
            {
                throw new ArgumentException("Content longer than 70 characters does not fit in one message.", "content");
            }


            // 91 marks an international number with a leading '+', which is stripped. 81 marks the
            // number as given.
            var typeOfAddress = "81";
            var ph = To;
            if (To.StartsWith("+"))
            {
                typeOfAddress = "91";
                ph = To.TrimStart('+');
            }

            StringBuilder pdu = new StringBuilder();


            pdu.Append("00"); // SMSC Info(Get From the SIM Card, for Outgoing, 00 means using the default SMSC.)
            pdu.Append("31"); // SMS-SUBMIT,  TP-UDHI: 0(TP-UD contains only the short message.)
            pdu.Append("00"); //TP-MR (TP-Message Reference. 00 lets the phone set the message reference number itself. )
            // The address length is the count of digits, not bytes. For example, "15550100000"
            // gives 0B.
            pdu.Append(ph.Length.ToString("X2")); //Destination Addr
            pdu.Append(typeOfAddress);
            pdu.Append(SemiOctetToString(ph));
            pdu.Append("00"); // TP-PID, Protocol identifier is the identifier of the above layer protocol
            pdu.Append("08"); // TP-DCS 编码方式,08为UTF-16BE编码
            pdu.Append("A8"); // Validity Period.
            pdu.Append(data.Length.ToString("X2")); // [TP-UD-Len]length of user data
            pdu.Append(data.ToHexString());

            this._pdu = pdu.ToString();
        }

        public string Content { get; set; }

        public MessageFormat Format
        {
            get { return MessageFormat.Pdu; }
        }

        public string To { get; set; }

        public string GetSendData()
        {
            // The length in octets without the leading SMSC byte. For example, a 60-character hex
            // string gives 29.
            return (_pdu.Length / 2 - 1).ToString();
        }

        public string ToMessage()
        {
            return _pdu + Char.ConvertFromUtf32(26);
        }

        #region Utility

        /// <summary>
        /// Swaps each pair of digits and pads an odd count with F. For example, "12345" becomes
        /// "214365F".
        /// </summary>
        private static string SemiOctetToString(string inp)
        {
            if ((inp.Length % 2) == 1)
            {
                inp += "F";
            }

            var sb = new StringBuilder();
            for (int i = 0; i < inp.Length; i += 2)
            {
                string temp = inp.Substring(i, 2);

                sb.Append(temp[1]);
                sb.Append(temp[0]);
            }

            return sb.ToString();
        }

        #endregion Utility
    }
}
