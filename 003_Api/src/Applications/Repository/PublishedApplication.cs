/*
 * Models published items (applications and folders) together with their user and group access
 * lists, a lazily built icon and a custom equality rule. PublishedApplication holds launch
 * settings and a server set. Its copy constructor copies every set into a new HashSet, so changing
 * the copy's membership leaves the source alone. Icon is resolved on first read and then cached. N
 * values 1 to 5 select fixed icon files under Product.UserDesktopFilesPath; otherwise IconPath
 * chooses between the custom icon and Path. PublishedItem stores the all-users flag as the string
 * "yes" or "no" behind the IsAllUsers property.
 */
using Api.Applications.Helpers;
using log4net;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Api.Applications.Repository
{
    internal class PublishedApplication : PublishedItem
    {
        private static readonly ILog log = LogManager.GetLogger("PublishedApplication");

        /// <summary>
        /// Defaults to 0; AppN builds a name from it, and values 1 to 5 replace the application's
        /// own icon with a built-in one.
        /// </summary>
        internal int N;
        internal string Path;
        internal string Startup;
        internal string CmdLine;
        internal string Maximized;
        internal string Minimized;
        internal string Hide;
        internal string Folder;
        internal string CustomIconPath;
        internal HashSet<string> Servers = new HashSet<string>();

        private Icon icon;

        internal PublishedApplication()
        {
            this.N = 0;
            this.Folder = string.Empty;
        }

        internal PublishedApplication(PublishedApplication publishedApplication)
        {
            this.N = publishedApplication.N;

            this.AllUsers = publishedApplication.AllUsers;
            this.Name = publishedApplication.Name;
            this.Path = publishedApplication.Path;
            this.Startup = publishedApplication.Startup;
            this.CmdLine = publishedApplication.CmdLine;
            this.Maximized = publishedApplication.Maximized;
            this.Minimized = publishedApplication.Minimized;
            this.Hide = publishedApplication.Hide;
            this.Folder = publishedApplication.Folder;
            this.CustomIconPath = publishedApplication.CustomIconPath;
            this.Users = new HashSet<string>(publishedApplication.Users);
            this.Groups = new HashSet<string>(publishedApplication.Groups);
            this.Servers = new HashSet<string>(publishedApplication.Servers);
        }

        /// <summary>
        /// For example, N = 3 gives "App3".
        /// </summary>
        internal string AppN => "App" + this.N;

        internal string IconPath
        {
            get
            {
                // Checked on every read: a custom path that is null, empty or not an existing file
                // falls back to Path, which may be an executable or a folder.
                if (string.IsNullOrEmpty(this.CustomIconPath) || !File.Exists(this.CustomIconPath))
                    return this.Path;
                return this.CustomIconPath;
            }
        }

        internal override Icon Icon
        {
            get
            {
                // Built only on the first read; later reads return the cached instance, so later
                // changes to Path, CustomIconPath or N are not reflected.
                if (icon == null)
                {
                    var iconPath = this.IconPath;
                    // Other N values, including the default 0, keep the path from IconPath.
                    switch (this.N)
                    {
                        case 1:
                            iconPath = System.IO.Path.Combine(Product.UserDesktopFilesPath, "icons\\desktop.ico");
                            break;

                        case 2:
                            iconPath = System.IO.Path.Combine(Product.UserDesktopFilesPath, "icons\\taskbar.ico");
                            break;

                        case 3:
                            iconPath = System.IO.Path.Combine(Product.UserDesktopFilesPath, "icons\\floatingpanel.ico");
                            break;

                        case 4:
                            iconPath = System.IO.Path.Combine(Product.UserDesktopFilesPath, "icons\\application_panel.ico");
                            break;

                        case 5:
                            iconPath = System.IO.Path.Combine(Product.UserDesktopFilesPath, "icons\\folder.ico");
                            break;
                    }
                    try
                    {
                        // EndsWith here is case-sensitive, so "APP.ICO" does not match and goes to
                        // ExtractAssociatedIcon.
                        if (iconPath.EndsWith(".ico"))
                        {
                            // The clone stays usable after the loaded original is disposed at the
                            // end of the using block.
                            using (var original = new Icon(iconPath))
                                icon = (Icon)original.Clone();
                        }
                        else if (iconPath.EndsWith(".png") || iconPath.EndsWith(".jpg") || iconPath.EndsWith(".jpeg")
                            || iconPath.EndsWith(".bmp") || iconPath.EndsWith(".gif"))
                        {
                            // Raster images are converted through ImageHelper at a requested size
                            // of 512 by 512.
                            icon = ImageHelper.IconFromImage(Image.FromFile(iconPath), 512, 512);
                        }
                        else
                        {
                            // Any other path, such as an executable, gets the icon that the
                            // Windows shell associates with the file.
                            icon = Icon.ExtractAssociatedIcon(iconPath);
                        }
                    }
                    catch (Exception)
                    {
                        // Any load failure lands here. The check uses IconPath, not the N-based
                        // path, so an application pointing at a directory gets the large folder
                        // icon and anything else gets default.ico.
                        if (Directory.Exists(this.IconPath))
                        {
                            icon = DefaultIcons.FolderLarge;
                        }
                        else
                        {
                            // If not available take the 70's windows app icon
                            icon = Icon.ExtractAssociatedIcon(System.IO.Path.Combine(Product.UserDesktopFilesPath,
                                "icons\\default.ico"));
                        }
                    }
                }
                return icon;
            }
        }


        public override bool Equals(PublishedItem other)
        {
            if (other != null)
            {
                if (other is PublishedApplication publishedApplication)
                {
                    // Only Name, Path, Startup and CmdLine decide equality; N, Folder, icon path,
                    // users, groups and servers are ignored, and any other PublishedItem type is
                    // never equal.
                    return publishedApplication.Name == this.Name && publishedApplication.Path == this.Path
                        && publishedApplication.Startup == this.Startup && publishedApplication.CmdLine == this.CmdLine;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Groups applications under a name; the icon is always folder_table.ico, falling back to
    /// default.ico if that cannot be loaded.
    /// </summary>
    internal class PublishedFolder : PublishedItem
    {
        internal string NewName { get; set; } = string.Empty;
        /// <summary>
        /// Holds application section names, such as those produced by AppN; the set does not hold
        /// the application objects themselves.
        /// </summary>
        internal HashSet<string> ContainedApplicationSectionNames = new HashSet<string>();

        private Icon icon;

        internal PublishedFolder()
        {
            this.ContainedApplicationSectionNames = new HashSet<string>();
        }

        internal override Icon Icon
        {
            get
            {
                if (this.icon == null)
                {
                    try
                    {
                        this.icon = Icon.ExtractAssociatedIcon(System.IO.Path.Combine(Product.UserDesktopFilesPath,
                            "icons\\folder_table.ico"));
                    }
                    catch
                    {
                        // If not available take the 70's windows app icon
                        this.icon = Icon.ExtractAssociatedIcon(System.IO.Path.Combine(Product.UserDesktopFilesPath,
                            "icons\\default.ico"));
                    }
                }
                return this.icon;
            }
        }

        public override bool Equals(PublishedItem other)
        {
            if (other != null)
            {
                if (other is PublishedFolder publishedFolder)
                {
                    // Folders compare by Name alone, so renaming through NewName does not change
                    // equality.
                    return publishedFolder.Name == this.Name;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Shared base for published applications and folders: name, access lists and an all-users
    /// flag; subclasses supply the icon and the equality rule.
    /// </summary>
    internal abstract class PublishedItem : IEquatable<PublishedItem>
    {
        internal string Name;
        /// <summary>
        /// Stored as text; use IsAllUsers to read or write it as a bool.
        /// </summary>
        internal string AllUsers = "no";
        internal HashSet<string> Users = new HashSet<string>();
        internal HashSet<string> Groups = new HashSet<string>();

        internal abstract Icon Icon { get; }

        public abstract bool Equals(PublishedItem other);

        internal bool IsAllUsers
        {
            get
            {
                // Only the exact lowercase "yes" counts; "Yes", "true" or null read as false.
                return "yes".Equals(this.AllUsers);
            }

            set
            {
                this.AllUsers = value ? "yes" : "no";
            }
        }

        protected PublishedItem()
        {
        }
    }
}
