using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MCall.Models;

namespace MCall.Services
{
    /// <summary>
    /// CSV-Repository für das Speichern und Laden von Anrufeinträgen.
    /// </summary>
    public class CsvRepository
    {
        private readonly string _dataDirectory;
        private readonly SettingsService _settingsService;
        private const string CSV_SEPARATOR = ";";
        private const int MaxRetries = 5;
        private const int BaseRetryDelayMs = 200;

        /// <summary>
        /// Dynamic CSV file path retrieved from settings or default location
        /// </summary>
        private string CsvDateiPfad
        {
            // The path is resolved again on every access, so a changed setting applies to the next
            // read or write without creating a new repository.
            get { return GetCsvFilePath(); }
        }

        /// <summary>
        /// Konstruktor des CsvRepository.
        /// </summary>
        public CsvRepository()
            : this(new SettingsService())
        {
        }

        /// <summary>
        /// Konstruktor des CsvRepository mit SettingsService.
        /// </summary>
        /// <param name="settingsService">Der Settings-Service für Benutzereinstellungen.</param>
        public CsvRepository(SettingsService settingsService)
        {
            _settingsService = settingsService;
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            _dataDirectory = Path.Combine(baseDir, "Data");
        }

        /// <summary>
        /// Determines the CSV file path - uses user settings or falls back to default
        /// </summary>
        /// <returns>Full path to CSV file</returns>
        private string GetCsvFilePath()
        {
            // Check if custom path is set
            string customPath = _settingsService?.CsvFilePath;

            // A custom path that fails validation falls back to the default file without any
            // message, so entries may land somewhere other than the configured location.
            if (!string.IsNullOrWhiteSpace(customPath) && IsValidPath(customPath))
            {
                return customPath;
            }

            // Use default path
            return Path.Combine(_dataDirectory, "MCall_Log.csv");
        }

        /// <summary>
        /// Validates whether a path could be a valid CSV file location
        /// </summary>
        private bool IsValidPath(string path)
        {
            try
            {
                // A relative name such as "log.csv" has an empty directory and is rejected. Path
                // methods that throw on invalid characters end in the catch below.
                string directory = Path.GetDirectoryName(path);
                string fileName = Path.GetFileName(path);

                if (String.IsNullOrWhiteSpace(directory) || String.IsNullOrWhiteSpace(fileName))
                {
                    return false;
                }

                // Basic validation - ensure it has a file extension
                if (String.IsNullOrWhiteSpace(Path.GetExtension(path)))
                {
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Speichert einen Anrufeintrag in der CSV-Datei.
        /// </summary>
        /// <param name="entry">Der zu speichernde Anrufeintrag.</param>
        /// <exception cref="ApplicationException">Wird bei Fehlern im CSV-Format oder I/O ausgelöst.</exception>
        public void SaveCallEntry(CallEntry entry)
        {
            // Sicherheit: der Anruf ist ohne Problembeschreibung nichts wert
            if (string.IsNullOrWhiteSpace(entry?.ProblemBeschreibung))
            {
                // This check runs before any directory or file is created, so a rejected entry
                // leaves nothing on disk. A null entry is rejected here too, which keeps
                // CreateCsvLine from ever seeing null.
                throw new ApplicationException(
                    "Die Problembeschreibung ist leer. Ohne Text wird der Anruf nicht gespeichert.");
            }

            try
            {
                // The order matters: the directory must exist before the file is created, and the
                // header must be written before the first data line is appended.
                EnsureCsvDirectoryExists();
                EnsureCsvFileExists();

                string csvLine = CreateCsvLine(entry);
                AppendLineWithRetry(csvLine);
            }
            catch (IOException ex)
            {
                // Only IOException and UnauthorizedAccessException are wrapped. This includes the
                // last IOException after all retries; any other exception reaches the caller
                // unchanged.
                throw new ApplicationException($"Fehler beim Speichern in die CSV-Datei: {ex.Message}", ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new ApplicationException($"Keine Berechtigung zum Schreiben der Datei: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Lädt alle Anrufeinträge aus der CSV-Datei.
        /// </summary>
        /// <returns>Liste aller Anrufeinträge.</returns>
        public List<CallEntry> LoadAllEntries()
        {
            var entries = new List<CallEntry>();

            // A missing file is not an error, because it is only created by the first save.
            if (!File.Exists(CsvDateiPfad))
            {
                return entries; // Leere Liste zurückgeben, wenn Datei nicht existiert
            }

            try
            {
                // The whole text is split with TeileInDatensaetze rather than line by line, so a
                // quoted field containing a line break stays one record.
                string[] lines = TeileInDatensaetze(File.ReadAllText(CsvDateiPfad, Encoding.UTF8));

                // Erste Zeile überspringen (Header)
                for (int i = 1; i < lines.Length; i++)
                {
                    // Starting at index 1 treats the first record as the header, which
                    // EnsureCsvFileExists always writes first. The final empty record after a
                    // trailing newline is skipped here.
                    if (!string.IsNullOrWhiteSpace(lines[i]))
                    {
                        CallEntry entry = ParseCsvLine(lines[i]);
                        // Rows that cannot be parsed are dropped without notice, so the count can
                        // be lower than the number of data lines.
                        if (entry != null)
                        {
                            entries.Add(entry);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException($"Fehler beim Laden der CSV-Datei: {ex.Message}", ex);
            }

            return entries;
        }

        /// <summary>
        /// Öffnet die CSV-Datei im Notepad++ Editor.
        /// </summary>
        public void OpenCsvFile()
        {
            // Der Pfad wird einmal aufgelöst und für Prüfung und Öffnen verwendet.
            string dateiPfad = CsvDateiPfad;

            if (!File.Exists(dateiPfad))
            {
                throw new FileNotFoundException(
                    $"Unter {dateiPfad} gibt es noch keine CSV-Datei. Sie entsteht beim ersten gespeicherten Anruf. Stimmt der Pfad nicht, änderst du ihn in den Einstellungen.", dateiPfad);
            }

            // Checking and opening use the same resolved path, so the error message names the file
            // that would have been opened.
            OpenCsvLogFile(dateiPfad);
        }

        /// <summary>
        /// Öffnet die CSV-Logdatei im Notepad++ Editor (oder Notepad als Fallback).
        /// </summary>
        /// <param name="filePath">Der Pfad zur CSV-Datei.</param>
        private void OpenCsvLogFile(string filePath)
        {
            string npPath = FindNotepadPlusPlus();

            try
            {
                if (!string.IsNullOrEmpty(npPath))
                {
                    // The quotes keep a path with spaces together as a single argument.
                    System.Diagnostics.Process.Start(npPath, $"\"{filePath}\"");
                }
                else
                {
                    // Fallback auf notepad.exe
                    System.Diagnostics.Process.Start("notepad.exe", $"\"{filePath}\"");
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException($"Fehler beim Öffnen der Datei: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Versucht den Pfad zu Notepad++ herauszufinden.
        /// </summary>
        /// <returns>Der Dateipfad zu Notepad++ oder null wenn nicht gefunden.</returns>
        private string FindNotepadPlusPlus()
        {
            // The fixed install locations are checked first, so the slower "where" process only
            // starts when both are missing.
            string[] commonPaths = new string[]
            {
                @"C:\Program Files\Notepad++\notepad++.exe",
                @"C:\Program Files (x86)\Notepad++\notepad++.exe"
            };

            foreach (string path in commonPaths)
            {
                if (File.Exists(path))
                {
                    return path;
                }
            }

            // Versuche über PATH-Umgebungsvariable zu finden
            try
            {
                var psi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "where",
                    Arguments = "notepad++.exe",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using (var process = System.Diagnostics.Process.Start(psi))
                {
                    // "where" prints one match per line, and only the first match is used.
                    string output = process.StandardOutput.ReadLine();
                    if (!string.IsNullOrWhiteSpace(output) && File.Exists(output.Trim()))
                {
                    return output.Trim();
                }
                }
            }
            catch
            {
                // "where" nicht gefunden oder fehlgeschlagen
            }

            // null makes OpenCsvLogFile fall back to notepad.exe.
            return null; // Nicht gefunden
        }

        /// <summary>
        /// Ermittelt den Pfad der aktuellen CSV-Datei.
        /// </summary>
        /// <returns>Der Pfad der aktuellen CSV-Datei.</returns>
        public string GetCurrentCsvFilePath()
        {
            return CsvDateiPfad;
        }

        private void EnsureCsvDirectoryExists()
        {
            string directory = Path.GetDirectoryName(CsvDateiPfad);
            if (!String.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        private void EnsureCsvFileExists()
        {
            if (File.Exists(CsvDateiPfad))
            {
                return;
            }

            // Exklusiv anlegen: Schreibt gleichzeitig ein anderer Mitarbeiter auf
            // dem gemeinsamen Laufwerk los, entsteht sonst ein zweiter Kopf.
            try
            {
                // CreateNew throws an IOException when the file already exists. Only the process
                // that actually creates the file writes the header, and it is written with a UTF-8
                // BOM.
                using (var stream = new FileStream(
                    CsvDateiPfad, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                using (var writer = new StreamWriter(stream, new UTF8Encoding(true)))
                {
                    writer.WriteLine(CreateCsvHeader());
                }
            }
            catch (IOException)
            {
                // Die Datei wurde inzwischen von einem anderen Mitarbeiter angelegt.
            }
        }

        /// <summary>
        /// Schreibt die Zeile trotz einer Sperre durch ein anderes Programm.
        /// Über ein Netzlaufwerk kann die Datei jederzeit von jemandem geöffnet
        /// sein, dann wird kurz gewartet und erneut versucht.
        /// </summary>
        private void AppendLineWithRetry(string line)
        {
            Exception letzterFehler = null;

            // The waits grow linearly: 200, 400, 600, 800 and 1000 ms, which is 3000 ms in total.
            // The wait also happens after the fifth failure, before the throw.
            for (int versuch = 0; versuch < MaxRetries; versuch++)
            {
                try
                {
                    // FileShare.Read: jeder darf jederzeit mitlesen, während
                    // hier nur noch das Anhängen abgewickelt wird.
                    using (var stream = new FileStream(
                        CsvDateiPfad, FileMode.Append, FileAccess.Write, FileShare.Read))
                    using (var writer = new StreamWriter(stream, Encoding.UTF8))
                    {
                        writer.WriteLine(line);
                    }
                    return;
                }
                catch (IOException ex)
                {
                    letzterFehler = ex;
                    // Only IOException is retried. UnauthorizedAccessException ends the loop at
                    // once.
                    System.Threading.Thread.Sleep(BaseRetryDelayMs * (versuch + 1));
                }
            }

            // Only the last of the collected errors is rethrown, and SaveCallEntry wraps it.
            throw letzterFehler;
        }

        private string CreateCsvHeader()
        {
            // The column order must match CreateCsvLine and the indexes in ParseCsvLine. This
            // gives 13 columns with Verrechenbar at index 12.
            return string.Join(CSV_SEPARATOR,
                "AnlagenNr.",
                "Datum",
                "Uhrzeit Von",
                "Bis",
                "Wer hat den Support begonnen",
                "Zusätzliche MA",
                "Problem Art",
                "Wer hat angerufen Kunde/Händler",
                "Problem Beschreibung",
                "Ursache",
                "Lösung",
                "Anlage in Garantie",
                "Verrechenbar");
        }

        private string CreateCsvLine(CallEntry entry)
        {
            // A missing UhrzeitBis becomes an empty field. The date format must stay "dd.MM.yyyy"
            // because ParseCsvLine reads it with TryParseExact.
            return string.Join(CSV_SEPARATOR,
                EscapeCsvField(entry.AnlagenNr),
                EscapeCsvField(entry.Datum.ToString("dd.MM.yyyy")),
                EscapeCsvField(entry.UhrzeitVon.ToString("HH:mm:ss")),
                EscapeCsvField(entry.UhrzeitBis?.ToString("HH:mm:ss") ?? ""),
                EscapeCsvField(entry.WerHatSupportBegonnen),
                EscapeCsvField(entry.ZusaetzlicheMA),
                EscapeCsvField(entry.ProblemArt),
                EscapeCsvField(entry.WerHatAngerufen),
                EscapeCsvField(entry.ProblemBeschreibung),
                EscapeCsvField(entry.Ursache),
                EscapeCsvField(entry.Loesung),
                EscapeCsvField(entry.AnlageInGarantie),
                EscapeCsvField(entry.Verrechenbar ? "Ja" : "Nein")
            );
        }

        private string EscapeCsvField(string field)
        {
            // Null and empty both produce an empty field, so a null text is read back as "".
            if (String.IsNullOrEmpty(field))
            {
                return "";
            }

            // Anführungszeichen, Semikolon und Zeilenumbrüche müssen geschützt werden.
            if (field.Contains(CSV_SEPARATOR) || field.Contains("\"") ||
                field.Contains("\n") || field.Contains("\r"))
            {
                // Example: a;"b" becomes "a;""b""", with the inner quotes doubled and the whole
                // field enclosed in quotes.
                return "\"" + field.Replace("\"", "\"\"") + "\"";
            }

            return field;
        }

        private CallEntry ParseCsvLine(string line)
        {
            try
            {
                List<string> fields = ParseCsvFields(line);

                // Rows with exactly 12 fields are still accepted. Verrechenbar then keeps the
                // value CallEntry gives it by default.
                if (fields.Count < 12) // Mindestens 12 Felder erwartet
                {
                    return null; // Ungültige Zeile überspringen
                }

                var entry = new CallEntry
                {
                    AnlagenNr = fields[0],
                    WerHatSupportBegonnen = fields[4],
                    ZusaetzlicheMA = fields[5],
                    ProblemArt = fields[6],
                    WerHatAngerufen = fields[7],
                    ProblemBeschreibung = fields[8],
                    Ursache = fields[9],
                    Loesung = fields[10],
                    AnlageInGarantie = fields[11]
                };

            // Datum parsen
            if (DateTime.TryParseExact(fields[1], "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime datum))
            {
                entry.Datum = datum;
            }

            // UhrzeitVon parsen
            if (DateTime.TryParse(fields[2], out DateTime uhrzeitVon))
            {
                entry.UhrzeitVon = uhrzeitVon;
            }

            // UhrzeitBis parsen (kann null sein)
            if (!String.IsNullOrWhiteSpace(fields[3]) && DateTime.TryParse(fields[3], out DateTime uhrzeitBis))
            {
                entry.UhrzeitBis = uhrzeitBis;
            }

            // Verrechenbar parsen (neue Spalte in Spalte 12)
            if (fields.Count > 12 && !string.IsNullOrWhiteSpace(fields[12]))
            {
                // Only "Ja" counts as true, ignoring case and surrounding spaces. Any other text
                // gives false.
                entry.Verrechenbar = fields[12].Trim().Equals("Ja", StringComparison.OrdinalIgnoreCase);
            }

                return entry;
            }
            catch
            {
                // Any exception while building the entry only skips this row.
                return null; // Bei Fehler Zeile überspringen
            }
        }

        /// <summary>
        /// Zerlegt einen CSV-Text an den Zeilenumbrüchen außerhalb von Anführungszeichen.
        /// Ein Umbruch in einem Feld in Anführungszeichen gehört zum Feld.
        /// </summary>
        internal static string[] TeileInDatensaetze(string text)
        {
            var datensaetze = new List<string>();
            int anfang = 0;
            bool inAnfuehrung = false;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '"')
                {
                    // A doubled quote inside a field toggles twice, so the state stays correct for
                    // escaped quotes.
                    inAnfuehrung = !inAnfuehrung;
                }
                else if (text[i] == '\n' && !inAnfuehrung)
                {
                    // Removing '\r' here lets CRLF and LF files split the same way.
                    datensaetze.Add(text.Substring(anfang, i - anfang).TrimEnd('\r'));
                    anfang = i + 1;
                }
            }

            // The rest after the last newline is always added, so text ending in a newline yields
            // a final empty record.
            datensaetze.Add(text.Substring(anfang).TrimEnd('\r'));
            return datensaetze.ToArray();
        }

        private List<string> ParseCsvFields(string line)
        {
            // Die Zerlegung der Zeile übernimmt M_Tools.
            return M_Tools.Csv.ZerlegeZeile(line, ';', false);
        }
    }
}
