// Ersatz für M_Tools, die gemeinsame Bibliothek des Herstellers: für M-Call aus seinen Aufrufern geschrieben.
using System;
using System.Collections.Generic;
using System.Linq;

namespace M_Tools
{
    /// <summary>Die Schriftgröße aller Fenster in Prozent, in festen Stufen.</summary>
    public static class Lesehilfe
    {
        public static IReadOnlyList<int> Stufen { get; } = new[] { 80, 90, 100, 115, 130, 150 };

        public static int Prozent { get; private set; } = 100;

        /// <summary>Meldet jede Änderung der Stufe.</summary>
        public static event EventHandler Geaendert;

        /// <summary>Skaliert die angemeldeten Fenster, bevor <see cref="Geaendert"/> die Änderung meldet.</summary>
        internal static event EventHandler Skalieren;

        /// <summary>Stellt die nächstgelegene Stufe ein.</summary>
        public static void Setze(int prozent)
        {
            int stufe = Stufen.OrderBy(s => Math.Abs(s - prozent)).First();
            if (stufe == Prozent) return;
            Prozent = stufe;
            Skalieren?.Invoke(null, EventArgs.Empty);
            Geaendert?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>Eine Stufe größer (1) oder kleiner (-1).</summary>
        internal static void Schritt(int richtung)
        {
            int index = Stufen.ToList().IndexOf(Prozent) + richtung;
            if (index >= 0 && index < Stufen.Count) Setze(Stufen[index]);
        }
    }
}
