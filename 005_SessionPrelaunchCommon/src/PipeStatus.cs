/*
 * Defines the fixed lowercase words used on the session prelaunch service pipe. PipeStatus holds
 * the replies and PipeCommand the requests, and each has a list of all its values and a check that
 * tests whether a word is in that list. Both checks compare exactly, so a word with different
 * casing or surrounding spaces is rejected.
 */
using System;
using System.Collections.Generic;

namespace SessionPrelaunch.Common
{
	/// <summary>
	/// List of available status returned by session prelaunch service pipe when sending command
	/// </summary>
	public static class PipeStatus
	{
		public const string WaitingForDomain = "waitingfordomain";

		public const string WaitingForUsername = "waitingforusername";

		public const string WaitingForPassword = "waitingforpassword";

		public const string CredentialSaved = "credentialsaved";

		public const string CredentialRemoved = "credentialremoved";

		public const string CredentialRead = "credentialread";

		public const string SessionStarted = "sessionstarted";

		public const string SessionAlreadyStarted = "sessionalreadystarted";

		public const string SessionLoaded = "sessionloaded";

		public const string WaitingForConnectionInfo = "waitingforconnectioninfo";

		public const string ConnectionInfoReceived = "connectioninforeceived";

		public const string OK = "ok";

		public const string KO = "ko";

		/// <summary>
		/// Repeats each status constant as a literal, so a new status constant is accepted by
		/// IsValidStatus only once its text is also added here.
		/// </summary>
		public static readonly List<string> Status = new List<string>
		{
			"waitingfordomain",
			"waitingforusername",
			"waitingforpassword",
			"credentialsaved",
			"credentialremoved",
			"credentialread",
			"sessionstarted",
			"sessionalreadystarted",
			"sessionloaded",
			"waitingforconnectioninfo",
			"connectioninforeceived",
			"ok",
			"ko"
		};

		public static bool IsValidStatus(string status)
		{
			// List.Contains uses ordinal string equality, so "OK", " ok" or a null status all
			// return false.
			return Status.Contains(status);
		}
	}
    /// <summary>
    /// List of available commands for the pipe
    /// </summary>
    public static class PipeCommand
    {
        public const string TryPrelaunch = "tryprelaunch";
        public const string CreateCredential = "createcredential";
        public const string RemoveCredential = "removecredential";
        public const string ReadCredential = "readcredential";
        public const string SendConnectionInfo = "sendconnectioninfo";

        /// <summary>
        /// Built from the constants above, so this list and those fields stay in step.
        /// </summary>
        public static readonly List<string> Commands = new List<string>
        {
            TryPrelaunch,
            CreateCredential,
            RemoveCredential,
            ReadCredential,
            SendConnectionInfo
        };

        public static bool IsValidCommand(string command)
        {
            // An exact, case-sensitive match; a null command returns false.
            return Commands.Contains(command);
        }
    }
}
