/*
 * Client request for a directory listing, carrying the path, whether only folders are wanted for a
 * tree view, and the navigation action that triggered it.
 */
namespace Api.WebSocket.Messages
{
    public class DirectoryContentRequestMessage : GenericMessage
    {
        public enum RequestAction
        {
            Request,
            Back,
            Forward,
        }

        public override MessageType Type => MessageType.DirectoryContentRequest;

        public string DirectoryPath { get; set; } = string.Empty;

        /// <summary>
        /// True = only folders will be requested
        /// </summary>
        public bool ForTreeView { get; set; }

        public RequestAction From { get; set; }
    }
}
