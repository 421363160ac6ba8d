namespace MCall.Models
{
    /// <summary>
    /// Eine Anlage (Gerät/Konto), die in der Anlagen-Auswahl erscheint.
    /// <para>
    /// Neben der Bezeichnung kann jede Anlage einen Hinweis tragen, der im
    /// Hauptfenster angezeigt wird, sobald diese Anlage gewählt ist –
    /// etwa "Ticket erforderlich" oder eine Besonderheit zur Abrechnung.
    /// </para>
    /// </summary>
    public class Anlage
    {
        /// <summary>Bezeichnung der Anlage</summary>
        public string Name { get; set; }

        /// <summary>
        /// Kurze Überschrift des Hinweises, z.B. "Ticket erforderlich", "Achtung", "Sonderregelung".
        /// Leer, wenn kein Hinweis hinterlegt ist.
        /// </summary>
        public string HinweisTyp { get; set; }

        /// <summary>
        /// Inhalt des Hinweises, z.B. "Für diese Anlage ein Infoblatt
        /// erstellen und zur Rechnung legen."
        /// Leer, wenn kein Hinweis hinterlegt ist.
        /// </summary>
        public string HinweisText { get; set; }

        /// <summary>
        /// Standard-Konstruktor für eine leere Anlage.
        /// </summary>
        public Anlage()
        {
            Name = string.Empty;
            HinweisTyp = string.Empty;
            HinweisText = string.Empty;
        }

        /// <summary>
        /// Same as the three-argument form with an empty hint, so HatHinweis is false.
        /// </summary>
        public Anlage(string name)
            : this(name, string.Empty, string.Empty)
        {
        }

        public Anlage(string name, string hinweisTyp, string hinweisText)
        {
            // Null arguments become empty strings, so a newly constructed Anlage never holds null
            // in these fields.
            Name = name ?? string.Empty;
            HinweisTyp = hinweisTyp ?? string.Empty;
            HinweisText = hinweisText ?? string.Empty;
        }

        /// <summary>True, wenn zu dieser Anlage ein Hinweis hinterlegt ist.</summary>
        public bool HatHinweis
        {
            // Either field alone is enough. Values made only of whitespace count as no hint:
            // HinweisTyp "  " with an empty HinweisText gives false.
            get { return !string.IsNullOrWhiteSpace(HinweisTyp) || !string.IsNullOrWhiteSpace(HinweisText); }
        }

        /// <summary>
        /// Lists that show their items through ToString display only the name, without the hint.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
