// Ersatz für M_Tools, die gemeinsame Bibliothek des Herstellers: für M-Call aus seinen Aufrufern geschrieben.
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace M_Tools
{
    /// <summary>
    /// Das Farbschema aller Fenster. M-Call schaltet das dunkle Schema nirgends
    /// ein; die Fenster färben sich selbst hell.
    /// </summary>
    public static class Farbschema
    {
        private static readonly ConditionalWeakTable<Control, object> Ausgenommen = new ConditionalWeakTable<Control, object>();
        private static bool _dunkel;

        public static event EventHandler Geaendert;

        public static bool Dunkel
        {
            get { return _dunkel; }
            set
            {
                if (_dunkel == value) return;
                _dunkel = value;
                Geaendert?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>Merkt ein Steuerelement vor, das seine Farben selbst setzt.</summary>
        public static void Ausnehmen(Control steuerelement)
        {
            Ausgenommen.GetValue(steuerelement, s => new object());
        }
    }
}
