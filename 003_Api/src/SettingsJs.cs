/*
 * Edits a JavaScript settings file made of lines like W.key = value; by reading the whole file
 * once, indexing each such line's key and raw value, and changing the text in memory. Update swaps
 * or appends lines in that buffered text, and nothing reaches disk until Save writes the buffer
 * back as UTF-8.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Api
{
   internal class SettingsJs
   {
      private static readonly ILog log = LogManager.GetLogger("SettingsJs");

      private static readonly string FilePath = Path.Combine(Product.WebRootPath, "software", "html5", "settings.js");

      private string FileContent = File.ReadAllText(FilePath);

      private Dictionary<string /* key */, string /* value */> Settings = new Dictionary<string, string>();

      internal SettingsJs()
      {
         Load();
      }

      private void Load()
      {
         // Multiline makes ^ match at each line start; the value group runs up to the last ';' on
         // the line, so W.lang = "en"; yields key lang and value "en" with its quotes.
         string regexp = "^W\\.([A-Za-z0-9_]+?) = (.+);";

         //read file and execute regexp on it
         var matches = Regex.Matches(FileContent, regexp, RegexOptions.Multiline);

         string key = string.Empty;
         string value = string.Empty;
         foreach (Match match in matches)
         {
            if (match.Groups.Count == 3)
            {
               key = match.Groups[1].Value;
               value = match.Groups[2].Value;
               // Add throws if the same key appears on two lines.
               Settings.Add(key, value);
            }
         }
      }

      internal void Update(string key, string value)
      {
         if (Settings.TryGetValue(key, out string oldValue))
         {
            string valueInFile;
            // A value with no surrounding quotes is wrapped, so abc is stored as "abc" while "abc"
            // stays as given.
            if (value.Trim('"').Equals(value))
            {
               valueInFile = "\"" + value + "\"";
            }
            else
            {
               valueInFile = value;
            }

            // The old and new lines omit the ';', so the file's trailing semicolon is kept; every
            // occurrence of the old text is replaced.
            string oldLineInFile = $"W.{key} = {oldValue}";
            string newLineInFile = $"W.{key} = {valueInFile}";

            Settings[key] = valueInFile;

            //Switch it in the file
            FileContent = FileContent.Replace(oldLineInFile, newLineInFile);
         }
         else
         {
            Settings.Add(key, value);

            // New keys are appended exactly as given, without the quoting applied to existing
            // keys.
            FileContent += Environment.NewLine + $"W.{key} = {value};";
         }
      }

      internal void Save()
      {
         File.WriteAllText(FilePath, FileContent, Encoding.UTF8);
      }
   }
}
