namespace MCall.UI
{
    /// <summary>
    /// Art eines Knopfs, bestimmt seine Farbe.
    /// </summary>
    public enum Knopfart
    {
        /// <summary>Nebensächlich, hellgrau.</summary>
        Neben,
        /// <summary>Das Wichtigste im Fenster, blau.</summary>
        Haupt,
        /// <summary>Etwas beginnt, grün.</summary>
        Erfolg,
        /// <summary>Etwas endet oder geht verloren, rot.</summary>
        Gefahr
    }
}
