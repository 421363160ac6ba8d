// Ersatz für M_Tools, die gemeinsame Bibliothek des Herstellers: für M-Call aus seinen Aufrufern geschrieben.
using System;
using System.IO;
using System.Text;

namespace M_Tools
{
    /// <summary>
    /// Liest und schreibt eine Einstellungsdatei so, dass ein Abbruch beim
    /// Schreiben nie eine halbe Datei hinterlässt.
    /// </summary>
    public static class Einstellungsdatei
    {
        /// <summary>UTF-8 mit Byte-Order-Mark.</summary>
        public static Encoding Utf8MitMarke => new UTF8Encoding(true);

        /// <summary>Der Text der Datei, null wenn es sie nicht gibt. Wirft, wenn sie da, aber nicht lesbar ist.</summary>
        public static string Lies(string pfad)
        {
            if (!File.Exists(pfad)) return null;
            return File.ReadAllText(pfad, Encoding.UTF8);
        }

        /// <summary>
        /// Wahr für das, was ein abgebrochenes Schreiben hinterlässt: leer, mit
        /// Nullbytes oder kein einzelnes, geschlossenes Objekt in geschweiften Klammern.
        /// </summary>
        public static bool IstUnvollstaendig(string text)
        {
            if (string.IsNullOrWhiteSpace(text) || text.IndexOf('\0') >= 0) return true;
            string inhalt = text.Trim().TrimStart('\uFEFF');
            if (!inhalt.StartsWith("{") || !inhalt.EndsWith("}")) return true;

            // Die äußere Klammer muss genau am Ende schließen; Klammern in Texten zählen nicht.
            int tiefe = 0;
            bool imText = false;
            for (int i = 0; i < inhalt.Length; i++)
            {
                char zeichen = inhalt[i];
                if (imText)
                {
                    if (zeichen == '\\') i++;
                    else if (zeichen == '"') imText = false;
                }
                else if (zeichen == '"') imText = true;
                else if (zeichen == '{') tiefe++;
                else if (zeichen == '}' && --tiefe == 0 && i < inhalt.Length - 1) return true;
            }
            return tiefe != 0 || imText;
        }

        /// <summary>
        /// Verschiebt die beschädigte Datei unter einem neuen Namen daneben und gibt
        /// diesen zurück, oder null, wenn das nicht ging.
        /// </summary>
        public static string Beiseitelegen(string pfad)
        {
            try
            {
                string ziel = pfad + ".defekt-" + DateTime.Now.ToString("yyyyMMdd-HHmmss");
                for (int nummer = 2; File.Exists(ziel); nummer++)
                {
                    ziel = pfad + ".defekt-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + nummer;
                }
                File.Move(pfad, ziel);
                return ziel;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Schreibt über eine temporäre Datei im selben Ordner und ersetzt dann die
        /// Datei. Wirft bei einem Fehler; die alte Datei bleibt dann, wie sie war.
        /// </summary>
        public static void Schreibe(string pfad, string text, Encoding kodierung)
        {
            string temp = pfad + "." + Guid.NewGuid().ToString("N").Substring(0, 8) + ".tmp";
            try
            {
                File.WriteAllText(temp, text, kodierung);
                if (File.Exists(pfad)) File.Replace(temp, pfad, null);
                else File.Move(temp, pfad);
            }
            finally
            {
                if (File.Exists(temp)) File.Delete(temp);
            }
        }
    }
}
