/*
 * Holds a recipient and content exactly as set, marked as Text format, with no encoding or length
 * check.
 */
using System;

namespace Vital
{
    public class SMSTextMessage : ISMSMessage
    {
        public SMSTextMessage()
        {

        }
        public SMSTextMessage(string content, string to)
        {
            Content = content;
            To = to;
        }

        public string Content { get; set; }

        public MessageFormat Format
        {
            get { return MessageFormat.Text; }
        }

        public string To { get; set; }

        public string GetSendData()
        {
            // For text mode, the data to send is just the recipient.
            return To;
        }

        public string ToMessage()
        {
            // Character 26 (Ctrl-Z) marks the end of the message body.
            return this.Content + Char.ConvertFromUtf32(26);
        }
    }
}
