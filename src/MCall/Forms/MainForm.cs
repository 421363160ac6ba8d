/*
 * Main window of a support-call logger. It records one call at a time and appends it through
 * CsvRepository. Start stamps the date and the Von time, sets _callInProgress and shows a floating
 * timer; Stop, or the timer's own stop request, stamps Bis; Speichern validates the entry, reads
 * the pickers back, collects and flattens the fields, saves, and resets through
 * InitializeNewEntry. _callInProgress and _hasUnsavedChanges are shared by the validation, the
 * new-entry prompt, the closing prompt and the exit prompt. The system list is loaded at start and
 * reloaded whenever the file watcher reports a change, but a reload waits while the user is typing
 * in the system field; a system with a note shows a banner that pushes the content down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Drawing;
using M_Tools;
using MCall.Models;
using MCall.Services;
using MCall.UI;
using Timer = System.Windows.Forms.Timer;

namespace MCall.Forms
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Created in the constructor before any method that reads settings runs; the two
        /// repositories receive the same instance.
        /// </summary>
        private readonly SettingsService _settingsService;
        private readonly CsvRepository _csvRepository;
        private readonly AnlagenRepository _anlagenRepository;

        // Aufmerksamkeit für Änderungen am Anlagendatenbestand.
        private List<Anlage> _anlagen = new List<Anlage>();
        /// <summary>
        /// Created in BeobachteAnlagendatei after the first synchronous load, so LoadAnlagenList
        /// has to tolerate it being null.
        /// </summary>
        private AnlagenBeobachter _anlagenBeobachter;
        /// <summary>
        /// Set when a reload was postponed because the user was working in the system field. The
        /// retry timer's Tick and the field's Leave handler act only while it is true;
        /// LoadAnlagenList and AnlagenNachladen clear it when they actually load.
        /// </summary>
        private bool _anlagenNachladenOffen;
        /// <summary>
        /// Guard held while ZeigeAnlagen refills the combo box, so that the text and selection
        /// events fired by the refill neither mark changes nor redraw the note.
        /// </summary>
        private bool _anlagenWerdenGeladen;
        /// <summary>
        /// Time of the last keystroke in the system field; ArbeitetImAnlagenfeld treats the field
        /// as busy for five seconds after it.
        /// </summary>
        private DateTime _letzteAnlagenEingabe;
        /// <summary>
        /// One-shot retry timer for a postponed reload; its Tick handler stops it before doing
        /// anything.
        /// </summary>
        private Timer _anlagenSpaeter;

        // Anruflogik
        private NotifyIcon _notifyIcon;
        /// <summary>
        /// Kept so that Dispose can release it; it may be null, in which case the tray uses the
        /// system application icon.
        /// </summary>
        private Icon _trayIcon;
        /// <summary>
        /// Shared tooltip for all controls; a tip stays up for 20 s, appears after 0.5 s and
        /// reappears after 0.2 s.
        /// </summary>
        private readonly ToolTip _tipps = new ToolTip { AutoPopDelay = 20000, InitialDelay = 500, ReshowDelay = 200 };
        /// <summary>
        /// Replaced by a fresh object on every InitializeNewEntry, so nothing from a saved call
        /// carries over.
        /// </summary>
        private CallEntry _currentEntry;
        /// <summary>
        /// True from Start until the next InitializeNewEntry. Stop does not clear it, so a stopped
        /// call can still be saved.
        /// </summary>
        private bool _callInProgress;
        /// <summary>
        /// Set only while a call is in progress; the new-entry, closing and exit paths ask for
        /// confirmation while it is true.
        /// </summary>
        private bool _hasUnsavedChanges;

        // Floating Timer
        private FloatingTimerForm _floatingTimer;

        // Aufteilung in Inhalt und Knopfleiste
        private Size _designClientSize;
        /// <summary>
        /// Remembers whether the banner is shown, so that layout passes after a DPI or font-size
        /// change can rebuild it in the same state.
        /// </summary>
        private bool _hinweisSichtbar;
        /// <summary>
        /// Created in ApplyTheme and placed in the button bar; LegeZahnrad and LegeProgrammsymbol
        /// position relative to it.
        /// </summary>
        private Button btnZahnrad;
        /// <summary>
        /// Fill-docked scrolling panel that holds the three group boxes and the note banner.
        /// </summary>
        private Panel _inhalt;
        /// <summary>
        /// Bottom-docked panel that holds the footer buttons, so they stay visible while the
        /// content scrolls.
        /// </summary>
        private Panel _knopfleiste;
        /// <summary>
        /// Right margin in unscaled units between the problem group and the client edge; it is
        /// scaled through LesehilfeFenster.Mass when the gear is placed.
        /// </summary>
        private int _randRechts;
        /// <summary>
        /// Windows message sent when the monitor DPI of the window changes.
        /// </summary>
        private const int WM_DPICHANGED = 0x02E0;
        /// <summary>
        /// Pixels by which the non-docked content is currently pushed down for the banner;
        /// ApplyHinweisLayout moves controls only by the difference to the new value.
        /// </summary>
        private int _hinweisVerschiebung;
        private PictureBox picProgrammsymbol;
        private Label lblProgrammname;

        /// <summary>
        /// Setup order matters. The panels must exist before ApplyTheme and ClearForm use them, and
        /// the services before any method that reads settings.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            // Keeps the entry and the floating timer in step when the user corrects the start time
            // by hand; VonGeaendert ignores the event outside a call.
            dtpUhrzeitVon.ValueChanged += (s, e) => VonGeaendert();
            Programmsymbol.Setzen(this);
            LesehilfeFenster.Anmelden(this);
            // Runs before BaueInhaltsflaeche and inserts its extra labels into the status strip,
            // which stays on the form itself.
            SetzeTooltips();
            // Reads the layout from InitializeComponent, so it has to run before later code moves
            // or resizes anything.
            BaueInhaltsflaeche();

            _settingsService = new SettingsService();
            _csvRepository = new CsvRepository(_settingsService);
            _anlagenRepository = new AnlagenRepository(_settingsService);

            // Restores the stored font-size percentage. The handler registered next writes every
            // later change back to the settings.
            Lesehilfe.Setze(_settingsService.Schriftgroesse);
            EventHandler stufeMerken = (s, e) => _settingsService.Schriftgroesse = Lesehilfe.Prozent;
            Lesehilfe.Geaendert += stufeMerken;
            // Lesehilfe's event is reached through the type, so the handler is removed on close to
            // keep the event from holding this form.
            FormClosed += (s, e) => Lesehilfe.Geaendert -= stufeMerken;

            // Mirrors the Lesehilfe handling: every theme change is persisted, and the handler is
            // removed again on close.
            EventHandler designMerken = (s, e) => _settingsService.Dunkel = Farbschema.Dunkel;
            Farbschema.Geaendert += designMerken;
            FormClosed += (s, e) => Farbschema.Geaendert -= designMerken;

            // LoadAnlagenList runs before BeobachteAnlagendatei, so the first load happens without
            // a watcher. CheckFirstRun comes last because it may open a modal dialog before the
            // form is shown.
            InitializeTrayIcon();
            InitializeNewEntry();
            ApplyTheme();
            LoadAnlagenList();
            BeobachteAnlagendatei();
            ApplyCustomButtonColors();
            SetupTabOrder();
            CheckFirstRun();

            // Fensterlage merken, sofern in den Einstellungen gewünscht.
            FensterLage.Merken(this,
                () => _settingsService.RememberWindowPosition ? _settingsService.Fensterlage : null,
                lage =>
                {
                    // Stores the position only while the setting is enabled at the moment the
                    // callback runs.
                    if (_settingsService.RememberWindowPosition)
                        _settingsService.Fensterlage = lage;
                }, true);

            // Pulls a restored or default position back onto the current screen's working area.
            FitWindowToWorkingArea();

            // Registered after setup, so the closing logic never runs while the constructor is
            // still working.
            FormClosing += MainForm_FormClosing;
            // After the form loads and after each font-size change, the banner, the field labels
            // and the window bounds are recomputed for the new metrics.
            EventHandler nachSkalieren = (s, e) =>
            {
                ApplyHinweisLayout(_hinweisSichtbar);
                Beschriftungen.UeberFelder(this);
                FitWindowToWorkingArea();
            };
            Load += nachSkalieren;
            Lesehilfe.Geaendert += nachSkalieren;
            FormClosed += (s, e) => Lesehilfe.Geaendert -= nachSkalieren;

            Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            Text = "M-Call - Support Protokollierung  v" + version.ToString(4);
        }

        /// <summary>
        /// Splits the form into the scrolling content and a fixed button bar. The split line is the
        /// bottom of the problem group. With the InitializeComponent values that is 285 + 536 =
        /// 821: the bar gets 916 − 821 = 95 px, the right margin is 1176 − 1158 = 18, and the
        /// content's design size is 1176 × 821.
        /// </summary>
        private void BaueInhaltsflaeche()
        {
            Control[] fusszeilenknoepfe = { btnStart, btnStop, btnSpeichern, btnNeuerEintrag, btnCsvOeffnen };
            int unten = groupBoxProblem.Bottom;
            int fusszeileHoehe = statusStrip1.Top - unten;
            _randRechts = ClientSize.Width - groupBoxProblem.Right;
            _designClientSize = new Size(ClientSize.Width, unten);

            // Elemente auf eigene Bereiche verteilen: Inhalt scrollt, Knöpfe nicht.
            SuspendLayout();
            _knopfleiste = new Panel
            {
                Name = "pnlKnopfleiste",
                Bounds = new Rectangle(0, unten, ClientSize.Width, fusszeileHoehe),
                TabIndex = 1
            };
            // The bar is docked to the bottom, so the buttons are anchored to the bar's top left
            // and shifted into bar coordinates; for example the Start button goes from Top 842 to
            // 842 − 821 = 21.
            foreach (Control knopf in fusszeilenknoepfe)
            {
                knopf.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                knopf.Top -= unten;
            }
            // Adding the buttons to the bar takes them out of the form's own controls, so the next
            // query no longer sees them.
            _knopfleiste.Controls.AddRange(fusszeilenknoepfe);
            _knopfleiste.Dock = DockStyle.Bottom;

            _inhalt = new Panel
            {
                Name = "pnlInhalt",
                Bounds = new Rectangle(Point.Empty, _designClientSize),
                AutoScroll = true,
                AutoScrollMinSize = _designClientSize,
                TabIndex = 0
            };
            // What remains on the form besides the status strip is the three group boxes and the
            // note banner; _knopfleiste is only added afterwards, so it is not included.
            Control[] inhalt = Controls.Cast<Control>()
                .Where(c => c != statusStrip1)
                .ToArray();
            _inhalt.Controls.AddRange(inhalt);
            _inhalt.Dock = DockStyle.Fill;

            // Docking runs from the back of the z-order to the front. Bringing the fill panel to
            // the front makes it take only the space that the status strip and the bar leave free.
            Controls.Add(_knopfleiste);
            Controls.Add(_inhalt);
            _knopfleiste.BringToFront();
            _inhalt.BringToFront();
            // The form itself stops scrolling; only _inhalt scrolls, so the bar and the status
            // strip stay fixed.
            AutoScroll = false;
            ResumeLayout(false);
        }

        /// <summary>Setzt das Zahnrad quadratisch an den rechten Rand der Knopfleiste,
        /// auf die Höhe der Knöpfe.</summary>
        private void LegeZahnrad()
        {
            // The gear is a square with the buttons' height, placed at the bar's right edge less
            // the scaled right margin and aligned with the Start button's top.
            int h = btnStart.Height;
            btnZahnrad.SetBounds(_knopfleiste.ClientSize.Width - LesehilfeFenster.Mass(this, _randRechts) - h,
                                 btnStart.Top, h, h);
        }

        /// <summary>
        /// The message is first handled by the base class. The relayout is then posted, so it runs
        /// only after the new scaling has been applied.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WM_DPICHANGED && IsHandleCreated)
                BeginInvoke(new Action(() => { ApplyHinweisLayout(_hinweisSichtbar); FitWindowToWorkingArea(); }));
        }

        /// <summary>
        /// Tooltips for every control. It also adds footer links that InitializeComponent does not
        /// create and wires F1 to the help.
        /// </summary>
        private void SetzeTooltips()
        {
            _tipps.SetToolTip(btnStart, "Beginnt einen Anruf: Datum und Uhrzeit Von werden auf jetzt gesetzt, und ein kleiner Zeitmesser erscheint am Bildschirmrand.");
            _tipps.SetToolTip(btnStop, "Beendet die Zeitmessung und setzt Uhrzeit Bis auf jetzt. Danach Speichern nicht vergessen.");
            _tipps.SetToolTip(btnSpeichern, "Schreibt den Anruf als neue Zeile in die CSV-Datei. Läuft die Zeit noch, wird sie dabei gestoppt. Pflicht sind eine Anlage, wer den Support begonnen hat, und eine Problembeschreibung.");
            _tipps.SetToolTip(btnNeuerEintrag, "Leert alle Felder für den nächsten Anruf. Bei ungespeicherten Angaben wird vorher gefragt.");
            _tipps.SetToolTip(btnCsvOeffnen, "Öffnet die CSV-Datei mit allen gespeicherten Anrufen in Notepad++, wenn vorhanden, sonst im Windows-Editor.");

            _tipps.SetToolTip(groupBoxAnrufInfo, "Welche Anlage, wann und ob der Einsatz verrechnet wird.");
            _tipps.SetToolTip(lblAnlagenNr, "Die Anlage, um die es beim Anruf geht.");
            _tipps.SetToolTip(cmbAnlagenNr, "Anlage aus der Liste wählen oder die ersten Buchstaben tippen. Hat die Anlage einen Hinweis, erscheint er oben im Fenster. Nicht in der Liste? Einfach von Hand eintragen.");
            _tipps.SetToolTip(lblDatum, "Tag des Anrufs.");
            _tipps.SetToolTip(dtpDatum, "Tag des Anrufs. Start setzt ihn auf heute, änderbar für nachgetragene Anrufe.");
            _tipps.SetToolTip(lblUhrzeitVon, "Beginn des Anrufs.");
            _tipps.SetToolTip(dtpUhrzeitVon, "Beginn des Anrufs, gesetzt mit Start. Kann danach korrigiert werden.");
            _tipps.SetToolTip(lblUhrzeitBis, "Ende des Anrufs.");
            _tipps.SetToolTip(dtpUhrzeitBis, "Ende des Anrufs, gesetzt mit Stop oder Speichern. Kann danach korrigiert werden.");
            _tipps.SetToolTip(chkVerrechenbar, "Anhaken, wenn der Einsatz dem Kunden verrechnet wird. Steht so in der CSV-Datei.");

            _tipps.SetToolTip(groupBoxMitarbeiter, "Wer am Anruf beteiligt war.");
            _tipps.SetToolTip(lblWerHatSupportBegonnen, "Wer den Anruf angenommen hat.");
            _tipps.SetToolTip(txtWerHatSupportBegonnen, "Vorbelegt mit dem Benutzernamen aus den Einstellungen. Pflichtfeld.");
            _tipps.SetToolTip(lblZusaetzlicheMA, "Weitere Kollegen, die mitgeholfen haben.");
            _tipps.SetToolTip(txtZusaetzlicheMA, "Namen weiterer Beteiligter, freiwillig.");

            _tipps.SetToolTip(groupBoxProblem, "Worum es ging, warum und wie es gelöst wurde.");
            _tipps.SetToolTip(lblProblemArt, "Einordnung des Anrufs.");
            _tipps.SetToolTip(cmbProblemArt, "Art des Problems aus der Liste, etwa Anfrage, Bedienungsfehler oder Elektrisch. Eigene Angabe ist möglich.");
            _tipps.SetToolTip(lblWerHatAngerufen, "Wer sich gemeldet hat.");
            _tipps.SetToolTip(cmbWerHatAngerufen, "Wer angerufen hat: Kunde, Händler, Intern oder Wir. Eigene Angabe ist möglich.");
            _tipps.SetToolTip(lblProblemBeschreibung, "Was der Anrufer geschildert hat.");
            _tipps.SetToolTip(txtProblemBeschreibung, "Das geschilderte Problem. Pflichtfeld: Ohne Text wird der Anruf nicht gespeichert. Zeilenumbrüche werden beim Speichern zu Leerzeichen, damit die CSV-Zeile ganz bleibt.");
            _tipps.SetToolTip(lblUrsache, "Woran es lag.");
            _tipps.SetToolTip(txtUrsache, "Die gefundene Ursache, freiwillig.");
            _tipps.SetToolTip(lblLoesung, "Was geholfen hat.");
            _tipps.SetToolTip(txtLoesung, "Wie das Problem gelöst wurde, freiwillig.");
            _tipps.SetToolTip(lblAnlageInGarantie, "Garantiestatus der Anlage.");
            _tipps.SetToolTip(cmbAnlageInGarantie, "Ja, Nein oder Unbekannt.");
            _tipps.SetToolTip(pnlAnlagenHinweis, "Hinweis, der in der Anlagenliste zu dieser Anlage hinterlegt ist.");
            _tipps.SetToolTip(lblAnlagenHinweis, "Hinweis, der in der Anlagenliste zu dieser Anlage hinterlegt ist. Ändern unter Einstellungen, Anlagen verwalten.");

            // Fußleiste
            statusStrip1.ShowItemToolTips = true;
            // The status strip shows these item texts only because ShowItemToolTips was set above.
            lblStatus.ToolTipText = "Was gerade los ist: Bereit, Anruf läuft, Timer gestoppt oder Gespeichert.";
            lnkHomepage.ToolTipText = "Öffnet herstellerseite.example im Browser.";
            lnkLoesungsanfrage.ToolTipText = "Du brauchst ein eigenes Programm? Öffnet die Lösungsanfrage auf herstellerseite.example.";
            lnkInfo.ToolTipText = "Version und Kontakt.";

            // Spenden-Link hinter der Lösungsanfrage.
            ToolStripStatusLabel spenden = new ToolStripStatusLabel
            {
                Text = "Spenden",
                IsLink = true,
                LinkColor = AppTheme.ButtonPrimary,
                ActiveLinkColor = AppTheme.PrimaryBlueDark,
                ToolTipText = "Freiwillige Unterstützung. Öffnet paypal.me/Spendenkonto im Browser."
            };
            spenden.Click += (s, e) => InfoForm.OeffneLink("https://paypal.me/Spendenkonto");
            // Inserts a separator and the donation link right after the solution-request link,
            // giving "… request | donate | info".
            int nach = statusStrip1.Items.IndexOf(lnkLoesungsanfrage) + 1;
            statusStrip1.Items.Insert(nach, new ToolStripStatusLabel { Text = "|", ForeColor = Color.FromArgb(189, 189, 189) });
            statusStrip1.Items.Insert(nach + 1, spenden);

            // Versionsabgleich: eine gefundene neue Version erscheint in der Fußzeile.
            string produktseite = "https://www.herstellerseite.example";
            ToolStripStatusLabel lnkNeueVersion = new ToolStripStatusLabel
            {
                IsLink = true,
                Visible = false,
                LinkColor = AppTheme.WarningOrange,
                ActiveLinkColor = Color.FromArgb(191, 96, 0)
            };
            ToolStripStatusLabel trennerNeueVersion = new ToolStripStatusLabel
            {
                Text = "|",
                ForeColor = Color.FromArgb(189, 189, 189),
                Visible = false
            };
            lnkNeueVersion.Click += (s, e) => InfoForm.OeffneLink(produktseite);
            // Both items are inserted at the same index, so the second insert pushes the first to
            // the right: the order becomes new version, separator, homepage.
            int vor = statusStrip1.Items.IndexOf(lnkHomepage);
            statusStrip1.Items.Insert(vor, trennerNeueVersion);
            statusStrip1.Items.Insert(vor, lnkNeueVersion);
            // Both items start hidden and become visible only inside this callback, together with
            // the reported version text.
            Versionsabgleich.BeimAnzeigen(this, "M-Call", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version, neu =>
            {
                if (!string.IsNullOrWhiteSpace(neu.Produktseite))
                    produktseite = neu.Produktseite;
                lnkNeueVersion.Text = "Neue Version " + neu.Version;
                lnkNeueVersion.ToolTipText = "M-Call " + neu.Version + " ist auf herstellerseite.example verfügbar. Öffnet die Produktseite zum Herunterladen.";
                lnkNeueVersion.Visible = true;
                trennerNeueVersion.Visible = true;
            });

            // Die Hilfe öffnet links der Homepage-Adresse, F1 geht ebenfalls.
            ToolStripStatusLabel lnkHilfe = new ToolStripStatusLabel
            {
                Text = "Hilfe",
                IsLink = true,
                LinkColor = AppTheme.ButtonPrimary,
                ToolTipText = "Öffnet die Hilfe mit allen Funktionen im Browser. Geht auch mit F1."
            };
            lnkHilfe.Click += (s, e) => OeffneHilfe();
            // Again inserted at the homepage's current index, after the version items, which gives
            // "… help | homepage".
            int vorHilfe = statusStrip1.Items.IndexOf(lnkHomepage);
            statusStrip1.Items.Insert(vorHilfe, new ToolStripStatusLabel { Text = "|", ForeColor = Color.FromArgb(189, 189, 189) });
            statusStrip1.Items.Insert(vorHilfe, lnkHilfe);
            // KeyPreview lets the form see F1 before the focused control does; Handled stops it
            // from being processed further.
            KeyPreview = true;
            KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.F1)
                {
                    e.Handled = true;
                    OeffneHilfe();
                }
            };
        }

        /// <summary>Die Hilfe liegt als Datei ins Programm eingebettet. Zum Öffnen
        /// wird sie in den Temp-Ordner geschrieben und im Browser angezeigt.</summary>
        private void OeffneHilfe()
        {
            // Copies the embedded help page into a fixed file in the temp folder, overwriting any
            // earlier copy, and hands that file to Process.Start.
            try
            {
                string ziel = Path.Combine(Path.GetTempPath(), "M-Call", "hilfe.html");
                Directory.CreateDirectory(Path.GetDirectoryName(ziel));
                // If the resource is missing, the ?? throw sends control to the catch below, so
                // the user gets the same warning as for any other failure.
                using (var quelle = System.Reflection.Assembly.GetExecutingAssembly()
                           .GetManifestResourceStream("MCall.hilfe.html")
                       ?? throw new InvalidOperationException("Die Hilfedatei fehlt im Programm."))
                using (var datei = File.Create(ziel))
                    quelle.CopyTo(datei);
                Process.Start(ziel);
            }
            catch (Exception ex)
            {
                Meldung.Zeige("Die Hilfe konnte nicht geöffnet werden:\n" + ex.Message, "Hilfe",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// The tray icon stays visible for the whole session, so the window can be hidden to the
        /// tray and brought back by double-click or the menu.
        /// </summary>
        private void InitializeTrayIcon()
        {
            _notifyIcon = new NotifyIcon();
            // Falls back to the system application icon when no sized icon is returned.
            _trayIcon = Programmsymbol.InGroesse(SystemInformation.SmallIconSize);
            _notifyIcon.Icon = _trayIcon ?? SystemIcons.Application;
            _notifyIcon.Text = "M-Call - Support Protokollierung";
            _notifyIcon.Visible = true;

            _notifyIcon.DoubleClick += NotifyIcon_DoubleClick;

            var contextMenu = new ContextMenuStrip();
            contextMenu.Items.Add("Öffnen", null, (s, e) => ShowMainWindow()).ToolTipText = "Holt das Hauptfenster in den Vordergrund.";
            contextMenu.Items.Add("Neuer Eintrag", null, (s, e) => CreateNewEntryFromTray()).ToolTipText = "Öffnet das Hauptfenster mit leeren Feldern für einen neuen Anruf.";
            // The window is shown first, so the modal settings dialog opens over a visible owner.
            contextMenu.Items.Add("Einstellungen", null, (s, e) => { ShowMainWindow(); btnEinstellungen_Click(this, EventArgs.Empty); }).ToolTipText = "Holt das Hauptfenster nach vorn und öffnet die Einstellungen.";
            contextMenu.Items.Add("Hilfe", null, (s, e) => OeffneHilfe()).ToolTipText = "Öffnet die Hilfe mit allen Funktionen im Browser.";
            contextMenu.Items.Add(new ToolStripSeparator());
            contextMenu.Items.Add("Beenden", null, (s, e) => ExitApplication()).ToolTipText = "Beendet M-Call ganz. Bei ungespeicherten Angaben wird vorher gefragt.";

            _notifyIcon.ContextMenuStrip = contextMenu;
        }

        /// <summary>
        /// An empty or whitespace user name counts as a first run and opens the settings before the
        /// form is shown.
        /// </summary>
        private void CheckFirstRun()
        {
            if (string.IsNullOrWhiteSpace(_settingsService.Username))
            {
                ShowSettingsDialog();
            }
        }

        /// <summary>
        /// Starts a clean entry. The button states mean Speichern stays disabled until Start has
        /// been pressed.
        /// </summary>
        private void InitializeNewEntry()
        {
            _currentEntry = new CallEntry();
            _currentEntry.WerHatSupportBegonnen = _settingsService.Username;
            // Cleared before ClearForm resets the time pickers, so the ValueChanged handler
            // ignores those resets.
            _callInProgress = false;
            _hasUnsavedChanges = false;

            ClearForm();

            // Username immer neu setzen nach ClearForm
            txtWerHatSupportBegonnen.Text = _settingsService.Username;

            // Typical sequence after a save: status "Bereit", Start enabled, Stop and Speichern
            // disabled.
            UpdateStatus("Bereit");
            btnStart.Enabled = true;
            btnStop.Enabled = false;
            btnSpeichern.Enabled = false;
        }

        /// <summary>
        /// Resets every input to its empty state; both time pickers are disabled until Start or a
        /// stop sets them.
        /// </summary>
        private void ClearForm()
        {
            cmbAnlagenNr.Text = string.Empty;
            // The text is emptied first and then the selection, so no stale item stays selected.
            cmbAnlagenNr.SelectedIndex = -1;
            dtpDatum.Value = DateTime.Now;
            dtpUhrzeitVon.Value = DateTime.Now;
            dtpUhrzeitVon.Enabled = false;  // Standardmäßig grau
            dtpUhrzeitBis.Value = DateTime.Now;
            dtpUhrzeitBis.Enabled = false;  // Standardmäßig grau
            txtWerHatSupportBegonnen.Text = _settingsService.Username;
            txtZusaetzlicheMA.Clear();
            cmbProblemArt.SelectedIndex = -1;
            cmbWerHatAngerufen.SelectedIndex = -1;
            txtProblemBeschreibung.Clear();
            txtUrsache.Clear();
            txtLoesung.Clear();
            cmbAnlageInGarantie.SelectedIndex = -1;
            chkVerrechenbar.Checked = false;
            ApplyHinweisLayout(false);  // kein Hinweis in einem neuen Anrufprotokoll
        }

        /// <summary>Zeigt oder verbirgt den Anlagenhinweis. Reicht der Platz über den Gruppen
        /// für den Hinweistext nicht, werden die Inhalte um den fehlenden Betrag nach unten
        /// geschoben und die Scrollfläche entsprechend vergrößert.</summary>
        private void ApplyHinweisLayout(bool showHinweis)
        {
            // Keeps the gap between the banner and the first group constant. The banner is sized
            // to its wrapped text, and the content is pushed down only when the space above the
            // groups is not enough.
            SuspendLayout();
            // Recovers the first group's unscrolled, unshifted top. AutoScrollPosition.Y is zero
            // or negative, so subtracting it adds the scroll offset back, and the current shift is
            // taken off as well.
            int gruppeTop = groupBoxAnrufInfo.Top - _inhalt.AutoScrollPosition.Y - _hinweisVerschiebung;
            int luft = LesehilfeFenster.Mass(this, 6);

            int extra = 0;
            if (showHinweis)
            {
                // Measures the wrapped note within the banner width less the label padding, using
                // at least 100 px so a very narrow window still gives a usable height.
                var sz = TextRenderer.MeasureText(lblAnlagenHinweis.Text, lblAnlagenHinweis.Font,
                    new Size(Math.Max(100, pnlAnlagenHinweis.ClientSize.Width - lblAnlagenHinweis.Padding.Horizontal), 0),
                    TextFormatFlags.WordBreak);
                // The banner is at least as tall as the free space above the group minus the gap,
                // or taller if the text needs it: text height plus padding plus a scaled 8 px.
                int nutz = Math.Max(gruppeTop - luft, sz.Height + lblAnlagenHinweis.Padding.Vertical + LesehilfeFenster.Mass(this, 8));
                pnlAnlagenHinweis.Height = nutz;
                // Shift needed so the gap stays. At 100 %, with the group top at 45 and a gap of
                // 6: one text line of 20 px gives height max(39, 28) = 39 and shift 0; text of 60
                // px gives 68 and shift 68 + 6 − 45 = 29.
                extra = Math.Max(0, nutz + luft - gruppeTop);
            }
            // Only the change from the current shift is applied, so repeated calls do not add up.
            // When the banner is hidden, extra is 0 and the controls move back by the full current
            // shift.
            int d = extra - _hinweisVerschiebung;
            if (d != 0)
            {
                _inhalt.AutoScroll = false;  // Mono misst die Anker sonst an der Scrollfläche, und die untere Gruppe wüchse bei jedem Hinweis
                // The banner and any docked control keep their place; everything else moves by the
                // difference.
                foreach (Control c in _inhalt.Controls)
                    if (c != pnlAnlagenHinweis && c.Dock == DockStyle.None)
                        c.Top += d;
                _hinweisVerschiebung = extra;
            }
            _hinweisSichtbar = showHinweis;
            pnlAnlagenHinweis.Visible = showHinweis;
            // The scroll area is the scaled design size plus the shift, so the moved-down groups
            // can still be reached by scrolling.
            _inhalt.AutoScrollMinSize = new Size(
                LesehilfeFenster.Mass(this, _designClientSize.Width),
                LesehilfeFenster.Mass(this, _designClientSize.Height) + extra);
            _inhalt.AutoScroll = true;
            ResumeLayout();
        }

        /// <summary>
        /// Begins a call. The entry gets today's date and the current time, the Von picker becomes
        /// editable, and the flags make later edits count as unsaved.
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            _currentEntry.Datum = DateTime.Now.Date;
            _currentEntry.UhrzeitVon = DateTime.Now;

            dtpDatum.Value = _currentEntry.Datum;  // Zeigt immer Tagesdatum nach Start
            // This fires the picker's ValueChanged, but _callInProgress is still false at that
            // point, so VonGeaendert does nothing yet.
            dtpUhrzeitVon.Value = _currentEntry.UhrzeitVon;
            dtpUhrzeitVon.Enabled = true;  // WICHTIG: Nur HIER einmal aktivieren

            _callInProgress = true;
            _hasUnsavedChanges = true;
            btnStart.Enabled = false;
            btnStop.Enabled = true;
            // Save is allowed from now on, even before Stop.
            btnSpeichern.Enabled = true;

            UpdateStatus("Anruf läuft");

            // Floating Timer anzeigen
            ShowFloatingTimer();

            // Focus auf Anlage-Feld für sofortige Eingabe
            cmbAnlagenNr.Focus();
        }

        /// <summary>
        /// Saves the current call. On any failure the form and the entry stay as they are, so the
        /// user can correct the problem and try again.
        /// </summary>
        private void btnSpeichern_Click(object sender, EventArgs e)
        {
            // ValidateEntry also rejects the save when no call has been started.
            if (!ValidateEntry())
                return;

            try
            {
                // Bis setzen wenn noch nicht gesetzt
                if (!_currentEntry.UhrzeitBis.HasValue)
                {
                    // Saving without Stop stamps the end time now. After a Stop, UhrzeitBis
                    // already has a value and is left alone here.
                    _currentEntry.UhrzeitBis = DateTime.Now;
                    dtpUhrzeitBis.Value = _currentEntry.UhrzeitBis.Value;
                    dtpUhrzeitBis.Enabled = true;
                }

                // WICHTIG: Von-Wert aus DateTimePicker holen (kann manuell abgeändert worden sein!)
                _currentEntry.UhrzeitVon = dtpUhrzeitVon.Value;

                // WICHTIG: Bis-Wert aus DateTimePicker holen (kann manuell abgeändert worden sein!)
                _currentEntry.UhrzeitBis = dtpUhrzeitBis.Value;

                // Plausibilität Bis gegen Von prüfen
                // (Über-Mitternacht-Anrufe bleiben möglich, per Rückfrage.)
                if (dtpUhrzeitBis.Value.TimeOfDay < dtpUhrzeitVon.Value.TimeOfDay)
                {
                    // Only the time of day is compared, so 23:50 to 00:10 triggers the question.
                    // Yes saves as it is; any other answer returns without saving and puts the
                    // focus on the end time.
                    if (Meldung.Zeige(
                            $"„Bis“ ({dtpUhrzeitBis.Value:HH:mm}) liegt vor „Von“ ({dtpUhrzeitVon.Value:HH:mm}).\n\n" +
                            "Ging der Anruf über Mitternacht? Ja speichert so. Nein: du korrigierst die Uhrzeit.",
                            "Validierung", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    {
                        dtpUhrzeitBis.Focus();
                        return;
                    }
                }
                // Alle Eingabefelder in Entry übernehmen
                CollectEntryData();

                // Everything after this point assumes the row was written; an exception from the
                // repository skips to the catch with the call still open.
                _csvRepository.SaveCallEntry(_currentEntry);

                // UpdateStatus repaints the strip at once, so "Gespeichert" is visible during the
                // 800 ms pause that follows.
                UpdateStatus("Gespeichert");
                _notifyIcon.ShowBalloonTip(2000, "M-Call", "Eintrag erfolgreich gespeichert.", ToolTipIcon.Info);

                // Cleared before the reset, so InitializeNewEntry starts without any
                // pending-change state.
                _hasUnsavedChanges = false;
                HideFloatingTimer();

                // Kurz warten damit User UI sehen kann
                System.Threading.Thread.Sleep(800);

                // Neuen Eintrag beginnen
                InitializeNewEntry();
            }
            catch (Exception ex)
            {
                // Neither the flags nor the timer are touched, so the call stays open and unsaved.
                Meldung.Zeige($"Fehler beim Speichern:\n{ex.Message}", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                UpdateStatus("Fehler beim Speichern");
            }
        }

        /// <summary>
        /// Mirrors a manual start-time correction into the entry and the floating timer, but only
        /// during a call and only when an entry exists.
        /// </summary>
        private void VonGeaendert()
        {
            if (!_callInProgress || _currentEntry == null)
                return;
            _currentEntry.UhrzeitVon = dtpUhrzeitVon.Value;
            _floatingTimer?.StartzeitSetzen(dtpUhrzeitVon.Value);
        }

        /// <summary>
        /// Checks run in this order: who started the support, whether a call is running, the
        /// system, the description. The first failure shows a warning, focuses the field where
        /// there is one, and returns false.
        /// </summary>
        private bool ValidateEntry()
        {
            if (string.IsNullOrWhiteSpace(txtWerHatSupportBegonnen.Text))
            {
                Meldung.Zeige("Bitte gib an, wer den Support begonnen hat.", "Validierung", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtWerHatSupportBegonnen.Focus();
                return false;
            }

            if (!_callInProgress)
            {
                Meldung.Zeige("Bitte starte erst einen Anruf mit dem 'Start'-Button.", "Validierung", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (string.IsNullOrWhiteSpace(cmbAnlagenNr.Text))
            {
                Meldung.Zeige("Bitte wähle eine Anlage aus.", "Validierung", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                cmbAnlagenNr.Focus();
                return false;
            }

            if (string.IsNullOrWhiteSpace(txtProblemBeschreibung.Text))
            {
                Meldung.Zeige(
                    "Die Problembeschreibung ist leer.\n\n" +
                    "Schreib kurz hinein, worum es im Anruf ging. Ohne Text speichert M-Call den Anruf nicht.",
                    "Validierung", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtProblemBeschreibung.Focus();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies every field into the entry, trimmed. The date comes from the picker's date part,
        /// so a date changed by hand for a late-recorded call is kept.
        /// </summary>
        private void CollectEntryData()
        {
            _currentEntry.AnlagenNr = cmbAnlagenNr.Text.Trim();
            _currentEntry.Datum = dtpDatum.Value.Date;
            _currentEntry.WerHatSupportBegonnen = txtWerHatSupportBegonnen.Text.Trim();
            _currentEntry.ZusaetzlicheMA = txtZusaetzlicheMA.Text.Trim();
            _currentEntry.ProblemArt = cmbProblemArt.Text.Trim();
            _currentEntry.WerHatAngerufen = cmbWerHatAngerufen.Text.Trim();
            _currentEntry.ProblemBeschreibung = SanitizeMultilineText(txtProblemBeschreibung.Text);
            _currentEntry.Ursache = SanitizeMultilineText(txtUrsache.Text);
            _currentEntry.Loesung = SanitizeMultilineText(txtLoesung.Text);
            _currentEntry.AnlageInGarantie = cmbAnlageInGarantie.Text.Trim();
            _currentEntry.Verrechenbar = chkVerrechenbar.Checked;
        }

        /// <summary>Befreit einen mehrzeiligen Textinhalt von Zeilenumbrüchen
        /// (durch Leerzeichen ersetzen) und mehrfachen Leerzeichen.
        /// 
        /// Gilt für ProblemBeschreibung, Ursache, Lösung. Andere
        /// Felder (z. B. ZusätzlicheMA) sind
        /// einzeilige Eingabefelder und brauchen das nicht.</summary>
        private string SanitizeMultilineText(string text)
        {
            // Example: "a\r\n\tb  c " becomes "a  b  c " after the replacements, "a b c " after
            // collapsing, and "a b c" after Trim. Null or empty text gives an empty string.
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            // Zeilenumbrüche und Tabs durch Leerzeichen ersetzen
            var bereinigt = text.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ").Replace("\t", " ");
            // Mehrfache Leerzeichen reduzieren
            while (bereinigt.Contains("  "))
                bereinigt = bereinigt.Replace("  ", " ");
            return bereinigt.Trim();
        }

        /// <summary>
        /// Goes through CreateNewEntry so the unsaved-changes prompt also applies here.
        /// </summary>
        private void btnNeuerEintrag_Click(object sender, EventArgs e)
        {
            CreateNewEntry();
        }

        /// <summary>
        /// Asks only when there are unsaved changes; anything but Yes keeps the current call
        /// untouched.
        /// </summary>
        private void CreateNewEntry()
        {
            if (_hasUnsavedChanges)
            {
                var dr = Meldung.Zeige("Du hast ungespeicherte Änderungen. Möchtest du wirklich einen neuen Eintrag beginnen?", "Ungespeicherte Änderungen", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (dr != DialogResult.Yes)
                    return;
            }

            HideFloatingTimer();
            InitializeNewEntry();
        }

        /// <summary>
        /// Shows the window first, so the possible confirmation appears over it.
        /// </summary>
        private void CreateNewEntryFromTray()
        {
            ShowMainWindow();
            CreateNewEntry();
        }

        private void btnEinstellungen_Click(object sender, EventArgs e)
        {
            ShowSettingsDialog();
        }

        /// <summary>
        /// After OK, the user name is pushed into the field and the current entry, and the button
        /// colours are reapplied. The system-list check runs whether or not the dialog ended with
        /// OK.
        /// </summary>
        private void ShowSettingsDialog()
        {
            using (var dlg = new SettingsForm(_settingsService))
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    txtWerHatSupportBegonnen.Text = _settingsService.Username;
                    if (_currentEntry != null)
                    {
                        _currentEntry.WerHatSupportBegonnen = _settingsService.Username;
                    }
                    ApplyCustomButtonColors();
                }
                // Wurden im Einstellungsdialog Anlagen geändert, Liste und Hinweis neu laden.
                if (dlg.AnlagenGeaendert)
                {
                    LoadAnlagenList();
                    UpdateAnlagenHinweis();
                }
            }
        }

        /// <summary>
        /// Errors from opening the file are shown to the user instead of being thrown.
        /// </summary>
        private void btnCsvOeffnen_Click(object sender, EventArgs e)
        {
            try
            {
                _csvRepository.OpenCsvFile();
            }
            catch (Exception ex)
            {
                Meldung.Zeige($"Fehler beim Öffnen der CSV-Datei:\n{ex.Message}", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Refresh paints the strip synchronously instead of waiting for the message loop, which
        /// matters when the UI thread is blocked right after, as in the save path.
        /// </summary>
        private void UpdateStatus(string message)
        {
            lblStatus.Text = message;
            // Erzwinge Refresh des LabelWidgets - WICHTIG für sofortige Anzeige
            statusStrip1.Refresh();
        }

        private void NotifyIcon_DoubleClick(object sender, EventArgs e)
        {
            ShowMainWindow();
        }

        /// <summary>
        /// Show undoes the tray hide, and Normal undoes the minimized state set on close; Activate
        /// brings the window to the front.
        /// </summary>
        private void ShowMainWindow()
        {
            Show();
            WindowState = FormWindowState.Normal;
            Activate();
        }

        /// <summary>
        /// A user close with minimize-to-tray enabled is cancelled, and the window is minimized and
        /// hidden without any prompt. Every other close asks about unsaved changes and closes the
        /// floating timer only when the close goes ahead.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Wenn X gedrückt → in Tray minimieren statt schließen
            if (e.CloseReason == CloseReason.UserClosing && _settingsService.MinimizeToTrayOnClose)
            {
                e.Cancel = true;
                WindowState = FormWindowState.Minimized;
                this.Hide();
                return;
            }
            else if (_hasUnsavedChanges)
            {
                // Echte Schließung bei Änderungen - Fragen
                var dr = Meldung.Zeige(
                    "Du hast ungespeicherte Änderungen. Möchtest du wirklich beenden?",
                    "Ungespeicherte Änderungen",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question);

                if (dr != DialogResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // Floating Timer schließen bei echter Schließung
            HideFloatingTimer();
        }

        /// <summary>
        /// Exit from the tray menu. After a confirmed Yes the flag is cleared, so the FormClosing
        /// raised by Application.Exit does not ask a second time. That close is not a UserClosing,
        /// so it is not turned into a hide.
        /// </summary>
        private void ExitApplication()
        {
            // Prüfe ungespeicherte Änderungen
            if (_hasUnsavedChanges)
            {
                var dr = Meldung.Zeige(
                    "Du hast ungespeicherte Änderungen. Möchtest du wirklich beenden?",
                    "Ungespeicherte Änderungen",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question);

                if (dr != DialogResult.Yes)
                    return;
                _hasUnsavedChanges = false;
            }

            HideFloatingTimer();
            // The tray icon is hidden before the application exits.
            _notifyIcon.Visible = false;
            Application.Exit();
        }

        /// <summary>Passt das Fenster in die Arbeitsfläche seines Bildschirms ein: Ist es größer,
        /// wird es verkleinert; ragt es rechts oder unten heraus, wird es zurückgeschoben.
        /// Gilt nur im normalen Fensterzustand.</summary>
        private void FitWindowToWorkingArea()
        {
            // Example: with a 1920 × 1040 working area at 0,0 and a 1200 × 1100 window at 100,50,
            // the height shrinks to 1040; since 50 + 1040 > 1040, the top becomes 0, and the left
            // stays at 100.
            if (WindowState != FormWindowState.Normal)
                return;
            Rectangle area = Screen.FromControl(this).WorkingArea;
            int b = Math.Min(Width, area.Width);
            int h = Math.Min(Height, area.Height);
            if (b != Width || h != Height)
                Size = new Size(b, h);
            int links = Left, oben = Top;
            if (links + Width > area.Right) links = area.Right - Width;
            if (oben + Height > area.Bottom) oben = area.Bottom - Height;
            links = Math.Max(links, area.Left);
            oben = Math.Max(oben, area.Top);
            if (links != Left || oben != Top)
            {
                // Manual start position makes the assigned Location take effect instead of
                // centering.
                StartPosition = FormStartPosition.Manual;
                Location = new Point(links, oben);
            }
        }

        /// <summary>
        /// Releases the tray icon and its image along with the container components before the base
        /// class disposes the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _notifyIcon?.Dispose(); _notifyIcon = null;
                _trayIcon?.Dispose(); _trayIcon = null;
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Ignores text set by a list refill. Otherwise it records the typing time for the reload
        /// deferral, marks a change only during a call with non-empty text, and refreshes the note
        /// on every keystroke.
        /// </summary>
        private void cmbAnlagenNr_TextChanged(object sender, EventArgs e)
        {
            if (_anlagenWerdenGeladen)
                return;
            _letzteAnlagenEingabe = DateTime.Now;
            if (_callInProgress && !string.IsNullOrWhiteSpace(cmbAnlagenNr.Text))
                _hasUnsavedChanges = true;
            UpdateAnlagenHinweis();
        }

        /// <summary>
        /// Enter is swallowed so it does not reach the combo box. The note update and the jump to
        /// the next control are posted, so they run after the current key handling has finished.
        /// </summary>
        private void cmbAnlagenNr_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                e.SuppressKeyPress = true;
                e.Handled = true;
                if (!string.IsNullOrWhiteSpace(cmbAnlagenNr.Text))
                    BeginInvoke(new Action(() => { UpdateAnlagenHinweis(); SelectNextControl(cmbAnlagenNr, true, true, true, true); }));
            }
        }

        /// <summary>
        /// Like the text handler, but a change is counted only when a real list item is selected.
        /// </summary>
        private void cmbAnlagenNr_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_anlagenWerdenGeladen)
                return;
            if (_callInProgress && cmbAnlagenNr.SelectedIndex >= 0)
                _hasUnsavedChanges = true;
            UpdateAnlagenHinweis();
        }

        /// <summary>
        /// A reload that waited while the field had focus is posted so it runs after focus has
        /// left; ArbeitetImAnlagenfeld then no longer sees the field as busy.
        /// </summary>
        private void cmbAnlagenNr_Leave(object sender, EventArgs e)
        {
            if (_anlagenNachladenOffen)
                BeginInvoke(new Action(AnlagenNachladen));  // Liste erst nach dem Verlassen des Eingabefelds auffrischen
            UpdateAnlagenHinweis();
        }

        /// <summary>
        /// Looks up the trimmed field text in the loaded list. A match with a note shows "type:
        /// text" in the banner; no match or no note hides it.
        /// </summary>
        private void UpdateAnlagenHinweis()
        {
            string nr = cmbAnlagenNr.Text?.Trim();
            Anlage gefunden = AnlagenRepository.FindeAnlage(_anlagen, nr);
            bool zeige = gefunden != null && gefunden.HatHinweis;
            if (zeige)
                lblAnlagenHinweis.Text = gefunden.HinweisTyp + ": " + gefunden.HinweisText;
            ApplyHinweisLayout(zeige);
        }

        /// <summary>
        /// Changes made before Start are not tracked, because the flag is set only during a call.
        /// </summary>
        private void TextBox_TextChanged(object sender, EventArgs e)
        {
            if (_callInProgress)
            {
                _hasUnsavedChanges = true;
            }
        }

        private void ComboBox_TextChanged(object sender, EventArgs e)
        {
            if (_callInProgress)
            {
                _hasUnsavedChanges = true;
            }
        }

        // ---------- Modern UI helpers ----------
        private void ApplyTheme()
        {
            // Styles the window and adds the parts that InitializeComponent does not create: the
            // gear, the program symbol and name, and the banner icon. It needs _knopfleiste, so it
            // must run after BaueInhaltsflaeche.
            BackColor = Color.FromArgb(245, 249, 252);
            groupBoxAnrufInfo.ForeColor = AppTheme.TextDark;
            groupBoxMitarbeiter.ForeColor = AppTheme.TextDark;
            groupBoxProblem.ForeColor = AppTheme.TextDark;

            // Knöpfe: fette Schrift, Art und Symbol.
            foreach (var k in new[] { btnStart, btnStop, btnSpeichern, btnNeuerEintrag, btnCsvOeffnen })
                k.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            btnStart.Art = Knopfart.Erfolg; btnStart.Symbol = "play";                // Anruf beginnt
            btnStop.Art = Knopfart.Gefahr; btnStop.Symbol = "stop";                  // Stop
            btnSpeichern.Art = Knopfart.Haupt; btnSpeichern.Symbol = "save";         // das Wichtigste
            btnNeuerEintrag.Art = Knopfart.Neben; btnNeuerEintrag.Symbol = "add";
            btnCsvOeffnen.Art = Knopfart.Neben; btnCsvOeffnen.Symbol = "document_table";

            // Einstellungen und Hilfe im Zahnradmenü.
            btnZahnrad = Zahnradmenue.Knopf(new Zahnradoptionen
            {
                Einstellungen = btnEinstellungen_Click,
                HinweisEinstellungen = "Benutzername, Speicherort der CSV-Datei, Anlagenliste, Verhalten beim Schließen, Farben der Knöpfe und Schriftgröße.",
                Hilfe = (s, ev) => OeffneHilfe(),
                HinweisHilfe = "Öffnet die Hilfe mit allen Funktionen im Browser (F1)."
            });
            btnZahnrad.Name = "btnZahnrad";
            btnZahnrad.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            // Places the gear right after the CSV button in tab order within the bar.
            btnZahnrad.TabIndex = btnCsvOeffnen.TabIndex + 1;
            _knopfleiste.Controls.Add(btnZahnrad);
            // Needs the bar's final width, which exists only because BaueInhaltsflaeche already
            // ran.
            LegeZahnrad();
            _tipps.SetToolTip(btnZahnrad, "Einstellungen, Schriftgröße und Hilfe.");

            // Programmsymbol und -name am rechten Rand der Knopfleiste, sofern ein Symbol vorhanden ist.
            Bitmap symbolbild = Programmsymbol.Bild(72);
            // The symbol and name are optional: without an image neither control is created, and
            // LegeProgrammsymbol then returns at once.
            if (symbolbild != null)
            {
                picProgrammsymbol = new PictureBox
                {
                    Name = "picProgrammsymbol",
                    Image = symbolbild,
                    SizeMode = PictureBoxSizeMode.Zoom,
                    Size = new Size(36, 36),
                    BackColor = Color.Transparent,
                    Anchor = AnchorStyles.Top | AnchorStyles.Right
                };
                lblProgrammname = new Label
                {
                    Name = "lblProgrammname",
                    Text = "M-Call",
                    AutoSize = true,
                    Font = new Font("Segoe UI", 12f, FontStyle.Bold),
                    BackColor = Color.Transparent,
                    Anchor = AnchorStyles.Top | AnchorStyles.Right
                };
                _knopfleiste.Controls.Add(picProgrammsymbol);
                _knopfleiste.Controls.Add(lblProgrammname);
                // The bitmap belongs to this form and is released when the form is disposed.
                Disposed += (s, ev) => symbolbild.Dispose();
                string erklaerung = "M-Call, Version " + Anwendung.Programmversion + ".";
                _tipps.SetToolTip(picProgrammsymbol, erklaerung);
                _tipps.SetToolTip(lblProgrammname, erklaerung);
                // The free area starts a scaled 8 px right of the CSV button; Ausdehnen recomputes
                // it later from the widened buttons.
                LegeProgrammsymbol(btnCsvOeffnen.Right + LesehilfeFenster.Mass(this, 8));
            }

            // Warnsymbol links im Hinweisbanner, skaliert mit der Schrift.
            lblAnlagenHinweis.Paint += (s, e) =>
            {
                // The icon is 1.2 times the font height, indented by half a font height and
                // centred vertically. With a font height of 20 in a 46 px label it is 24 px square
                // at x 10, y 11.
                int groesse = (int)(lblAnlagenHinweis.Font.Height * 1.2);
                Symbole.Zeichne(e.Graphics, "warning",
                    new RectangleF(lblAnlagenHinweis.Font.Height / 2f,
                                   (lblAnlagenHinweis.Height - groesse) / 2f, groesse, groesse),
                    lblAnlagenHinweis.ForeColor);
            };

            // Knöpfe beim Anzeigen und bei jeder Änderung der Schriftgröße auf gemeinsame Breite bringen.
            Shown += (s, e) => Ausdehnen();
            // Skips hidden windows; the Shown handler covers the first layout.
            EventHandler neuAusdehnen = (s, e) => { if (Visible) Ausdehnen(); };
            Lesehilfe.Geaendert += neuAusdehnen;
            FormClosed += (s, e) => Lesehilfe.Geaendert -= neuAusdehnen;

            // Fußzeile
            statusStrip1.BackColor = AppTheme.BackgroundVeryLightBlue;
            lblStatus.ForeColor = AppTheme.TextDark;
            lnkHomepage.LinkColor = AppTheme.ButtonPrimary;
            lnkHomepage.ActiveLinkColor = AppTheme.PrimaryBlueDark;
            lnkLoesungsanfrage.LinkColor = AppTheme.ButtonPrimary;
            lnkLoesungsanfrage.ActiveLinkColor = AppTheme.PrimaryBlueDark;
            lblSeparator.ForeColor = Color.FromArgb(189, 189, 189);
        }

        /// <summary>Bringt alle Knöpfe auf die gemeinsame größte nötige Breite, reiht sie
        /// nebeneinander auf und legt Zahnrad und Programmsymbol neu.</summary>
        private void Ausdehnen()
        {
            // Example: with Start at left 18, a common width of 180 and a gap of 8, the buttons
            // start at 18, 206, 394, 582 and 770, and 958 is passed on as the free boundary.
            ModernButton[] knoepfe = { btnStart, btnStop, btnSpeichern, btnNeuerEintrag, btnCsvOeffnen };
            int abstand = LesehilfeFenster.Mass(this, 8);
            // Each button keeps at least its current width, so a smaller font size never shrinks
            // the row.
            int breite = knoepfe.Max(k => Math.Max(k.Width, Knopfstil.NoetigeBreite(k, true)));
            int links = btnStart.Left;
            foreach (ModernButton k in knoepfe)
            {
                k.Width = breite;
                k.Left = links;
                links += breite + abstand;
            }
            LegeZahnrad();
            LegeProgrammsymbol(links);
        }

        /// <summary>Legt Programmsymbol und -name links vom Zahnrad, mittig zu den Knöpfen.
        /// <paramref name="frei"/> ist die linke Grenze rechts der Knöpfe; reicht der Platz
        /// nicht, entfällt zuerst der Name, dann das Symbol.</summary>
        private void LegeProgrammsymbol(int frei)
        {
            // Example at 100 %: gear left 1100, so the right limit is 1080; a 70 px name sits at
            // 1010 and the symbol at 1080 − 70 − 8 − 36 = 966. With a free boundary of 1000 the
            // name is hidden and the symbol moves to 1100 − 20 − 36 = 1044, which still fits.
            if (picProgrammsymbol == null) return;
            int groesse = LesehilfeFenster.Mass(this, 36);
            int abstandSymbol = LesehilfeFenster.Mass(this, 8);
            int abstandZahnrad = LesehilfeFenster.Mass(this, 20);
            int mitte = btnStart.Top + btnStart.Height / 2;
            int rechts = btnZahnrad.Left - abstandZahnrad;
            lblProgrammname.Location = new Point(rechts - lblProgrammname.Width,
                mitte - lblProgrammname.Height / 2);
            int links = rechts - lblProgrammname.Width - abstandSymbol - groesse;
            // The name is hidden as soon as name and symbol together would cross into the button
            // row.
            lblProgrammname.Visible = links >= frei;
            if (!lblProgrammname.Visible)
                links = btnZahnrad.Left - abstandZahnrad - groesse;
            picProgrammsymbol.SetBounds(links, mitte - groesse / 2, groesse, groesse);
            picProgrammsymbol.Visible = links >= frei;
        }

        /// <summary>
        /// Tab order goes through the inputs top to bottom, then save and new entry. TabIndex
        /// counts within each parent, and controls not listed keep their values from
        /// InitializeComponent.
        /// </summary>
        private void SetupTabOrder()
        {
            // TabIndex nach Position im Formular setzen
            int tab = 0;
            cmbAnlagenNr.TabIndex = tab++;
            txtWerHatSupportBegonnen.TabIndex = tab++;
            txtZusaetzlicheMA.TabIndex = tab++;
            cmbProblemArt.TabIndex = tab++;
            cmbWerHatAngerufen.TabIndex = tab++;
            txtProblemBeschreibung.TabIndex = tab++;
            txtUrsache.TabIndex = tab++;
            txtLoesung.TabIndex = tab++;
            cmbAnlageInGarantie.TabIndex = tab++;
            btnSpeichern.TabIndex = tab++;
            btnNeuerEintrag.TabIndex = tab++;
        }

        /// <summary>
        /// Loads the list synchronously and clears any pending reload. On a read error the list is
        /// empty and manual entry still works.
        /// </summary>
        private void LoadAnlagenList()
        {
            _anlagenNachladenOffen = false;
            List<Anlage> neu;
            try
            {
                _anlagenBeobachter?.Bekannt();
                neu = _anlagenRepository.LadeAnlagen();
            }
            catch (Exception ex)
            {
                neu = new List<Anlage>();
                Meldung.Zeige(
                    "Die Anlagenliste konnte nicht geladen werden.\n\n" + ex.Message +
                    "\n\nDu kannst die Anlage vorerst von Hand eintragen und den Dateipfad in den Einstellungen prüfen.",
                    "Anlagenliste", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            ZeigeAnlagen(neu, false);
        }

        /// <summary>Zeigt die Anlagen in der Auswahl. Bleibt die Namensliste gleich, wird die
        /// Auswahl nicht neu befüllt; sonst bleiben Eingabe, Cursor und Markierung erhalten.</summary>
        private void ZeigeAnlagen(List<Anlage> anlagen, bool nachgeladen)
        {
            // The items are rebuilt only when the count or the names in order differ (ordinal
            // comparison); otherwise just _anlagen is replaced, and text and caret stay untouched.
            string vorher = cmbAnlagenNr.Text;
            _anlagen = anlagen;
            if (cmbAnlagenNr.Items.Count != _anlagen.Count || !_anlagen.Select(a => a.Name).SequenceEqual(cmbAnlagenNr.Items.Cast<object>().Select(o => o.ToString()), StringComparer.Ordinal))
            {
                int cursor = cmbAnlagenNr.SelectionStart;
                int auswahl = cmbAnlagenNr.SelectionLength;
                bool fokus = cmbAnlagenNr.Focused;
                // The guard is released in finally, so an exception during the refill cannot leave
                // the text events muted.
                _anlagenWerdenGeladen = true;
                try
                {
                    cmbAnlagenNr.BeginUpdate();
                    cmbAnlagenNr.Items.Clear();
                    foreach (var a in _anlagen)
                        cmbAnlagenNr.Items.Add(a.Name);
                    cmbAnlagenNr.EndUpdate();
                    // The typed text is put back after the refill, and the caret is clamped to it.
                    // Example: text "AB12" with caret 2 and selection 5 becomes Select(2, 2).
                    if (!string.IsNullOrEmpty(vorher))
                        cmbAnlagenNr.Text = vorher;
                    if (fokus)
                        cmbAnlagenNr.Select(Math.Min(cursor, cmbAnlagenNr.Text.Length),
                            Math.Min(auswahl, Math.Max(0, cmbAnlagenNr.Text.Length - cursor)));
                }
                finally { _anlagenWerdenGeladen = false; }
            }
            // After a background reload, or whenever text is present, the note is re-evaluated,
            // since the matching system may have gained or lost its note.
            if (nachgeladen || !string.IsNullOrEmpty(vorher))
                UpdateAnlagenHinweis();
        }

        /// <summary>
        /// Reloads are triggered by the watcher's event, and a check runs each time the window is
        /// activated. The 3 s one-shot timer retries postponed reloads.
        /// </summary>
        private void BeobachteAnlagendatei()
        {
            _anlagenBeobachter = new AnlagenBeobachter(_anlagenRepository, this);
            _anlagenBeobachter.Geaendert += (s, e) => AnlagenNachladen();
            Activated += (s, e) => _anlagenBeobachter.Pruefe();
            _anlagenSpaeter = new Timer { Interval = 3000 };
            _anlagenSpaeter.Tick += (s, e) =>
            {
                _anlagenSpaeter.Stop();
                if (_anlagenNachladenOffen)
                    AnlagenNachladen();
            };
            // The watcher and the timer live only as long as the window.
            FormClosed += (s, e) =>
            {
                _anlagenBeobachter.Dispose();
                _anlagenSpaeter.Dispose();
            };
        }

        /// <summary>Arbeitet der Benutzer am Anlagenfeld? Das gilt, wenn die Liste aufgeklappt ist
        /// oder im fokussierten Feld des aktiven Fensters vor weniger als fünf Sekunden getippt wurde.</summary>
        private bool ArbeitetImAnlagenfeld()
        {
            // An open drop-down always counts as busy. Otherwise typing less than five seconds ago
            // counts, but only in the focused field of the active window.
            if (cmbAnlagenNr.DroppedDown)
                return true;
            return Form.ActiveForm == this && cmbAnlagenNr.Focused && (DateTime.Now - _letzteAnlagenEingabe).TotalSeconds < 5;
        }

        /// <summary>
        /// Postpones a reload while the user works in the field, using the flag and the 3 s timer.
        /// Otherwise the file is read on the thread pool, and the continuation returns to the UI
        /// thread through the context captured here.
        /// </summary>
        private void AnlagenNachladen()
        {
            if (ArbeitetImAnlagenfeld())
            {
                _anlagenNachladenOffen = true;
                _anlagenSpaeter.Start();
                return;
            }
            _anlagenNachladenOffen = false;
            Task.Run(() => _anlagenRepository.LadeAnlagen()).ContinueWith(aufgabe =>
            {
                // The window may have closed while the load was running.
                if (IsDisposed)
                    return;
                // A failed or cancelled load leaves the list as it was and only tells the watcher.
                if (aufgabe.Status != TaskStatus.RanToCompletion)
                {
                    _anlagenBeobachter.Vergessen();
                    return;
                }
                // The user may have started typing during the load; the result is then dropped and
                // the reload waits again.
                if (ArbeitetImAnlagenfeld())
                {
                    _anlagenNachladenOffen = true;
                    _anlagenSpaeter.Start();
                    return;
                }
                ZeigeAnlagen(aufgabe.Result, true);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Colours are read as HTML notation. A value FromHtml rejects, or an empty value, resets
        /// the button to its default colour.
        /// </summary>
        private void ApplyCustomButtonColors()
        {
            var startFarbe = _settingsService.StartButtonColor;
            var stopFarbe = _settingsService.StopButtonColor;
            if (!string.IsNullOrEmpty(startFarbe))
            {
                try { btnStart.CustomBackColor = System.Drawing.ColorTranslator.FromHtml(startFarbe); }
                catch { btnStart.CustomBackColor = null; }
            }
            else
            {
                btnStart.CustomBackColor = null;
            }
            if (!string.IsNullOrEmpty(stopFarbe))
            {
                try { btnStop.CustomBackColor = System.Drawing.ColorTranslator.FromHtml(stopFarbe); }
                catch { btnStop.CustomBackColor = null; }
            }
            else
            {
                btnStop.CustomBackColor = null;
            }
        }

        /// <summary>
        /// Weighted brightness from 0 to 1. White gives 1.0 and dark text; (33, 150, 243) gives
        /// (9.867 + 88.05 + 27.702) / 255 ≈ 0.49 and white text.
        /// </summary>
        private Color GetContrastColor(Color backgroundColor)
        {
            double luminance = (0.299 * backgroundColor.R + 0.587 * backgroundColor.G + 0.114 * backgroundColor.B) / 255;
            return luminance > 0.5 ? AppTheme.TextDark : Color.White;
        }

        /// <summary>
        /// Opens the timer only once per call, and only when a call with a start time is running.
        /// </summary>
        private void ShowFloatingTimer()
        {
            if (_floatingTimer != null || !_callInProgress || _currentEntry?.UhrzeitVon == null)
                return;

            _floatingTimer = new FloatingTimerForm(
                _currentEntry.UhrzeitVon,
                OnFloatingTimerStopRequested,
                OnFloatingTimerClicked,
                _settingsService);

            // Position: Ganz am Rand unten rechts (als Standard) oder letzte Position
            if (_settingsService.FloatingTimerX <= 0 || _settingsService.FloatingTimerY <= 0)
            {
                var screenBounds = Screen.PrimaryScreen.WorkingArea;
                _floatingTimer.StartPosition = FormStartPosition.Manual;
                _floatingTimer.Location = new Point(
                    screenBounds.Right - _floatingTimer.Width - 10,
                    screenBounds.Bottom - _floatingTimer.Height - 10
                );
            }

            _floatingTimer.Show();
        }

        /// <summary>
        /// ForceClose and then Dispose, with the field set to null, so the next Start creates a
        /// fresh timer; calling it when no timer exists does nothing.
        /// </summary>
        private void HideFloatingTimer()
        {
            if (_floatingTimer != null)
            {
                _floatingTimer.ForceClose();
                _floatingTimer.Dispose();
                _floatingTimer = null;
            }
        }

        /// <summary>
        /// Same effect as Stop, and it also brings the main window forward. Outside a call it only
        /// closes the timer and shows the window.
        /// </summary>
        private void OnFloatingTimerStopRequested()
        {
            if (_callInProgress)
            {
                // Takes the start time from the picker, because it may have been corrected by
                // hand.
                _currentEntry.UhrzeitVon = dtpUhrzeitVon.Value;
                _currentEntry.UhrzeitBis = DateTime.Now;
                dtpUhrzeitBis.Value = _currentEntry.UhrzeitBis.Value;
                dtpUhrzeitBis.Enabled = true;
                btnStop.Enabled = false;
                UpdateStatus("Timer gestoppt - bitte speichern");
            }
            HideFloatingTimer();
            ShowMainWindow();
        }

        private void OnFloatingTimerClicked()
        {
            ShowMainWindow();
        }

        /// <summary>
        /// Ends timing but keeps the call open, so Speichern still works. Because UhrzeitBis now
        /// has a value, the save does not stamp the end time again.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            if (_callInProgress)
            {
                _currentEntry.UhrzeitVon = dtpUhrzeitVon.Value;
                _currentEntry.UhrzeitBis = DateTime.Now;
                dtpUhrzeitBis.Value = _currentEntry.UhrzeitBis.Value;
                dtpUhrzeitBis.Enabled = true;
                HideFloatingTimer();
                btnStop.Enabled = false;
                UpdateStatus("Timer gestoppt - bitte speichern");
            }
        }

        /// <summary>
        /// A failure to open the browser is ignored without a message.
        /// </summary>
        private void lnkHomepage_Click(object sender, EventArgs e)
        {
            try { Process.Start(new ProcessStartInfo { FileName = "https://www.herstellerseite.example", UseShellExecute = true }); }
            catch { }
        }

        private void lnkLoesungsanfrage_Click(object sender, EventArgs e)
        {
            try { Process.Start(new ProcessStartInfo { FileName = "https://herstellerseite.example/loesungsanfrage/", UseShellExecute = true }); }
            catch { }
        }

        /// <summary>
        /// Modal info dialog, disposed as soon as it closes.
        /// </summary>
        private void lnkInfo_Click(object sender, EventArgs e)
        {
            using (var dlg = new InfoForm())
            {
                dlg.ShowDialog(this);
            }
        }
    }
}
