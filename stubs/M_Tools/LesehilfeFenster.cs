// Ersatz für M_Tools, die gemeinsame Bibliothek des Herstellers: für M-Call aus seinen Aufrufern geschrieben.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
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
            public Size Grundgroesse;
            public Size Gesetzt;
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
                var steuerelemente = new List<KeyValuePair<Control, Font>>();
                Sammle(fenster, steuerelemente);
                foreach (ScrollableControl flaeche in steuerelemente.Select(eintrag => eintrag.Key).OfType<ScrollableControl>().Where(f => f.AutoScroll))
                    FolgeKindern(flaeche);
            };
            Lesehilfe.Skalieren += folgen;
            fenster.FormClosed += (s, e) =>
            {
                Lesehilfe.Skalieren -= folgen;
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

            // Mono misst die Anker an der ganzen Scrollfläche samt ihrem alten Inhalt und ließ die Kinder
            // beim Verkleinern doppelt schrumpfen. Ohne AutoScroll misst es am sichtbaren Bereich; die
            // Fläche scrollt erst wieder, wenn alles neu angeordnet ist.
            List<Control> alle = schriften.Select(e => e.Key).ToList();
            var flaechen = alle.OfType<ScrollableControl>().Where(f => f.AutoScroll).ToList();
            foreach (ScrollableControl flaeche in flaechen) flaeche.AutoScroll = false;
            // Mindestgrößen skaliert Mono nicht mit: Sie gelten erst wieder nach dem Skalieren.
            var mindestgroessen = alle.Where(c => !c.MinimumSize.IsEmpty).ToDictionary(c => c, c => c.MinimumSize);
            foreach (Control steuerelement in mindestgroessen.Keys) steuerelement.MinimumSize = Size.Empty;

            // Hat niemand die Größe des Fensters geändert, bekommt es die, die es frisch bei dieser Stufe
            // hätte: Schritt für Schritt gerundet wiche es um Pixel ab, und Scrollflächen liefen über.
            // Ein Fenster mit AutoSize bemisst sich selbst.
            if (zustand.Grundgroesse.IsEmpty) zustand.Grundgroesse = fenster.ClientSize;
            Size groesse = zustand.Gesetzt.IsEmpty || fenster.ClientSize == zustand.Gesetzt
                ? Skaliert(zustand.Grundgroesse, ziel)
                : Skaliert(fenster.ClientSize, relativ);
            Point ort = fenster.Location;
            fenster.Scale(new SizeF(relativ, relativ));
            if (fenster.WindowState == FormWindowState.Normal)
            {
                if (!fenster.AutoSize) fenster.ClientSize = groesse;
                fenster.Location = ort;
            }

            // Die Schrift erst nach dem Skalieren: So ändert sich die Breite jedes Elements nur einmal.
            // Mono meldet Zwischengrößen vom X-Server später nach, und ein Kombinationsfeld behielte
            // sonst mitunter die Breite der alten Stufe.
            foreach (KeyValuePair<Control, Font> eintrag in schriften)
            {
                Font alt = eintrag.Value;
                if (eintrag.Key.Font.Equals(alt))
                    eintrag.Key.Font = new Font(alt.FontFamily, alt.Size * relativ, alt.Style, alt.Unit, alt.GdiCharSet);
            }
            foreach (KeyValuePair<Control, Size> eintrag in mindestgroessen)
            {
                // Der Fensterrahmen wächst nicht mit.
                Size rahmen = eintrag.Key == fenster ? fenster.Size - fenster.ClientSize : Size.Empty;
                eintrag.Key.MinimumSize = Skaliert(eintrag.Value - rahmen, relativ) + rahmen;
            }
            // Ein DateTimePicker behält die Textfelder seiner ersten Zeichnung, bis sein Format neu gesetzt wird.
            foreach (DateTimePicker auswahl in alle.OfType<DateTimePicker>())
            {
                string format = auswahl.CustomFormat;
                auswahl.CustomFormat = null;
                auswahl.CustomFormat = format;
            }
            fenster.ResumeLayout(true);

            foreach (ScrollableControl flaeche in flaechen)
            {
                flaeche.AutoScrollMinSize = Skaliert(flaeche.AutoScrollMinSize, relativ);
                flaeche.AutoScroll = true;
            }
            zustand.Gesetzt = fenster.ClientSize;
        }

        /// <summary>
        /// Mono misst eine Scrollfläche, bevor es ihre Kinder anordnet, und meldet Zwischengrößen der
        /// Kinder vom X-Server später nach. Danach bliebe die Fläche um diese Pixel zu groß und zeigte
        /// Bildlaufleisten; deshalb wird sie nach jeder Größenänderung eines Kindes neu angeordnet.
        /// Was dieses Anordnen selbst an den Kindern ändert, stößt kein weiteres an: Mono misst die
        /// Anker an der ganzen Scrollfläche, ein unten verankertes Kind wüchse sonst ohne Ende.
        /// </summary>
        private static void FolgeKindern(ScrollableControl flaeche)
        {
            bool angestossen = false;
            EventHandler neuAnordnen = (s, e) =>
            {
                if (angestossen || !flaeche.IsHandleCreated) return;
                angestossen = true;
                flaeche.BeginInvoke(new Action(() =>
                {
                    if (!flaeche.IsDisposed) flaeche.PerformLayout();
                    angestossen = false;
                }));
            };
            foreach (Control kind in flaeche.Controls) kind.SizeChanged += neuAnordnen;
        }

        private static Size Skaliert(Size groesse, float faktor) =>
            new Size((int)Math.Round(groesse.Width * faktor), (int)Math.Round(groesse.Height * faktor));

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
