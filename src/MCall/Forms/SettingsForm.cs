/*
 * Shows a modal settings dialog. The constructor fills the controls from the SettingsService and
 * edits happen only in the controls and in private fields. The service is written back in
 * btnSave_Click, after the user name and CSV path have been checked. One exception is
 * btnVerwalteAnlagen_Click, which writes the Anlagen file path to the service at once. A font-size
 * selector is added to the first group at runtime and pushes the lower controls down.
 * AnlagenGeaendert tells the caller whether the Anlagen file was switched or saved through the
 * management dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using M_Tools;
using MCall.Models;
using MCall.Services;
using MCall.UI;

namespace MCall.Forms
{
    /// <summary>
    /// Formular für Einstellungen
    /// </summary>
    public partial class SettingsForm : Form
    {
        /// <summary>
        /// Shared with the AnlagenRepository built in the constructor. It is read in LoadSettings
        /// and written in btnSave_Click and btnVerwalteAnlagen_Click.
        /// </summary>
        private readonly SettingsService _settingsService;
        /// <summary>
        /// Built from the same service. It supplies the initial Anlagen path, counts the entries
        /// for the info label and is handed to AnlagenVerwaltungForm.
        /// </summary>
        private readonly AnlagenRepository _anlagenRepository;
        /// <summary>
        /// The colour shown in pnlStartButtonColor. It is persisted only while _startColorCustom is
        /// true.
        /// </summary>
        private Color _startButtonColor;
        private Color _stopButtonColor;
        /// <summary>
        /// True nur, wenn der Benutzer eine eigene Farbe gewählt hat.
        /// Bei False wird beim Speichern ein leerer Eintrag geschrieben,
        /// und das Hauptfenster bestimmt die Farbe des Knopfs selbst.
        /// </summary>
        private bool _startColorCustom;
        /// <summary>
        /// Same rule as _startColorCustom, for the Stop button: set by the picker or a successful
        /// parse, cleared by reset or a bad stored value.
        /// </summary>
        private bool _stopColorCustom;
        /// <summary>
        /// Created in BaueSchriftgroesse. Its items are added in the order of Lesehilfe.Stufen, so
        /// SelectedIndex is also an index into Stufen when saving.
        /// </summary>
        private ComboBox _cmbSchrift;

        /// <summary>
        /// Zeigt, ob die Anlagenliste im Formular verändert wurde und gespeichert werden muss
        /// </summary>
        public bool AnlagenGeaendert { get; private set; } = false;

        /// <summary>
        /// Order matters here: controls must exist before any property is set, and
        /// _anlagenRepository must be assigned before LoadSettings reads its path.
        /// </summary>
        public SettingsForm(SettingsService settingsService)
        {
            // Every later line touches designer controls, which are null until this runs.
            InitializeComponent();
            Programmsymbol.Setzen(this); // aus M_Tools: Symbol der Anwendung je Fenster
            btnSave.IsPrimary = true;
            btnSave.Symbol = "save";
            btnCancel.Symbol = "dismiss";

            // Durchsuchen-Knöpfe mit Symbol.
            btnBrowseCsvFile.Symbol = "folder_open";
            btnBrowseAnlagenFile.Symbol = "folder_open";
            btnVerwalteAnlagen.Symbol = "apps_list";

            // Farbwahl und Zurücksetzen zeigen nur ihr Symbol; der Name
            // für Bildschirmleser steht in AccessibleName.
            btnPickStartColor.Symbol = "color";
            btnPickStopColor.Symbol = "color";
            btnResetStartColor.Symbol = "arrow_undo";
            btnResetStopColor.Symbol = "arrow_undo";
            // Clearing Text leaves only the symbol visible, while AccessibleName keeps a spoken
            // name for each of the four buttons.
            foreach (var eintrag in new (ModernButton Knopf, string Name)[]
            {
                (btnPickStartColor, "Farbe Start"),
                (btnResetStartColor, "Farbe Start zurücksetzen"),
                (btnPickStopColor, "Farbe Stop"),
                (btnResetStopColor, "Farbe Stop zurücksetzen")
            })
            {
                eintrag.Knopf.Text = "";
                eintrag.Knopf.AccessibleName = eintrag.Name;
            }
            // Knöpfe nach dem Anzeigen und bei jeder Änderung der
            // Schriftgröße neu reihen.
            Shown += (s, e) => KnoepfeAusrichten();
            // The lambda is kept in a variable so the same delegate instance can be removed on
            // FormClosed. A new lambda there would not match. The Visible check skips re-arranging
            // while the form is hidden.
            EventHandler neuAusrichten = (s, e) => { if (Visible) KnoepfeAusrichten(); };
            Lesehilfe.Geaendert += neuAusrichten;
            FormClosed += (s, e) => Lesehilfe.Geaendert -= neuAusrichten;
            // Makes Esc raise btnCancel's Click, so cancelling by keyboard takes the same path as
            // the button.
            CancelButton = btnCancel;

            M_Tools.LesehilfeFenster.Anmelden(this);

            // Beim Laden und bei jeder Änderung der Schriftgröße die
            // Beschriftungen über den Feldern neu legen.
            EventHandler beschriftungenLegen = (s, e) => Beschriftungen.UeberFelder(this);
            // Held in a variable for the same reason as neuAusrichten: the FormClosed handler must
            // remove exactly this delegate.
            Load += beschriftungenLegen;
            Lesehilfe.Geaendert += beschriftungenLegen;
            FormClosed += (s, e) => Lesehilfe.Geaendert -= beschriftungenLegen;
            _settingsService = settingsService;
            // Created only after _settingsService is set, so both share one service instance.
            _anlagenRepository = new AnlagenRepository(settingsService);

            // BaueSchriftgroesse adds tooltips to _tipps; this works because field initializers
            // run before the constructor body.
            BaueSchriftgroesse();
            ApplyTheme();
            LoadSettings();
            SetzeTooltips();
            // _tipps is not placed in the components container, so it is disposed here when the
            // form's Disposed event fires.
            Disposed += (s, e) => _tipps.Dispose();
        }
        /// <summary>
        /// Baut die Auswahl der Schriftgröße unten in die Gruppe Einstellungen.
        /// Sie gilt für alle Fenster.
        /// </summary>
        private void BaueSchriftgroesse()
        {
            // Maße skalieren mit der Schrift.
            float faktor = CurrentAutoScaleDimensions.Height / 13f;
            // The designer layout is based on a 13-pixel font height. At height 13 the factor is 1
            // and s(48) is 48; at height 16 the factor is about 1.231, s(48) rounds to 59 and
            // s(100) to 123.
            Func<int, int> s = wert => (int)Math.Round(wert * faktor);

            int nach = s(48);
            foreach (Control c in new Control[] { lblCsvFile, txtCsvFilePath, btnBrowseCsvFile })
                c.Top += nach;
            // The group, everything below it and the client area all grow by the same amount, so
            // the spacing between sections stays as designed.
            groupBox1.Height += nach;
            foreach (Control c in new Control[] { groupBoxButtonColors, groupBoxAnlagen, btnSave, btnCancel })
                c.Top += nach;
            ClientSize = new Size(ClientSize.Width, ClientSize.Height + nach);

            var lbl = new Label
            {
                AutoSize = true,
                Text = "Schriftgröße:",
                Location = new Point(lblCsvFile.Left, lblCsvFile.Top - nach)
            };
            _cmbSchrift = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Location = new Point(txtCsvFilePath.Left, txtCsvFilePath.Top - nach),
                Width = s(100)
            };
            // Items look like "115 %"; their position, not their text, is used at save time.
            foreach (var prozent in Lesehilfe.Stufen)
                _cmbSchrift.Items.Add(prozent + " %");
            // Selection compares strings. If Lesehilfe.Prozent is not one of the Stufen, nothing
            // is selected, SelectedIndex stays -1 and btnSave_Click leaves the font size
            // unchanged.
            _cmbSchrift.SelectedItem = Lesehilfe.Prozent + " %";
            groupBox1.Controls.Add(lbl);
            groupBox1.Controls.Add(_cmbSchrift);
            // The label and the combo box get the same text, so hovering either one explains the
            // setting.
            _tipps.SetToolTip(lbl, "Stellt Schrift, Felder und Knöpfe in allen Fenstern auf 80, 90, 100, 115, 130 oder 150 Prozent. Gilt nach Speichern sofort, auch für offene Fenster. Schneller geht es überall mit Strg+Plus und Strg+Minus oder Strg+Mausrad, Strg+0 stellt auf 100 Prozent zurück.");
            _tipps.SetToolTip(_cmbSchrift, "Stellt Schrift, Felder und Knöpfe in allen Fenstern auf 80, 90, 100, 115, 130 oder 150 Prozent. Gilt nach Speichern sofort, auch für offene Fenster. Schneller geht es überall mit Strg+Plus und Strg+Minus oder Strg+Mausrad, Strg+0 stellt auf 100 Prozent zurück.");
        }

        // Ein Tipp an jedem Steuerelement, 20 Sekunden Anzeigezeit.
        private readonly ToolTip _tipps = new ToolTip { AutoPopDelay = 20000, InitialDelay = 500, ReshowDelay = 200 };
        /// <summary>
        /// Sets hover texts only and changes no state. It shares _tipps, and with it the 20-second
        /// display time, with the font-size tips.
        /// </summary>
        private void SetzeTooltips()
        {
            _tipps.SetToolTip(groupBox1, "Wer du bist, wie sich M-Call beim Schließen und Starten verhält und wo die Anrufe gespeichert werden.");
            _tipps.SetToolTip(lblUsername, "Dein Name in den Anrufprotokollen.");
            _tipps.SetToolTip(txtUsername, "Steht bei jedem neuen Anruf vorbelegt unter \"Wer hat den Support begonnen\". Pflichtfeld.");
            _tipps.SetToolTip(chkMinimizeToTray, "Das Kreuz oben rechts versteckt M-Call nur im Infobereich neben der Uhr. Beenden dann über das Symbol dort.");
            _tipps.SetToolTip(chkRememberPosition, "Mit Haken merkt sich M-Call beim Schließen Lage und Größe des Hauptfensters und ob es maximiert war. Beim nächsten Start öffnet es sich genau so.\nOhne Haken öffnet sich M-Call mittig in der Standardgröße.\nIst der Bildschirm von damals nicht mehr angeschlossen, öffnet es sich ebenfalls mittig.\n\nVon Anfang an eingeschaltet.\nNimmst du den Haken heraus, bleibt er auch nach Updates draußen.");
            _tipps.SetToolTip(chkAutostart, "M-Call startet bei der Windows-Anmeldung von selbst.");
            _tipps.SetToolTip(lblCsvFile, "Datei, in die jeder gespeicherte Anruf als Zeile geschrieben wird.");
            _tipps.SetToolTip(txtCsvFilePath, "Pfad der CSV-Datei. Gibt es sie noch nicht, legt M-Call sie beim ersten Speichern an.");
            _tipps.SetToolTip(btnBrowseCsvFile, "CSV-Datei auswählen oder einen neuen Dateinamen vergeben.");
            // Anlagen
            _tipps.SetToolTip(groupBoxAnlagen, "Die Liste der Anlagen zur Auswahl im Hauptfenster, samt Hinweisen je Anlage.");
            _tipps.SetToolTip(lblAnlagenFile, "Datei mit der Anlagenliste.");
            _tipps.SetToolTip(txtAnlagenFilePath, "Pfad der verschlüsselten Anlagendatei. Mehrere Arbeitsplätze können dieselbe Datei im Netzwerk nutzen.");
            _tipps.SetToolTip(btnBrowseAnlagenFile, "Anlagendatei auswählen oder einen neuen Dateinamen vergeben.");
            _tipps.SetToolTip(btnVerwalteAnlagen, "Anlagen anlegen, ändern, entfernen, importieren und exportieren.");
            _tipps.SetToolTip(lblAnlagenInfo, "Wie viele Anlagen die eingestellte Datei enthält.");
            // Button-Farben
            _tipps.SetToolTip(groupBoxButtonColors, "Eigene Farben für Start und Stop im Hauptfenster, damit man sie auf einen Blick findet.");
            _tipps.SetToolTip(lblStartButtonColor, "Farbe des Start-Knopfs.");
            _tipps.SetToolTip(pnlStartButtonColor, "Vorschau der Farbe des Start-Knopfs.");
            _tipps.SetToolTip(btnPickStartColor, "Farbe für den Start-Knopf wählen.");
            _tipps.SetToolTip(btnResetStartColor, "Start-Knopf wieder in der Standardfarbe.");
            _tipps.SetToolTip(lblStopButtonColor, "Farbe des Stop-Knopfs.");
            _tipps.SetToolTip(pnlStopButtonColor, "Vorschau der Farbe des Stop-Knopfs.");
            _tipps.SetToolTip(btnPickStopColor, "Farbe für den Stop-Knopf wählen.");
            _tipps.SetToolTip(btnResetStopColor, "Stop-Knopf wieder in der Standardfarbe.");
            _tipps.SetToolTip(btnSave, "Übernimmt alle Einstellungen und schließt das Fenster.");
            _tipps.SetToolTip(btnCancel, "Schließt ohne zu speichern. Änderungen an der Anlagenliste bleiben, die speichert die Anlagenverwaltung selbst.");
        }

        /// <summary>
        /// Copies the service values into the controls. Nothing is written back here, including the
        /// fallback CSV path below.
        /// </summary>
        private void LoadSettings()
        {
            txtUsername.Text = _settingsService.Username;
            chkMinimizeToTray.Checked = _settingsService.MinimizeToTrayOnClose;
            chkRememberPosition.Checked = _settingsService.RememberWindowPosition;
            chkAutostart.Checked = _settingsService.AutostartMitWindows;
            string csvPath = _settingsService.CsvFilePath;
            if (string.IsNullOrWhiteSpace(csvPath))
            {
                // With BaseDirectory C:\Apps\MCall\ the field shows
                // C:\Apps\MCall\Data\MCall_Log.csv. That path reaches the service only when the
                // user saves.
                string appDirectory = AppDomain.CurrentDomain.BaseDirectory;
                csvPath = Path.Combine(appDirectory, "Data", "MCall_Log.csv");
            }
            txtCsvFilePath.Text = csvPath;

            // Anlagen werden in einer zentralen, verschlüsselten Datei
            // gepflegt. Das Feld ist bewusst schreibgeschützt.
            txtAnlagenFilePath.Text = _anlagenRepository.AnlagenDateiPfad;
            AktualisiereAnlagenInfo();

            // Start-Farbe laden. Ist keine eigene Farbe hinterlegt oder ist
            // sie ungültig, zeigt die Vorschau AppTheme.ButtonPrimary.
            var startButtonColorString = _settingsService.StartButtonColor;
            // ColorTranslator.FromHtml accepts forms such as "#0078D7" and throws on text it
            // cannot read. A stored value that fails to parse leaves the flag false, so saving
            // replaces it with an empty entry.
            if (!string.IsNullOrEmpty(startButtonColorString))
            {
                try
                {
                    _startButtonColor = ColorTranslator.FromHtml(startButtonColorString);
                    _startColorCustom = true;
                }
                catch
                {
                    _startButtonColor = AppTheme.ButtonPrimary;
                    _startColorCustom = false;
                }
            }
            else
            {
                _startButtonColor = AppTheme.ButtonPrimary;
                _startColorCustom = false;
            }
            // The preview always matches the field, whether the colour was parsed or is the
            // default.
            pnlStartButtonColor.BackColor = _startButtonColor;

            // Stop-Farbe laden. Ist keine eigene Farbe hinterlegt oder ist
            // sie ungültig, zeigt die Vorschau AppTheme.ButtonPrimary.
            var stopButtonColorString = _settingsService.StopButtonColor;
            // Same three cases as for Start: parsed value, default for an unreadable value,
            // default for an empty value.
            if (!string.IsNullOrEmpty(stopButtonColorString))
            {
                try
                {
                    _stopButtonColor = ColorTranslator.FromHtml(stopButtonColorString);
                    _stopColorCustom = true;
                }
                catch
                {
                    _stopButtonColor = AppTheme.ButtonPrimary;
                    _stopColorCustom = false;
                }
            }
            else
            {
                _stopButtonColor = AppTheme.ButtonPrimary;
                _stopColorCustom = false;
            }
            pnlStopButtonColor.BackColor = _stopButtonColor;
        }

        /// <summary>
        /// CheckFileExists is false so a new file name can be typed, while CheckPathExists still
        /// requires an existing folder. The choice goes only into the text box until Save.
        /// </summary>
        private void btnBrowseCsvFile_Click(object? sender, EventArgs e)
        {
            using var ofd = new OpenFileDialog
            {
                Filter = "CSV Dateien (*.csv)|*.csv|Alle Dateien (*.*)|*.*",
                DefaultExt = "csv",
                Title = "CSV Datei auswählen oder neuen Dateinamen eingeben",
                CheckFileExists = false,
                CheckPathExists = true,
                FileName = "MCall_Log.csv"
            };

            // Ordner des aktuellen Pfads übernehmen, falls er existiert
            var currentPath = txtCsvFilePath.Text;
            if (!string.IsNullOrWhiteSpace(currentPath))
            {
                try
                {
                    // Path.GetDirectoryName can throw on malformed paths; the empty catch leaves
                    // the dialog defaults in place.
                    var dir = Path.GetDirectoryName(currentPath);
                    // The current folder and name are offered only if the folder exists. Otherwise
                    // the dialog keeps its default name MCall_Log.csv.
                    if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
                    {
                        ofd.InitialDirectory = dir;
                        // Setze auch den Dateinamen auf den aktuellen Wert
                        ofd.FileName = Path.GetFileName(currentPath);
                    }
                }
                catch
                {
                    // Ignoriere Fehler bei ungültigen Pfaden
                }
            }

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                txtCsvFilePath.Text = ofd.FileName;
            }
        }

        /// <summary>
        /// Zeigt unter dem Anlagenpfad, ob die Datei vorhanden ist und wie
        /// viele Anlagen sie enthält.
        /// </summary>
        private void AktualisiereAnlagenInfo()
        {
            // Three outcomes: orange if the path is empty or the file is missing, grey with the
            // entry count after a successful load, and red with the exception text if loading
            // throws. For a file with 12 entries the label reads "12 Anlagen in der Datei.".
            try
            {
                // The path is trimmed the same way it is before being written to the service, so
                // the check tests the path that would be stored.
                var pfad = txtAnlagenFilePath.Text.Trim();
                if (string.IsNullOrEmpty(pfad) || !File.Exists(pfad))
                {
                    lblAnlagenInfo.ForeColor = AppTheme.WarningOrange;
                    lblAnlagenInfo.Text = "Noch keine Datei vorhanden. Leg die Anlagen über \"Anlagen verwalten\" an.";
                    return;
                }

                var anlagen = _anlagenRepository.LadeAnlagenAusDatei(pfad);
                lblAnlagenInfo.ForeColor = AppTheme.TextGray;
                lblAnlagenInfo.Text = $"{anlagen.Count} Anlagen in der Datei.";
            }
            catch (Exception ex)
            {
                lblAnlagenInfo.ForeColor = AppTheme.ErrorRed;
                lblAnlagenInfo.Text = "Datei nicht lesbar: " + ex.Message;
            }
        }

        /// <summary>
        /// Same pattern as the CSV browse dialog, with .dat as the default extension and name.
        /// </summary>
        private void btnBrowseAnlagenFile_Click(object? sender, EventArgs e)
        {
            using var ofd = new OpenFileDialog
            {
                Title = "Anlagendatei auswählen oder neuen Dateinamen eingeben",
                Filter = "Anlagendatei (*.dat)|*.dat|CSV-Datei (*.csv)|*.csv|Alle Dateien (*.*)|*.*",
                DefaultExt = "dat",
                CheckFileExists = false,
                CheckPathExists = true,
                FileName = "anlagen.dat"
            };

            var aktuellerPfad = txtAnlagenFilePath.Text;
            if (!string.IsNullOrWhiteSpace(aktuellerPfad))
            {
                try
                {
                    var ordner = Path.GetDirectoryName(aktuellerPfad);
                    if (!string.IsNullOrEmpty(ordner) && Directory.Exists(ordner))
                    {
                        ofd.InitialDirectory = ordner;
                        // The current file name is only preset if its folder still exists.
                        ofd.FileName = Path.GetFileName(aktuellerPfad);
                    }
                }
                catch
                {
                    // Ignoriere Fehler bei ungültigen Pfaden
                }
            }

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                txtAnlagenFilePath.Text = ofd.FileName;
                // Set on OK even if the same file was chosen again. The new path reaches the
                // service only through Save or the management button.
                AnlagenGeaendert = true;
                AktualisiereAnlagenInfo();
            }
        }

        /// <summary>
        /// Opens the Anlagen management dialog modally on the repository shared with this form,
        /// then refreshes the count.
        /// </summary>
        private void btnVerwalteAnlagen_Click(object? sender, EventArgs e)
        {
            // Der im Formular eingestellte Dateipfad gilt auch ohne gespeichert
            // zu haben sofort für die Verwaltung.
            _settingsService.AnlagenFilePath = txtAnlagenFilePath.Text.Trim();

            // The using block disposes the dialog right after ShowDialog returns and
            // WurdeGespeichert has been read.
            using (var verwaltung = new AnlagenVerwaltungForm(_anlagenRepository))
            {
                verwaltung.ShowDialog(this);
                if (verwaltung.WurdeGespeichert)
                {
                    AnlagenGeaendert = true;
                }
            }
            // Runs whether or not the dialog saved, so the label reflects the file as it is now.
            AktualisiereAnlagenInfo();
        }

        /// <summary>
        /// Checks run in order, user name first. On the first failure a message is shown, focus is
        /// set and nothing is written to the service.
        /// </summary>
        private void btnSave_Click(object? sender, EventArgs e)
        {
            // Validierung: Benutzername ist Pflichtfeld
            if (string.IsNullOrWhiteSpace(txtUsername.Text))
            {
                Meldung.Zeige(
                    "Bitte gib einen Benutzernamen ein.",
                    "Hinweis",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                txtUsername.Focus();
                return;
            }

            // Validierung: CSV-Pfad muss gesetzt sein
            if (string.IsNullOrWhiteSpace(txtCsvFilePath.Text))
            {
                Meldung.Zeige(
                    "Bitte wähle einen Pfad für die CSV-Datei.",
                    "Hinweis",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                // Focus goes to the browse button because txtCsvFilePath is read-only in the
                // designer layout.
                btnBrowseCsvFile.Focus();
                return;
            }

            // Text values are trimmed, so " Anna " is stored as "Anna".
            _settingsService.Username = txtUsername.Text.Trim();
            _settingsService.MinimizeToTrayOnClose = chkMinimizeToTray.Checked;
            _settingsService.RememberWindowPosition = chkRememberPosition.Checked;
            _settingsService.AutostartMitWindows = chkAutostart.Checked;
            _settingsService.CsvFilePath = txtCsvFilePath.Text.Trim();
            _settingsService.AnlagenFilePath = txtAnlagenFilePath.Text.Trim();

            // Button-Farben: Nur speichern, wenn der Benutzer wirklich eine
            // Farbe gewählt hat. Sonst bleibt der Eintrag leer.
            _settingsService.StartButtonColor = _startColorCustom
                ? ColorTranslator.ToHtml(_startButtonColor)
                : string.Empty;

            // ToHtml writes a plain RGB colour of 0,120,215 as "#0078D7", which LoadSettings reads
            // back with FromHtml.
            _settingsService.StopButtonColor = _stopColorCustom
                ? ColorTranslator.ToHtml(_stopButtonColor)
                : string.Empty;

            // Schriftgröße: gilt für alle Fenster, nicht nur für dieses.
            if (_cmbSchrift.SelectedIndex >= 0)
            {
                // Possible only because _cmbSchrift's items were added in Stufen order.
                // Lesehilfe.Setze then applies the size for all windows.
                _settingsService.Schriftgroesse = Lesehilfe.Stufen[_cmbSchrift.SelectedIndex];
                Lesehilfe.Setze(_settingsService.Schriftgroesse);
            }

            // Setting DialogResult before Close lets the caller of ShowDialog see OK and know the
            // service was updated.
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Nothing from the controls is copied to the service. Only the path written by
        /// btnVerwalteAnlagen_Click remains.
        /// </summary>
        private void btnCancel_Click(object? sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// The dialog opens on the current colour, and FullOpen shows the custom-colour part. If
        /// the dialog is cancelled, the colour and the flag stay as they were.
        /// </summary>
        private void btnPickStartColor_Click(object? sender, EventArgs e)
        {
            using var dlg = new ColorDialog();
            dlg.Color = _startButtonColor;
            dlg.FullOpen = true;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                _startButtonColor = dlg.Color;
                _startColorCustom = true;
                pnlStartButtonColor.BackColor = _startButtonColor;
            }
        }

        /// <summary>
        /// The preview now shows AppTheme.ButtonPrimary, the same default LoadSettings uses.
        /// </summary>
        private void btnResetStartColor_Click(object? sender, EventArgs e)
        {
            // Zurück auf die Standardfarbe, ohne eigene Wahl: Beim
            // Speichern bleibt der Eintrag leer.
            _startButtonColor = AppTheme.ButtonPrimary;
            _startColorCustom = false;
            pnlStartButtonColor.BackColor = _startButtonColor;
        }

        /// <summary>
        /// Mirror of btnPickStartColor_Click for the Stop fields.
        /// </summary>
        private void btnPickStopColor_Click(object? sender, EventArgs e)
        {
            using var dlg = new ColorDialog();
            dlg.Color = _stopButtonColor;
            dlg.FullOpen = true;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                _stopButtonColor = dlg.Color;
                _stopColorCustom = true;
                pnlStopButtonColor.BackColor = _stopButtonColor;
            }
        }

        /// <summary>
        /// Mirror of btnResetStartColor_Click: the preview shows the default and saving writes an
        /// empty entry.
        /// </summary>
        private void btnResetStopColor_Click(object? sender, EventArgs e)
        {
            // Zurück auf die Standardfarbe, ohne eigene Wahl: Beim
            // Speichern bleibt der Eintrag leer.
            _stopButtonColor = AppTheme.ButtonPrimary;
            _stopColorCustom = false;
            pnlStopButtonColor.BackColor = _stopButtonColor;
        }

        /// <summary>
        /// Sets a fixed background colour and marks btnSave as the only primary button among those
        /// listed here.
        /// </summary>
        private void ApplyTheme()
        {
            // Hintergrund des Formulars
            BackColor = Color.FromArgb(245, 249, 252);

            // Buttons anwenden mit direkten IsPrimary-Flags
            btnSave.IsPrimary = true;
            btnCancel.IsPrimary = false;
            btnBrowseCsvFile.IsPrimary = false;
            btnPickStartColor.IsPrimary = false;
            btnResetStartColor.IsPrimary = false;
            btnPickStopColor.IsPrimary = false;
            btnResetStopColor.IsPrimary = false;
        }

        /// <summary>
        /// base.Dispose raises the Disposed event, which runs the handler from the constructor that
        /// disposes _tipps.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Positions and sizes are base values for a 6×13 font. AutoScaleMode.Font scales them, and
        /// BaueSchriftgroesse divides by 13 to match this base.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblUsername = new Label();
            this.txtUsername = new TextBox();
            this.chkMinimizeToTray = new CheckBox();
            this.chkRememberPosition = new CheckBox();
            this.chkAutostart = new CheckBox();
            this.btnSave = new ModernButton();
            this.btnCancel = new ModernButton();
            this.groupBox1 = new GroupBox();
            this.lblCsvFile = new Label();
            this.txtCsvFilePath = new TextBox();
            this.btnBrowseCsvFile = new ModernButton();
            this.groupBoxAnlagen = new GroupBox();
            this.lblAnlagenFile = new Label();
            this.txtAnlagenFilePath = new TextBox();
            this.btnBrowseAnlagenFile = new ModernButton();
            this.btnVerwalteAnlagen = new ModernButton();
            this.lblAnlagenInfo = new Label();
            this.groupBoxButtonColors = new GroupBox();
            this.lblStartButtonColor = new Label();
            this.pnlStartButtonColor = new Panel();
            this.btnPickStartColor = new ModernButton();
            this.btnResetStartColor = new ModernButton();
            this.lblStopButtonColor = new Label();
            this.pnlStopButtonColor = new Panel();
            this.btnPickStopColor = new ModernButton();
            this.btnResetStopColor = new ModernButton();
            this.groupBox1.SuspendLayout();
            this.groupBoxButtonColors.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblUsername
            // 
            this.lblUsername.AutoSize = true;
            this.lblUsername.Location = new Point(15, 28);
            this.lblUsername.Name = "lblUsername";
            this.lblUsername.Size = new Size(78, 13);
            this.lblUsername.TabIndex = 0;
            this.lblUsername.Text = "Benutzername:";
            // 
            // txtUsername
            // 
            this.txtUsername.Location = new Point(18, 44);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new Size(320, 20);
            this.txtUsername.TabIndex = 1;
            // 
            // chkMinimizeToTray
            // 
            this.chkMinimizeToTray.AutoSize = true;
            this.chkMinimizeToTray.Location = new Point(18, 85);
            this.chkMinimizeToTray.Name = "chkMinimizeToTray";
            this.chkMinimizeToTray.Size = new Size(234, 17);
            this.chkMinimizeToTray.TabIndex = 2;
            this.chkMinimizeToTray.Text = "Beim Schließen in den System-Tray minimieren";
            this.chkMinimizeToTray.UseVisualStyleBackColor = true;
            // 
            // chkRememberPosition
            // 
            this.chkRememberPosition.AutoSize = true;
            this.chkRememberPosition.Location = new Point(18, 108);
            this.chkRememberPosition.Name = "chkRememberPosition";
            this.chkRememberPosition.Size = new Size(156, 17);
            this.chkRememberPosition.TabIndex = 3;
            this.chkRememberPosition.Text = "Fensterposition beibehalten";
            this.chkRememberPosition.UseVisualStyleBackColor = true;
            // 
            // chkAutostart
            // 
            this.chkAutostart.AutoSize = true;
            this.chkAutostart.Location = new Point(18, 131);
            this.chkAutostart.Name = "chkAutostart";
            this.chkAutostart.Size = new Size(198, 17);
            this.chkAutostart.TabIndex = 10;
            this.chkAutostart.Text = "Mit Windows automatisch starten";
            this.chkAutostart.UseVisualStyleBackColor = true;
            // 
            // lblCsvFile
            // 
            this.lblCsvFile.AutoSize = true;
            this.lblCsvFile.Location = new Point(15, 158);
            this.lblCsvFile.Name = "lblCsvFile";
            this.lblCsvFile.Size = new Size(60, 13);
            this.lblCsvFile.TabIndex = 4;
            this.lblCsvFile.Text = "CSV Datei:";
            // 
            // txtCsvFilePath
            // 
            this.txtCsvFilePath.Location = new Point(18, 174);
            this.txtCsvFilePath.Name = "txtCsvFilePath";
            this.txtCsvFilePath.ReadOnly = true;
            this.txtCsvFilePath.Size = new Size(176, 20);
            this.txtCsvFilePath.TabIndex = 5;
            // 
            // btnBrowseCsvFile
            // 
            this.btnBrowseCsvFile.Location = new Point(200, 172);
            this.btnBrowseCsvFile.Name = "btnBrowseCsvFile";
            this.btnBrowseCsvFile.Size = new Size(138, 23);
            this.btnBrowseCsvFile.TabIndex = 6;
            this.btnBrowseCsvFile.Text = "Durchsuchen...";
            this.btnBrowseCsvFile.UseVisualStyleBackColor = true;
            this.btnBrowseCsvFile.Click += btnBrowseCsvFile_Click;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lblUsername);
            this.groupBox1.Controls.Add(this.txtUsername);
            this.groupBox1.Controls.Add(this.chkMinimizeToTray);
            this.groupBox1.Controls.Add(this.chkRememberPosition);
            this.groupBox1.Controls.Add(this.chkAutostart);
            this.groupBox1.Controls.Add(this.lblCsvFile);
            this.groupBox1.Controls.Add(this.txtCsvFilePath);
            this.groupBox1.Controls.Add(this.btnBrowseCsvFile);
            this.groupBox1.Location = new Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(346, 220);
            this.groupBox1.TabIndex = 9;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Einstellungen";
            // 
            // groupBoxButtonColors
            // 
            this.groupBoxButtonColors.Controls.Add(this.lblStartButtonColor);
            this.groupBoxButtonColors.Controls.Add(this.pnlStartButtonColor);
            this.groupBoxButtonColors.Controls.Add(this.btnPickStartColor);
            this.groupBoxButtonColors.Controls.Add(this.btnResetStartColor);
            this.groupBoxButtonColors.Controls.Add(this.lblStopButtonColor);
            this.groupBoxButtonColors.Controls.Add(this.pnlStopButtonColor);
            this.groupBoxButtonColors.Controls.Add(this.btnPickStopColor);
            this.groupBoxButtonColors.Controls.Add(this.btnResetStopColor);
            this.groupBoxButtonColors.Location = new Point(12, 238);
            this.groupBoxButtonColors.Name = "groupBoxButtonColors";
            this.groupBoxButtonColors.Size = new Size(346, 100);
            this.groupBoxButtonColors.TabIndex = 11;
            this.groupBoxButtonColors.TabStop = false;
            this.groupBoxButtonColors.Text = "Button-Farben";
            // 
            // lblStartButtonColor
            // 
            this.lblStartButtonColor.AutoSize = true;
            this.lblStartButtonColor.Location = new Point(15, 28);
            this.lblStartButtonColor.Name = "lblStartButtonColor";
            this.lblStartButtonColor.Size = new Size(71, 13);
            this.lblStartButtonColor.TabIndex = 0;
            this.lblStartButtonColor.Text = "Start-Button:";
            // 
            // pnlStartButtonColor
            // 
            this.pnlStartButtonColor.BorderStyle = BorderStyle.FixedSingle;
            this.pnlStartButtonColor.Location = new Point(18, 44);
            this.pnlStartButtonColor.Name = "pnlStartButtonColor";
            this.pnlStartButtonColor.Size = new Size(80, 23);
            this.pnlStartButtonColor.TabIndex = 1;
            // 
            // btnPickStartColor
            // 
            this.btnPickStartColor.Location = new Point(104, 44);
            this.btnPickStartColor.Name = "btnPickStartColor";
            this.btnPickStartColor.Size = new Size(55, 23);
            this.btnPickStartColor.TabIndex = 2;
            this.btnPickStartColor.Text = "Farbe...";
            this.btnPickStartColor.UseVisualStyleBackColor = true;
            this.btnPickStartColor.Click += btnPickStartColor_Click;
            // 
            // btnResetStartColor
            // 
            this.btnResetStartColor.Location = new Point(104, 69);
            this.btnResetStartColor.Name = "btnResetStartColor";
            this.btnResetStartColor.Size = new Size(55, 23);
            this.btnResetStartColor.TabIndex = 3;
            this.btnResetStartColor.Text = "Reset";
            this.btnResetStartColor.UseVisualStyleBackColor = true;
            this.btnResetStartColor.Click += btnResetStartColor_Click;
            // 
            // lblStopButtonColor
            // 
            this.lblStopButtonColor.AutoSize = true;
            this.lblStopButtonColor.Location = new Point(185, 28);
            this.lblStopButtonColor.Name = "lblStopButtonColor";
            this.lblStopButtonColor.Size = new Size(70, 13);
            this.lblStopButtonColor.TabIndex = 4;
            this.lblStopButtonColor.Text = "Stop-Button:";
            // 
            // pnlStopButtonColor
            // 
            this.pnlStopButtonColor.BorderStyle = BorderStyle.FixedSingle;
            this.pnlStopButtonColor.Location = new Point(188, 44);
            this.pnlStopButtonColor.Name = "pnlStopButtonColor";
            this.pnlStopButtonColor.Size = new Size(80, 23);
            this.pnlStopButtonColor.TabIndex = 5;
            // 
            // btnPickStopColor
            // 
            this.btnPickStopColor.Location = new Point(274, 44);
            this.btnPickStopColor.Name = "btnPickStopColor";
            this.btnPickStopColor.Size = new Size(55, 23);
            this.btnPickStopColor.TabIndex = 6;
            this.btnPickStopColor.Text = "Farbe...";
            this.btnPickStopColor.UseVisualStyleBackColor = true;
            this.btnPickStopColor.Click += btnPickStopColor_Click;
            // 
            // btnResetStopColor
            // 
            this.btnResetStopColor.Location = new Point(274, 69);
            this.btnResetStopColor.Name = "btnResetStopColor";
            this.btnResetStopColor.Size = new Size(55, 23);
            this.btnResetStopColor.TabIndex = 7;
            this.btnResetStopColor.Text = "Reset";
            this.btnResetStopColor.UseVisualStyleBackColor = true;
            this.btnResetStopColor.Click += btnResetStopColor_Click;
            // 
            // btnSave
            // 
            this.btnSave.Location = new Point(182, 476);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(85, 28);
            this.btnSave.TabIndex = 7;
            this.btnSave.Text = "Speichern";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += btnSave_Click;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new Point(273, 476);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(85, 28);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "Abbrechen";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += btnCancel_Click;
            // 
            // groupBoxAnlagen
            // 
            this.groupBoxAnlagen.Controls.Add(this.lblAnlagenFile);
            this.groupBoxAnlagen.Controls.Add(this.txtAnlagenFilePath);
            this.groupBoxAnlagen.Controls.Add(this.btnBrowseAnlagenFile);
            this.groupBoxAnlagen.Controls.Add(this.btnVerwalteAnlagen);
            this.groupBoxAnlagen.Controls.Add(this.lblAnlagenInfo);
            this.groupBoxAnlagen.Location = new Point(12, 344);
            this.groupBoxAnlagen.Name = "groupBoxAnlagen";
            this.groupBoxAnlagen.Size = new Size(346, 122);
            this.groupBoxAnlagen.TabIndex = 12;
            this.groupBoxAnlagen.TabStop = false;
            this.groupBoxAnlagen.Text = "Anlagenliste";
            // 
            // lblAnlagenFile
            // 
            this.lblAnlagenFile.AutoSize = true;
            this.lblAnlagenFile.Location = new Point(15, 24);
            this.lblAnlagenFile.Name = "lblAnlagenFile";
            this.lblAnlagenFile.Size = new Size(80, 13);
            this.lblAnlagenFile.TabIndex = 0;
            this.lblAnlagenFile.Text = "Anlagendatei:";
            // 
            // txtAnlagenFilePath
            // 
            this.txtAnlagenFilePath.Location = new Point(18, 40);
            this.txtAnlagenFilePath.Name = "txtAnlagenFilePath";
            this.txtAnlagenFilePath.ReadOnly = true;
            this.txtAnlagenFilePath.Size = new Size(176, 20);
            this.txtAnlagenFilePath.TabIndex = 1;
            // 
            // btnBrowseAnlagenFile
            // 
            this.btnBrowseAnlagenFile.Location = new Point(200, 38);
            this.btnBrowseAnlagenFile.Name = "btnBrowseAnlagenFile";
            this.btnBrowseAnlagenFile.Size = new Size(138, 23);
            this.btnBrowseAnlagenFile.TabIndex = 2;
            this.btnBrowseAnlagenFile.Text = "Durchsuchen...";
            this.btnBrowseAnlagenFile.UseVisualStyleBackColor = true;
            this.btnBrowseAnlagenFile.Click += btnBrowseAnlagenFile_Click;
            // 
            // btnVerwalteAnlagen
            // 
            this.btnVerwalteAnlagen.Location = new Point(18, 66);
            this.btnVerwalteAnlagen.Name = "btnVerwalteAnlagen";
            this.btnVerwalteAnlagen.Size = new Size(162, 26);
            this.btnVerwalteAnlagen.TabIndex = 3;
            this.btnVerwalteAnlagen.Text = "Anlagen verwalten...";
            this.btnVerwalteAnlagen.UseVisualStyleBackColor = true;
            this.btnVerwalteAnlagen.Click += btnVerwalteAnlagen_Click;
            // 
            // lblAnlagenInfo
            // 
            this.lblAnlagenInfo.Location = new Point(186, 66);
            this.lblAnlagenInfo.Name = "lblAnlagenInfo";
            this.lblAnlagenInfo.Size = new Size(152, 46);
            this.lblAnlagenInfo.TabIndex = 4;
            this.lblAnlagenInfo.Text = "";
            // 
            // SettingsForm
            // 
            this.AcceptButton = this.btnSave;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(370, 518);
            this.Controls.Add(this.groupBoxAnlagen);
            this.Controls.Add(this.groupBoxButtonColors);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Einstellungen";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBoxButtonColors.ResumeLayout(false);
            this.groupBoxButtonColors.PerformLayout();
            this.groupBoxAnlagen.ResumeLayout(false);
            this.groupBoxAnlagen.PerformLayout();
            this.ResumeLayout(false);
        }
        /// <summary>
        /// Reiht Speichern und Abbrechen rechts, mit einem Abstand, der
        /// mit der Schriftgröße wächst.
        /// </summary>
        private void KnoepfeAusrichten()
        {
            // Only Save and Cancel are arranged. The 6 is the base gap passed to
            // LesehilfeFenster.Mass, which according to the summary grows with the font size.
            M_Tools.Knopfstil.ReiheRechts(M_Tools.LesehilfeFenster.Mass(this, 6), new ButtonBase[] { btnSave, btnCancel });
        }

        /// <summary>
        /// These two are declared outside the designer region, but, like the others, they are
        /// assigned in InitializeComponent.
        /// </summary>
        private MCall.UI.ModernButton btnSave;
        private MCall.UI.ModernButton btnCancel;

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer? components = null;
        private Label lblUsername = null!;
        private TextBox txtUsername = null!;
        private CheckBox chkMinimizeToTray = null!;
        private CheckBox chkRememberPosition = null!;
        private CheckBox chkAutostart = null!;
        private Label lblCsvFile = null!;
        /// <summary>
        /// Read-only in the layout, so the CSV path changes only through LoadSettings or the browse
        /// dialog.
        /// </summary>
        private TextBox txtCsvFilePath = null!;
        private MCall.UI.ModernButton btnBrowseCsvFile = null!;
        private GroupBox groupBox1 = null!;
        private GroupBox groupBoxButtonColors = null!;
        private Label lblStartButtonColor = null!;
        private Panel pnlStartButtonColor = null!;
        private MCall.UI.ModernButton btnPickStartColor = null!;
        private MCall.UI.ModernButton btnResetStartColor = null!;
        private Label lblStopButtonColor = null!;
        private Panel pnlStopButtonColor = null!;
        private MCall.UI.ModernButton btnPickStopColor = null!;
        private MCall.UI.ModernButton btnResetStopColor = null!;
        private GroupBox groupBoxAnlagen = null!;
        private Label lblAnlagenFile = null!;
        /// <summary>
        /// Read-only as well; it is filled from the repository in LoadSettings and changed only by
        /// btnBrowseAnlagenFile_Click.
        /// </summary>
        private TextBox txtAnlagenFilePath = null!;
        private MCall.UI.ModernButton btnBrowseAnlagenFile = null!;
        private MCall.UI.ModernButton btnVerwalteAnlagen = null!;
        private Label lblAnlagenInfo = null!;
        #endregion
    }
}
