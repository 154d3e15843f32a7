/*
 * Loads the product's AppControl.ini into Data when constructed. The parser skips invalid lines
 * and expects no spaces around "=". With allowBadlyFormatedFile, duplicate keys are joined with
 * newlines and duplicate sections are accepted. The file is read first as UTF-16 and, if that
 * gives no sections, again as UTF-8.
 */
using IniParser;
using IniParser.Model;
using IniParser.Parser;
using System;
using System.Linq;
using System.Text;
using log4net;
using System.Windows;

namespace ClientGenerator.Helpers
{
    class AppControlIni
    {
        private FileIniDataParser parser;
        internal IniData Data;
        
        internal AppControlIni(bool allowBadlyFormatedFile = false)
        {
            try
            {
                IniDataParser iniDataParser = new IniDataParser();
                if (allowBadlyFormatedFile)
                {
                    iniDataParser = new ConcatenateDuplicatedKeysIniDataParser();
                    (iniDataParser as ConcatenateDuplicatedKeysIniDataParser).Configuration.ConcatenateSeparator = "\n";
                    iniDataParser.Configuration.AllowDuplicateSections = true;
                }
                iniDataParser.Configuration.SkipInvalidLines = true;
                iniDataParser.Configuration.AssigmentSpacer = "";
                parser = new FileIniDataParser(iniDataParser);
                Encoding encoding = Encoding.Unicode;
                this.Data = parser.ReadFile(Product.AppControlIniFilePath, encoding);
                // Zero sections is treated as a wrong encoding guess; if UTF-8 also gives none,
                // the load fails.
                if (Data.Sections.Count <= 0)
                {
                    //Try UTF8
                    encoding = Encoding.UTF8;
                    this.Data = parser.ReadFile(Product.AppControlIniFilePath, encoding);
                    if (Data.Sections.Count <= 0)
                    {
                        throw new Exception($"Failed to parse 'AppControl.ini' file");
                    }
                }
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show(Lang.Translate("V15", "ErrorLoadingConfigurationContactSupport").Replace("%PRODUCT%", Product.Name).Replace("%FILE%", Product.AppControlIniFilePath), Lang.Translate("V15", "ErrorLoadingConfiguration"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                // The constructor still returns after Exit, so a caller can receive an instance
                // whose Data is unset or empty.
                System.Windows.Forms.Application.Exit();
            }
        }
    }
}
