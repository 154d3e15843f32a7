/*
 * Wraps registry reads and writes, and switches the view mode of the shell folder view hosted
 * inside a WebBrowser control. ChangeFolderView clears m_ShellView and lets EnumChildWindows call
 * EnumChildren for each descendant window until one of the shell view's class is found. It then
 * sends that window a WM_COMMAND carrying the FolderView value and saves the choice for the
 * current user, where GetLastFolderView reads it back.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace folder
{
    internal static class Utils
    {
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, Int32 Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern int EnumChildWindows(IntPtr hWndParent, EnumChildProc lpEnumFunc, IntPtr lParam);

        [DllImportAttribute("user32.dll", EntryPoint = "GetClassNameW", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.Winapi)]
        internal static extern int GetClassName([InAttribute()] System.IntPtr hWnd, [Out] [MarshalAs(UnmanagedType.LPWStr)] StringBuilder lpClassName, [InAttribute()] [MarshalAs(UnmanagedType.I4)] int nMaxCount);

        internal static object RegRead(string keyName, string valueName, object defaultValue)
        {
            // Registry.GetValue returns null when the key itself is absent and defaultValue when
            // only the value is absent; this check makes both cases return defaultValue.
            object result = Registry.GetValue(keyName, valueName, defaultValue);
            if (result == null)
            {
                result = defaultValue;
            }

            return result;
        }

        internal static void RegWrite(string keyName, string valueName, object value, RegistryValueKind valueKind)
        {
            Registry.SetValue(keyName, valueName, value, valueKind);
        }

        /// <summary>
        /// Written by the EnumChildren callback and read by ChangeFolderView; because this state is
        /// shared and static, only one enumeration should run at a time.
        /// </summary>
        internal static IntPtr m_ShellView = IntPtr.Zero;

        internal static int EnumChildren(IntPtr hwnd, IntPtr lParam)
        {
            int result = 1;

            // The buffer holds the target class name plus its terminator, and the length test
            // skips the text comparison for names of another length.
            StringBuilder ClassName = new StringBuilder(SHELLVIEW_CLASS.Length + 1);

            Int32 ClassNameLength = GetClassName(hwnd, ClassName, ClassName.Capacity);
            if (ClassNameLength == SHELLVIEW_CLASS.Length)
            {
                if (ClassName.ToString(0, ClassNameLength) == SHELLVIEW_CLASS)
                {
                    m_ShellView = hwnd;
                    // Returning 0 stops EnumChildWindows at the first match; 1 moves on to the
                    // next window.
                    result = 0;
                }
            }
            return result;
        }

        internal delegate int EnumChildProc(IntPtr hwnd, IntPtr lParam);

        internal enum FolderView
        {
            Icons = 28713, //Icons
            List = 28715, //List
            Detail = 28716, //Details
            Thumbs = 28717, //Thumbnails
            Tiles = 28718, //Tiles
        }

        internal const Int32 WM_COMMAND = 273;
        internal const Int32 SHVIEW_REPORT = 28716;

        internal const string SHELLVIEW_CLASS = "SHELLDLL_DefView";

        internal static void ChangeFolderView(WebBrowser webbrowser, FolderView viewcode)
        {
            // Cleared first so that a handle from an earlier call is never taken for a fresh
            // match.
            m_ShellView = IntPtr.Zero;
            EnumChildWindows(webbrowser.Handle, new EnumChildProc(EnumChildren), IntPtr.Zero);
            if (m_ShellView != IntPtr.Zero)
            {
                SendMessage(m_ShellView, WM_COMMAND, (IntPtr)(int)viewcode, (IntPtr)0);
                SaveFolderView(viewcode);
            }
        }

        internal static void SaveFolderView(FolderView viewcode)
        {
            RegWrite(@"HKEY_CURRENT_USER\Digital River\FolderProgram", "LastFolderView", viewcode.ToString(), RegistryValueKind.String);
        }

        internal static FolderView GetLastFolderView()
        {
            // The stored value must be a string; a value of any other registry type makes the cast
            // throw.
            string viewcode = (string)RegRead(@"HKEY_CURRENT_USER\Digital River\FolderProgram", "LastFolderView", "Icons");


            // IsDefined is case-sensitive, so an unknown or differently cased name such as thumbs
            // falls back to Icons.
            if (Enum.IsDefined(typeof(FolderView), viewcode))
            {
                return (FolderView)Enum.Parse(typeof(FolderView), viewcode);
            }
            return (FolderView)Enum.Parse(typeof(FolderView), "Icons");

        }
    }
}
