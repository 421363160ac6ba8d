/*
 * Shows a dialog that starts empty or prefilled from an existing Anlage, lets the user edit the
 * name plus an optional note heading and note text, and on OK stores a newly built Anlage in
 * Ergebnis. The constructor first builds the controls. It then ties button alignment to the Shown
 * event and to Lesehilfe.Geaendert, attaches tooltips and fills the fields. btnOk_Click trims and
 * checks the input before setting DialogResult and closing, while Abbrechen only sets Cancel.
 * Ergebnis is assigned only on the OK path, so it stays null after cancelling.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MCall.Models;
using MCall.UI;
using M_Tools;

namespace MCall.Forms
{
    /// <summary>
    /// Fenster zum Anlegen und Bearbeiten einer Anlage samt optionalem Hinweis.
    /// <para>
    /// Der Hinweis ist mehrzeilig, weil er im Hauptfenster mehr Platz braucht als
    /// die Bezeichnung der Anlage. Er ist optional; bleiben Hinweisart und Hinweistext
    /// leer, wird für diese Anlage auch nichts angezeigt.
    /// </para>
    /// </summary>
    public class AnlagenBearbeitenForm : Form
    {
        /// <summary>
        /// Released in Dispose(bool); InitializeComponent creates it but adds no controls to it,
        /// since the controls go into Controls instead.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        // Oben: Name
        private Label lblName;
        private TextBox txtName;

        // Unten: Hinweis
        private Label lblHinweisTyp;
        private TextBox txtHinweisTyp;
        private Label lblHinweisText;
        private TextBox txtHinweisText;
        private Label lblErklaerung;

        private ModernButton btnOk;
        private ModernButton btnAbbrechen;

        /// <summary>Die eingegebene (oder unveränderte) Anlage nach OK.</summary>
        public Anlage Ergebnis { get; private set; }

        /// <summary>
        /// Tippfenster an den Bedienelementen.
        /// </summary>
        private readonly ToolTip _tipps = new ToolTip { AutoPopDelay = 20000, InitialDelay = 500, ReshowDelay = 200 };

        public AnlagenBearbeitenForm(Anlage vorlage)
        {
            // Must come first, because every later statement touches controls that exist only
            // after InitializeComponent has created them.
            InitializeComponent();
            Programmsymbol.Setzen(this); btnOk.Symbol = "checkmark";

            btnAbbrechen.Symbol = "dismiss";

            // Knöpfe neu ausrichten, sobald das Fenster gezeigt wird oder sich die Lesehilfe ändert.
            Shown += delegate { KnoepfeAusrichten(); };
            // The Visible check skips realignment before the form is shown; the Shown handler
            // above does the first alignment.
            EventHandler neuAusrichten = delegate { if (Visible) { KnoepfeAusrichten(); } };
            Lesehilfe.Geaendert += neuAusrichten;
            // Detaching on close removes the form's handler from Lesehilfe.Geaendert, so the event
            // no longer holds a reference to this form or calls KnoepfeAusrichten on it after
            // closing.
            FormClosed += delegate { Lesehilfe.Geaendert -= neuAusrichten; };
            LesehilfeFenster.Anmelden(this);

            _tipps.SetToolTip(lblName, "Name der Anlage, wie er in der Auswahl im Hauptfenster erscheint.");
            _tipps.SetToolTip(txtName, "Bezeichnung der Anlage, etwa Nummer und Kunde. Pflichtfeld.");
            _tipps.SetToolTip(lblHinweisTyp, "Kurze Überschrift des Hinweises.");
            _tipps.SetToolTip(txtHinweisTyp, "Etwa Ticket erforderlich, Achtung oder Sonderregelung. Beim Tippen kommen Vorschläge. Leer mit Hinweistext wird zu \"Hinweis\".");
            _tipps.SetToolTip(lblHinweisText, "Was man bei dieser Anlage wissen muss.");
            _tipps.SetToolTip(txtHinweisText, "Erscheint im Hauptfenster, sobald diese Anlage gewählt ist. Leer lassen, wenn es nichts zu beachten gibt.");
            _tipps.SetToolTip(lblErklaerung, "Wo der Hinweis später zu sehen ist.");
            _tipps.SetToolTip(btnOk, "Übernimmt die Angaben in die Liste. In die Datei geschrieben wird erst mit Speichern in der Anlagenverwaltung.");
            _tipps.SetToolTip(btnAbbrechen, "Schließt ohne zu übernehmen.");
            // The ToolTip is not part of components, so Dispose(bool) does not release it; this
            // handler disposes it together with the form.
            Disposed += delegate { _tipps.Dispose(); };


            // A null template means a new entry, so only the caption changes and the fields stay
            // empty. A given template is only read here; edits end up in a new Anlage built on OK.
            if (vorlage == null)
            {
                Text = "Neue Anlage";
            }
            else
            {
                Text = "Anlage bearbeiten";
                txtName.Text = vorlage.Name;
                txtHinweisTyp.Text = vorlage.HinweisTyp;
                txtHinweisText.Text = vorlage.HinweisText;
            }

            // Vorschlag beim Eintragen – das Feld Hinweisart ist ein Freitextfeld,
            // immer dieselben Überschriften täglich neu zu tippen wäre nur Rauschen.
            txtHinweisTyp.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            txtHinweisTyp.AutoCompleteSource = AutoCompleteSource.CustomSource;
            AutoCompleteStringCollection vorschlaege = new AutoCompleteStringCollection();
            vorschlaege.AddRange(new string[] { "Ticket erforderlich", "Achtung", "Sonderregelung" });
            txtHinweisTyp.AutoCompleteCustomSource = vorschlaege;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Name als Pflichtfeld: ohne Bezeichnung gibt es keine Anlage
            string name = txtName.Text == null ? string.Empty : txtName.Text.Trim();
            // Trimming makes a whitespace-only name count as empty. For example, "   " becomes "",
            // the message appears, focus returns to the name box, and the dialog stays open
            // because DialogResult is not set.
            if (name.Length == 0)
            {
                Meldung.Zeige(
                    "Bitte gib eine Bezeichnung für die Anlage ein.",
                    "Anlage bearbeiten",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                txtName.Focus();
                return;
            }

            string typ = txtHinweisTyp.Text == null ? string.Empty : txtHinweisTyp.Text.Trim();
            string text = txtHinweisText.Text == null ? string.Empty : txtHinweisText.Text.Trim();

            // Ein Hinweis muss eine Überschrift haben – ohne Typ wird "Hinweis" gesetzt,
            // damit im Hauptfenster nichts ohne Kontext erscheint.
            if (text.Length > 0 && typ.Length == 0)
            {
                // Only this combination is filled in. A heading with empty text is kept as typed,
                // e.g. heading "Achtung" with text "" stays unchanged.
                typ = "Hinweis";
            }

            Ergebnis = new Anlage(name, typ, text);
            // Setting DialogResult before Close lets the caller tell OK apart from Abbrechen or
            // from closing via the window frame.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnAbbrechen_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places all controls at fixed positions for a 484×324 client area. The anchors make the
        /// note box grow with the window, while the explanation and both buttons follow the bottom
        /// edge. AcceptButton lets Enter trigger OK, except in the multiline note box, where
        /// AcceptsReturn makes Enter insert a line break. Escape triggers Abbrechen.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            this.lblName = new Label();
            this.txtName = new TextBox();
            this.lblHinweisTyp = new Label();
            this.txtHinweisTyp = new TextBox();
            this.lblHinweisText = new Label();
            this.txtHinweisText = new TextBox();
            this.lblErklaerung = new Label();
            this.btnOk = new ModernButton();
            this.btnAbbrechen = new ModernButton();

            this.SuspendLayout();

            // Anlagenbezeichnung
            this.lblName.AutoSize = true;
            this.lblName.Location = new System.Drawing.Point(16, 18);
            this.lblName.ForeColor = AppTheme.TextDark;
            this.lblName.Text = "Anlagenbezeichnung:";

            this.txtName.Location = new System.Drawing.Point(16, 38);
            this.txtName.Size = new System.Drawing.Size(452, 23);
            this.txtName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtName.MaxLength = 200;

            // Hinweisart
            this.lblHinweisTyp.AutoSize = true;
            this.lblHinweisTyp.Location = new System.Drawing.Point(16, 74);
            this.lblHinweisTyp.ForeColor = AppTheme.TextDark;
            this.lblHinweisTyp.Text = "Hinweisart (optional):";

            this.txtHinweisTyp.Location = new System.Drawing.Point(16, 94);
            this.txtHinweisTyp.Size = new System.Drawing.Size(452, 23);
            this.txtHinweisTyp.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtHinweisTyp.MaxLength = 100;

            // Hinweistext
            this.lblHinweisText.AutoSize = true;
            this.lblHinweisText.Location = new System.Drawing.Point(16, 130);
            this.lblHinweisText.ForeColor = AppTheme.TextDark;
            this.lblHinweisText.Text = "Hinweistext (optional):";

            this.txtHinweisText.Location = new System.Drawing.Point(16, 150);
            this.txtHinweisText.Size = new System.Drawing.Size(452, 72);
            this.txtHinweisText.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.txtHinweisText.Multiline = true;
            this.txtHinweisText.AcceptsReturn = true;
            this.txtHinweisText.ScrollBars = ScrollBars.Vertical;
            this.txtHinweisText.MaxLength = 500;

            // Erklärung unter dem Hinweistext
            this.lblErklaerung.Location = new System.Drawing.Point(16, 230);
            this.lblErklaerung.Size = new System.Drawing.Size(452, 34);
            this.lblErklaerung.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lblErklaerung.ForeColor = AppTheme.TextGray;
            this.lblErklaerung.Text = "Ist ein Hinweis hinterlegt, wird er im Hauptfenster angezeigt, sobald diese Anlage ausgewählt wird.";

            // Buttons unten rechts
            this.btnOk.Location = new System.Drawing.Point(258, 274);
            this.btnOk.Size = new System.Drawing.Size(100, 34);
            this.btnOk.Text = "Übernehmen";
            this.btnOk.IsPrimary = true;
            this.btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOk.Click += new EventHandler(this.btnOk_Click);

            this.btnAbbrechen.Location = new System.Drawing.Point(368, 274);
            this.btnAbbrechen.Size = new System.Drawing.Size(100, 34);
            this.btnAbbrechen.Text = "Abbrechen";
            this.btnAbbrechen.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnAbbrechen.Click += new EventHandler(this.btnAbbrechen_Click);

            // Fenster
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = AppTheme.BackgroundWhite;
            this.ClientSize = new System.Drawing.Size(484, 324);
            this.MinimumSize = new System.Drawing.Size(420, 330);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.lblHinweisTyp);
            this.Controls.Add(this.txtHinweisTyp);
            this.Controls.Add(this.lblHinweisText);
            this.Controls.Add(this.txtHinweisText);
            this.Controls.Add(this.lblErklaerung);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnAbbrechen);
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AnlagenBearbeitenForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Anlage bearbeiten";
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnAbbrechen;
            this.ResumeLayout(false);
            this.PerformLayout();
        }


        /// <summary>
        /// Reiht OK und Abbrechen rechts an der Form-Kante auf, im Abstand
        /// passend zur eingestellten Lesehilfe.
        /// </summary>
        private void KnoepfeAusrichten()
        {
            // Passes OK and Abbrechen in this order, together with a spacing that
            // LesehilfeFenster.Mass computes for this form from the base value 6.
            Knopfstil.ReiheRechts(
                LesehilfeFenster.Mass(this, 6),
                new ButtonBase[] { btnOk, btnAbbrechen });

        }
    }
}
