/*
 * Lists the interface languages for which lang*.ini files exist, and translates section and key
 * pairs through those files. AvailableLangs scans the files folder once and maps each file's code
 * to an ISO tag. The current language comes from AppControl.ini, then from the thread culture or
 * its parent, and finally from English. Translate loads the current-language and English tables on
 * first use, then looks each key up in the current table, then in English, and otherwise returns
 * the key upper-cased. The two switch tables convert between file-name codes and ISO tags in both
 * directions.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;
using System.Text.RegularExpressions;
using IniParser;
using IniParser.Model;

namespace Api
{
    internal class Lang : IComparable
    {
        internal string Name;
        internal string Code;

        /// <summary>
        /// Keyed by ISO tag without regard to case, so zh-CN and zh-cn find the same entry.
        /// </summary>
        private static Dictionary<string, Lang> _langs;
        /// <summary>
        /// Both tables are filled on the first Translate call and kept for the life of the process,
        /// so a later change of the current language is not picked up.
        /// </summary>
        private static IniData _defaultData;
        private static IniData _langData;

        internal Lang(string name, string code)
        {
            Name = name;
            Code = code;
        }

        internal static Dictionary<string, Lang> AvailableLangs
        {
            get
            {
                if (_langs == null)
                {
                    // Assigned before the folder is listed, so the scan is attempted only once,
                    // even if the listing throws.
                    _langs = new Dictionary<string, Lang>(StringComparer.OrdinalIgnoreCase);
                    var langs = Directory.GetFiles(Product.UserDesktopFilesPath, "lang*.ini", SearchOption.TopDirectoryOnly);
                    foreach (var lang in langs)
                    {
                        try
                        {
                            // Example: langgr.ini gives gr, which maps to de, whose NativeName is
                            // Deutsch.
                            var match = new Regex(@"lang([a-zA-Z\-]+)\.ini").Match(lang);
                            var melvovoCode = match.Groups[1].Value; // retrieving interesting group from first match
                            var isoCode = GetIsoCodeFor(melvovoCode);
                            var name = "";

                            // The two Chinese variants get fixed names instead of the ones
                            // CultureInfo would give.
                            if ("zh-tw".Equals(isoCode, StringComparison.CurrentCultureIgnoreCase))
                            {
                                name = "繁体中文";
                            }
                            else if ("zh-cn".Equals(isoCode, StringComparison.CurrentCultureIgnoreCase))
                            {
                                name = "简体中文";
                            }
                            else
                            {
                                name = CultureInfo.GetCultureInfoByIetfLanguageTag(isoCode).NativeName;
                                // Capitalises the first letter, since some native names start in
                                // lower case; for example, français becomes Français.
                                name = char.ToUpper(name[0]) + name.Substring(1);
                            }
                            // Two files that map to the same tag, such as languk.ini and
                            // langen.ini, make Add throw, and the catch keeps whichever came
                            // first; files whose tag CultureInfo doesn't know are dropped the same
                            // way.
                            _langs.Add(isoCode, new Lang(name, isoCode));
                        }
                        catch { }
                    }

                }
                return _langs;
            }
        }

        internal static string Current
        {
            get
            {
                return _getCurrentLang();
            }
        }

        internal static string Translate(string section, string name)
        {
            if (_defaultData == null)
            {
                _defaultData = _getData(_getDefaultLang());
            }
            if (_langData == null)
            {
                // English answers while the current language is looked up, as that reads
                // AppControl.ini, whose errors are translated too.
                _langData = _defaultData;
                _langData = _getData(_getCurrentLang());
            }

            // Default result is the key upper-cased, so cancel becomes CANCEL when neither table
            // has it.
            var s = name.ToUpper();

            // A missing section or key reads as null, so each level is checked before it is used.
            if (_langData[section] != null && _langData[section][name] != null)
            {
                s = _langData[section][name];
            }
            else if (_defaultData[section] != null && _defaultData[section][name] != null)
            {
                s = _defaultData[section][name];
            }

            return s;
        }

        private static string _getCurrentLang()
        {
            string melvovoCode = null;

            try
            {
                // AppControl.ini is supposed to be present in the custom build of recent versions
                var appControl = new AppControlIni(false);
                melvovoCode = appControl.Data["localisation"]["lang"]; // "lang<melvovo iso name>.ini"
                // Replace removes every occurrence, so langpo.ini becomes po, which maps to pt.
                melvovoCode = melvovoCode.Replace("lang", "").Replace(".ini", "");
                melvovoCode = GetIsoCodeFor(melvovoCode);
            }
            catch { }

            // A missing file, section or key lands here as null, or as a code with no file; the
            // thread culture is tried next, for example fr-FR, and then its parent, fr.
            if (string.IsNullOrEmpty(melvovoCode) || !AvailableLangs.ContainsKey(melvovoCode))
            {
                melvovoCode = Thread.CurrentThread.CurrentCulture.IetfLanguageTag;

                if (!AvailableLangs.ContainsKey(melvovoCode) && Thread.CurrentThread.CurrentCulture.Parent != null)
                {
                    melvovoCode = Thread.CurrentThread.CurrentCulture.Parent.IetfLanguageTag;
                }
            }

            if (!AvailableLangs.ContainsKey(melvovoCode))
            {
                // English is returned even when no English file exists; _getData then yields an
                // empty table and Translate falls back to upper-cased keys.
                melvovoCode = _getDefaultLang();
            }

            return melvovoCode;
        }

        private static string _getDefaultLang()
        {
            return "en"; // english by default
        }

        /// <summary>
        /// Turns the code used in language file names into an ISO tag. GetMelvoVoCodeFor is its
        /// inverse, so an entry changed here must be changed there too.
        /// </summary>
        private static string GetIsoCodeFor(string melvovoCode)
        {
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

        private static string GetMelvoVoCodeFor(string isoCode)
        {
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

        private static IniData _getData(string isoLanguageName)
        {
            // en maps back to uk, so English is read from languk.ini, which is also the fallback
            // for any language whose own file is missing.
            var langPath = Path.Combine(Product.UserDesktopFilesPath, "lang" + GetMelvoVoCodeFor(isoLanguageName) + ".ini");
            if (!File.Exists(langPath))
            {
                langPath = Path.Combine(Product.UserDesktopFilesPath, "languk.ini");
                if (!File.Exists(langPath))
                {
                    return new IniData();
                }
            }

            var parser = new FileIniDataParser();
            // UTF-8 unless the file starts with a byte order mark, such as UTF-16's.
            return parser.ReadFile(langPath, System.Text.Encoding.UTF8);
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Orders languages by display name using culture-aware string comparison; null or any
        /// other type throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is Lang))
            {
                throw new ArgumentException();
            }
            return Name.CompareTo((obj as Lang).Name);
        }
    }
}
