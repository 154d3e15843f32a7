using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Api.Applications
{
    /// <summary>
    /// Icons of files as the server sees them, kept per path and write time.
    /// </summary>
    public class IconManager
    {
        public static IconManager Instance { get; } = new IconManager();

        private readonly ConcurrentDictionary<string, FileModel> files = new ConcurrentDictionary<string, FileModel>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// False when the server cannot get the file's icon; the client then takes it itself.
        /// </summary>
        public bool TryGetFileWithIcon(string path, out FileModel file)
        {
            var info = new FileInfo(path);
            if (files.TryGetValue(path, out file) && file.LastWriteTimeUtc == info.LastWriteTimeUtc)
                return true;

            var iconBytes = IconExtractor.GetIconBytes(path);
            if (iconBytes == null)
            {
                file = null;
                return false;
            }
            file = new FileModel
            {
                Name = info.Name,
                WorkingDirectory = info.DirectoryName,
                LastWriteTimeUtc = info.LastWriteTimeUtc,
                Size = info.Length,
                Extension = info.Extension,
                Description = GetFileDescription(path),
                Base64IconData = Convert.ToBase64String(iconBytes)
            };
            files[path] = file;
            return true;
        }

        /// <summary>
        /// The description in the file's version information, or an empty string.
        /// </summary>
        public static string GetFileDescription(string path)
        {
            try
            {
                return FileVersionInfo.GetVersionInfo(path).FileDescription ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        public static string GetSha256(string text)
        {
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
        }
    }
}
