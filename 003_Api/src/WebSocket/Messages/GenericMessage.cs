/*
 * Base for these messages; each subclass reports its fixed kind through Type.
 */
namespace Api.WebSocket.Messages
{
    public abstract class GenericMessage
    {
        public abstract MessageType Type { get; }
    }
}
