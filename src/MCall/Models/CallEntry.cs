/*
 * Holds the data of one support call as plain settable properties, with a constructor that fills
 * in defaults so that no string property starts out null.
 */
using System;

namespace MCall.Models
{
    public class CallEntry
    {
        public string AnlagenNr { get; set; }
        public DateTime Datum { get; set; }
        public DateTime UhrzeitVon { get; set; }
        public DateTime? UhrzeitBis { get; set; }
        
        // Aufteilung: Wer hat Support begonnen (1 MA) und Zusätzliche MA (0-n MA)
        public string WerHatSupportBegonnen { get; set; }
        public string ZusaetzlicheMA { get; set; }
        
        public string ProblemArt { get; set; }
        public string WerHatAngerufen { get; set; }
        public string ProblemBeschreibung { get; set; }
        public string Ursache { get; set; }
        
        public string Loesung { get; set; }
        public string AnlageInGarantie { get; set; }
        public bool Verrechenbar { get; set; }

        /// <summary>
        /// Datum keeps only today's date at midnight, while UhrzeitVon keeps the full current
        /// timestamp; each comes from its own DateTime.Now read. UhrzeitBis is not touched and
        /// stays null until set.
        /// </summary>
        public CallEntry()
        {
            // Defaults
            Datum = DateTime.Now.Date;
            UhrzeitVon = DateTime.Now;
            AnlagenNr = string.Empty;
            WerHatSupportBegonnen = string.Empty;
            ZusaetzlicheMA = string.Empty;
            ProblemArt = string.Empty;
            WerHatAngerufen = string.Empty;
            ProblemBeschreibung = string.Empty;
            Ursache = string.Empty;
            Loesung = string.Empty;
            AnlageInGarantie = string.Empty;
            Verrechenbar = false;
        }
    }
}
