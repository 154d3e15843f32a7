namespace Api.WebSocket
{
    /// <summary>
    /// The kind of message a WebSocketMessage carries; both ends must be built from this enum.
    /// </summary>
    public enum MessageType
    {
        Echo,
        DirectoryContentRequest,
        DirectoryContent,
        File,
        Drive,
        DriveRequest,
    }
}
