/*
 * Paints a flat button entirely itself: the fill comes from a custom color if set, otherwise from
 * the kind, lightened under the mouse and fixed gray when disabled. The label color follows the
 * fill's brightness, and an optional symbol and the text are centered as one group. Every setter
 * and the mouse enter and leave handlers invalidate, so the next paint shows the change.
 * GetPreferredSize uses the same symbol size and gap as painting.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using M_Tools;

namespace MCall.UI
{
    /// <summary>
    /// Flacher Knopf, gefärbt nach seiner Art oder einer eigenen Farbe, mit
    /// einem Symbol links vom Text.
    /// </summary>
    public class ModernButton : Button
    {
        private Knopfart _art = Knopfart.Neben;
        private Color? _customBackColor;
        private string _symbol;
        private bool _unterMaus;

        public ModernButton()
        {
            // UserPaint with double buffering lets OnPaint draw everything without flicker, and
            // ResizeRedraw repaints after resizing so the centering stays right.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            Cursor = Cursors.Hand;
        }

        [DefaultValue(Knopfart.Neben)]
        public Knopfart Art
        {
            get { return _art; }
            set { _art = value; Invalidate(); }
        }

        /// <summary>Ein Hauptknopf ist ein Knopf der Art <see cref="Knopfart.Haupt"/>.</summary>
        [DefaultValue(false)]
        public bool IsPrimary
        {
            get { return _art == Knopfart.Haupt; }
            // Setting false only demotes a Haupt button to Neben; Erfolg or Gefahr stay unchanged.
            set
            {
                if (value) Art = Knopfart.Haupt;
                else if (_art == Knopfart.Haupt) Art = Knopfart.Neben;
            }
        }

        /// <summary>Eigene Farbe aus den Einstellungen; gesetzt geht sie der Farbe der Art vor.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color? CustomBackColor
        {
            get { return _customBackColor; }
            set { _customBackColor = value; Invalidate(); }
        }

        /// <summary>Name des Symbols links vom Text, null für keines.</summary>
        [DefaultValue(null)]
        public string Symbol
        {
            get { return _symbol; }
            set { _symbol = value; Invalidate(); }
        }

        /// <summary>Die Hintergrundfarbe, wie sie gerade gezeichnet wird.</summary>
        private Color Flaechenfarbe
        {
            get
            {
                // A disabled button ignores both the custom color and hovering.
                if (!Enabled) return Color.FromArgb(238, 238, 238);
                Color grund = _customBackColor ?? ArtFarbe(_art);
                return _unterMaus ? ControlPaint.Light(grund, 0.4f) : grund;
            }
        }

        private static Color ArtFarbe(Knopfart art)
        {
            switch (art)
            {
                case Knopfart.Haupt: return AppTheme.ButtonPrimary;
                case Knopfart.Erfolg: return AppTheme.ButtonSuccess;
                case Knopfart.Gefahr: return AppTheme.ErrorRed;
                default: return AppTheme.ButtonSecondary;
            }
        }

        /// <summary>
        /// The symbol is a square whose side equals the font height, and the gap to the text is
        /// half of it.
        /// </summary>
        private int Symbolgroesse => Font.Height;

        public override Size GetPreferredSize(Size proposedSize)
        {
            Size text = TextRenderer.MeasureText(Text ?? string.Empty, Font);
            // Example: Font.Height 16, text 60×16 and a symbol give symbol 16+8=24, width
            // 60+24+32+Padding.Horizontal and height max(16,16)+16=32.
            int symbol = string.IsNullOrEmpty(_symbol) ? 0
                : Symbolgroesse + (string.IsNullOrEmpty(Text) ? 0 : Symbolgroesse / 2);
            return new Size(text.Width + symbol + 2 * Font.Height + Padding.Horizontal,
                Math.Max(text.Height, Symbolgroesse) + Font.Height);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            _unterMaus = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _unterMaus = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Color grund = Flaechenfarbe;
            // Perceived brightness with weights 0.299/0.587/0.114: ButtonPrimary (33,150,243)
            // gives about 0.49, so its label is white, while ButtonSecondary (224 gray) gives
            // about 0.88 and gets TextDark.
            double helligkeit = (0.299 * grund.R + 0.587 * grund.G + 0.114 * grund.B) / 255;
            Color schrift = !Enabled ? AppTheme.TextGray : helligkeit > 0.6 ? AppTheme.TextDark : Color.White;

            e.Graphics.Clear(Parent?.BackColor ?? BackColor);
            using (var pinsel = new SolidBrush(grund))
            {
                e.Graphics.FillRectangle(pinsel, ClientRectangle);
            }

            // Symbol und Text als Gruppe mittig.
            bool mitSymbol = !string.IsNullOrEmpty(_symbol);
            bool mitText = !string.IsNullOrEmpty(Text);
            int groesse = Symbolgroesse;
            int textBreite = mitText ? TextRenderer.MeasureText(e.Graphics, Text, Font, Size.Empty, TextFormatFlags.NoPadding).Width : 0;
            int luecke = mitSymbol && mitText ? groesse / 2 : 0;
            int gesamt = (mitSymbol ? groesse : 0) + luecke + textBreite;
            // Clamped at zero, so content wider than the button starts at the left edge instead of
            // a negative x.
            int links = Math.Max(0, (Width - gesamt) / 2);
            if (mitSymbol)
            {
                Symbole.Zeichne(e.Graphics, _symbol, new RectangleF(links, (Height - groesse) / 2f, groesse, groesse), schrift);
                links += groesse + luecke;
            }
            if (mitText)
            {
                // The text box runs to the right edge, and EndEllipsis cuts off text that does not
                // fit.
                TextRenderer.DrawText(e.Graphics, Text, Font,
                    new Rectangle(links, 0, Math.Max(0, Width - links), Height), schrift,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.NoPadding | TextFormatFlags.EndEllipsis);
            }
            if (Focused && ShowFocusCues)
            {
                Rectangle rahmen = ClientRectangle;
                // The focus rectangle sits 3 pixels inside the edge and uses the label and fill
                // colors, so it stays visible on any fill.
                rahmen.Inflate(-3, -3);
                ControlPaint.DrawFocusRectangle(e.Graphics, rahmen, schrift, grund);
            }
        }
    }
}
