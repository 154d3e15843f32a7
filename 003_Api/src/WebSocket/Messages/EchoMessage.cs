/*
 * Message carrying one text value under the Echo type.
 */
namespace Api.WebSocket.Messages
{
    public class EchoMessage : GenericMessage
    {
        public override MessageType Type => MessageType.Echo;

        public string Text { get; set; }
    }
}
