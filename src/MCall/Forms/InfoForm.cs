using System;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using M_Tools;
using MCall.UI;

namespace MCall.Forms
{
    /// <summary>
    /// Info-Fenster des Programms. Der Benutzer findet hier die Programmbezeichnung,
    /// die installierte Version, den Urheber, den Link auf den Webauftritt, den Link auf
    /// die Lösungsanfrage und die PayPal-Spendenseite. Die Links öffnen sich im
    /// Standardbrowser.
    /// </summary>
    public class InfoForm : Form
    {
        // Feste Adressen, gebündelt hier statt über das Fenster verstreut.
        internal const string HomepageUrl = "https://www.werkzeugbau.example";
        internal const string LoesungsanfrageUrl = "https://werkzeugbau.example/loesungsanfrage/";
        internal const string SpendenUrl = "https://paypal.me/Beispielname";

        /// <summary>
        /// This ToolTip is not held in a container, so it is disposed through the Disposed handler
        /// at the end of the constructor.
        /// </summary>
        private readonly ToolTip _tipps = new ToolTip
        {
            AutoPopDelay = 20000,
            InitialDelay = 500,
            ReshowDelay = 200
        };

        public InfoForm()
        {
            Programmsymbol.Setzen(this);
            LesehilfeFenster.Anmelden(this);

            // Name, Version und Urheber kommen aus den Assembly-Angaben, damit die
            // Anzeige immer der installierten Version entspricht.
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The fallback text is used when the attribute is missing or its value is empty or
            // whitespace.
            string produkt = GetAttribut<AssemblyProductAttribute>(assembly,
                a => a.Product, "M-Call");
            // The version falls back to a fixed text if the assembly name carries no version.
            string version = assembly.GetName().Version != null
                ? assembly.GetName().Version.ToString()
                : "1.0.0.0";
            string urheberrecht = GetAttribut<AssemblyCopyrightAttribute>(assembly,
                a => a.Copyright, "Copyright © Erika Muster 2026");

            Text = "Info";
            Font = new Font("Segoe UI", 10f);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            // The form sizes itself to the panel, and the form padding adds the right and bottom
            // margin.
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // Padding nach rechts und unten: das TableLayoutPanel ist nur so groß wie sein
            // größter Inhalt (AutoSize) — der Rand unten und rechts wird hier als
            // Form-Padding realisiert.
            Padding = new Padding(0, 0, 24, 20);

            // Location sets the left and top margin to match the form padding. MinimumSize keeps
            // the window at least 380 px wide when all the texts are short.
            TableLayoutPanel panel = new TableLayoutPanel
            {
                Location = new Point(24, 20),
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 1,
                MinimumSize = new Size(380, 0)
            };

            // Kopfzeile: Programmsymbol, daneben der Name.
            Label lblName = new Label
            {
                Text = produkt,
                Font = new Font("Segoe UI", 14f, FontStyle.Bold),
                AutoSize = true,
                Anchor = AnchorStyles.Left,
                Margin = new Padding(0)
            };

            FlowLayoutPanel kopf = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.LeftToRight,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                WrapContents = false,
                Margin = new Padding(0, 0, 0, 10)
            };
            // Programmsymbol als 72-px-Bild, auf 36 px gezoomt angezeigt.
            Bitmap symbolbild = Programmsymbol.Bild(72);
            // picSymbol stays null when Programmsymbol.Bild returns no image. The row then holds
            // only the name, and the tooltip for the symbol is skipped further down.
            PictureBox picSymbol = null;
            if (symbolbild != null)
            {
                picSymbol = new PictureBox
                {
                    Name = "picProgrammsymbol",
                    Image = symbolbild,
                    SizeMode = PictureBoxSizeMode.Zoom,
                    Size = new Size(36, 36),
                    Margin = new Padding(0, 0, 10, 0)
                };
                kopf.Controls.Add(picSymbol);
                // The form owns this bitmap and releases it when it is disposed.
                Disposed += (a, b) => symbolbild.Dispose();
            }
            kopf.Controls.Add(lblName);

            // Versionszeile aus den Assembly-Attributen, nicht fest eingetragen.
            Label lblVersion = new Label
            {
                Text = "Version " + version,
                AutoSize = true,
                Margin = new Padding(0, 0, 0, 4)
            };

            // Urheber aus der Assembly.
            Label lblUrheber = new Label
            {
                Text = urheberrecht,
                AutoSize = true,
                Margin = new Padding(0, 0, 0, 16)
            };

            // Link auf den Hersteller-Webauftritt — ein Klick öffnet den Standardbrowser.
            LinkLabel linkHomepage = new LinkLabel
            {
                Text = HomepageUrl,
                AutoSize = true,
                Margin = new Padding(0, 0, 0, 6)
            };
            linkHomepage.LinkClicked += (a, b) => OeffneLink(HomepageUrl);

            // Link auf die Lösungsanfrage des Hersteller-Webauftritts.
            LinkLabel linkLoesung = new LinkLabel
            {
                Text = "Lösungsanfrage stellen",
                AutoSize = true,
                Margin = new Padding(0, 0, 0, 20)
            };
            linkLoesung.LinkClicked += (a, b) => OeffneLink(LoesungsanfrageUrl);

            // Schaltflächenzeile: OK rechts, "Spenden" links davon. FlowDirection.RightToLeft
            // legt die zuerst hinzugefügte Schaltfläche am rechten Rand ab — also OK vor Spenden.
            ModernButton btnOk = new ModernButton
            {
                Text = "OK",
                Symbol = "checkmark",
                IsPrimary = true,
                DialogResult = DialogResult.OK,
                MinimumSize = new Size(100, 34),
                Margin = new Padding(8, 0, 0, 0)
            };

            ModernButton btnSpenden = new ModernButton
            {
                Text = "Spenden über PayPal",
                Symbol = "heart",
                MinimumSize = new Size(100, 34),
                Margin = new Padding(0)
            };
            btnSpenden.Click += (a, b) => OeffneLink(SpendenUrl);

            // Schaltflächenbreite beim Laden: mindestens die Mindestbreite, sonst die
            // nötige Breite laut Knopfstil.NoetigeBreite.
            Load += (a, b) =>
            {
                // Each button gets the larger of its minimum width and the width from
                // Knopfstil.NoetigeBreite. The height is always the minimum height of 34.
                foreach (ModernButton knopf in new[] { btnOk, btnSpenden })
                {
                    knopf.Size = new Size(Math.Max(knopf.MinimumSize.Width,
                        Knopfstil.NoetigeBreite(knopf)), knopf.MinimumSize.Height);
                }
            };

            // Dock Fill lets the row span the whole column, so the right-to-left flow puts OK at
            // the right edge of the window.
            FlowLayoutPanel knopfzeile = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.RightToLeft,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Dock = DockStyle.Fill,
                WrapContents = false,
                Margin = new Padding(0)
            };
            // The order matters here. With RightToLeft, the button added first sits at the right
            // edge, so swapping these lines swaps the buttons.
            knopfzeile.Controls.Add(btnOk);
            knopfzeile.Controls.Add(btnSpenden);

            panel.Controls.Add(kopf);
            panel.Controls.Add(lblVersion);
            panel.Controls.Add(lblUrheber);
            panel.Controls.Add(linkHomepage);
            panel.Controls.Add(linkLoesung);
            panel.Controls.Add(knopfzeile);
            Controls.Add(panel);

            // OK is both the Accept and the Cancel button, so Enter and Esc both close the dialog
            // with DialogResult.OK.
            AcceptButton = btnOk;
            CancelButton = btnOk;

            // Tooltips am Programmsymbol, der Namenszeile, den Versions- und Urheberzeilen,
            // den Links und den Schaltflächen.
            _tipps.SetToolTip(lblName, "Name des Programms.");
            if (picSymbol != null)
            {
                _tipps.SetToolTip(picSymbol, produkt + ", Version " + version + ".");
            }
            _tipps.SetToolTip(lblVersion,
                "Installierte Version. Bei Rückfragen bitte angeben.");
            _tipps.SetToolTip(lblUrheber, "Urheber des Programms.");
            _tipps.SetToolTip(linkHomepage, "Öffnet werkzeugbau.example im Browser.");
            _tipps.SetToolTip(linkLoesung,
                "Du brauchst ein eigenes Programm? Öffnet die Lösungsanfrage auf werkzeugbau.example.");
            _tipps.SetToolTip(btnSpenden,
                "Freiwillige Unterstützung. Öffnet paypal.me/Beispielname im Browser.");
            _tipps.SetToolTip(btnOk,
                "Schließt das Fenster. Geht auch mit Esc.");
            Disposed += (a, b) => _tipps.Dispose();
        }

        /// <summary>
        /// This reads only the first attribute of type T and ignores inherited ones. With no
        /// attribute or a blank value it returns the fallback.
        /// </summary>
        private static string GetAttribut<T>(Assembly assembly, Func<T, string> selektor, string fallback) where T : Attribute
        {
            object[] attributes = assembly.GetCustomAttributes(typeof(T), false);
            if (attributes.Length > 0)
            {
                string wert = selektor((T)attributes[0]);
                if (!string.IsNullOrWhiteSpace(wert)) return wert;
            }
            return fallback;
        }

        /// <summary>
        /// Öffnet eine Adresse im Standardbrowser des Systems. Das Fenster selbst bleibt
        /// offen, falls der Benutzer weiter lesen will.
        /// </summary>
        internal static void OeffneLink(string url)
        {
            // Any failure to start the browser is shown as a warning instead of being passed on to
            // the caller, and the dialog stays open.
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch (Exception ex)
            {
                Meldung.Zeige("Der Link konnte nicht geöffnet werden:\n" + ex.Message,
                    "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
