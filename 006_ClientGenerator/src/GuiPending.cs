using System;
using System.Windows.Forms;

namespace ClientGenerator
{
    // The GUI mode's windows are not written yet; these two names only let Program build. The GUI
    // mode refuses at its first step, the admin PIN check, so nothing gets past that check.
    static class PinCodeEntryForm
    {
        internal static void CheckPinCode()
        {
            Console.Error.WriteLine("The windows of the Client Generator are not built yet: use the silent command line.");
            Environment.Exit(1);
        }
    }

    class MainForm : Form
    {
    }
}
