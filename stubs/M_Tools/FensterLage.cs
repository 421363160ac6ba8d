// Ersatz für M_Tools, die gemeinsame Bibliothek des Herstellers: für M-Call aus seinen Aufrufern geschrieben.
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace M_Tools
{
    /// <summary>
    /// Merkt sich Lage, Größe und Maximiert-Zustand eines Fensters als Text
    /// "X;Y;Breite;Höhe;Maximiert" und stellt sie beim nächsten Start wieder her.
    /// </summary>
    public static class FensterLage
    {
        public static void Merken(Form fenster, Func<string> lesen, Action<string> schreiben, bool maximiertWiederherstellen)
        {
            if (Lies(lesen(), out Rectangle lage, out bool maximiert)
                && Screen.AllScreens.Any(s => s.WorkingArea.IntersectsWith(lage)))
            {
                fenster.StartPosition = FormStartPosition.Manual;
                fenster.Bounds = lage;
                // Die gemerkte Größe gilt schon für die eingestellte Schriftstufe: Sie kommt nach dem
                // Skalieren beim Laden (LesehilfeFenster) wieder, sonst wüchse sie bei jedem Start um die Stufe.
                fenster.Load += (s, e) =>
                {
                    fenster.Bounds = lage;
                    if (maximiert && maximiertWiederherstellen) fenster.WindowState = FormWindowState.Maximized;
                };
            }

            // Die normale Lage wird mitgeschrieben, solange das Fenster weder maximiert
            // noch minimiert ist; beim Schließen zählt der letzte Stand.
            Rectangle normal = fenster.Bounds;
            bool zuletztMaximiert = fenster.WindowState == FormWindowState.Maximized;
            EventHandler merke = (s, e) =>
            {
                if (fenster.WindowState == FormWindowState.Normal) normal = fenster.Bounds;
                if (fenster.WindowState != FormWindowState.Minimized)
                    zuletztMaximiert = fenster.WindowState == FormWindowState.Maximized;
            };
            fenster.Move += merke;
            fenster.Resize += merke;
            fenster.FormClosing += (s, e) =>
            {
                merke(s, e);
                schreiben(string.Join(";", new[] { normal.X, normal.Y, normal.Width, normal.Height, zuletztMaximiert ? 1 : 0 }
                    .Select(z => z.ToString(CultureInfo.InvariantCulture))));
            };
        }

        private static bool Lies(string text, out Rectangle lage, out bool maximiert)
        {
            lage = Rectangle.Empty;
            maximiert = false;
            string[] teile = (text ?? "").Split(';');
            if (teile.Length < 5) return false;
            int[] zahlen = new int[5];
            for (int i = 0; i < 5; i++)
            {
                if (!int.TryParse(teile[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out zahlen[i])) return false;
            }
            if (zahlen[2] <= 0 || zahlen[3] <= 0) return false;
            lage = new Rectangle(zahlen[0], zahlen[1], zahlen[2], zahlen[3]);
            maximiert = zahlen[4] == 1;
            return true;
        }
    }
}
