namespace MCall.Forms
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.GroupBox groupBoxAnrufInfo;
        private System.Windows.Forms.ComboBox cmbAnlagenNr;
        private System.Windows.Forms.Label lblAnlagenNr;

        private System.Windows.Forms.CheckBox chkVerrechenbar;
        private System.Windows.Forms.DateTimePicker dtpUhrzeitBis;
        private System.Windows.Forms.DateTimePicker dtpUhrzeitVon;
        private System.Windows.Forms.DateTimePicker dtpDatum;
        private System.Windows.Forms.Label lblUhrzeitBis;
        private System.Windows.Forms.Label lblUhrzeitVon;
        private System.Windows.Forms.Label lblDatum;

        private System.Windows.Forms.GroupBox groupBoxMitarbeiter;
        private System.Windows.Forms.TextBox txtZusaetzlicheMA;
        private System.Windows.Forms.TextBox txtWerHatSupportBegonnen;
        private System.Windows.Forms.Label lblZusaetzlicheMA;
        private System.Windows.Forms.Label lblWerHatSupportBegonnen;

        private System.Windows.Forms.GroupBox groupBoxProblem;
        private System.Windows.Forms.TextBox txtProblemBeschreibung;
        private System.Windows.Forms.Label lblProblemBeschreibung;
        private System.Windows.Forms.ComboBox cmbWerHatAngerufen;
        private System.Windows.Forms.Label lblWerHatAngerufen;
        private System.Windows.Forms.ComboBox cmbProblemArt;
        private System.Windows.Forms.Label lblProblemArt;
        private System.Windows.Forms.TextBox txtLoesung;
        private System.Windows.Forms.Label lblLoesung;
        private System.Windows.Forms.TextBox txtUrsache;
        private System.Windows.Forms.Label lblUrsache;
        private MCall.UI.ModernButton btnStart;
        private MCall.UI.ModernButton btnSpeichern;
        private MCall.UI.ModernButton btnNeuerEintrag;
        private MCall.UI.ModernButton btnCsvOeffnen;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel lblStatus;
        private System.Windows.Forms.ComboBox cmbAnlageInGarantie;
        private System.Windows.Forms.Label lblAnlageInGarantie;
        private MCall.UI.ModernButton btnStop;
        private System.Windows.Forms.ToolStripStatusLabel lblSpring;
        private System.Windows.Forms.ToolStripStatusLabel lnkHomepage;
        private System.Windows.Forms.ToolStripStatusLabel lblSeparator;
        private System.Windows.Forms.ToolStripStatusLabel lnkLoesungsanfrage;
        private System.Windows.Forms.ToolStripStatusLabel lblSeparator2;
        private System.Windows.Forms.ToolStripStatusLabel lnkInfo;
        private System.Windows.Forms.Panel pnlAnlagenHinweis;
        private System.Windows.Forms.Label lblAnlagenHinweis;

        private void InitializeComponent()
        {
            this.groupBoxAnrufInfo = new System.Windows.Forms.GroupBox();
            this.chkVerrechenbar = new System.Windows.Forms.CheckBox();
            this.dtpUhrzeitBis = new System.Windows.Forms.DateTimePicker();
            this.dtpUhrzeitVon = new System.Windows.Forms.DateTimePicker();
            this.dtpDatum = new System.Windows.Forms.DateTimePicker();
            this.cmbAnlagenNr = new System.Windows.Forms.ComboBox();
            this.lblUhrzeitBis = new System.Windows.Forms.Label();
            this.lblUhrzeitVon = new System.Windows.Forms.Label();
            this.lblDatum = new System.Windows.Forms.Label();
            this.lblAnlagenNr = new System.Windows.Forms.Label();
            this.groupBoxMitarbeiter = new System.Windows.Forms.GroupBox();
            this.txtZusaetzlicheMA = new System.Windows.Forms.TextBox();
            this.txtWerHatSupportBegonnen = new System.Windows.Forms.TextBox();
            this.lblZusaetzlicheMA = new System.Windows.Forms.Label();
            this.lblWerHatSupportBegonnen = new System.Windows.Forms.Label();
            this.groupBoxProblem = new System.Windows.Forms.GroupBox();
            this.cmbAnlageInGarantie = new System.Windows.Forms.ComboBox();
            this.lblAnlageInGarantie = new System.Windows.Forms.Label();
            this.txtLoesung = new System.Windows.Forms.TextBox();
            this.lblLoesung = new System.Windows.Forms.Label();
            this.txtUrsache = new System.Windows.Forms.TextBox();
            this.lblUrsache = new System.Windows.Forms.Label();
            this.txtProblemBeschreibung = new System.Windows.Forms.TextBox();
            this.lblProblemBeschreibung = new System.Windows.Forms.Label();
            this.cmbWerHatAngerufen = new System.Windows.Forms.ComboBox();
            this.lblWerHatAngerufen = new System.Windows.Forms.Label();
            this.cmbProblemArt = new System.Windows.Forms.ComboBox();
            this.lblProblemArt = new System.Windows.Forms.Label();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblSpring = new System.Windows.Forms.ToolStripStatusLabel();
            this.lnkHomepage = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblSeparator = new System.Windows.Forms.ToolStripStatusLabel();
            this.lnkLoesungsanfrage = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblSeparator2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.lnkInfo = new System.Windows.Forms.ToolStripStatusLabel();
            this.pnlAnlagenHinweis = new System.Windows.Forms.Panel();
            this.lblAnlagenHinweis = new System.Windows.Forms.Label();
            this.btnStop = new MCall.UI.ModernButton();
            this.btnCsvOeffnen = new MCall.UI.ModernButton();
            this.btnNeuerEintrag = new MCall.UI.ModernButton();
            this.btnSpeichern = new MCall.UI.ModernButton();
            this.btnStart = new MCall.UI.ModernButton();
            this.groupBoxAnrufInfo.SuspendLayout();
            this.groupBoxMitarbeiter.SuspendLayout();
            this.groupBoxProblem.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.pnlAnlagenHinweis.SuspendLayout();
            this.SuspendLayout();
            //
            // groupBoxAnrufInfo
            //
            this.groupBoxAnrufInfo.Controls.Add(this.chkVerrechenbar);
            this.groupBoxAnrufInfo.Controls.Add(this.dtpUhrzeitBis);
            this.groupBoxAnrufInfo.Controls.Add(this.dtpUhrzeitVon);
            this.groupBoxAnrufInfo.Controls.Add(this.dtpDatum);
            this.groupBoxAnrufInfo.Controls.Add(this.cmbAnlagenNr);
            this.groupBoxAnrufInfo.Controls.Add(this.lblUhrzeitBis);
            this.groupBoxAnrufInfo.Controls.Add(this.lblUhrzeitVon);
            this.groupBoxAnrufInfo.Controls.Add(this.lblDatum);
            this.groupBoxAnrufInfo.Controls.Add(this.lblAnlagenNr);
            this.groupBoxAnrufInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxAnrufInfo.Location = new System.Drawing.Point(18, 45);
            this.groupBoxAnrufInfo.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.groupBoxAnrufInfo.Name = "groupBoxAnrufInfo";
            this.groupBoxAnrufInfo.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.groupBoxAnrufInfo.Size = new System.Drawing.Size(1140, 104);
            this.groupBoxAnrufInfo.TabIndex = 0;
            this.groupBoxAnrufInfo.TabStop = false;
            this.groupBoxAnrufInfo.Text = "Anruf-Information";
            //
            // chkVerrechenbar
            //
            this.chkVerrechenbar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chkVerrechenbar.AutoSize = true;
            this.chkVerrechenbar.Location = new System.Drawing.Point(900, 65);
            this.chkVerrechenbar.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.chkVerrechenbar.Name = "chkVerrechenbar";
            this.chkVerrechenbar.Size = new System.Drawing.Size(132, 24);
            this.chkVerrechenbar.TabIndex = 8;
            this.chkVerrechenbar.Text = "Verrechenbar";
            this.chkVerrechenbar.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.chkVerrechenbar.UseVisualStyleBackColor = true;
            //
            // dtpUhrzeitBis
            //
            this.dtpUhrzeitBis.CustomFormat = "HH:mm:ss";
            this.dtpUhrzeitBis.Enabled = false;
            this.dtpUhrzeitBis.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpUhrzeitBis.Location = new System.Drawing.Point(752, 65);
            this.dtpUhrzeitBis.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.dtpUhrzeitBis.Name = "dtpUhrzeitBis";
            this.dtpUhrzeitBis.ShowUpDown = true;
            this.dtpUhrzeitBis.Size = new System.Drawing.Size(116, 26);
            this.dtpUhrzeitBis.TabIndex = 7;
            //
            // dtpUhrzeitVon
            //
            this.dtpUhrzeitVon.CustomFormat = "HH:mm:ss";
            this.dtpUhrzeitVon.Enabled = false;
            this.dtpUhrzeitVon.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpUhrzeitVon.Location = new System.Drawing.Point(580, 65);
            this.dtpUhrzeitVon.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.dtpUhrzeitVon.Name = "dtpUhrzeitVon";
            this.dtpUhrzeitVon.ShowUpDown = true;
            this.dtpUhrzeitVon.Size = new System.Drawing.Size(120, 26);
            this.dtpUhrzeitVon.TabIndex = 6;
            //
            // dtpDatum
            //
            this.dtpDatum.CustomFormat = "dd.MM.yyyy";
            this.dtpDatum.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpDatum.Location = new System.Drawing.Point(394, 65);
            this.dtpDatum.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.dtpDatum.Name = "dtpDatum";
            this.dtpDatum.Size = new System.Drawing.Size(134, 26);
            this.dtpDatum.TabIndex = 5;
            this.dtpDatum.Value = new System.DateTime(2026, 3, 25, 5, 58, 51, 51);
            //
            // cmbAnlagenNr
            //
            this.cmbAnlagenNr.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.cmbAnlagenNr.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cmbAnlagenNr.FormattingEnabled = true;
            this.cmbAnlagenNr.Location = new System.Drawing.Point(22, 63);
            this.cmbAnlagenNr.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbAnlagenNr.Name = "cmbAnlagenNr";
            this.cmbAnlagenNr.Size = new System.Drawing.Size(298, 28);
            this.cmbAnlagenNr.TabIndex = 4;
            this.cmbAnlagenNr.SelectedIndexChanged += new System.EventHandler(this.cmbAnlagenNr_SelectedIndexChanged);
            this.cmbAnlagenNr.TextChanged += new System.EventHandler(this.cmbAnlagenNr_TextChanged);
            this.cmbAnlagenNr.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cmbAnlagenNr_KeyDown);
            this.cmbAnlagenNr.Leave += new System.EventHandler(this.cmbAnlagenNr_Leave);
            //
            // lblUhrzeitBis
            //
            this.lblUhrzeitBis.AutoSize = true;
            this.lblUhrzeitBis.Location = new System.Drawing.Point(752, 40);
            this.lblUhrzeitBis.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblUhrzeitBis.Name = "lblUhrzeitBis";
            this.lblUhrzeitBis.Size = new System.Drawing.Size(35, 20);
            this.lblUhrzeitBis.TabIndex = 3;
            this.lblUhrzeitBis.Text = "Bis:";
            //
            // lblUhrzeitVon
            //
            this.lblUhrzeitVon.AutoSize = true;
            this.lblUhrzeitVon.Location = new System.Drawing.Point(580, 40);
            this.lblUhrzeitVon.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblUhrzeitVon.Name = "lblUhrzeitVon";
            this.lblUhrzeitVon.Size = new System.Drawing.Size(97, 20);
            this.lblUhrzeitVon.TabIndex = 2;
            this.lblUhrzeitVon.Text = "Uhrzeit Von:";
            //
            // lblDatum
            //
            this.lblDatum.AutoSize = true;
            this.lblDatum.Location = new System.Drawing.Point(394, 40);
            this.lblDatum.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblDatum.Name = "lblDatum";
            this.lblDatum.Size = new System.Drawing.Size(61, 20);
            this.lblDatum.TabIndex = 1;
            this.lblDatum.Text = "Datum:";
            //
            // lblAnlagenNr
            //
            this.lblAnlagenNr.AutoSize = true;
            this.lblAnlagenNr.Location = new System.Drawing.Point(18, 40);
            this.lblAnlagenNr.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblAnlagenNr.Name = "lblAnlagenNr";
            this.lblAnlagenNr.Size = new System.Drawing.Size(92, 20);
            this.lblAnlagenNr.TabIndex = 0;
            this.lblAnlagenNr.Text = "AnlagenNr.:";
            //
            // groupBoxMitarbeiter
            //
            this.groupBoxMitarbeiter.Controls.Add(this.txtZusaetzlicheMA);
            this.groupBoxMitarbeiter.Controls.Add(this.txtWerHatSupportBegonnen);
            this.groupBoxMitarbeiter.Controls.Add(this.lblZusaetzlicheMA);
            this.groupBoxMitarbeiter.Controls.Add(this.lblWerHatSupportBegonnen);
            this.groupBoxMitarbeiter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxMitarbeiter.Location = new System.Drawing.Point(18, 159);
            this.groupBoxMitarbeiter.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.groupBoxMitarbeiter.Name = "groupBoxMitarbeiter";
            this.groupBoxMitarbeiter.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.groupBoxMitarbeiter.Size = new System.Drawing.Size(1140, 116);
            this.groupBoxMitarbeiter.TabIndex = 1;
            this.groupBoxMitarbeiter.TabStop = false;
            this.groupBoxMitarbeiter.Text = "Mitarbeiter";
            //
            // txtZusaetzlicheMA
            //
            this.txtZusaetzlicheMA.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtZusaetzlicheMA.Location = new System.Drawing.Point(394, 74);
            this.txtZusaetzlicheMA.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.txtZusaetzlicheMA.Name = "txtZusaetzlicheMA";
            this.txtZusaetzlicheMA.Size = new System.Drawing.Size(718, 26);
            this.txtZusaetzlicheMA.TabIndex = 3;
            this.txtZusaetzlicheMA.TextChanged += new System.EventHandler(this.TextBox_TextChanged);
            //
            // txtWerHatSupportBegonnen
            //
            this.txtWerHatSupportBegonnen.Location = new System.Drawing.Point(22, 74);
            this.txtWerHatSupportBegonnen.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.txtWerHatSupportBegonnen.Name = "txtWerHatSupportBegonnen";
            this.txtWerHatSupportBegonnen.Size = new System.Drawing.Size(298, 26);
            this.txtWerHatSupportBegonnen.TabIndex = 2;
            this.txtWerHatSupportBegonnen.TextChanged += new System.EventHandler(this.TextBox_TextChanged);
            //
            // lblZusaetzlicheMA
            //
            this.lblZusaetzlicheMA.AutoSize = true;
            this.lblZusaetzlicheMA.Location = new System.Drawing.Point(390, 49);
            this.lblZusaetzlicheMA.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblZusaetzlicheMA.Name = "lblZusaetzlicheMA";
            this.lblZusaetzlicheMA.Size = new System.Drawing.Size(173, 20);
            this.lblZusaetzlicheMA.TabIndex = 1;
            this.lblZusaetzlicheMA.Text = "Zusätzliche Mitarbeiter:";
            //
            // lblWerHatSupportBegonnen
            //
            this.lblWerHatSupportBegonnen.AutoSize = true;
            this.lblWerHatSupportBegonnen.Location = new System.Drawing.Point(18, 49);
            this.lblWerHatSupportBegonnen.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblWerHatSupportBegonnen.Name = "lblWerHatSupportBegonnen";
            this.lblWerHatSupportBegonnen.Size = new System.Drawing.Size(237, 20);
            this.lblWerHatSupportBegonnen.TabIndex = 0;
            this.lblWerHatSupportBegonnen.Text = "Wer hat den Support begonnen:";
            //
            // groupBoxProblem
            //
            this.groupBoxProblem.Controls.Add(this.cmbAnlageInGarantie);
            this.groupBoxProblem.Controls.Add(this.lblAnlageInGarantie);
            this.groupBoxProblem.Controls.Add(this.txtLoesung);
            this.groupBoxProblem.Controls.Add(this.lblLoesung);
            this.groupBoxProblem.Controls.Add(this.txtUrsache);
            this.groupBoxProblem.Controls.Add(this.lblUrsache);
            this.groupBoxProblem.Controls.Add(this.txtProblemBeschreibung);
            this.groupBoxProblem.Controls.Add(this.lblProblemBeschreibung);
            this.groupBoxProblem.Controls.Add(this.cmbWerHatAngerufen);
            this.groupBoxProblem.Controls.Add(this.lblWerHatAngerufen);
            this.groupBoxProblem.Controls.Add(this.cmbProblemArt);
            this.groupBoxProblem.Controls.Add(this.lblProblemArt);
            this.groupBoxProblem.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxProblem.Location = new System.Drawing.Point(18, 285);
            this.groupBoxProblem.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.groupBoxProblem.Name = "groupBoxProblem";
            this.groupBoxProblem.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.groupBoxProblem.Size = new System.Drawing.Size(1140, 536);
            this.groupBoxProblem.TabIndex = 2;
            this.groupBoxProblem.TabStop = false;
            this.groupBoxProblem.Text = "Problem-Details";
            //
            // cmbAnlageInGarantie
            //
            this.cmbAnlageInGarantie.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.cmbAnlageInGarantie.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbAnlageInGarantie.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cmbAnlageInGarantie.FormattingEnabled = true;
            this.cmbAnlageInGarantie.Items.AddRange(new object[] {
            "Ja",
            "Nein",
            "Unbekannt"});
            this.cmbAnlageInGarantie.Location = new System.Drawing.Point(870, 69);
            this.cmbAnlageInGarantie.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbAnlageInGarantie.Name = "cmbAnlageInGarantie";
            this.cmbAnlageInGarantie.Size = new System.Drawing.Size(242, 28);
            this.cmbAnlageInGarantie.TabIndex = 11;
            this.cmbAnlageInGarantie.TextChanged += new System.EventHandler(this.ComboBox_TextChanged);
            //
            // lblAnlageInGarantie
            //
            this.lblAnlageInGarantie.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblAnlageInGarantie.AutoSize = true;
            this.lblAnlageInGarantie.Location = new System.Drawing.Point(866, 44);
            this.lblAnlageInGarantie.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblAnlageInGarantie.Name = "lblAnlageInGarantie";
            this.lblAnlageInGarantie.Size = new System.Drawing.Size(145, 20);
            this.lblAnlageInGarantie.TabIndex = 10;
            this.lblAnlageInGarantie.Text = "Anlage in Garantie:";
            //
            // txtLoesung
            //
            this.txtLoesung.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLoesung.Location = new System.Drawing.Point(22, 393);
            this.txtLoesung.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.txtLoesung.Multiline = true;
            this.txtLoesung.Name = "txtLoesung";
            this.txtLoesung.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtLoesung.Size = new System.Drawing.Size(1090, 102);
            this.txtLoesung.TabIndex = 9;
            this.txtLoesung.TextChanged += new System.EventHandler(this.TextBox_TextChanged);
            //
            // lblLoesung
            //
            this.lblLoesung.AutoSize = true;
            this.lblLoesung.Location = new System.Drawing.Point(18, 367);
            this.lblLoesung.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblLoesung.Name = "lblLoesung";
            this.lblLoesung.Size = new System.Drawing.Size(66, 20);
            this.lblLoesung.TabIndex = 8;
            this.lblLoesung.Text = "Lösung:";
            //
            // txtUrsache
            //
            this.txtUrsache.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtUrsache.Location = new System.Drawing.Point(22, 257);
            this.txtUrsache.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.txtUrsache.Multiline = true;
            this.txtUrsache.Name = "txtUrsache";
            this.txtUrsache.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtUrsache.Size = new System.Drawing.Size(1090, 102);
            this.txtUrsache.TabIndex = 7;
            this.txtUrsache.TextChanged += new System.EventHandler(this.TextBox_TextChanged);
            //
            // lblUrsache
            //
            this.lblUrsache.AutoSize = true;
            this.lblUrsache.Location = new System.Drawing.Point(18, 233);
            this.lblUrsache.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblUrsache.Name = "lblUrsache";
            this.lblUrsache.Size = new System.Drawing.Size(73, 20);
            this.lblUrsache.TabIndex = 6;
            this.lblUrsache.Text = "Ursache:";
            //
            // txtProblemBeschreibung
            //
            this.txtProblemBeschreibung.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtProblemBeschreibung.Location = new System.Drawing.Point(22, 128);
            this.txtProblemBeschreibung.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.txtProblemBeschreibung.Multiline = true;
            this.txtProblemBeschreibung.Name = "txtProblemBeschreibung";
            this.txtProblemBeschreibung.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtProblemBeschreibung.Size = new System.Drawing.Size(1090, 102);
            this.txtProblemBeschreibung.TabIndex = 5;
            this.txtProblemBeschreibung.TextChanged += new System.EventHandler(this.TextBox_TextChanged);
            //
            // lblProblemBeschreibung
            //
            this.lblProblemBeschreibung.AutoSize = true;
            this.lblProblemBeschreibung.Location = new System.Drawing.Point(18, 102);
            this.lblProblemBeschreibung.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblProblemBeschreibung.Name = "lblProblemBeschreibung";
            this.lblProblemBeschreibung.Size = new System.Drawing.Size(173, 20);
            this.lblProblemBeschreibung.TabIndex = 4;
            this.lblProblemBeschreibung.Text = "Problem Beschreibung:";
            //
            // cmbWerHatAngerufen
            //
            this.cmbWerHatAngerufen.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.cmbWerHatAngerufen.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cmbWerHatAngerufen.FormattingEnabled = true;
            this.cmbWerHatAngerufen.Items.AddRange(new object[] {
            "Händler",
            "Intern",
            "Kunde",
            "Wir"});
            this.cmbWerHatAngerufen.Location = new System.Drawing.Point(488, 69);
            this.cmbWerHatAngerufen.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbWerHatAngerufen.Name = "cmbWerHatAngerufen";
            this.cmbWerHatAngerufen.Size = new System.Drawing.Size(355, 28);
            this.cmbWerHatAngerufen.TabIndex = 3;
            this.cmbWerHatAngerufen.TextChanged += new System.EventHandler(this.ComboBox_TextChanged);
            //
            // lblWerHatAngerufen
            //
            this.lblWerHatAngerufen.AutoSize = true;
            this.lblWerHatAngerufen.Location = new System.Drawing.Point(483, 44);
            this.lblWerHatAngerufen.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblWerHatAngerufen.Name = "lblWerHatAngerufen";
            this.lblWerHatAngerufen.Size = new System.Drawing.Size(266, 20);
            this.lblWerHatAngerufen.TabIndex = 2;
            this.lblWerHatAngerufen.Text = "Wer hat angerufen (Kunde/Händler):";
            //
            // cmbProblemArt
            //
            this.cmbProblemArt.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.cmbProblemArt.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cmbProblemArt.FormattingEnabled = true;
            this.cmbProblemArt.Items.AddRange(new object[] {
            "Anfrage",
            "Bedienungsfehler",
            "Betreuung",
            "Elektrisch",
            "Inbetriebnahme",
            "Konfiguration",
            "Mechanisch",
            "Nachbetreuung",
            "Software",
            "Sonstiges"});
            this.cmbProblemArt.Location = new System.Drawing.Point(22, 69);
            this.cmbProblemArt.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbProblemArt.Name = "cmbProblemArt";
            this.cmbProblemArt.Size = new System.Drawing.Size(440, 28);
            this.cmbProblemArt.TabIndex = 1;
            this.cmbProblemArt.TextChanged += new System.EventHandler(this.ComboBox_TextChanged);
            //
            // lblProblemArt
            //
            this.lblProblemArt.AutoSize = true;
            this.lblProblemArt.Location = new System.Drawing.Point(18, 44);
            this.lblProblemArt.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblProblemArt.Name = "lblProblemArt";
            this.lblProblemArt.Size = new System.Drawing.Size(96, 20);
            this.lblProblemArt.TabIndex = 0;
            this.lblProblemArt.Text = "Problem Art:";
            //
            // statusStrip1
            //
            this.statusStrip1.ImageScalingSize = new System.Drawing.Size(28, 28);
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblStatus,
            this.lblSpring,
            this.lnkHomepage,
            this.lblSeparator,
            this.lnkLoesungsanfrage,
            this.lblSeparator2,
            this.lnkInfo});
            this.statusStrip1.Location = new System.Drawing.Point(0, 916);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Padding = new System.Windows.Forms.Padding(2, 0, 21, 0);
            this.statusStrip1.Size = new System.Drawing.Size(1176, 32);
            this.statusStrip1.TabIndex = 8;
            this.statusStrip1.Text = "statusStrip1";
            //
            // lblStatus
            //
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(56, 25);
            this.lblStatus.Text = "Bereit";
            this.lblSpring.Name = "lblSpring";
            this.lblSpring.Size = new System.Drawing.Size(746, 25);
            this.lblSpring.Spring = true;
            this.lnkHomepage.IsLink = true;
            this.lnkHomepage.LinkColor = System.Drawing.Color.FromArgb(33, 150, 243);
            this.lnkHomepage.Name = "lnkHomepage";
            this.lnkHomepage.Size = new System.Drawing.Size(174, 25);
            this.lnkHomepage.Text = "herstellerseite.example";
            this.lnkHomepage.Click += new System.EventHandler(this.lnkHomepage_Click);
            this.lblSeparator.ForeColor = System.Drawing.Color.FromArgb(189, 189, 189);
            this.lblSeparator.Name = "lblSeparator";
            this.lblSeparator.Size = new System.Drawing.Size(16, 25);
            this.lblSeparator.Text = "|";
            this.lnkLoesungsanfrage.IsLink = true;
            this.lnkLoesungsanfrage.LinkColor = System.Drawing.Color.FromArgb(33, 150, 243);
            this.lnkLoesungsanfrage.Name = "lnkLoesungsanfrage";
            this.lnkLoesungsanfrage.Size = new System.Drawing.Size(161, 25);
            this.lnkLoesungsanfrage.Text = "Software-Idee?";
            this.lnkLoesungsanfrage.Click += new System.EventHandler(this.lnkLoesungsanfrage_Click);
            this.lblSeparator2.ForeColor = System.Drawing.Color.FromArgb(189, 189, 189);
            this.lblSeparator2.Name = "lblSeparator2";
            this.lblSeparator2.Size = new System.Drawing.Size(16, 25);
            this.lblSeparator2.Text = "|";
            this.lnkInfo.IsLink = true;
            this.lnkInfo.LinkColor = System.Drawing.Color.FromArgb(33, 150, 243);
            this.lnkInfo.Name = "lnkInfo";
            this.lnkInfo.Size = new System.Drawing.Size(60, 25);
            this.lnkInfo.Text = "Info";
            this.lnkInfo.Click += new System.EventHandler(this.lnkInfo_Click);
            //
            // pnlAnlagenHinweis
            //
            this.pnlAnlagenHinweis.BackColor = System.Drawing.Color.FromArgb(255, 243, 224);
            this.pnlAnlagenHinweis.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlAnlagenHinweis.Controls.Add(this.lblAnlagenHinweis);
            this.pnlAnlagenHinweis.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlAnlagenHinweis.Location = new System.Drawing.Point(0, 0);
            this.pnlAnlagenHinweis.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.pnlAnlagenHinweis.Name = "pnlAnlagenHinweis";
            this.pnlAnlagenHinweis.Size = new System.Drawing.Size(1176, 48);
            this.pnlAnlagenHinweis.TabIndex = 10;
            this.pnlAnlagenHinweis.Visible = false;
            //
            // lblAnlagenHinweis
            //
            this.lblAnlagenHinweis.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblAnlagenHinweis.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.lblAnlagenHinweis.ForeColor = System.Drawing.Color.FromArgb(230, 81, 0);
            this.lblAnlagenHinweis.Location = new System.Drawing.Point(0, 0);
            this.lblAnlagenHinweis.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblAnlagenHinweis.Name = "lblAnlagenHinweis";
            this.lblAnlagenHinweis.Padding = new System.Windows.Forms.Padding(15, 0, 15, 0);
            this.lblAnlagenHinweis.Size = new System.Drawing.Size(1174, 46);
            this.lblAnlagenHinweis.TabIndex = 0;
            this.lblAnlagenHinweis.Text = "Hinweis";
            this.lblAnlagenHinweis.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // btnStop
            //
            this.btnStop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnStop.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
            this.btnStop.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnStop.CustomBackColor = null;
            this.btnStop.Enabled = false;
            this.btnStop.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnStop.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.btnStop.ForeColor = System.Drawing.Color.FromArgb(33, 33, 33);
            this.btnStop.IsPrimary = false;
            this.btnStop.Location = new System.Drawing.Point(210, 842);
            this.btnStop.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(180, 54);
            this.btnStop.TabIndex = 9;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            //
            // btnCsvOeffnen
            //
            this.btnCsvOeffnen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnCsvOeffnen.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
            this.btnCsvOeffnen.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnCsvOeffnen.CustomBackColor = null;
            this.btnCsvOeffnen.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCsvOeffnen.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.btnCsvOeffnen.ForeColor = System.Drawing.Color.FromArgb(33, 33, 33);
            this.btnCsvOeffnen.IsPrimary = false;
            this.btnCsvOeffnen.Location = new System.Drawing.Point(978, 842);
            this.btnCsvOeffnen.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnCsvOeffnen.Name = "btnCsvOeffnen";
            this.btnCsvOeffnen.Size = new System.Drawing.Size(180, 54);
            this.btnCsvOeffnen.TabIndex = 7;
            this.btnCsvOeffnen.Text = "CSV öffnen";
            this.btnCsvOeffnen.UseVisualStyleBackColor = true;
            this.btnCsvOeffnen.Click += new System.EventHandler(this.btnCsvOeffnen_Click);
            //
            // btnNeuerEintrag
            //
            this.btnNeuerEintrag.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnNeuerEintrag.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
            this.btnNeuerEintrag.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnNeuerEintrag.CustomBackColor = null;
            this.btnNeuerEintrag.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnNeuerEintrag.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.btnNeuerEintrag.ForeColor = System.Drawing.Color.FromArgb(33, 33, 33);
            this.btnNeuerEintrag.IsPrimary = false;
            this.btnNeuerEintrag.Location = new System.Drawing.Point(594, 842);
            this.btnNeuerEintrag.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnNeuerEintrag.Name = "btnNeuerEintrag";
            this.btnNeuerEintrag.Size = new System.Drawing.Size(180, 54);
            this.btnNeuerEintrag.TabIndex = 5;
            this.btnNeuerEintrag.Text = "Neuer Eintrag";
            this.btnNeuerEintrag.UseVisualStyleBackColor = true;
            this.btnNeuerEintrag.Click += new System.EventHandler(this.btnNeuerEintrag_Click);
            //
            // btnSpeichern
            //
            this.btnSpeichern.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnSpeichern.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
            this.btnSpeichern.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnSpeichern.CustomBackColor = null;
            this.btnSpeichern.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSpeichern.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.btnSpeichern.ForeColor = System.Drawing.Color.FromArgb(33, 33, 33);
            this.btnSpeichern.IsPrimary = false;
            this.btnSpeichern.Location = new System.Drawing.Point(402, 842);
            this.btnSpeichern.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnSpeichern.Name = "btnSpeichern";
            this.btnSpeichern.Size = new System.Drawing.Size(180, 54);
            this.btnSpeichern.TabIndex = 4;
            this.btnSpeichern.Text = "Speichern";
            this.btnSpeichern.UseVisualStyleBackColor = true;
            this.btnSpeichern.Click += new System.EventHandler(this.btnSpeichern_Click);
            //
            // btnStart
            //
            this.btnStart.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnStart.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
            this.btnStart.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnStart.CustomBackColor = null;
            this.btnStart.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnStart.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.btnStart.ForeColor = System.Drawing.Color.FromArgb(33, 33, 33);
            this.btnStart.IsPrimary = false;
            this.btnStart.Location = new System.Drawing.Point(18, 842);
            this.btnStart.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(180, 54);
            this.btnStart.TabIndex = 3;
            this.btnStart.Text = "Start";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            //
            // MainForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(1176, 948);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.btnCsvOeffnen);
            this.Controls.Add(this.btnNeuerEintrag);
            this.Controls.Add(this.btnSpeichern);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.groupBoxProblem);
            this.Controls.Add(this.groupBoxMitarbeiter);
            this.Controls.Add(this.groupBoxAnrufInfo);
            this.Controls.Add(this.pnlAnlagenHinweis);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = true;
            this.MinimumSize = new System.Drawing.Size(760, 520);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "M-Call - Support Protokollierung";
            this.groupBoxAnrufInfo.ResumeLayout(false);
            this.groupBoxAnrufInfo.PerformLayout();
            this.groupBoxMitarbeiter.ResumeLayout(false);
            this.groupBoxMitarbeiter.PerformLayout();
            this.groupBoxProblem.ResumeLayout(false);
            this.groupBoxProblem.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.pnlAnlagenHinweis.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
