/*
 * Keeps one in-memory index of published applications and folders parsed from INI data, with
 * reverse lookups from users, groups and servers to the application sections assigned to them.
 * Reload clears every collection and rebuilds it from sections named App followed by a number.
 * Add, Update, Remove and Reorder then change both the INI data and the collections so the two
 * stay in step. The INI data is held in appControlIni and replaced by the instance that
 * AppControlIni.Modify or Clean returns. A folder exists only as a "folder" key on application
 * sections, so a folder with no applications lives only in memory, in the empty virtual folder
 * set; Reload must run before any member that reads appControlIni.
 */
using IniParser.Model;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;

namespace Api.Applications.Repository
{
    internal class PublishedItemRepository
    {
        private static readonly ILog log = LogManager.GetLogger("PublishedItemRepository");
        /// <summary>
        /// Single shared instance; the constructor is private, so every caller goes through
        /// Instance and sees the same collections.
        /// </summary>
        private static readonly PublishedItemRepository _instance = new PublishedItemRepository();
        /// <summary>
        /// Current parsed INI data; null until Reload runs, then replaced after each Modify or
        /// Clean call, so GetAppNMax, TryGetIniValue and RemoveApplicationFromIni need Reload to
        /// have run first.
        /// </summary>
        private AppControlIni appControlIni;
        
        /// <summary>
        ///  Dictionary representing published content. Key is "App<n>" if it is an application, and "Folder<foldername>" if it is a folder.
        /// </summary>
        private Dictionary<string, PublishedItem> _items = new Dictionary<string, PublishedItem>();
        /// <summary>
        /// Server name to that server's entry; keys compare case-sensitively, unlike users and
        /// groups below.
        /// </summary>
        private Dictionary<string, Server> _assignedServers = new Dictionary<string, Server>();
        /// <summary>
        /// User name to that user's entry, compared ignoring case, so names differing only in case
        /// share one entry.
        /// </summary>
        private Dictionary<string, User> _assignedUsers = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, Group> _assignedGroups = new Dictionary<string, Group>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Names of all folders that have a PublishedFolder under GetFolderKey in _items; Reload,
        /// UpdateRepository and RemoveEmptyFolder keep the two in step.
        /// </summary>
        private HashSet<string> _folderNames = new HashSet<string>();
        /// <summary>
        /// Folders with no member applications; since Reload can rebuild folders only from
        /// application sections, this set is how such folders survive Reload(true).
        /// </summary>
        private HashSet<string> _emptyVirtualFolderNames = new HashSet<string>();
        /// <summary>
        /// Section names of applications whose all_users value is exactly "yes", or that
        /// UpdateRepository last saw with IsAllUsers set.
        /// </summary>
        private HashSet<string> _allUserApplications = new HashSet<string>();
        internal IReadOnlyDictionary<string, PublishedItem> Items { get => _items; }
        internal IReadOnlyDictionary<string, Server> AssignedServers { get => _assignedServers; }
        internal IReadOnlyDictionary<string, User> AssignedUsers { get => _assignedUsers; }
        internal IReadOnlyDictionary<string, Group> AssignedGroups { get => _assignedGroups; }
        internal IReadOnlyCollection<string> FolderNames { get => _folderNames; }
        internal IReadOnlyCollection<string> EmptyVirtualFolderNames { get => _emptyVirtualFolderNames; }
        internal IReadOnlyCollection<string> AllUserApplications { get => _allUserApplications; }
        private PublishedItemRepository()
        {
        }
        public static PublishedItemRepository Instance { get { return _instance; } }

        #region helper methods
        /// <summary>
        /// Re-reads AppControl.ini and rebuilds the in-memory repository.
        /// </summary>
        internal void Reload(bool keepEmptyFolders = false)
        {
            // Every collection is emptied before parsing, so items, assignments and folders from
            // an earlier load never carry over; empty virtual folders are the one set kept when
            // keepEmptyFolders is true.
            appControlIni = new AppControlIni(false);
            _items.Clear();
            _assignedServers.Clear();
            _assignedUsers.Clear();
            _assignedGroups.Clear();
            _allUserApplications.Clear();
            _folderNames.Clear();
            if (!keepEmptyFolders)
            {
                _emptyVirtualFolderNames.Clear();
            }
            foreach (SectionData section in appControlIni.Data.Sections)
            {
                string appN = section.SectionName;
                int n;
                // Only sections named App followed by an integer are read, e.g. "App12" gives n =
                // 12, while "App" or "Apps" are skipped; a section without an appname is skipped
                // too.
                if (appN.StartsWith("App") && appN.Length > 3 && int.TryParse(appN.Substring(3), out n))
                {
                    string name = section.Keys["appname"] ?? string.Empty;
                    if (!string.IsNullOrEmpty(name))
                    {
                        string folder = section.Keys["folder"] ?? string.Empty;
                        string allUsers = section.Keys["all_users"] ?? string.Empty;
                        // Only the exact lowercase string "yes" counts as all users; "Yes" or "1"
                        // do not.
                        bool isAllUsers = "yes".Equals(allUsers);
                        string servers = section.Keys["servers"] ?? string.Empty;
                        string users = section.Keys["users"] ?? string.Empty;
                        string groups = section.Keys["groups"] ?? string.Empty;
                        // The sets start empty, so an absent or empty key yields no assignments
                        // rather than one empty name. Users and groups ignore case, so users
                        // "a;A;b" become two entries, while servers compare case-sensitively.
                        HashSet<string> serverSet = new HashSet<string>();
                        HashSet<string> userSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        HashSet<string> groupSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                        if (!string.IsNullOrEmpty(servers))
                        {
                            serverSet = new HashSet<string>(servers.Split(';'));
                        }
                        if (!string.IsNullOrEmpty(users))
                        {
                            userSet = new HashSet<string>(users.Split(';'), StringComparer.OrdinalIgnoreCase);
                        }
                        if (!string.IsNullOrEmpty(groups))
                        {
                            groupSet = new HashSet<string>(groups.Split(';'), StringComparer.OrdinalIgnoreCase);
                        }
                        // The item key is rebuilt from the parsed number, while the folder,
                        // server, user, group and all-users lists below record the raw section
                        // name appN.
                        _items.Add($"App{n}", new PublishedApplication
                        {
                            N = n,
                            Name = name,
                            Path = section.Keys["path"],
                            Startup = section.Keys["startup"],
                            CmdLine = section.Keys["cmdline"],
                            Users = userSet,
                            Groups = groupSet,
                            Servers = serverSet,
                            Maximized = section.Keys["maximized"],
                            Minimized = section.Keys["minimized"],
                            Hide = section.Keys["hide"],
                            AllUsers = allUsers,
                            Folder = folder,
                            CustomIconPath = section.Keys["customiconpath"] ?? string.Empty
                        });
                        if (!string.IsNullOrEmpty(folder))
                        {
                            // The first application naming a folder creates its PublishedFolder
                            // entry and folder name; later applications with the same folder only
                            // add their section name to it.
                            if (!_items.TryGetValue(GetFolderKey(folder), out PublishedItem item) || !(item is PublishedFolder pf))
                            {
                                pf = new PublishedFolder { Name = folder };
                                _items.Add(GetFolderKey(folder), pf);
                                _folderNames.Add(folder);
                            }
                            pf.ContainedApplicationSectionNames.Add(appN);
                        }

                        // Builds the reverse indexes: each distinct server, user and group gets
                        // one entry on first sight, and this section name is added to its set
                        // once.
                        foreach (string server in serverSet)
                        {
                            if (!_assignedServers.TryGetValue(server, out Server serverObj))
                            {
                                serverObj = new Server { Name = server };
                                _assignedServers.Add(serverObj.Name, serverObj);
                            }
                            if (!serverObj.AssociatedApplicationNames.Contains(appN))
                            {
                                serverObj.AssociatedApplicationNames.Add(appN);
                            }
                        }

                        foreach (string user in userSet)
                        {
                            if (!_assignedUsers.TryGetValue(user, out User userObj))
                            {
                                userObj = new User { Name = user };
                                _assignedUsers.Add(userObj.Name, userObj);
                            }
                            if (!userObj.AssociatedApplicationNames.Contains(appN))
                            {
                                userObj.AssociatedApplicationNames.Add(appN);
                            }
                        }

                        foreach (string group in groupSet)
                        {
                            if (!_assignedGroups.TryGetValue(group, out Group groupObj))
                            {
                                groupObj = new Group { Name = group };
                                _assignedGroups.Add(groupObj.Name, groupObj);
                            }
                            if (!groupObj.AssociatedApplicationNames.Contains(appN))
                            {
                                groupObj.AssociatedApplicationNames.Add(appN);
                            }
                        }
                        if (isAllUsers && !_allUserApplications.Contains(appN))
                        {
                            _allUserApplications.Add(appN);
                        }
                    }
                }
            }
            // Empty folders kept from before the clear have no application section to be rebuilt
            // from, so they are re-added here as empty PublishedFolder entries unless the parse
            // already created them.
            if (keepEmptyFolders)
            {
                foreach (string folder in _emptyVirtualFolderNames)
                {
                    string key = GetFolderKey(folder);
                    if (!_items.ContainsKey(key))
                    {
                        _items.Add(key, new PublishedFolder { Name = folder });
                    }
                    if (!_folderNames.Contains(folder))
                    {
                        _folderNames.Add(folder);
                    }
                }
            }
        }

        /// <summary>
        /// Generate dictionary key of the folder.
        /// </summary>
        /// <param name="folderName"></param>
        /// <returns></returns>
        internal static string GetFolderKey(string folderName)
        {
            // The prefix keeps folder keys apart from application keys, e.g. folder "Tools" is
            // stored under "FolderTools" next to "App7".
            return "Folder" + folderName;
        }

        /// <summary>
        /// Returns list of PublishedItems of all contents for root. Contents in folders will be returned according to the passed folderName.
        /// </summary>
        /// <param name="folderName"></param>
        /// <returns></returns>
        internal Dictionary<string, PublishedItem> GetAll(string folderName)
        {
            // With no folder name this is the root view: applications without a folder are keyed
            // by their AppN, every folder is keyed by its plain name, and applications inside
            // folders are left out.
            Dictionary<string, PublishedItem> contents = new Dictionary<string, PublishedItem>();
            if (string.IsNullOrEmpty(folderName))
            {
                foreach (PublishedItem item in _items.Values)
                {
                    if (item is PublishedApplication app)
                    {
                        if (string.IsNullOrEmpty(app.Folder))
                        {
                            contents.Add(app.AppN, app);
                        }
                    }
                    else if (item is PublishedFolder pfolder)
                    {
                        contents.Add(pfolder.Name, pfolder);
                    }
                }
            }
            else
            {
                // Inside a folder the first entry is the virtual "Parent" item, followed by the
                // folder's applications looked up by section name; an unknown folder name yields
                // only the Parent entry.
                contents.Add("Parent", new PublishedVirtualParentFolder());
                if (FolderNames.Contains(folderName) && _items.TryGetValue(GetFolderKey(folderName), out PublishedItem item)
                    && item is PublishedFolder folder)
                {
                    foreach (string appSection in folder.ContainedApplicationSectionNames)
                    {
                        contents.Add(appSection, _items[appSection]);
                    }
                }
                else
                {
                    return contents;//empty content
                }
            }
            return contents;
        }

        internal List<PublishedItem> GetAllAssignedTo(Assignment assignment)
        {
            List<PublishedItem> items = new List<PublishedItem>();
            // An empty name, an unknown name or an unhandled assignment type all give an empty
            // list; otherwise the entry's section names are resolved to items through _items.
            if (string.IsNullOrEmpty(assignment.Name))
            {
                return items;
            }
            switch (assignment.Type)
            {
                case AssignmentType.User:
                    if (!_assignedUsers.TryGetValue(assignment.Name, out User user))
                    {
                        return items;
                    }
                    foreach (string contentKey in user.AssociatedApplicationNames)
                    {
                        items.Add(_items[contentKey]);
                    }
                    break;
                case AssignmentType.Group:
                    if (!_assignedGroups.TryGetValue(assignment.Name, out Group group))
                    {
                        return items;
                    }
                    foreach (string contentKey in group.AssociatedApplicationNames)
                    {
                        items.Add(_items[contentKey]);
                    }
                    break;
                case AssignmentType.Server:
                    if (!_assignedServers.TryGetValue(assignment.Name, out Server server))
                    {
                        return items;
                    }
                    foreach (string contentKey in server.AssociatedApplicationNames)
                    {
                        items.Add(_items[contentKey]);
                    }
                    break;
                default:
                    break;
            }
            return items;
        }

        internal List<Assignment> GetAssignmentsOfFolder(string folderName) 
        {
            return null;
        }
        #endregion


        internal void Add(PublishedApplication application)
        {
            // Order matters: AddNewApplicationToIni sets application.N, which AppN depends on,
            // before the item is keyed into _items and UpdateRepository links it to existing users
            // and groups, its servers and its folder. Instance is this same object.
            AddNewApplicationToIni(application);
            Instance._items.Add(application.AppN, application);
            UpdateRepository(application);
        }

        internal void GenerateFullApplicationToIniData(PublishedApplication application)
        {
            // The section is numbered one past the current highest, e.g. App6 to App9 present
            // gives App10. Because the section goes straight into appControlIni.Data, a second
            // call before WriteIni gets App11. Unlike Add, this leaves _items and the indexes
            // untouched and copies all_users as given.
            application.N = GetAppNMax() + 1;
            string newSectionName = application.AppN;
            appControlIni.Data.Sections.AddSection(newSectionName);
            appControlIni.Data[newSectionName].AddKey("appname", application.Name);
            appControlIni.Data[newSectionName].AddKey("path", application.Path);
            appControlIni.Data[newSectionName].AddKey("startup", application.Startup);
            appControlIni.Data[newSectionName].AddKey("cmdline", application.CmdLine);
            appControlIni.Data[newSectionName].AddKey("groups", string.Join(";", application.Groups));
            appControlIni.Data[newSectionName].AddKey("users", string.Join(";", application.Users));
            appControlIni.Data[newSectionName].AddKey("maximized", application.Maximized);
            appControlIni.Data[newSectionName].AddKey("minimized", application.Minimized);
            appControlIni.Data[newSectionName].AddKey("hide", application.Hide);
            appControlIni.Data[newSectionName].AddKey("all_users", application.AllUsers);
            appControlIni.Data[newSectionName].AddKey("folder", application.Folder);
            appControlIni.Data[newSectionName].AddKey("customiconpath", application.CustomIconPath);
            appControlIni.Data[newSectionName].AddKey("servers", string.Join(";", application.Servers));
        }
        /// <summary>
        /// Writes the held appControlIni, including sections added by
        /// GenerateFullApplicationToIniData and values set by TrySetIniValue with write false.
        /// </summary>
        internal void WriteIni()
        {
            appControlIni.Write();
        }
        

        /// <summary>
        /// Add new <see cref="PublishedApplication"/> to AppControl.ini
        /// </summary>
        /// <param name="application"></param>
        private void AddNewApplicationToIni(PublishedApplication application)
        {
            // N is set before the Modify call, so the caller's application object carries its new
            // number and AppN afterwards.
            application.N = GetAppNMax() + 1;
            string newSectionName = application.AppN;
            appControlIni = AppControlIni.Modify((IniData data) =>
            {
                data.Sections.AddSection(newSectionName);
                data[newSectionName].AddKey("appname", application.Name);
                data[newSectionName].AddKey("path", application.Path);
                data[newSectionName].AddKey("startup", application.Startup);
                data[newSectionName].AddKey("cmdline", application.CmdLine);
                data[newSectionName].AddKey("groups", string.Join(";", application.Groups));
                data[newSectionName].AddKey("users", string.Join(";", application.Users));
                data[newSectionName].AddKey("maximized", application.Maximized);
                data[newSectionName].AddKey("minimized", application.Minimized);
                data[newSectionName].AddKey("hide", application.Hide);
                // all_users is stored as yes or no from IsAllUsers, the form Reload recognises.
                data[newSectionName].AddKey("all_users", application.IsAllUsers ? "yes" : "no");
                data[newSectionName].AddKey("folder", application.Folder);
                data[newSectionName].AddKey("customiconpath", application.CustomIconPath);
                data[newSectionName].AddKey("servers", string.Join(";", application.Servers));

                // When the application sits in a folder and the folder's assignment list is not
                // null, its group and user values replace those written above.
                if (!string.IsNullOrEmpty(application.Folder))
                {
                    List<Assignment> assignments = GetAssignmentsOfFolder(application.Folder);
                    if (assignments != null)
                    {
                        data[newSectionName]["groups"] = assignments.GetValue(AssignmentType.Group);
                        data[newSectionName]["users"] = assignments.GetValue(AssignmentType.User);
                    }
                }
            });
        }

        /// <summary>
        /// Updates AppControl.ini and in-memory repository with the 
        /// new contents given by <paramref name="item"/>.
        /// </summary>
        /// <param name="item"></param>
        internal void Update(PublishedItem item)
        {
            // INI first, then memory; for a renamed folder UpdateIni writes the old name into each
            // member section, and UpdateRepository then rewrites each with NewName.
            UpdateIni(item);
            UpdateRepository(item);
        }
        private void UpdateIni(PublishedItem item)
        {
            // Users and groups pass through AppControlIni.NormalizeDomainCase and are joined with
            // semicolons, the separator Reload splits on.
            string users = string.Join(";", item.Users.Select(AppControlIni.NormalizeDomainCase));
            string groups = string.Join(";", item.Groups.Select(AppControlIni.NormalizeDomainCase));
            if (item is PublishedApplication application)
            {
                string servers = string.Join(";", application.Servers);
                string sectionName = "App" + application.N;
                string allUsers = application.AllUsers;
                // Every key of section App<N> is overwritten from the object, using values
                // captured before the lambda.
                appControlIni = AppControlIni.Modify((IniData data) =>
                {
                    data[sectionName]["appname"] = application.Name;
                    data[sectionName]["path"] = application.Path;
                    data[sectionName]["startup"] = application.Startup;
                    data[sectionName]["cmdline"] = application.CmdLine;
                    data[sectionName]["maximized"] = application.Maximized;
                    data[sectionName]["minimized"] = application.Minimized;
                    data[sectionName]["hide"] = application.Hide;
                    // folder shall be changed when one wants to move application to another folder
                    data[sectionName]["folder"] = application.Folder;
                    data[sectionName]["customiconpath"] = application.CustomIconPath;
                    data[sectionName]["groups"] = groups;
                    data[sectionName]["users"] = users;
                    data[sectionName]["servers"] = servers;
                    data[sectionName]["all_users"] = allUsers;
                });
            }
            else if (item is PublishedFolder folder)
            {
                // A folder has no section of its own: its users, groups, all_users and name are
                // pushed into every application section it contains, so all members end up with
                // the folder's assignments.
                appControlIni = AppControlIni.Modify((IniData data) =>
                {
                    foreach (string section in folder.ContainedApplicationSectionNames)
                    {
                        data[section]["groups"] = groups;
                        data[section]["users"] = users;
                        data[section]["all_users"] = folder.AllUsers;
                        data[section]["folder"] = folder.Name;
                    }
                });
            }
        }
        private void UpdateRepository(PublishedItem item)
        {
            if (item is PublishedFolder folder)//for when folder name is changed, assignment is changed or is removed
            {
                if (!string.IsNullOrEmpty(folder.NewName)) //name changed
                {
                    // A rename is refused, with only a log entry, when the target name already
                    // exists as a folder name or key; nothing changes in that case.
                    if (_folderNames.Contains(folder.NewName) || _items.TryGetValue(GetFolderKey(folder.NewName), out _))
                    {
                        log.Error($"Cannot update folder {folder.Name} since {folder.NewName} already exists");
                        return;
                    }
                    // Each member application is moved to the new name in memory and in the INI
                    // before the folder entry is swapped, so no application still points at the
                    // old name.
                    foreach (string sectionname in folder.ContainedApplicationSectionNames)
                    {
                        if (_items.TryGetValue(sectionname, out PublishedItem app))
                        {
                            if (app is PublishedApplication sapp)
                            {
                                sapp.Folder = folder.NewName;
                                UpdateIni(sapp);
                            }
                        }
                    }
                    // The new entry gets a copy of the member set rather than sharing it; the old
                    // key and name are then dropped, and a folder that was in the empty set stays
                    // there under its new name.
                    _items.Add(GetFolderKey(folder.NewName), new PublishedFolder { Name = folder.NewName, ContainedApplicationSectionNames = new HashSet<string>(folder.ContainedApplicationSectionNames) });
                    _folderNames.Add(folder.NewName);
                    _items.Remove(GetFolderKey(folder.Name));
                    _folderNames.Remove(folder.Name);
                    if (_emptyVirtualFolderNames.Contains(folder.Name))
                    {
                        _emptyVirtualFolderNames.Remove(folder.Name);
                        _emptyVirtualFolderNames.Add(folder.NewName);
                    }
                }
                else if (_folderNames.Contains(folder.Name))//same name, but contents may have changed
                {
                    // Reconciles every application with the folder's member list: listed ones get
                    // this folder, and ones that claimed it but are no longer listed get no
                    // folder. Every application, changed or not, is written back through
                    // UpdateIni.
                    foreach (PublishedItem innerItem in _items.Values)
                    {
                        if (innerItem is PublishedApplication innerApplication)
                        {
                            if (folder.ContainedApplicationSectionNames.Contains(innerApplication.AppN) && !folder.Name.Equals(innerApplication.Folder))
                            {
                                innerApplication.Folder = folder.Name;
                            }
                            if (!folder.ContainedApplicationSectionNames.Contains(innerApplication.AppN) && folder.Name.Equals(innerApplication.Folder))
                            {
                                innerApplication.Folder = string.Empty;
                            }
                            UpdateIni(innerApplication);
                        }
                    }
                    // Emptiness follows the member count, e.g. a folder whose last application was
                    // removed joins the empty set.
                    if (folder.ContainedApplicationSectionNames.Count > 0)
                    {
                        _emptyVirtualFolderNames.Remove(folder.Name);
                    }
                    else
                    {
                        _emptyVirtualFolderNames.Add(folder.Name);
                    }
                }
                else //if not added to Repository yet 
                {
                    // A folder not yet known is registered as an empty virtual folder under its
                    // name and key; a folder with an empty name is ignored.
                    if (!string.IsNullOrEmpty(folder.Name))
                    {
                        _emptyVirtualFolderNames.Add(folder.Name);
                        _folderNames.Add(folder.Name);
                        _items.Add(GetFolderKey(folder.Name), folder);
                    }
                }
            }
            if (item is PublishedApplication application)
            {
                // All-users membership follows IsAllUsers on every update, so clearing the flag
                // removes the section from the set.
                if (application.IsAllUsers)
                {
                    _allUserApplications.Add(application.AppN);
                }
                else
                {
                    _allUserApplications.Remove(application.AppN);
                }
                //remove each item's prior assignments
                foreach (User user in _assignedUsers.Values)
                {
                    if (user.AssociatedApplicationNames.Contains(application.AppN) && !application.Users.Contains(user.Name))
                    {
                        user.AssociatedApplicationNames.Remove(application.AppN);
                    }
                    if (!user.AssociatedApplicationNames.Contains(application.AppN) && application.Users.Contains(user.Name))
                    {
                        user.AssociatedApplicationNames.Add(application.AppN);
                    }
                }
                foreach (Group group in _assignedGroups.Values)
                {
                    if (group.AssociatedApplicationNames.Contains(application.AppN) && !application.Groups.Contains(group.Name))
                    {
                        group.AssociatedApplicationNames.Remove(application.AppN);
                    }
                    if (!group.AssociatedApplicationNames.Contains(application.AppN) && application.Groups.Contains(group.Name))
                    {
                        group.AssociatedApplicationNames.Add(application.AppN);
                    }
                }
                foreach (Server server in _assignedServers.Values)
                {
                    if (server.AssociatedApplicationNames.Contains(application.AppN) && !application.Servers.Contains(server.Name))
                    {
                        server.AssociatedApplicationNames.Remove(application.AppN);
                    }
                    if (!server.AssociatedApplicationNames.Contains(application.AppN) && application.Servers.Contains(server.Name))
                    {
                        server.AssociatedApplicationNames.Add(application.AppN);
                    }
                }
                // Unlike users and groups, a listed server with no entry is created here with this
                // application as its only member.
                foreach (string server in application.Servers)
                {
                    if (!_assignedServers.ContainsKey(server))
                    {
                        _assignedServers.Add(server, new Server { Name = server, AssociatedApplicationNames = new HashSet<string>() { application.AppN } });
                    }
                }
                //check and update or unassociate from _items the application's current folder
                foreach (string folderName in _folderNames)
                {
                    // Membership of every known folder is recomputed: the application leaves any
                    // folder whose name differs from its Folder, compared case-sensitively, joins
                    // the one that matches, and each folder's emptiness is refreshed.
                    if (_items.TryGetValue(GetFolderKey(folderName), out PublishedItem folderItem))
                    {
                        if (folderItem is PublishedFolder fol)
                        {
                            if (fol.ContainedApplicationSectionNames.Contains(application.AppN) && !fol.Name.Equals(application.Folder))
                            {
                                fol.ContainedApplicationSectionNames.Remove(application.AppN);
                            }
                            if (!fol.ContainedApplicationSectionNames.Contains(application.AppN) && fol.Name.Equals(application.Folder))
                            {
                                fol.ContainedApplicationSectionNames.Add(application.AppN);
                            }
                            if (fol.ContainedApplicationSectionNames.Count > 0)
                            {
                                _emptyVirtualFolderNames.Remove(folderName);
                            }
                            else
                            {
                                _emptyVirtualFolderNames.Add(folderName);
                            }
                        }
                    }
                }
                // If the application names a folder that does not exist yet, that folder is
                // created with the application as its sole member; an empty Folder leaves it at
                // root.
                if (!string.IsNullOrEmpty(application.Folder) && !_folderNames.Contains(application.Folder))
                {
                    _folderNames.Add(application.Folder);
                    _items.Add(GetFolderKey(application.Folder), new PublishedFolder { Name = application.Folder, ContainedApplicationSectionNames = new HashSet<string> { application.AppN } });
                }
            }
        }
        /// <summary>
        /// Removes an application from the AppControl.ini file.
        /// Its repository counterpart is also removed.
        /// </summary>
        /// <param name="appN"></param>
        internal void Remove(string appN, bool cleanReorderIniAfter = true, bool reloadRepository = true)
        {
            // Without a reload the removed application stays in _items and the indexes, so a
            // caller removing several can pass false and reload once. Reload runs with
            // keepEmptyFolders false, which drops empty virtual folders.
            RemoveApplicationFromIni(appN, cleanReorderIniAfter);
            if (reloadRepository)
            {
                Reload();
            }
        }

        /// <summary>
        /// Remove an empty folder in both Repository and in-memory Ini. If folder is still in use, do nothing.
        /// </summary>
        /// <param name="folderName"></param>
        internal void RemoveEmptyFolder(string folderName)
        {
            // Does nothing unless the name is a known folder whose entry is a PublishedFolder with
            // no members. Only the repository collections change; appControlIni is not touched.
            string key = GetFolderKey(folderName);
            if (!_folderNames.Contains(folderName) || !_items.TryGetValue(key, out PublishedItem virtualFolder) || !(virtualFolder is PublishedFolder vfolder) || vfolder.ContainedApplicationSectionNames.Count > 0)
            {
                return;
            }
            _folderNames.Remove(folderName);
            _items.Remove(key);
            _emptyVirtualFolderNames.Remove(folderName);
            
        }
        private void RemoveApplicationFromIni(string appN, bool cleanReorderAfter = true)
        {
            // A section name not present in the data makes this a no-op, and Clean is skipped as
            // well.
            if (appControlIni.Data.Sections.ContainsSection(appN))
            {
                appControlIni = AppControlIni.Modify((IniData data) =>
                {
                    data.Sections.RemoveSection(appN);
                });

                // Clean runs after the removal unless the caller defers it, and its returned
                // instance becomes the held one.
                if (cleanReorderAfter)
                {
                    appControlIni = AppControlIni.Clean();
                }
            }
        }

        internal int GetAppNMax()
        {
            // Returns the largest number after App among section names, but never less than 5:
            // App3 and App12 give 12, while only App2 gives 5, so the next new application is
            // App6. A bare "App" leaves an empty suffix that fails to parse.
            int n = 5;
            foreach (SectionData section in appControlIni.Data.Sections)
            {
                if (section.SectionName.StartsWith("App") && int.TryParse(section.SectionName.Substring(3, section.SectionName.Length - 3), out int appNumber))
                {
                    if (appNumber > n)
                    {
                        n = appNumber;
                    }
                }
            }
            return n;
        }

        #region helper methods
        internal bool TryGetIniValue(string sectionName, string keyName, out string keyValue)
        {
            // Any exception from the lookup is logged and reported as false, with keyValue left as
            // the empty string.
            bool isSuccess = true;
            keyValue = string.Empty;
            try
            {
                keyValue = this.appControlIni.Data[sectionName][keyName];
            }
            catch (Exception ex)
            {
                log.Error($"An error occurred while trying to get AppControl value [section ${sectionName}, key: {keyName}]", ex);
                isSuccess = false;
            }
            return isSuccess;
        }

        internal bool TrySetIniValue(string sectionName, string keyName, string keyValue, bool write = true)
        {
            bool isSuccess = true;
            try
            {
                appControlIni.Data[sectionName][keyName] = keyValue;
                // With write false the change stays only in appControlIni.Data until WriteIni or a
                // later write; a failure in either step is logged and returns false.
                if (write)
                {
                    appControlIni.Write();
                }
            }
            catch (Exception ex)
            {
                log.Error($"An error occurred while trying to set AppControl value [section ${sectionName}, key: {keyName}, value: {keyValue}]", ex);
                isSuccess = false;
            }
            return isSuccess;
        }

        #endregion

        internal void AddUser(string name)
        {
            // Empty names and names already present, ignoring case, are ignored. Registering a
            // user with no applications lets a later UpdateRepository link applications to it.
            if (string.IsNullOrEmpty(name) || _assignedUsers.ContainsKey(name))
            {
                return;
            }
            _assignedUsers.Add(name, new User(){Name = name});
        }

        internal void AddGroup(string name)
        {
            // Same rules as AddUser, applied to groups.
            if (string.IsNullOrEmpty(name) || _assignedGroups.ContainsKey(name))
            {
                return;
            }
            _assignedGroups.Add(name, new Group() { Name = name });
        }

        /// <summary>
        /// Reorders given the references.
        /// </summary>
        /// <param name="objectsToReorder"></param>
        /// <param name="referenceObject"></param>
        /// <param name="direction"> expected to be nonegative, but if otherwise, direction should be set to -1 to work</param>
        internal void Reorder(List<SectionObject> objectsToReorder, SectionObject referenceObject, int direction)
        {
            List<string> objectsToReorderSectionNames = new List<string>();
            int anchorIndex = 0;
            // The anchor is the reference's section number: an application named App7 gives 7, and
            // a malformed name ends the reorder.
            if (SectionObjectType.Application.Equals(referenceObject.Type))
            {
                if (!referenceObject.Name.StartsWith("App") || referenceObject.Name.Length <= 3 || !int.TryParse(referenceObject.Name.Substring(3), out anchorIndex))
                {
                    return;
                }
            }
            else if (SectionObjectType.Folder.Equals(referenceObject.Type))
            {
                if(!_items.TryGetValue(GetFolderKey(referenceObject.Name), out PublishedItem item) || !(item is PublishedFolder folder))
                {
                    return;
                }
                // For a folder reference, member names are parsed after the App prefix, and the
                // anchor is the last number the member set yields when direction is zero or above,
                // otherwise the first.
                IEnumerable<int> contained = folder.ContainedApplicationSectionNames.Select(appN => int.Parse(appN.Substring(3)));
                if (direction >= 0)
                {
                    anchorIndex = contained.Last();
                }
                else
                {
                    anchorIndex = contained.First();
                }
            }
            else
            {
                log.Error($"Cannot reorder items from this reference object {referenceObject}");
                return;
            }
            //populate index list
            foreach (SectionObject obj in objectsToReorder)
            {
                // An application is moved by name; a folder contributes all its member sections
                // sorted as strings, so App10 comes before App9. Unknown folders and other types
                // contribute nothing.
                if (SectionObjectType.Application.Equals(obj.Type))
                {
                    objectsToReorderSectionNames.Add(obj.Name);
                }
                else if(SectionObjectType.Folder.Equals(obj.Type) && _items.TryGetValue(GetFolderKey(obj.Name), out PublishedItem item) && item is PublishedFolder folder)
                {
                    IEnumerable<string> contained = folder.ContainedApplicationSectionNames.OrderBy(appN => appN);
                    objectsToReorderSectionNames.AddRange(contained);
                }
            }
            // Nothing happens when there is nothing to move or the anchor is 0, e.g. a reference
            // named App0.
            if (objectsToReorderSectionNames.Count == 0 || anchorIndex == 0)
            {
                return;
            }
            // After the static reorder the data is cleaned, and the returned instance becomes
            // appControlIni.
            AppControlIni.Reorder(objectsToReorderSectionNames, anchorIndex, direction);
            appControlIni = AppControlIni.Clean();
        }
    }

    /// <summary>
    /// Names an application section or a folder, by name and type, as input to Reorder.
    /// </summary>
    public class SectionObject
    {
        public string Name;
        public SectionObjectType Type;
        /// <summary>
        /// Two section objects are equal when both name and type match; the hash combines the same
        /// two fields, so equal objects hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is SectionObject other && Name == other.Name && Type == other.Type;
        }

        public override int GetHashCode()
        {
            var hashCode = -243844509;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            return hashCode;
        }
        /// <summary>
        /// Used in the Reorder error log, e.g. [Type: Folder, Name: Tools].
        /// </summary>
        public override string ToString()
        {
            return $"[Type: {Enum.GetName(typeof(SectionObjectType),Type)}, Name: {Name}]";
        }
    }
}
