/*
 * Client request with no payload, asking for the drive list.
 */
using Api.WebSocket.Messages;

namespace Api.WebSocket.Messages
{
    public class DriveRequestMessage : GenericMessage
    {
        public override MessageType Type => MessageType.DriveRequest;
    }
}
