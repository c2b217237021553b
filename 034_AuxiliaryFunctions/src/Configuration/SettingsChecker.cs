/*
 * Reads a software version from XML settings files. VersionFromSettingsFiles tries each file in a
 * folder whose name ends in Settings.xml, newest creation time first, and returns the first
 * version that CheckSettingsFile finds. Files that fail to load or parse are skipped.
 * CheckSettingsFile takes the SoftwareVersion attribute from the root element.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.XPath;

namespace AuxiliaryFunctions.Configuration
{
    public static class SettingsChecker
    {
        public static Version VersionFromSettingsFiles(string configPath)
        {
            // A missing folder, no matching files and no readable version all give null rather
            // than an exception.
            if (!Directory.Exists(configPath))
            {
                return null;
            }

            // Get files ending with "Settings.xml"
            var files = Directory.GetFiles(configPath)
                                 .ToList()
                                 .Where(f => f.EndsWith("Settings.xml"))
                                 .ToList();
            if (files.Count == 0)
            {
                return null;
            }

            // the order is by creation time descending
            var latestfiles = files.OrderByDescending(f => File.GetCreationTime(f)).ToList();

            // in the order of time, 
            foreach (var file in latestfiles)
            {
                // get version
                Version t;
                try
                {
                    t = CheckSettingsFile(file);
                }
                catch (Exception)
                {
                    // Any exception, such as unreadable XML or a malformed version string, moves
                    // on to the next-older file.
                    continue;
                }

                // if the version fetching worked, return
                if (t != null)
                {
                    return t;
                }
            }

            return null;
        }

        public static Version CheckSettingsFile(string settingsFile)
        {
            if (string.IsNullOrEmpty(settingsFile))
            {
                return null;
            }

            string attrib = null;
            var doc = new XPathDocument(settingsFile);
            var nav = doc.CreateNavigator();
            var name = Path.GetFileNameWithoutExtension(settingsFile);
            // The navigator starts at the document root. A root element named settings is tried
            // first; otherwise the root element must be named like the file, so CameraSettings.xml
            // is looked up as /CameraSettings.
            if (nav.MoveToChild("settings", ""))
            {
                attrib = nav.GetAttribute("SoftwareVersion", "");
            }
            else
            {
                var node = nav.SelectSingleNode($"/{name}");
                if (node != null)
                {
                    attrib = node.GetAttribute("SoftwareVersion", "");
                }
            }

            // A missing attribute reads as an empty string, which gives null here.
            if (string.IsNullOrEmpty(attrib))
            {
                return null;
            }

            // Version parsing throws on text such as 1.x; VersionFromSettingsFiles and
            // SettingsControl.GetVersion catch that.
            return new Version(attrib);
        }
    }
}
