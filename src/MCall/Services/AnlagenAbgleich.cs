using System;
using System.Collections.Generic;
using System.Linq;
using MCall.Models;

namespace MCall.Services
{
    /// <summary>
    /// Führt die eigene Anlagenliste mit der Fassung zusammen, die ein anderer
    /// Arbeitsplatz inzwischen gespeichert hat, gemessen an der Liste, von der
    /// beide ausgingen.
    /// </summary>
    public static class AnlagenAbgleich
    {
        /// <summary>Neue Anlage-Objekte mit denselben Angaben; die Vorlage bleibt unberührt.</summary>
        public static List<Anlage> Kopie(IEnumerable<Anlage> anlagen)
        {
            // A null list becomes an empty one and null entries are dropped, so the merge below
            // never meets a null Anlage.
            return (anlagen ?? Enumerable.Empty<Anlage>())
                .Where(a => a != null)
                .Select(Kopie)
                .ToList();
        }

        /// <summary>
        /// Dieselben Anlagen: Namen ohne Rücksicht auf Groß- und Kleinschreibung
        /// zugeordnet, je mit demselben Hinweis. Die Reihenfolge zählt nicht.
        /// </summary>
        public static bool GleicheListe(IEnumerable<Anlage> eine, IEnumerable<Anlage> andere)
        {
            List<Anlage> a = Kopie(eine);
            List<Anlage> b = Kopie(andere);
            // Equal counts plus a match for every entry of a make the lists equal. Names match
            // ignoring case, but the hint must match exactly, with null and empty treated alike.
            return a.Count == b.Count && a.All(anlage =>
            {
                Anlage gegenstueck = AnlagenRepository.FindeAnlage(b, anlage.Name);
                return gegenstueck != null && GleicherHinweis(anlage, gegenstueck);
            });
        }

        /// <summary>
        /// Dreiwegeabgleich je Name: Was nur eine Seite gegenüber der Basis geändert hat,
        /// gilt; haben beide es verschieden geändert, ist es ein Konflikt, und vorerst
        /// bleibt die eigene Fassung.
        /// </summary>
        public static AnlagenAbgleichErgebnis Zusammenfuehren(IEnumerable<Anlage> basis,
            IEnumerable<Anlage> deine, IEnumerable<Anlage> jetzige)
        {
            List<Anlage> b = Kopie(basis);
            List<Anlage> d = Kopie(deine);
            List<Anlage> j = Kopie(jetzige);
            var ergebnis = new AnlagenAbgleichErgebnis();
            var liste = new List<Anlage>();

            // Names are trimmed and merged ignoring case, so "Pumpe" and "pumpe " form one key and
            // each key is decided once.
            IEnumerable<string> namen = b.Concat(d).Concat(j)
                .Select(a => a.Name.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase);
            foreach (string name in namen)
            {
                Anlage meine = AnlagenRepository.FindeAnlage(d, name);
                Anlage fremde = AnlagenRepository.FindeAnlage(j, name);
                Anlage alte = AnlagenRepository.FindeAnlage(b, name);

                Anlage gilt;
                // A null on a side means the name is absent there. If both sides are null, both
                // deleted it; gilt is then null and nothing is added.
                if (Gleich(meine, fremde))
                {
                    gilt = meine;
                }
                else if (Gleich(meine, alte))
                {
                    // Only the other workstation changed it, and a deletion counts (fremde null).
                    // Example: with base A:x, mine A:x and theirs absent, A is dropped and
                    // FremdeAenderungen is 1.
                    gilt = fremde;
                    ergebnis.FremdeAenderungen++;
                }
                else if (Gleich(fremde, alte))
                {
                    gilt = meine;
                }
                else
                {
                    // Example: with base A:x, mine A:y and theirs A:z, this is a conflict and A:y
                    // is kept for now.
                    ergebnis.Konflikte.Add(new AnlagenKonflikt { Name = name, Deine = meine, Fremde = fremde });
                    gilt = meine;
                }

                if (gilt != null) liste.Add(gilt);
            }

            // Among names equal ignoring case, the first one is kept; the result is then sorted.
            ergebnis.Anlagen = AnlagenRepository.SortiereUndEntferneDoppelte(liste);
            return ergebnis;
        }

        /// <summary>
        /// Die Liste mit jeder strittigen Anlage in der Fassung des anderen Arbeitsplatzes;
        /// hat er sie entfernt, fehlt sie.
        /// </summary>
        public static List<Anlage> MitFremdenFassungen(IEnumerable<Anlage> anlagen, IEnumerable<AnlagenKonflikt> konflikte)
        {
            List<Anlage> liste = Kopie(anlagen);
            foreach (AnlagenKonflikt konflikt in konflikte)
            {
                // Every entry with that name, ignoring case, is removed before the other version
                // is added, so no duplicate remains.
                liste.RemoveAll(a => string.Equals(a.Name.Trim(), konflikt.Name, StringComparison.OrdinalIgnoreCase));
                if (konflikt.Fremde != null) liste.Add(Kopie(konflikt.Fremde));
            }
            return AnlagenRepository.SortiereUndEntferneDoppelte(liste);
        }

        private static Anlage Kopie(Anlage anlage)
        {
            return new Anlage(anlage.Name, anlage.HinweisTyp, anlage.HinweisText);
        }

        private static bool Gleich(Anlage eine, Anlage andere)
        {
            if (eine == null || andere == null) return eine == null && andere == null;
            // Names compare case-sensitively here, so a change only in case counts as a change.
            return string.Equals(eine.Name, andere.Name, StringComparison.Ordinal) && GleicherHinweis(eine, andere);
        }

        private static bool GleicherHinweis(Anlage eine, Anlage andere)
        {
            return string.Equals(eine.HinweisTyp ?? string.Empty, andere.HinweisTyp ?? string.Empty, StringComparison.Ordinal)
                && string.Equals(eine.HinweisText ?? string.Empty, andere.HinweisText ?? string.Empty, StringComparison.Ordinal);
        }
    }

    /// <summary>Ergebnis eines Abgleichs: die zusammengeführte Liste und was strittig blieb.</summary>
    public class AnlagenAbgleichErgebnis
    {
        public List<Anlage> Anlagen { get; set; } = new List<Anlage>();

        public List<AnlagenKonflikt> Konflikte { get; } = new List<AnlagenKonflikt>();

        /// <summary>Wie viele Änderungen des anderen Arbeitsplatzes übernommen wurden.</summary>
        public int FremdeAenderungen { get; set; }
    }

    /// <summary>Eine Anlage, die beide Seiten verschieden geändert haben; null, wo eine Seite sie entfernt hat.</summary>
    public class AnlagenKonflikt
    {
        public string Name { get; set; }

        public Anlage Deine { get; set; }

        public Anlage Fremde { get; set; }
    }
}
