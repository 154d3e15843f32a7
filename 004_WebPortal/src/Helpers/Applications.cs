/*
 * Reads AppControl.ini from the install path and turns each section whose name starts with "App"
 * into an ApplicationAssignment that the given user may see. Sections App1 to App4 map to four
 * built-in programs, whose name, executable and working folder come from the fields and constants
 * below. Any other App section supplies its own appname, path, startup, cmdline and optional
 * customiconpath keys. A section is kept when all_users is "yes", when the user is listed in it,
 * or when the user belongs to one of its groups. The result keeps file order unless
 * Global_client_settings sets orderAppsByName to "yes".
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;

using WebPortal.Common.Settings;
using WebPortal.Common.Models;
using WebPortal.Common.Helpers;
using Product = Api.Product;
using AppControlIni = Api.AppControlIni;

namespace WebPortal.Helpers
{
    internal static class Applications
    {
        /// <summary>
        /// Display names for sections App1 to App4. DesktopAppName is internal, so other code can
        /// compare against it.
        /// </summary>
        internal static string DesktopAppName = "Microsoft Remote Desktop";
        private static string TaskbarAppName = "Remote Taskbar";
        private static string FloatingPanelAppName = "Floating Panel";
        private static string ApplicationPanelAppName = "Application Panel";

        /// <summary>
        /// Each path is appended to Product.InstallPath by plain string concatenation, which is why
        /// it starts with a backslash.
        /// </summary>
        private const string DesktopAppPath = @"\UserDesktop\files\desktop.exe";
        private const string TaskbarAppPath = @"\UserDesktop\files\taskbar.exe";
        private const string FloatingPanelAppPath = @"\UserDesktop\files\floatingpanel.exe";
        private const string ApplicationPanelAppPath = @"\UserDesktop\ApplicationPanel.exe";

        /// <summary>
        /// Working folders. App4 runs from the UserDesktop folder, while App1 to App3 run from its
        /// files subfolder.
        /// </summary>
        private const string DesktopStartupPath = @"\UserDesktop\files";
        private const string TaskbarStartupPath = @"\UserDesktop\files";
        private const string FloatingPanelStartupPath = @"\UserDesktop\files";
        private const string ApplicationPanelStartupPath = @"\UserDesktop";

        /// <summary>
        /// Icon folder handed to every assignment. When the web root is exactly \Clients\www, it is
        /// treated as relative and prefixed with the install path. For example, install path C:\P
        /// gives C:\P\Clients\www\software\html5\imgs\topmenu\. Any other web root is used as
        /// given.
        /// </summary>
        private static string IconsDirectoryPath
        {
            get
            {
                var IconsDirPath = "";

                if (Product.WebRootPath.Equals(@"\Clients\www"))
                {
                    IconsDirPath = Product.InstallPath;
                }

                IconsDirPath += Product.WebRootPath;

                IconsDirPath += @"\software\html5\imgs\topmenu\";

                return IconsDirPath;
            }
        }

        /// <summary>
        /// useApplicationFullPath is only passed through to each ApplicationAssignment. Exceptions
        /// from opening or parsing the ini file are not caught here, so they reach the caller.
        /// </summary>
        internal static List<ApplicationAssignment> GetAssignedApplications(string domainName, bool useApplicationFullPath, ILogger logger)
        {
            var assignments = new List<ApplicationAssignment>();

            string path = Path.Combine(Product.InstallPath, "UserDesktop", "files", "AppControl.ini");
            logger.LogDebug($"AppControl.ini File Path: {path}");
            AppControlIni iniFile = new AppControlIni(path);

            foreach (var section in iniFile.Data.Sections)
            {
                // Only exactly App1 to App4 get the built-in values. Any other App-prefixed name,
                // such as App10, falls to the default branch and is read from its own keys.
                if (section.SectionName.StartsWith("App"))
                {
                    string appName = "";
                    string appPath = "";
                    string startupPath = "";
                    string cmdLine = "";
                    string customIconPath = String.Empty;

                    // Extract each field from the section
                    var IsAllUsers = section.Keys["all_users"] ?? "";
                    var Users = section.Keys["users"];
                    var Groups = section.Keys["groups"];
                    var Servers = section.Keys["servers"];
                    var appGroup = section.Keys["folder"] ?? "";

                    switch (section.SectionName)
                    {
                        case "App1":
                            appName = DesktopAppName;
                            appPath = Product.InstallPath + DesktopAppPath;
                            startupPath = Product.InstallPath + DesktopStartupPath;
                            break;
                        case "App2":
                            appName = TaskbarAppName;
                            appPath = Product.InstallPath + TaskbarAppPath;
                            startupPath = Product.InstallPath + TaskbarStartupPath;
                            break;
                        case "App3":
                            appName = FloatingPanelAppName;
                            appPath = Product.InstallPath + FloatingPanelAppPath;
                            startupPath = Product.InstallPath + FloatingPanelStartupPath;
                            break;
                        case "App4":
                            appName = ApplicationPanelAppName;
                            appPath = Product.InstallPath + ApplicationPanelAppPath;
                            startupPath = Product.InstallPath + ApplicationPanelStartupPath;
                            break;
                        default:
                            appName = section.Keys["appname"];
                            appPath = section.Keys["path"];
                            startupPath = section.Keys["startup"];
                            cmdLine = section.Keys["cmdline"];
                            // customiconpath is optional and checked with ContainsKey first. If
                            // appname or path ends up empty, the section is rejected below with a
                            // warning.
                            if (section.Keys.ContainsKey("customiconpath"))
                            {
                                customIconPath = section.Keys["customiconpath"];
                            }
                            break;
                    }

                    if (!string.IsNullOrEmpty(appName) && !string.IsNullOrEmpty(appPath))
                    {
                        // Custom entries keep their section name, but the four built-ins get an
                        // empty one. Downstream, this tells built-in programs apart from
                        // configured ones.
                        string sectionName = section.SectionName;

                        // clear section name for default applications
                        if (sectionName == "App1" || sectionName == "App2" || sectionName == "App3" || sectionName == "App4")
                        {
                            sectionName = "";
                        }

                        var usersList = ApplicationAssignment.SplitUsersGroupsServersValue(Users);
                        var groupsList = ApplicationAssignment.SplitUsersGroupsServersValue(Groups);

                        // all_users must be exactly "yes"; "Yes" falls through to the per-user
                        // test. The user name is matched ignoring case under the current culture,
                        // and otherwise group membership is checked. A user who fails both is
                        // skipped silently, with no log entry.
                        if (!IsAllUsers.Equals("yes"))
                        {
                            if (!usersList.Any(u => u.Equals(domainName, StringComparison.CurrentCultureIgnoreCase)) && !WebPortal.Common.Helpers.Groups.IsMemberOfAtLeastOneGroup(domainName, groupsList, ""))
                            {
                                continue;
                            }
                        }

                        // The servers list is parsed only after the access check has passed.
                        var serversList = ApplicationAssignment.SplitUsersGroupsServersValue(Servers);

                        ApplicationAssignment assignment = new ApplicationAssignment(sectionName, appName, appPath, startupPath, cmdLine, IsAllUsers, usersList, groupsList, serversList, IconsDirectoryPath, appGroup, customIconPath, useApplicationFullPath);

                        assignments.Add(assignment);
                        logger.LogDebug($"Add Assignment with name: {assignment.ApplicationName}");
                    }
                    else
                    {
                        logger.LogWarning($"Failed to retrieve application name or path for section: {section.SectionName}");
                    }
                }
            }

            // Sorting happens only when the setting is exactly "yes". OrderBy is stable, so apps
            // with equal names keep their file order.
            if (iniFile.Data.Sections.ContainsSection("Global_client_settings") &&
                iniFile.Data["Global_client_settings"].ContainsKey("orderAppsByName") &&
                "yes".Equals(iniFile.Data["Global_client_settings"]["orderAppsByName"]))
            {
                assignments = assignments.OrderBy(x => x.ApplicationName).ToList();
            }

            logger.LogDebug($"Applications Assignments found: {assignments.Count}");

            return assignments;
        }
    }
}
