// Ersatz für M_Tools, die gemeinsame Bibliothek des Herstellers: für M-Call aus seinen Aufrufern geschrieben.
using System;
using System.Linq;
using System.Windows.Forms;

namespace M_Tools
{
    /// <summary>Breite und Reihung von Knöpfen nach ihrer Schrift.</summary>
    public static class Knopfstil
    {
        /// <summary>
        /// Die Breite, die Text (und auf Wunsch ein Symbol davor) bei der Schrift des
        /// Knopfs brauchen; ein Knopf, der selbst mehr bevorzugt, bekommt das.
        /// </summary>
        public static int NoetigeBreite(ButtonBase knopf, bool mitSymbol = false)
        {
            int schrift = knopf.Font.Height;
            int breite = TextRenderer.MeasureText(knopf.Text ?? string.Empty, knopf.Font).Width
                + knopf.Padding.Horizontal + 2 * schrift
                + (mitSymbol ? schrift + schrift / 2 : 0);
            return Math.Max(breite, knopf.GetPreferredSize(System.Drawing.Size.Empty).Width);
        }

        /// <summary>Reiht die Knöpfe ab der linken Kante des ersten nebeneinander.</summary>
        public static void Reihe(int abstand, bool anpassen, params ButtonBase[] knoepfe)
        {
            if (knoepfe.Length == 0) return;
            int links = knoepfe[0].Left;
            foreach (ButtonBase knopf in knoepfe)
            {
                if (anpassen) knopf.Width = NoetigeBreite(knopf);
                knopf.Left = links;
                links += knopf.Width + abstand;
            }
        }

        public static void ReiheRechts(int abstand, params ButtonBase[] knoepfe)
        {
            ReiheRechts(abstand, false, knoepfe);
        }

        /// <summary>
        /// Reiht die Knöpfe so, dass der letzte am rechten Rand des Elternelements endet,
        /// innerhalb seines Innenabstands und mindestens zwei Abstände vom Rand.
        /// </summary>
        public static void ReiheRechts(int abstand, bool anpassen, params ButtonBase[] knoepfe)
        {
            if (knoepfe.Length == 0 || knoepfe[0].Parent == null) return;
            if (anpassen)
            {
                foreach (ButtonBase knopf in knoepfe) knopf.Width = NoetigeBreite(knopf);
            }
            Control eltern = knoepfe[0].Parent;
            int rechts = eltern.ClientSize.Width - Math.Max(eltern.Padding.Right, 2 * abstand);
            knoepfe[0].Left = rechts - knoepfe.Sum(k => k.Width) - abstand * (knoepfe.Length - 1);
            Reihe(abstand, false, knoepfe);
        }
    }
}
