/*
 * Keeps the application settings in memory and mirrors them to settings.json in a Settings folder
 * beside the program, plus an autostart value in the current user's Run registry key. The
 * constructor makes sure the folder exists and loads the file once. After that, each property
 * setter writes the whole file again through SaveSettings. Reading and writing use a small
 * hand-written JSON pair that finds each key by plain text search. Two flags shared by
 * LoadSettings and SaveSettings control writing: _nichtGelesen blocks all writes after an
 * unreadable file, and _fehlerGemeldet limits error messages to one per run of failed writes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using M_Tools;
using System.Text;
using Microsoft.Win32;

namespace MCall.Services
{
    public class SettingsService
    {

        /// <summary>
        /// Full path of settings.json. It is set in the constructor before LoadSettings, because
        /// both LoadSettings and SaveSettings need it.
        /// </summary>
        private readonly string _settingsFilePath;
        /// <summary>
        /// Current values. It is not null after the constructor, since every path through
        /// LoadSettings assigns it, either with defaults or with parsed values.
        /// </summary>
        private AppSettings _settings;

        /// <summary>Registry-Eintrag für den Autostart</summary>
        private const string RegistryRunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        internal const string AutostartName = "M-Call";

        /// <summary>Registry-Zweig für die Fensterlage</summary>
        private const string AppRegistryName = "M-Call";

        /// <summary>Die Datei ließ sich beim Start nicht lesen.
        /// Solange das so ist, darf sie auch nicht überschrieben werden
        /// – die Werte stehen sonst nur noch im Arbeitsspeicher.</summary>
        private bool _nichtGelesen;

        /// <summary>Gemeldet wird ein Speicherfehler nur einmal.</summary>
        private bool _fehlerGemeldet;

        public SettingsService()
        {

            // BaseDirectory is the program folder, so the settings live beside the executable
            // rather than in a per-user location; CreateDirectory also creates missing parent
            // folders.
            string settingsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings");
            if (!Directory.Exists(settingsDir))
            {
                Directory.CreateDirectory(settingsDir);
            }

            _settingsFilePath = Path.Combine(settingsDir, "settings.json");
            // Runs last, because LoadSettings may call SaveSettings during the one-time window
            // change, and that needs _settingsFilePath.
            LoadSettings();
        }

        public string Username
        {
            get { return _settings.Username; }
            // Each plain setter writes the complete file at once, even when the value is
            // unchanged. Setting the four window values one by one writes the file four times,
            // while Fensterlage writes once for all five.
            set { _settings.Username = value; SaveSettings(); }
        }

        public bool MinimizeToTrayOnClose
        {
            get { return _settings.MinimizeToTrayOnClose; }
            set { _settings.MinimizeToTrayOnClose = value; SaveSettings(); }
        }

        public int WindowX
        {
            get { return _settings.WindowX; }
            set { _settings.WindowX = value; SaveSettings(); }
        }

        public int WindowY
        {
            get { return _settings.WindowY; }
            set { _settings.WindowY = value; SaveSettings(); }
        }

        public bool RememberWindowPosition
        {
            get { return _settings.RememberWindowPosition; }
            set { _settings.RememberWindowPosition = value; SaveSettings(); }
        }

        public int WindowWidth
        {
            get { return _settings.WindowWidth; }
            set { _settings.WindowWidth = value; SaveSettings(); }
        }

        public int WindowHeight
        {
            get { return _settings.WindowHeight; }
            set { _settings.WindowHeight = value; SaveSettings(); }
        }

        public bool WindowMaximized
        {
            get { return _settings.WindowMaximized; }
            set { _settings.WindowMaximized = value; SaveSettings(); }
        }

        // --- Lage des Hauptfensters als ein Text ---
        //
        // Die Lage setzt sich aus fünf zusammengehörigen Werten zusammen
        // (Position, Form, Ränder). Einzeln überschrieben ergeben sie oft
        // ein geöffnetes, aber unsichtbares Fenster – etwa wenn Breite und
        // Höhe aus einem alten Durchlauf auf (0, 0) stehen. Darum werden
        // sie hier immer im Paket gelesen und im Paket geschrieben.
        //
        // Format: "X;Y;Breite;Höhe;Maximiert"  (NICHT "x;y" allein)
        public string Fensterlage
        {
            get
            {
                // Unsichtbar gespeichert = kein Maß gespeichert.
                // Bei null bleibt beim Aufrufer die Vorgabe bestehen.
                if (_settings.WindowWidth <= 0 || _settings.WindowHeight <= 0) return null;
                // Example: X 100, Y 50, width 800, height 600, not maximized gives
                // "100;50;800;600;0". Invariant culture keeps the number format independent of
                // regional settings.
                return string.Join(";",
                    _settings.WindowX.ToString(CultureInfo.InvariantCulture),
                    _settings.WindowY.ToString(CultureInfo.InvariantCulture),
                    _settings.WindowWidth.ToString(CultureInfo.InvariantCulture),
                    _settings.WindowHeight.ToString(CultureInfo.InvariantCulture),
                    _settings.WindowMaximized ? "1" : "0");
            }
            set
            {
                string[] teile = (value ?? "").Split(';');
                // Fewer than five parts, such as a bare "x;y" value, leave all stored values
                // untouched; any parts after the fifth are ignored.
                if (teile.Length < 5) { return; }

                // All five numbers are parsed into this array before anything is assigned. One bad
                // part, as in "100;abc;800;600;0", therefore discards the whole value instead of
                // writing a partial layout.
                int[] zahlen = new int[5];
                for (int i = 0; i < 5; i++)
                {
                    if (!int.TryParse(teile[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out zahlen[i])) { return; }
                }

                _settings.WindowX = zahlen[0];
                _settings.WindowY = zahlen[1];
                _settings.WindowWidth = zahlen[2];
                _settings.WindowHeight = zahlen[3];
                // Only exactly 1 means maximized; 0, 2 or -1 all store false.
                _settings.WindowMaximized = zahlen[4] == 1;
                // A single write for all five values, unlike the separate setters above.
                SaveSettings();
            }
        }

        public string CsvFilePath
        {
            get { return _settings.CsvFilePath; }
            set { _settings.CsvFilePath = value; SaveSettings(); }
        }

        public string AnlagenFilePath
        {
            get { return _settings.AnlagenFilePath; }
            set { _settings.AnlagenFilePath = value; SaveSettings(); }
        }

        public int FloatingTimerX
        {
            get { return _settings.FloatingTimerX; }
            set { _settings.FloatingTimerX = value; SaveSettings(); }
        }

        public int FloatingTimerY
        {
            get { return _settings.FloatingTimerY; }
            set { _settings.FloatingTimerY = value; SaveSettings(); }
        }

        public string LizenzEmail
        {
            get { return _settings.LizenzEmail; }
            set { _settings.LizenzEmail = value; SaveSettings(); }
        }

        public string StartButtonColor
        {
            get { return _settings.StartButtonColor; }
            set { _settings.StartButtonColor = value; SaveSettings(); }
        }

        public string StopButtonColor
        {
            get { return _settings.StopButtonColor; }
            set { _settings.StopButtonColor = value; SaveSettings(); }
        }

        public int Schriftgroesse
        {
            // Zero or below is reported as 100. This covers -1 from a missing key and 0 from new
            // AppSettings, whose constructor leaves this field unset.
            get { return _settings.Schriftgroesse <= 0 ? 100 : _settings.Schriftgroesse; }
            set
            {
                // The check compares against the raw stored value. With 0 stored, the getter
                // reports 100, yet setting 100 still counts as a change and writes 100 into the
                // file.
                if (_settings.Schriftgroesse == value) { return; }
                _settings.Schriftgroesse = value;
                SaveSettings();
            }
        }

        public bool Dunkel
        {
            get { return _settings.Dunkel; }
            set
            {
                // Unchanged values skip the write.
                if (_settings.Dunkel == value) { return; }
                _settings.Dunkel = value;
                SaveSettings();
            }
        }
        /// <summary>
        /// Stellt ein, ob M-Call bei der Anmeldung am Windows-Nutzerkonto mitstartet.
        /// Der Eintrag steht unter dem angemeldeten Nutzer, nicht unter dem Rechner –
        /// ein zweiter Benutzer bekommt ihn also nicht automatisch mit.
        /// </summary>
        public bool AutostartMitWindows
        {
            get
            {
                try
                {
                    // Opened read-only. A missing Run key, a missing value or any exception while
                    // reading all report false.
                    using (RegistryKey schlüssel = Registry.CurrentUser.OpenSubKey(RegistryRunKey, false))
                    {
                        return schlüssel != null && schlüssel.GetValue(AutostartName) != null;
                    }
                }
                catch
                {
                    return false;
                }
            }
            set
            {
                try
                {
                    // Opened writable under the current user. If the key does not exist, nothing
                    // is created and the setter returns without a message.
                    using (RegistryKey schlüssel = Registry.CurrentUser.OpenSubKey(RegistryRunKey, true))
                    {
                        if (schlüssel == null) { return; }
                        if (value)
                        {
                            // Mit Anführungszeichen: Programmpfade mit Leerzeichen zählen sonst als zwei Befehle
                            string programmpfad = Assembly.GetExecutingAssembly().Location;
                            schlüssel.SetValue(AutostartName, "\"" + programmpfad + "\"");
                        }
                        else
                        {
                            // With false as the second argument, switching off when no value
                            // exists does nothing instead of throwing.
                            schlüssel.DeleteValue(AutostartName, false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Registry errors are shown in a message instead of being passed to the
                    // caller.
                    Meldung.Zeige(
                        "Autostart konnte nicht geändert werden: " + ex.Message,
                        "Fehler",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Ends in one of five states. An unreadable file gives defaults with writes blocked. A
        /// null result gives defaults with writes allowed. Incomplete content gives defaults with
        /// the file moved aside, or with writes blocked if moving fails. Otherwise the parsed
        /// values are used, followed by the one-time window change when its flag is missing.
        /// </summary>
        private void LoadSettings()
        {
            string json;
            try
            {
                json = Einstellungsdatei.Lies(_settingsFilePath);
            }
            catch
            {
                // Datei da, aber nicht lesbar (gesperrt, kein Zugriff): NICHT überschreiben,
                // der Speicher behält die Standardwerte aber die Datei bleibt unangetastet.
                _settings = new AppSettings();
                _nichtGelesen = true;
                return;
            }

            // Defaults with writing allowed, so the first setter call creates the file.
            if (json == null)
            {
                _settings = new AppSettings();
                return;
            }

            // Ist die Datei aus einem Abbruch heraus nur halb geschrieben, so darf sie
            // nicht als Eingangswert verwendet werden. Sie wird beiseitegelegt, und
            // M-Call startet mit Standardwerten.
            if (Einstellungsdatei.IstUnvollstaendig(json))
            {
                _settings = new AppSettings();
                // Returns the new location of the moved file for the message below, or null when
                // it could not be moved.
                string untauglich = Einstellungsdatei.Beiseitelegen(_settingsFilePath);
                if (untauglich == null)
                {
                    // Verschieben ging nicht – Schutzmodus, damit die beschädigte
                    // Datei nicht überschrieben wird.
                    _nichtGelesen = true;
                    return;
                }

                Meldung.Zeige(
                    "Die Einstellungsdatei war beschädigt und ließ sich nicht lesen. " +
                    "Sie liegt jetzt unter" + "\n" + untauglich +
                    "\n" + "\n" +
                    "M-Call startet mit Standardeinstellungen. " +
                    "Deine bisherigen Pfade stehen in dieser Datei.",
                    "Einstellungen",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }

            // Missing keys become empty strings, false or -1 through the Extract methods; a null
            // result falls back to defaults.
            _settings = SimpleJsonDeserializer.Deserialize(json) ?? new AppSettings();

            // Einmalige Umstellung der Fensterlage: Dateien ohne diesen Schlüssel
            // merken sich die Fensterposition danach wieder.
            if (!_settings.FensterlageUmgestellt112)
            {
                // A file without the FensterlageUmgestellt112 key reads as false, so
                // RememberWindowPosition is forced to true once. Storing the flag lets later
                // starts keep whatever value is saved afterwards.
                _settings.RememberWindowPosition = true;
                _settings.FensterlageUmgestellt112 = true;
                // Written right away. If this write fails, the file still lacks the flag and the
                // next start repeats the change.
                SaveSettings();
            }
        }

        private void SaveSettings()
        {
            // Nach einem Lesefehler wird die Datei nicht geschrieben (s. o.)
            if (_nichtGelesen) { return; }

            // Serialization runs outside the try block, so only errors from writing the file are
            // handled below.
            string json = SimpleJsonSerializer.Serialize(_settings);
            try
            {
                Einstellungsdatei.Schreibe(_settingsFilePath, json, Einstellungsdatei.Utf8MitMarke);
                // A successful write resets the flag, so a later failure is reported again.
                _fehlerGemeldet = false;
            }
            catch (Exception ex)
            {
                // Gespeichert wird bei jeder Fenster- und Einstellungsänderung.
                // Ist die Datei gesperrt, wird der Fehler genau einmal gemeldet
                // und die Arbeit läuft weiter.
                if (_fehlerGemeldet) { return; }
                _fehlerGemeldet = true;

                Meldung.Zeige(
                    "Deine Einstellungen konnten gerade nicht gespeichert werden." +
                    "\n" + "\n" +
                    "Die Datei ist in Gebrauch:" + "\n" +
                    _settingsFilePath + "\n" + "\n" +
                    "Das macht meist ein zweites M-Call, eine Sicherung oder ein Virenscanner. " +
                    "Deine bisherigen Einstellungen sind unverändert geblieben." +
                    "\n" + "\n" +
                    "Schließ das andere Programm und stell es danach noch einmal ein." +
                    "\n" + "\n" +
                    "Grund: " + (ex != null ? ex.Message : string.Empty),
                    "Einstellungen",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Plain holder for the stored values. Its constructor values apply only to fresh settings;
        /// values loaded from a file come from the Extract methods, where a missing bool key yields
        /// false even for MinimizeToTrayOnClose.
        /// </summary>
        private class AppSettings
        {
            public string Username { get; set; }
            public bool MinimizeToTrayOnClose { get; set; }
            public int WindowX { get; set; }
            public int WindowY { get; set; }
            public bool RememberWindowPosition { get; set; }
            public int WindowWidth { get; set; }
            public int WindowHeight { get; set; }
            public bool WindowMaximized { get; set; }
            public string CsvFilePath { get; set; }
            public string AnlagenFilePath { get; set; }
            public int FloatingTimerX { get; set; }
            public int FloatingTimerY { get; set; }
            public string LizenzEmail { get; set; }
            public string StartButtonColor { get; set; }
            public string StopButtonColor { get; set; }
            public int Schriftgroesse { get; set; }
            public bool Dunkel { get; set; }
            public bool FensterlageUmgestellt112 { get; set; }

            public AppSettings()
            {
                Username = string.Empty;
                MinimizeToTrayOnClose = true;
                // -1 marks a position or size as unset; Fensterlage treats a width or height of
                // zero or below as no stored layout.
                WindowX = -1;
                WindowY = -1;
                RememberWindowPosition = true;
                // Neue Einstellungen brauchen die einmalige Umstellung nicht.
                FensterlageUmgestellt112 = true;
                WindowWidth = -1;
                WindowHeight = -1;
                WindowMaximized = false;
                CsvFilePath = string.Empty;
                AnlagenFilePath = string.Empty;
                FloatingTimerX = -1;
                FloatingTimerY = -1;
                LizenzEmail = string.Empty;
                StartButtonColor = string.Empty;
                StopButtonColor = string.Empty;
            }
        }

        // Simple JSON-Serializer ohne externe Abhängigkeiten
        private static class SimpleJsonSerializer
        {
            /// <summary>
            /// Writes every field in a fixed order, one key per line. Bools are lowered to true or
            /// false, strings pass through EscapeJson and ints are unquoted; the last pair has no
            /// trailing comma.
            /// </summary>
            public static string Serialize(AppSettings settings)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("{");
                sb.AppendLine("  \"Username\": \"" + EscapeJson(settings.Username) + "\",");
                sb.AppendLine("  \"MinimizeToTrayOnClose\": " + settings.MinimizeToTrayOnClose.ToString().ToLower() + ",");
                sb.AppendLine($"  \"WindowX\": {settings.WindowX},");
                sb.AppendLine($"  \"WindowY\": {settings.WindowY},");
                sb.AppendLine("  \"RememberWindowPosition\": " + settings.RememberWindowPosition.ToString().ToLower() + ",");
                sb.AppendLine($"  \"WindowWidth\": {settings.WindowWidth},");
                sb.AppendLine($"  \"WindowHeight\": {settings.WindowHeight},");
                sb.AppendLine("  \"WindowMaximized\": " + settings.WindowMaximized.ToString().ToLower() + ",");
                sb.AppendLine("  \"CsvFilePath\": \"" + EscapeJson(settings.CsvFilePath) + "\",");
                sb.AppendLine("  \"AnlagenFilePath\": \"" + EscapeJson(settings.AnlagenFilePath) + "\",");
                sb.AppendLine($"  \"FloatingTimerX\": {settings.FloatingTimerX},");
                sb.AppendLine($"  \"FloatingTimerY\": {settings.FloatingTimerY},");
                sb.AppendLine("  \"LizenzEmail\": \"" + EscapeJson(settings.LizenzEmail) + "\",");
                sb.AppendLine("  \"StartButtonColor\": \"" + EscapeJson(settings.StartButtonColor) + "\",");
                sb.AppendLine("  \"StopButtonColor\": \"" + EscapeJson(settings.StopButtonColor) + "\",");
                sb.AppendLine($"  \"Schriftgroesse\": {settings.Schriftgroesse},");
                sb.AppendLine("  \"Dunkel\": " + settings.Dunkel.ToString().ToLower() + ",");
                sb.AppendLine("  \"FensterlageUmgestellt112\": " + settings.FensterlageUmgestellt112.ToString().ToLower());
                sb.AppendLine("}");
                return sb.ToString();
            }

            private static string EscapeJson(string value)
            {
                if (string.IsNullOrEmpty(value)) { return string.Empty; }
                // Backslashes are doubled first so that the backslashes added for quotes and
                // control characters are not doubled again. For example, C:\Daten becomes
                // C:\\Daten, and null or empty gives an empty string.
                return value.Replace("\\", "\\\\")
                           .Replace("\"", "\\\"")
                           .Replace("\n", "\\n")
                           .Replace("\r", "\\r")
                           .Replace("\t", "\\t");
            }
        }

        // Simple JSON-Deserializer
        private static class SimpleJsonDeserializer
        {
            /// <summary>
            /// Each key is looked up on its own by text search, so key order does not matter. Any
            /// exception during extraction discards all values and returns fresh defaults.
            /// </summary>
            public static AppSettings Deserialize(string json)
            {
                AppSettings settings = new AppSettings();
                try
                {
                    settings.Username = ExtractStringValue(json, "Username");
                    settings.MinimizeToTrayOnClose = ExtractBoolValue(json, "MinimizeToTrayOnClose");
                    settings.WindowX = ExtractIntValue(json, "WindowX");
                    settings.WindowY = ExtractIntValue(json, "WindowY");
                    settings.RememberWindowPosition = ExtractBoolValue(json, "RememberWindowPosition");
                    settings.WindowWidth = ExtractIntValue(json, "WindowWidth");
                    settings.WindowHeight = ExtractIntValue(json, "WindowHeight");
                    settings.WindowMaximized = ExtractBoolValue(json, "WindowMaximized");
                    settings.CsvFilePath = ExtractStringValue(json, "CsvFilePath");
                    settings.AnlagenFilePath = ExtractStringValue(json, "AnlagenFilePath");
                    settings.FloatingTimerX = ExtractIntValue(json, "FloatingTimerX");
                    settings.FloatingTimerY = ExtractIntValue(json, "FloatingTimerY");
                    settings.LizenzEmail = ExtractStringValue(json, "LizenzEmail");
                    settings.StartButtonColor = ExtractStringValue(json, "StartButtonColor");
                    settings.StopButtonColor = ExtractStringValue(json, "StopButtonColor");
                    settings.Schriftgroesse = ExtractIntValue(json, "Schriftgroesse");
                    settings.Dunkel = ExtractBoolValue(json, "Dunkel");
                    settings.FensterlageUmgestellt112 = ExtractBoolValue(json, "FensterlageUmgestellt112");
                }
                catch
                {
                    return new AppSettings();
                }
                return settings;
            }

            private static string ExtractStringValue(string json, string key)
            {
                string pattern = "\"" + key + "\"";
                // Searching with the surrounding quotes matches a whole key name; the first
                // occurrence in the text is used.
                int keyIndex = json.IndexOf(pattern);
                if (keyIndex == -1) { return string.Empty; }

                // The first quote after the key opens the value, and the increment below moves
                // quoteStart to the value's first character.
                int quoteStart = json.IndexOf("\"", keyIndex + pattern.Length);
                if (quoteStart == -1) { return string.Empty; }
                quoteStart++;

                // Maskierte Zeichen werden samt Backslash übersprungen, damit ein
                // maskiertes Anführungszeichen den Wert nicht beendet.
                int quoteEnd = quoteStart;
                while (quoteEnd < json.Length)
                {
                    // For the stored text a\"b", the backslash step jumps over the escaped quote
                    // and the loop stops at the quote after b.
                    if (json[quoteEnd] == '\\') { quoteEnd += 2; }
                    else if (json[quoteEnd] == '"') { break; }
                    else { quoteEnd++; }
                }
                // A value without a closing quote before the end of the text yields an empty
                // string, and so does a trailing backslash that pushes quoteEnd past the end.
                if (quoteEnd >= json.Length) { return string.Empty; }

                return UnescapeJson(json.Substring(quoteStart, quoteEnd - quoteStart));
            }

            /// <summary>
            /// Example: the stored text C:\\neu, with two backslashes, first turns the pair into
            /// the placeholder, so the \n rule cannot match; it ends as C:\neu with one backslash
            /// instead of a line break.
            /// </summary>
            private static string UnescapeJson(string value)
            {
                if (string.IsNullOrEmpty(value)) { return string.Empty; }
                // Platzhalter verwenden, damit ein maskierter Backslash vor n, r oder t nicht als Steuerzeichen gelesen wird
                return value.Replace("\\\\", "\x00")
                           .Replace("\\\"", "\"")
                           .Replace("\\n", "\n")
                           .Replace("\\r", "\r")
                           .Replace("\\t", "\t")
                           .Replace("\x00", "\\");
            }

            private static bool ExtractBoolValue(string json, string key)
            {
                string pattern = "\"" + key + "\"";
                int keyIndex = json.IndexOf(pattern);
                if (keyIndex == -1) { return false; }

                int colonIndex = json.IndexOf(":", keyIndex + pattern.Length);
                if (colonIndex == -1) { return false; }

                // Everything after the colon is trimmed and checked for a leading true in any
                // letter case. "true," and "True" give true; any other value, and a missing key,
                // give false.
                string valueStr = json.Substring(colonIndex + 1).Trim();
                return valueStr.StartsWith("true", StringComparison.OrdinalIgnoreCase);
            }

            private static int ExtractIntValue(string json, string key)
            {
                string pattern = "\"" + key + "\"";
                int keyIndex = json.IndexOf(pattern);
                // -1 for a missing key matches the constructor defaults for positions and sizes.
                if (keyIndex == -1) { return -1; }

                int colonIndex = json.IndexOf(":", keyIndex + pattern.Length);
                if (colonIndex == -1) { return -1; }

                colonIndex++;
                StringBuilder numStr = new StringBuilder();
                // Characters before the first digit or minus, such as the space after the colon,
                // are skipped, and collection stops at the first other character after that. For
                // example, ": -1," collects "-1".
                for (int i = colonIndex; i < json.Length; i++)
                {
                    char c = json[i];
                    if (char.IsDigit(c) || c == '-')
                    {
                        numStr.Append(c);
                    }
                    else if (numStr.Length > 0)
                    {
                        break;
                    }
                }

                int result;
                // Text that is not a valid int, such as an empty buffer when no digit follows the
                // colon, returns -1.
                if (int.TryParse(numStr.ToString(), out result))
                {
                    return result;
                }
                return -1;
            }
        }
    }
}
