/*
 * Finds the translation INI files in the user-desktop files folder, maps their file-name codes to
 * IETF tags, and answers text lookups. AvailableLangs scans the folder once and supplies the
 * language list. Current picks the active language from AppControl.ini, then from the thread
 * culture, then falls back to English. Translate loads the English file and the current-language
 * file on first use, keeps both in static fields, and falls back from the current language to
 * English and then to a key placeholder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Threading;
using System.IO;
using System.Text.RegularExpressions;
using IniParser;

using ClientGenerator.Helpers;

namespace ClientGenerator
{
    class Lang : IComparable
    {
        /// <summary>
        /// Keyed by IETF tag without regard to case, so "ZH-TW" and "zh-tw" find the same entry.
        /// </summary>
        private static Dictionary<string, Lang> _langs;

        private static IniParser.Model.IniData _defaultData;

        /// <summary>
        /// After its first load this is reused by every Translate call, and nothing in this class
        /// clears it, so later edits to AppControl.ini are not picked up.
        /// </summary>
        private static IniParser.Model.IniData _langData;

        internal string Name;

        internal string Code;


        internal Lang(string name, string code)
        {
            this.Name = name;
            this.Code = code;
        }

        internal static Dictionary<string, Lang> AvailableLangs
        {
            get
            {
                // The folder is scanned only on first access, and language files added later are
                // not listed by this cache.
                if (_langs == null)
                {
                    _langs = new Dictionary<string, Lang>(StringComparer.OrdinalIgnoreCase);

                    foreach (string i18nFile in Directory.GetFiles(Product.UserDesktopFilesPath, "lang*.ini", SearchOption.TopDirectoryOnly))
                    {
                        try
                        {
                            // The code is the letters and hyphens between "lang" and ".ini":
                            // "langfr.ini" gives "fr", which getIsoCodeFor passes through
                            // unchanged.
                            var melvovoCode = new Regex(@"lang([a-zA-Z\-]+)\.ini").Match(i18nFile).Groups[1].Value;
                            var isoCode = getIsoCodeFor(melvovoCode);
                            string nativeName = "";
                            if ("zh-tw".Equals(isoCode, StringComparison.CurrentCultureIgnoreCase))
                            {
                                nativeName = "繁体中文";
                            }
                            else if ("zh-cn".Equals(isoCode, StringComparison.CurrentCultureIgnoreCase))
                            {
                                nativeName = "简体中文";
                            }
                            else
                            {
                                // For "fr" this gives "français", and the next line raises it to
                                // "Français".
                                nativeName = CultureInfo.GetCultureInfoByIetfLanguageTag(isoCode).NativeName;
                                nativeName = char.ToUpper(nativeName[0]) + nativeName.Substring(1);
                            }

                            // An unknown tag throws in the culture lookup, and a second file
                            // mapping to a tag already present throws here. The empty catch skips
                            // that file in either case.
                            _langs.Add(isoCode, new Lang(nativeName, isoCode));
                        }
                        catch { }
                    }
                }
                return _langs;
            }
        }

        /// <summary>
        /// Takes an IETF tag and returns the file name stored in AppControl.ini: "de" gives
        /// "langgr.ini", and "en" gives "languk.ini".
        /// </summary>
        internal static string GetLanguageIniValueForMelvoVoCode(string tsLangCode)
        {
            return "lang" + getMelvoVoCodeFor(tsLangCode) + ".ini";
        }

        internal static string Current
        {
            get
            {
                return _getCurrentLang();
            }
        }

        private static string _getCurrentLang()
        {
            string returned = null;

            try
            {
                returned = new Helpers.AppControlIni().Data["localisation"]["lang"];
                // Both "lang" and ".ini" are removed wherever they occur, so "langgr.ini" becomes
                // "gr" and then "de". Any exception here leaves returned null, which leads to the
                // culture fallback.
                returned = returned.Replace("lang", "").Replace(".ini", "");
                returned = getIsoCodeFor(returned);
            }
            catch { }

            if (string.IsNullOrEmpty(returned) || !AvailableLangs.ContainsKey(returned))
            {
                returned = Thread.CurrentThread.CurrentCulture.IetfLanguageTag;

                // With culture "de-AT" and no file for it, the parent tag "de" is tried. If
                // neither has a file, "en" is returned even when no English file exists.
                if (!AvailableLangs.ContainsKey(returned) && Thread.CurrentThread.CurrentCulture.Parent != null)
                {
                    returned = Thread.CurrentThread.CurrentCulture.Parent.IetfLanguageTag;
                }
            }

            if(!AvailableLangs.ContainsKey(returned))
            {
                returned = _getDefaultLang();
            }

            return returned;
        }

        private static string _getDefaultLang()
        {
            return "en";
        }

        /// <summary>
        /// Maps file codes to IETF tags. It must stay the exact inverse of getMelvoVoCodeFor, or a
        /// language saved by code will not load again. Note "uk" in file names means English and
        /// "kr" means Korean.
        /// </summary>
        private static string getIsoCodeFor(string melvovoCode)
        {
            // Matching here is case-sensitive, unlike getMelvoVoCodeFor, so "UK" comes back
            // unchanged instead of becoming "en".
            switch (melvovoCode)
            {
                case "am":
                    return "hy";
                case "ch":
                    return "zh-cn";
                case "cz":
                    return "cs";
                case "du":
                    return "nl";
                case "gr":
                    return "de";
                case "jp":
                    return "ja";
                case "kr":
                    return "ko";
                case "po":
                    return "pt";
                case "pt":
                    return "pt-br";
                case "tw":
                    return "zh-tw";
                case "uk":
                    return "en";
                default:
                    return melvovoCode;
            }
        }

        private static string getMelvoVoCodeFor(string isoCode)
        {
            // Input is lower-cased before matching, so "ZH-TW" maps like "zh-tw". Unlisted tags
            // such as "fr" are returned in their original case.
            switch (isoCode.ToLowerInvariant())
            {
                case "hy":
                    return "am";
                case "zh-cn":
                    return "ch";
                case "cs":
                    return "cz";
                case "nl":
                    return "du";
                case "de":
                    return "gr";
                case "ja":
                    return "jp";
                case "ko":
                    return "kr";
                case "pt":
                    return "po";
                case "pt-br":
                    return "pt";
                case "zh-tw":
                    return "tw";
                case "en":
                    return "uk";
                default:
                    return isoCode;
            }
        }

        private static IniParser.Model.IniData _getData(string isoLanguageName)
        {
            // If no file exists for the language, languk.ini is used. If that is missing too, an
            // empty IniData is returned, whose lookups find nothing, so Translate returns
            // placeholders. Files are read as UTF-16 (Encoding.Unicode).
            string filepath = Path.Combine(Product.UserDesktopFilesPath, "lang" + getMelvoVoCodeFor(isoLanguageName) + ".ini");
            if (!File.Exists(filepath))
            {
                filepath = Path.Combine(Product.UserDesktopFilesPath, "languk.ini");
                if (!File.Exists(filepath))
                {
                    return new IniParser.Model.IniData();
                }
            }

            // IniParser can not detect automatically the carriage return for an empty value, which makes the client crash
            // Let's hard decode the right encoding...
            return new FileIniDataParser().ReadFile(filepath, Encoding.Unicode);
        }

        internal static string Translate(string section, string name)
        {
            if (_defaultData == null)
                _defaultData = _getData(_getDefaultLang());

            if (_langData == null)
            {
                // English answers while the current language is looked up, as that reads
                // AppControl.ini, whose errors are translated too.
                _langData = _defaultData;
                _langData = _getData(_getCurrentLang());
            }

            // This placeholder is kept when neither file has the key: section "main" with name
            // "title" gives "MAIN-TITLE".
            string returned = section.ToUpper() + "-" + name.ToUpper();

            if (_langData[section] != null && _langData[section][name] != null)
                returned = _langData[section][name];
            else if (_defaultData[section] != null && _defaultData[section][name] != null)
                returned = _defaultData[section][name];

            // "%SPACE%" becomes a space and "%NEWLINE%" becomes CR LF. Each "&" is doubled, so
            // "Save & exit" comes back as "Save && exit".
            return returned.Replace("%SPACE%", " ").Replace("%NEWLINE%", "\r\n").Replace("&", "&&");
        }

        public override string ToString()
        {
            return this.Name;
        }

        public int CompareTo(object obj)
        {
            // Any argument that is not a Lang, including null, raises ArgumentException.
            // Otherwise, ordering follows Name under culture-sensitive string comparison, so
            // language lists sort by native name.
            if (!(obj is Lang))
                throw new ArgumentException();

            return this.Name.CompareTo(((Lang)obj).Name);
        }
    }
}
