// Ersatz für M_Tools, die gemeinsame Bibliothek des Herstellers: für M-Call aus seinen Aufrufern geschrieben.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace M_Tools
{
    /// <summary>
    /// Lässt ein Fenster der Lesehilfe folgen: Schrift und Maße wachsen und
    /// schrumpfen mit der Stufe. Strg+Plus, Strg+Minus und Strg+Mausrad stellen
    /// um, Strg+0 zurück auf 100 Prozent.
    /// </summary>
    public static class LesehilfeFenster
    {
        private const int WM_MOUSEWHEEL = 0x020A;

        private sealed class Zustand
        {
            public float Faktor = 1f;
            public bool Geladen;
        }

        private static readonly ConditionalWeakTable<Form, Zustand> Angemeldet = new ConditionalWeakTable<Form, Zustand>();
        private static bool _mausradGefiltert;

        public static void Anmelden(Form fenster)
        {
            Zustand zustand = Angemeldet.GetValue(fenster, f => new Zustand());
            EventHandler folgen = (s, e) => { if (zustand.Geladen) Skaliere(fenster, zustand); };
            fenster.Load += (s, e) =>
            {
                zustand.Geladen = true;
                Skaliere(fenster, zustand);
            };
            Lesehilfe.Geaendert += folgen;
            fenster.FormClosed += (s, e) =>
            {
                Lesehilfe.Geaendert -= folgen;
                Angemeldet.Remove(fenster);
            };
            fenster.KeyPreview = true;
            fenster.KeyDown += Tasten;
            if (!_mausradGefiltert)
            {
                Application.AddMessageFilter(new Mausrad());
                _mausradGefiltert = true;
            }
        }

        /// <summary>Der Entwurfswert <paramref name="wert"/> im Maßstab des Fensters von <paramref name="steuerelement"/>.</summary>
        public static int Mass(Control steuerelement, int wert)
        {
            Form fenster = steuerelement as Form ?? steuerelement?.FindForm();
            float faktor = fenster != null && Angemeldet.TryGetValue(fenster, out Zustand zustand) ? zustand.Faktor : 1f;
            return (int)Math.Round(wert * faktor);
        }

        private static void Skaliere(Form fenster, Zustand zustand)
        {
            float ziel = Lesehilfe.Prozent / 100f;
            float relativ = ziel / zustand.Faktor;
            if (Math.Abs(relativ - 1f) < 0.001f) return;
            zustand.Faktor = ziel;

            // Die eigene Skalierung ersetzt die des Fensters, sonst zählte die Schrift doppelt.
            fenster.SuspendLayout();
            fenster.AutoScaleMode = AutoScaleMode.None;

            // Erst alle bisherigen Schriften festhalten: Wer die Schrift seines Elternteils erbt,
            // hat danach schon die neue und bleibt unberührt.
            var schriften = new List<KeyValuePair<Control, Font>>();
            Sammle(fenster, schriften);
            foreach (KeyValuePair<Control, Font> eintrag in schriften)
            {
                Font alt = eintrag.Value;
                if (eintrag.Key.Font.Equals(alt))
                    eintrag.Key.Font = new Font(alt.FontFamily, alt.Size * relativ, alt.Style, alt.Unit, alt.GdiCharSet);
            }

            Point ort = fenster.Location;
            fenster.Scale(new SizeF(relativ, relativ));
            if (fenster.WindowState == FormWindowState.Normal) fenster.Location = ort;
            fenster.ResumeLayout(true);
        }

        private static void Sammle(Control steuerelement, List<KeyValuePair<Control, Font>> schriften)
        {
            schriften.Add(new KeyValuePair<Control, Font>(steuerelement, steuerelement.Font));
            foreach (Control kind in steuerelement.Controls) Sammle(kind, schriften);
        }

        private static void Tasten(object sender, KeyEventArgs e)
        {
            if (!e.Control) return;
            switch (e.KeyCode)
            {
                case Keys.Oemplus:
                case Keys.Add:
                    Lesehilfe.Schritt(1);
                    break;
                case Keys.OemMinus:
                case Keys.Subtract:
                    Lesehilfe.Schritt(-1);
                    break;
                case Keys.D0:
                case Keys.NumPad0:
                    Lesehilfe.Setze(100);
                    break;
                default:
                    return;
            }
            e.Handled = true;
            e.SuppressKeyPress = true;
        }

        /// <summary>Strg+Mausrad über einem angemeldeten Fenster stellt die Stufe um.</summary>
        private sealed class Mausrad : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m)
            {
                if (m.Msg != WM_MOUSEWHEEL || (Control.ModifierKeys & Keys.Control) == 0) return false;
                Form fenster = Control.FromChildHandle(m.HWnd)?.FindForm();
                if (fenster == null || !Angemeldet.TryGetValue(fenster, out _)) return false;
                Lesehilfe.Schritt((short)((long)m.WParam >> 16) > 0 ? 1 : -1);
                return true;
            }
        }
    }
}
