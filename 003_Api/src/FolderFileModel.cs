/*
 * Holds a name and UTC last-write time, defaulting to empty and DateTime.MinValue.
 */
using System;

namespace Api
{
    public class FolderFileModel
    {
        public string Name { get; set; } = string.Empty;

        public DateTime LastWriteTimeUtc { get; set; } = DateTime.MinValue;
    }
}
