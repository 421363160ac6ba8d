/*
 * Checks CsvRepository, which writes call entries to the CSV file at CsvPfad. The tests cover
 * opening that file before and after it exists, rejecting a blank problem description, and reading
 * back a written entry next to rows in other layouts.
 */
using System;
using System.IO;
using System.Text;
using MCall.Models;
using MCall.Services;
using Xunit;

namespace MCall.Tests
{
    public class CsvTests
    {
        [Fact]
        public void CsvOeffnen_MeldetFehlendeDateiUndOeffnetVorhandeneImEditor()
        {
            using (var platz = new Arbeitsplatz())
            {
                var repository = new CsvRepository(platz.Einstellungen);
                // Before the first save there is no file, and the exception message names the
                // expected path.
                var fehlt = Assert.Throws<FileNotFoundException>(() => repository.OpenCsvFile());
                Assert.Contains(platz.CsvPfad, fehlt.Message);

                repository.SaveCallEntry(new CallEntry { AnlagenNr = "A-1", ProblemBeschreibung = "Test" });
                // Once one entry is saved the file exists; the test only checks that opening it no
                // longer throws.
                repository.OpenCsvFile();
            }
        }

        [Fact]
        public void LeereProblembeschreibung_WirdNichtGespeichert()
        {
            using (var platz = new Arbeitsplatz())
            {
                var repository = new CsvRepository(platz.Einstellungen);
                // A description of only whitespace counts as empty, and it is rejected before
                // anything is written, so the file is not even created.
                Assert.Throws<ApplicationException>(() => repository.SaveCallEntry(new CallEntry { AnlagenNr = "A-1", ProblemBeschreibung = " " }));
                Assert.False(File.Exists(platz.CsvPfad));
            }
        }

        [Fact]
        public void Protokoll_LiestGeschriebeneUndAlteZeilenZurueck()
        {
            using (var platz = new Arbeitsplatz())
            {
                var repository = new CsvRepository(platz.Einstellungen);
                // The fields contain the separator ";", quotes and a CRLF line break, so writing
                // must quote them for the row to read back intact.
                repository.SaveCallEntry(new CallEntry
                {
                    AnlagenNr = "A;1",
                    Datum = new DateTime(2026, 12, 10),
                    UhrzeitVon = new DateTime(2026, 12, 10, 9, 5, 0),
                    UhrzeitBis = new DateTime(2026, 12, 10, 9, 17, 30),
                    ProblemBeschreibung = "Sagt \"Hallo\"",
                    Loesung = "Neu gestartet\r\nund geprüft",
                    Verrechenbar = true
                });
                // Appended without a byte order mark: one row in an older layout that lacks the
                // Verrechenbar column, and one row with too few fields.
                File.AppendAllText(platz.CsvPfad,
                    "B-2;03.01.2026;08:00:00;;Anna;;;;Alt ohne Verrechenbar;;;Ja\r\n" +
                    "kaputt;zu;wenig\r\n", new UTF8Encoding(false));

                var eintraege = repository.LoadAllEntries();
                // Two entries, not three: the short "kaputt" row is skipped instead of failing the
                // whole load.
                Assert.Equal(2, eintraege.Count);
                Assert.Equal("A;1", eintraege[0].AnlagenNr);
                Assert.Equal(new DateTime(2026, 12, 10), eintraege[0].Datum);
                Assert.Equal(new TimeSpan(9, 17, 30), eintraege[0].UhrzeitBis.Value.TimeOfDay);
                Assert.Equal("Sagt \"Hallo\"", eintraege[0].ProblemBeschreibung);
                Assert.Equal("Neu gestartet\r\nund geprüft", eintraege[0].Loesung);
                Assert.True(eintraege[0].Verrechenbar);
                Assert.Equal(new DateTime(2026, 1, 3), eintraege[1].Datum);
                // The empty end-time field reads as null, and a missing Verrechenbar column reads
                // as false.
                Assert.Null(eintraege[1].UhrzeitBis);
                Assert.Equal("Ja", eintraege[1].AnlageInGarantie);
                Assert.False(eintraege[1].Verrechenbar);
            }
        }
    }
}
