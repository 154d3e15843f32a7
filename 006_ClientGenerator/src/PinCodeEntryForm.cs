using System;
using System.Windows.Forms;
using ClientGenerator.Helpers;
using log4net;

namespace ClientGenerator
{
    /// <summary>
    /// Asks for the administrator PIN code before the window opens, when one is set.
    /// </summary>
    public partial class PinCodeEntryForm : Form
    {
        private static readonly ILog log = LogManager.GetLogger("PinCodeEntryForm");

        internal PinCodeEntryForm()
        {
            InitializeComponent();
            Text = Lang.Translate("V19", "ConnectionClientGenerator");
        }

        /// <summary>
        /// Returns when no PIN code is set or the one typed has the hash kept in the registry
        /// (Product.PinCode); ends the program on a wrong PIN code or Cancel.
        /// </summary>
        internal static void CheckPinCode()
        {
            string pinCodeHash = Product.PinCode;
            if (String.IsNullOrEmpty(pinCodeHash))
                return;

            using (var form = new PinCodeEntryForm())
            {
                if (form.ShowDialog() == DialogResult.OK &&
                    pinCodeHash.Equals(AESEncryption.GetHash(form.textBoxPinCode.Text), StringComparison.OrdinalIgnoreCase))
                    return;
            }

            log.Info("Wrong PIN code or cancelled: the program ends.");
            Environment.Exit(1);
        }
    }
}
