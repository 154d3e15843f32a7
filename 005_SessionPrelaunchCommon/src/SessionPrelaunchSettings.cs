/*
 * Persists the prelaunch configuration in a UTF-16 INI file under the user desktop files folder.
 * The file has a Global section holding an Enabled flag, plus one section per user or group, named
 * by its DOMAIN\name, holding Type, PrelaunchTime and AlwaysPrelaunch keys. Each static operation
 * that touches the file takes a named mutex shared across sessions, waiting up to 30 seconds. It
 * then loads a fresh instance whose constructor merges the file over defaults, reads or changes
 * the data, writes the whole file back when it makes a change, and releases the mutex. Failures
 * inside the locked section and mutex timeouts are logged rather than thrown.
 */
using IniParser;
using IniParser.Model;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace SessionPrelaunch.Common
{
    /// <summary>
    /// The one section that does not describe a member; GetMembers skips it.
    /// </summary>
    internal class SessionPrelaunchSettingsSection
    {
        internal const string Global = "Global";
    }

    /// <summary>
    /// Key names inside each section. Enabled is read only from Global, and the other three only
    /// from member sections.
    /// </summary>
    internal class SessionPrelaunchSettingsKey
    {
        internal const string Enabled = "Enabled";
        internal const string Type = "Type";
        internal const string PrelaunchTime = "PrelaunchTime";
        internal const string AlwaysPrelaunch = "AlwaysPrelaunch";
    }

    /// <summary>
    /// Each static method below creates its own instance while holding the mutex and drops it when
    /// the operation ends.
    /// </summary>
    public class SessionPrelaunchSettings
    {
        /// <summary>
        /// A named system mutex that serialises every read and write of the settings file across
        /// processes of all sessions. Every method must release it in finally.
        /// </summary>
        private const string MutexName = "Global\\73A20C98-258F-4D72-B012-2490BD42E78B";
        private const string SettingsFileName = "sessionprelaunchsettings.ini";

        static readonly ILog log = LogManager.GetLogger("SessionPrelaunchSettings");
        /// <summary>
        /// Computed once, when the class is first used, from the install path in the registry at
        /// that moment.
        /// </summary>
        static string FilePath = Path.Combine(Product.UserDesktopFilesPath, SettingsFileName);

        private FileIniDataParser parser;
        private IniData values;

	    /// <summary>
	    /// Creates the folder before any file access, so the first WriteFile does not fail on a
	    /// missing directory.
	    /// </summary>
	    static SessionPrelaunchSettings()
        {
            if (!Directory.Exists(Product.UserDesktopFilesPath))
            {
                Directory.CreateDirectory(Product.UserDesktopFilesPath);
            }
        }

        /// <summary>
        /// Starts from the defaults (Global with Enabled=no) and merges the file over them, so a
        /// missing file or a missing Enabled key still reads as disabled. Every caller here builds
        /// it while holding the mutex, so the read does not overlap a write made under that mutex.
        /// </summary>
        internal SessionPrelaunchSettings()
        {
            parser = new FileIniDataParser();
            
            values = GetDefaultData();
            if (File.Exists(FilePath))
            {
                // Read as UTF-16 to match the encoding used by each write in this class.
                IniData data = parser.ReadFile(FilePath, Encoding.Unicode);
                // Values from the file overwrite the defaults wherever both have the same key.
                values.Merge(data);
            }
        }

        /// <summary>
        /// Returns the members from each non-Global section whose Type is user or group, with the
        /// filter applied; sections of any other Type are skipped. An exception stops the scan and
        /// returns the members gathered so far. A mutex timeout returns an empty list.
        /// </summary>
        internal static List<SessionPrelaunchMember> GetMembers(GetMembersFilter filter = GetMembersFilter.None)
        {
            List<SessionPrelaunchMember> members = new List<SessionPrelaunchMember>();
            using (Mutex configMutex = new Mutex(false, MutexName))
            {
                if (configMutex.WaitOne(TimeSpan.FromSeconds(30), false))
                {
                    try
                    {
                        SessionPrelaunchSettings settings = new SessionPrelaunchSettings();
                        foreach (SectionData section in settings.values.Sections)
                        {
                            if (!section.SectionName.Equals(SessionPrelaunchSettingsSection.Global))
                            {
                                SessionPrelaunchMember member = null;
                                string name = string.Empty;
                                // A section without a Type key matches neither member type and is
                                // ignored.
                                string type = settings.values[section.SectionName][SessionPrelaunchSettingsKey.Type];
                                if (MemberType.User.Equals(type) || MemberType.Group.Equals(type))
                                {
                                    // UserOnly and GroupOnly each drop the other type, while None
                                    // and ExplodeGroups keep both. For example, under GroupOnly a
                                    // user section fails this test and is skipped.
                                    if (!MemberType.User.Equals(type) || !filter.Equals(GetMembersFilter.GroupOnly))
                                    {
                                        if (!MemberType.Group.Equals(type) || !filter.Equals(GetMembersFilter.UserOnly))
                                        {
                                            string prelaunchTime = settings.values[section.SectionName][SessionPrelaunchSettingsKey.PrelaunchTime];
                                            bool alwaysPrelaunch = false;
                                            // A missing AlwaysPrelaunch key means false, and so
                                            // does any value other than exactly "yes".
                                            if (settings.values[section.SectionName].ContainsKey(SessionPrelaunchSettingsKey.AlwaysPrelaunch))
                                            {
                                                alwaysPrelaunch = "yes".Equals(settings.values[section.SectionName][SessionPrelaunchSettingsKey.AlwaysPrelaunch]);
                                            }
                                            name = section.SectionName;

                                            // Throws when PrelaunchTime is missing or not in short
                                            // time form, which ends the whole scan through the
                                            // catch below.
                                            member = new SessionPrelaunchMember(name, type, prelaunchTime, alwaysPrelaunch);
                                            // The constructor normalises section names, so when
                                            // two sections format to the same name ("corp\Bob" and
                                            // "CORP\Bob"), only the first is kept.
                                            if (member != null && !members.Exists(m => m.DomainName.Equals(member.DomainName)))
                                            {
                                                members.Add(member);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Expansion runs while the mutex is still held, so directory lookups add
                        // to the time other processes wait.
                        if (filter.Equals(GetMembersFilter.ExplodeGroups))
                        {
                            members = ExplodeGroupMember(members);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("An error occured while retrieving prelaunch session users");
                        log.Error(ex);
                    }
                    finally
                    {
                        configMutex.ReleaseMutex();
                    }
                }
                else
                {
                    log.Error("Failed to acquire exclusive access to the prelaunch session settings file");
                }
            }
            
            return members;
        }

        /// <summary>
        /// Replaces each group entry with its member users, and each user inherits the group's time
        /// and AlwaysPrelaunch flag. A user already in the list, whether listed directly or through
        /// an earlier group, keeps its first entry. The loop walks the input list while changing a
        /// copy, so removing entries is allowed. A group whose lookup finds nobody is simply
        /// removed.
        /// </summary>
        private static List<SessionPrelaunchMember> ExplodeGroupMember(List<SessionPrelaunchMember> members)
        {
            List<SessionPrelaunchMember> explodedMembers = new List<SessionPrelaunchMember>(members);
            foreach (SessionPrelaunchMember member in members)
            {
                if(!member.IsUser)
                {
                    // Splits the stored DOMAIN\name back into its two parts for the directory
                    // lookup.
                    List<string> fullUsernames = Utils.GetUsersOfGroup(Utils.GetDomainName(member.DomainName), Utils.GetUserName(member.DomainName));
                    foreach(string fullUsername in fullUsernames)
                    {
                        // The time goes back to short time text because the constructor parses
                        // text. A returned name with no backslash is put under this machine's name
                        // in lower case, so "Alice" becomes "PC1\alice".
                        SessionPrelaunchMember memberFromGroup = new SessionPrelaunchMember(SessionPrelaunchMember.GetFormattedDomainName(fullUsername), MemberType.User, member.PrelaunchTime.ToString("t", System.Globalization.CultureInfo.InvariantCulture), member.AlwaysPrelaunch);
                        if (memberFromGroup != null && !explodedMembers.Exists(m => m.DomainName.Equals(memberFromGroup.DomainName)))
                        {
                            explodedMembers.Add(memberFromGroup);
                        }
                    }
                    explodedMembers.Remove(member);
                }
            }
            return explodedMembers;
        }

        /// <summary>
        /// True only when Global/Enabled is exactly "yes". A missing file, a timeout or any read
        /// error gives false.
        /// </summary>
        public static bool IsEnabled()
        {
            bool enabled = false;

            using (Mutex configMutex = new Mutex(false, MutexName))
            {
                if (configMutex.WaitOne(TimeSpan.FromSeconds(30), false))
                {
                    try
                    {
                        SessionPrelaunchSettings settings = new SessionPrelaunchSettings();
                        enabled = "yes".Equals(settings.values[SessionPrelaunchSettingsSection.Global][SessionPrelaunchSettingsKey.Enabled]);
                    }
                    catch (Exception ex)
                    {
                        log.Error("An error occured while checking if session prelaunch is enabled");
                        log.Error(ex);
                    }
                    finally
                    {
                        configMutex.ReleaseMutex();
                    }
                }
                else
                {
                    log.Error("Failed to acquire exclusive access to the session prelaunch settings file");
                }
            }

            return enabled;
        }

        /// <summary>
        /// Collects the distinct names of sections whose Type is group. It reads this instance's
        /// data, takes no mutex, and on an error returns the names found so far.
        /// </summary>
        private List<string> GetGroupsNames()
        {
            List<string> groupsNames = new List<string>();
            try
            {
                foreach (SectionData section in values.Sections)
                {
                    if (MemberType.Group.Equals(values[section.SectionName][SessionPrelaunchSettingsKey.Type]))
                    {
                        string groupName = section.SectionName;
                        if(!groupsNames.Exists(g => g.Equals(groupName)))
                        {
                            groupsNames.Add(groupName);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                log.Error("An error occured while retrieving session prelaunch enabled groups");
                log.Error(ex);
            }
            return groupsNames;
        }

        /// <summary>
        /// Rewrites the whole file with Enabled=yes and keeps each member section read from it.
        /// </summary>
        internal static void Enable()
        {
            using (Mutex configMutex = new Mutex(false, MutexName))
            {
                if (configMutex.WaitOne(TimeSpan.FromSeconds(30), false))
                {
                    try
                    {
                        SessionPrelaunchSettings settings = new SessionPrelaunchSettings();
                        settings.values[SessionPrelaunchSettingsSection.Global][SessionPrelaunchSettingsKey.Enabled] = "yes";
                        settings.parser.WriteFile(FilePath, settings.values, Encoding.Unicode);
                    }
                    catch (Exception ex)
                    {
                        log.Error("An error occured while enabling session prelaunch");
                        log.Error(ex);
                    }
                    finally
                    {
                        configMutex.ReleaseMutex();
                    }
                }
                else
                {
                    log.Error("Failed to acquire exclusive access to the session prelaunch settings file");
                }
            }
        }

        /// <summary>
        /// Stores only the hour and minute in invariant short form, such as 18:30; the date part of
        /// prelaunchBefore is dropped. An empty name returns before the mutex is taken.
        /// </summary>
        internal static void SetPrelaunchBefore(string domainName, DateTime prelaunchBefore)
        {
            if (string.IsNullOrEmpty(domainName))
            {
                return;
            }

            // Normalised the same way as the names written through SessionPrelaunchMember, so
            // "corp\Bob" addresses section "CORP\Bob".
            string name = SessionPrelaunchMember.GetFormattedDomainName(domainName);
            using (Mutex configMutex = new Mutex(false, MutexName))
            {
                if (configMutex.WaitOne(TimeSpan.FromSeconds(30), false))
                {
                    try
                    {
                        SessionPrelaunchSettings settings = new SessionPrelaunchSettings();
                        settings.values[name][SessionPrelaunchSettingsKey.PrelaunchTime] = prelaunchBefore.ToString("t", System.Globalization.CultureInfo.InvariantCulture);
                        settings.parser.WriteFile(FilePath, settings.values, Encoding.Unicode);
                    }
                    catch (Exception ex)
                    {
                        log.Error("An error occured while setting PrelaunchBefore for username: " + domainName);
                        log.Error(ex);
                    }
                    finally
                    {
                        configMutex.ReleaseMutex();
                    }
                }
                else
                {
                    log.Error("Failed to acquire exclusive access to the session prelaunch settings file");
                }
            }
        }

        /// <summary>
        /// Stores "yes" or "no", and GetMembers reads only "yes" as true. An empty name returns
        /// without touching the file.
        /// </summary>
        internal static void SetAlwaysPrelaunch(string domainName, bool alwaysPrelaunch)
        {
            if (string.IsNullOrEmpty(domainName))
            {
                return;
            }

            string name = SessionPrelaunchMember.GetFormattedDomainName(domainName);
            using (Mutex configMutex = new Mutex(false, MutexName))
            {
                if (configMutex.WaitOne(TimeSpan.FromSeconds(30), false))
                {
                    try
                    {
                        SessionPrelaunchSettings settings = new SessionPrelaunchSettings();
                        settings.values[name][SessionPrelaunchSettingsKey.AlwaysPrelaunch] = alwaysPrelaunch?"yes":"no";
                        settings.parser.WriteFile(FilePath, settings.values, Encoding.Unicode);
                    }
                    catch (Exception ex)
                    {
                        log.Error("An error occured while setting AlwaysPrelaunch for username: " + domainName);
                        log.Error(ex);
                    }
                    finally
                    {
                        configMutex.ReleaseMutex();
                    }
                }
                else
                {
                    log.Error("Failed to acquire exclusive access to the session prelaunch settings file");
                }
            }
        }

        /// <summary>
        /// Writes Enabled=no and leaves the member sections in place, so a later Enable brings them
        /// back into effect.
        /// </summary>
        internal static void Disable()
        {
            using (Mutex configMutex = new Mutex(false, MutexName))
            {
                if (configMutex.WaitOne(TimeSpan.FromSeconds(30), false))
                {
                    try
                    {
                        SessionPrelaunchSettings settings = new SessionPrelaunchSettings();
                        settings.values[SessionPrelaunchSettingsSection.Global][SessionPrelaunchSettingsKey.Enabled] = "no";
                        settings.parser.WriteFile(FilePath, settings.values, Encoding.Unicode);
                    }
                    catch (Exception ex)
                    {
                        log.Error("An error occured while disabling session prelaunch");
                        log.Error(ex);
                    }
                    finally
                    {
                        configMutex.ReleaseMutex();
                    }
                }
                else
                {
                    log.Error("Failed to acquire exclusive access to the session prelaunch settings file");
                }
            }
        }

        /// <summary>
        /// Sets all three keys in the section named domainName, using the name exactly as given;
        /// SessionPrelaunchMember.Save passes its already formatted DomainName. An empty name or
        /// type returns without taking the mutex.
        /// </summary>
        internal static void Add(string domainName, string type, DateTime prelaunchTime, bool alwaysPrelaunch)
        {
            if(string.IsNullOrEmpty(domainName) || string.IsNullOrEmpty(type))
            {
                return;
            }

            using (Mutex configMutex = new Mutex(false, MutexName))
            {
                if (configMutex.WaitOne(TimeSpan.FromSeconds(30), false))
                {
                    try
                    {
                        SessionPrelaunchSettings settings = new SessionPrelaunchSettings();
                        settings.values[domainName][SessionPrelaunchSettingsKey.Type] = type; 
                        // Written in invariant short time form so that the member constructor's
                        // ParseExact with "t" can read it back.
                        settings.values[domainName][SessionPrelaunchSettingsKey.PrelaunchTime] = prelaunchTime.ToString("t", System.Globalization.CultureInfo.InvariantCulture);
                        settings.values[domainName][SessionPrelaunchSettingsKey.AlwaysPrelaunch] = alwaysPrelaunch ? "yes" : "no";
                        settings.parser.WriteFile(FilePath, settings.values, Encoding.Unicode);
                    }
                    catch (Exception ex)
                    {
                        log.Error("An error occured while adding prelaunch session user: " + domainName);
                        log.Error(ex);
                    }
                    finally
                    {
                        configMutex.ReleaseMutex();
                    }
                }
                else
                {
                    log.Error("Failed to acquire exclusive access to the prelaunch session settings file");
                }
            }
        }

        /// <summary>
        /// Deletes the whole section by name. The type argument only takes part in the empty check
        /// and is not compared with the stored Type. The file is rewritten only when the section
        /// exists.
        /// </summary>
        internal static void Remove(string domainName, string type)
        {
            if (string.IsNullOrEmpty(domainName) || string.IsNullOrEmpty(type))
            {
                return;
            }

            using (Mutex configMutex = new Mutex(false, MutexName))
            {
                if (configMutex.WaitOne(TimeSpan.FromSeconds(30), false))
                {
                    try
                    {
                        SessionPrelaunchSettings settings = new SessionPrelaunchSettings();
                        if (settings.values.Sections.ContainsSection(domainName))
                        {
                            settings.values.Sections.RemoveSection(domainName);
                            settings.parser.WriteFile(FilePath, settings.values, Encoding.Unicode);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("An error occured while removing session prelaunch user: " + domainName);
                        log.Error(ex);
                    }
                    finally
                    {
                        configMutex.ReleaseMutex();
                    }
                }
                else
                {
                    log.Error("Failed to acquire exclusive access to the prelaunch session settings file");
                }
            }
        }

        /// <summary>
        /// The baseline that file contents are merged over, so the result reads as disabled when
        /// the file says nothing.
        /// </summary>
        private static IniData GetDefaultData()
        {
            IniData data = new IniData();
            data.Sections.AddSection(SessionPrelaunchSettingsSection.Global);
            data[SessionPrelaunchSettingsSection.Global].AddKey(SessionPrelaunchSettingsKey.Enabled, "no");
            return data;
        }

        /// <summary>
        /// None keeps users and groups, UserOnly and GroupOnly keep one type each, and
        /// ExplodeGroups replaces each group with its users.
        /// </summary>
        public enum GetMembersFilter
        {
            None,
            UserOnly,
            GroupOnly,
            ExplodeGroups
        }
    }
}
