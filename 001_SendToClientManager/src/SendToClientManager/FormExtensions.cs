/*
 * Sets a form's icon to the application's admintool resource, leaving the icon unchanged when that
 * resource is null.
 */
using System.Windows.Forms;

namespace SendToClientManager
{
    public static class FormExtensions
    {
        public static void SetAppIcon(this Form form)
        {
            // Set icon
            if (Properties.Resources.admintool != null)
                form.Icon = Properties.Resources.admintool;
        }
    }
}
