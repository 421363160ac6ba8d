/*
 * Shows an editable list of Anlage entries and writes it to a shared file only when the user
 * saves. _anlagen is the working list shown in lstAnlagen, and _basis is the state last read from
 * or written to the file. Saving passes both lists to SpeichereAbgeglichen, which merges in what
 * other workstations saved in the meantime and hands real conflicts to FrageBeiKonflikt. When the
 * AnlagenBeobachter raises Geaendert, Nachladen reloads the list in the background, but only while
 * nothing is unsaved and no owned dialog is open. Each edit calls MarkiereAenderung and then
 * AktualisiereListe, which rebuilds the rows, the counter, the empty-list label and the button
 * states.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using MCall.Models;
using MCall.Services;
using MCall.UI;
using M_Tools;

namespace MCall.Forms
{
    /// <summary>
    /// Verwaltung der Anlagenliste. Gespeichert wird in einer Anlagendatei, die
    /// mehrere Arbeitsplätze gemeinsam benutzen.
    /// </summary>
    public class AnlagenVerwaltungForm : Form
    {
        /// <summary>
        /// Working list that the user edits and that the rows display. Sort, import and reload
        /// replace it with a new List, so never hold on to this reference across those calls.
        /// </summary>
        private List<Anlage> _anlagen = new List<Anlage>();
        /// <summary>
        /// Copy of the file state from the last load, reload or save. Saving passes it to
        /// SpeichereAbgeglichen as the common base for the merge, so it must only be replaced after
        /// the file itself has been read or written.
        /// </summary>
        private List<Anlage> _basis = new List<Anlage>();
        private readonly AnlagenRepository _anlagenRepository;
        /// <summary>
        /// Created in the constructor after the repository check. Its Geaendert event drives
        /// Nachladen, Activated calls Pruefe, and it is disposed on FormClosed.
        /// </summary>
        private AnlagenBeobachter _beobachter;
        /// <summary>
        /// Set only by MarkiereAenderung and cleared only after a successful save. While it is
        /// true, Nachladen does nothing, Speichern is enabled and closing the form asks first.
        /// </summary>
        private bool _hatAenderungen;
        /// <summary>
        /// AutoPopDelay is in milliseconds, so the long help texts stay visible for 20 seconds.
        /// </summary>
        private readonly ToolTip _tipps = new ToolTip { AutoPopDelay = 20000, InitialDelay = 500, ReshowDelay = 200 };

        /// <summary>
        /// Becomes true after the first successful save and is never reset, so a caller can tell
        /// after the dialog closes whether the file was written at least once.
        /// </summary>
        public bool WurdeGespeichert { get; private set; }

        public AnlagenVerwaltungForm(AnlagenRepository anlagenRepository)
        {
            // A null repository is rejected before any control is built.
            _anlagenRepository = anlagenRepository ?? throw new ArgumentNullException(nameof(anlagenRepository));
            InitializeComponent();
            // Symbols are assigned after InitializeComponent because the buttons only exist from
            // that point on.
            Programmsymbol.Setzen(this);
            btnNeu.Symbol = "add";
            btnBearbeiten.Symbol = "edit";
            btnLoeschen.Symbol = "delete";
            btnImportieren.Symbol = "arrow_import";
            btnExportieren.Symbol = "arrow_export";
            btnSpeichern.Symbol = "save";
            btnSchliessen.Symbol = "dismiss";
            // The button layout depends on the final client size and scaling, so it is first
            // computed when the form is shown.
            Shown += (s, e) => OrdneSchaltflaechen();

            EventHandler neuOrdnen = (s, e) =>
            {
                // Changes to the reading aid can arrive before the form is shown; the Shown
                // handler covers that case.
                if (Visible) OrdneSchaltflaechen();
            };
            Lesehilfe.Geaendert += neuOrdnen;
            // Lesehilfe.Geaendert is static and would keep a delegate to this form reachable, so
            // the handler is removed on closing.
            FormClosed += (s, e) => Lesehilfe.Geaendert -= neuOrdnen;
            // Esc goes through btnSchliessen and therefore through OnFormClosing, which asks about
            // unsaved changes.
            CancelButton = btnSchliessen;
            // lblLeer is excluded from the colour scheme; LegeLeerhinweis copies font and colours
            // from the list instead.
            Farbschema.Ausnehmen(lblLeer);
            LesehilfeFenster.Anmelden(this);

            SetzeTooltips();
            Disposed += (s, e) => _tipps.Dispose();
            BaueListenmenue();

            _beobachter = new AnlagenBeobachter(_anlagenRepository, this);
            // Subscribed before the first load so that a change reported later goes straight to
            // Nachladen.
            _beobachter.Geaendert += (s, e) => Nachladen();
            Activated += (s, e) => _beobachter.Pruefe();
            FormClosed += (s, e) => _beobachter.Dispose();

            // Runs after _beobachter exists, so the Bekannt call in LadeAnlagen reaches the
            // watcher on the first load as well.
            LadeAnlagen();

            Shown += (s, e) => LegeLeerhinweis();
            EventHandler neuLegen = (s, e) => LegeLeerhinweis();
            Lesehilfe.Geaendert += neuLegen;
            Farbschema.Geaendert += neuLegen;
            // Both handlers hang on static events and are removed together when the form closes.
            FormClosed += (s, e) => { Lesehilfe.Geaendert -= neuLegen; Farbschema.Geaendert -= neuLegen; };
        }

        private void BaueListenmenue()
        {
            var menue = new ContextMenuStrip();
            // The menu items call the same handlers as the buttons, so the checks and
            // confirmations are identical.
            var neu = new ToolStripMenuItem("Neu…", null, (s, e) => btnNeu_Click(s, e))
            { ToolTipText = "Neue Anlage mit Bezeichnung und optionalem Hinweis anlegen." };
            var bearbeiten = new ToolStripMenuItem("Bearbeiten…", null, (s, e) => btnBearbeiten_Click(s, e))
            { ToolTipText = "Markierte Anlage ändern. Geht auch mit Doppelklick." };
            var entfernen = new ToolStripMenuItem("Entfernen", null, (s, e) => btnLoeschen_Click(s, e))
            { ToolTipText = "Markierte Anlage aus der Liste nehmen. Geht auch mit der Entf-Taste." };
            menue.Items.AddRange(new ToolStripItem[] { neu, bearbeiten, entfernen });
            // Enabled is copied from the buttons each time the menu opens, because it depends on
            // the current selection.
            menue.Opening += (s, e) =>
            {
                bearbeiten.Enabled = btnBearbeiten.Enabled;
                entfernen.Enabled = btnLoeschen.Enabled;
            };
            lstAnlagen.ContextMenuStrip = menue;
            // The empty-list label covers the list, so it gets the same menu; otherwise a right
            // click on it would show nothing.
            lblLeer.ContextMenuStrip = menue;
            Disposed += (s, e) => menue.Dispose();

            // A right click normally leaves the selection unchanged; selecting the row under the
            // cursor first makes Bearbeiten and Entfernen act on that row. A right click on empty
            // space keeps the previous selection.
            lstAnlagen.MouseDown += (s, e) =>
            {
                if (e.Button != MouseButtons.Right) return;
                var zeile = lstAnlagen.GetItemAt(e.X, e.Y);
                if (zeile != null)
                {
                    lstAnlagen.SelectedItems.Clear();
                    zeile.Selected = true;
                    zeile.Focused = true;
                }
            };
            lstAnlagen.KeyDown += (s, e) =>
            {
                // Checks btnLoeschen.Enabled so Delete does nothing without a selection, the same
                // as the button.
                if (e.KeyCode == Keys.Delete && btnLoeschen.Enabled)
                {
                    e.Handled = true;
                    btnLoeschen_Click(s, e);
                }
            };
        }

        private void SetzeTooltips()
        {
            _tipps.SetToolTip(lblSuche, "Liste nach Anlage oder Hinweistext eingrenzen.");
            _tipps.SetToolTip(txtSuche, "Zeigt nur Anlagen, deren Name oder Hinweistext den Suchbegriff enthält.");
            _tipps.SetToolTip(lblLeer, "Steht nur da, solange in der Liste nichts zu sehen ist. Mit Neu legst du eine einzelne Anlage an, mit Importieren holst du eine ganze Liste aus einer Datei.");
            lstAnlagen.ShowItemToolTips = true;
            // The last column stretches with the list, so its width is recalculated whenever the
            // visible area changes size.
            lstAnlagen.ClientSizeChanged += (s, e) => FuelleLetzteSpalte();
            _tipps.SetToolTip(lblAnzahl, "Wie viele Anlagen die Liste enthält, bei einer Suche wie viele davon passen.");
            _tipps.SetToolTip(lblDatei, "Datei, in die gespeichert wird. Liegt sie im Netzwerk, siehst du hier, was andere Arbeitsplätze speichern, solange du selbst nichts geändert hast.");
            _tipps.SetToolTip(lblUngespeichert, "Es gibt Änderungen, die noch nicht in der Datei stehen.");
            _tipps.SetToolTip(btnNeu, "Neue Anlage mit Bezeichnung und optionalem Hinweis anlegen.");
            _tipps.SetToolTip(btnBearbeiten, "Markierte Anlage ändern.");
            _tipps.SetToolTip(btnLoeschen, "Markierte Anlage aus der Liste nehmen. Gespeicherte Anrufprotokolle bleiben unberührt.");
            _tipps.SetToolTip(btnImportieren, "Anlagen aus einer Anlagendatei oder einer CSV-Datei mit den Spalten Anlage;HinweisTyp;HinweisText übernehmen, als Ersatz oder zusätzlich.");
            _tipps.SetToolTip(btnExportieren, "Liste als verschlüsselte Anlagendatei oder als CSV für Excel speichern. Die CSV ist für jeden lesbar.");
            _tipps.SetToolTip(btnSpeichern, "Schreibt die Liste verschlüsselt in die Anlagendatei. Hat inzwischen ein anderer Arbeitsplatz gespeichert, kommen seine Änderungen dazu, statt überschrieben zu werden.");
            _tipps.SetToolTip(btnSchliessen, "Schließt das Fenster. Bei ungespeicherten Änderungen wird vorher gefragt.");
        }

        #region Laden und Anzeigen

        private void LadeAnlagen()
        {
            // On failure _anlagen becomes an empty list while _basis keeps its previous value. The
            // error is logged to the error log and shown with its path.
            try
            {
                // Bekannt is called before the read, here and after each successful save, each
                // time right before the form takes over the file's content.
                _beobachter?.Bekannt();
                _anlagen = _anlagenRepository.LadeAnlagen();
                _basis = AnlagenAbgleich.Kopie(_anlagen);
            }
            catch (Exception ex)
            {
                _anlagen = new List<Anlage>();
                Fehlerprotokoll.Schreibe("Anlagen laden", _anlagenRepository.AnlagenDateiPfad, ex);
                Meldung.Zeige(
                    "Die Anlagenliste konnte nicht geladen werden.\n\n" + ex.Message +
                    "\n\nEinzelheiten stehen in " + Fehlerprotokoll.Pfad + ".",
                    "Anlagenverwaltung", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // Runs on success and on failure, so the list, the counter and the file line always
            // match _anlagen.
            AktualisiereListe();
            AktualisiereDateiInfo();
        }

        /// <summary>
        /// Lädt die Liste neu, nachdem ein anderer Arbeitsplatz die Anlagendatei geändert hat.
        /// Bei ungespeicherten Änderungen oder einem offenen Dialog bleibt die Liste, wie sie ist.
        /// </summary>
        private void Nachladen()
        {
            // Skips the read entirely while local edits exist, so they are never replaced by
            // another workstation's version.
            if (_hatAenderungen) return;
            // The file is read on a worker thread. The continuation runs on the UI context
            // captured here, so controls may be touched in it; this requires the call to come from
            // the UI thread.
            Task.Run(() => _anlagenRepository.LadeAnlagen()).ContinueWith(aufgabe =>
            {
                // The form may have been closed while the file was being read.
                if (IsDisposed) return;
                // On a failed or cancelled read, or while an owned dialog such as the edit form or
                // a message is open, Vergessen is called on the watcher and the list stays as it
                // is.
                if (aufgabe.Status != TaskStatus.RanToCompletion) { _beobachter.Vergessen(); return; }
                // Checked again because the user may have made an edit while the file was being
                // read.
                if (_hatAenderungen) return;
                if (OwnedForms.Length > 0) { _beobachter.Vergessen(); return; }
                // The selection is remembered by name, since the reloaded list holds new objects
                // and WaehleAnlage compares by reference.
                var auswahl = AktuelleAuswahl()?.Name;
                _anlagen = aufgabe.Result;
                _basis = AnlagenAbgleich.Kopie(_anlagen);
                AktualisiereListe();
                AktualisiereDateiInfo();
                // fokus false keeps a background reload from pulling the keyboard focus into the
                // list.
                WaehleAnlage(AnlagenRepository.FindeAnlage(_anlagen, auswahl), fokus: false);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void AktualisiereListe()
        {
            // A search made of spaces only counts as empty and shows all entries.
            var suche = txtSuche.Text?.Trim() ?? string.Empty;
            // Matches when the term appears anywhere in Name or HinweisText, ignoring case by the
            // current culture. A null HinweisText is treated as empty, while Name is used
            // directly.
            var sichtbar = string.IsNullOrEmpty(suche)
                ? _anlagen
                : _anlagen.Where(a =>
                    a.Name.IndexOf(suche, StringComparison.CurrentCultureIgnoreCase) >= 0 ||
                    (a.HinweisText ?? string.Empty).IndexOf(suche, StringComparison.CurrentCultureIgnoreCase) >= 0);
            var sichtbareListe = sichtbar.ToList();

            // BeginUpdate and EndUpdate keep the list from repainting once per added row.
            lstAnlagen.BeginUpdate();
            // Clearing the rows also clears the selection, so after every rebuild Bearbeiten and
            // Entfernen stay disabled until something is selected again.
            lstAnlagen.Items.Clear();
            foreach (var anlage in sichtbareListe)
            {
                var eintrag = new ListViewItem(anlage.Name);
                eintrag.SubItems.Add(anlage.HinweisTyp ?? string.Empty);
                eintrag.SubItems.Add(anlage.HinweisText ?? string.Empty);
                // Tag holds the Anlage object itself. AktuelleAuswahl reads it and WaehleAnlage
                // compares it by reference.
                eintrag.Tag = anlage;
                if (anlage.HatHinweis)
                    eintrag.ForeColor = AppTheme.PrimaryBlueDark;
                eintrag.ToolTipText = anlage.HatHinweis
                    ? anlage.Name + "\n" + anlage.HinweisTyp + ": " + anlage.HinweisText + "\n\nBlau: Anlage mit Hinweis. Doppelklick bearbeitet."
                    : anlage.Name + "\nOhne Hinweis. Doppelklick bearbeitet.";
                lstAnlagen.Items.Add(eintrag);
            }
            lstAnlagen.EndUpdate();
            // The column width is set after the rows are filled, and this call also places or
            // hides the empty-list label.
            FuelleLetzteSpalte();

            // Example: with 12 entries and a search that matches 3, the label reads "3 von 12
            // Anlagen"; without a search it reads "12 Anlagen".
            lblAnzahl.Text = string.IsNullOrEmpty(suche)
                ? $"{_anlagen.Count} Anlagen"
                : $"{sichtbareListe.Count} von {_anlagen.Count} Anlagen";

            AktualisiereSchaltflaechen();
        }

        private void FuelleLetzteSpalte()
        {
            // The last column fills the remaining width but never drops below the scaled minimum.
            // Example: a client width of 800 with columns of 260 and 150 leaves 390.
            var rest = lstAnlagen.ClientSize.Width - colName.Width - colHinweisTyp.Width;
            var mindest = LesehilfeFenster.Mass(this, 280);
            colHinweisText.Width = Math.Max(mindest, rest);
            LegeLeerhinweis();
        }

        private void LegeLeerhinweis()
        {
            // Decides on the visible rows, so the label also appears when a search hides every
            // entry. The text then tells the two cases apart by _anlagen.Count.
            var leer = lstAnlagen.Items.Count == 0;
            lblLeer.Visible = leer;
            if (!leer) return;
            lblLeer.Text = _anlagen.Count == 0
                ? "Noch keine Anlagen. Leg eine mit Neu an oder hol sie mit Importieren."
                : "Keine Anlage passt zu deiner Suche. Lösch den Suchbegriff, dann siehst du wieder alle.";
            lblLeer.Font = lstAnlagen.Font;
            // Die Mitteilung liegt auf der Liste. Das Farbschema lässt sie aus,
            // darum werden Schrift und Farben hier von der Liste übernommen.
            lblLeer.BackColor = lstAnlagen.BackColor;
            // The text colour is a mix of the list's text colour into its background, light enough
            // to look muted but with a contrast of at least 4.5:1 where such a mix exists.
            lblLeer.ForeColor = Grauton(lstAnlagen.BackColor, lstAnlagen.ForeColor);
            // The label spans the list width minus a scaled margin on each side, is at least one
            // margin wide and is three lines of text high.
            var rand = LesehilfeFenster.Mass(this, 24);
            var kopfhoehe = lblLeer.Font.Height * 3;
            // Centres the label vertically over the list. Math.Max keeps it at the top edge when
            // the list is shorter than the label.
            lblLeer.SetBounds(lstAnlagen.Left + rand, lstAnlagen.Top + Math.Max(0, (lstAnlagen.Height - kopfhoehe) / 2),
                Math.Max(rand, lstAnlagen.Width - 2 * rand), kopfhoehe);
            // The label overlaps the list, so it is brought in front of it again on every
            // placement.
            lblLeer.BringToFront();
        }

        /// <summary>
        /// Tries text shares of 0.62, 0.66 and so on up to 0.98 and returns the first mix with a
        /// contrast of at least 4.5 against the background. Example: white background and black
        /// text give 97,97,97 at 0.62, a contrast of about 6.2, so the first step is kept. If no
        /// step reaches 4.5, the mix at 0.98 is returned, because the next step, 1.02, ends the
        /// loop.
        /// </summary>
        private static Color Grauton(Color grund, Color schrift)
        {
            var ergebnis = schrift;
            for (var anteil = 0.62; anteil <= 1.0; anteil += 0.04)
            {
                ergebnis = Gemischt(grund, schrift, anteil);
                if (Kontrast(ergebnis, grund) >= 4.5) break;
            }
            return ergebnis;
        }

        /// <summary>
        /// Contrast ratio of two colours from their relative luminance, between 1 for equal colours
        /// and 21 for black on white: (1 + 0.05) / (0 + 0.05).
        /// </summary>
        private static double Kontrast(Color eine, Color andere)
        {
            var hell = Math.Max(Leuchtkraft(eine), Leuchtkraft(andere));
            var dunkel = Math.Min(Leuchtkraft(eine), Leuchtkraft(andere));
            return (hell + 0.05) / (dunkel + 0.05);
        }

        /// <summary>
        /// Relative luminance of an sRGB colour. Each channel is linearised and then weighted by
        /// 0.2126, 0.7152 and 0.0722. The weights add up to 1, so white gives 1.0 and black gives
        /// 0.
        /// </summary>
        private static double Leuchtkraft(Color farbe)
        {
            Func<int, double> linear = wert =>
            {
                var anteil = wert / 255.0;
                return anteil <= 0.03928 ? anteil / 12.92 : Math.Pow((anteil + 0.055) / 1.055, 2.4);
            };
            return 0.2126 * linear(farbe.R) + 0.7152 * linear(farbe.G) + 0.0722 * linear(farbe.B);
        }

        /// <summary>
        /// Linear mix per channel: share 0 returns the background and share 1 the text colour.
        /// Example for R with 255 and 0 at 0.62: 255 - 255 * 0.62 = 96.9, rounded to 97. Alpha is
        /// always 255.
        /// </summary>
        private static Color Gemischt(Color grund, Color schrift, double anteil)
        {
            return Color.FromArgb(
                (int)Math.Round(grund.R + (schrift.R - grund.R) * anteil),
                (int)Math.Round(grund.G + (schrift.G - grund.G) * anteil),
                (int)Math.Round(grund.B + (schrift.B - grund.B) * anteil));
        }

        private void AktualisiereDateiInfo()
        {
            var pfad = _anlagenRepository.AnlagenDateiPfad;
            // Shows whether the target file exists yet. Without one, the path tells the user where
            // the first save will create it.
            lblDatei.Text = _anlagenRepository.DateiVorhanden
                ? "Datei: " + pfad
                : "Noch keine Datei vorhanden. Sie wird beim Speichern angelegt: " + pfad;
        }

        private void AktualisiereSchaltflaechen()
        {
            // Only one row can be selected because MultiSelect is off.
            var hatAuswahl = lstAnlagen.SelectedItems.Count > 0;
            btnBearbeiten.Enabled = hatAuswahl;
            btnLoeschen.Enabled = hatAuswahl;
            btnSpeichern.Enabled = _hatAenderungen;
            lblUngespeichert.Visible = _hatAenderungen;
        }

        private void MarkiereAenderung()
        {
            _hatAenderungen = true;
            AktualisiereSchaltflaechen();
        }

        /// <summary>
        /// Returns null when nothing is selected; every caller checks for that.
        /// </summary>
        private Anlage AktuelleAuswahl()
        {
            if (lstAnlagen.SelectedItems.Count == 0) return null;
            return lstAnlagen.SelectedItems[0].Tag as Anlage;
        }

        #endregion

        #region Bedienung

        private void txtSuche_TextChanged(object sender, EventArgs e)
        {
            AktualisiereListe();
        }

        private void lstAnlagen_SelectedIndexChanged(object sender, EventArgs e)
        {
            AktualisiereSchaltflaechen();
        }

        private void lstAnlagen_DoubleClick(object sender, EventArgs e)
        {
            if (btnBearbeiten.Enabled) btnBearbeiten_Click(sender, e);
        }

        private void btnNeu_Click(object sender, EventArgs e)
        {
            // Passing null opens the dialog for a new entry. Its Ergebnis is used only when it
            // closes with OK.
            using (var dialog = new AnlagenBearbeitenForm(null))
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;

                var neu = dialog.Ergebnis;
                // Names must be unique; FindeAnlage decides what counts as the same name.
                if (AnlagenRepository.FindeAnlage(_anlagen, neu.Name) != null)
                {
                    Meldung.Zeige(
                        "Eine Anlage mit dieser Bezeichnung ist bereits vorhanden.",
                        "Anlagenverwaltung", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                _anlagen.Add(neu);
                // Sorting builds a new list in current-culture order, ignoring case, which
                // replaces the reference in _anlagen.
                _anlagen = _anlagen.OrderBy(a => a.Name, StringComparer.CurrentCultureIgnoreCase).ToList();

                MarkiereAenderung();
                AktualisiereListe();
                // The row for the new object exists only after AktualisiereListe, so the selection
                // has to come after it.
                WaehleAnlage(neu);
            }
        }

        private void btnBearbeiten_Click(object sender, EventArgs e)
        {
            var anlage = AktuelleAuswahl();
            if (anlage == null) return;

            using (var dialog = new AnlagenBearbeitenForm(anlage))
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;

                var geaendert = dialog.Ergebnis;

                // A rename that only changes case, from "abc" to "ABC", skips the duplicate check
                // because the ordinal comparison ignoring case treats both as equal. A different
                // name is rejected if FindeAnlage finds it already in the list.
                if (!string.Equals(anlage.Name, geaendert.Name, StringComparison.OrdinalIgnoreCase) &&
                    AnlagenRepository.FindeAnlage(_anlagen, geaendert.Name) != null)
                {
                    Meldung.Zeige(
                        "Eine Anlage mit dieser Bezeichnung ist bereits vorhanden.",
                        "Anlagenverwaltung", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // The selected object is changed in place, so the Tag of its row and the reference
                // passed to WaehleAnlage stay valid.
                anlage.Name = geaendert.Name;
                anlage.HinweisTyp = geaendert.HinweisTyp;
                anlage.HinweisText = geaendert.HinweisText;

                _anlagen = _anlagen.OrderBy(a => a.Name, StringComparer.CurrentCultureIgnoreCase).ToList();

                MarkiereAenderung();
                AktualisiereListe();
                WaehleAnlage(anlage);
            }
        }

        private void btnLoeschen_Click(object sender, EventArgs e)
        {
            var anlage = AktuelleAuswahl();
            if (anlage == null) return;

            var antwort = Meldung.Zeige(
                "Soll die Anlage \"" + anlage.Name + "\" wirklich entfernt werden?\n\n" +
                "Bereits gespeicherte Anrufprotokolle bleiben davon unberührt.",
                "Anlage entfernen", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (antwort != DialogResult.Yes) return;

            // The entry leaves the working list only. The file changes only when the user saves.
            _anlagen.Remove(anlage);
            MarkiereAenderung();
            AktualisiereListe();
        }

        /// <summary>
        /// Has no effect for null or when the entry is hidden by the current search.
        /// </summary>
        private void WaehleAnlage(Anlage anlage, bool fokus = true)
        {
            if (anlage == null) return;
            foreach (ListViewItem eintrag in lstAnlagen.Items)
            {
                if (ReferenceEquals(eintrag.Tag, anlage))
                {
                    eintrag.Selected = true;
                    eintrag.EnsureVisible();
                    if (fokus) lstAnlagen.Focus();
                    break;
                }
            }
        }

        #endregion

        #region Ein- und Ausgabe

        private void btnSpeichern_Click(object sender, EventArgs e)
        {
            // When the save fails or the user cancels, Speichern returns false and no success
            // message appears.
            if (Speichern(out var fremde))
            {
                var meldung = $"{_anlagen.Count} Anlagen wurden verschlüsselt gespeichert.";
                if (fremde > 0)
                    meldung += fremde == 1
                        ? "\n\nDazu kam eine Änderung, die ein anderer Arbeitsplatz inzwischen gespeichert hatte. Sie steht jetzt auch in deiner Liste."
                        : $"\n\nDazu kamen {fremde} Änderungen, die ein anderer Arbeitsplatz inzwischen gespeichert hatte. Sie stehen jetzt auch in deiner Liste.";
                Meldung.Zeige(meldung, "Anlagenverwaltung", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Schreibt die Liste in die Anlagendatei und führt den Bestand mit der Fassung zusammen,
        /// in der ihn ein anderer Arbeitsplatz hinterlegt hat. Dort geänderte Anlagen bleiben erhalten,
        /// bei gleichzeitig verschiedener Änderung entscheidet der Bediener.
        /// </summary>
        private bool Speichern(out int fremde)
        {
            fremde = 0;
            try
            {
                // The selection is remembered by name because the merged result replaces all
                // objects.
                var auswahl = AktuelleAuswahl()?.Name;
                var ergebnis = _anlagenRepository.SpeichereAbgeglichen(_basis, _anlagen,
                    erg => FrageBeiKonflikt(erg));
                // A null result counts as not saved: no message, and _hatAenderungen stays set.
                if (ergebnis == null) return false;

                fremde = ergebnis.FremdeAenderungen;
                // _anlagen and _basis each take their own Kopie of the merged result, which makes
                // it the base for the next merge.
                _anlagen = AnlagenAbgleich.Kopie(ergebnis.Anlagen);
                _basis = AnlagenAbgleich.Kopie(ergebnis.Anlagen);
                _beobachter?.Bekannt();
                _hatAenderungen = false;
                WurdeGespeichert = true;
                AktualisiereListe();
                AktualisiereDateiInfo();
                WaehleAnlage(AnlagenRepository.FindeAnlage(_anlagen, auswahl), fokus: false);
                return true;
            }
            catch (Exception ex)
            {
                Fehlerprotokoll.Schreibe("Anlagen speichern", _anlagenRepository.AnlagenDateiPfad, ex);
                Meldung.Zeige(
                    "Die Anlagenliste konnte nicht gespeichert werden.\n\n" + ex.Message +
                    "\n\nEinzelheiten stehen in " + Fehlerprotokoll.Pfad + ".",
                    "Anlagenverwaltung", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Returns the list to be saved, or null to cancel the save. Yes keeps ergebnis.Anlagen as
        /// it is, No replaces the conflicting entries through MitFremdenFassungen, and Cancel or
        /// closing the message returns null.
        /// </summary>
        private List<Anlage> FrageBeiKonflikt(AnlagenAbgleichErgebnis ergebnis)
        {
            // At most 10 conflicts are listed. Example: with 13 conflicts the message shows 10
            // lines and then "und 3 weitere". A null Deine means the entry was removed here, and a
            // null Fremde means it was removed on the other workstation.
            var zeilen = ergebnis.Konflikte.Take(10)
                .Select(k => "• " + k.Name + ": " + (k.Deine == null ? "bei dir entfernt, dort geändert"
                    : k.Fremde == null ? "bei dir geändert, dort entfernt" : "bei dir und dort verschieden geändert")).ToList();
            if (ergebnis.Konflikte.Count > 10) zeilen.Add($"und {ergebnis.Konflikte.Count - 10} weitere");
            var anzahl = ergebnis.Konflikte.Count;

            // Passing this as owner keeps the question in front of the form while the save is in
            // progress.
            var antwort = Meldung.Zeige(this,
                (anzahl == 1
                    ? "Seit du die Liste geöffnet hast, hat ein anderer Arbeitsplatz dieselbe Anlage anders geändert:"
                    : $"Seit du die Liste geöffnet hast, hat ein anderer Arbeitsplatz {anzahl} Anlagen anders geändert als du:")
                + "\n\n" + string.Join("\n", zeilen) + "\n\n"
                + "Ja = deine Fassung behalten\n"
                + "Nein = die Fassung des anderen Arbeitsplatzes übernehmen\n"
                + "Abbrechen = jetzt nicht speichern\n\n"
                + "Alle übrigen Änderungen, deine und die des anderen Arbeitsplatzes, bleiben in jedem Fall erhalten.",
                "Gleichzeitig geändert",
                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

            if (antwort == DialogResult.Yes) return ergebnis.Anlagen;
            if (antwort == DialogResult.No) return AnlagenAbgleich.MitFremdenFassungen(ergebnis.Anlagen, ergebnis.Konflikte);
            return null;
        }

        private void btnImportieren_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Title = "Anlagenliste importieren";
                dialog.Filter =
                    "Alle unterstützten Dateien|*.dat;*.csv|" +
                    "Verschlüsselte Anlagendatei (*.dat)|*.dat|" +
                    "CSV-Datei (*.csv)|*.csv|" +
                    "Alle Dateien (*.*)|*.*";

                if (dialog.ShowDialog(this) != DialogResult.OK) return;

                try
                {
                    var importiert = _anlagenRepository.LadeAnlagenAusDatei(dialog.FileName);
                    // An empty result leaves the list untouched and counts as no change.
                    if (importiert.Count == 0)
                    {
                        Meldung.Zeige(
                            "In der gewählten Datei wurden keine Anlagen gefunden.\n\n" +
                            "Erwartet wird eine verschlüsselte Anlagendatei oder eine CSV-Datei mit den Spalten " +
                            "Anlage;HinweisTyp;HinweisText.",
                            "Import", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }

                    var antwort = Meldung.Zeige(
                        $"Die Datei enthält {importiert.Count} Anlagen.\n\n" +
                        "Ja  = bestehende Liste ersetzen\n" +
                        "Nein = neue Anlagen zur bestehenden Liste hinzufügen\n" +
                        "Abbrechen = nichts ändern",
                        "Import", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                    if (antwort == DialogResult.Cancel) return;

                    if (antwort == DialogResult.Yes)
                    {
                        // Replacing takes the imported list as it is, without re-sorting it.
                        _anlagen = importiert;
                    }
                    else
                    {
                        var hinzugefuegt = 0;
                        foreach (var neu in importiert)
                        {
                            // _anlagen grows inside the loop, so a name that occurs twice in the
                            // file is added once and counted once under "bereits vorhanden".
                            // Example: 10 imported with 4 already present gives 6 added and 4
                            // skipped.
                            if (AnlagenRepository.FindeAnlage(_anlagen, neu.Name) != null) continue;
                            _anlagen.Add(neu);
                            hinzugefuegt++;
                        }
                        _anlagen = _anlagen.OrderBy(a => a.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
                        Meldung.Zeige(
                            $"{hinzugefuegt} neue Anlagen wurden übernommen.\n" +
                            $"{importiert.Count - hinzugefuegt} waren bereits vorhanden.",
                            "Import", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }

                    // Both Ja and Nein count as a change; Abbrechen and an empty file do not.
                    MarkiereAenderung();
                    AktualisiereListe();
                }
                catch (Exception ex)
                {
                    // Unlike loading and saving, import errors are only shown and not written to
                    // the error log.
                    Meldung.Zeige(
                        "Die Datei konnte nicht gelesen werden.\n\n" + ex.Message,
                        "Import", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void btnExportieren_Click(object sender, EventArgs e)
        {
            using (var dialog = new SaveFileDialog())
            {
                dialog.Title = "Anlagenliste exportieren";
                dialog.Filter =
                    "Verschlüsselte Anlagendatei (*.dat)|*.dat|" +
                    "CSV-Datei für Excel (*.csv)|*.csv";
                dialog.FileName = "anlagen.dat";

                if (dialog.ShowDialog(this) != DialogResult.OK) return;

                // The format follows the extension of the chosen file name, not the selected
                // filter, so any name ending in .csv is written as CSV.
                var istCsv = string.Equals(Path.GetExtension(dialog.FileName), ".csv", StringComparison.OrdinalIgnoreCase);
                if (istCsv)
                {
                    var bestaetigt = Meldung.Zeige(
                        "Eine CSV-Datei ist nicht verschlüsselt. Die Anlagenbezeichnungen sind darin für jeden lesbar, " +
                        "der die Datei öffnet.\n\n" +
                        "Verwende dieses Format nur zur Bearbeitung in Excel und lösche die Datei anschließend wieder.\n\n" +
                        "Soll die Datei trotzdem unverschlüsselt gespeichert werden?",
                        "Unverschlüsselter Export", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (bestaetigt != DialogResult.Yes) return;
                }

                try
                {
                    // Export writes only to the chosen file and leaves _basis and _hatAenderungen
                    // unchanged, so an unsaved list stays unsaved.
                    if (istCsv)
                        _anlagenRepository.ExportiereAlsCsv(_anlagen, dialog.FileName);
                    else
                        _anlagenRepository.SpeichereAnlagen(_anlagen, dialog.FileName);

                    Meldung.Zeige(
                        $"{_anlagen.Count} Anlagen wurden exportiert nach:\n\n{dialog.FileName}",
                        "Export", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    Meldung.Zeige(
                        "Der Export ist fehlgeschlagen.\n\n" + ex.Message,
                        "Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void btnSchliessen_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Cancel keeps the form open, and so does Ja when the save fails or is cancelled. Nein
        /// closes and discards the changes.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (_hatAenderungen)
            {
                var antwort = Meldung.Zeige(
                    "Es liegen ungespeicherte Änderungen vor.\n\nSollen sie jetzt gespeichert werden?",
                    "Anlagenverwaltung", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                if (antwort == DialogResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }

                if (antwort == DialogResult.Yes && !Speichern(out _))
                {
                    e.Cancel = true;
                    return;
                }
            }

            base.OnFormClosing(e);
        }

        #endregion

        #region Vom Designer generierter Code

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Frees the designer container. The tooltip and the context menu are freed by their own
        /// Disposed handlers from the constructor.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private TextBox txtSuche;
        private Label lblSuche;
        private ListView lstAnlagen;
        private ColumnHeader colName;
        private ColumnHeader colHinweisTyp;
        private ColumnHeader colHinweisText;
        private Label lblLeer;
        private Label lblAnzahl;
        private Label lblDatei;
        private Label lblUngespeichert;
        private ModernButton btnNeu;
        private ModernButton btnBearbeiten;
        private ModernButton btnLoeschen;
        private ModernButton btnImportieren;
        private ModernButton btnExportieren;
        private ModernButton btnSpeichern;
        private ModernButton btnSchliessen;
        private Panel pnlOben;
        private Panel pnlUnten;

        /// <summary>
        /// Builds the controls and their fixed sizes. Docking is applied in reverse order of
        /// Controls: pnlUnten docks first at the bottom, then pnlOben at the top, and lstAnlagen
        /// fills the rest. lblLeer is not docked and is placed by LegeLeerhinweis. The event
        /// handlers are wired here, apart from those the constructor adds.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pnlOben = new Panel();
            this.lblSuche = new Label();
            this.txtSuche = new TextBox();
            this.lstAnlagen = new ListView();
            this.lblLeer = new Label();
            this.colName = new ColumnHeader();
            this.colHinweisTyp = new ColumnHeader();
            this.colHinweisText = new ColumnHeader();
            this.pnlUnten = new Panel();
            this.lblAnzahl = new Label();
            this.lblDatei = new Label();
            this.lblUngespeichert = new Label();
            this.btnNeu = new ModernButton();
            this.btnBearbeiten = new ModernButton();
            this.btnLoeschen = new ModernButton();
            this.btnImportieren = new ModernButton();
            this.btnExportieren = new ModernButton();
            this.btnSpeichern = new ModernButton();
            this.btnSchliessen = new ModernButton();
            this.pnlOben.SuspendLayout();
            this.pnlUnten.SuspendLayout();
            this.SuspendLayout();

            // pnlOben
            this.pnlOben.BackColor = AppTheme.BackgroundVeryLightBlue;
            this.pnlOben.Dock = DockStyle.Top;
            this.pnlOben.Width = 860;
            this.pnlOben.Height = 84;
            this.pnlOben.Padding = new Padding(12, 10, 12, 10);
            this.pnlOben.Controls.Add(this.txtSuche);
            this.pnlOben.Controls.Add(this.lblSuche);
            this.pnlOben.Controls.Add(this.lblDatei);

            // lblSuche
            this.lblSuche.AutoSize = true;
            this.lblSuche.Location = new Point(12, 14);
            this.lblSuche.Size = new Size(50, 15);
            this.lblSuche.Text = "Suchen:";
            this.lblSuche.ForeColor = AppTheme.TextDark;

            // txtSuche
            this.txtSuche.Location = new Point(72, 11);
            this.txtSuche.Size = new Size(320, 23);
            this.txtSuche.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtSuche.Width = 600;
            this.txtSuche.TextChanged += new EventHandler(this.txtSuche_TextChanged);

            // lblDatei
            this.lblDatei.AutoEllipsis = true;
            this.lblDatei.Location = new Point(12, 46);
            this.lblDatei.Size = new Size(660, 30);
            this.lblDatei.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblDatei.ForeColor = AppTheme.TextGray;
            this.lblDatei.Text = "Datei:";

            // lstAnlagen
            this.lstAnlagen.Dock = DockStyle.Fill;
            this.lstAnlagen.View = View.Details;
            this.lstAnlagen.FullRowSelect = true;
            this.lstAnlagen.GridLines = false;
            this.lstAnlagen.MultiSelect = false;
            this.lstAnlagen.HideSelection = false;
            this.lstAnlagen.BorderStyle = BorderStyle.FixedSingle;
            this.lstAnlagen.Columns.AddRange(new ColumnHeader[] { colName, colHinweisTyp, colHinweisText });
            this.lstAnlagen.SelectedIndexChanged += new EventHandler(this.lstAnlagen_SelectedIndexChanged);
            this.lstAnlagen.DoubleClick += new EventHandler(this.lstAnlagen_DoubleClick);

            // lblLeer
            this.lblLeer.Name = "lblLeer";
            this.lblLeer.AutoSize = false;
            this.lblLeer.TextAlign = ContentAlignment.MiddleCenter;
            this.lblLeer.Visible = false;

            // colName
            this.colName.Text = "Anlage";
            this.colName.Width = 260;

            // colHinweisTyp
            this.colHinweisTyp.Text = "Hinweisart";
            this.colHinweisTyp.Width = 150;

            // colHinweisText
            this.colHinweisText.Text = "Hinweistext";
            this.colHinweisText.Width = 280;

            // pnlUnten
            this.pnlUnten.BackColor = AppTheme.BackgroundVeryLightBlue;
            this.pnlUnten.Dock = DockStyle.Bottom;
            this.pnlUnten.Width = 860;
            this.pnlUnten.Height = 96;
            this.pnlUnten.Padding = new Padding(12, 10, 12, 10);
            this.pnlUnten.Controls.Add(this.lblAnzahl);
            this.pnlUnten.Controls.Add(this.lblUngespeichert);
            this.pnlUnten.Controls.Add(this.btnNeu);
            this.pnlUnten.Controls.Add(this.btnBearbeiten);
            this.pnlUnten.Controls.Add(this.btnLoeschen);
            this.pnlUnten.Controls.Add(this.btnImportieren);
            this.pnlUnten.Controls.Add(this.btnExportieren);
            this.pnlUnten.Controls.Add(this.btnSpeichern);
            this.pnlUnten.Controls.Add(this.btnSchliessen);

            // lblAnzahl
            this.lblAnzahl.AutoSize = true;
            this.lblAnzahl.Location = new Point(12, 14);
            this.lblAnzahl.ForeColor = AppTheme.TextGray;
            this.lblAnzahl.Text = "0 Anlagen";

            // lblUngespeichert
            this.lblUngespeichert.AutoSize = true;
            this.lblUngespeichert.Location = new Point(140, 14);
            this.lblUngespeichert.ForeColor = AppTheme.WarningOrange;
            this.lblUngespeichert.Text = "Ungespeicherte Änderungen";
            this.lblUngespeichert.Visible = false;

            // btnNeu
            this.btnNeu.Location = new Point(12, 44);
            this.btnNeu.Size = new Size(110, 34);
            this.btnNeu.Text = "Neu";
            this.btnNeu.IsPrimary = true;
            this.btnNeu.Click += new EventHandler(this.btnNeu_Click);

            // btnBearbeiten
            this.btnBearbeiten.Location = new Point(128, 44);
            this.btnBearbeiten.Size = new Size(110, 34);
            this.btnBearbeiten.Text = "Bearbeiten";
            this.btnBearbeiten.Enabled = false;
            this.btnBearbeiten.Click += new EventHandler(this.btnBearbeiten_Click);

            // btnLoeschen
            this.btnLoeschen.Location = new Point(244, 44);
            this.btnLoeschen.Size = new Size(110, 34);
            this.btnLoeschen.Text = "Entfernen";
            this.btnLoeschen.Enabled = false;
            this.btnLoeschen.Click += new EventHandler(this.btnLoeschen_Click);

            // btnImportieren
            this.btnImportieren.Location = new Point(372, 44);
            this.btnImportieren.Size = new Size(110, 34);
            this.btnImportieren.Text = "Importieren";
            this.btnImportieren.Click += new EventHandler(this.btnImportieren_Click);

            // btnExportieren
            this.btnExportieren.Location = new Point(488, 44);
            this.btnExportieren.Size = new Size(110, 34);
            this.btnExportieren.Text = "Exportieren";
            this.btnExportieren.Click += new EventHandler(this.btnExportieren_Click);

            // btnSpeichern
            this.btnSpeichern.Location = new Point(616, 44);
            this.btnSpeichern.Size = new Size(110, 34);
            this.btnSpeichern.Text = "Speichern";
            this.btnSpeichern.IsPrimary = true;
            this.btnSpeichern.Enabled = false;
            this.btnSpeichern.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnSpeichern.Click += new EventHandler(this.btnSpeichern_Click);

            // btnSchliessen
            this.btnSchliessen.Location = new Point(732, 44);
            this.btnSchliessen.Size = new Size(110, 34);
            this.btnSchliessen.Text = "Schließen";
            this.btnSchliessen.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnSchliessen.Click += new EventHandler(this.btnSchliessen_Click);

            // AnlagenVerwaltungForm
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = AppTheme.BackgroundWhite;
            this.ClientSize = new Size(860, 560);
            this.MinimumSize = new Size(720, 440);
            this.Controls.Add(this.lblLeer);
            this.Controls.Add(this.lstAnlagen);
            this.Controls.Add(this.pnlOben);
            this.Controls.Add(this.pnlUnten);
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.MaximizeBox = true;
            this.MinimizeBox = false;
            this.Name = "AnlagenVerwaltungForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Anlagen verwalten";
            this.pnlOben.ResumeLayout(false);
            this.pnlOben.PerformLayout();
            this.pnlUnten.ResumeLayout(false);
            this.pnlUnten.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Ordnet die Knöpfe der unteren Leiste: Neu, Bearbeiten und Entfernen links,
        /// Speichern und Schließen rechts, Importieren und Exportieren dazwischen.
        /// Reicht der Platz nicht, rücken Importieren und Exportieren näher heran
        /// und verlieren zuletzt ihre Symbole.
        /// </summary>
        private void OrdneSchaltflaechen()
        {
            // Spacing is a scaled 6 units, so the layout follows the reading aid.
            var spiel = LesehilfeFenster.Mass(this, 6);
            Knopfstil.Reihe(spiel, true, btnNeu, btnBearbeiten, btnLoeschen);
            Knopfstil.ReiheRechts(spiel, true, btnSpeichern, btnSchliessen);
            // Symbols are restored on each run, so widening the window brings them back after a
            // narrow layout.
            btnImportieren.Symbol = "arrow_import";
            btnExportieren.Symbol = "arrow_export";
            // Three passes: the gap to Entfernen is at most 3 * spiel, then spiel, then spiel
            // again without symbols. Example with spiel 6: gaps of 18, 6 and 6. The first layout
            // in which Exportieren plus the gap still ends left of Speichern is kept; otherwise
            // the third pass remains as it is.
            foreach (var maximalerAbstand in new[] { 3 * spiel, spiel, -1 })
            {
                if (maximalerAbstand < 0)
                {
                    btnImportieren.Symbol = null;
                    btnExportieren.Symbol = null;
                }
                btnImportieren.Left = btnLoeschen.Right + Math.Max(spiel, maximalerAbstand);
                Knopfstil.Reihe(spiel, true, btnImportieren, btnExportieren);
                if (btnExportieren.Right + spiel <= btnSpeichern.Left)
                    break;
            }
        }

        #endregion
    }
}
