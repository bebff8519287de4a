/*
 * Reads and writes the app's settings file as JSON text and defines the object shape serialized
 * into it. Load creates the file from defaults when it is missing or blank and then rereads it, so
 * callers get text or null, never an empty string. SaveDefault builds one ScreenSettings per
 * connected screen, serializes with JavaScriptSerializer and hands the text to Save, which
 * prettifies it before writing. Each method catches its own exceptions, shows a dialog with a
 * short location code and reports failure by returning null or false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Forms;

namespace Dimmer
{
    // https://ourcodeworld.com/articles/read/898/how-to-create-a-settings-file-using-json-in-a-c-sharp-application
    class JsonSettings
    {
        /// <summary>
        /// Load settings as json text
        /// </summary>
        /// <param name="filename">full path</param>
        /// <returns>json settings file content</returns>
        public static string Load(string filename)
        {
            try
            {
                // A missing file is first filled with defaults; the file's existence is checked
                // again below rather than assumed.
                if (!File.Exists(filename))
                    SaveDefault(filename);

                if (File.Exists(filename))
                {
                    string jsonSettings = string.Empty;
                    // Reads as UTF-8 with byte-order-mark detection, so a file saved in another
                    // Unicode encoding with a BOM is still read correctly.
                    using (StreamReader sr = new StreamReader(filename, Encoding.UTF8, true))
                    {
                        jsonSettings = sr.ReadToEnd();
                    }

                    if (!string.IsNullOrWhiteSpace(jsonSettings))
                        return jsonSettings;

                    // file blank - save default and try again
                    if (!SaveDefault(filename))
                        return null;
                    // The recursion ends once the rewritten file has content; a failed default
                    // save returns null instead.
                    return Load(filename);
                }
                else
                {
                    if (!SaveDefault(filename))
                        return null;
                    return Load(filename);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("JS(L)\n\n" + ex.Message + App.DevMsgLine, "Dimmer");
                return null;
            }
        }

        /// <summary>
        /// Save json text
        /// </summary>
        /// <param name="filename">full path</param>
        /// <param name="jsonSettings">json settings file content</param>
        /// <returns>true if save ok</returns>
        public static bool Save(string filename, string jsonSettings)
        {
            try
            {
                // Every save goes through PrettifyJson, so the file is stored indented even though
                // JavaScriptSerializer emits a single line.
                File.WriteAllText(filename, jsonSettings.PrettifyJson(), Encoding.UTF8);
                return true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("JS(S)\n\n" + ex.Message + App.DevMsgLine, "Dimmer");
                return false;
            }
        }

        public static bool SaveDefault(string filename)
        {
            try
            {
                List<ScreenSettings> screens = new List<ScreenSettings>();
                // Ids run from 1 to n in Screen.AllScreens order; with two monitors the list holds
                // Id 1 and Id 2, each On, with Dim 30 and Tint "000000".
                for (int i = 1; i <= Screen.AllScreens.Length; i++)
                {
                    screens.Add(new ScreenSettings
                    {
                        Id = i
                    });
                }

                // Position is left unset, so the default file stores it as null rather than as
                // 0,0.
                AppSettings appSettings = new AppSettings
                {
                    AutoRun = new AutoRun(),
                    Screens = screens
                };

                string jsonSettings = new JavaScriptSerializer().Serialize(appSettings);
                return Save(filename, jsonSettings);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("JS(SD)\n\n" + ex.Message + App.DevMsgLine, "Dimmer");
                return false;
            }
        }
    }

    /// <summary>
    /// Nullable coordinates that default to 0 when constructed.
    /// </summary>
    class WindowPosition
    {
        public double? Left { get; set; } = 0;
        public double? Top { get; set; } = 0;
    }

    class AutoRun
    {
        public bool On { get; set; } = false;
        public bool AllUsers { get; set; } = false;
        public string Mode { get; set; } = "StartupFolder";
    }

    class ScreenSettings
    {
        public int Id { get; set; } = 1;
        public bool On { get; set; } = true;
        public double Dim { get; set; } = 30;
        public string Tint { get; set; } = "000000";
        public bool PixelSnapping { get; set; } = false;
        public bool LayoutRounding { get; set; } = false;
    }

    /// <summary>
    /// Root object of the settings file; its property names become the JSON keys written by
    /// JavaScriptSerializer.
    /// </summary>
    class AppSettings
    {
        public WindowPosition Position { get; set; }
        public bool MovableWindow { get; set; } = true;
        public bool ShowIds { get; set; } = false;
        public AutoRun AutoRun { get; set; }
        public bool StartMinimised { get; set; } = false;
        /// <summary>
        /// Set when the object is constructed, using the current culture's default date format
        /// rather than App.DateTimeFormat.
        /// </summary>
        public string LastRun { get; set; } = DateTime.Now.ToString();
        public bool NonDimmableWindow { get; set; } = false;
        public bool PixelSnapping { get; set; } = false;
        public bool LayoutRounding { get; set; } = false;
        public List<ScreenSettings> Screens { get; set; }
    }
}
