// Ersatz für M_Tools, die gemeinsame Bibliothek des Herstellers: für M-Call aus seinen Aufrufern geschrieben.
// Das Programmsymbol des Herstellers fehlt: Es gibt kein Bild, die Fenster behalten ihr Standardsymbol.
using System.Drawing;
using System.Windows.Forms;

namespace M_Tools
{
    public static class Programmsymbol
    {
        /// <summary>Setzt das Programmsymbol am Fenster; ohne Symbol bleibt das Standardsymbol.</summary>
        public static void Setzen(Form fenster)
        {
        }

        /// <summary>Das Programmsymbol als Bild der Kantenlänge <paramref name="pixel"/>, hier keines.</summary>
        public static Bitmap Bild(int pixel)
        {
            return null;
        }

        /// <summary>Das Programmsymbol in der Größe <paramref name="groesse"/>, hier keines.</summary>
        public static Icon InGroesse(Size groesse)
        {
            return null;
        }
    }
}
