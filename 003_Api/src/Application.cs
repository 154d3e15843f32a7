/*
 * Assignment pairs a name with an AssignmentType, and two assignments are equal when names match
 * ignoring case and types match. AssignmentExtension joins the names of one type into a semicolon
 * list. Application holds one launch entry together with its assignment list.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Api
{
    public class Assignment : IEquatable<Assignment>
    {
        private static readonly ILog log = LogManager.GetLogger("Assignment");

        internal string Name;
        internal AssignmentType Type;

        /// <summary>
        /// Names are compared after ToLowerInvariant, so user "Dom\Bob" equals user "DOM\bob" but
        /// not a group named "DOM\bob".
        /// </summary>
        public bool Equals(Assignment other)
        {
            return Name.ToLowerInvariant() == other.Name.ToLowerInvariant() && Type == other.Type;
        }

        /// <summary>
        /// Matches on name only, ignoring case and ignoring Type.
        /// </summary>
        internal static Predicate<Assignment> HasName(string name)
        {
            return delegate(Assignment assignment) { return assignment.Name.ToLowerInvariant() == name.ToLowerInvariant(); };
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public static class AssignmentExtension
    {
        /// <summary>
        /// Names of the given type are joined with ";" in list order, with no leading or trailing
        /// separator and duplicates kept. For example, user A, group G and user B give "A;B" for
        /// users. The result is "" when nothing matches.
        /// </summary>
        public static string GetValue(this List<Assignment> assignments, AssignmentType type)
        {
            string groups = "";
            foreach (Assignment assignment in assignments)
            {
                if (assignment.Type == type)
                {
                    if (groups.Length > 0)
                    {
                        groups += ";";
                    }
                    groups += assignment.Name;
                }
            }
            return groups;
        }
    }

    public class Application
    {
        public string Guid;
        public string Name;
        public string Path; //: program to launch, HTTP/HTTPS URL, UNC locator...
        public string StartupDirectory;
        public string CommandLine;
        public ProcessWindowStyle WindowStyle;
        public bool AllUsers;
        public List<Assignment> Assignments;

        public Application() { }

        /// <summary>
        /// The Assignments list reference is shared rather than copied, so editing it through
        /// either object changes both.
        /// </summary>
        public Application(Application a)
        {
            Guid = a.Guid;
            Name = a.Name;
            Path = a.Path;
            StartupDirectory = a.StartupDirectory;
            CommandLine = a.CommandLine;
            WindowStyle = a.WindowStyle;
            AllUsers = a.AllUsers;
            Assignments = a.Assignments;
        }
    }
}
