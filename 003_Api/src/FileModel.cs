namespace Api
{
    /// <summary>
    /// A file of a directory listing, with its icon as Base64 ICO data or the SHA-256 of that data.
    /// </summary>
    public class FileModel : FolderFileModel
    {
        public string WorkingDirectory { get; set; }
        public long Size { get; set; }
        public string Extension { get; set; }
        public string Description { get; set; }
        public string Base64IconData { get; set; }
        public string Sha256IconData { get; set; }

        public FileModel() { }

        public FileModel(FileModel file)
        {
            Name = file.Name;
            LastWriteTimeUtc = file.LastWriteTimeUtc;
            WorkingDirectory = file.WorkingDirectory;
            Size = file.Size;
            Extension = file.Extension;
            Description = file.Description;
            Base64IconData = file.Base64IconData;
            Sha256IconData = file.Sha256IconData;
        }
    }

    public class FolderModel : FolderFileModel
    {
        public bool ContainsFolder { get; set; }
    }
}
