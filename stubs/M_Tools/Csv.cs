// Ersatz für M_Tools, die gemeinsame Bibliothek des Herstellers: für M-Call aus seinen Aufrufern geschrieben.
using System.Collections.Generic;
using System.Text;

namespace M_Tools
{
    public static class Csv
    {
        /// <summary>
        /// Zerlegt eine Zeile am Trenner. Trenner in Anführungszeichen bleiben im Feld,
        /// "" wird zu "; auf Wunsch werden die Felder getrimmt.
        /// </summary>
        public static List<string> ZerlegeZeile(string zeile, char trenner, bool trimmen)
        {
            var felder = new List<string>();
            var feld = new StringBuilder();
            bool inAnfuehrung = false;
            for (int i = 0; i < (zeile ?? string.Empty).Length; i++)
            {
                char zeichen = zeile[i];
                if (zeichen == '"')
                {
                    if (inAnfuehrung && i + 1 < zeile.Length && zeile[i + 1] == '"') { feld.Append('"'); i++; }
                    else inAnfuehrung = !inAnfuehrung;
                }
                else if (zeichen == trenner && !inAnfuehrung)
                {
                    felder.Add(trimmen ? feld.ToString().Trim() : feld.ToString());
                    feld.Clear();
                }
                else feld.Append(zeichen);
            }
            felder.Add(trimmen ? feld.ToString().Trim() : feld.ToString());
            return felder;
        }
    }
}
