namespace WebPortal.Common.Models
{
    /// <summary>A published application of AppControl.ini as assigned to users, groups and servers.</summary>
    public class ApplicationAssignment
    {
        public string SectionName { get; set; }
        public string ApplicationName { get; set; }
        public string ApplicationPath { get; set; }
        public string ApplicationStartup { get; set; }
        public string ApplicationCmdline { get; set; }
        public string IsAllUsers { get; set; }
        public List<string> AssignedUsers { get; set; } = new List<string>();
        public List<string> AssignedGroups { get; set; } = new List<string>();
        public List<string> AssignedServers { get; set; } = new List<string>();
        public string ApplicationFolder { get; set; }
        public string CustomIconPath { get; set; }
        /// <summary>The icon shown for the application: the custom icon, else the icon of its executable in the icons folder (IconExtractor.Extract).</summary>
        public string IconPath { get; set; }

        public ApplicationAssignment() { }

        public ApplicationAssignment(string sectionName, string applicationName, string applicationPath, string applicationStartup, string applicationCmdline,
            string isAllUsers, List<string> users, List<string> groups, List<string> servers, string iconsDirectoryPath, string applicationFolder,
            string customIconPath, bool useApplicationFullPath)
        {
            SectionName = sectionName;
            ApplicationName = applicationName;
            ApplicationPath = useApplicationFullPath ? applicationPath : Path.GetFileName(applicationPath);
            ApplicationStartup = applicationStartup;
            ApplicationCmdline = applicationCmdline;
            IsAllUsers = isAllUsers;
            AssignedUsers = users;
            AssignedGroups = groups;
            AssignedServers = servers;
            ApplicationFolder = applicationFolder;
            CustomIconPath = customIconPath;
            IconPath = !string.IsNullOrEmpty(customIconPath) ? customIconPath : Path.Combine(iconsDirectoryPath, Path.GetFileNameWithoutExtension(applicationPath) + ".ico");
        }

        /// <summary>The ';'-separated names of a users, groups or servers key; none for a missing key.</summary>
        public static List<string> SplitUsersGroupsServersValue(string value)
        {
            return (value ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        }
    }
}
