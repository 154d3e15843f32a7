/*
 * Message wrapping one FileModel under the File type.
 */
namespace Api.WebSocket.Messages
{
    public class FileMessage : GenericMessage
    {
        public override MessageType Type => MessageType.File;

        public FileModel File { get; set; }
    }
}
