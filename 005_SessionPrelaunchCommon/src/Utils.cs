/*
 * Holds helpers shared by the settings and credential code: registry access with defaults,
 * splitting DOMAIN\name strings, listing a group's users through the local machine or domain
 * directory, and time-of-day arithmetic for scheduling prelaunch. The time helpers use only hour
 * and minute (plus the current second in one case) and wrap past midnight, so a stored time
 * applies every day whatever date it carries.
 */
using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Security.Principal;

namespace SessionPrelaunch.Common
{
    internal static class Utils
    {
        static readonly ILog log = LogManager.GetLogger("Utils");

        /// <summary>
        /// Registry.GetValue returns the default when the value is missing and null when the key
        /// itself is missing, and both cases end as defaultValue.
        /// </summary>
        internal static object RegRead(string keyName, string valueName, object defaultValue)
        {
            object result = Registry.GetValue(keyName, valueName, defaultValue);
            if (result == null)
                result = defaultValue;

            return result;
        }

        internal static void RegWrite(string keyName, string valueName, object value, RegistryValueKind valueKind)
        {
            Registry.SetValue(keyName, valueName, value, valueKind);
        }

        /// <summary>
        /// Any failure, including a missing value, is swallowed, so the caller cannot tell whether
        /// anything was deleted.
        /// </summary>
        internal static void RegDelete(RegistryKey key, string keyPath, string valueName)
        {
            try
            {
                using (RegistryKey k = key.OpenSubKey(keyPath, true))
                {
                    if (k != null)
                        k.DeleteValue(valueName);
                }
            }
            catch
            {
            }
        }

		/// <summary>
		/// Returns the text before the first backslash, or an empty string when there is none:
		/// "CORP\bob" gives "CORP", and "bob" gives "".
		/// </summary>
		internal static string GetDomainName(string fullUsername)
	    {
		    if(fullUsername.Contains('\\'))
		    {
			    string[] token = fullUsername.Split('\\');
			    if (token != null && token.Length > 1)
			    {
				    return token[0];
			    }
		    }

		    return "";
	    }
		
	    /// <summary>
	    /// Returns the second segment: "CORP\bob" gives "bob", and "a\b\c" gives "b". Without a
	    /// backslash the input comes back whole.
	    /// </summary>
	    internal static string GetUserName(string fullUsername)
		{
		    if(fullUsername.Contains('\\'))
		    {
			    string[] token = fullUsername.Split('\\');
			    if (token != null && token.Length > 1)
			    {
				    return token[1];
			    }
		    }
		    return fullUsername;
	    }

        /// <summary>
        /// Lists the Name of each direct member of the group that is a user. An empty domain or
        /// this machine's name searches the local account store, and any other domain searches that
        /// domain. Any failure, including an unknown group, returns the names found so far,
        /// possibly none.
        /// </summary>
        internal static List<string> GetUsersOfGroup(string domain, string groupname)
        {
            log.Debug("Getting users of group " + domain + "\\" + groupname);
            List<string> users = new List<string>();

            if (string.IsNullOrEmpty(domain))
                domain = Environment.MachineName;

            try
            {
                // The machine-name comparison ignores case, so "pc1" and "PC1" both select the
                // local store.
                using (PrincipalContext ctx = new PrincipalContext(Environment.MachineName.Equals(domain, StringComparison.OrdinalIgnoreCase) ? ContextType.Machine : ContextType.Domain, domain))
                {
                    // An unsaved principal with only its name set, used as a query by example;
                    // FindOne then returns the stored group that matches it.
                    GroupPrincipal groupObject = new GroupPrincipal(ctx, groupname);
                    try
                    {
                        using (PrincipalSearcher searcher = new PrincipalSearcher(groupObject))
                        {
                            groupObject = searcher.FindOne() as GroupPrincipal;
                            if (groupObject == null)
                            {
                                log.Debug("Cannot find group " + domain + "\\" + groupname);
                                return users;
                            }
                            
                            foreach (Principal p in groupObject.GetMembers())
                            {
                                UserPrincipal up = p as UserPrincipal;
                                if(up != null && !string.IsNullOrEmpty(up.Name))
                                {
                                    users.Add(up.Name);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("An error occured while retrieving users of group " + domain + "\\" + groupname);
                        log.Error(ex);
                    }
                    finally
                    {
                        // Disposes the found group, or the query object when the search threw
                        // before replacing it.
                        groupObject?.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("An error occured while retrieving users of group " + domain + "\\" + groupname);
                log.Error(ex);
                return users;
            }
            
            return users;
        }

		/// <summary>
		/// True when the prelaunch time is 1 to beginPrelaunchBefore minutes after now, counting
		/// across midnight. For example, at 23:50 with a time of 00:05 and 20 minutes, 5 - 1430 is
		/// negative and 1440 - 1430 + 5 = 15 ≤ 20, so the result is true. A time equal to now gives
		/// a difference of 0 and returns false.
		/// </summary>
		internal static bool IsNearBeginPrelaunchBefore(DateTime prelaunchBefore, int beginPrelaunchBefore)
		{
			DateTime now = DateTime.Now;
            int nearestPrelaunchBeforeTotalMinutes = prelaunchBefore.Hour * 60 + prelaunchBefore.Minute;
            int nowTotalMinutes = now.Hour * 60 + now.Minute;
			
			if (nearestPrelaunchBeforeTotalMinutes - nowTotalMinutes > 0 && nearestPrelaunchBeforeTotalMinutes - nowTotalMinutes <= beginPrelaunchBefore)
			{
				// Time left before prelaunch is inferior to x minutes
				return true;	
			}

            // nearestPrelaunchBeforeTotalMinutes = 00:00, nowTotalMinutes = 23:30
            if (nearestPrelaunchBeforeTotalMinutes - nowTotalMinutes < 0 && 24*60 - nowTotalMinutes + nearestPrelaunchBeforeTotalMinutes <= beginPrelaunchBefore)
			{
				// Time left before prelaunch is inferior to x minutes
				return true;
			}

			return false;
		}

		/// <summary>
		/// Splits members into always-prelaunch ones and timed ones. It picks the earliest timed
		/// time later than now, or the earliest overall when none is left today, and returns the
		/// timed members at that time plus all always-prelaunch members. For example, at 14:00 with
		/// times 09:00, 18:00 and 18:00, both 18:00 members come back and the out time is 18:00; at
		/// 19:00 the choice wraps to 09:00. With no timed members the out time is now.
		/// </summary>
		internal static List<SessionPrelaunchMember> GetNearestPrelaunchBeforeUsers(List<SessionPrelaunchMember> members, out DateTime nearestPrelaunchBefore)
		{
			DateTime now = DateTime.Now;
			int nowTotalMinutes = now.Hour * 60 + now.Minute;

			IEnumerable<SessionPrelaunchMember> users = members.Where(user => !user.AlwaysPrelaunch);
			IEnumerable<SessionPrelaunchMember> alwaysPrelaunchUsers = members.Where(user => user.AlwaysPrelaunch);

			if(users.Count() == 0)
			{
				nearestPrelaunchBefore = now;
				return alwaysPrelaunchUsers.ToList();
			}

			users = users.OrderBy(x => (x.PrelaunchTime.Hour * 60 + x.PrelaunchTime.Minute));
			IEnumerable<SessionPrelaunchMember> nextTimeUsers = users.Where(x => (x.PrelaunchTime.Hour * 60 + x.PrelaunchTime.Minute) > nowTotalMinutes);

			if (nextTimeUsers.Count() == 0)
			{
				nearestPrelaunchBefore = users.First().PrelaunchTime;
			}
			else
			{
                nearestPrelaunchBefore = nextTimeUsers.First().PrelaunchTime;
            }
            // Copied into a local because an out parameter cannot be used inside the lambda below.
            DateTime nearest = nearestPrelaunchBefore;
            // Times of day are compared by hour and minute, as the sort above, so the same time
            // stamped on a different day matches the chosen time.
            return users.Where(x => (x.PrelaunchTime.Hour * 60 + x.PrelaunchTime.Minute) == (nearest.Hour * 60 + nearest.Minute)).Union(alwaysPrelaunchUsers).ToList();
        }

        /// <summary>
        /// Returns the seconds from now to the next occurrence of the target's hour and minute,
        /// ignoring the target's seconds. For example, at 23:59:30 with a target of 00:00, the
        /// result is 86400 - 86370 + 0 = 30 seconds. A target equal to the current minute at second
        /// 0 gives zero.
        /// </summary>
        internal static TimeSpan GetTimeLeftBeforePrelaunchDate(DateTime prelaunchBefore)
        {
            TimeSpan timeLeft = TimeSpan.Zero;
            DateTime now = DateTime.Now;
            int nowTotalSeconds = now.Hour*3600 + now.Minute*60 + now.Second;
            int nearestPrelaunchBeforeTotalSeconds = prelaunchBefore.Hour*3600 + prelaunchBefore.Minute*60;
            int maxSeconds = 24 * 60 * 60;
            if(nearestPrelaunchBeforeTotalSeconds >= nowTotalSeconds)
            {
                timeLeft = timeLeft.Add(new TimeSpan(0, 0, nearestPrelaunchBeforeTotalSeconds-nowTotalSeconds));
            }
            else
            {
                timeLeft = timeLeft.Add(new TimeSpan(0, 0, maxSeconds - nowTotalSeconds + nearestPrelaunchBeforeTotalSeconds));
            }
            return timeLeft;
        }
    }
}
