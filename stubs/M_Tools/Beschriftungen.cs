// Ersatz für M_Tools, die gemeinsame Bibliothek des Herstellers: für M-Call aus seinen Aufrufern geschrieben.
using System;
using System.Linq;
using System.Windows.Forms;

namespace M_Tools
{
    /// <summary>Legt Beschriftungen nach dem Skalieren wieder dicht über ihre Felder.</summary>
    public static class Beschriftungen
    {
        /// <summary>
        /// Setzt jede Beschriftung unmittelbar über das Feld, das an ihrer linken Kante
        /// unter ihr steht, auch in Gruppen und Bereichen.
        /// </summary>
        public static void UeberFelder(Control behaelter)
        {
            foreach (Control steuerelement in behaelter.Controls)
            {
                if (steuerelement is Label beschriftung)
                {
                    Control feld = FeldDarunter(behaelter, beschriftung);
                    if (feld != null)
                        beschriftung.Top = feld.Top - beschriftung.Height - LesehilfeFenster.Mass(behaelter, 3);
                }
                else if (steuerelement.HasChildren)
                {
                    UeberFelder(steuerelement);
                }
            }
        }

        private static Control FeldDarunter(Control behaelter, Label beschriftung)
        {
            int spiel = beschriftung.Font.Height / 2;
            return behaelter.Controls.Cast<Control>()
                .Where(c => !(c is Label) && c.Top > beschriftung.Top
                    && Math.Abs(c.Left - beschriftung.Left) <= spiel
                    && c.Top - beschriftung.Bottom <= beschriftung.Height)
                .OrderBy(c => c.Top)
                .FirstOrDefault();
        }
    }
}
