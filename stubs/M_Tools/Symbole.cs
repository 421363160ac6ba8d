// Ersatz für M_Tools, die gemeinsame Bibliothek des Herstellers: für M-Call aus seinen Aufrufern geschrieben.
// Die Symbolgrafiken des Herstellers fehlen; gezeichnet wird ein schlichter Platzhalter.
using System.Drawing;

namespace M_Tools
{
    public static class Symbole
    {
        /// <summary>Zeichnet das Symbol <paramref name="name"/> in das Rechteck (hier ein Platzhalterkreis).</summary>
        public static void Zeichne(Graphics grafik, string name, RectangleF rechteck, Color farbe)
        {
            if (string.IsNullOrEmpty(name) || rechteck.Width <= 2 || rechteck.Height <= 2) return;
            float rand = rechteck.Width / 5f;
            using (var stift = new Pen(farbe, System.Math.Max(1f, rechteck.Width / 10f)))
            {
                grafik.DrawEllipse(stift, rechteck.X + rand, rechteck.Y + rand,
                    rechteck.Width - 2 * rand, rechteck.Height - 2 * rand);
            }
        }
    }
}
