using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using M_Tools;
using MCall.Models;

namespace MCall.Services
{
    /// <summary>
    /// Reads and writes the encrypted Anlagen file shared by several workstations. It retries while
    /// other programs hold the file and uses a lock file when saving.
    /// </summary>
    public class AnlagenRepository
    {
        /// <summary>
        /// ';' is also hard-coded in TeileZeile, in the header check of ZeileZuAnlage and in
        /// CsvKopfzeile. Changing only this constant breaks reading.
        /// </summary>
        private const string CSV_SEPARATOR = ";";

        /// <summary>
        /// Reads are tried at least five times. Other IOExceptions wait 200, 400, 600 and 800 ms,
        /// then 1000 ms.
        /// </summary>
        private const int MaxRetries = 5;
        private const int BaseRetryDelayMs = 200;

        /// <summary>
        /// These are static, so the decryption cache and its lock are shared by all repository
        /// instances in the process.
        /// </summary>
        private static readonly object ZwischenspeicherSperre = new object();

        private const string CsvKopfzeile = "Anlage;HinweisTyp;HinweisText";

        private readonly SettingsService _settingsService;
        private readonly string _standardVerzeichnis;

        private static byte[] _letzteRohdaten;
        private static string _letzterKlartext;

        public AnlagenRepository(SettingsService settingsService)
        {
            _settingsService = settingsService;
            // The default file lies in Data under the application folder.
            string basis = AppDomain.CurrentDomain.BaseDirectory;
            _standardVerzeichnis = Path.Combine(basis, "Data");
        }

        public AnlagenRepository()
            : this(new SettingsService())
        {
        }

        public string AnlagenDateiPfad
        {
            get
            {
                // A path set in the settings wins. It is read on every access, so a changed
                // setting applies to the next load or save.
                string gesetzt = _settingsService?.AnlagenFilePath;
                if (!string.IsNullOrWhiteSpace(gesetzt))
                {
                    return gesetzt;
                }

                return Path.Combine(_standardVerzeichnis, "anlagen.dat");
            }
        }

        public bool DateiVorhanden
        {
            get
            {
                try
                {
                    return File.Exists(AnlagenDateiPfad);
                }
                catch
                {
                    return false;
                }
            }
        }

        public List<Anlage> LadeAnlagen()
        {
            return LadeAnlagenAusDatei(AnlagenDateiPfad);
        }

        /// <summary>
        /// Liest eine Anlagendatei von einem frei wählbaren Pfad. Wird für den Import
        /// einer fremden Datei genutzt, unabhängig davon, ob sie verschlüsselt ist.
        /// </summary>
        public List<Anlage> LadeAnlagenAusDatei(string pfad)
        {
            // No path or no file gives an empty list, not an error. Read failures surface as an
            // IOException from the retry helper.
            if (string.IsNullOrWhiteSpace(pfad) || !File.Exists(pfad))
            {
                return new List<Anlage>();
            }

            byte[] rohdaten = LeseRohdatenMitWiederholung(pfad);
            return AnlagenAusRohdaten(rohdaten);
        }

        /// <summary>
        /// Ein Stempel, der wechselt, sobald die zentrale Datei angefasst wurde:
        /// Pfad, Schreibzeit und Größe in einem Text.
        /// </summary>
        public string ErmittleStempel()
        {
            // A missing file and any error both give null, so a watcher sees them as the same
            // state. Write time is taken in UTC and paired with the length, for example
            // "path|ticks|1234".
            try
            {
                FileInfo info = new FileInfo(AnlagenDateiPfad);
                if (!info.Exists)
                {
                    return null;
                }

                return info.FullName + "|"
                    + info.LastWriteTimeUtc.Ticks.ToString() + "|"
                    + info.Length.ToString();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Schreibt den eigenen Stand <paramref name="deine"/> in die zentrale Datei.
        /// Hat ein anderer Arbeitsplatz die Datei geändert, wird nicht blind
        /// überschrieben. <paramref name="basis"/> ist die zuletzt gelesene Fassung,
        /// <paramref name="deine"/> die eigene. <paramref name="beiKonflikt"/> erhält bei
        /// einem Konflikt das Ergebnis des Abgleichs und liefert die zu schreibende Liste
        /// oder <c>null</c> zum Abbrechen; hat sich die Datei seitdem nicht erneut
        /// geändert, wird diese Liste geschrieben.
        /// </summary>
        /// <remarks>
        /// Der Abgleich läuft unter einer Dateisperre, damit zwischen dem Lesen und dem
        /// Schreiben kein anderer Arbeitsplatz speichern kann. Das Ergebnis ist
        /// <c>null</c>, wenn der Benutzer auf einen Konflikt hin nicht schreiben wollte.
        /// </remarks>
        public AnlagenAbgleichErgebnis SpeichereAbgeglichen(IEnumerable<Anlage> basis,
            IEnumerable<Anlage> deine, Func<AnlagenAbgleichErgebnis, List<Anlage>> beiKonflikt)
        {
            // The path is fixed once, so every pass locks and writes the same file even if the
            // setting changes meanwhile.
            string pfad = AnlagenDateiPfad;
            byte[] rohdatenBeiKonflikt = null;
            List<Anlage> entschieden = null;
            do
            {
                AnlagenAbgleichErgebnis ergebnis;
                using (Anlagensperre sperre = Sperren(pfad))
                {
                    // When the file itself is the lock, it is open with FileShare.None and reading
                    // by path would fail, so it is read at the held handle. A missing file gives
                    // null, which counts as an empty list.
                    byte[] jetzigeRohdaten = sperre.AnOrt ? sperre.Lies() : File.Exists(pfad) ? LeseRohdatenMitWiederholung(pfad) : null;
                    List<Anlage> jetzige = AnlagenAusRohdaten(jetzigeRohdaten);

                    // Ist die Datei noch so, wie ich sie verstanden habe, ist mein Bild das richtige.
                    AnlagenAbgleichErgebnis vorlaeufig;
                    // The file still matches the list last read, so nobody else has saved. The own
                    // list is written as it is, without merging.
                    if (AnlagenAbgleich.GleicheListe(basis, jetzige))
                    {
                        vorlaeufig = new AnlagenAbgleichErgebnis { Anlagen = AnlagenAbgleich.Kopie(deine) };
                    }
                    else
                    {
                        vorlaeufig = AnlagenAbgleich.Zusammenfuehren(basis, deine, jetzige);
                    }

                    // Writes when there is no conflict, or when the user has decided and the file
                    // bytes are still exactly those the conflict was shown for.
                    if (vorlaeufig.Konflikte.Count == 0
                        || (entschieden != null && GleicheBytes(jetzigeRohdaten, rohdatenBeiKonflikt)))
                    {
                        // If no conflict is left on this pass, the merged list is written and the
                        // earlier decision is dropped.
                        if (entschieden != null && vorlaeufig.Konflikte.Count > 0)
                        {
                            vorlaeufig.Anlagen = entschieden;
                        }
                        if (sperre.AnOrt)
                        {
                            SpeichereAnOrt(vorlaeufig.Anlagen, sperre);
                        }
                        else
                        {
                            SpeichereAnlagen(vorlaeufig.Anlagen, pfad);
                        }
                        return vorlaeufig;
                    }

                    // The bytes are kept so the next pass can tell whether the file changed while
                    // the user decided.
                    rohdatenBeiKonflikt = jetzigeRohdaten;
                    ergebnis = vorlaeufig;
                }

                // The callback runs after the using block, so the lock is free while the user
                // decides. The next pass locks and rereads; a changed file leads to a fresh merge
                // and a fresh question.
                entschieden = beiKonflikt != null ? beiKonflikt(ergebnis) : null;
            }
            while (entschieden != null);

            return null;
        }

        /// <summary>
        /// Holt die Arbeitsplatz-Sperre über eine Sperrdatei neben der Anlagendatei.
        /// Darf die Sperrdatei nicht angelegt werden, wird die Anlagendatei selbst
        /// exklusiv geöffnet. Ein Misserfolg wird mit seinem Grund gemeldet.
        /// </summary>
        private static Anlagensperre Sperren(string pfad)
        {
            string ordner = Path.GetDirectoryName(pfad);
            try
            {
                // Ordner anlegen, falls er fehlt.
                if (!string.IsNullOrEmpty(ordner) && !Directory.Exists(ordner))
                {
                    Directory.CreateDirectory(ordner);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // If the folder cannot be created for lack of rights, this counts as no right in
                // the folder.
                throw new AnlagenDateiException(AnlagenDateiFehler.KeinRechtImOrdner, pfad, ex);
            }
            catch (IOException ex)
            {
                throw new AnlagenDateiException(AnlagenDateiFehler.NichtErreichbar, pfad, ex);
            }

            // Sixty tries with 500 ms pauses: the lock file is awaited for about 30 seconds before
            // AndererArbeitsplatz is thrown.
            string sperrdatei = pfad + ".sperre";
            IOException zuletzt = null;
            for (int versuch = 0; versuch < 60; versuch++)
            {
                try
                {
                    // DeleteOnClose entfernt die Sperrdatei wieder, sobald das Handle
                    // geschlossen wird, auch wenn der Prozess abbricht.
                    FileStream sperre = new FileStream(sperrdatei, FileMode.OpenOrCreate,
                        FileAccess.ReadWrite, FileShare.None, 1, FileOptions.DeleteOnClose);
                    return new Anlagensperre(sperre, null);
                }
                catch (UnauthorizedAccessException zugriff)
                {
                    // Recht an der Sperrdatei fehlt: die Anlagendatei selbst sperren.
                    return DateiSelbstSperren(pfad, sperrdatei, zugriff);
                }
                catch (IOException ex) when (!IstNichtErreichbar(ex))
                {
                    // Sperrdatei von einem anderen Arbeitsplatz belegt: warten.
                    zuletzt = ex;
                    // FileShare.None makes a second opener fail with a sharing violation, which
                    // lands here.
                    Thread.Sleep(500);
                }
                catch (IOException ex)
                {
                    // An unreachable folder will not recover within the wait, so this fails at
                    // once.
                    throw new AnlagenDateiException(AnlagenDateiFehler.NichtErreichbar, pfad, ex);
                }
            }

            throw new AnlagenDateiException(AnlagenDateiFehler.AndererArbeitsplatz, pfad, zuletzt);
        }

        /// <summary>
        /// Darf im Ordner keine Sperrdatei angelegt werden, dient die Anlagendatei
        /// selbst als Sperre: Sie wird exklusiv geöffnet.
        /// </summary>
        private static Anlagensperre DateiSelbstSperren(string pfad, string sperrdatei,
            Exception ursache)
        {
            bool vorhanden;
            try
            {
                vorhanden = File.Exists(pfad);
            }
            catch (Exception)
            {
                // An error while checking counts as missing, which leads to KeinRechtImOrdner.
                vorhanden = false;
            }
            if (!vorhanden)
            {
                // Die Datei fehlt, und im Ordner darf nichts angelegt werden.
                throw new AnlagenDateiException(AnlagenDateiFehler.KeinRechtImOrdner, pfad, ursache);
            }

            return new Anlagensperre(null, OeffneExklusiv(pfad, sperrdatei));
        }

        private static FileStream OeffneExklusiv(string pfad, string sperrdatei)
        {
            // Schreibschutz vor dem Öffnen entfernen.
            bool schreibfest = !SchreibschutzEntfernen(pfad);
            Exception letzte = null;
            Stopwatch warte = Stopwatch.StartNew();
            // Waits only while another workstation's lock file is present, at most 30 s; a null
            // sperrdatei skips this wait. The stopwatch is restarted afterwards, so opening can
            // take up to about 60 s in all.
            while (sperrdatei != null && warte.ElapsedMilliseconds < 30000
                && SperrdateiLiegt(sperrdatei))
            {
                // Hält ein anderer Arbeitsplatz die Sperrdatei, bis zu dreißig Sekunden warten.
                Thread.Sleep(500);
            }
            warte.Restart();
            while (true)
            {
                try
                {
                    // Am selben Handle wird gelesen und geschrieben; FileShare.None hält andere fern.
                    return new FileStream(pfad, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                }
                catch (UnauthorizedAccessException ursache)
                {
                    // Denied access fails at once. schreibfest records whether the read-only flag
                    // could not be removed, and that picks the message.
                    throw new AnlagenDateiException(
                        schreibfest ? AnlagenDateiFehler.Schreibgeschuetzt : AnlagenDateiFehler.KeinRechtAnDatei,
                        pfad, ursache);
                }
                catch (IOException ursache) when (IstNichtErreichbar(ursache))
                {
                    throw new AnlagenDateiException(AnlagenDateiFehler.NichtErreichbar, pfad, ursache);
                }
                catch (IOException ursache)
                {
                    letzte = ursache;
                    // Sharing conflicts are retried every 500 ms for up to 30 s, then Verwendet or
                    // Sonstiges is thrown.
                    if (warte.ElapsedMilliseconds >= 30000)
                    {
                        break;
                    }

                    Thread.Sleep(500);
                }
            }

            throw new AnlagenDateiException(
                IstVerwendet(letzte) ? AnlagenDateiFehler.Verwendet : AnlagenDateiFehler.Sonstiges,
                pfad, letzte);
        }

        private static bool SperrdateiLiegt(string sperrdatei)
        {
            // An error counts as no lock file, so it cannot stall the wait.
            try { return File.Exists(sperrdatei); } catch (Exception) { return false; }
        }

        /// <summary>
        /// Schreibt am Handle der Sperre, ohne die Datei ein zweites Mal zu öffnen.
        /// Der Aufrufer hält die Sperre.
        /// </summary>
        private static void SpeichereAnOrt(IEnumerable<Anlage> anlagen, Anlagensperre sperre)
        {
            string inhalt = ErzeugeCsvInhalt(anlagen);
            byte[] verschluesselt = CryptoHelper.Verschluesseln(inhalt);
            SchreibeAnOrt(sperre.Datei, verschluesselt);
            // The cache is updated only after the write and its check succeeded, so it holds what
            // is in the file.
            MerkeGeschrieben(verschluesselt, inhalt);
        }

        private static void SchreibeAnOrt(FileStream datei, byte[] daten)
        {
            try
            {
                datei.Position = 0;
                datei.Write(daten, 0, daten.Length);
                // This cuts the old tail when the new content is shorter. Example: with 500 old
                // bytes and 300 new ones, bytes 300 to 499 are removed.
                datei.SetLength(daten.Length);
                // The argument true also flushes the operating system's buffers to disk before the
                // read-back.
                datei.Flush(true);

                // Am Handle gegenlesen: Ein abweichendes Ergebnis darf nicht still
                // als erledigt gelten.
                if (!GleicheBytes(LiesGanz(datei), daten))
                {
                    throw new IOException(
                        "Nach dem Schreiben steht in der Anlagendatei nicht das Geschriebene.");
                }
            }
            catch (IOException ex) when (!(ex is AnlagenDateiException))
            {
                // The mismatch IOException thrown above is wrapped here as well and becomes
                // Sonstiges. An AnlagenDateiException passes through unwrapped.
                throw new AnlagenDateiException(
                    IstNichtErreichbar(ex) ? AnlagenDateiFehler.NichtErreichbar : AnlagenDateiFehler.Sonstiges,
                    datei.Name, ex);
            }
        }

        private static byte[] LiesGanz(FileStream datei)
        {
            // Read may return fewer bytes than requested. The loop stops at end of stream, and the
            // array is shrunk if the file was shorter than Length reported. Position is left at
            // the end.
            datei.Position = 0;
            byte[] inhalt = new byte[datei.Length];
            int gelesen = 0;
            while (gelesen < inhalt.Length)
            {
                int n = datei.Read(inhalt, gelesen, inhalt.Length - gelesen);
                if (n == 0)
                {
                    break;
                }
                gelesen += n;
            }
            if (gelesen < inhalt.Length)
            {
                Array.Resize(ref inhalt, gelesen);
            }
            return inhalt;
        }

        /// <summary>
        /// Returns true when the file is missing, is not read-only, or the flag was removed. It
        /// returns false only if reading or changing the attribute failed; callers negate the
        /// result into "still read-only".
        /// </summary>
        private static bool SchreibschutzEntfernen(string pfad)
        {
            try
            {
                if (!File.Exists(pfad))
                {
                    return true;
                }
                FileAttributes a = File.GetAttributes(pfad);
                if ((a & FileAttributes.ReadOnly) == 0)
                {
                    return true;
                }
                File.SetAttributes(pfad, a & ~FileAttributes.ReadOnly);
                return true;
            }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }

        /// <summary>
        /// Probe-Öffnung mit Löschrecht: Darf die Datei ersetzt werden? Nur ein
        /// fehlendes Recht zählt als Nein.
        /// </summary>
        private static bool DarfErsetzen(string pfad)
        {
            try
            {
                if (!File.Exists(pfad))
                {
                    // A missing file needs no Delete right, since Move only needs the folder.
                    return true;
                }
                // Only the Delete right is requested and all sharing is allowed, so other readers
                // and writers do not make the probe fail. Other errors answer yes and leave the
                // decision to the replace step's own handling.
                using (new FileStream(pfad, FileMode.Open, System.Security.AccessControl.FileSystemRights.Delete,
                    FileShare.Read | FileShare.Write | FileShare.Delete, 1, FileOptions.None))
                {
                    return true;
                }
            }
            catch (UnauthorizedAccessException) { return false; }
            catch (Exception) { return true; }
        }

        private static bool DateiVorhandenStill(string pfad)
        {
            try { return File.Exists(pfad); } catch (Exception) { return false; }
        }

        /// <summary>
        /// Failures are ignored, so cleanup never replaces the exception being reported.
        /// </summary>
        private static void LoescheStill(string pfad)
        {
            try
            {
                if (File.Exists(pfad))
                {
                    File.Delete(pfad);
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        private static bool IstVerwendet(Exception ex)
        {
            if (ex == null)
            {
                return false;
            }
            // Freigabe- oder Sperrverletzung: ein anderes Programm hält die Datei.
            int hr = ex.HResult & 0xFFFF;
            return ex is IOException
                && (hr == 32 || hr == 33 || hr == 1175 || hr == 1176 || hr == 1177);
        }

        private static bool IstNichtErreichbar(Exception ex)
        {
            if (ex == null)
            {
                return false;
            }
            // Uses the same masking as IstVerwendet; the two exception types match whatever their
            // code.
            int hr = ex.HResult & 0xFFFF;
            return ex is DirectoryNotFoundException || ex is DriveNotFoundException
                || hr == 3 || hr == 51 || hr == 53 || hr == 59 || hr == 64 || hr == 67 || hr == 1231;
        }

        private static bool GleicheBytes(byte[] eine, byte[] andere)
        {
            // Two nulls (no file both times) are equal; a single null is not.
            if (eine == null || andere == null)
            {
                return eine == null && andere == null;
            }
            return eine.Length == andere.Length && eine.SequenceEqual(andere);
        }

        /// <summary>
        /// Schreibt die Anlagenliste als verschlüsselte CSV in die Datei.
        /// </summary>
        public void SpeichereAnlagen(IEnumerable<Anlage> anlagen)
        {
            SpeichereAnlagen(anlagen, AnlagenDateiPfad);
        }

        /// <summary>
        /// Schreibt die Anlagenliste verschlüsselt an einen frei wählbaren Pfad.
        /// </summary>
        public void SpeichereAnlagen(IEnumerable<Anlage> anlagen, string pfad)
        {
            if (anlagen == null)
            {
                throw new ArgumentNullException(nameof(anlagen));
            }
            if (string.IsNullOrWhiteSpace(pfad))
            {
                throw new ArgumentException("Es wurde kein Zielpfad angegeben.", nameof(pfad));
            }

            string verzeichnis = Path.GetDirectoryName(pfad);
            if (!string.IsNullOrEmpty(verzeichnis) && !Directory.Exists(verzeichnis))
            {
                Directory.CreateDirectory(verzeichnis);
            }

            // The content is encrypted before writing. The cache is set only after the write
            // succeeds, so a failed write leaves it unchanged.
            string inhalt = ErzeugeCsvInhalt(anlagen);
            byte[] verschluesselt = CryptoHelper.Verschluesseln(inhalt);
            SchreibeMitWiederholung(pfad, verschluesselt);
            MerkeGeschrieben(verschluesselt, inhalt);
        }

        private static void MerkeGeschrieben(byte[] verschluesselt, string inhalt)
        {
            // Rohdaten und Klartext gemeinsam unter der Sperre setzen, damit ein
            // zeitgleicher Leser nie Rohdaten des einen neben dem Klartext des
            // anderen Standes sieht.
            lock (ZwischenspeicherSperre)
            {
                _letzteRohdaten = verschluesselt;
                _letzterKlartext = inhalt;
            }
        }

        /// <summary>
        /// Schreibt die Anlagenliste als lesbare Excel-CSV (UTF-8 mit BOM,
        /// Semikolon-getrennt). Bewusst NICHT verschlüsselt.
        /// </summary>
        public void ExportiereAlsCsv(IEnumerable<Anlage> anlagen, string pfad)
        {
            if (anlagen == null)
            {
                throw new ArgumentNullException(nameof(anlagen));
            }
            if (string.IsNullOrWhiteSpace(pfad))
            {
                throw new ArgumentException("Es wurde kein Zielpfad angegeben.", nameof(pfad));
            }

            string verzeichnis = Path.GetDirectoryName(pfad);
            if (!string.IsNullOrEmpty(verzeichnis) && !Directory.Exists(verzeichnis))
            {
                Directory.CreateDirectory(verzeichnis);
            }

            string inhalt = ErzeugeCsvInhalt(anlagen);
            // Overwrites the target directly, without the retry and replace logic. The BOM lets
            // Excel detect UTF-8.
            File.WriteAllText(pfad, inhalt, new UTF8Encoding(true));
        }

        /// <summary>
        /// Liest eine externe Anlagendatei und schreibt ihren Inhalt in die eigene Datei.
        /// Gibt die Anzahl der übernommenen Anlagen zurück.
        /// </summary>
        public int ImportiereFremdeDatei(string quellPfad)
        {
            // The own file is replaced by the imported list, not merged, and without the
            // workstation lock. The count is taken after duplicates are removed.
            List<Anlage> importiert = LadeAnlagenAusDatei(quellPfad);
            SpeichereAnlagen(importiert);
            return importiert.Count;
        }

        public static Anlage FindeAnlage(IEnumerable<Anlage> anlagen, string name)
        {
            if (anlagen == null || string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            // Only the search name is trimmed; stored names were already trimmed by ZeileZuAnlage.
            // The first match ignoring case wins.
            string gesucht = name.Trim();
            return anlagen.FirstOrDefault(
                a => string.Equals(a.Name, gesucht, StringComparison.OrdinalIgnoreCase));
        }

        private static string ErzeugeCsvInhalt(IEnumerable<Anlage> anlagen)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(CsvKopfzeile);

            foreach (Anlage anlage in anlagen)
            {
                // Entries without a name are skipped, just as ZeileZuAnlage drops rows with an
                // empty first field.
                if (anlage == null || string.IsNullOrWhiteSpace(anlage.Name))
                {
                    continue;
                }

                sb.Append(MaskiereFeld(anlage.Name));
                sb.Append(CSV_SEPARATOR);
                sb.Append(MaskiereFeld(anlage.HinweisTyp));
                sb.Append(CSV_SEPARATOR);
                sb.AppendLine(MaskiereFeld(anlage.HinweisText));
            }

            return sb.ToString();
        }

        private static Anlage ZeileZuAnlage(string zeile)
        {
            if (string.IsNullOrWhiteSpace(zeile))
            {
                return null;
            }

            // BOM entfernen (für den Fall, dass eine Datei aus Excel stammt)
            string bereinigt = zeile.TrimStart('\uFEFF').Trim();

            // Any line starting with "Anlage;", ignoring case, is taken as the header.
            if (bereinigt.StartsWith("Anlage;", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            string[] teile = TeileZeile(bereinigt);
            if (teile.Length == 0 || string.IsNullOrWhiteSpace(teile[0]))
            {
                return null;
            }

            string name = teile[0].Trim();
            // Missing fields become empty strings, so a line with only "Pumpe" gives an empty hint
            // type and text.
            string typ = teile.Length > 1 ? teile[1].Trim() : string.Empty;
            string text = teile.Length > 2 ? teile[2].Trim() : string.Empty;

            return new Anlage(name, typ, text);
        }

        private static string[] TeileZeile(string zeile)
        {
            List<string> felder = new List<string>();
            StringBuilder aktuell = new StringBuilder();
            bool inAnfuehrungszeichen = false;

            // Quotes are removed, not kept, and a doubled quote inside quotes becomes one literal
            // quote. Example: a;"b;c";"d""e" gives a, b;c and d"e. An unclosed quote pulls the
            // rest of the line into the last field.
            for (int i = 0; i < zeile.Length; i++)
            {
                char zeichen = zeile[i];

                if (zeichen == '"')
                {
                    if (inAnfuehrungszeichen && i + 1 < zeile.Length && zeile[i + 1] == '"')
                    {
                        aktuell.Append('"');
                        i++;
                    }
                    else
                    {
                        inAnfuehrungszeichen = !inAnfuehrungszeichen;
                    }
                }
                else if (zeichen == ';' && !inAnfuehrungszeichen)
                {
                    felder.Add(aktuell.ToString());
                    aktuell.Clear();
                }
                else
                {
                    aktuell.Append(zeichen);
                }
            }

            // The last field is always added, so an empty line gives one empty field.
            felder.Add(aktuell.ToString());
            return felder.ToArray();
        }

        private static string MaskiereFeld(string wert)
        {
            if (string.IsNullOrEmpty(wert))
            {
                return string.Empty;
            }

            if (wert.Contains(CSV_SEPARATOR) || wert.Contains('"') || wert.Contains("\n") || wert.Contains("\r"))
            {
                // Example: x"y is written as "x""y", which TeileZeile reads back as x"y.
                return "\"" + wert.Replace("\"", "\"\"") + "\"";
            }

            return wert;
        }

        internal static List<Anlage> SortiereUndEntferneDoppelte(List<Anlage> anlagen)
        {
            // Among names equal ignoring case, the first in input order wins. Sorting uses the
            // current culture, so the order can differ between user settings.
            return anlagen
                .GroupBy(a => a.Name, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First())
                .OrderBy(a => a.Name, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }

        private static string EntschluesselnMitZwischenspeicher(byte[] rohdaten)
        {
            // Gleiche Rohdaten wie zuletzt: Klartext aus dem Zwischenspeicher, ohne erneut zu entschlüsseln.
            lock (ZwischenspeicherSperre)
            {
                if (_letzteRohdaten != null
                    && _letzteRohdaten.Length == rohdaten.Length
                    && _letzteRohdaten.SequenceEqual(rohdaten))
                {
                    // The comparison is by content, so a file rewritten with identical bytes also
                    // hits the cache.
                    return _letzterKlartext;
                }
            }

            // Decryption runs outside the lock so readers are not blocked. Two threads may decrypt
            // the same bytes; whichever stores last still leaves a matching pair.
            string klartext = CryptoHelper.Entschluesseln(rohdaten);

            lock (ZwischenspeicherSperre)
            {
                _letzteRohdaten = rohdaten;
                _letzterKlartext = klartext;
            }

            return klartext;
        }

        private static byte[] LeseRohdatenMitWiederholung(string pfad)
        {
            Exception letzteException = null;
            Stopwatch warte = Stopwatch.StartNew();
            // Auch nach den ersten fünf Versuchen weitermachen, solange die Datei als verwendet gemeldet wird, höchstens bis zehn Sekunden: Ein Virenprüfer kann länger an der Datei hängen.
            for (int versuch = 0; versuch < MaxRetries || (IstVerwendet(letzteException) && warte.ElapsedMilliseconds < 10000); versuch++)
            {
                try
                {
                    return File.ReadAllBytes(pfad);
                }
                catch (IOException ex)
                {
                    letzteException = ex;
                    // Files in use wait 250 ms. Other IOExceptions wait 200, 400, 600 and 800 ms,
                    // then 1000 ms for every later try.
                    Thread.Sleep(IstVerwendet(ex) ? 250 : BaseRetryDelayMs * (Math.Min(versuch, 4) + 1));
                }
                catch (UnauthorizedAccessException ex)
                {
                    letzteException = ex;
                    // Access errors are never "in use", so they stop after five tries, with about
                    // 3 s of pauses in total.
                    Thread.Sleep(BaseRetryDelayMs * (versuch + 1));
                }
            }

            // This is a plain IOException, not an AnlagenDateiException, with the last failure as
            // inner exception. The pause after the last try is still taken.
            throw new IOException("Die Anlagendatei konnte nicht gelesen werden: " + pfad, letzteException);
        }

        private static string ErmittleTextMitKodierung(byte[] rohdaten)
        {
            if (rohdaten.Length >= 3
                && rohdaten[0] == 0xEF
                && rohdaten[1] == 0xBB
                && rohdaten[2] == 0xBF)
            {
                // The UTF-8 BOM is cut so the first name does not start with U+FEFF. Without a
                // BOM, the bytes are still read as UTF-8.
                return Encoding.UTF8.GetString(rohdaten, 3, rohdaten.Length - 3);
            }

            return Encoding.UTF8.GetString(rohdaten);
        }

        private static List<Anlage> AnlagenAusRohdaten(byte[] rohdaten)
        {
            List<Anlage> anlagen = new List<Anlage>();
            // No file or an empty file gives an empty list.
            if (rohdaten == null || rohdaten.Length == 0)
            {
                return anlagen;
            }

            // Unencrypted bytes are read as plain CSV, so an exported CSV can be imported again.
            string text = CryptoHelper.IstVerschluesselt(rohdaten)
                ? EntschluesselnMitZwischenspeicher(rohdaten)
                : ErmittleTextMitKodierung(rohdaten);

            if (string.IsNullOrWhiteSpace(text))
            {
                return anlagen;
            }

            string[] zeilen = CsvRepository.TeileInDatensaetze(text);
            foreach (string zeile in zeilen)
            {
                Anlage anlage = ZeileZuAnlage(zeile);
                if (anlage != null)
                {
                    anlagen.Add(anlage);
                }
            }

            // Every load is deduplicated and sorted, so lists always come in the same order.
            return SortiereUndEntferneDoppelte(anlagen);
        }

        /// <summary>
        /// Schreibt die Daten in eine temporäre Datei im selben Ordner und ersetzt damit
        /// die Anlagendatei (Replace bzw. Move), mit Wiederholung. Fehlt das Recht zum
        /// Ersetzen, wird am Handle der Datei selbst geschrieben.
        /// </summary>
        private static void SchreibeMitWiederholung(string pfad, byte[] daten)
        {
            Exception letzteException = null;
            bool tempGeschrieben = false;

            // Schreibschutz vor dem ersten Zugriff entfernen.
            bool istSchreibgeschuetzt = !SchreibschutzEntfernen(pfad);

            // Eigener Name je Aufruf, damit sich temporäre Dateien mehrerer Arbeitsplätze nicht treffen.
            string guid = Guid.NewGuid().ToString("N").Substring(0, 8);
            // The temporary file sits in the target's folder, so Replace or Move stays on one
            // volume, for example anlagen.dat.1a2b3c4d.tmp.
            string tempPfad = pfad + "." + guid + ".tmp";
            // This is skipped while the flag cannot be removed, so a read-only file takes the
            // replace path and ends as Schreibgeschuetzt.
            if (!istSchreibgeschuetzt && !DarfErsetzen(pfad))
            {
                // Ersetzen braucht das Löschrecht an der Datei. Fehlt es, direkt in
                // die bestehende Datei schreiben, wofür das Schreibrecht genügt.
                using (FileStream exklusiv = OeffneExklusiv(pfad, null))
                {
                    // Passing null earlier means no wait on a lock file here.
                    SchreibeAnOrt(exklusiv, daten);
                }
                return;
            }

            Stopwatch warte = Stopwatch.StartNew();
            for (int versuch = 0; ; versuch++)
            {
                try
                {
                    // Die temporäre Datei nur einmal schreiben; weitere Versuche ersetzen mit derselben.
                    if (!tempGeschrieben)
                    {
                        // If this write fails, the flag stays false and the next try writes the
                        // file again.
                        File.WriteAllBytes(tempPfad, daten);
                        tempGeschrieben = true;
                    }

                    if (File.Exists(pfad))
                    {
                        // A null backup means no copy of the old file is kept.
                        File.Replace(tempPfad, pfad, null);
                    }
                    else
                    {
                        // Replace needs an existing target, so a new file is moved into place.
                        File.Move(tempPfad, pfad);
                    }

                    return;
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    letzteException = ex;

                    // Fehlendes Recht: nur einmal wiederholen, nachdem der Schreibschutz erneut entfernt wurde.
                    if (ex is UnauthorizedAccessException && versuch > 0)
                    {
                        // The first access error gets one more try, after a pause and another
                        // attempt to clear the read-only flag.
                        break;
                    }

                    // Nicht erreichbar heilt sich nicht in Sekunden.
                    if (IstNichtErreichbar(ex))
                    {
                        break;
                    }

                    // Von einem anderen Programm verwendet: bis zu dreißig Sekunden warten;
                    // sonstige Fehler höchstens MaxRetries-mal versuchen.
                    bool verwendet = IstVerwendet(ex);
                    // Example: other errors stop on the fifth try (versuch 4), after pauses of
                    // 200, 400, 600 and 800 ms. In-use errors retry every second until 30 s after
                    // the first try.
                    if (verwendet ? warte.ElapsedMilliseconds >= 30000 : versuch + 1 >= MaxRetries)
                    {
                        break;
                    }

                    Thread.Sleep(verwendet ? 1000 : (BaseRetryDelayMs * (versuch + 1)));

                    // This is refreshed each round, so the classification below uses the latest
                    // state.
                    istSchreibgeschuetzt = !SchreibschutzEntfernen(pfad);
                }
            }

            // Ersetzen ist am fehlenden Recht gescheitert, der Schreibschutz ist weg und die
            // Datei vorhanden: am Handle der Datei schreiben. Die temporäre Kopie darf nicht
            // liegen bleiben.
            if (letzteException is UnauthorizedAccessException
                && !istSchreibgeschuetzt
                && DateiVorhandenStill(pfad))
            {
                try
                {
                    using (FileStream exklusiv = OeffneExklusiv(pfad, null))
                    {
                        SchreibeAnOrt(exklusiv, daten);
                        return;
                    }
                }
                finally
                {
                    // Runs whether the in-place write succeeds or fails.
                    LoescheStill(tempPfad);
                }
            }

            // Replace or Move can fail after the temporary file was written, so it is removed
            // before throwing.
            LoescheStill(tempPfad);

            AnlagenDateiFehler grund;
            if (IstNichtErreichbar(letzteException))
            {
                grund = AnlagenDateiFehler.NichtErreichbar;
            }
            else if (IstVerwendet(letzteException))
            {
                grund = AnlagenDateiFehler.Verwendet;
            }
            else if (letzteException is UnauthorizedAccessException)
            {
                // If the temporary file was written, the folder allowed creating files but the
                // target could not be replaced: KeinRechtAnDatei. Without it, the folder itself
                // refused: KeinRechtImOrdner.
                grund = istSchreibgeschuetzt ? AnlagenDateiFehler.Schreibgeschuetzt
                    : tempGeschrieben ? AnlagenDateiFehler.KeinRechtAnDatei
                    : AnlagenDateiFehler.KeinRechtImOrdner;
            }
            else
            {
                grund = AnlagenDateiFehler.Sonstiges;
            }

            // Der Aufrufer erhält den Grund und die ursprüngliche Ausnahme als InnerException.
            throw new AnlagenDateiException(grund, pfad, letzteException);
        }

        /// <summary>
        /// Hält die Arbeitsplatz-Sperre: die Sperrdatei oder das Lese-Schreib-Handle auf
        /// die Anlagendatei selbst, für den Fall, dass die Sperrdatei nicht angelegt
        /// werden darf. Am selben Handle wird gelesen und geschrieben.
        /// </summary>
        private sealed class Anlagensperre : IDisposable
        {
            private readonly FileStream _sperrdatei;

            public Anlagensperre(FileStream sperrdatei, FileStream datei)
            {
                _sperrdatei = sperrdatei;
                // Sperren and DateiSelbstSperren each set exactly one of the two streams.
                Datei = datei;
            }

            /// <summary>Die Datei selbst, wenn die Sperrdatei nicht angelegt werden durfte.</summary>
            public FileStream Datei { get; }

            /// <summary>Gilt der Schutz der Datei selbst?</summary>
            public bool AnOrt => Datei != null;

            /// <summary>Liest den Inhalt am selben Handle, ohne ihn erneut zu öffnen.</summary>
            public byte[] Lies() => LiesGanz(Datei);

            /// <summary>
            /// Closing the lock-file stream deletes the lock file through DeleteOnClose and frees
            /// it for other workstations.
            /// </summary>
            public void Dispose()
            {
                if (Datei != null)
                {
                    Datei.Dispose();
                }
                if (_sperrdatei != null)
                {
                    _sperrdatei.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Grund, warum die Anlagendatei nicht gelesen oder geschrieben werden konnte.
    /// Daraus entsteht eine Meldung mit einer Anweisung für den Benutzer.
    /// </summary>
    public enum AnlagenDateiFehler
    {
        /// <summary>
        /// The lock file stayed taken by another workstation for all 60 tries, about 30 s.
        /// </summary>
        AndererArbeitsplatz,
        /// <summary>
        /// The folder could not be created, the temporary file could not be written, or the file is
        /// missing and no lock file may be created.
        /// </summary>
        KeinRechtImOrdner,
        KeinRechtAnDatei,
        /// <summary>
        /// The read-only flag could not be removed.
        /// </summary>
        Schreibgeschuetzt,
        /// <summary>
        /// A sharing or lock conflict lasted past the 30 s wait.
        /// </summary>
        Verwendet,
        NichtErreichbar,
        /// <summary>
        /// Anything else; the message quotes the text Windows gives.
        /// </summary>
        Sonstiges
    }

    /// <summary>
    /// Fehler beim Zugriff auf die Anlagendatei, mit einem Grund, aus dem eine
    /// verständliche Fehlermeldung entsteht.
    /// </summary>
    public class AnlagenDateiException : IOException
    {
        /// <summary>
        /// Derives from IOException, so handlers that catch IOException still catch it. The cause
        /// is kept as InnerException.
        /// </summary>
        public AnlagenDateiException(AnlagenDateiFehler grund, string pfad, Exception ursache)
            : base(Text(grund, pfad, ursache), ursache)
        {
            Grund = grund;
            Pfad = pfad;
        }

        public AnlagenDateiFehler Grund { get; }

        public string Pfad { get; }

        private static string Text(AnlagenDateiFehler grund, string pfad, Exception ursache)
        {
            // GetDirectoryName gives null for a root path; the path itself is shown then.
            string ordner = Path.GetDirectoryName(pfad) ?? pfad;
            switch (grund)
            {
                case AnlagenDateiFehler.AndererArbeitsplatz:
                    return "Ein anderer Arbeitsplatz speichert gerade die Anlagenliste. Versuch es gleich noch einmal.";
                case AnlagenDateiFehler.KeinRechtImOrdner:
                    return "Die Anlagendatei „" + pfad + "“ gibt es noch nicht, und du darfst im Ordner „" + ordner + "“ keine neuen Dateien anlegen.\n"
                        + "Bitte deine IT um das Recht Ändern für diesen Ordner oder darum, die Datei „" + Path.GetFileName(pfad) + "“ dort anzulegen. Eine leere Datei genügt.";
                case AnlagenDateiFehler.KeinRechtAnDatei:
                    return "Du darfst in die Anlagendatei „" + pfad + "“ nicht schreiben.\n"
                        + "Bitte deine IT um das Recht Schreiben für diese Datei oder Ändern für ihren Ordner.";
                case AnlagenDateiFehler.Schreibgeschuetzt:
                    return "Die Anlagendatei „" + pfad + "“ ist schreibgeschützt, und M-Call durfte den Schutz nicht entfernen.\n"
                        + "Nimm im Explorer unter Eigenschaften den Haken bei Schreibgeschützt heraus oder bitte deine IT darum.";
                case AnlagenDateiFehler.Verwendet:
                    // The 30 seconds match the waits in OeffneExklusiv and
                    // SchreibeMitWiederholung. LeseRohdatenMitWiederholung never produces this
                    // reason.
                    return "Die Anlagendatei „" + pfad + "“ war über 30 Sekunden von einem anderen Programm geöffnet, etwa einem Virenschutz, einer Sicherung oder Excel.\n"
                        + "Schließ das Programm oder versuch es in einer Minute noch einmal.";
                case AnlagenDateiFehler.NichtErreichbar:
                    return "Der Ordner „" + ordner + "“ ist gerade nicht erreichbar.\n"
                        + "Prüf die Verbindung zum Netzlaufwerk und versuch es noch einmal.";
                default:
                    return "Die Anlagendatei „" + pfad + "“ konnte nicht gespeichert werden.\n"
                        + "Windows meldet: " + (ursache == null ? "keine Angabe" : ursache.Message);
            }
        }
    }
}
