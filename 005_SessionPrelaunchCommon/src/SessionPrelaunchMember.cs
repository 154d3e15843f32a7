/*
 * Models one configured prelaunch entry: a user or a group, keyed by its DOMAIN\name, with the
 * time of day it is prelaunched and whether it is always prelaunched. Instances are built from
 * values in the settings file. Save, Remove and the two setters push changes through
 * SessionPrelaunchSettings, which holds the persisted copy. GetFormattedDomainName produces the
 * canonical name that serves as the section name in that file.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SessionPrelaunch.Common
{
    /// <summary>
    /// The exact Type strings stored in the settings file; every comparison with them is
    /// case-sensitive.
    /// </summary>
    internal class MemberType
    {
        internal const string User = "user";
        internal const string Group = "group";
    }

    public class SessionPrelaunchMember
    {
        static readonly ILog log = LogManager.GetLogger("SessionPrelaunchMember");

		public string DomainName { get; private set; }
        internal string Type { get; private set; }

        internal DateTime PrelaunchTime { get; private set; }
        internal bool AlwaysPrelaunch { get; private set; }

        public bool IsUser
        {
            get
            {
               return MemberType.User.Equals(this.Type);
            }
        }

        public bool IsGroup
        {
            get
            {
               return MemberType.Group.Equals(this.Type);
            }
        }

        /// <summary>
        /// Throws ArgumentException when any string is empty. prelaunchTime must be in invariant
        /// short time form, such as "18:30", or ParseExact throws FormatException. The parsed
        /// DateTime carries the current date, so only its hour and minute matter.
        /// </summary>
        internal SessionPrelaunchMember(string domainName, string type, string prelaunchTime, bool alwaysPrelaunch)
        {
            if (string.IsNullOrEmpty(domainName))
                throw new ArgumentException("name is null or empty");
            if (string.IsNullOrEmpty(type))
                throw new ArgumentException("type is null or empty");
            if(string.IsNullOrEmpty(prelaunchTime))
                throw new ArgumentException("prelaunch time is null or empty");
            // Normalised here, so DomainName may differ from the text passed in: "corp\Bob" is
            // stored as "CORP\Bob".
            this.DomainName = GetFormattedDomainName(domainName);
            this.Type = type;
            log.Debug("Prelaunch time: " + prelaunchTime);
            this.PrelaunchTime = DateTime.ParseExact(prelaunchTime, "t", CultureInfo.InvariantCulture);
            log.Debug("Prelaunch DateTime: " + this.PrelaunchTime.ToString());
            this.AlwaysPrelaunch = alwaysPrelaunch;
        }

        public override string ToString()
        {
	        return DomainName;
        }
        
        public static List<SessionPrelaunchMember> GetAll(SessionPrelaunchSettings.GetMembersFilter filter = SessionPrelaunchSettings.GetMembersFilter.None)
        {
            return SessionPrelaunchSettings.GetMembers(filter);
        }

        internal void Save()
        {
            SessionPrelaunchSettings.Add(this.DomainName, this.Type, this.PrelaunchTime, this.AlwaysPrelaunch);
        }

        internal void Remove()
        {
            SessionPrelaunchSettings.Remove(this.DomainName, this.Type);
        }

        /// <summary>
        /// Updates this object first and then the file; a failed file write is logged by the
        /// settings code, not thrown.
        /// </summary>
        internal void SetPrelaunchBefore(DateTime prelaunchBefore)
        {
            this.PrelaunchTime = prelaunchBefore;
            SessionPrelaunchSettings.SetPrelaunchBefore(this.DomainName, this.PrelaunchTime);
        }

        internal void SetAlwaysPrelaunch(bool alwaysPrelaunch)
        {
            this.AlwaysPrelaunch = alwaysPrelaunch;
            SessionPrelaunchSettings.SetAlwaysPrelaunch(this.DomainName, alwaysPrelaunch);
        }

        public static string GetFormattedDomainName(string domainName)
	    {
		    if (string.IsNullOrEmpty(domainName))
			    throw new ArgumentException("domain name is null or empty");

		    string[] token = domainName.Split('\\');
		    if(token.Length == 2)
		    {
	            return token[0].ToUpperInvariant() + "\\" + token[1];
		    }

		    return Environment.MachineName + "\\" + domainName.ToLowerInvariant();
	    }
        /// <summary>
        /// Joins the two parts before formatting. An empty domain or "." means the local machine,
        /// so (".", "Bob") becomes "PC1\bob".
        /// </summary>
        public static string GetFormattedDomainName(string domainName, string username)
        {
            string fullname = username;
            if (!string.IsNullOrEmpty(domainName) && !".".Equals(domainName))
                fullname = domainName + "\\" + fullname;

            return GetFormattedDomainName(fullname);
        }
    }
}
