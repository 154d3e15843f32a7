/*
 * Reply listing the machine's logical drives, which GetDrives fills from
 * Environment.GetLogicalDrives.
 */
using System.Collections.Generic;

namespace Api.WebSocket.Messages
{
    public class DriveMessage : GenericMessage
    {
        public override MessageType Type => MessageType.Drive;

        public HashSet<string> DriveLetters { get; set; } = new HashSet<string>();

        public static DriveMessage GetDrives()
        {
            string[] logicalDrives = System.Environment.GetLogicalDrives();
            DriveMessage drives = new DriveMessage();
            foreach (string item in logicalDrives)
            {
                // Removing the third character turns "C:\" into "C:".
                drives.DriveLetters.Add(item.Remove(2, 1));
            }
            return drives;
        }
    }
}
