/*
 * Appends diagnostic text to log files in the application's Data folder, with every write
 * serialised by one shared lock. Lizenz adds a single timestamped line to lizenz.log. Schreibe
 * records a handled exception, optionally with the state of the file involved. SchreibeUnerwartet
 * records an uncaught exception and returns the path it wrote to. Each writer checks its file's
 * size before appending; once the file is too large, it is copied to a ".alt" file and deleted, so
 * only one older generation is kept. The writers catch their own I/O failures, so a logging
 * problem does not reach the caller as an exception.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace MCall.Services
{
    /// <summary>
    /// Hält Ausnahmen in einer erreichbaren Datei fest.
    /// </summary>
    public static class Fehlerprotokoll
    {
        /// <summary>
        /// Shared by all three writers so that one call's rotation and append cannot interleave
        /// with another call in the same process; it does nothing to coordinate with other
        /// processes.
        /// </summary>
        private static readonly object Sperre = new object();
        private const string Dateiname = "fehler.log";
        /// <summary>
        /// Limit for fehler.log, 1048576 bytes; lizenz.log uses its own smaller limit further down.
        /// </summary>
        private const long HoechstGroesse = 1024 * 1024;

        /// <summary>
        /// Recomputed on every access from the application base directory, so it is not tied to the
        /// CSV location set by the user.
        /// </summary>
        public static string Pfad => Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory, "Data", Dateiname);

        /// <summary>
        /// Die knappere Aufzeichnung der Lizenzprüfung.
        /// </summary>
        public static string LizenzPfad => Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory, "Data", "lizenz.log");

        public static void Lizenz(string zeile)
        {
            try
            {
                lock (Sperre)
                {
                    string datei = LizenzPfad;
                    // CreateDirectory returns quietly when the folder already exists, so calling
                    // it on every write is harmless.
                    Directory.CreateDirectory(Path.GetDirectoryName(datei));
                    var info = new FileInfo(datei);
                    // Rotation threshold 256 * 1024 = 262144 bytes: a file of 262145 bytes is
                    // copied over any earlier ".alt" and deleted, and the append below then starts
                    // a fresh file.
                    if (info.Exists && info.Length > 256 * 1024)
                    {
                        File.Copy(datei, datei + ".alt", true);
                        File.Delete(datei);
                    }
                    // The byte-order mark requested here is only written when the append creates
                    // the file, not on every line.
                    File.AppendAllText(datei,
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  M-Call " +
                        Assembly.GetExecutingAssembly().GetName().Version +
                        "  " + zeile + Environment.NewLine,
                        new UTF8Encoding(true));
                }
            }
            catch (Exception) { }
        }

        public static void Schreibe(string aktion, string datei, Exception fehler)
        {
            try
            {
                // The entry is assembled before taking the lock, so only the file operations are
                // held under it.
                var text = new StringBuilder();
                text.AppendLine("==== " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") +
                    "  M-Call " + Assembly.GetExecutingAssembly().GetName().Version);
                text.AppendLine("Aktion: " + aktion);
                if (!String.IsNullOrEmpty(datei))
                {
                    text.AppendLine("Datei:  " + datei);
                    // Adds the target file's size, timestamp, read-only flag and neighbouring
                    // files, to show why access to it failed.
                    text.AppendLine("Zustand: " + Dateizustand(datei));
                }
                // Walks from the outermost to the innermost exception, one line each; the HResult
                // is printed as eight hex digits, so negative values show as their
                // two's-complement form.
                for (Exception e = fehler; e != null; e = e.InnerException)
                {
                    text.AppendLine(e.GetType().FullName + " (0x" + e.HResult.ToString("X8") +
                        "): " + e.Message);
                }
                // The full ToString output follows the summary lines, adding stack traces; a null
                // exception leaves an empty line.
                text.AppendLine(fehler == null ? String.Empty : fehler.ToString());
                text.AppendLine();

                lock (Sperre)
                {
                    string ziel = Pfad;
                    Directory.CreateDirectory(Path.GetDirectoryName(ziel));
                    var info = new FileInfo(ziel);
                    if (info.Exists && info.Length > HoechstGroesse)
                    {
                        File.Copy(ziel, ziel + ".alt", true);
                        File.Delete(ziel);
                    }
                    File.AppendAllText(ziel, text.ToString(), new UTF8Encoding(true));
                }
            }
            catch (Exception)
            {
                // Die Aufzeichnung darf das Programm nicht zum Absturz bringen.
            }
        }

        /// <summary>
        /// Schreibt einen Absturz, der nirgends gefangen wurde, und gibt den Pfad
        /// zurück, unter dem er festgehalten wurde. Ist der Weg über die Anwendung
        /// nicht frei, wird der Ersatzpfad im Temp-Ordner versucht; scheitern
        /// beide, ist das Ergebnis null.
        /// </summary>
        public static string SchreibeUnerwartet(string aktion, Exception fehler)
        {
            string eintrag;
            try
            {
                var text = new StringBuilder();
                text.AppendLine("==== " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") +
                    "  M-Call " + Assembly.GetExecutingAssembly().GetName().Version);
                text.AppendLine("Aktion: " + aktion);
                text.AppendLine("Programm: " + Assembly.GetExecutingAssembly().Location);

                // Welche Version der gemeinsam benutzten Bausteine geladen war,
                // gehört ins Protokoll.
                foreach (Assembly baugruppe in AppDomain.CurrentDomain.GetAssemblies())
                {
                    // Only M_Tools and Newtonsoft.Json are reported; all other loaded assemblies
                    // are skipped.
                    string name = baugruppe.GetName().Name;
                    if (name != "M_Tools" && name != "Newtonsoft.Json") continue;
                    string herkunft;
                    try
                    {
                        // Location is empty for assemblies loaded from memory and can throw for
                        // dynamic ones, hence the nested try.
                        herkunft = String.IsNullOrEmpty(baugruppe.Location)
                            ? "aus dem Speicher" : baugruppe.Location;
                    }
                    catch (Exception) { herkunft = "unbekannt"; }
                    text.AppendLine("Geladen: " + name + " " +
                        baugruppe.GetName().Version + " von " + herkunft);
                }

                // Marks a null exception explicitly, because the loop below writes nothing for it.
                if (fehler == null) text.AppendLine("Ausnahme: ohne Angabe");
                for (Exception e = fehler; e != null; e = e.InnerException)
                {
                    text.AppendLine(e.GetType().FullName + " (0x" + e.HResult.ToString("X8") +
                        "): " + e.Message);
                }
                text.AppendLine(fehler == null ? String.Empty : fehler.ToString());
                text.AppendLine();
                eintrag = text.ToString();
            }
            catch (Exception ex)
            {
                // Lieber ein knapper Eintrag als ein zweiter Absturz.
                eintrag = "==== " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") +
                    "  M-Call  " + aktion + Environment.NewLine +
                    (fehler == null ? "ohne Angabe" : fehler.ToString()) +
                    Environment.NewLine + "(Eintrag unvollständig: " + ex.Message + ")" +
                    Environment.NewLine + Environment.NewLine;
            }

            // Targets are tried in order: the Data folder first, then an M-Call folder under the
            // user's temp path.
            foreach (string ziel in new[] { Pfad, Path.Combine(
                Path.GetTempPath(), "M-Call", "fehler.log") })
            {
                try
                {
                    lock (Sperre)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(ziel));
                        var info = new FileInfo(ziel);
                        if (info.Exists && info.Length > HoechstGroesse)
                        {
                            File.Copy(ziel, ziel + ".alt", true);
                            File.Delete(ziel);
                        }
                        File.AppendAllText(ziel, eintrag, new UTF8Encoding(true));
                    }
                    // Returning on the first successful append keeps the entry from being written
                    // twice.
                    return ziel;
                }
                catch (Exception)
                {
                    // Dieser Weg ist nicht frei, der nächste wird versucht.
                }
            }
            // Reached only when both targets failed, so the caller can tell that nothing was
            // recorded.
            return null;
        }

        private static string Dateizustand(string datei)
        {
            // Zeigt, ob das Schreiben an der Datei oder am Ordner scheiterte.
            try
            {
                var text = new StringBuilder();
                var info = new FileInfo(datei);
                text.Append(info.Exists
                    ? "vorhanden, " + info.Length + " Byte, geändert " +
                      info.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss") +
                      ((info.Attributes & FileAttributes.ReadOnly) != 0
                            ? ", schreibgeschützt" : String.Empty)
                    : "nicht vorhanden");
                string ordner = info.DirectoryName;
                if (!String.IsNullOrEmpty(ordner) && Directory.Exists(ordner))
                {
                    // Lists files in the same folder whose names start with the file name plus a
                    // dot, such as rotated or backup copies.
                    string[] gleiche = Directory.GetFiles(ordner, info.Name + ".*");
                    if (gleiche.Length > 0)
                    {
                        text.Append("; daneben: ");
                        text.Append(String.Join(", ", Array.ConvertAll(gleiche, Path.GetFileName)));
                    }
                }
                else text.Append("; Ordner nicht erreichbar");
                return text.ToString();
            }
            catch (Exception ex)
            {
                // Errors here become part of the log text instead of aborting the surrounding
                // Schreibe call.
                return "nicht lesbar (" + ex.Message + ")";
            }
        }
    }
}
