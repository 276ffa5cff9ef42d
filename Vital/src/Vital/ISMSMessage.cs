/*
 * Describes an outgoing message by its format, recipient and content, plus two string conversions
 * that each implementation defines.
 */
namespace Vital
{
    public enum MessageFormat
    {
        Pdu,
        Text
    }

    public interface ISMSMessage
    {
        MessageFormat Format { get; }
        string To { get; set; }
        string Content { get; set; }

        string GetSendData();
        string ToMessage();
    }



}
