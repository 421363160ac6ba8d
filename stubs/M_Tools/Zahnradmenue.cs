// Ersatz für M_Tools, die gemeinsame Bibliothek des Herstellers: für M-Call aus seinen Aufrufern geschrieben.
using System;
using System.Windows.Forms;

namespace M_Tools
{
    /// <summary>Was das Zahnradmenü anbietet.</summary>
    public class Zahnradoptionen
    {
        public EventHandler Einstellungen { get; set; }
        public string HinweisEinstellungen { get; set; }
        public EventHandler Hilfe { get; set; }
        public string HinweisHilfe { get; set; }
    }

    /// <summary>Ein Knopf mit Zahnrad, dessen Menü Einstellungen, Hilfe und die Schriftgröße enthält.</summary>
    public static class Zahnradmenue
    {
        public static Button Knopf(Zahnradoptionen optionen)
        {
            var knopf = new Button { Text = "\u2699", AccessibleName = "Einstellungen und Hilfe", UseVisualStyleBackColor = true };
            var menue = new ContextMenuStrip { ShowItemToolTips = true };
            menue.Items.Add(new ToolStripMenuItem("Einstellungen…", null, (s, e) => optionen.Einstellungen?.Invoke(knopf, e))
                { ToolTipText = optionen.HinweisEinstellungen });
            menue.Items.Add(new ToolStripMenuItem("Hilfe", null, (s, e) => optionen.Hilfe?.Invoke(knopf, e))
                { ToolTipText = optionen.HinweisHilfe });
            var schrift = new ToolStripMenuItem("Schriftgröße");
            foreach (int stufe in Lesehilfe.Stufen)
            {
                int wert = stufe;
                schrift.DropDownItems.Add(new ToolStripMenuItem(wert + " %", null, (s, e) => Lesehilfe.Setze(wert)) { Tag = wert });
            }
            menue.Items.Add(schrift);
            menue.Opening += (s, e) =>
            {
                foreach (ToolStripMenuItem eintrag in schrift.DropDownItems)
                    eintrag.Checked = (int)eintrag.Tag == Lesehilfe.Prozent;
            };
            knopf.Click += (s, e) => menue.Show(knopf, 0, knopf.Height);
            knopf.Disposed += (s, e) => menue.Dispose();
            return knopf;
        }
    }
}
