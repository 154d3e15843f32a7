/*
 * Builds the directory-listing reply sent over the WebSocket. GetDirectoryContent resolves the
 * path, then lists files (skipped for tree-view requests) and subfolders. Files whose icon
 * IconManager already holds carry icon data, which is stored once per distinct SHA-256 hash in
 * IconShasToBase64IconData. Files without a server-side icon go into the out list so their icons
 * can be fetched afterwards. GetSubDirectories and GetSubFiles step through their enumerators by
 * hand, so one unreadable entry is logged and skipped instead of ending the listing.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Api.Applications;
using log4net;

namespace Api.WebSocket.Messages
{
    public class DirectoryContentMessage : GenericMessage
    {
        private static readonly ILog log = LogManager.GetLogger("DirectoryContentMessage");

        public override MessageType Type => MessageType.DirectoryContent;

        /// <summary>
        /// Echoes the path exactly as requested, while DirectoryPath holds the resolved full path;
        /// the two can differ in form.
        /// </summary>
        public string RequestedDirectoryPath { get; set; } = string.Empty;

        public string DirectoryPath { get; set; } = string.Empty;

        public DirectoryContentRequestMessage.RequestAction From { get; set; }

        public bool DirectoryExists { get; set; }

        /// <summary>
        /// True = only folders will be requested
        /// </summary>
        public bool ForTreeView { get; set; }

        /// <summary>
        /// Key is the SHA-256 of an icon's base64 text and value is that text; each FileModel
        /// refers to its icon through Sha256IconData.
        /// </summary>
        public Dictionary<string, string> IconShasToBase64IconData { get; set; } = new Dictionary<string, string>();

        public HashSet<FileModel> Files { get; set; } = new HashSet<FileModel>();

        public HashSet<FolderModel> Folders { get; set; } = new HashSet<FolderModel>();

        /// <summary>
        /// Throws all kinds of exceptions! [UnauthorizedAccessException, IOException, DirectoryNotFoundException, ArgumentException...]
        /// </summary>
        public static DirectoryContentMessage GetDirectoryContent(string path, bool forTreeView, out List<string> fileWithoutIconPaths)
        {
            // Assigned before any early return, so callers always get a list, which is empty when
            // the directory is missing.
            fileWithoutIconPaths = new List<string>();
            var directoryContent = new DirectoryContentMessage { RequestedDirectoryPath = path, ForTreeView = forTreeView };

            var requestedDirectoryInfo = new DirectoryInfo(path);
            // A missing directory returns with DirectoryExists false, DirectoryPath empty and no
            // files or folders.
            if (!Directory.Exists(path))
            {
                return directoryContent;
            }

            var directoryInfo = new DirectoryInfo(path);
            // A trailing backslash is dropped: "C:\Temp\" becomes "C:\Temp", and a root "C:\"
            // becomes "C:".
            directoryContent.DirectoryPath = directoryInfo.FullName.TrimEnd('\\');

            directoryContent.DirectoryExists = true;

            // Errors raised while building entries are logged, and the partly filled message is
            // still returned.
            try
            {
                if (!forTreeView)
                {
                    var subFilePaths = GetSubFiles(directoryInfo.FullName);

                    foreach (var filePath in subFilePaths)
                    {
                        var fileInfo = new FileInfo(filePath);

                        FileModel fileModel = null;
                        // Without a cached icon, the model is built from file metadata only and
                        // its path is queued for icon lookup.
                        if (!IconManager.Instance.TryGetFileWithIcon(fileInfo.FullName, out var fileWithIcon))
                        {
                            // Grab the file icon on client side
                            // Base64IconData and Sha256IconData will be null here
                            fileModel = new FileModel
                            {
                                Name = fileInfo.Name,
                                WorkingDirectory = Path.GetDirectoryName(fileInfo.FullName),
                                LastWriteTimeUtc = fileInfo.LastWriteTimeUtc,
                                Size = fileInfo.Length,
                                Extension = fileInfo.Extension,
                                Description = IconManager.GetFileDescription(fileInfo.FullName)
                            };

                            fileWithoutIconPaths.Add(fileInfo.FullName);
                        }
                        else
                        {
                            // Server has the icon
                            fileModel = new FileModel(fileWithIcon);
                        }

                        // Icon added to dictionary
                        if (!string.IsNullOrEmpty(fileModel.Base64IconData))
                        {
                            // Files sharing an icon hash to the same key, so ten .txt files with
                            // one icon send its base64 text once; each model then keeps only the
                            // hash.
                            var sha = IconManager.GetSha256(fileModel.Base64IconData);
                            if (!directoryContent.IconShasToBase64IconData.ContainsKey(sha))
                            {
                                directoryContent.IconShasToBase64IconData.Add(sha, fileModel.Base64IconData);
                            }

                            fileModel.Base64IconData = null;
                            fileModel.Sha256IconData = sha;
                        }

                        directoryContent.Files.Add(fileModel);
                    }
                }

                // Folders are listed in both modes; only files depend on ForTreeView.
                var subdirectoryPaths = GetSubDirectories(directoryInfo.FullName);
                foreach (var subdirectoryPath in subdirectoryPaths)
                {
                    var subDirInfo = new DirectoryInfo(subdirectoryPath);
                    // ContainsFolder lists each subfolder's own subfolders, which costs one extra
                    // enumeration per entry; an unreadable subfolder yields an empty list and so
                    // reads as false.
                    directoryContent.Folders.Add(new FolderModel
                    {
                        Name = Path.GetFileName(subDirInfo.FullName),
                        ContainsFolder = GetSubDirectories(subdirectoryPath).Any(),
                        LastWriteTimeUtc = subDirInfo.LastWriteTimeUtc
                    });
                }
            }
            catch (System.Exception exception)
            {
                log.Error($"An error occurred while retrieving directory content [path: {path}]", exception);
            }

            return directoryContent;
        }

        /// <summary>
        /// Retrieve all the subdirectories on a loop, to continue in case of insufficient rights to list a folder.
        /// </summary>
        private static List<string> GetSubDirectories(string directoryPath)
        {
            var folderPaths = new List<string>();
            // The outer catch covers failure to start the enumeration, such as access denied on
            // directoryPath itself, and returns an empty list.
            try
            {
                // https://stackoverflow.com/questions/1754230/exception-handling-when-list-all-files-and-folders-c-sharp
                using (var e = Directory.EnumerateDirectories(directoryPath).GetEnumerator())
                {
                    // Calling MoveNext by hand lets each step's exception be caught so the loop
                    // continues; a foreach would stop at the first failure.
                    while (true)
                    {
						try
						{
							if (!e.MoveNext())
							{
								break;
							}

							folderPaths.Add(e.Current);
						}
						catch (System.Exception exception)
						{
							log.Error("Couldn't retrieve folder", exception);
						}
					}
                }
            }
            catch (System.Exception exception)
            {
                log.Error($"An error occurred while retrieving folders [path: {directoryPath}]", exception);
            }

            return folderPaths;
        }

        /// <summary>
        /// Same per-step enumeration as GetSubDirectories, applied to files, and it likewise
        /// returns whatever was gathered before any failure.
        /// </summary>
        private static List<string> GetSubFiles(string directoryPath)
        {
            var subFilePaths = new List<string>();
            try
            {
                using (var e = Directory.EnumerateFiles(directoryPath).GetEnumerator())
                {
                    while (true)
                    {
						try
						{
							if (!e.MoveNext())
							{
								break;
							}

							subFilePaths.Add(e.Current);
						}
						catch (System.Exception exception)
						{
							log.Error("Couldn't retrieve file", exception);
						}
					}
                }
            }
            catch (System.Exception exception)
            {
                log.Error($"An error occurred while retrieving files [path: {directoryPath}]", exception);
            }

            return subFilePaths;
        }
    }
}
