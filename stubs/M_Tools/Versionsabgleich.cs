// Ersatz für M_Tools, die gemeinsame Bibliothek des Herstellers: für M-Call aus seinen Aufrufern geschrieben.
// Der Aktualisierungsserver des Herstellers ist nicht zu haben: An seine Stelle tritt eine
// Textdatei ("Version=…", "Produktseite=…") unter der Adresse der Einstellung
// "Versionsabgleich" (appSettings in M-Call.exe.config), als file://-Adresse, Pfad neben dem
// Programm oder http://-Adresse auf diesem Rechner. Ohne Einstellung wird nicht geprüft.
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace M_Tools
{
    /// <summary>Eine gefundene neuere Version.</summary>
    public class NeueVersion
    {
        public Version Version { get; set; }
        public string Produktseite { get; set; }
    }

    public static class Versionsabgleich
    {
        /// <summary>
        /// Fragt beim ersten Anzeigen des Fensters nebenher die neueste Version von
        /// <paramref name="produkt"/> ab und ruft, ist sie neuer als <paramref name="laufend"/>,
        /// <paramref name="beiNeuererVersion"/> im Thread des Fensters auf. Ein Fehler ändert nichts.
        /// </summary>
        public static void BeimAnzeigen(Form fenster, string produkt, Version laufend, Action<NeueVersion> beiNeuererVersion)
        {
            EventHandler beimZeigen = null;
            beimZeigen = (s, e) =>
            {
                fenster.Shown -= beimZeigen;
                string adresse = ConfigurationManager.AppSettings["Versionsabgleich"];
                if (string.IsNullOrWhiteSpace(adresse)) return;
                Task.Run(() => Lies(adresse.Replace("{produkt}", Uri.EscapeDataString(produkt)))).ContinueWith(aufgabe =>
                {
                    if (aufgabe.Status != TaskStatus.RanToCompletion || aufgabe.Result?.Version == null
                        || aufgabe.Result.Version <= laufend || fenster.IsDisposed) return;
                    try { fenster.BeginInvoke(new Action(() => beiNeuererVersion(aufgabe.Result))); }
                    catch (InvalidOperationException) { }
                });
            };
            fenster.Shown += beimZeigen;
        }

        private static NeueVersion Lies(string adresse)
        {
            Uri quelle = Uri.TryCreate(adresse, UriKind.Absolute, out Uri absolut)
                ? absolut
                : new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, adresse));
            string text;
            using (var client = new WebClient { Encoding = System.Text.Encoding.UTF8 })
            {
                text = client.DownloadString(quelle);
            }

            var ergebnis = new NeueVersion();
            foreach (string zeile in text.Split('\n'))
            {
                int gleich = zeile.IndexOf('=');
                if (gleich < 0) continue;
                string wert = zeile.Substring(gleich + 1).Trim();
                switch (zeile.Substring(0, gleich).Trim())
                {
                    case "Version":
                        ergebnis.Version = Version.Parse(wert);
                        break;
                    case "Produktseite":
                        ergebnis.Produktseite = wert;
                        break;
                }
            }
            return ergebnis;
        }
    }
}
