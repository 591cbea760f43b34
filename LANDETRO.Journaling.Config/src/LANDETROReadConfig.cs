/*
 * Loads the JSettings.xml file under an application root folder into the given settings object.
 */
using System;
using LANDETRO.Journaling.Settings;


namespace LANDETRO.Journaling.Config
{
    public class LANDETROReadConfig
    {
        public static bool Read(string approotpath, ArchiveSettings settings)
        {
            String approot = approotpath;
            // The path must be non-empty, or reading its last character fails.
            if (approot[approot.Length - 1] != '\\') approot += '\\';

            approot += "\\JSettings.xml";

            Global.LoadSettings(settings, approot);

            return true;
        }
    }
}
