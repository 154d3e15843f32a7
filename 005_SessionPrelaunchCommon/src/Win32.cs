/*
 * Declares P/Invoke entry points for the Windows Credential Manager, LogonUserW and CloseHandle,
 * plus managed types that mirror the native credential record. Reads go through CredRead, which
 * calls CredReadW, copies the user name and secret blob out of the native buffer into an
 * UnMarshalledCredential, and then hands that buffer back to CredFree. Every import sets the last
 * error, so Marshal.GetLastWin32Error can be read after a false result.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SessionPrelaunch.Common
{
    /// <summary>
    /// Credential Manager and logon calls of advapi32 and kernel32 used by WindowsCredential.
    /// </summary>
    internal static class Win32
    {
        internal enum CRED_TYPE : uint
        {
            CRED_TYPE_GENERIC = 1,
        }

        /// <summary>
        /// CREDENTIALW, field for field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct Credential
        {
            public uint flags;
            public uint type;
            public string targetName;
            public string comment;
            public FILETIME lastWritten;
            /// <summary>
            /// Size in bytes of the buffer credentialBlob points to; CredRead copies exactly this
            /// many bytes.
            /// </summary>
            public uint credentialBlobSize;
            public IntPtr credentialBlob;
            public uint persist;
            public uint attributeCount;
            public IntPtr attributes;
            public string targetAlias;
            public string userName;
        }

        /// <summary>
        /// A managed copy of a credential read from the store.
        /// </summary>
        internal class UnMarshalledCredential
        {
            public string UserName;
            public byte[] CredentialBlob;
        }

        [DllImport("advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool CredWrite([In] ref Credential userCredential, [In] uint flags);

        [DllImport("advapi32.dll", EntryPoint = "CredDeleteW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool CredDelete(string target, CRED_TYPE type, int flags);

        [DllImport("advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool CredReadW(string target, CRED_TYPE type, int reservedFlag, out IntPtr credentialPtr);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern void CredFree(IntPtr buffer);

        /// <summary>
        /// Copies the credential and its blob to managed memory and frees the native one. On
        /// failure it returns at once, so the last error is still CredReadW's.
        /// </summary>
        internal static bool CredRead(string target, CRED_TYPE type, int reservedFlag, out UnMarshalledCredential credential)
        {
            // Assigned before the early return, so the out value is null whenever false is
            // returned.
            credential = null;
            IntPtr credentialPtr;
            if (!CredReadW(target, type, reservedFlag, out credentialPtr))
                return false;

            try
            {
                Credential native = (Credential)Marshal.PtrToStructure(credentialPtr, typeof(Credential));
                // A zero-size blob gives an empty array rather than null, and the copy is skipped
                // because there is nothing to read.
                byte[] blob = new byte[native.credentialBlobSize];
                if (native.credentialBlobSize > 0)
                    Marshal.Copy(native.credentialBlob, blob, 0, blob.Length);
                credential = new UnMarshalledCredential { UserName = native.userName, CredentialBlob = blob };
            }
            finally
            {
                // Runs even if marshalling throws, so the buffer CredReadW allocated is released
                // on every path after a successful read; the blob is copied first because
                // credentialBlob points inside that buffer.
                CredFree(credentialPtr);
            }
            return true;
        }

        /// <summary>
        /// On success phToken receives a token handle, which is to be released with CloseHandle.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "LogonUserW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr handle);
    }
}
