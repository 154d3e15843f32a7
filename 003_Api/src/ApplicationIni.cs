/*
 * ApplicationIni holds the keys of one numbered AppN section of AppControl.ini as strings. GetApps
 * loads the file with duplicate-tolerant parsing and turns each AppN section into an object in
 * numeric order. RemoveApps deletes the sections numbered above zero. AddApps and ReplaceApps
 * number a given list as App1, App2 and so on. AddApps lays the new sections over the current file
 * through AppControlIni.Write. ReplaceApps instead runs two separate AppControlIni.Modify passes,
 * one that removes and one that adds.
 */
using IniParser.Model;
using IniParser.Parser;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Api
{
    public class ApplicationIni
    {
        private static readonly ILog log = LogManager.GetLogger("ApplicationIni");

        public string appname { get; set; }
        public string path { get; set; }
        public string startup { get; set; }
        public string cmdline { get; set; }
        public string groups { get; set; }
        public string users { get; set; }
        public string maximized { get; set; }
        public string minimized { get; set; }
        public string hide { get; set; }
        public string all_users { get; set; }
        public string folder { get; set; }
        public string customiconpath { get; set; }
        public string servers { get; set; }

        public static List<ApplicationIni> GetApps()
        {
            List<ApplicationIni> listOfApps = new List<ApplicationIni>();
            // The bool constructor uses the default file path. It concatenates duplicate keys with
            // "\n", allows duplicate sections, and unescapes cmdline. It also deduplicates users
            // and groups before any value is read here.
            AppControlIni appControlIni = new AppControlIni(true);

            //get AppControl_Data section names only, will add more AppControl_Datax
            var sections = appControlIni.Data.Sections
                .Where(sec => sec.SectionName.StartsWith("App") &&
                              int.TryParse(sec.SectionName.Replace("App", ""), out _))
                .OrderBy(sec => int.Parse(sec.SectionName.Replace("App", "")));

            // Only names made of "App" followed by an integer pass the filter, and they are
            // ordered numerically, so App10 follows App2. "AppControl_Data" and bare "App" fail
            // int.TryParse and are skipped, while "App-1" is kept.
            foreach (var section in sections)
            {
                if (int.TryParse(section.SectionName.Replace("App", ""), out int appNum))
                {
                    // customiconpath falls back to "" when the key yields null. Every other field
                    // keeps whatever the indexer returns.
                    var item = appControlIni.Data[section.SectionName];
                    listOfApps.Add(new ApplicationIni
                    {
                        appname = item["appname"],
                        path = item["path"],
                        startup = item["startup"],
                        cmdline = item["cmdline"],
                        groups = item["groups"],
                        users = item["users"],
                        maximized = item["maximized"],
                        minimized = item["minimized"],
                        hide = item["hide"],
                        all_users = item["all_users"],
                        folder = item["folder"],
                        customiconpath = item["customiconpath"] ?? string.Empty,
                        servers = item["servers"]
                    });
                }
            }

            return listOfApps;
        }

        /// <summary>
        /// Removes every AppN section with N above zero and writes the file as it is in memory.
        /// </summary>
        public static void RemoveApps()
        {
            AppControlIni appControlIni = new AppControlIni(true);

            // Find only sections matching "App" followed by a numeric value, including negatives
            var sectionsToRemove = appControlIni.Data.Sections
                .Where(sec => sec.SectionName.StartsWith("App") &&
                              int.TryParse(sec.SectionName.Replace("App", ""), out var appNum) &&
                              appNum > 0)
                .Select(section => section.SectionName)
                .ToList();

            // ToList has already materialized the names, so removing sections here does not change
            // the collection the query reads from. App0 and negative numbers are not selected and
            // so stay in the file.
            for (int i = 0; i < sectionsToRemove.Count(); i++)
            {
                appControlIni.Data.Sections.RemoveSection(sectionsToRemove.ElementAt(i));
            }

            // The in-memory data is written as it stands under the in-process lock, without
            // reloading the file first. cmdline values get their extra quote layer only in the
            // written file.
            appControlIni.PerformWriteOperation();
        }

        public static void AddApps(List<ApplicationIni> apps)
        {
            AppControlIni appControlIni = new AppControlIni(true);
            // Numbering restarts at 1 in list order, whatever numbers the apps had before, so the
            // third app becomes App3.
            int i = 1;
            foreach (ApplicationIni app in apps)
            {
                SectionData app_section = new SectionData(string.Format("App{0}", i));
                // AutoIt stores these ini keys as raw strings and escapes `"` inside cmdline at read time (EscapeX).
                // Do NOT pre-escape with double-quotes, or else the inner-quote is doubled again and splitted
                // complex commandline strings will fail with quote imbalance.
                app_section.Keys["appname"] = app.appname;
                app_section.Keys["path"] = app.path;
                app_section.Keys["startup"] = app.startup;
                // The value is stored as given. When it starts and ends with a quote,
                // AppControlIni wraps it in one more pair of quotes at write time.
                app_section.Keys["cmdline"] = app.cmdline;
                app_section.Keys["groups"] = app.groups;
                app_section.Keys["users"] = app.users;
                app_section.Keys["maximized"] = app.maximized;
                app_section.Keys["minimized"] = app.minimized;
                app_section.Keys["hide"] = app.hide;
                app_section.Keys["all_users"] = app.all_users;
                app_section.Keys["folder"] = app.folder;
                // A null customiconpath is written as "", while other null fields are passed
                // through unchanged.
                app_section.Keys["customiconpath"] = app.customiconpath ?? string.Empty;
                app_section.Keys["servers"] = app.servers;
                appControlIni.Data.Sections.Add(app_section);
                i++;
            }
            // Write takes a snapshot of every section in memory, reloads the file, and lays the
            // snapshot over it. It then removes whatever was loaded but is now gone from memory,
            // and writes the result, offering a retry dialog on failure. Sections the list does
            // not overwrite, such as App5 when only three apps are given, are kept.
            appControlIni.Write();
        }

        public static void ReplaceApps(List<ApplicationIni> apps)
        {
            // Remove existing app sections atomically
            AppControlIni.Modify(data =>
            {
                // This first Modify reloads the file under the write lock, drops every AppN
                // section with N above zero, and writes. Between this write and the next one, the
                // file holds no such sections.
                var appSectionsToRemove = data.Sections
                    .Where(sec => sec.SectionName.StartsWith("App") &&
                                  int.TryParse(sec.SectionName.Replace("App", ""), out var appNum) &&
                                  appNum > 0)
                    .Select(section => section.SectionName)
                    .ToList();

                foreach (var sectionName in appSectionsToRemove)
                {
                    data.Sections.RemoveSection(sectionName);
                }
            });

            // Then add new apps atomically
            AppControlIni.Modify(data =>
            {
                // The second Modify reloads the file again, so it starts from the emptied app list
                // before it adds App1 onward.
                int i = 1;
                foreach (ApplicationIni app in apps)
                {
                    SectionData app_section = new SectionData(string.Format("App{0}", i));
                    app_section.Keys["appname"] = app.appname;
                    app_section.Keys["path"] = app.path;
                    app_section.Keys["startup"] = app.startup;
                    app_section.Keys["cmdline"] = app.cmdline;
                    app_section.Keys["groups"] = app.groups;
                    app_section.Keys["users"] = app.users;
                    app_section.Keys["maximized"] = app.maximized;
                    app_section.Keys["minimized"] = app.minimized;
                    app_section.Keys["hide"] = app.hide;
                    app_section.Keys["all_users"] = app.all_users;
                    app_section.Keys["folder"] = app.folder;
                    // A null customiconpath becomes "", as in AddApps.
                    app_section.Keys["customiconpath"] = app.customiconpath ?? string.Empty;
                    app_section.Keys["servers"] = app.servers;
                    data.Sections.Add(app_section);
                    i++;
                }
            });
        }
    }


}
